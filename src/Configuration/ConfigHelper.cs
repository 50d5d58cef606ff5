/*
 * Reads the telerik/events section once and shares that one instance, so a value set on it reaches
 * every later reader. EventsSection maps the section's streaming switch, chunk size, streaming
 * provider name and providers element to typed properties.
 */
using System.Configuration;

namespace Telerik.Events.Configuration
{
    public static class ConfigHelper
    {
        /// <summary>
        /// A section registered under another type makes this cast throw inside the type
        /// initializer. With no section, the defaults apply: streaming off, chunk size 81920 and an
        /// empty providers collection.
        /// </summary>
        private static readonly EventsSection handler =
            (EventsSection)ConfigurationManager.GetSection("telerik/events") ?? new EventsSection();

        /// <summary>
        /// The events configuration section (telerik/events), read once; a default one when the
        /// configuration file has none.
        /// </summary>
        public static EventsSection Handler
        {
            get { return handler; }
        }
    }

    public class EventsSection : ConfigurationSection
    {
        [ConfigurationProperty("streamingIsEnabled", DefaultValue = false)]
        public bool StreamingIsEnabled
        {
            get { return (bool)this["streamingIsEnabled"]; }
            set { this["streamingIsEnabled"] = value; }
        }

        [ConfigurationProperty("streamingChunkSize", DefaultValue = 81920L)]
        public long StreamingChunkSize
        {
            get { return (long)this["streamingChunkSize"]; }
            set { this["streamingChunkSize"] = value; }
        }

        /// <summary>
        /// There is no setter, so unlike the switch and the chunk size, this name can't be changed
        /// at run time.
        /// </summary>
        [ConfigurationProperty("streamingProviderName")]
        public string StreamingProviderName
        {
            get { return (string)this["streamingProviderName"]; }
        }

        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)this["providers"]; }
        }

        /// <summary>
        /// The streaming settings are changed at run time through the providers.
        /// </summary>
        public override bool IsReadOnly()
        {
            // ConfigurationElement setters throw while IsReadOnly is true, as it is for a section
            // read from the file. Returning false lets the two setters change the shared instance
            // in memory.
            return false;
        }
    }
}
