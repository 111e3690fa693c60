/*
 * Collects SQL Server blocking statistics in two passes. It first picks one version-matched query
 * per query configuration and runs it to gather the blocked sessions, then runs a "Parent Query"
 * subquery for the sessions that block them. Each result row becomes an MSSqlDataModel stored in
 * the inherited currVecMap under a key built from the configured vector-name columns, so blocked
 * and blocking rows share one map. The inherited reader and command are reused by every query,
 * which is why each one is closed before the next query runs and again in finally blocks.
 * setAndExecuteQuery is the entry point and returns false on any logged failure.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{
    /// <summary>
    /// Relies on the base MSSqlDataReader for executeQuery, the shared reader and command,
    /// currVecMap and the configuration objects used below, none of which are declared here.
    /// </summary>
    class MSSqlBlockingDataStatsReader : MSSqlDataReader
    {
        String className = "MSSqlBlockingDataStatsReader";
        public MSSqlBlockingDataStatsReader() : base()
        {
        }

        /// <summary>
        /// Rebuilds currVecMap from scratch on each call, then walks the query configurations in
        /// order. It returns as soon as one configuration's chosen query is run, so later
        /// configurations are only processed when the run condition below is not met for the
        /// earlier ones.
        /// </summary>
        public override bool setAndExecuteQuery()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
            }
            try
            {
                currVecMap = new Dictionary<string, MSSqlDataModel>();

                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    ArrayList verionWiseQueryInfoArr = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();

                    string query = null;
                    MSSQLVersionInfo verionWiseQueryInfo = null;
                    for (int i = 0; i < verionWiseQueryInfoArr.Count; i++)
                    {
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoArr[i];

                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());

                        // An execute-once entry stays flagged until it succeeds: the flag is set
                        // to the inverse of the result, so a success turns it off for later calls
                        // while a failure keeps it on and aborts this call with false.
                        if (verionWiseQueryInfo.getExecuteOnce())
                        {
                            bool success = executeQueryOnce(query, metricMetaDataList);
                            verionWiseQueryInfo.setExecuteOnce(!success);
                            if (!success)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                return false;
                            }
                            continue;
                        }
                        // Only entries whose decoded text lacks "servername", compared ignoring
                        // case, take part in version selection.
                        if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1)
                        {
                            // The exec index is set to each eligible entry in turn, and the loop
                            // stops at the first entry whose numeric min and max contain the
                            // server version; entries bounded by "default" never match. With
                            // version 13 and entries bounded 11-12 then 13-15, the index becomes
                            // 0, then 1, and the loop breaks. If nothing matches, the last
                            // eligible entry stays selected.
                            if ((mssqlProperty.getSqlServerVersion() != nan) && ((!verionWiseQueryInfo.getMinVersion().Equals("default")) && (!verionWiseQueryInfo.getMaxVersion().Equals("default"))) && ((mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(verionWiseQueryInfo.getMinVersion())) && (mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(verionWiseQueryInfo.getMaxVersion()))))
                            {
                                queryConfig.setQueryExecIndex(i);
                                break;
                            }
                            queryConfig.setQueryExecIndex(i);
                        }
                    }

                    // Tests the query text left from the loop, that is the entry where the loop
                    // stopped, and runs only when the exec index differs from nan.
                    if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1 && queryConfig.getQueryExecIndex() != nan)
                    {
                        // The selected entry is re-read and decoded because query may hold a later
                        // entry's text when no version range matched.
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoArr[queryConfig.getQueryExecIndex()];
                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());

                        try
                        {
                            executeQuery(query, null, null);
                            if (reader != null)
                            {
                                // Rows from this first query are the blocked sessions and are
                                // stored in currVecMap.
                                parseAndSetData(reader, metricMetaDataList, ":Blocked");

                                if (reader != null)
                                {
                                    // Closed here and not only in finally because
                                    // getParentBlockingData runs another query through the same
                                    // reader and command fields.
                                    closeReader();
                                }
                                if (command != null)
                                {
                                    closeSqlCommand();
                                }

                                // The parent lookup is only attempted when at least one blocked
                                // row was stored, and its result becomes this method's result;
                                // with no rows the method returns false.
                                if (currVecMap != null && currVecMap.Count > 0)
                                {
                                    if (getParentBlockingData(queryConfig, metricMetaDataList, verionWiseQueryInfo))
                                    {
                                        return true;
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + e);
                            return false;
                        }
                        finally
                        {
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
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + e);
                return false;
            }
            finally
            {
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
        /// Finds the sessions holding the blocks found by the first query, runs the "Parent Query"
        /// subquery for them and adds those rows to currVecMap through parseAndSetData. It relies
        /// on currVecMap being non-empty, which the caller checks.
        /// </summary>
        private bool getParentBlockingData(MSSqlQueryConfiguration queryConfig,List<MSSQLMetricMetaData> metricMetaDataList, MSSQLVersionInfo verionWiseQueryInfo)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "getParentBlockingData", "Method Called.");
            }
            try
            {
                string parentBlockingSSPID = null;
                string blockingSSPID = null;
                int count = 0;
                foreach (string key in currVecMap.Keys)
                {
                    MSSqlDataModel dataMap = null;
                    currVecMap.TryGetValue(key, out dataMap);
                    if (dataMap != null)
                    {
                        // Column index 13 of each stored row is taken as the blocking session id.
                        // Concatenating onto the null start value yields plain text, so two rows
                        // holding 55 and 61 give "55,61," and
                        // "@parentBlockingSSPID0,@parentBlockingSSPID1,".
                        blockingSSPID = blockingSSPID + dataMap.getDataByIndex(13) + ",";
                        parentBlockingSSPID = parentBlockingSSPID + "@parentBlockingSSPID" + count + ",";
                        count++;
                    }
                }
                // Drops the trailing comma from both lists, giving "55,61" and
                // "@parentBlockingSSPID0,@parentBlockingSSPID1" in that example.
                parentBlockingSSPID = parentBlockingSSPID.Substring(0, parentBlockingSSPID.Length - 1);
                blockingSSPID = blockingSSPID.Substring(0, blockingSSPID.Length - 1);

                string query = HttpUtility.UrlDecode(verionWiseQueryInfo.getSubQueries("Parent Query"));

                // The placeholder list replaces the $(BlockingSessionID) token, so the subquery
                // names one parameter per stored row. The id list is passed to executeQuery
                // together with the parameter prefix.
                query = query.Replace("$(BlockingSessionID)", parentBlockingSSPID);

                executeQuery(query, "@parentBlockingSSPID", blockingSSPID);

                if (reader == null) return false;

                // Parent rows whose key equals a blocked row's key replace that row in currVecMap.
                return parseAndSetData(reader, metricMetaDataList, ":Blocking");
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "getParentBlockingData", "Error in getting parrent blocking query, Exception - " + e);
                return false;
            }
            finally
            {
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
        /// Turns each row of reader into an MSSqlDataModel, formats each metric column by its
        /// configured data type and limits, and stores the model in currVecMap under its vector
        /// key. It returns false as soon as any column or key fails, and rows already stored stay
        /// in the map.
        /// </summary>
        private bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList, String type)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            }
            try
            {
                while (reader.Read())
                {
                    // A fresh model per row, so rows never share values.
                    MSSqlDataModel dataMap = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);

                    foreach (MSSQLMetricMetaData metricInfo in metricList)
                    {
                        try
                        {
                            // A column id of -1 or a database NULL stores the metric's alternate
                            // value instead, in the else branch below.
                            if (metricInfo.getColumnID() != -1 && !reader.IsDBNull(metricInfo.getColumnID()))
                            {
                                string data = null;
                                if (metricInfo.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // varbinary values become hex with a 0x prefix: bytes 0x0A and
                                    // 0xFF give "0A-FF" from BitConverter and then "0x0AFF".
                                    data = BitConverter.ToString((byte[])reader[metricInfo.getColumnID()]);
                                    data = "0x" + data.Replace("-", "");
                                }
                                else if (metricInfo.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (reader.GetBoolean(metricInfo.getColumnID()))
                                        data = "1";
                                    else
                                        data = "0";
                                }
                                else
                                {
                                    data = reader.GetValue(metricInfo.getColumnID()).ToString().Trim();
                                }
                                // An empty string after trimming also falls back to the alternate
                                // value.
                                if (data == null || data.Length <= 0)
                                {
                                    data = metricInfo.getAlternateVal();
                                }
                                if (metricInfo.getReplaceBy().Count > 0)
                                {
                                    foreach (string item in metricInfo.getReplaceBy().ToArray())
                                    {
                                        // Each replaceBy entry is URL-decoded and split at ':'
                                        // into the text to find and its replacement, so "N/A:0"
                                        // turns every "N/A" into "0".
                                        String[] str = HttpUtility.UrlDecode(item).Split(':');
                                        data = data.Replace(str[0], str[1]);
                                    }
                                }
                                if (metricInfo.getMaxSize() > 0)
                                {
                                    // For "query" and "queryPlan" metrics, a positive size from
                                    // mssqlProperty overrides the configured limit. setMaxSize
                                    // changes the shared metadata object, so the override persists
                                    // for later rows and calls.
                                    if (metricInfo.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                    {
                                        metricInfo.setMaxSize(mssqlProperty.getQuerySize());
                                    }
                                    else if (metricInfo.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                    {
                                        metricInfo.setMaxSize(mssqlProperty.getQueryPlanSize());
                                    }

                                    // Too-long values are cut: with a limit of 5, "SELECT 1"
                                    // becomes "SELEC....Partial Data". A query plan is replaced by
                                    // "-" instead of being cut.
                                    if (data.Length > metricInfo.getMaxSize())
                                    {
                                        if (metricInfo.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            data = "-";
                                        }
                                        else
                                        {
                                            data = data.Substring(0, metricInfo.getMaxSize()) + "....Partial Data";
                                        }
                                    }
                                }
                                // Query plans are blanked to "-" whenever plan collection is
                                // disabled, whatever their size.
                                if (metricInfo.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !(mssqlProperty.getIsQueryPlanEnable()))
                                {
                                    data = "-";
                                }
                                // URL-encoding is the last step, so the size limit applies to the
                                // unencoded text.
                                if (metricInfo.getEncodeStatus())
                                {
                                    data = HttpUtility.UrlEncode(data);
                                }
                                dataMap.setDataMap(metricInfo.getDesinationID(), data);
                            }
                            else
                            {
                                dataMap.setDataMap(metricInfo.getDesinationID(), metricInfo.getAlternateVal());
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one column abandons the whole result set, not just that
                            // column.
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in stting data to Dictionary - " + e.ToString());
                            return false;
                        }
                    }

                    // Each row also carries the server name at the server destination index.
                    dataMap.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());

                    List<String> vectorNameList = mssqlConfig.getVectorNameList();

                    try
                    {
                        string key = null;

                        // The key joins, in configured order, the row values at the vector-name
                        // indices, with spaces turned into underscores and the monitor separator
                        // after each; null values are skipped.
                        foreach (String vectorNameIdx in vectorNameList)
                        {
                            String vectorName = dataMap.getDataByIndex(Convert.ToInt32(vectorNameIdx));
                            if (vectorName != null)
                            {
                                vectorName = vectorName.Replace(" ", "_");
                                key = key + vectorName + monParam.getMonVectorSeperator();
                            }
                        }
                        // Removes the final separator, so values "db1" and "sess 55" with
                        // separator S give "db1" + S + "sess_55".
                        key = key.Substring(0, key.LastIndexOf(monParam.getMonVectorSeperator()));

                        if (key != null)
                        {
                            MSSqlDataModel dataMap1 = null;
                            // A row whose key is already present replaces the earlier model, so
                            // the map keeps one model per key.
                            if (currVecMap.TryGetValue(key, out dataMap1))
                            {
                                currVecMap[key] = dataMap;
                            }
                            else {
                                currVecMap.Add(key, dataMap);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing and setting data - " + e);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + e);
                return false;
            }
        }
    }
}
