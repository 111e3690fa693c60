/*
 * Runs configured monitoring queries against SQL Server once per database and turns each result
 * row into a data model stored in currVecMap under a vector key. setAndExecuteQuery first handles
 * execute-once entries. It then picks which version-specific query to use and remembers that
 * choice on the query configuration. For each database it substitutes the database name into the
 * query, executes it and hands the open reader to parseAndSetData. parseAndSetData fills one
 * MSSqlDataModel per row from the column mappings plus the server name, and builds the key by
 * joining selected fields with the monitor's vector separator.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{
    /// <summary>
    /// Overrides the base query step; reader, command, currVecMap and the configuration objects it
    /// uses are inherited from MSSqlDataReader.
    /// </summary>
    class MSSqlTableSpaceDataReader : MSSqlDataReader
    {

        /// <summary>
        /// Source name passed to every log call in this class.
        /// </summary>
        private string className = "MSSqlTableSpaceDataReader";

        /// <summary>
        /// Returns true when all query configurations were processed. Returns false on a failed
        /// execute-once query, a parse exception or any other exception, leaving currVecMap with
        /// whatever rows were added before the failure.
        /// </summary>
        public override bool setAndExecuteQuery()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
            }
            try
            {
                // Starts a fresh map on every call, so the result holds only rows from this run,
                // gathered across all query configurations and databases.
                currVecMap = new Dictionary<String, MSSqlDataModel>();
                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    System.Collections.ArrayList verionWiseQueryInfoList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
                    String query = null;
                    MSSQLVersionInfo verionWiseQueryInfo = null;
                    // Walks the version entries to pick one query. Once an index is stored on
                    // queryConfig it persists across calls, and the loop then breaks at the first
                    // entry that is not execute-once.
                    for (int i = 0; i < verionWiseQueryInfoList.Count; i++)
                    {
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoList[i];
                        // Queries are kept URL-encoded in the configuration and decoded before
                        // use.
                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());

                        if (verionWiseQueryInfo.getExecuteOnce())
                        {
                            bool serverNameRes = executeQueryOnce(query, metricMetaDataList);
                            // After a successful run the flag is cleared, so this entry is skipped
                            // on later calls. A failure keeps the flag set, so the entry is
                            // retried next time, and it aborts this call.
                            verionWiseQueryInfo.setExecuteOnce(!serverNameRes);
                            if (!serverNameRes)
                            {
                                return false;
                            }
                        }
                        else if (query.IndexOf("servername") <= -1 && query.IndexOf("select name from sys.databases") <= -1)
                        {
                            // Queries that mention servername or list sys.databases never take
                            // part in this selection; only an unset index is resolved here.
                            if (queryConfig.getQueryExecIndex() == nan)
                            {
                                if (mssqlProperty.getSqlServerVersion() != nan)
                                {
                                    // Entries with numeric bounds are matched against the server
                                    // version; the first match wins, and the last entry is used
                                    // when none match. Example: version 13 with entries 9–11 and
                                    // 12–14 selects index 1; version 15 also ends at index 1 as
                                    // the fallback.
                                    if ((!verionWiseQueryInfo.getMinVersion().Equals("default")) && (!verionWiseQueryInfo.getMaxVersion().Equals("default")))
                                    {
                                        if ((mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(verionWiseQueryInfo.getMinVersion()))
                                            && (mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(verionWiseQueryInfo.getMaxVersion())))
                                        {
                                            queryConfig.setQueryExecIndex(i);
                                            break;
                                        }
                                        else if (i == verionWiseQueryInfoList.Count - 1)
                                        {
                                            queryConfig.setQueryExecIndex(i);
                                        }
                                    }
                                    else
                                    {
                                        // An entry with default bounds is taken; the next
                                        // iteration sees the index set and breaks, so the earliest
                                        // such entry wins.
                                        queryConfig.setQueryExecIndex(i);
                                    }
                                }
                                else
                                {
                                    // With an unknown server version the first eligible entry is
                                    // chosen the same way.
                                    queryConfig.setQueryExecIndex(i);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    // query still holds the last entry the loop examined, so this check uses that
                    // entry's text before the stored index is resolved to the chosen query.
                    if ((query.IndexOf("servername") <= -1) && (query.IndexOf("select name from sys.databases") <= -1) && (queryConfig.getQueryExecIndex() != nan))
                    {
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoList[queryConfig.getQueryExecIndex()];
                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());
                        foreach (String databaseName in mssqlProperty.getDatabaseList())
                        {
                            if (databaseName != null)
                            {
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Database Name = " + databaseName);
                                }
                                // Each database gets its own copy of the query with the
                                // $(databaseName) placeholder filled in.
                                String dbQuery = query.Replace("$(databaseName)", databaseName);
                                try
                                {
                                    // A database whose query fails is logged, only at DEBUG level,
                                    // and skipped so the remaining databases still run.
                                    executeQuery(dbQuery, null, null);
                                }
                                catch (Exception ex)
                                {
                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing the query - " + ex);
                                    }
                                    continue;
                                }
                                try
                                {
                                    if (reader != null)
                                    {
                                        // Rows are parsed into currVecMap straight from the reader
                                        // left open by executeQuery.
                                        parseAndSetData(reader, metricMetaDataList);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Unlike an execution error, a parse exception stops the whole
                                    // call with false.
                                    cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -"
                                       + mssqlProperty.getStatsType() + "], Exception - " + ex);
                                    return false;
                                }
                                finally
                                {
                                    // Closing here frees the reader and command before the next
                                    // database's executeQuery uses them again.
                                    if (reader != null)
                                    {
                                        closeReader();
                                    }
                                    if (command != null)
                                    {
                                        closeSqlCommand();
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + ex);
                return false;
            }
            finally
            {
                // Releases anything still open when the method leaves through an early return or
                // an exception.
                if (reader != null)
                {
                    closeReader();
                }
                if (command != null)
                {
                    closeSqlCommand();
                }
            }
        }

        /// <summary>
        /// Turns every remaining row of reader into an MSSqlDataModel keyed in currVecMap. Returns
        /// false on the first exception, keeping the rows already stored.
        /// </summary>
        public bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            }
            try
            {
                while (reader.Read())
                {
                    MSSqlDataModel sqlDataModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);
                    foreach (MSSQLMetricMetaData metricMetaData in metricList)
                    {
                        try
                        {
                            // A column ID of -1 means the metric has no source column, so it takes
                            // its alternate value; a SQL NULL or null value falls back to the
                            // alternate value as well.
                            if (metricMetaData.getColumnID() != -1)
                            {
                                var value = reader.GetValue(metricMetaData.getColumnID());
                                if (value == null || value == DBNull.Value)
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                                }
                                else
                                {
                                    String data = value.ToString();
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), data);
                                }
                            }
                            else
                            {
                                sqlDataModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                            }
                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + ex.StackTrace);
                            return false;
                        }
                    }
                    // setting server name
                    sqlDataModel.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());
                    // Each vector name entry is a numeric destination index into the model,
                    // converted with Convert.ToInt32.
                    List<String> vectorName = mssqlConfig.getVectorNameList();
                    try
                    {
                        String vector = "";
                        foreach (String name in vectorName)
                        {
                            String vectorData = sqlDataModel.getDataByIndex(Convert.ToInt32(name));
                            if (vectorData != null)
                            {
                                // Spaces become underscores, and each non-null part is followed by
                                // the separator; null parts are left out of the key. Example with
                                // separator S: parts "my db" and "data1" give "my_dbSdata1S",
                                // which is trimmed below to "my_dbSdata1".
                                vectorData = vectorData.Replace(" ", "_");
                                vector = vector + (vectorData) + monParam.getMonVectorSeperator();
                            }
                        }
                        // Cuts off the trailing separator left by the loop.
                        vector = (vector.Substring(0, vector.LastIndexOf(monParam.getMonVectorSeperator())));
                        if (vector != null)
                        {
                            MSSqlDataModel existedModel = null;
                            // Rows with the same key replace earlier ones, so the last row read
                            // for a vector, across all databases and queries of this run, is the
                            // one kept.
                            if (currVecMap.TryGetValue(vector, out existedModel))
                            {
                                currVecMap[vector] = sqlDataModel;
                            }
                            else
                            {
                                currVecMap.Add(vector, sqlDataModel);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing and setting data - " + ex);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-row handlers, such as an exception from
                // reader.Read().
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + ex);
                return false;
            }
        }
    }
}
