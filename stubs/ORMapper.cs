// A small working replacement for the object-relational mapper (namespace Nolics.ORMapper.Base), which
// no registry serves. It holds only the members that the events back end calls and keeps one in-memory
// database per process, in a System.Data DataSet that every provider shares.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public enum OdbObjectStates
    {
        Undefined,
        Created,
        Read,
        Deleted
    }

    public enum QueryCondition
    {
        Equal,
        GreaterEqual,
        LessEqual
    }

    public enum NControlPropertyTypes
    {
        Key
    }

    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    public interface IOdbClass
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
        void Delete();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
    }

    /// <summary>
    /// A named connection to the shared database. Upgrade creates the tables of the registered mapped classes.
    /// </summary>
    public class OdbDataProvider
    {
        internal static readonly DataSet Database = new DataSet();
        internal static readonly List<Type> MappedClasses = new List<Type>();

        public OdbDataProvider(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Upgrade()
        {
            lock (Database)
            {
                foreach (Type type in MappedClasses)
                {
                    string tableName = TableName(type);
                    if (Database.Tables.Contains(tableName))
                    {
                        continue;
                    }
                    DataTable table = Database.Tables.Add(tableName);
                    SortedList<int, DataColumn> key = new SortedList<int, DataColumn>();
                    foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanWrite))
                    {
                        DataColumn column = table.Columns.Add(property.Name, property.PropertyType);
                        NControlPropertyAttribute control = (NControlPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(NControlPropertyAttribute));
                        if (control != null && control.Type == NControlPropertyTypes.Key)
                        {
                            key.Add(control.Ordinal, column);
                        }
                    }
                    table.PrimaryKey = key.Values.ToArray();
                }
            }
        }

        internal static string TableName(Type type)
        {
            return ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
        }

        internal static DataTable Table(Type type)
        {
            DataTable table = Database.Tables[TableName(type)];
            if (table == null)
            {
                throw new InvalidOperationException("Table " + TableName(type) + " does not exist; upgrade the database first.");
            }
            return table;
        }

        internal static IOdbView Load(IOdbView obj, DataRow row, OdbDataProvider provider, ObDataCache cache)
        {
            IOdbView loaded = obj.LoadDSData(new OdbSerializationLoad(row, provider, cache));
            loaded.LoadedDSData(new GroupLoader());
            return loaded;
        }
    }

    public class ObDataCache
    {
        private static readonly ObDataCache current = new ObDataCache();

        public static ObDataCache Current
        {
            get { return current; }
        }
    }

    public class GroupLoader
    {
    }

    public class OdbSerializationLoad
    {
        private readonly DataRow row;

        internal OdbSerializationLoad(DataRow row, OdbDataProvider provider, ObDataCache cache)
        {
            this.row = row;
            Provider = provider;
            Cache = cache;
        }

        internal OdbDataProvider Provider { get; private set; }

        internal ObDataCache Cache { get; private set; }

        /// <summary>
        /// A freshly loaded row holds one stored value, which is both the current and the original one.
        /// </summary>
        public object GetValue(string name, bool original)
        {
            object value = row[name];
            return value == DBNull.Value ? null : value;
        }
    }

    public class OdbSerializationSave
    {
        private readonly DataRow row;

        internal OdbSerializationSave(DataRow row)
        {
            this.row = row;
        }

        public void SetValue(string name, object obj, object value, object original, Type type)
        {
            row[name] = value ?? DBNull.Value;
        }
    }

    public class Transaction
    {
        private readonly List<IOdbClass> objects = new List<IOdbClass>();

        public void Create(IOdbClass obj, OdbDataProvider provider)
        {
            obj.Create(this, provider, ObDataCache.Current);
        }

        public void Join(IOdbClass obj)
        {
            if (!objects.Contains(obj))
            {
                objects.Add(obj);
                obj.Join(this);
            }
        }

        public void Delete(IOdbClass obj)
        {
            Join(obj);
            obj.Delete();
        }

        /// <summary>
        /// Verifies every object, then writes all rows at once; on any failure no row changes and every
        /// object leaves with undo.
        /// </summary>
        public void Commit()
        {
            lock (OdbDataProvider.Database)
            {
                try
                {
                    foreach (IOdbClass obj in objects)
                    {
                        obj.BeginCommit();
                    }
                    foreach (IOdbClass obj in objects)
                    {
                        Write(obj);
                    }
                    OdbDataProvider.Database.AcceptChanges();
                }
                catch
                {
                    OdbDataProvider.Database.RejectChanges();
                    Leave(true);
                    throw;
                }
                Leave(false);
            }
        }

        private static void Write(IOdbClass obj)
        {
            DataTable table = OdbDataProvider.Table(obj.GetType());
            if (obj.CurrentState == OdbObjectStates.Created)
            {
                DataRow row = table.NewRow();
                ((IOdbView)obj).SaveDSData(new OdbSerializationSave(row));
                table.Rows.Add(row);
                return;
            }
            DataRow stored = table.Rows.Find(obj.GetPrimaryKey().Keys());
            if (stored == null)
            {
                throw new DBConcurrencyException("The row of this object no longer exists.");
            }
            if (obj.CurrentState == OdbObjectStates.Deleted)
            {
                stored.Delete();
            }
            else
            {
                ((IOdbView)obj).SaveDSData(new OdbSerializationSave(stored));
            }
        }

        private void Leave(bool undo)
        {
            foreach (IOdbClass obj in objects)
            {
                obj.Leave(this, undo);
            }
            objects.Clear();
        }
    }

    public class Query<T> : List<T> where T : IOdbView, new()
    {
        private readonly List<Predicate<DataRow>> conditions = new List<Predicate<DataRow>>();

        public OdbDataProvider Provider { get; set; }

        public string OrderBy { get; set; }

        public void AndCondition(string field, QueryCondition condition, object value)
        {
            conditions.Add(delegate(DataRow row)
            {
                int order = Comparer.Default.Compare(row.IsNull(field) ? null : row[field], value);
                return condition == QueryCondition.Equal ? order == 0
                    : condition == QueryCondition.GreaterEqual ? order >= 0 : order <= 0;
            });
        }

        public void Load()
        {
            LoadAll();
        }

        /// <summary>
        /// Loads every stored row that meets all conditions, sorted by OrderBy ("Start", "Start DESC").
        /// </summary>
        public void LoadAll()
        {
            Clear();
            lock (OdbDataProvider.Database)
            {
                DataView view = new DataView(OdbDataProvider.Table(typeof(T)), null, OrderBy, DataViewRowState.CurrentRows);
                foreach (DataRowView row in view)
                {
                    if (conditions.TrueForAll(condition => condition(row.Row)))
                    {
                        Add((T)OdbDataProvider.Load(new T(), row.Row, Provider, ObDataCache.Current));
                    }
                }
            }
        }
    }

    public abstract class ObKey
    {
        private readonly OdbDataProvider provider;

        protected ObKey(OdbDataProvider provider)
        {
            this.provider = provider;
        }

        protected ObKey(ObKey key)
            : this(key.provider)
        {
        }

        /// <summary>
        /// A null key: the object's key fields are not all set, so it matches no row.
        /// </summary>
        protected ObKey(OdbDataProvider provider, DBNull value)
            : this(provider)
        {
            IsNull = true;
        }

        public bool IsNull { get; private set; }

        public abstract object[] Keys();

        protected abstract bool KeysEqual(ObKey key);

        protected abstract int KeysHash();

        protected static int AddHash(int hash, int next)
        {
            return unchecked(hash * 31 + next);
        }
    }

    public static class OdbClass
    {
        public static IOdbClass LoadByPrimaryKey(IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
        {
            lock (OdbDataProvider.Database)
            {
                DataRow row = OdbDataProvider.Table(obj.GetType()).Rows.Find(obj.GetPrimaryKey().Keys());
                return row == null ? null : (IOdbClass)OdbDataProvider.Load((IOdbView)obj, row, provider, cache);
            }
        }
    }

    /// <summary>
    /// The state and provider bookkeeping that a mapped class hands over. Created means created in a
    /// transaction and not yet stored; a commit moves it to Read.
    /// </summary>
    public static class OdbClassHelper
    {
        public static void ContructClass(IOdbClass obj)
        {
            // A new object starts Undefined, with no provider and no transaction: nothing to set up.
        }

        public static void CheckAssign(IOdbClass obj, string name, object oldValue, object newValue)
        {
            if (obj.CurrentState == OdbObjectStates.Deleted)
            {
                throw new InvalidOperationException(name + " cannot be changed on a deleted object.");
            }
        }

        public static void CheckCPAssign(IOdbClass obj, string name, object oldValue, object newValue)
        {
            CheckAssign(obj, name, oldValue, newValue);
            if (obj.CurrentState != OdbObjectStates.Undefined && !Equals(oldValue, newValue))
            {
                throw new InvalidOperationException("The key field " + name + " cannot be changed on a stored object.");
            }
        }

        public static void PropertyChanged(PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
            // The class reads its own columns; nothing is needed before.
        }

        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
            ref Transaction transaction, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            state = OdbObjectStates.Read;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            return obj;
        }

        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
            // The class writes its own columns; nothing is needed before.
        }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            state = OdbObjectStates.Created;
            objProvider = provider;
            objCache = cache;
            tran.Join(obj);
        }

        public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            objProvider = provider;
            objCache = cache;
        }

        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            state = OdbObjectStates.Deleted;
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
            {
                state = OdbObjectStates.Read;
            }
        }

        public static void VerifyClass(IOdbClass obj)
        {
            if (obj.GetPrimaryKey().IsNull)
            {
                throw new InvalidOperationException("The primary key of " + obj.GetType().Name + " is not set.");
            }
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = tran;
        }

        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction transaction, ref OdbObjectStates state)
        {
            transaction = null;
            if (state == OdbObjectStates.Created)
            {
                state = undo ? OdbObjectStates.Undefined : OdbObjectStates.Read;
            }
            else if (undo)
            {
                UndeleteClass(obj, ref state);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NObjectAttribute : Attribute
    {
        public string ClassName { get; set; }

        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute(NControlPropertyTypes type)
        {
            Type = type;
        }

        public NControlPropertyTypes Type { get; private set; }

        public int Ordinal { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringValueAttribute : Attribute
    {
        public int Length { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GuidValueAttribute : Attribute
    {
        public bool AutoGenGUID { get; set; }

        public static Guid ValueFromDS(object value)
        {
            return value as Guid? ?? Guid.Empty;
        }

        public static object ValueToDS(Guid value)
        {
            return value;
        }
    }

    public class LengthException : Exception
    {
        public LengthException(string field, int length)
            : base(string.Format("{0} is longer than {1} characters.", field, length))
        {
        }
    }
}
