/*
 * Extends the SQL Server 2005 provider so that a paged query also reports how many rows match in
 * total. ExecQuery treats each row of each table in the incoming DataSet as one query and hands it
 * to ExtendedSql2005Builder. For each such query the builder first emits and runs a SELECT
 * count(*) with the same joins and WHERE conditions, then runs the base query, whose rows are
 * merged into one result DataSet. The join helpers fill a SelectTableList with three kinds of
 * table: those of the class hierarchy, those of links the group needs, and those of links that
 * conditions walk through. When every table names the same query, group processing is applied to
 * the merged results.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Data;
using System.Data.SqlClient;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Exceptions;
using OdbQueryInfo = Nolics.ORMapper.Base.OdbClassManager.OdbQueryInfo;
using OdbClassInfo = Nolics.ORMapper.Base.OdbClassManager.OdbClassInfo;
using QueryConditionInfo = Nolics.ORMapper.Base.OdbClassManager.QueryConditionInfo;

namespace Telerik.DataAccess.Providers
{
    /// <summary>
    /// Lets a caller get the total matching row count along with the results; PagingQuery.Load
    /// checks for this interface and estimates the total when a provider lacks it.
    /// </summary>
    public interface IExtendedSQLDataProvider
    {
        DataSet ExecQuery(DataSet queries, out int totalCount);
    }

    public class ExtendedSqlServer2005Provider : SqlServer2005Provider, IExtendedSQLDataProvider
    {
        public ExtendedSqlServer2005Provider(string connectionName)
            : base(connectionName)
        {           
        }

        /// <summary>
        /// ExecQuery casts the builder back to this type to reach the counting ExecuteQuery.
        /// </summary>
        public override SQLBlockBuilder GetSQLBuilder()
        {
            return new ExtendedSql2005Builder(this, GetConnection());
        }

        /// <summary>
        /// Expects each row to carry $maxElements and $fromElement, optionally $group, and the
        /// numbered condition columns that PagingQuery writes. totalCount is overwritten by every
        /// row, so the value returned is the count of the last row run.
        /// </summary>
        public virtual DataSet ExecQuery(DataSet queries, out int totalCount)
        {
            using (SQLBlockBuilder builder = GetSQLBuilder())
            {
                totalCount = 0;
                DataSet results = new DataSet();
                OdbQueryInfo oneForLoad = null;
                // grp is shared across all rows and tables: it keeps the last $group value seen,
                // and that value goes to group processing at the end.
                string grp = null;
                foreach (DataTable queryData in queries.Tables)
                {
                    OdbQueryInfo dbqueryInfo = OdbClassManager.GetQueryInfo(queryData.TableName, true);
                    // The first table's query info is remembered and any table naming another
                    // query clears it, so group processing runs only when every table names the
                    // same query.
                    if (queries.Tables.IndexOf(queryData) == 0)
                    {
                        oneForLoad = dbqueryInfo;
                    }
                    else if(oneForLoad != dbqueryInfo)
                    {
                        oneForLoad = null;
                    }

                    foreach (DataRow row in queryData.Rows)
                    {
                        // Both casts throw if the column is missing or does not hold an int;
                        // PagingQuery.Load writes both columns.
                        int maxRows = (int)row["$maxElements"];
                        int fromElements = (int)row["$fromElement"];
                        if (queryData.Columns.Contains("$group"))
                        {
                            grp = (string)row["$group"];
                        }

                        try
                        {
                            // Relies on GetSQLBuilder returning an ExtendedSql2005Builder; the
                            // reader it returns is parsed straight into results for the row's page
                            // window.
                            ParseResult(fromElements, maxRows, results, ((ExtendedSql2005Builder)builder).ExecuteQuery(new SQLBlockBuilder.StmtContext(dbqueryInfo), row, maxRows, grp, out totalCount));
                        }
                        finally
                        {
                            // Runs even when execution or parsing throws, so each row's command is
                            // released before the next row uses the same builder.
                            builder.RelaseCommand();
                        }
                    }
                }
                // With no tables at all, oneForLoad stays null and the empty results are returned
                // as they are.
                if (oneForLoad != null)
                {
                    return base.ProcessGroupQuery(results, oneForLoad, grp);
                }

                return results;
            }
        }        
    }

    #region Extended SQL builder
    /// <summary>
    /// Adds a count statement in front of each non-procedure query and rebuilds the FROM list that
    /// the count needs.
    /// </summary>
    public class ExtendedSql2005Builder : SqlServer2005StmtBuilder
    {
        private ExtendedSqlServer2005Provider provider;
        public ExtendedSql2005Builder(ExtendedSqlServer2005Provider provider, Connection con)
            : base(provider, con)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Queries that need a procedure go through ExecQueryProcedure and report a total of 0; all
        /// others are counted first.
        /// </summary>
        public virtual IDataReader ExecuteQuery(SQLBlockBuilder.StmtContext context, DataRow queryData, int maxRows, string group, out int totalCount)
        {
            totalCount = 0;
            if (NeedProcedure(context) == SQLBlockBuilder.NeedItem.Need)
            {
                return ExecQueryProcedure(context, queryData);
            }
            else
            {
                // Switches the inherited mode field to select mode before either statement is
                // emitted.
                mode = SQLBlockBuilder.SQLBlockModes.SelectOrExistsType;
             
                return EmitQuery(context, queryData, maxRows, group, out totalCount);
            }
        }

        protected virtual IDataReader EmitQuery(SQLBlockBuilder.StmtContext context, DataRow queryData, int maxRows, string groupName, out int totalCount)
        {
            // The count statement is built, run and its reader closed before the main query is
            // emitted, so the two never run at the same time.
            totalCount = EmitQueryCount(context, queryData, maxRows, groupName);
            return base.EmitQuery(context, queryData, maxRows, groupName);
        }
        
        /// <summary>
        /// Builds and runs a count(*) statement that has the same FROM tables and condition WHERE
        /// clause as the main query, and returns the first column of its first row.
        /// </summary>
        protected virtual int EmitQueryCount(SQLBlockBuilder.StmtContext context, DataRow queryData, int maxRows, string groupName)
        {
            NewStatement();
         
            OdbQueryInfo  dbqueryInfo = context.QueryInfo;
            int cond_set = 0;
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();

            // A procedure query takes its conditions from its metadata, and a maxRows of 0 falls
            // back to the query's own MaxRows.
            if (dbqueryInfo.IsProcedureQuery)
            {
                if (maxRows == 0)
                {
                    maxRows = dbqueryInfo.MaxRows;
                }
                if (dbqueryInfo.Conditions != null)
                {
                    conditions.AddRange(dbqueryInfo.Conditions);
                }
            }
            else
            {
                cond_set = 0;
                // Reads $cond_type1, $cond_type2 and so on until a number has no column, so the
                // conditions must be numbered from 1 with no gaps.
                for (int cond = 1; queryData.Table.Columns.Contains(string.Format("$cond_type{0}", cond)); cond++)
                {
                    QueryConditionInfo newCond = new QueryConditionInfo();
                    conditions.Add(newCond);
                    // The condition name is matched without regard to case; a name that is not a
                    // QueryCondition member makes Enum.Parse throw.
                    newCond.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData[string.Format("$cond_type{0}", cond)], true));
                    if (cond > 0 && (bool)queryData[string.Format("$cond_or{0}", cond)])
                    {
                        ++cond_set;
                    }
                    // A true $cond_orN starts a new set. For example, flags false, true, false for
                    // conditions A, B and C give sets 0, 1 and 1.
                    newCond.Condition.ConditionSet = cond_set;
                    newCond.Condition.ConditionField = (string)queryData[string.Format("$cond_property{0}", cond)];
                }
            }

            EmitBeginQuery(context, queryData, maxRows, groupName);
            EmitSelectCount(context, conditions, maxRows, groupName);
            // The returned flag says whether a WHERE clause is already open, which picks " AND (
            // (" or " WHERE ( (" below.
            bool hadFirst = EmitWhereLimit(maxRows);

            // -1 marks that no condition has been written yet.
            cond_set = -1;
            int condParameterCounter = 0;
            // Conditions in one set are joined with AND and sets are joined with OR. Sets 0, 1 and
            // 1 for A, B and C give WHERE ( (A ) OR ( B AND C ) ).
            foreach (QueryConditionInfo curCond in conditions)
            {
                if (cond_set == -1)
                {
                    if (hadFirst)
                    {
                        EmitText(" AND ( (");
                    }
                    else
                    {
                        EmitText(" WHERE ( (");
                    }
                }
                else if (curCond.Condition.ConditionSet != cond_set)
                {
                    EmitText(" ) OR ( ");
                }
                else
                {
                    EmitText(" AND ");
                }
                cond_set = curCond.Condition.ConditionSet;

                // Parameter numbers start at 1 and rise by one for each condition in list order.
                EmitCondition(curCond.Condition, curCond.Field, dbqueryInfo, queryData, ++condParameterCounter);
            }

            // The brackets are closed only if at least one condition opened them.
            if (cond_set != -1)
            {
                EmitText(" ) ) ");
            }

            EmitCustomWhere(context, hadFirst, queryData);
            EmitEndQuery(context, queryData, maxRows, groupName);

            // Event arguments are passed only when a parameter row exists.
            IDataReader reader = EndStatement(
                (queryData != null) ? new SQLCommandEventArgs(SQLCommandTypes.ExecuteQueryCommand, CurrentCommand, dbqueryInfo) : null,
                queryData);
            int count = 0;
            // A reader with no row leaves the count at 0; the (int) cast expects count(*) to come
            // back as an int.
            if (reader.Read())
            {
                count = (int)reader[0];
            }
            reader.Close();
            return count;
        }

        /// <summary>
        /// Emits the SELECT count(*) FROM part, using the same table list building as the main
        /// query so that joins and row counts match.
        /// </summary>
        protected virtual void EmitSelectCount(SQLBlockBuilder.StmtContext context, List<QueryConditionInfo> conditions, int maxRows, string group)
        {
            EmitText("SELECT ");
            EmitText("count(*) ");
            EmitText("\n    FROM ");

            SelectTableList tablesInSelect = new SelectTableList();
            FillTablesInSelect(context.QueryInfo, context.ClassInfo, context.ClassInfo, tablesInSelect, null, SQLBlockBuilder.SelectDirection.None);
            // Linked group tables are joined only for a plain Query operation on a non-history
            // query.
            if (context.Operation == SQLBlockBuilder.SQLCrudOperations.Query && context.QueryInfo.IsHistory == false)
            {
                FillRelatedTables(context.QueryInfo, context.ClassInfo, tablesInSelect, group);
            }

            if (conditions != null)
            {
                foreach (QueryConditionInfo curCond in conditions)
                {
                    // Conditions whose path leads to another class need that class's tables
                    // joined, or their WHERE terms would name tables missing from FROM.
                    if (curCond.Condition.TargetClass(context.ClassInfo) != context.ClassInfo)
                    {
                        FillRelatedTablesForCondition(context, tablesInSelect, curCond.Condition);
                    }
                }
            }


            EmitSelectFrom(context, tablesInSelect);
        }

        #region Working with table joins
        
        /// <summary>
        /// Recursively adds the tables of a class hierarchy. With direction None it first walks Up
        /// through the ancestors, adding each one, then puts the class itself first, then walks
        /// Down through its children. For a class B derived from A with a child C, the list becomes
        /// B, A, C.
        /// </summary>
        protected virtual void FillTablesInSelect(OdbQueryInfo dbqueryInfo, OdbClassInfo from, OdbClassInfo curInfo, SelectTableList tablesInSelect, LinkToAttribute link, SQLBlockBuilder.SelectDirection selDir)
        {
            // A Down step handles only classes that are derived; None and Up steps always proceed.
            if ((selDir != SQLBlockBuilder.SelectDirection.Down) || (curInfo.ActualClass != curInfo.BaseClass))
            {
                if ((selDir == SQLBlockBuilder.SelectDirection.None) || (selDir == SQLBlockBuilder.SelectDirection.Up))
                {
                    if (curInfo.ActualClass != curInfo.BaseClass)
                    {
                        if (link != null)
                        {
                            // For a linked class, its ancestors are joined from the linked class
                            // itself rather than from the query's class.
                            FillTablesInSelect(dbqueryInfo, curInfo, curInfo.Parent, tablesInSelect, null, SQLBlockBuilder.SelectDirection.Up);
                        }
                        else
                        {
                            FillTablesInSelect(dbqueryInfo, from, curInfo.Parent, tablesInSelect, null, SQLBlockBuilder.SelectDirection.Up);
                        }
                    }
                }
                SelectTableInfo newInfo = new SelectTableInfo(from, curInfo, link, selDir == SQLBlockBuilder.SelectDirection.Up);
                // The query's own class, reached with no link, is inserted at index 0 so it heads
                // the FROM list ahead of its ancestors.
                if (selDir == SQLBlockBuilder.SelectDirection.None && link == null)
                {
                    tablesInSelect.Insert(0, newInfo);
                }
                else
                {
                    tablesInSelect.Add(newInfo);
                }


                // Up steps never descend, so children are added only from the starting class and
                // its descendants.
                if (selDir != SQLBlockBuilder.SelectDirection.Up)
                {
                    foreach (OdbClassInfo child in OdbClassManager.GetChildClassInfo(curInfo.ActualClass))
                    {
                        if (link != null)
                        {
                            FillTablesInSelect(dbqueryInfo, curInfo, child, tablesInSelect, null, SQLBlockBuilder.SelectDirection.Down);
                        }
                        else
                        {
                            FillTablesInSelect(dbqueryInfo, from, child, tablesInSelect, null, SQLBlockBuilder.SelectDirection.Down);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows every LinkTo field the group needs from a class, joins the linked class's
        /// hierarchy, and then repeats from the linked class, so chains of needed links are joined
        /// at every depth.
        /// </summary>
        protected virtual void FillRelatedTables(OdbQueryInfo dbqueryInfo, OdbClassInfo from, SelectTableList tablesInSelect, string group)
        {
            foreach (FieldValueAttribute curField in from.AllFields)
            {
                LinkToAttribute lta = curField as LinkToAttribute;
                if ((lta != null) && (NeedSelectLink(lta, new SQLBlockBuilder.StmtContext(dbqueryInfo), group) == SQLBlockBuilder.NeedItem.Need))
                {
                    OdbClassInfo linkedClass = OdbClassManager.GetClassInfo(lta.PropertyType, true);
                    // A link already in the list is not joined or followed again.
                    if (!tablesInSelect.Exists(from, linkedClass, lta))
                    {
                        FillTablesInSelect(dbqueryInfo, from, linkedClass, tablesInSelect, lta, SQLBlockBuilder.SelectDirection.None);
                        FillRelatedTables(dbqueryInfo, linkedClass, tablesInSelect, group);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the chain of links in a condition's path, joining each next class from the
        /// previous one. For a path like Customer.Address.City, Customer is joined from the query's
        /// class and Address from Customer. Each derived linked class also gets each of its
        /// ancestor tables added once.
        /// </summary>
        private void FillRelatedTablesForCondition(SQLBlockBuilder.StmtContext context, SelectTableList tablesInSelect, QueryConditionAttribute queryConditionAttribute)
        {            
            OdbClassInfo from = context.ClassInfo;
            OdbQueryInfo dbqueryInfo = context.QueryInfo;
            foreach (LinkToAttribute curLink in queryConditionAttribute.ConditionFieldLinks(context.ClassInfo))
            {
                OdbClassInfo linkedClass = OdbClassManager.GetClassInfo(curLink.PropertyType, true);
                if (!tablesInSelect.Exists(from, linkedClass, curLink))
                {
                    // A history query cannot join a link table, so it throws as soon as a new join
                    // would be needed.
                    if ((dbqueryInfo != null) && (dbqueryInfo.IsHistory))
                    {
                        throw new MetadataException("You can't user links in history query {0}", dbqueryInfo.QueryClass.Name);
                    }
                    tablesInSelect.Add(new SelectTableInfo(from, linkedClass, curLink, false));
                    from = linkedClass;
                    // Ancestor tables are added with no source class and no link, flagged as
                    // upward.
                    while (linkedClass.ActualClass != linkedClass.BaseClass)
                    {
                        linkedClass = linkedClass.Parent;
                        if (!tablesInSelect.Exists(null, linkedClass, null))
                        {
                            tablesInSelect.Add(new SelectTableInfo(null, linkedClass, null, true));
                        }
                    }
                }
                else
                {
                    // A join already present is reused and the walk carries on from it.
                    from = linkedClass;
                }
            }
        }

        /// <summary>
        /// A link is joined when it is non-lazy, belongs to the query's own group, or belongs to
        /// the group passed in from the $group column.
        /// </summary>
        private SQLBlockBuilder.NeedItem NeedSelectLink(LinkToAttribute lta, SQLBlockBuilder.StmtContext context, string group)
        {
            if (lta.NonLazy)
            {
                return SQLBlockBuilder.NeedItem.Need;
            }
            else if ((context.QueryInfo != null) && (context.QueryInfo.QueryGroup != null) && (lta.BelongToGroup(context.QueryInfo.QueryGroup)))
            {
                return SQLBlockBuilder.NeedItem.Need;
            }
            else if ((group != null) && (lta.BelongToGroup(group)))
            {
                return SQLBlockBuilder.NeedItem.Need;
            }
            return SQLBlockBuilder.NeedItem.NoNeed;
        }

        #endregion
    }
    #endregion
}
