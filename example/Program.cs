// The start: does the host's part. It loads the providers of App.config, creates a content item for
// each argument through the host's create command, and prints the events that the provider returns.
using System;
using System.Globalization;
using System.Web.Configuration;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data.Providers;
using Telerik.Events;
using Telerik.Events.Configuration;
using Telerik.Events.Data;

public static class Program
{
    public static int Main(string[] args)
    {
        // With no arguments it prints the usage and exits with 1 before any provider is created.
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: Example.exe \"Title|start|end\" ...   e.g. \"Launch|2027-01-10 09:00|2027-01-10 11:00\"");
            return 1;
        }

        // Adds every provider of the telerik/events providers element to ContentManager.Providers,
        // and each one must be a DefaultProvider. The lookup below depends on this step.
        ProvidersHelper.InstantiateProviders(ConfigHelper.Handler.Providers, ContentManager.Providers, typeof(DefaultProvider));
        // Uses the first configured provider, so at least one must be configured.
        DefaultProvider provider = ContentManager.Providers[ConfigHelper.Handler.Providers[0].Name];
        EventsManager manager = new EventsManager(provider.Name);
        foreach (string arg in args)
        {
            // Fewer than three '|'-separated parts make the indexing below throw
            // IndexOutOfRangeException; any extra parts are ignored.
            string[] parts = arg.Split('|');
            IContent content = provider.CreateContent();
            content.SetMetaData("Title", parts[0]);
            // Parsing with the invariant culture reads the same text alike on every machine; text
            // that is not a date throws FormatException.
            content.SetMetaData(manager.EventStartField, DateTime.Parse(parts[1], CultureInfo.InvariantCulture));
            content.SetMetaData(manager.EventEndField, DateTime.Parse(parts[2], CultureInfo.InvariantCulture));
            provider.SaveContent(content);
        }

        // The cast throws unless the provider implements IEventsProvider. The range from MinValue
        // to MaxValue returns every event, sorted by Start.
        foreach (CntEvent _event in ((IEventsProvider)provider).GetEvents(DateTime.MinValue, DateTime.MaxValue, "Start"))
        {
            Console.WriteLine("{0}: {1:yyyy-MM-dd HH:mm} - {2:yyyy-MM-dd HH:mm}", _event.EventTitle, _event.Start, _event.End);
        }
        return 0;
    }
}
