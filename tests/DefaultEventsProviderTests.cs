/*
 * Tests two DefaultEventsProvider instances, "Events" and "Other", which the static constructor
 * builds once from the configured provider list. The tests cover saving, finding, listing and
 * deleting events. They also check how saving or deleting a content item creates, updates or
 * removes its event. Most tests create their own content through NewContent on "Events" and read
 * the resulting event back by content id. Each test checks which inputs a call refuses, and with
 * which exception, or which lookups return null.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.Configuration;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data.Providers;
using Telerik.Events;
using Telerik.Events.Configuration;
using Telerik.Events.Data;
using Xunit;

/// <summary>
/// The providers come from the tests' App.config, loaded as the example loads them: "Events" (application
/// /tests) and "Other" (application /other, with other start and end fields).
/// </summary>
public class DefaultEventsProviderTests
{
    /// <summary>
    /// Used by most tests and by NewContent.
    /// </summary>
    private static readonly DefaultEventsProvider events;
    /// <summary>
    /// Its events take start and end from the "Begins" and "Ends" meta fields. It shows that
    /// settings changed on "Events" also show here, and that "Events" refuses or misses events that
    /// "Other" saved.
    /// </summary>
    private static readonly DefaultEventsProvider other;

    static DefaultEventsProviderTests()
    {
        // Runs in the static constructor, so all tests share these provider instances. The casts
        // below throw InvalidCastException if either configured provider is not a
        // DefaultEventsProvider.
        ProvidersHelper.InstantiateProviders(ConfigHelper.Handler.Providers, ContentManager.Providers, typeof(DefaultProvider));
        events = (DefaultEventsProvider)ContentManager.Providers["Events"];
        other = (DefaultEventsProvider)ContentManager.Providers["Other"];
    }

    /// <summary>
    /// Saving the item is what gives it an event, which tests then fetch with GetEventByContentId.
    /// The end is always one hour after the start. A null tag adds no tag, and the status defaults
    /// to Published.
    /// </summary>
    private static IContent NewContent(string title, DateTime start, string tag = null, ContentStatus status = ContentStatus.Published)
    {
        IContent content = events.CreateContent();
        content.SetMetaData("Title", title);
        content.SetMetaData("Event_Start", start);
        content.SetMetaData("Event_End", start.AddHours(1));
        content.Status = status;
        if (tag != null)
        {
            content.Tags.Add(tag);
        }
        events.SaveContent(content);
        return content;
    }

    /// <summary>
    /// Keeps the list's order so that sort results can be compared. Cast throws if any element is
    /// not an IEvent.
    /// </summary>
    private static Guid[] ContentIds(IList list)
    {
        return list.Cast<IEvent>().Select(e => e.ContentID).ToArray();
    }

    [Fact]
    public void Initialize_UpgradesTheSchemaAndStoresItsVersion()
    {
        Assert.Equal(typeof(IEvent).Assembly.GetName().Version.Build.ToString(), events.GetVariable("EventsSchemaVersion", true));
        IEvent _event = events.CreateEvent();
        events.SaveEvent(_event);
        Assert.NotNull(events.GetEvent(_event.ID));
    }

    [Fact]
    public void Settings_ComeFromAndGoToTheEventsConfiguration()
    {
        Assert.Equal(new[] { "EventItem", "EventTagID", "EventCatID", "EventPageID", "EventProv" },
            new[] { events.ContentItemKey, events.ContentTagKey, events.ContentCategoryKey, events.ContentPageKey, events.ContentProviderKey });
        Assert.Equal("Files", events.DefaultStreamingProvider);
        Assert.True(events.StreamingIsEnabled);
        Assert.Equal(4096L, events.StreamingChunkSize);
        // Setting the values on "Events" and reading them on "Other" shows that both use one
        // events configuration. The finally block restores true and 4096 even when an assertion
        // fails, so later tests see the configured values.
        try
        {
            events.StreamingIsEnabled = false;
            events.StreamingChunkSize = 1024;
            Assert.False(other.StreamingIsEnabled);
            Assert.Equal(1024L, other.StreamingChunkSize);
        }
        finally
        {
            events.StreamingIsEnabled = true;
            events.StreamingChunkSize = 4096;
        }
    }

    [Fact]
    public void DialogLayoutTemplates_PutTheirEmbeddedMarkupIntoTheContainer()
    {
        // Each template's markup must name its own dialog. The cast expects the container's first
        // child to be a LiteralControl.
        foreach (Tuple<ITemplate, string> pair in new[] {
            Tuple.Create(events.ShareContentDialogLayoutTemplate, "newContentDialog"),
            Tuple.Create(events.SelectContentDialogLayoutTemplate, "selectContentDialog") })
        {
            Control container = new Control();
            pair.Item1.InstantiateIn(container);
            Assert.Contains(pair.Item2, ((LiteralControl)container.Controls[0]).Text);
        }
    }

    [Fact]
    public void SaveEvent_StoresANewEventAndItsLaterChanges()
    {
        // The first save inserts the event under the given id. The second save updates it, and a
        // fresh copy read back can also be changed and saved. Without an id, the saved event ends
        // up with a non-empty one.
        Guid id = Guid.NewGuid();
        IEvent _event = events.CreateEvent(id);
        _event.Start = new DateTime(2027, 1, 10, 9, 0, 0);
        events.SaveEvent(_event);
        _event.End = new DateTime(2027, 1, 10, 11, 0, 0);
        events.SaveEvent(_event);

        IEvent stored = events.GetEvent(id);
        Assert.Equal(new[] { _event.Start, _event.End }, new[] { stored.Start, stored.End });
        stored.End = new DateTime(2027, 1, 10, 12, 0, 0);
        events.SaveEvent(stored);
        Assert.Equal(stored.End, events.GetEvent(id).End);

        IEvent generated = events.CreateEvent();
        events.SaveEvent(generated);
        Assert.NotEqual(Guid.Empty, generated.ID);
    }

    [Fact]
    public void GetEvent_FindsAnEventByItsIdAndByItsContentId()
    {
        // The content id is set by hand with no content item behind it, and the lookup still
        // works. An unknown content id gives null rather than an exception.
        IEvent _event = events.CreateEvent();
        _event.ContentID = Guid.NewGuid();
        events.SaveEvent(_event);
        Assert.Equal(_event.ContentID, events.GetEvent(_event.ID).ContentID);
        Assert.Equal(_event.ID, events.GetEventByContentId(_event.ContentID).ID);
        Assert.Null(events.GetEventByContentId(Guid.NewGuid()));
    }

    [Fact]
    public void GetEvents_KeepsTheRangeAndTheItemsFiltersAndSorts()
    {
        // Events at day-1 and day+4 fall outside the range [day, day+3] used below. Untagged lacks
        // the "list" tag. The first call gives no status, so the draft stays in, and "Start DESC"
        // orders Late (day+2), Draft (day+1), Early (day). Filtering on Published drops Draft. The
        // Title "Late" search keeps only Late.
        DateTime day = new DateTime(2027, 3, 1);
        IContent early = NewContent("Early", day, "list");
        IContent late = NewContent("Late", day.AddDays(2), "list");
        IContent draft = NewContent("Draft", day.AddDays(1), "list", ContentStatus.Draft);
        IContent untagged = NewContent("Untagged", day.AddDays(1));
        NewContent("Before", day.AddDays(-1), "list");
        NewContent("After", day.AddDays(4), "list");

        Assert.Equal(new[] { late.ID, draft.ID, early.ID }, ContentIds(events.GetEvents(day, day.AddDays(3), "Start DESC", "list")));
        Assert.Equal(new[] { early.ID, late.ID }, ContentIds(events.GetEvents(day, day.AddDays(3), "Start", "list", ContentStatus.Published, null)));
        Assert.Equal(new[] { late.ID }, ContentIds(events.GetEvents(day, day.AddDays(3), "Start", "list", new MetaSearchInfo("Title", "Late"))));

        // This event points to a content id that has no content item. GetEvents() with no
        // arguments leaves it out, but it still lists untagged items.
        IEvent orphan = events.CreateEvent();
        orphan.ContentID = Guid.NewGuid();
        events.SaveEvent(orphan);
        Guid[] all = ContentIds(events.GetEvents());
        Assert.Contains(untagged.ID, all);
        Assert.DoesNotContain(orphan.ContentID, all);
    }

    [Fact]
    public void DeleteEvent_RemovesTheEventAndOnRequestItsContentItem()
    {
        // Deleting by id with false removes only the event and keeps its content item. Deleting by
        // event object with true removes both.
        IContent kept = NewContent("Kept", DateTime.Today);
        events.DeleteEvent(events.GetEventByContentId(kept.ID).ID, false);
        Assert.Null(events.GetEventByContentId(kept.ID));
        Assert.NotNull(events.GetContent(kept.ID));

        IContent removed = NewContent("Removed", DateTime.Today);
        events.DeleteEvent(events.GetEventByContentId(removed.ID), true);
        Assert.Null(events.GetEventByContentId(removed.ID));
        Assert.Null(events.GetContent(removed.ID));
    }

    [Fact]
    public void ContentCommands_CreateUpdateAndRemoveTheItemsEventFromItsProvidersFields()
    {
        // Saving content on "Other" creates its event from "Begins" and "Ends", and saving again
        // updates the end. Deleting the content removes the event.
        DateTime start = new DateTime(2027, 5, 1, 10, 0, 0);
        IContent content = other.CreateContent();
        content.SetMetaData("Begins", start);
        content.SetMetaData("Ends", start.AddHours(2));
        other.SaveContent(content);
        IEvent _event = other.GetEventByContentId(content.ID);
        Assert.Equal(new[] { start, start.AddHours(2) }, new[] { _event.Start, _event.End });

        content.SetMetaData("Ends", start.AddHours(3));
        other.SaveContent(content);
        Assert.Equal(start.AddHours(3), other.GetEvent(_event.ID).End);

        other.DeleteContent(content.ID);
        Assert.Null(other.GetEvent(_event.ID));
    }

    [Fact]
    public void ContentItemAndEventTitle_ComeFromTheEventsContentItem()
    {
        // ContentItem returns the very instance that was saved. Once the event is deleted, it
        // returns null even though the content item was kept.
        IContent content = NewContent("Launch", DateTime.Today);
        CntEvent _event = (CntEvent)events.GetEventByContentId(content.ID);
        Assert.Same(content, _event.ContentItem);
        Assert.Equal("Launch", _event.EventTitle);
        events.DeleteEvent(_event, false);
        Assert.Null(_event.ContentItem);
    }

    [Fact]
    public void SaveEvent_RefusesWhatItCannotStoreAndKeepsTheLastCommittedValues()
    {
        // A null event, an IEvent that the provider did not create, and an event saved by another
        // provider are each refused with their own exception type.
        Assert.Throws<ArgumentNullException>(() => events.SaveEvent(null));
        Assert.Throws<NotSupportedException>(() => events.SaveEvent(new ForeignEvent()));
        IEvent othersEvent = other.CreateEvent();
        other.SaveEvent(othersEvent);
        Assert.Throws<InvalidOperationException>(() => events.SaveEvent(othersEvent));

        CntEvent _event = (CntEvent)events.CreateEvent();
        _event.RecurringRule = "FREQ=DAILY";
        events.SaveEvent(_event);
        // A second new event with an already stored id breaks the store's constraint.
        Assert.Throws<ConstraintException>(() => events.SaveEvent(events.CreateEvent(_event.ID)));
        // A 1025-character rule fails with LengthException. Both the in-memory event and the
        // stored one keep the last saved rule.
        _event.RecurringRule = new string('x', 1025);
        Assert.Throws<LengthException>(() => events.SaveEvent(_event));
        Assert.Equal("FREQ=DAILY", _event.RecurringRule);
        Assert.Equal("FREQ=DAILY", ((CntEvent)events.GetEvent(_event.ID)).RecurringRule);
    }

    [Fact]
    public void DeleteAndGetEvent_RefuseOrMissWhatIsNotThisProvidersStoredEvent()
    {
        // Deleting an id that was never stored throws ArgumentNullException, and deleting an
        // unsaved event throws InvalidOperationException. Guid.Empty, and an id saved by "Other",
        // both give null from GetEvent.
        Assert.Throws<ArgumentNullException>(() => events.DeleteEvent(Guid.NewGuid(), false));
        Assert.Throws<InvalidOperationException>(() => events.DeleteEvent(events.CreateEvent(), false));
        Assert.Null(events.GetEvent(Guid.Empty));
        IEvent othersEvent = other.CreateEvent();
        other.SaveEvent(othersEvent);
        Assert.Null(events.GetEvent(othersEvent.ID));
    }

    /// <summary>
    /// An IEvent that no provider created, with an ID that is always Guid.Empty. It is used only to
    /// make SaveEvent throw NotSupportedException.
    /// </summary>
    private class ForeignEvent : IEvent
    {
        public Guid ID
        {
            get { return Guid.Empty; }
        }

        public Guid ContentID { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
