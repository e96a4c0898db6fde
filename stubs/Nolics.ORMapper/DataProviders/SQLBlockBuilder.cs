// Stand-in for the Nolics ORMapper library (which can't be had here): the statement builder that
// turns a query's parameter row into a SELECT on SQLite, and the pieces it builds from.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Mono.Data.Sqlite;
using Nolics.ORMapper.Base;
using OdbClassInfo = Nolics.ORMapper.Base.OdbClassManager.OdbClassInfo;
using OdbQueryInfo = Nolics.ORMapper.Base.OdbClassManager.OdbQueryInfo;
using QueryConditionInfo = Nolics.ORMapper.Base.OdbClassManager.QueryConditionInfo;

namespace Nolics.ORMapper.DataProviders
{
    /// <summary>A table of a SELECT: the class stored in it and the link of From that joins it.</summary>
    public class SelectTableInfo
    {
        public SelectTableInfo(OdbClassInfo from, OdbClassInfo info, LinkToAttribute link, bool up)
        {
            From = from;
            Info = info;
            Link = link;
        }

        public OdbClassInfo From { get; private set; }
        public OdbClassInfo Info { get; private set; }
        public LinkToAttribute Link { get; private set; }
    }

    /// <summary>The tables of a SELECT; the first is the queried class, the nth has the alias tn.</summary>
    public class SelectTableList : List<SelectTableInfo>
    {
        /// <summary>Whether the class is joined already, from the given class and through the given link when they are not null.</summary>
        public bool Exists(OdbClassInfo from, OdbClassInfo info, LinkToAttribute link)
        {
            return Exists(delegate(SelectTableInfo t)
            {
                return t.Info == info && (from == null || t.From == from) && (link == null || t.Link == link);
            });
        }
    }

    public enum SQLCommandTypes
    {
        ExecuteQueryCommand
    }

    /// <summary>Describes a statement about to run; nothing here listens for statements.</summary>
    public class SQLCommandEventArgs : EventArgs
    {
        public SQLCommandEventArgs(SQLCommandTypes type, IDbCommand command, OdbQueryInfo queryInfo)
        {
        }
    }

    /// <summary>
    /// Builds one statement at a time into CurrentCommand. Links are joined with LEFT JOIN on the
    /// linked class's key, so a join never changes how many rows of the queried class match.
    /// </summary>
    public abstract class SQLBlockBuilder : IDisposable
    {
        public enum NeedItem
        {
            Need,
            NoNeed
        }

        public enum SQLBlockModes
        {
            SelectOrExistsType
        }

        public enum SQLCrudOperations
        {
            Query
        }

        public enum SelectDirection
        {
            None,
            Up,
            Down
        }

        /// <summary>The query that a statement is built for.</summary>
        public class StmtContext
        {
            public StmtContext(OdbQueryInfo queryInfo)
            {
                QueryInfo = queryInfo;
            }

            public OdbQueryInfo QueryInfo { get; private set; }

            public OdbClassInfo ClassInfo
            {
                get { return QueryInfo.ClassInfo; }
            }

            public SQLCrudOperations Operation
            {
                get { return SQLCrudOperations.Query; }
            }
        }

        protected SQLBlockModes mode;
        private readonly SQLDataProvider provider;
        private readonly Connection connection;
        private StringBuilder text;
        private SqliteCommand command;
        private SelectTableList tables;

        protected SQLBlockBuilder(SQLDataProvider provider, Connection con)
        {
            this.provider = provider;
            connection = con;
        }

        public IDbCommand CurrentCommand
        {
            get { return command; }
        }

        /// <summary>Runs the query for one parameter row and returns all of its matching rows.</summary>
        public virtual IDataReader ExecuteQuery(StmtContext context, DataRow queryData, int maxRows, string group)
        {
            if (NeedProcedure(context) == NeedItem.Need)
                return ExecQueryProcedure(context, queryData);
            mode = SQLBlockModes.SelectOrExistsType;
            return EmitQuery(context, queryData, maxRows, group);
        }

        /// <summary>SQLite has no stored procedures, so every query runs as generated SQL.</summary>
        public virtual NeedItem NeedProcedure(StmtContext context)
        {
            return NeedItem.NoNeed;
        }

        public virtual IDataReader ExecQueryProcedure(StmtContext context, DataRow queryData)
        {
            return EmitQuery(context, queryData, 0, null);
        }

