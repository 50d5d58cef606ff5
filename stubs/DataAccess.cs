// A small working replacement for the pieces of the host's data layer (namespace Telerik.DataAccess)
// that the events back end uses beside the mapper: registering mapped classes and storing dates as UTC.
using System;
using System.Linq;
using System.Reflection;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
    public static class DataConnection
    {
        /// <summary>
        /// Registers the assembly's mapped classes, whose tables OdbDataProvider.Upgrade creates. The flag
        /// is not used by this replacement.
        /// </summary>
        public static void Initialize(bool option, Assembly assembly)
        {
            lock (OdbDataProvider.Database)
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(NObjectAttribute), false)))
                {
                    if (!OdbDataProvider.MappedClasses.Contains(type))
                    {
                        OdbDataProvider.MappedClasses.Add(type);
                    }
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAttribute : Attribute
    {
    }
}

namespace Telerik.DataAccess.CustomTypes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UtcDateTimeValueAttribute : Attribute
    {
        public static DateTime ValueFromDS(object value)
        {
            return value == null ? DateTime.MinValue : DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc).ToLocalTime();
        }

        public static object ValueToDS(DateTime value)
        {
            return value.ToUniversalTime();
        }
    }
}
