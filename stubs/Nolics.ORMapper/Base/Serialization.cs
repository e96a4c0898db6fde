// Stand-in for the Nolics ORMapper library (which can't be had here): the carriers between an
// object's fields and the rows of the data store, and the group loader that turns rows into objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Nolics.ORMapper.Base
{
    /// <summary>Reads an object's columns from a loaded row.</summary>
    public class OdbSerializationLoad
    {
        private readonly DataRow row;

        internal OdbSerializationLoad(DataRow row, OdbDataProvider provider, ObDataCache cache)
        {
            this.row = row;
            Provider = provider;
            Cache = cache;
        }

        public OdbDataProvider Provider { get; private set; }
        public ObDataCache Cache { get; private set; }

        /// <summary>The stored value, or null; a loaded row's original is its current value.</summary>
        public object GetValue(string name, bool original)
        {
            if (!row.Table.Columns.Contains(name) || row.IsNull(name))
                return null;
            return row[name];
        }
    }

    /// <summary>Collects an object's columns: each with its current value, its original value and its type.</summary>
    public class OdbSerializationSave
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, object[]> values = new Dictionary<string, object[]>();

        /// <summary>A column written twice keeps the later values.</summary>
        public void SetValue(string name, object obj, object value, object orgValue, Type type)
        {
            if (!values.ContainsKey(name))
                names.Add(name);
            values[name] = new object[] { value, orgValue, type };
        }

        internal List<string> Names
        {
            get { return names; }
        }

        internal object Value(string name, bool original)
        {
            return values[name][original ? 1 : 0];
        }

        internal List<KeyValuePair<string, Type>> Columns
        {
            get
            {
                List<KeyValuePair<string, Type>> columns = new List<KeyValuePair<string, Type>>();
                foreach (string name in names)
                    columns.Add(new KeyValuePair<string, Type>(name, (Type)values[name][2]));
                return columns;
            }
        }
    }

    /// <summary>Writes a query's values into its parameter row, one column each.</summary>
    public class OdbQuerySerialization
    {
        private readonly DataRow row;

        internal OdbQuerySerialization(DataRow row)
        {
            this.row = row;
        }

        public void SetValue(string name, object obj, object value, object orgValue, Type type)
        {
            if (!row.Table.Columns.Contains(name))
                row.Table.Columns.Add(name, type.IsEnum ? typeof(int) : type);
            row[name] = value ?? DBNull.Value;
        }
    }

    /// <summary>
    /// Turns the tables of a query result, each named after the table of a registered class, into
    /// objects of that class, in the order of the rows.
    /// </summary>
    public class GroupLoader : IEnumerable
    {
        private readonly OdbDataProvider provider;
        private readonly ObDataCache cache;
        private readonly List<IOdbView> loaded = new List<IOdbView>();

        public GroupLoader(OdbDataProvider provider, ObDataCache cache, string groupName)
        {
            this.provider = provider;
            this.cache = cache;
            GroupName = groupName;
        }

        public string GroupName { get; private set; }

        public void Load(DataSet data)
        {
            int first = loaded.Count;
            foreach (DataTable table in data.Tables)
            {
                OdbClassManager.OdbClassInfo info = OdbClassManager.GetClassInfoByTable(table.TableName);
                foreach (DataRow row in table.Rows)
                    loaded.Add(info.NewObject().LoadDSData(new OdbSerializationLoad(row, provider, cache)));
            }
            for (int i = first; i < loaded.Count; i++)
                loaded[i].LoadedDSData(this);
        }

        /// <summary>The object loaded as the root "item_N", that is the Nth object, or null.</summary>
        public object GetRoot(string name)
        {
            int index;
            if (name.StartsWith("item_") && int.TryParse(name.Substring(5), out index) && index < loaded.Count)
                return loaded[index];
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return loaded.GetEnumerator();
        }
    }
}