        public void NewStatement()
        {
            RelaseCommand();
            text = new StringBuilder();
            command = connection.Db.CreateCommand();
        }

        public void EmitText(string sql)
        {
            text.Append(sql);
        }

        /// <summary>SQLite puts nothing before the select list.</summary>
        protected virtual void EmitBeginQuery(StmtContext context, DataRow queryData, int maxRows, string group)
        {
        }

        /// <summary>The window of rows is taken when the result is read, so no limit goes into the WHERE clause.</summary>
        protected virtual bool EmitWhereLimit(int maxRows)
        {
            return false;
        }

        /// <summary>No query here adds its own SQL to the WHERE clause.</summary>
        protected virtual void EmitCustomWhere(StmtContext context, bool hadFirst, DataRow queryData)
        {
        }

        /// <summary>The FROM clause: the first table, then each other one joined to the table it links from.</summary>
        protected virtual void EmitSelectFrom(StmtContext context, SelectTableList tablesInSelect)
        {
            tables = tablesInSelect;
            EmitText(SQLDataProvider.Q(tables[0].Info.TableName) + " t0");
            for (int i = 1; i < tables.Count; i++)
            {
                SelectTableInfo table = tables[i];
                int from = i - 1;
                while (from > 0 && tables[from].Info != table.From)
                    from--;
                string[] own = table.Info.KeyColumns;
                string[] other = table.Link != null ? table.Link.LinkColumns(table.From.ActualClass) : tables[from].Info.KeyColumns;
                EmitText(" LEFT JOIN " + SQLDataProvider.Q(table.Info.TableName) + " t" + i + " ON ");
                for (int k = 0; k < own.Length; k++)
                    EmitText((k > 0 ? " AND " : "") + "t" + i + "." + SQLDataProvider.Q(own[k]) + " = t" + from + "." + SQLDataProvider.Q(other[k]));
            }
        }

        /// <summary>
        /// One condition with its value as parameter @pN: a query class's value comes from its
        /// property's column, a run-time condition's from column pN. A condition without a value to
        /// compare (None, SubClass, or an optional one whose value is null) is always true.
        /// </summary>
        protected virtual void EmitCondition(QueryConditionAttribute condition, FieldValueAttribute field, OdbQueryInfo queryInfo, DataRow queryData, int parameter)
        {
            object value = null;
            if (condition.Condition != QueryCondition.None && condition.Condition != QueryCondition.SubClass)
                value = queryData[field != null ? field.Name : "p" + parameter];
            if (value == null || (condition.Optional && value == DBNull.Value))
            {
                EmitText("1=1");
                return;
            }
            EmitText(ColumnOf(queryInfo.ClassInfo, condition.ConditionField) + Operator(condition.Condition) + "@p" + parameter);
            command.Parameters.Add(new SqliteParameter("@p" + parameter, SQLDataProvider.ToDb(value)));
        }

        /// <summary>ORDER BY the query class's OrderBy, or the run-time query's "$orderBy", property names turned into columns.</summary>
        protected virtual void EmitEndQuery(StmtContext context, DataRow queryData, int maxRows, string group)
        {
            string order = context.QueryInfo.OrderBy;
            if (string.IsNullOrEmpty(order) && queryData.Table.Columns.Contains("$orderBy"))
                order = queryData["$orderBy"] as string;
            if (string.IsNullOrEmpty(order))
                return;
            string[] parts = order.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                string name = part.Split(' ')[0];
                FieldValueAttribute field = FieldValueAttribute.GetValueType(context.ClassInfo.ActualClass, name);
                EmitText((i == 0 ? " ORDER BY " : ", ") + (field == null ? part : "t0." + SQLDataProvider.Q(field.Column) + part.Substring(name.Length)));
            }
        }

