using System;

namespace Telerik.Events
{
    /// <summary>
    /// An event: the start and end of the content item that it belongs to.
    /// </summary>
    public interface IEvent
    {
        Guid ID { get; }

        Guid ContentID { get; set; }

        DateTime Start { get; set; }

        DateTime End { get; set; }
    }
}
