using System.Configuration;
using Telerik.Events.Configuration;

namespace Telerik.Events
{
    /// <summary>
    /// The events settings of one content provider, from its element in the events configuration.
    /// </summary>
    public class EventsManager
    {
        private readonly ProviderSettings settings;

        public EventsManager(string providerName)
        {
            settings = ConfigHelper.Handler.Providers[providerName];
        }

        /// <summary>
        /// The name of the content metadata field that holds an event's start.
        /// </summary>
        public string EventStartField
        {
            get { return settings.Parameters["eventStartField"]; }
        }

        /// <summary>
        /// The name of the content metadata field that holds an event's end.
        /// </summary>
        public string EventEndField
        {
            get { return settings.Parameters["eventEndField"]; }
        }
    }
}