        /// <summary>Builds and runs the SELECT of the queried class's columns, with the joins that its conditions need.</summary>
        protected virtual IDataReader EmitQuery(StmtContext context, DataRow queryData, int maxRows, string group)
        {
            NewStatement();
            OdbClassInfo root = context.ClassInfo;
            List<QueryConditionInfo> conditions = ConditionsOf(context.QueryInfo, queryData);
            EmitBeginQuery(context, queryData, maxRows, group);
            EmitText("SELECT " + SQLDataProvider.SelectList(root) + "\n    FROM ");
            SelectTableList list = new SelectTableList();
            list.Add(new SelectTableInfo(root, root, null, false));
            foreach (QueryConditionInfo condition in conditions)
            {
                OdbClassInfo from = root;
                foreach (LinkToAttribute link in condition.Condition.ConditionFieldLinks(root))
                {
                    OdbClassInfo linked = OdbClassManager.GetClassInfo(link.PropertyType, true);
                    if (!list.Exists(from, linked, link))
                        list.Add(new SelectTableInfo(from, linked, link, false));
                    from = linked;
                }
            }
            EmitSelectFrom(context, list);
            bool hadFirst = EmitWhereLimit(maxRows);
            int set = -1;
            int parameter = 0;
            foreach (QueryConditionInfo condition in conditions)
            {
                if (set == -1)
                    EmitText(hadFirst ? " AND ( (" : " WHERE ( (");
                else
                    EmitText(condition.Condition.ConditionSet != set ? " ) OR ( " : " AND ");
                set = condition.Condition.ConditionSet;
                EmitCondition(condition.Condition, condition.Field, context.QueryInfo, queryData, ++parameter);
            }
            if (set != -1)
                EmitText(" ) ) ");
            EmitCustomWhere(context, hadFirst, queryData);
            EmitEndQuery(context, queryData, maxRows, group);
            return EndStatement(null, queryData);
        }

        /// <summary>Runs the statement built so far and returns its rows.</summary>
        protected IDataReader EndStatement(SQLCommandEventArgs args, DataRow queryData)
        {
            command.CommandText = text.ToString();
            return provider.Run(command);
        }

        public void RelaseCommand()
        {
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        public void Dispose()
        {
            RelaseCommand();
        }

        /// <summary>A query class's conditions, or those of a run-time query's "$cond_typeN" columns (an OR flag opens a new set).</summary>
        private static List<QueryConditionInfo> ConditionsOf(OdbQueryInfo queryInfo, DataRow queryData)
        {
            if (queryInfo.IsProcedureQuery)
                return queryInfo.Conditions;
            List<QueryConditionInfo> conditions = new List<QueryConditionInfo>();
            int set = 0;
            for (int i = 1; queryData.Table.Columns.Contains("$cond_type" + i); i++)
            {
                QueryConditionInfo info = new QueryConditionInfo();
                info.Condition = new QueryConditionAttribute((QueryCondition)Enum.Parse(typeof(QueryCondition), (string)queryData["$cond_type" + i], true));
                if ((bool)queryData["$cond_or" + i])
                    set++;
                info.Condition.ConditionSet = set;
                info.Condition.ConditionField = (string)queryData["$cond_property" + i];
                conditions.Add(info);
            }
            return conditions;
        }

        /// <summary>The aliased column of a property path, through the joined tables of its links.</summary>
        private string ColumnOf(OdbClassInfo root, string path)
        {
            string[] parts = path.Split('.');
            OdbClassInfo current = root;
            int alias = 0;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                LinkToAttribute link = (LinkToAttribute)FieldValueAttribute.GetValueType(current.ActualClass, parts[i]);
                OdbClassInfo from = current;
                alias = tables.FindIndex(delegate(SelectTableInfo t) { return t.From == from && t.Link == link; });
                current = OdbClassManager.GetClassInfo(link.PropertyType, true);
            }
            return "t" + alias + "." + SQLDataProvider.Q(FieldValueAttribute.GetValueType(current.ActualClass, parts[parts.Length - 1]).Column);
        }

        private static string Operator(QueryCondition condition)
        {
            switch (condition)
            {
                case QueryCondition.Like:
                    return " LIKE ";
                case QueryCondition.GreaterThan:
                    return " > ";
                case QueryCondition.LessOrEqual:
                    return " <= ";
                default:
                    return " = ";
            }
        }
    }

    public class SqlServer2005StmtBuilder : SQLBlockBuilder
    {
        public SqlServer2005StmtBuilder(SqlServer2005Provider provider, Connection con)
            : base(provider, con)
        {
        }
    }

    public class OracleStmtBuilder : SQLBlockBuilder
    {
        public OracleStmtBuilder(OracleProvider provider, Connection con)
            : base(provider, con)
        {
        }
    }
}
