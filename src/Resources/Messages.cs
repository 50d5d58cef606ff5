/*
 * Exception message texts; NotSupportedType is a format string with the type at {0}.
 */
namespace Telerik.Events.Resources
{
    internal static class Messages
    {
        internal const string NotSupportedType = "Events of type {0} are not supported by this provider.";

        internal const string ItemBelongsToOtherProvider = "The item belongs to another provider.";
    }
}
