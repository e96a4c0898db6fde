/*
 * Runs batches of query definitions, where each DataSet table names a query type and each row
 * carries its parameters, including $maxElements, $fromElement and an optional $group. The
 * provider supplies ExtendedOracleBuilder as its statement builder so that each query also yields
 * the number of matching rows. ExecQuery hands each row to that builder, feeds the returned reader
 * to ParseResult, and merges everything into one DataSet. Group processing follows only when every
 * table resolves to the same query info.
 */
using System;
using System.Data;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Exceptions;
using Nolics.ORMapper.DataProviders;
using Telerik.DataAccess.Providers;



namespace Telerik.DataAccess.Providers

{
    /// <summary>
    /// Provider Base for ADO.NET-Providers
    /// </summary>
    public class ExtendedOracleProvider
   : OracleProvider, IExtendedSQLDataProvider
    {
        #region .ctor()
        /// <summary>
        /// Create Provider with the connection name as Parameter
        /// </summary>
        public ExtendedOracleProvider(string connectionName)
            : base(connectionName)
        {
        }
        #endregion

        public override SQLBlockBuilder GetSQLBuilder()
        {
            // ExecQuery casts the builder to ExtendedOracleBuilder, so overriding this method to
            // return another builder type would make that cast fail.
            return new ExtendedOracleBuilder(this, base.GetConnection());
        }


        public virtual DataSet ExecQuery(DataSet queries, out int totalCount)
        {
            using (SQLBlockBuilder bldr = GetSQLBuilder())
            {
                // Every row's call overwrites totalCount, so after the loop it holds the count
                // from the last row executed, or 0 when there are no rows.
                totalCount = 0;
                DataSet result = new DataSet();
                OdbClassManager.OdbQueryInfo type = null;
                string group = null;
                foreach (DataTable queryDef in queries.Tables)
                {
                    OdbClassManager.OdbQueryInfo qType = OdbClassManager.GetQueryInfo(queryDef.TableName, true);

                    // The first table sets the type, and any later table with different query info
                    // clears it.
                    if (queries.Tables.IndexOf(queryDef) == 0)
                        type = qType;
                    else if (type != qType)
                        type = null;
                    foreach (DataRow qryRow in queryDef.Rows)
                    {
                        int maxElements = (int)qryRow["$maxElements"];
                        int fromElement = (int)qryRow["$fromElement"];

                        // group keeps the last value read from any row and is used for the whole
                        // result.
                        if (queryDef.Columns.Contains("$group"))
                        {
                            group = (string)qryRow["$group"];
                        }

                        try
                        {
                            this.ParseResult(fromElement, maxElements, result,
                                ((ExtendedOracleBuilder)bldr).ExecuteQuery(
                                    new SQLBlockBuilder.StmtContext(qType), 
                                        qryRow, maxElements, group, 
                                            out totalCount));
                        }
                        finally
                        {
                            // Runs even when the query throws, releasing the command before the
                            // next row reuses the builder.
                            bldr.RelaseCommand();
                        }
                    }
                }
                // A null type means mixed query types, so the merged result is returned without
                // group processing.
                if (type != null)
                {
                    return base.ProcessGroupQuery(result, type, group);
                }

                return result;
            }
        }
    }

    #region Extended Oracle builder
    /// <summary>
    /// Oracle builder that also gives the number of all rows matching the query, as
    /// ExtendedSql2005Builder does for SQL Server.
    /// </summary>
    public class ExtendedOracleBuilder : OracleStmtBuilder
    {
        public ExtendedOracleBuilder(ExtendedOracleProvider provider, Connection con)
            : base(provider, con)
        {
        }

        /// <summary>
        /// Runs the query without a row limit and counts its rows into totalCount; all of them are
        /// returned, and the provider's ParseResult takes the page out of them.
        /// </summary>
        public virtual IDataReader ExecuteQuery(SQLBlockBuilder.StmtContext context, DataRow queryData, int maxRows, string group, out int totalCount)
        {
            DataTable rows = new DataTable();
            // maxRows is ignored here, and every matching row is held in memory before counting.
            rows.Load(ExecuteQuery(context, queryData, 0, group));
            totalCount = rows.Rows.Count;
            // Returns a reader over the in-memory table, since the database reader has already
            // been consumed by Load.
            return rows.CreateDataReader();
        }
    }
    #endregion
}
