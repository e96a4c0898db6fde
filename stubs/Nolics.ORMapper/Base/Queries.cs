// Stand-in for the Nolics ORMapper library (which can't be had here): the query collections that
// load objects through a provider, and the designer's toolbox declarations.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace Nolics.ORMapper.Base
{
    /// <summary>
    /// A list of T loaded through a provider: the query's parameter row goes to the provider's
    /// ExecQuery, and the result comes back as objects.
    /// </summary>
    public abstract class QueryBase<T> : BindingList<T> where T : IOdbView
    {
        private readonly List<IOdbView> groupedObjects = new List<IOdbView>();

        /// <summary>The provider to load from; the active provider when not set.</summary>
        public OdbDataProvider Provider { get; set; }

        /// <summary>Loaded objects that are not of type T.</summary>
        public List<IOdbView> GroupedObjects
        {
            get { return groupedObjects; }
        }

        /// <summary>The name under which OdbClassManager knows the query; for a query built at run time, the full name of T.</summary>
        protected virtual string QueryName
        {
            get { return typeof(T).FullName; }
        }

        /// <summary>The type of the objects that the query class loads.</summary>
        protected static Type QueryType(Type queryClass)
        {
            while (!queryClass.IsGenericType || queryClass.GetGenericTypeDefinition() != typeof(QueryBase<>))
                queryClass = queryClass.BaseType;
            return queryClass.GetGenericArguments()[0];
        }

        protected abstract DataRow FillQueryParameters(DataTable dtQuery);

        protected OdbDataProvider GetProvider()
        {
            return Provider ?? OdbDataProvider.Current;
        }

        protected ObDataCache GetCache()
        {
            return ObDataCache.Current;
        }

        /// <summary>Replaces the contents with the window of matching objects; maxElements 0 takes them all.</summary>
        internal void LoadWindow(int maxElements, int fromElement)
        {
            Clear();
            groupedObjects.Clear();
            DataSet query = new DataSet();
            DataTable table = query.Tables.Add(QueryName);
            DataRow row = FillQueryParameters(table);
            table.Rows.Add(row);
            OdbQuerySerialization parameters = new OdbQuerySerialization(row);
            parameters.SetValue("$maxElements", this, maxElements, maxElements, typeof(int));
            parameters.SetValue("$fromElement", this, fromElement, fromElement, typeof(int));
            GroupLoader loader = new GroupLoader(GetProvider(), GetCache(), null);
            loader.Load(GetProvider().ExecQuery(query));
            foreach (IOdbView obj in loader)
            {
                if (obj is T)
                    Add((T)obj);
                else
                    groupedObjects.Add(obj);
            }
        }
    }

    /// <summary>A query class: its [QueryCondition] properties, written by nn_SaveQueryData, make its conditions.</summary>
    public abstract class QueryProcedure<T> : QueryBase<T> where T : IOdbView
    {
        protected override string QueryName
        {
            get { return ((QueryProcedureAttribute)Attribute.GetCustomAttribute(GetType(), typeof(QueryProcedureAttribute))).Name; }
        }

        protected override DataRow FillQueryParameters(DataTable dtQuery)
        {
            DataRow row = dtQuery.NewRow();
            nn_SaveQueryData(new OdbQuerySerialization(row));
            return row;
        }

        /// <summary>Writes the values of the query's conditions.</summary>
        protected virtual void nn_SaveQueryData(OdbQuerySerialization serInfo)
        {
        }

        /// <summary>Loads the matching objects, at most MaxRows when the query sets it.</summary>
        public void Load()
        {
            LoadAll();
        }

        public void LoadAll()
        {
            LoadWindow(OdbClassManager.GetQueryInfo(QueryName, true).MaxRows, 0);
        }

        /// <summary>Loads maxElements objects from the fromElement-th on.</summary>
        public void Load(int maxElements, int fromElement)
        {
            LoadWindow(maxElements, fromElement);
        }
    }

    /// <summary>A query on T whose conditions are added at run time.</summary>
    public class Query<T> : QueryBase<T> where T : IOdbView
    {
        private readonly List<QueryElement> conditions = new List<QueryElement>();

        /// <summary>The order, as property names each with an optional ASC or DESC, separated by commas.</summary>
        public string OrderBy { get; set; }

        public void AndCondition(string path, QueryCondition condition, object queryValue)
        {
            QueryElement element = new QueryElement();
            element.Path = path;
            element.Condition = condition;
            element.ConditionValue = queryValue;
            conditions.Add(element);
        }

        protected override DataRow FillQueryParameters(DataTable dtQuery)
        {
            DataRow row = dtQuery.NewRow();
            OdbQuerySerialization parameters = new OdbQuerySerialization(row);
            for (int i = 1; i <= conditions.Count; i++)
            {
                QueryElement c = conditions[i - 1];
                parameters.SetValue("$cond_type" + i, this, c.Condition.ToString(), null, typeof(string));
                parameters.SetValue("$cond_or" + i, this, c.ConditionOr, null, typeof(bool));
                parameters.SetValue("$cond_property" + i, this, c.Path, null, typeof(string));
                parameters.SetValue("p" + i, this, c.ConditionValue, null, c.ConditionValue == null ? typeof(object) : c.ConditionValue.GetType());
            }
            parameters.SetValue("$orderBy", this, OrderBy ?? "", null, typeof(string));
            return row;
        }

        public void LoadAll()
        {
            LoadWindow(0, 0);
        }
    }

    /// <summary>One condition of a query built at run time; ConditionOr starts a new OR set with it.</summary>
    public class QueryElement
    {
        public string Path { get; set; }
        public QueryCondition Condition { get; set; }
        public bool ConditionOr { get; set; }
        public object ConditionValue { get; set; }
    }
}
