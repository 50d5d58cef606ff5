// A plain stand-in for the content management host, which can't be had: the content provider base class
// with its content items in memory and its create, update and delete commands, the provider collection,
// the command event arguments, the template loader and the two dialog controls. It holds only what the
// events back end calls, and lets that code run; it is not the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Telerik.Cms.Engine.Data.Providers;

namespace Telerik
{
    public class ExecutingEventArgs : EventArgs
    {
        public ExecutingEventArgs(string commandName, object commandArguments)
        {
            CommandName = commandName;
            CommandArguments = commandArguments;
        }

        public string CommandName { get; private set; }

        public object CommandArguments { get; private set; }
    }

    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(string commandName, object data)
        {
            CommandName = commandName;
            Data = data;
        }

        public string CommandName { get; private set; }

        public object Data { get; private set; }
    }

    public class ProviderDatabaseUpgradeException : ProviderException
    {
        public ProviderDatabaseUpgradeException(ProviderBase provider)
            : base("The database of provider " + provider.Name + " needs an upgrade, which requires full trust.")
        {
        }
    }
}

namespace Telerik.Cms.Engine
{
    public enum ContentStatus
    {
        Draft,
        Published
    }

    public interface IContent
    {
        Guid ID { get; }

        string ProviderName { get; }

        ContentStatus Status { get; set; }

        IList<string> Tags { get; }

        object GetMetaData(string name);

        void SetMetaData(string name, object value);
    }

    public class Content : IContent
    {
        private readonly Dictionary<string, object> metaData = new Dictionary<string, object>();

        public Content(Guid id, string providerName)
        {
            ID = id;
            ProviderName = providerName;
            Tags = new List<string>();
        }

        public Guid ID { get; private set; }

        public string ProviderName { get; private set; }

        public ContentStatus Status { get; set; }

        public IList<string> Tags { get; private set; }

        public object GetMetaData(string name)
        {
            object value;
            return metaData.TryGetValue(name, out value) ? value : null;
        }

        public void SetMetaData(string name, object value)
        {
            metaData[name] = value;
        }
    }

    public interface IMetaSearchInfo
    {
        string Key { get; }

        object Value { get; }
    }

    /// <summary>
    /// Matches the content items whose metadata field Key equals Value.
    /// </summary>
    public class MetaSearchInfo : IMetaSearchInfo
    {
        public MetaSearchInfo(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public object Value { get; private set; }
    }

    public class ContentProviderCollection : ProviderCollection
    {
        public new DefaultProvider this[string name]
        {
            get { return (DefaultProvider)base[name]; }
        }
    }

    public static class ContentManager
    {
        private static readonly ContentProviderCollection providers = new ContentProviderCollection();

        public static ContentProviderCollection Providers
        {
            get { return providers; }
        }
    }
}

namespace Telerik.Cms.Engine.Data.Providers
{
    public abstract class DefaultProvider : ProviderBase
    {
        private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

        private readonly List<IContent> items = new List<IContent>();

        protected OdbDataProvider odbProvider;

        public string Application { get; private set; }

        public abstract string ContentItemKey { get; }

        public abstract string ContentTagKey { get; }

        public abstract string ContentCategoryKey { get; }

        public abstract string ContentPageKey { get; }

        public abstract string ContentProviderKey { get; }

        public abstract bool StreamingIsEnabled { get; set; }

        public abstract long StreamingChunkSize { get; set; }

        public abstract string DefaultStreamingProvider { get; }

        public abstract ITemplate ShareContentDialogLayoutTemplate { get; }

        public abstract ITemplate SelectContentDialogLayoutTemplate { get; }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            Application = config["applicationName"] ?? "/";
            odbProvider = new OdbDataProvider(name);
        }

        public DateTime GetUtcTime(DateTime time)
        {
            return time.ToUniversalTime();
        }

        public string GetVariable(string name, bool perApplication)
        {
            lock (variables)
            {
                string value;
                return variables.TryGetValue(VariableKey(name, perApplication), out value) ? value : null;
            }
        }

        public void SetVariable(string name, string value, bool perApplication)
        {
            lock (variables)
            {
                variables[VariableKey(name, perApplication)] = value;
            }
        }

        private string VariableKey(string name, bool perApplication)
        {
            return perApplication ? Application + "|" + name : name;
        }

        public IContent CreateContent()
        {
            return new Content(Guid.NewGuid(), Name);
        }

        /// <summary>
        /// Stores the item: the "CreateContent" command for a new item, "UpdateContent" for a stored one.
        /// </summary>
        public void SaveContent(IContent content)
        {
            bool isNew = GetContent(content.ID) == null;
            Execute(isNew ? "CreateContent" : "UpdateContent", content, delegate
            {
                if (isNew)
                {
                    items.Add(content);
                }
            });
        }

        public void DeleteContent(Guid id)
        {
            IContent content = GetContent(id);
            if (content != null)
            {
                Execute("DeleteContent", content, delegate { items.Remove(content); });
            }
        }

        public IContent GetContent(Guid id)
        {
            return items.Find(item => item.ID == id);
        }

        /// <summary>
        /// The items with the tag, the status and every filter's metadata value (an empty or null one
        /// leaves that out), from index from, at most max of them (0: all). The stand-in keeps them in the
        /// order they were created, and has no parent items.
        /// </summary>
        public IList GetContent(int from, int max, string sortExpression, string tagName, ContentStatus? status, Guid[] parentIds, params IMetaSearchInfo[] filter)
        {
            IEnumerable<IContent> found = items.Where(item =>
                (string.IsNullOrEmpty(tagName) || item.Tags.Contains(tagName))
                && (status == null || item.Status == status)
                && (filter == null || filter.All(f => Equals(item.GetMetaData(f.Key), f.Value)))).Skip(from);
            return (max > 0 ? found.Take(max) : found).ToList();
        }

        private void Execute(string commandName, IContent content, Action command)
        {
            OnExecuting(new ExecutingEventArgs(commandName, content), true);
            command();
            OnExecuted(new ExecutedEventArgs(commandName, content), true);
        }

        protected virtual void OnExecuting(ExecutingEventArgs args, bool fireEvents)
        {
        }

        protected virtual void OnExecuted(ExecutedEventArgs args, bool fireEvents)
        {
        }
    }
}

namespace Telerik.Cms.Engine.WebControls
{
    public class ShareContentDialog : Control
    {
    }

    public class SelectContentDialog : Control
    {
    }
}

namespace Telerik.Web
{
    /// <summary>
    /// A template that puts its markup into the container as it stands.
    /// </summary>
    public class MarkupTemplate : ITemplate
    {
        private readonly string markup;

        public MarkupTemplate(string markup)
        {
            this.markup = markup;
        }

        public void InstantiateIn(Control container)
        {
            container.Controls.Add(new LiteralControl(markup));
        }
    }
}

namespace Telerik.Framework.Web
{
    public static class ControlUtils
    {
        /// <summary>
        /// Reads the layout template embedded in assemblyInfo's assembly under resourceName. The stand-in
        /// has no template files, so templatePath is not used.
        /// </summary>
        public static ITemplate GetTemplate(string templatePath, string resourceName, Type assemblyInfo, Type resourceInfo, Type containerType, string providerName)
        {
            Stream stream = assemblyInfo.Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new ArgumentException("No resource " + resourceName + " in " + assemblyInfo.Assembly.GetName().Name + ".", "resourceName");
            }
            using (StreamReader reader = new StreamReader(stream))
            {
                return new Telerik.Web.MarkupTemplate(reader.ReadToEnd());
            }
        }
    }
}
