// Stand-in for the Nolics ORMapper library (which can't be had here): the registry of the entity
// and query classes that DataConnection.Initialize finds in an assembly.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public static class OdbClassManager
    {
        private static readonly Dictionary<Type, OdbClassInfo> classes = new Dictionary<Type, OdbClassInfo>();
        private static readonly Dictionary<string, OdbQueryInfo> queries = new Dictionary<string, OdbQueryInfo>();

        /// <summary>Registers the [NObject] classes and the [QueryProcedure] queries of an assembly.</summary>
        internal static void Register(Assembly assembly)
        {
            lock (classes)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    NObjectAttribute nobject = (NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute), false);
                    if (nobject != null && !classes.ContainsKey(type))
                    {
                        classes[type] = new OdbClassInfo(type, nobject.TableName);
                    }
                }
                foreach (OdbClassInfo info in classes.Values)
                {
                    classes.TryGetValue(info.ActualClass.BaseType, out info.parent);
                }
                foreach (Type type in assembly.GetTypes())
                {
                    QueryProcedureAttribute qp = (QueryProcedureAttribute)Attribute.GetCustomAttribute(type, typeof(QueryProcedureAttribute), false);
                    if (qp != null)
                    {
                        queries[qp.Name] = new OdbQueryInfo(type, qp);
                    }
                }
            }
        }

        public static OdbClassInfo GetClassInfo(Type type, bool throwIfMissing)
        {
            lock (classes)
            {
                OdbClassInfo info;
                if (!classes.TryGetValue(type, out info) && throwIfMissing)
                    throw new NolnetException("errNoClass", "{0} is not a registered class.", type.FullName);
                return info;
            }
        }

        internal static OdbClassInfo GetClassInfoByTable(string tableName)
        {
            lock (classes)
            {
                foreach (OdbClassInfo info in classes.Values)
                {
                    if (info.TableName == tableName)
                        return info;
                }
            }
            throw new NolnetException("errNoClass", "No registered class is stored in {0}.", tableName);
        }

        /// <summary>The registered classes derived directly from the given one.</summary>
        public static List<OdbClassInfo> GetChildClassInfo(Type type)
        {
            List<OdbClassInfo> children = new List<OdbClassInfo>();
            lock (classes)
            {
                foreach (OdbClassInfo info in classes.Values)
                {
                    if (info.Parent != null && info.Parent.ActualClass == type)
                        children.Add(info);
                }
            }
            return children;
        }

        internal static List<OdbClassInfo> AllClasses()
        {
            lock (classes)
            {
                return new List<OdbClassInfo>(classes.Values);
            }
        }

        /// <summary>
        /// A registered query by its name; the full name of a registered class stands for a query
        /// built at run time on that class.
        /// </summary>
        public static OdbQueryInfo GetQueryInfo(string name, bool throwIfMissing)
        {
            lock (classes)
            {
                OdbQueryInfo info;
                if (!queries.TryGetValue(name, out info))
                {
                    foreach (OdbClassInfo cls in classes.Values)
                    {
                        if (cls.ActualClass.FullName == name)
                            queries[name] = info = new OdbQueryInfo(cls);
                    }
                }
                if (info == null && throwIfMissing)
                    throw new NolnetException("errNoQuery", "{0} is not a registered query.", name);
                return info;
            }
        }

        /// <summary>A stored class: its table, its columns and its keys.</summary>
        public class OdbClassInfo
        {
            internal OdbClassInfo parent;
            private List<KeyValuePair<string, Type>> columns;
            private string[] keyColumns;

            internal OdbClassInfo(Type type, string tableName)
            {
                ActualClass = type;
                TableName = tableName;
            }

            public Type ActualClass { get; private set; }
            public string TableName { get; private set; }

            public OdbClassInfo Parent
            {
                get { return parent; }
            }

            /// <summary>The topmost registered class that this one derives from, or this one.</summary>
            public Type BaseClass
            {
                get { return parent == null ? ActualClass : parent.BaseClass; }
            }

            public List<FieldValueAttribute> AllFields
            {
                get { return FieldValueAttribute.FieldsOf(ActualClass); }
            }

            /// <summary>The columns and their types, as the class's SaveDSData writes them.</summary>
            internal List<KeyValuePair<string, Type>> Columns
            {
                get
                {
                    if (columns == null)
                    {
                        OdbSerializationSave save = new OdbSerializationSave();
                        NewObject().SaveDSData(save);
                        columns = save.Columns;
                    }
                    return columns;
                }
            }

            /// <summary>The key columns, from the parameters (p__Name) of the nested PrimaryKey class's constructor.</summary>
            internal string[] KeyColumns
            {
                get
                {
                    if (keyColumns != null)
                        return keyColumns;
                    Type keyType = ActualClass.GetNestedType("PrimaryKey");
                    foreach (ConstructorInfo ci in keyType.GetConstructors())
                    {
                        ParameterInfo[] ps = ci.GetParameters();
                        if (ps.Length > 1 && ps[1].Name.StartsWith("p__"))
                        {
                            string[] keys = new string[ps.Length - 1];
                            for (int i = 1; i < ps.Length; i++)
                                keys[i - 1] = FieldValueAttribute.GetValueType(ActualClass, ps[i].Name.Substring(3)).Column;
                            return keyColumns = keys;
                        }
                    }
                    throw new NolnetException("errNoKey", "{0} has no primary key.", ActualClass.FullName);
                }
            }

            /// <summary>The unique indexes by name, each with its columns in order.</summary>
            internal SortedDictionary<string, SortedList<int, string>> UniqueIndexes()
            {
                SortedDictionary<string, SortedList<int, string>> indexes = new SortedDictionary<string, SortedList<int, string>>();
                foreach (FieldValueAttribute field in AllFields)
                {
                    foreach (IndexAttribute index in ActualClass.GetProperty(field.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetCustomAttributes(typeof(IndexAttribute), true))
                    {
                        if (!index.Unique)
                            continue;
                        if (!indexes.ContainsKey(index.Name))
                            indexes[index.Name] = new SortedList<int, string>();
                        indexes[index.Name].Add(index.Order, field.Column);
                    }
                }
                return indexes;
            }

            internal IOdbView NewObject()
            {
                return (IOdbView)Activator.CreateInstance(ActualClass, true);
            }
        }

        /// <summary>A query: the class it loads and, for a query class, its conditions.</summary>
        public class OdbQueryInfo
        {
            internal OdbQueryInfo(OdbClassInfo classInfo)
            {
                ClassInfo = classInfo;
                QueryClass = classInfo.ActualClass;
            }

            internal OdbQueryInfo(Type queryClass, QueryProcedureAttribute qp)
            {
                QueryClass = queryClass;
                IsProcedureQuery = true;
                MaxRows = qp.MaxRows;
                OrderBy = qp.OrderBy;
                Type loaded = queryClass;
                while (!loaded.IsGenericType || loaded.GetGenericTypeDefinition() != typeof(QueryProcedure<>))
                    loaded = loaded.BaseType;
                ClassInfo = GetClassInfo(loaded.GetGenericArguments()[0], true);
                Conditions = new List<QueryConditionInfo>();
                foreach (PropertyInfo p in queryClass.GetProperties())
                {
                    QueryConditionAttribute qc = (QueryConditionAttribute)Attribute.GetCustomAttribute(p, typeof(QueryConditionAttribute));
                    if (qc != null)
                    {
                        QueryConditionInfo info = new QueryConditionInfo();
                        info.Condition = qc;
                        info.Field = FieldValueAttribute.GetValueType(queryClass, p.Name);
                        Conditions.Add(info);
                    }
                }
            }

            public Type QueryClass { get; private set; }
            public OdbClassInfo ClassInfo { get; private set; }
            public bool IsProcedureQuery { get; private set; }
            public int MaxRows { get; private set; }
            public string OrderBy { get; private set; }
            public List<QueryConditionInfo> Conditions { get; private set; }

            /// <summary>History queries are not kept by this stand-in.</summary>
            public bool IsHistory
            {
                get { return false; }
            }

            /// <summary>No query here names a load group.</summary>
            public string QueryGroup
            {
                get { return null; }
            }
        }

        /// <summary>A condition of a query with the query property that holds its value.</summary>
        public class QueryConditionInfo
        {
            public QueryConditionAttribute Condition { get; set; }
            public FieldValueAttribute Field { get; set; }
        }
    }
}
