/*
 * Loads one page of T items from a named query and reports the total number of matching rows.
 * AndCondition and OrCondition collect conditions in order; FillQueryParameters writes them into a
 * single DataRow as numbered columns, together with $orderBy, $History and $group. Load adds the
 * page window, sends the DataSet to the provider and adds the loaded items to the list. An
 * IExtendedSQLDataProvider supplies the real total; for any other provider the total is estimated.
 * Items that are not of type T go to GroupedObjects.
 */
using System;
using System.Data;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using System.Collections.Generic;

namespace Telerik.DataAccess.Providers
{
    public class PagingQuery<T> : QueryBase<T>
        where T: IOdbView
    {
        /// <summary>
        /// Null until the first condition is added; list order becomes the condition numbering.
        /// </summary>
        private List<QueryElement> conditions;
        private string group;
        private bool history;
        private string orderBy;

        /// <summary>
        /// Adds a condition joined with AND to the current condition set; the path must resolve to
        /// a field, or NolnetException is thrown.
        /// </summary>
        public void AndCondition(string path, QueryCondition condition, object queryValue)
        {
            Type queryType = QueryType(GetType());
            FieldValueAttribute fva = ParsePath(path, queryType);
            if (fva == null)
            {
                throw new NolnetException("errPath", "Erroneus query property {0}", path);
            }
            QueryElement newValue = new QueryElement();
            newValue.Condition = condition;
            newValue.ConditionOr = false;
            // None and SubClass take no value; for any other condition the field converts the
            // value.
            if ((newValue.Condition != QueryCondition.None)
                && (newValue.Condition != QueryCondition.SubClass))
            {
                newValue.ConditionValue = fva.GetQueryValue(queryValue);
            }
            newValue.Path = path;
            if (conditions == null)
            {
                conditions = new List<QueryElement>();
            }
            conditions.Add(newValue);
        }

        /// <summary>
        /// Numbers conditions from 1 as $cond_typeN, $cond_orN, $cond_propertyN and a value column
        /// pN. These are the columns that ExtendedSql2005Builder reads back in the same order.
        /// </summary>
        protected override DataRow FillQueryParameters(DataTable dtQuery)
        {
            DataRow parameters = dtQuery.NewRow();
            int i = 0;

            DataColumn dtCol = null;
            if (conditions != null)
            {
                foreach (QueryElement curCond in conditions)
                {
                    i++;

                    dtCol = GetColumn(dtQuery, string.Format("$cond_type{0}", i), typeof(string));
                    parameters[dtCol] = curCond.Condition.ToString();

                    dtCol = GetColumn(dtQuery, string.Format("$cond_or{0}", i), typeof(bool));
                    // The first condition's OR flag is always written as false, so the first
                    // condition never starts a new set.
                    parameters[dtCol] = i > 1 && curCond.ConditionOr;

                    dtCol = GetColumn(dtQuery, string.Format("$cond_property{0}", i), typeof(string));
                    parameters[dtCol] = curCond.Path;

                    if ((curCond.Condition != QueryCondition.None) && (curCond.Condition != QueryCondition.SubClass))
                    {
                        // The runtime type of the value gives the column type, so ConditionValue
                        // must be non-null here.
                        dtCol = GetColumn(dtQuery, string.Format("p{0}", i), curCond.ConditionValue.GetType());
                        parameters[dtCol] = curCond.ConditionValue;
                    }
                }
            }

            // $orderBy is always present and holds an empty string when no ordering is set.
            dtCol = GetColumn(dtQuery, "$orderBy", typeof(string));
            if ((orderBy != null) && (orderBy.Length > 0))
            {
                parameters[dtCol] = orderBy;
            }
            else
            {
                parameters[dtCol] = "";
            }

            // $History is added only when true; $group only when a group is set.
            if (History)
            {
                dtCol = GetColumn(dtQuery, "$History", typeof(bool));
                parameters[dtCol] = true;
            }

            if (group != null)
            {
                dtCol = GetColumn(dtQuery, "$group", typeof(string));
                parameters[dtCol] = group;
            }
            return parameters;
        }

        /// <summary>
        /// Adds a condition that starts a new OR set. Calls of And A, And B, Or C and And D give (A
        /// AND B) OR (C AND D).
        /// </summary>
        public void OrCondition(string path, QueryCondition condition, object queryValue)
        {
            Type queryType = QueryType(GetType());
            FieldValueAttribute fva = ParsePath(path, queryType);
            if (fva == null)
            {
                throw new NolnetException("errPath", "Erroneus query property {0}", path);
            }
            QueryElement newValue = new QueryElement();
            newValue.Condition = condition;
            newValue.ConditionOr = true;
            if ((newValue.Condition != QueryCondition.None)
                && (newValue.Condition != QueryCondition.SubClass))
            {
                newValue.ConditionValue = fva.GetQueryValue(queryValue);
            }
            newValue.Path = path;
            if (conditions == null)
            {
                conditions = new List<QueryElement>();
            }
            conditions.Add(newValue);
        }

        /// <summary>
        /// Resolves a dotted path one segment at a time: each segment before a dot must be a LinkTo
        /// field, and the rest of the path is resolved on its linked type. "Customer.Name" finds
        /// Name on the Customer link's type; a segment that is not a link gives null.
        /// </summary>
        private FieldValueAttribute ParsePath(string path, Type queryType)
        {
            int pos = path.IndexOf(".");
            // With no dot, or a dot at the start, the whole string is looked up as one field.
            if (pos <= 0)
            {
                return FieldValueAttribute.GetValueType(queryType, path);
            }
            LinkToAttribute link =
                FieldValueAttribute.GetValueType(queryType, path.Substring(0, pos)) as LinkToAttribute;
            if (link == null)
            {
                return null;
            }
            return ParsePath(path.Substring(pos + 1), link.PropertyType);
        }

        /// <summary>
        /// Drops all conditions, so the next load writes no condition columns.
        /// </summary>
        public void ResetConditions()
        {
            conditions = null;
        }

        /// <summary>
        /// Sent as $group; the builder uses it to pick which links to join and passes it to group
        /// processing.
        /// </summary>
        public string Group
        {
            get
            {
                return group;
            }

            set
            {
                group = value;
            }
        }

        public bool History
        {
            get
            {
                return this.history;
            }

            set
            {
                this.history = value;
            }
        }

        public string OrderBy
        {
            get
            {
                return this.orderBy;
            }

            set
            {
                this.orderBy = value;
            }
        }

        /// <summary>
        /// Returns true when fewer than maxElements items of T came back, meaning the page is the
        /// last one. Example: a page size of 20 with 7 items loaded returns true.
        /// </summary>
        public bool Load(int maxElements, int fromElement, out int totalRows)
        {
            bool lastLoaded;
            bool oldRlv = RaiseListChangedEvents;
            try
            {
                RaiseListChangedEvents = false;
                DataSet dsForQuery = new DataSet();
                // The table is named after the query; the provider looks up the query's metadata
                // from this table name.
                DataTable dtQuery = dsForQuery.Tables.Add(QueryName);
                DataRow qParameters = FillQueryParameters(dtQuery);
                dtQuery.Rows.Add(qParameters);
                DataColumn dtCol = GetColumn(dtQuery, "$maxElements", typeof(int));
                qParameters[dtCol] = maxElements;
                dtCol = GetColumn(dtQuery, "$fromElement", typeof(int));
                qParameters[dtCol] = fromElement;
                // Marks the finished parameter row as unchanged before it is sent.
                qParameters.AcceptChanges();
                

                OdbDataProvider provider = GetProvider();
                DataSet resultData;
                // Only an extended provider fills totalRows; -1 marks that the total must be
                // estimated below.
                if (provider is IExtendedSQLDataProvider)
                {
                    resultData = (provider as IExtendedSQLDataProvider).ExecQuery(dsForQuery, out totalRows);
                }
                else
                {
                    resultData = provider.ExecQuery(dsForQuery);
                    totalRows = -1;
                }
                
                GroupLoader gl = new GroupLoader(provider, GetCache(), null);

                gl.Load(resultData);
                int elements = 0;

                // A named group exposes its roots as item_0, item_1 and so on, read in order until
                // the first missing index; otherwise the loader is enumerated directly.
                if (gl.GroupName != null && gl.GetRoot("item_0") != null)
                {
                    IOdbView newItem;
                    int itemCounter = 0;
                    while ((newItem = (IOdbView)gl.GetRoot("item_" + itemCounter.ToString())) != null)
                    {
                        if (newItem is T)
                        {
                            Add((T)newItem);
                            elements++;
                        }
                        else
                        {
                            // Objects of other types that the query loaded are kept apart from the
                            // list items.
                            GroupedObjects.Add(newItem);
                        }

                        itemCounter++;
                    }
                }
                else
                {
                    foreach (IOdbView newItem in gl)
                    {
                        if (newItem is T)
                        {
                            elements++;
                            Add((T)newItem);
                        }
                        else
                        {
                            GroupedObjects.Add(newItem);
                        }
                    }
                }

                // Items are added with events off, then one Reset reports the whole change.
                RaiseListChangedEvents = oldRlv;
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
                lastLoaded = elements < maxElements;
                if (totalRows < 0)
                {
                    // Without a real count, the rows up to the end of this page are reported, and
                    // one more unless this was the last page, so a pager can still offer the next
                    // page. For example, a full first page of 20 reports 21.
                    totalRows = fromElement + elements + (lastLoaded ? 0 : 1);
                }
            }
            finally
            {
                // Restores the event setting even when loading throws.
                RaiseListChangedEvents = oldRlv;
            }
            return lastLoaded;
        }

        /// <summary>
        /// Returns the column with that name if it exists, keeping its original type, or else adds
        /// a new column of the given type.
        /// </summary>
        protected DataColumn GetColumn(DataTable dt, string parameterName, Type parameterType)
        {
            if (dt.Columns.Contains(parameterName))
            {
                return dt.Columns[parameterName];
            }
            else
            {
                return dt.Columns.Add(parameterName, parameterType);
            }
        }
    }
}
