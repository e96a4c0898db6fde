// Stand-in for the Nolics ORMapper library (which can't be had here): the SQL providers. SQL Server
// and Oracle can't be had either, so every provider keeps its data in the SQLite file that its
// connection string names (Data Source=path), through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Mono.Data.Sqlite;
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.DataProviders
{
    /// <summary>An open database connection; statements on it run one at a time.</summary>
    public class Connection
    {
        internal Connection(SqliteConnection db)
        {
            Db = db;
        }

        internal SqliteConnection Db { get; private set; }
    }

    /// <summary>A provider that stores the registered classes in SQL tables.</summary>
    public abstract class SQLDataProvider : OdbDataProvider
    {
        private Connection connection;

        protected SQLDataProvider(string connectionName)
        {
        }

        public string ConnectionString { get; set; }
        public bool UseConnectionsPooling { get; set; }

        public abstract SQLBlockBuilder GetSQLBuilder();

        public Connection GetConnection()
        {
            Open();
            return connection;
        }

        public override void Open()
        {
            if (connection == null)
            {
                SqliteConnection db = new SqliteConnection(ConnectionString);
                db.Open();
                connection = new Connection(db);
            }
        }

        public override void Close()
        {
            if (connection != null)
            {
                connection.Db.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Creates the table of each registered class, with its primary key and unique indexes,
        /// where it is missing. Text compares without case, as in SQL Server's default collation.
        /// </summary>
        public override void Upgrade()
        {
            foreach (OdbClassManager.OdbClassInfo info in OdbClassManager.AllClasses())
            {
                StringBuilder sql = new StringBuilder("CREATE TABLE IF NOT EXISTS " + Q(info.TableName) + " (");
                foreach (KeyValuePair<string, Type> column in info.Columns)
                    sql.Append(Q(column.Key) + " " + SqlType(column.Value) + ", ");
                sql.Append("PRIMARY KEY (" + QList(info.KeyColumns) + "))");
                Execute(sql.ToString());
                foreach (KeyValuePair<string, SortedList<int, string>> index in info.UniqueIndexes())
                {
                    string[] columns = new string[index.Value.Count];
                    index.Value.Values.CopyTo(columns, 0);
                    Execute("CREATE UNIQUE INDEX IF NOT EXISTS " + Q(index.Key) + " ON " + Q(info.TableName) + " (" + QList(columns) + ")");
                }
            }
        }

        public override DataSet ExecQuery(DataSet queries)
        {
            using (SQLBlockBuilder builder = GetSQLBuilder())
            {
                DataSet results = new DataSet();
                foreach (DataTable queryData in queries.Tables)
                {
                    OdbClassManager.OdbQueryInfo info = OdbClassManager.GetQueryInfo(queryData.TableName, true);
                    foreach (DataRow row in queryData.Rows)
                    {
                        int maxRows = (int)row["$maxElements"];
                        string group = queryData.Columns.Contains("$group") ? row["$group"] as string : null;
                        try
                        {
                            ParseResult((int)row["$fromElement"], maxRows, results,
                                builder.ExecuteQuery(new SQLBlockBuilder.StmtContext(info), row, maxRows, group));
                        }
                        finally
                        {
                            builder.RelaseCommand();
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Copies maxElements rows (all of them when it is 0 or less) from the fromElement-th on into
        /// the result table of the class whose columns the reader holds (named "table.column").
        /// </summary>
        protected void ParseResult(int fromElement, int maxElements, DataSet results, IDataReader reader)
        {
            using (reader)
            {
                string[] columns = new string[reader.FieldCount];
                DataTable table = null;
                for (int i = 0; i < columns.Length; i++)
                {
                    string name = reader.GetName(i);
                    int dot = name.LastIndexOf('.');
                    table = results.Tables[name.Substring(0, dot)] ?? results.Tables.Add(name.Substring(0, dot));
                    columns[i] = name.Substring(dot + 1);
                    if (!table.Columns.Contains(columns[i]))
                        table.Columns.Add(columns[i], reader.GetFieldType(i));
                }
                for (int skipped = 0; skipped < fromElement && reader.Read(); skipped++)
                {
                }
                for (int taken = 0; (maxElements <= 0 || taken < maxElements) && reader.Read(); taken++)
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < columns.Length; i++)
                        row[columns[i]] = reader.GetValue(i);
                    table.Rows.Add(row);
                }
            }
        }

        /// <summary>The rows of each class come back in their own table already, so no group joins them further.</summary>
        protected virtual DataSet ProcessGroupQuery(DataSet results, OdbClassManager.OdbQueryInfo queryInfo, string group)
        {
            return results;
        }

        internal override List<IOdbView> LoadWhere(OdbClassManager.OdbClassInfo info, string[] columns, object[] values, ObDataCache cache)
        {
            SqliteCommand command = GetConnection().Db.CreateCommand();
            StringBuilder sql = new StringBuilder("SELECT " + SelectList(info) + " FROM " + Q(info.TableName) + " t0 WHERE ");
            for (int i = 0; i < columns.Length; i++)
            {
                sql.Append((i > 0 ? " AND " : "") + "t0." + Q(columns[i]) + " = @w" + i);
                command.Parameters.Add(new SqliteParameter("@w" + i, ToDb(values[i])));
            }
            command.CommandText = sql.ToString();
            DataSet result = new DataSet();
            ParseResult(0, 0, result, Run(command));
            GroupLoader loader = new GroupLoader(this, cache, null);
            loader.Load(result);
            List<IOdbView> loaded = new List<IOdbView>();
            foreach (IOdbView obj in loader)
                loaded.Add(obj);
            return loaded;
        }

        /// <summary>
        /// Inserts the created objects, updates the changed columns of the others by their original
        /// key and deletes the deleted ones, in one database transaction.
        /// </summary>
        internal override void Write(Transaction tran, List<IOdbClass> objects)
        {
            Connection con = GetConnection();
            lock (con)
            {
                using (SqliteTransaction dbTran = con.Db.BeginTransaction())
                {
                    foreach (IOdbClass obj in objects)
                    {
                        OdbObjectStates state = obj.CurrentState;
                        if (state == OdbObjectStates.New || (state == OdbObjectStates.Deleted && tran.StateAtJoin(obj) == OdbObjectStates.New))
                            continue;
                        OdbClassManager.OdbClassInfo info = OdbClassManager.GetClassInfo(obj.GetType(), true);
                        OdbSerializationSave save = new OdbSerializationSave();
                        obj.SaveDSData(save);
                        SqliteCommand command = con.Db.CreateCommand();
                        command.Transaction = dbTran;
                        List<string> names = new List<string>();
                        foreach (string name in save.Names)
                        {
                            if (state == OdbObjectStates.Created || !Equals(save.Value(name, false), save.Value(name, true)))
                            {
                                command.Parameters.Add(new SqliteParameter("@v" + names.Count, ToDb(save.Value(name, false))));
                                names.Add(name);
                            }
                        }
                        if (state == OdbObjectStates.Created)
                            command.CommandText = "INSERT INTO " + Q(info.TableName) + " (" + QList(names.ToArray()) + ") VALUES (" + Placeholders("@v", names.Count) + ")";
                        else if (state == OdbObjectStates.Deleted)
                            command.CommandText = "DELETE FROM " + Q(info.TableName) + KeyWhere(info, save, command);
                        else if (names.Count > 0)
                            command.CommandText = "UPDATE " + Q(info.TableName) + " SET " + Assignments(names, "@v", ", ") + KeyWhere(info, save, command);
                        else
                            continue;
                        command.ExecuteNonQuery();
                    }
                    dbTran.Commit();
                }
            }
        }

        /// <summary>Runs a query and buffers its rows, giving 64-bit integers, such as count(*), as Int32.</summary>
        internal IDataReader Run(SqliteCommand command)
        {
            lock (GetConnection())
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        Type type = reader.GetFieldType(i);
                        table.Columns.Add(reader.GetName(i), type == typeof(long) ? typeof(int) : type);
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        for (int i = 0; i < values.Length; i++)
                        {
                            if (values[i] is long)
                                values[i] = Convert.ToInt32(values[i]);
                        }
                        table.Rows.Add(values);
                    }
                    return table.CreateDataReader();
                }
            }
        }

        /// <summary>A value as it is bound: null as DBNull, a date as sortable text.</summary>
        internal static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            return value;
        }

        internal static string Q(string name)
        {
            return "\"" + name + "\"";
        }

        /// <summary>The columns of the class, each named "table.column".</summary>
        internal static string SelectList(OdbClassManager.OdbClassInfo info)
        {
            List<string> columns = new List<string>();
            foreach (KeyValuePair<string, Type> column in info.Columns)
                columns.Add("t0." + Q(column.Key) + " AS " + Q(info.TableName + "." + column.Key));
            return string.Join(", ", columns.ToArray());
        }

        private void Execute(string sql)
        {
            using (SqliteCommand command = GetConnection().Db.CreateCommand())
            {
                command.CommandText = sql;
                lock (connection)
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static string KeyWhere(OdbClassManager.OdbClassInfo info, OdbSerializationSave save, SqliteCommand command)
        {
            string[] keys = info.KeyColumns;
            for (int i = 0; i < keys.Length; i++)
                command.Parameters.Add(new SqliteParameter("@k" + i, ToDb(save.Value(keys[i], true))));
            return " WHERE " + Assignments(keys, "@k", " AND ");
        }

        /// <summary>Each column set to its parameter (prefix and the column's place), joined by separator.</summary>
        private static string Assignments(IList<string> names, string prefix, string separator)
        {
            string[] assigned = new string[names.Count];
            for (int i = 0; i < names.Count; i++)
                assigned[i] = Q(names[i]) + " = " + prefix + i;
            return string.Join(separator, assigned);
        }

        private static string Placeholders(string prefix, int count)
        {
            string[] placeholders = new string[count];
            for (int i = 0; i < count; i++)
                placeholders[i] = prefix + i;
            return string.Join(", ", placeholders);
        }

        private static string QList(string[] names)
        {
            string[] quoted = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
                quoted[i] = Q(names[i]);
            return string.Join(", ", quoted);
        }

        private static string SqlType(Type type)
        {
            if (type == typeof(Guid))
                return "UNIQUEIDENTIFIER";
            if (type == typeof(int))
                return "INT";
            if (type == typeof(bool))
                return "BIT";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(double))
                return "FLOAT";
            if (type == typeof(byte[]))
                return "BLOB";
            return "NVARCHAR COLLATE NOCASE";
        }
    }

    /// <summary>The SQL Server 2005 provider; its data lives in SQLite here.</summary>
    public class SqlServer2005Provider : SQLDataProvider
    {
        public SqlServer2005Provider(string connectionName)
            : base(connectionName)
        {
        }

        public override SQLBlockBuilder GetSQLBuilder()
        {
            // The builder made here adds nothing of its own to the SQLite SQL of its base class,
            // so its statements run as SQLite SQL on the SQLite connection, whereas the library's
            // SQL Server 2005 builder produces statements for SQL Server.
            return new SqlServer2005StmtBuilder(this, GetConnection());
        }
    }

    /// <summary>The Oracle provider; its data lives in SQLite here.</summary>
    public class OracleProvider : SQLDataProvider
    {
        public OracleProvider(string connectionName)
            : base(connectionName)
        {
        }

        public override SQLBlockBuilder GetSQLBuilder()
        {
            // The builder made here adds nothing of its own to the SQLite SQL of its base class,
            // so its statements run as SQLite SQL on the SQLite connection, whereas the library's
            // Oracle builder produces statements for an Oracle database.
            return new OracleStmtBuilder(this, GetConnection());
        }
    }
}
