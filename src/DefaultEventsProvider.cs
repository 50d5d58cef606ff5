/*
 * Stores calendar events as rows of the sf_Events table through the Nolics object mapper. Each row
 * is tied to a CMS content item by ContentID, and its Start and End are copied from that item's
 * metadata. The provider keeps the two in step by hooking the base content command pipeline: after
 * CreateContent or UpdateContent it writes the event row, and before DeleteContent it removes it.
 * GetEvents first queries rows by Application and Start range, then keeps only rows whose content
 * item appears in the base GetContent result for the given tag, status and metadata filter.
 * CntEvent keeps a current and an original copy of every column, so a transaction can commit the
 * new values or roll back to the old ones.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Configuration.Provider;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Web.UI;

using Telerik;
using Telerik.Web;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data;
using Telerik.Cms.Engine.WebControls;
using Telerik.Framework.Web;
using Telerik.Events.Configuration;
using Telerik.DataAccess;
using Nolics.ORMapper.Base;
using Telerik.Events.Data;

namespace Telerik.Events.Data
{
    /// <summary>
    /// Defines the methods and properties that access the database which stores the events.
    /// </summary>
    public class DefaultEventsProvider : Telerik.Cms.Engine.Data.Providers.DefaultProvider, IEventsProvider
    {
        /// <summary>
        /// These five overrides give the base content provider fixed key names for events instead
        /// of its own; changing any of them changes the identifiers the base code works with for
        /// this provider.
        /// </summary>
        public override string ContentItemKey
        {
            get { return "EventItem"; }
        }

        public override string ContentTagKey
        {
            get { return "EventTagID"; }
        }

        public override string ContentCategoryKey
        {
            get { return "EventCatID"; }
        }

        public override string ContentPageKey
        {
            get { return "EventPageID"; }
        }

        public override string ContentProviderKey
        {
            get { return "EventProv"; }
        }

        /// <summary>
        /// Both streaming settings read and write ConfigHelper.Handler rather than a field of this
        /// provider, so setting them here changes the value every other reader of that handler
        /// sees.
        /// </summary>
        public override bool StreamingIsEnabled
        {
            get { return ConfigHelper.Handler.StreamingIsEnabled; }
            set { ConfigHelper.Handler.StreamingIsEnabled = value; }
        }

        public override long StreamingChunkSize
        {
            get { return ConfigHelper.Handler.StreamingChunkSize; }
            set { ConfigHelper.Handler.StreamingChunkSize = value; }
        }

        public override string DefaultStreamingProvider
        {
            get { return ConfigHelper.Handler.StreamingProviderName; }
        }

        /// <summary>
        /// Builds the template from the named embedded .ascx resource on every get, passing this
        /// provider's Name; nothing is cached between calls.
        /// </summary>
        public override ITemplate ShareContentDialogLayoutTemplate
        {
            get
            {
                return ControlUtils.GetTemplate(
                    null,
                    "Telerik.Events.Resources.ControlTemplates.Backend.NewContentDialog.ascx",
                    typeof(EventsManager),
                    typeof(EventsManager),
                    typeof(ShareContentDialog),
                    Name);
            }
        }

        /// <summary>
        /// Built the same way as ShareContentDialogLayoutTemplate, but from the select-dialog
        /// resource with SelectContentDialog as the control type.
        /// </summary>
        public override ITemplate SelectContentDialogLayoutTemplate
        {
            get
            {
                return ControlUtils.GetTemplate(
                    null,
                    "Telerik.Events.Resources.ControlTemplates.Backend.SelectContentDialog.ascx",
                    typeof(EventsManager),
                    typeof(EventsManager),
                    typeof(SelectContentDialog),
                    Name);
            }
        }

        /// <summary>
        /// Passes Guid.Empty so the ID stays unset; CntEvent.Create fills it with a new Guid when
        /// the event is first saved.
        /// </summary>
        public IEvent CreateEvent()
        {
            return CreateEvent(Guid.Empty);
        }

        /// <summary>
        /// Only a non-empty id is assigned. Application is always stamped so the event falls in
        /// this provider's application partition, which every query here filters on. The returned
        /// object is not stored until SaveEvent runs.
        /// </summary>
        public IEvent CreateEvent(Guid id)
        {
            lock (this)
            {
                CntEvent result = new CntEvent();
                if (id != Guid.Empty)
                {
                    result.ID = id;
                }
                result.Application = Application;
                return result;
            }
        }

        /// <summary>
        /// Accepts only objects that implement IOdbClass, in practice CntEvent; anything else
        /// raises NotSupportedException with the type name.
        /// </summary>
        public void SaveEvent(IEvent _event)
        {
            if (_event == null)
            {
                throw new ArgumentNullException("_event");
            }

            IOdbClass dbObj = _event as IOdbClass;
            if (dbObj == null)
            {
                throw new NotSupportedException(string.Format(Resources.Messages.NotSupportedType, _event.GetType().Name));
            }

            // An object in the Undefined state has never been stored and so is exempt from the
            // provider check; any other object must belong to this provider's odbProvider.
            if (dbObj.CurrentState != OdbObjectStates.Undefined && ((IOdbView)dbObj).Provider != odbProvider)
            {
                throw new InvalidOperationException(Resources.Messages.ItemBelongsToOtherProvider);
            }

            lock (this)
            {
                // An event loaded by GetEvent already carries a transaction, so it is committed as
                // is. Otherwise a new transaction is made: Create inserts a never-stored object,
                // and Join enlists one that already has a state. The same Commit call finishes
                // either path.
                Transaction tran = dbObj.CurrentTransaction;
                if (tran == null)
                {
                    tran = new Transaction();
                    if (dbObj.CurrentState == OdbObjectStates.Undefined)
                    {
                        tran.Create(dbObj, odbProvider);
                    }
                    else
                    {
                        tran.Join(dbObj);
                    }
                }
                tran.Commit();
            }
        }
        
        /// <summary>
        /// DateTime.MinValue and DateTime.MaxValue act as "no bound" and the empty sort means the
        /// query's default order, so this returns every event of the application whose content item
        /// passes GetContent.
        /// </summary>
        public IList GetEvents()
        {
            return GetEvents(DateTime.MinValue, DateTime.MaxValue, string.Empty);
        }
        
        /// <summary>
        /// The overloads from here down only fill in defaults: an empty tag, a null status and a
        /// null metadata filter where they are not given.
        /// </summary>
        public IList GetEvents(DateTime from, DateTime to, string sortExp)
        {
            return GetEvents(from, to, sortExp, string.Empty, (ContentStatus?)null, null);
        }
        
        public IList GetEvents(DateTime from, DateTime to, string sortExp, ContentStatus status)
        {
            return GetEvents(from, to, sortExp, string.Empty, status, null);
        }
        
        public IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName)
        {
            return GetEvents(from, to, sortExp, tagName, (ContentStatus?)null, null);
        }

        public IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName, params IMetaSearchInfo[] filter)
        {
            return GetEvents(from, to, sortExp, tagName, null, filter);
        }

        /// <summary>
        /// Works in two passes: an ORM query over event rows, then a membership test against the
        /// content items returned by GetContent. Only events present in both are returned.
        /// </summary>
        public IList GetEvents(DateTime from, DateTime to, string sortExp, string tagName, ContentStatus? status, params IMetaSearchInfo[] filter)
        {
            CntEvents queryObj = new CntEvents();
            queryObj.Provider = odbProvider;

            // With no sort expression the query keeps whatever order it uses by default.
            if (!string.IsNullOrEmpty(sortExp))
            {
                queryObj.OrderBy = sortExp;
            }

            queryObj.AndCondition("Application", Nolics.ORMapper.Base.QueryCondition.Equal, Application);

            // A bound equal to its sentinel is skipped. Any other bound goes through GetUtcTime,
            // because Start is stored as UTC. Both bounds are inclusive and only Start is tested:
            // with from set to June 10, an event starting June 9 and ending June 11 is left out.
            if (from != DateTime.MinValue)
            {
                queryObj.AndCondition("Start", Nolics.ORMapper.Base.QueryCondition.GreaterEqual, GetUtcTime(from));
            }

            if (to != DateTime.MaxValue)
            {
                queryObj.AndCondition("Start", Nolics.ORMapper.Base.QueryCondition.LessEqual, GetUtcTime(to));
            }
            queryObj.LoadAll();
            // The content list is filtered by tagName, status and the metadata filter. An event
            // survives only if its ContentID equals the ID of one of these items; the check runs
            // once for each pair of event and item.
            System.Collections.IList items = GetContent(0, 0, string.Empty, tagName, status, (Guid[])null, filter);
            // Misses are collected first and removed in a second loop, because removing from
            // queryObj while indexing it by i would shift later rows and skip some of them.
            List<CntEvent> notfound = new List<CntEvent>();
            for (int i = 0; i < queryObj.Count; i++)
            {
                bool found = false;
                foreach (IContent content in items)
                {
                    if (content.ID == queryObj[i].ContentID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    notfound.Add(queryObj[i]);
                }
            }
            for (int i = 0; i < notfound.Count; i++)
            {
                queryObj.Remove(notfound[i]);
            }
            // The query object itself is returned as the IList, holding only the matched rows.
            return queryObj;
        }
        
        /// <summary>
        /// An empty ID returns null without touching the database. The lookup key is the pair
        /// (Application, ID), and the load goes through ObDataCache.Current, so a cached copy may
        /// be returned. LoadByPrimaryKey yields null when no row matches.
        /// </summary>
        public IEvent GetEvent(Guid eventId)
        {
            if (eventId == Guid.Empty)
            {
                return null;
            }

            CntEvent _event = new CntEvent();
            _event.ID = eventId;
            _event.Application = Application;
            _event = (CntEvent)OdbClass.LoadByPrimaryKey(_event, odbProvider, ObDataCache.Current);
            if (_event != null)
            {
                IOdbClass item = _event;
                // Joining a fresh transaction lets SaveEvent and DeleteEvent commit it later:
                // SaveEvent then skips its own Create or Join step, and DeleteEvent reuses it.
                if (item.CurrentTransaction == null)
                {
                    new Transaction().Join(item);
                }
            }
            return _event;
        }
        
        /// <summary>
        /// If several rows share the ContentID, only the first loaded is used. It is reloaded
        /// through GetEvent so the returned object has a transaction and comes from the cache-aware
        /// primary-key path.
        /// </summary>
        public IEvent GetEventByContentId(Guid contentId)
        {
            if (contentId == Guid.Empty)
            {
                return null;
            }

            CntEvents eventsCol = new CntEvents();
            eventsCol.Provider = odbProvider;
            eventsCol.AndCondition("Application", Nolics.ORMapper.Base.QueryCondition.Equal, Application);
            eventsCol.AndCondition("ContentID", Nolics.ORMapper.Base.QueryCondition.Equal, contentId);
            eventsCol.Load();
            if (eventsCol.Count > 0)
            {
                return GetEvent(eventsCol[0].ID);
            }

            return null;
        }
        
        /// <summary>
        /// GetEvent returns null for an empty or unknown ID, so this overload then raises
        /// ArgumentNullException from the other overload rather than doing nothing.
        /// </summary>
        public void DeleteEvent(Guid eventId, bool deleteContentItem)
        {
            DeleteEvent(GetEvent(eventId), deleteContentItem);
        }
        
        /// <summary>
        /// Unlike SaveEvent, there is no exemption for never-stored objects: every object must
        /// report odbProvider as its provider.
        /// </summary>
        public void DeleteEvent(IEvent _event, bool deleteContentItem)
        {
            if (_event == null)
            {
                throw new ArgumentNullException("_event");
            }

            IOdbClass dbObj = _event as IOdbClass;
            if (dbObj == null)
            {
                throw new NotSupportedException(string.Format(Resources.Messages.NotSupportedType, _event.GetType().Name));
            }

            if (((IOdbView)dbObj).Provider != odbProvider)
            {
                throw new InvalidOperationException(Resources.Messages.ItemBelongsToOtherProvider);
            }

            // ContentID is read before the row is deleted, so the content item can still be
            // removed after the commit.
            Guid contentId = _event.ContentID;

            // A transaction the event already belongs to, such as the one GetEvent attaches, is
            // reused; otherwise a new one carries the delete.
            Transaction tran = dbObj.CurrentTransaction;
            if (tran == null)
            {
                tran = new Transaction();
            }
            tran.Delete(dbObj);
            tran.Commit();

            // The content item is removed only after the event row has been committed; with false,
            // the content item stays.
            if (deleteContentItem)
            {
                DeleteContent(contentId);
            }
        }

        /// <summary>
        /// Runs before the base command. For DeleteContent with an IContent argument, any linked
        /// event row is deleted first. Passing false keeps DeleteEvent from calling DeleteContent
        /// again for the item already being deleted.
        /// </summary>
        protected override void OnExecuting(
            Telerik.ExecutingEventArgs args,
            bool fireEvents)
        {
            IContent content = args.CommandArguments as IContent;
            if (args.CommandName == "DeleteContent" && content != null)
            {
                IEvent _event = GetEventByContentId(content.ID);
                if (_event != null)
                {
                    DeleteEvent(_event, false);
                }
            }

            base.OnExecuting(args, fireEvents);
        }

        /// <summary>
        /// Runs after a content command has finished and its resulting item is in args.Data. The
        /// event row is written before the base handler runs.
        /// </summary>
        protected override void OnExecuted(Telerik.ExecutedEventArgs args, bool fireEvents)
        {
            IContent content = args.Data as IContent;
            switch (args.CommandName)
            {
                case "CreateContent":
                    {
                        if (content != null)
                        {
                            // EventsManager is built for the content item's own provider so that
                            // the names of the start and end metadata fields come from that
                            // provider.
                            EventsManager manager = new EventsManager(content.ProviderName);
                            //Create a corresponding event when a new event item is created.
                            IEvent _event = CreateEvent();
                            _event.ContentID = content.ID;
                            // Both casts unbox the metadata value; a missing (null) value makes
                            // the unboxing throw, and a value of another type throws
                            // InvalidCastException, so the new event is never saved.
                            _event.Start = (DateTime)content.GetMetaData(manager.EventStartField);
                            _event.End = (DateTime)content.GetMetaData(manager.EventEndField);
                            SaveEvent(_event);
                        }
                        break;
                    }
                case "UpdateContent":
                    {
                        if (content != null)
                        {
                            //Save the corresponding event when the event item is updated.
                            EventsManager manager = new EventsManager(content.ProviderName);
                            // Only an item that already has an event row is updated; an item
                            // created before this hook existed gets no row here.
                            IEvent _event = GetEventByContentId(content.ID);
                            if (_event != null)
                            {
                                _event.ContentID = content.ID;
                                _event.Start = (DateTime)content.GetMetaData(manager.EventStartField);
                                _event.End = (DateTime)content.GetMetaData(manager.EventEndField);
                                SaveEvent(_event);
                            }
                        }
                        break;
                    }
            }

            base.OnExecuted(args, fireEvents);
        }

        /// <summary>
        /// The whole setup runs under lock(this). DataConnection is initialized with this assembly
        /// before base.Initialize, then the stored schema version is compared with the assembly's
        /// build number.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            lock (this)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                DataConnection.Initialize(false, executingAssembly);
                base.Initialize(name, config);

                bool schemaUpgradeNeeded = false;
                try
                {
                    string schemaVersion = GetVariable("EventsSchemaVersion", true);
                    // Example: a stored "120" against build 125 means an upgrade is needed, as
                    // does an empty value. A non-numeric value makes int.Parse throw, and the
                    // catch below treats any failure while reading as needing an upgrade too.
                    if (string.IsNullOrEmpty(schemaVersion) || (int.Parse(schemaVersion) != executingAssembly.GetName().Version.Build))
                    {
                        schemaUpgradeNeeded = true;
                    }
                }
                catch
                {
                    schemaUpgradeNeeded = true;
                }

                if (schemaUpgradeNeeded)
                {
                    // Upgrading requires full trust; without it initialization stops with
                    // ProviderDatabaseUpgradeException instead of running against an old schema.
                    SecurityPermission p = new SecurityPermission(PermissionState.Unrestricted);
                    if (!SecurityManager.IsGranted(p))
                    {
                        throw new ProviderDatabaseUpgradeException(this);
                    }

                    odbProvider.Upgrade();
                    // Storing the build number after the upgrade lets the next Initialize with the
                    // same assembly skip the upgrade.
                    SetVariable("EventsSchemaVersion", executingAssembly.GetName().Version.Build.ToString(), true);
                }
            }
        }
    }
    
    /// <summary>
    /// Defines a collections of <see cref="CntEvent"/> objects
    /// </summary>
    public class CntEvents : Nolics.ORMapper.Base.Query<CntEvent>
    {
        /// <summary>
        /// Conditions, provider and order are set by the caller before Load or LoadAll, as the
        /// provider methods do.
        /// </summary>
        public CntEvents()
        {
        }
    }

    /// <summary>
    /// Defines an event object for the DefaultEventsProvider
    /// </summary>
    [DataSource]
    [NObject(ClassName = "CntEvent", TableName = "sf_Events")]
    public class CntEvent : IEvent, Nolics.ORMapper.Base.IOdbClass, Nolics.ORMapper.Base.IOdbView, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Composite key of (Application, ID), in that order. Keys() returns them at positions 0
        /// and 1, and the copy constructor below reads them back from those same positions, so the
        /// order must not change.
        /// </summary>
        public class PrimaryKey : Nolics.ORMapper.Base.ObKey
        {
            private string f__Application;

            private System.Guid f__ID;

            public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, string p__Application, System.Guid p__ID)
                : base(_provider)
            {
                this.f__Application = p__Application;
                this.f__ID = p__ID;
            }

            public PrimaryKey(Nolics.ORMapper.Base.ObKey key)
                : base(key)
            {
                object[] keys = key.Keys();
                this.f__Application = (string)keys[0];
                this.f__ID = (System.Guid)keys[1];
            }

            /// <summary>
            /// The DBNull form stands for a key that is not complete; GetPrimaryKey uses it when
            /// either part is unset.
            /// </summary>
            public PrimaryKey(Nolics.ORMapper.Base.OdbDataProvider _provider, System.DBNull _null)
                : base(_provider, _null)
            {
            }

            /// <summary>
            /// Two keys are equal only when both Application, compared by string value, and ID
            /// match; KeysHash mixes the same two parts, so equal keys hash alike.
            /// </summary>
            protected override bool KeysEqual(Nolics.ORMapper.Base.ObKey key)
            {
                return
                    this.f__Application == ((PrimaryKey)key).f__Application
                    && this.f__ID == ((PrimaryKey)key).f__ID;
            }

            protected override int KeysHash()
            {
                return Nolics.ORMapper.Base.ObKey.AddHash(
                    this.f__Application.GetHashCode(),
                    this.f__ID.GetHashCode());
            }

            public override object[] Keys()
            {
                object[] result = new object[2];
                result[0] = this.f__Application;
                result[1] = this.f__ID;
                return result;
            }
        }

        /// <summary>
        /// Mapper bookkeeping: the provider, cache, transaction and lifecycle state are written
        /// only through ref parameters of OdbClassHelper calls in this class.
        /// </summary>
        private Nolics.ORMapper.Base.OdbDataProvider nn_provider;

        private Nolics.ORMapper.Base.ObDataCache nn_cache;

        private Nolics.ORMapper.Base.Transaction nn_transaction;

        private Nolics.ORMapper.Base.OdbObjectStates nn_state;

        /// <summary>
        /// Each column has a _fld__ field holding the current value and an _org__ field holding the
        /// value as of the last load or commit. nn_undo copies the originals back, nn_committed
        /// copies the current values over, and SaveDSData passes both to the mapper.
        /// </summary>
        private string _fld__Application;

        private string _org__Application;

        private System.Guid _fld__ID;

        private System.Guid _org__ID;

        private System.Guid _fld__ContentID;

        private System.Guid _org__ContentID;

        private System.DateTime _fld__Start;

        private System.DateTime _org__Start;

        private System.DateTime _fld__End;

        private System.DateTime _org__End;

        private string _fld__RecurringRule;

        private string _org__RecurringRule;

        private System.Guid _fld__RecurrenceParentID;

        private System.Guid _org__RecurrenceParentID;

        /// <summary>
        /// Relies on ContentItem, which is null unless the event is in the Created or Read state,
        /// so this only works for a stored event.
        /// </summary>
        public string EventTitle
        {
            get
            {
                return ContentItem.GetMetaData("Title").ToString();
            }
        }

        /// <summary>
        /// The content item is looked up in the CMS content provider whose name matches this
        /// object's mapper provider, by ContentID; in any other state the result is null.
        /// </summary>
        public Telerik.Cms.Engine.IContent ContentItem
        {
            get
            {
                Nolics.ORMapper.Base.IOdbClass self = this;
                if (self.CurrentState == Nolics.ORMapper.Base.OdbObjectStates.Created || self.CurrentState == Nolics.ORMapper.Base.OdbObjectStates.Read)
                {
                    string providerName = ((Nolics.ORMapper.Base.IOdbView)this).Provider.Name;
                    return Telerik.Cms.Engine.ContentManager.Providers[providerName].GetContent(ContentID);
                }
                return null;
            }
        }

        public CntEvent()
            : base()
        {
            Nolics.ORMapper.Base.OdbClassHelper.ContructClass(this);
        }

        /// <summary>
        /// These explicit members expose the bookkeeping fields read-only to the mapper; only
        /// OdbClassHelper calls change them.
        /// </summary>
        Nolics.ORMapper.Base.OdbDataProvider Nolics.ORMapper.Base.IOdbView.Provider
        {
            get
            {
                return this.nn_provider;
            }
        }

        Nolics.ORMapper.Base.ObDataCache Nolics.ORMapper.Base.IOdbView.Cache
        {
            get
            {
                return this.nn_cache;
            }
        }

        Nolics.ORMapper.Base.OdbObjectStates Nolics.ORMapper.Base.IOdbClass.CurrentState
        {
            get
            {
                return this.nn_state;
            }
        }

        Nolics.ORMapper.Base.Transaction Nolics.ORMapper.Base.IOdbClass.CurrentTransaction
        {
            get
            {
                return this.nn_transaction;
            }
        }

        /// <summary>
        /// Application and ID form the primary key; their setters go through CheckCPAssign while
        /// the other columns use CheckAssign. The 50-character limit is enforced at commit in
        /// nn_verifyData, not here.
        /// </summary>
        [NControlProperty(NControlPropertyTypes.Key)]
        [StringValue(Length = 50)]
        public virtual string Application
        {
            get
            {
                return this._fld__Application;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "Application", this._fld__Application, value);
                this._fld__Application = value;
                this.FirePropertyChanged("Application");
            }
        }

        /// <summary>
        /// Left at Guid.Empty until Create, which then generates a new Guid.
        /// </summary>
        [GuidValue(AutoGenGUID = true)]
        [NControlProperty(NControlPropertyTypes.Key, Ordinal = 1)]
        public virtual System.Guid ID
        {
            get
            {
                return this._fld__ID;
            }
            set
            {
                OdbClassHelper.CheckCPAssign(this, "ID", this._fld__ID, value);
                this._fld__ID = value;
                this.FirePropertyChanged("ID");
            }
        }

        [GuidValue]
        public virtual System.Guid ContentID
        {
            get
            {
                return this._fld__ContentID;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "ContentID", this._fld__ContentID, value);
                this._fld__ContentID = value;
                this.FirePropertyChanged("ContentID");
            }
        }

        /// <summary>
        /// Start and End are converted with UtcDateTimeValueAttribute on load and save, which is
        /// why GetEvents converts its bounds with GetUtcTime before comparing.
        /// </summary>
        [Telerik.DataAccess.CustomTypes.UtcDateTimeValue]
        public virtual System.DateTime Start
        {
            get
            {
                return this._fld__Start;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "Start", this._fld__Start, value);
                this._fld__Start = value;
                this.FirePropertyChanged("Start");
            }
        }

        [Telerik.DataAccess.CustomTypes.UtcDateTimeValue]
        public virtual System.DateTime End
        {
            get
            {
                return this._fld__End;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "End", this._fld__End, value);
                this._fld__End = value;
                this.FirePropertyChanged("End");
            }
        }

        /// <summary>
        /// The 1024-character limit is checked at commit in nn_verifyData.
        /// </summary>
        [StringValue(Length = 1024)]
        public virtual string RecurringRule
        {
            get
            {
                return this._fld__RecurringRule;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "RecurringRule", this._fld__RecurringRule, value);
                this._fld__RecurringRule = value;
                this.FirePropertyChanged("RecurringRule");
            }
        }

        /// <summary>
        /// Stored as a plain Guid column; nn_GetForeignKey declares no foreign key for it.
        /// </summary>
        [GuidValue]
        public virtual System.Guid RecurrenceParentID
        {
            get
            {
                return this._fld__RecurrenceParentID;
            }
            set
            {
                OdbClassHelper.CheckAssign(this, "RecurrenceParentID", this._fld__RecurrenceParentID, value);
                this._fld__RecurrenceParentID = value;
                this.FirePropertyChanged("RecurrenceParentID");
            }
        }

        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// Both accessors are Synchronized, so adding and removing handlers lock on this instance.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.propertyChangedHandler += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.propertyChangedHandler -= value;
            }
        }

        /// <summary>
        /// Every property setter calls this after storing the new value, so handlers see the
        /// updated field.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(this.propertyChangedHandler, this, propertyName);
        }


        /// <summary>
        /// A fresh event, before Create has set its ID, has ID equal to Guid.Empty and so gets the
        /// DBNull key; a key with values exists only once both Application and ID are set.
        /// </summary>
        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetPrimaryKey()
        {
            if ((((this._fld__Application == null) || (this._fld__ID == default(System.Guid)))))
            {
                return new PrimaryKey(this.nn_provider, System.DBNull.Value);
            }

            return new PrimaryKey(this.nn_provider, this._fld__Application, this._fld__ID);
        }

        /// <summary>
        /// The order is fixed: BeginLoadClass, then the column values, then EndLoadClass, which
        /// sets state, transaction, provider and cache through ref and returns the view the mapper
        /// keeps.
        /// </summary>
        Nolics.ORMapper.Base.IOdbView Nolics.ORMapper.Base.IOdbView.LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo)
        {
            Nolics.ORMapper.Base.OdbClassHelper.BeginLoadClass(this, serInfo);

            this.nn_LoadDSData(serInfo);

            return Nolics.ORMapper.Base.OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, 
                ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
        }

        /// <summary>
        /// Each column is read twice: the false flag gives the current value and true gives the
        /// original. Guid and UTC date columns go through their attributes' ValueFromDS conversion.
        /// </summary>
        protected virtual void nn_LoadDSData(Nolics.ORMapper.Base.OdbSerializationLoad serInfo)
        {
            this._fld__Application = (string)serInfo.GetValue("Application", false);
            this._org__Application = (string)serInfo.GetValue("Application", true);
            this._fld__ID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", false));
            this._org__ID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("ID", true));
            this._fld__ContentID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", false));
            this._org__ContentID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("ContentID", true));
            this._fld__Start = Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("Start", false));
            this._org__Start = Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("Start", true));
            this._fld__End = Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("End", false));
            this._org__End = Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueFromDS(serInfo.GetValue("End", true));
            this._fld__RecurringRule = (string)serInfo.GetValue("RecurringRule", false);
            this._org__RecurringRule = (string)serInfo.GetValue("RecurringRule", true);
            this._fld__RecurrenceParentID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("RecurrenceParentID", false));
            this._org__RecurrenceParentID = Nolics.ORMapper.Base.GuidValueAttribute.ValueFromDS(serInfo.GetValue("RecurrenceParentID", true));

        }

        void Nolics.ORMapper.Base.IOdbView.LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
        {
            this.nn_LoadedDSData(loader);
        }

        /// <summary>
        /// Empty hook for work after group loading; nothing here depends on it.
        /// </summary>
        protected virtual void nn_LoadedDSData(Nolics.ORMapper.Base.GroupLoader loader)
        {
        }

        void Nolics.ORMapper.Base.IOdbView.SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
        {
            OdbClassHelper.SaveClass(this, serInfo);

            this.nn_SaveDSData(serInfo);
        }

        /// <summary>
        /// Each column is written with both its current and original value, converted back with
        /// ValueToDS for Guid and UTC date columns.
        /// </summary>
        protected virtual void nn_SaveDSData(Nolics.ORMapper.Base.OdbSerializationSave serInfo)
        {
            serInfo.SetValue("Application", this, this._fld__Application, this._org__Application, typeof(string));
            serInfo.SetValue("ID", this, GuidValueAttribute.ValueToDS(this._fld__ID), GuidValueAttribute.ValueToDS(this._org__ID), typeof(System.Guid));
            serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS(this._fld__ContentID), GuidValueAttribute.ValueToDS(this._org__ContentID), typeof(System.Guid));
            serInfo.SetValue("Start", this, Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueToDS(this._fld__Start), Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueToDS(this._org__Start), typeof(System.DateTime));
            serInfo.SetValue("End", this, Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueToDS(this._fld__End), Telerik.DataAccess.CustomTypes.UtcDateTimeValueAttribute.ValueToDS(this._org__End), typeof(System.DateTime));
            serInfo.SetValue("RecurringRule", this, this._fld__RecurringRule, this._org__RecurringRule, typeof(string));
            serInfo.SetValue("RecurrenceParentID", this, GuidValueAttribute.ValueToDS(this._fld__RecurrenceParentID), GuidValueAttribute.ValueToDS(this._org__RecurrenceParentID), typeof(System.Guid));

        }

        /// <summary>
        /// An empty ID is replaced with a new Guid, then nn_committed copies the current values
        /// into the originals before CreateClass. A later undo therefore restores the generated ID,
        /// not Guid.Empty.
        /// </summary>
        public virtual void Create(Nolics.ORMapper.Base.Transaction tran, Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache)
        {
            if ((this._fld__ID == default(System.Guid)))
            {
                this._fld__ID = System.Guid.NewGuid();
            }
            this.nn_committed();
            Nolics.ORMapper.Base.OdbClassHelper.CreateClass(this, tran, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        void Nolics.ORMapper.Base.IOdbClass.Undelete()
        {
            Nolics.ORMapper.Base.OdbClassHelper.UndeleteClass(this, ref this.nn_state);
        }

        void Nolics.ORMapper.Base.IOdbView.Attach(Nolics.ORMapper.Base.OdbDataProvider provider, Nolics.ORMapper.Base.ObDataCache cache)
        {
            Nolics.ORMapper.Base.OdbClassHelper.AttachProvider(this, provider, cache, ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        /// <summary>
        /// The nn_DeleteObject hook runs before DeleteClass changes the state.
        /// </summary>
        public virtual void Delete()
        {
            this.nn_DeleteObject();
            Nolics.ORMapper.Base.OdbClassHelper.DeleteClass(this, ref this.nn_state);
        }

        protected virtual void nn_DeleteObject()
        {
        }

        /// <summary>
        /// Runs when a commit begins: VerifyClass first, then the column length checks. An
        /// Application of 51 characters throws LengthException("Application", 50) here, even though
        /// its setter accepted the value.
        /// </summary>
        void Nolics.ORMapper.Base.IOdbClass.BeginCommit()
        {
            Nolics.ORMapper.Base.OdbClassHelper.VerifyClass(this);
            this.nn_verifyData();
        }

        protected virtual void nn_verifyData()
        {
            if ((((this.Application != null) && (this.Application.Length > 50))))
            {
                throw new Nolics.ORMapper.Base.LengthException("Application", 50);
            }
            if ((((this.RecurringRule != null) && (this.RecurringRule.Length > 1024))))
            {
                throw new Nolics.ORMapper.Base.LengthException("RecurringRule", 1024);
            }
        }

        void Nolics.ORMapper.Base.IOdbClass.Join(Nolics.ORMapper.Base.Transaction tran)
        {
            Nolics.ORMapper.Base.OdbClassHelper.JoinTransaction(this, tran, ref this.nn_transaction, ref this.nn_state);
        }

        /// <summary>
        /// After the helper removes the object from the transaction, a rollback (undo true)
        /// restores every column from its original, and a successful commit makes the current
        /// values the new originals.
        /// </summary>
        void Nolics.ORMapper.Base.IOdbClass.Leave(Nolics.ORMapper.Base.Transaction tran, bool undo)
        {
            Nolics.ORMapper.Base.OdbClassHelper.LeaveTransaction(this, tran, undo, ref this.nn_transaction, ref this.nn_state);
            if (undo)
            {
                this.nn_undo();
            }
            else
            {
                this.nn_committed();
            }
        }

        protected virtual void nn_undo()
        {
            this._fld__Application = this._org__Application;
            this._fld__ID = this._org__ID;
            this._fld__ContentID = this._org__ContentID;
            this._fld__Start = this._org__Start;
            this._fld__End = this._org__End;
            this._fld__RecurringRule = this._org__RecurringRule;
            this._fld__RecurrenceParentID = this._org__RecurrenceParentID;

        }

        protected virtual void nn_committed()
        {
            this._org__Application = this._fld__Application;
            this._org__ID = this._fld__ID;
            this._org__ContentID = this._fld__ContentID;
            this._org__Start = this._fld__Start;
            this._org__End = this._fld__End;
            this._org__RecurringRule = this._fld__RecurringRule;
            this._org__RecurrenceParentID = this._fld__RecurrenceParentID;

        }

        /// <summary>
        /// CntEvent declares no foreign keys, so both overloads return null for any index or type.
        /// </summary>
        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(int index)
        {
            return this.nn_GetForeignKey(index);
        }

        Nolics.ORMapper.Base.ObKey Nolics.ORMapper.Base.IOdbClass.GetForeignKey(System.Type keyType)
        {
            return this.nn_GetForeignKey(keyType);
        }

        protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(int index)
        {
            return null;
        }

        protected virtual Nolics.ORMapper.Base.ObKey nn_GetForeignKey(System.Type keyType)
        {
            return null;
        }
    }
}
