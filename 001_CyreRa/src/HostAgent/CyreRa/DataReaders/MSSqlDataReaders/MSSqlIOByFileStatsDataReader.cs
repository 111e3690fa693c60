/*
 * Collects per-row SQL Server metrics and turns them into keyed vectors. For each query
 * configuration it may first run an execute-once query. It then picks the version-matching
 * candidate query, runs it, and hands the rows to parseAndSetData. Each row becomes an
 * MSSqlDataModel stored in currVecMap under a vector name built from configured columns. When the
 * inherited prevVecMap is set, slots 14, 15 and 16 of each matching vector receive per-interval
 * rates derived from slots 4, 5 and 6. The inherited reader and command are shared by both methods
 * and are closed after every configuration.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace CyreRa
{
    class MSSqlIOByFileStatsDataReader : MSSqlDataReader
    {
        /// <summary>
        /// Name passed to every log call so that entries can be traced to this reader.
        /// </summary>
        private static String className = "MSSqlIOByFileStatsDataReader";

        /// <summary>
        ///      This method is used to set metric names and execute query.
        /// </summary>
        public override Boolean setAndExecuteQuery()
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
            }

            try
            {
                // The map is rebuilt on every call, so it holds only rows from this run, gathered
                // across all query configurations.
                currVecMap = new Dictionary<String, MSSqlDataModel>();

                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    ArrayList queryInfoList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
                    String query = null;
                    MSSQLVersionInfo queryInfo = null;

                    // Chooses which candidate query to run. If the server version is known, the
                    // first candidate whose min/max range contains it wins and the loop breaks.
                    // Otherwise the index keeps moving, so the last inspected candidate is used.
                    // Example: candidates A (10–12) and B ("default") with version 11 select index
                    // 0; with version 14 they select index 1.
                    for (int i = 0; i < queryInfoList.Count; i++)
                    {
                        queryInfo = (MSSQLVersionInfo)queryInfoList[i];
                        query = HttpUtility.UrlDecode(queryInfo.getQuery());

                        // An execute-once query runs immediately. Success clears its flag, so
                        // later calls skip it. Failure aborts the whole call with false.
                        if (queryInfo.getExecuteOnce())
                        {
                            Boolean status = executeQueryOnce(query, metricMetaDataList);
                            queryInfo.setExecuteOnce(!status);
                            if (!status)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                return false;
                            }
                            continue;
                        }

                        // Candidates whose text mentions "servername" are never selected as the
                        // metric query.
                        if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1)
                        {
                            continue;
                        }
                        // Both bounds must be numeric for a range match; a "default" bound never
                        // matches and only sets the fallback index. A bound that is neither
                        // "default" nor a number makes Convert.ToInt32 throw, which the outer
                        // catch turns into false.
                        if (mssqlProperty.getSqlServerVersion() != nan
                                && !queryInfo.getMinVersion().Equals("default")
                                && !queryInfo.getMaxVersion().Equals("default")
                                && mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(queryInfo.getMinVersion())
                                && mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(queryInfo.getMaxVersion()))
                        {
                            queryConfig.setQueryExecIndex(i);
                            break;
                        }
                        else
                        {
                            queryConfig.setQueryExecIndex(i);
                        }
                    }

                    // query still holds the last candidate inspected by the loop. If that
                    // candidate mentions "servername", the whole configuration is skipped.
                    if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1) continue;
                    // A configuration whose index is still nan ends up with no query to run.
                    if (queryConfig.getQueryExecIndex() == nan) continue;
                    queryInfo = (MSSQLVersionInfo)queryInfoList[queryConfig.getQueryExecIndex()];
                    // The chosen query is fetched and URL-decoded again, because query currently
                    // holds the last candidate inspected rather than the selected one.
                    query = HttpUtility.UrlDecode(queryInfo.getQuery());

                    try
                    {
                        // This query takes no parameter, so both the name and the value are passed
                        // as null.
                        executeQuery(query, null, null);

                        // A null reader after the call fails the whole run, and configurations not
                        // yet processed are not executed.
                        if (reader != null)
                        {
                            parseAndSetData(reader, metricMetaDataList);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + ex);
                        return false;
                    }
                    finally
                    {
                        // Reader and command are closed after each configuration, so the next
                        // query starts without an open result set.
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
                return true;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + ex);
                return false;
            }
            finally
            {
                // Closes anything still open when an early return or an exception skipped the
                // per-configuration cleanup.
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
        /// Builds one MSSqlDataModel per result row, keyed by vector name into currVecMap, then
        /// fills in rate slots from prevVecMap. Returns false when the reader is null or any row
        /// fails. In that case models already added stay in currVecMap.
        /// </summary>
        public Boolean parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            }

            try
            {
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // A fresh model per row, so values from one row never leak into the next.
                        MSSqlDataModel model = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);

                        foreach (MSSQLMetricMetaData metricData in metricList)
                        {
                            try
                            {
                                // Column id -1 means the metric has no column in this result; it
                                // gets the alternate value, as does a database NULL.
                                if (metricData.getColumnID() != -1 &&
                                    !reader.IsDBNull(metricData.getColumnID()))
                                {
                                    String value = null;
                                    if (metricData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Binary data becomes uppercase hex with a "0x" prefix,
                                        // e.g. bytes 0x1A,0x2B give "1A-2B" and then "0x1A2B".
                                        value = BitConverter.ToString((byte[])reader[metricData.getColumnID()]);
                                        value = "0x" + value.Replace("-", "");
                                    }
                                    else if (metricData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Booleans are stored as "1" or "0".
                                        if (reader.GetBoolean(metricData.getColumnID()))
                                        {
                                           value = "1";
                                        }
                                        else
                                        {
                                            value = "0";
                                        }
                                    }
                                    else
                                    {
                                        value = reader.GetValue(metricData.getColumnID()).ToString().Trim();
                                    }

                                    // A value that is empty after trimming falls back to the
                                    // alternate value.
                                    if (value == null || value.Length <= 0)
                                    {
                                        value = metricData.getAlternateVal();
                                    }

                                    if (metricData.getReplaceBy().Count > 0)
                                    {
                                        foreach (String rplString in metricData.getReplaceBy().ToArray())
                                        {
                                            // Each replace rule is URL-decoded and split on ':'
                                            // into search and replacement. A rule of "a:b" turns
                                            // every "a" into "b". A rule without ':' throws, which
                                            // fails the whole row parse.
                                            String[] nameValuepair = HttpUtility.UrlDecode(rplString).Split(new char[] { ':' });
                                            value = value.Replace(nameValuepair[0], nameValuepair[1]);
                                        }
                                    }

                                    if (metricData.getMaxSize() > 0)
                                    {
                                        // For "query" and "queryPlan" metrics, the configured
                                        // property size overrides the metadata's max size. The
                                        // override is written back into the shared metadata, so it
                                        // also applies to later rows and calls.
                                        if (metricData.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                        {
                                            metricData.setMaxSize(mssqlProperty.getQuerySize());
                                        }
                                        else if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                        {
                                            metricData.setMaxSize(mssqlProperty.getQueryPlanSize());
                                        }

                                        // Over-long values are cut. For example, with max size 5,
                                        // "SELECT *" becomes "SELEC....Partial Data", while an
                                        // over-long queryPlan is replaced by "-".
                                        if (value.Length > metricData.getMaxSize())
                                        {
                                            if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                value = "-";
                                            }
                                            else
                                            {
                                                value = value.Substring(0, metricData.getMaxSize()) + "....Partial Data";
                                            }
                                        }
                                    }

                                    // A disabled query plan is always reported as "-", whatever
                                    // was read.
                                    if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !mssqlProperty.getIsQueryPlanEnable())
                                    {
                                        value = "-";
                                    }

                                    // URL encoding is the last step, applied after truncation, so
                                    // the stored text may be longer than the max size.
                                    if (metricData.getEncodeStatus())
                                    {
                                        value = HttpUtility.UrlEncode(value);
                                    }
                                    
                                    model.setDataMap(metricData.getDesinationID(), value);
                                }
                                else
                                {
                                    model.setDataMap(metricData.getDesinationID(), metricData.getAlternateVal());
                                }
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + e.ToString());
                                return false;
                            }
                        }

                        //Setting Server Name in each vector
                        model.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());

                        List<String> vectorNameList = mssqlConfig.getVectorNameList();

                        try
                        {
                            String vectorName = null;
                            // The vector name joins the values at the configured model indices,
                            // with spaces turned into "_" and a separator after each. With
                            // separator ">" and values "db1" and "file 2", the result is
                            // "db1>file_2>".
                            foreach (String varIndex in vectorNameList)
                            {
                                String vecValue = model.getDataByIndex(Convert.ToInt32(varIndex));

                                if (vecValue != null)
                                {
                                    vecValue = vecValue.Replace(" ", "_");
                                    vectorName = vectorName + vecValue + monParam.getMonVectorSeperator();
                                }
                            }
                            // Drops the trailing separator. If no index yielded a value,
                            // vectorName is still null here, the call throws, and the method
                            // returns false.
                            vectorName = vectorName.Substring(0, vectorName.LastIndexOf(monParam.getMonVectorSeperator()));

                            if (vectorName == null) continue;

                            MSSqlDataModel oldDataModel = null;
                            // A later row with the same vector name replaces the earlier model.
                            if (currVecMap.TryGetValue(vectorName, out oldDataModel))
                            {
                                currVecMap[vectorName] = model;
                            }
                            else
                            {
                                currVecMap.Add(vectorName, model);
                            }
                        }
                        catch (Exception ex)
                        { 
                            cmonLogger.monitorDebugLog(className, "parseAndSetData", "Error in parsing and setting data - " + ex);
                            return false;
                        }
                    }
                    // Rates are computed only for vectors also present in the previous map. For
                    // example, a slot 4 value of 100 before and 160 now, over an interval of 60,
                    // gives 1 in slot 14. Non-numeric slot values throw and fail the whole call.
                    if (prevVecMap != null)
                    {
                        foreach (string key in currVecMap.Keys)
                        {
                            MSSqlDataModel oldDataModel = null;
                            if (prevVecMap.TryGetValue(key, out oldDataModel))
                            {
                                double prevReadMB = Convert.ToDouble(oldDataModel.getDataByIndex(4));
                                MSSqlDataModel newDataModel = currVecMap[key];
                                newDataModel.setDataMap(14, ((Convert.ToDouble(newDataModel.getDataByIndex(4)) - prevReadMB) / mssqlProperty.getInterval()).ToString());

                                double prevWriteMB = Convert.ToDouble(oldDataModel.getDataByIndex(5));
                                newDataModel.setDataMap(15, ((Convert.ToDouble(newDataModel.getDataByIndex(5)) - prevWriteMB) / mssqlProperty.getInterval()).ToString());

                                double prevLogKB = Convert.ToDouble(oldDataModel.getDataByIndex(6));
                                newDataModel.setDataMap(16, ((Convert.ToDouble(newDataModel.getDataByIndex(6)) - prevLogKB) / mssqlProperty.getInterval()).ToString());

                            }
                        }

                    }
                    return true;
                }
                // A null reader yields false without touching currVecMap.
                return false;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + ex);
                return false;
            }
        }
    }
}
