/*
 * Declares the event operations of a provider: create, save, look up by eventId or contentId, and
 * delete with or without the content item. Its GetEvents overloads narrow the result step by step:
 * a date range with a sort expression, then a content status, a tag or metadata filters. The
 * example casts its content provider to this interface to list the events.
 */
using System;
using System.Collections;
using Telerik.Cms.Engine;

namespace Telerik.Events.Data
{
    /// <summary>
    /// The event operations of an events provider.
    /// </summary>
    public interface IEventsProvider
    {
        IEvent CreateEvent();

        IEvent CreateEvent(Guid id);

        void SaveEvent(IEvent _event);

        IList GetEvents();

        IList GetEvents(DateTime from, DateTime to, string sortExp);

        IList GetEvents(DateTime from, DateTime to, string sortExp, ContentStatus status);

        IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName);

        IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName, params IMetaSearchInfo[] filter);

        IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName, ContentStatus? status, params IMetaSearchInfo[] filter);

        IEvent GetEvent(Guid eventId);

        IEvent GetEventByContentId(Guid contentId);

        void DeleteEvent(Guid eventId, bool deleteContentItem);

        void DeleteEvent(IEvent _event, bool deleteContentItem);
    }
}
