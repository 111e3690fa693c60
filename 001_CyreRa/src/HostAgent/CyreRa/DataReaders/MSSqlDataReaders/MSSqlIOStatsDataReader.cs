/*
 * Gathers SQL Server file I/O counters per database and collects them into MSSqlIoStats objects.
 * setAndExecuteQuery opens a connection and picks a version-matching candidate query. It then runs
 * that query with an @instance parameter and passes the rows to populateIOStats. populateIOStats
 * turns each row into a name/value map keyed by database and file id. getAndSetMssqlIoStats then
 * folds those maps into currMSSqlMonitorIODataMap, one MSSqlIoStats per server and database. File
 * id 1 fills its data-file fields and file id 2 its log-file fields. getValueByMetricNameIO
 * supplies each value, substituting NaN text for anything missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebSocketSharp;

namespace CyreRa
{
    class MSSqlIOStatsDataReader : MSSqlDataReader
    {
        /// <summary>
        /// Name passed to every log call so that entries can be traced to this reader.
        /// </summary>
        private static String className = "MSSqlIOStatsDataReader";

        public override Boolean setAndExecuteQuery()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG) {
                cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Method Called.");
            }

            try
            {
                // Without a connection nothing runs and the call reports failure.
                if (!makeConnection())
                {
                    return false;
                }

                // The per-database map is rebuilt on every call, so it holds only this run's
                // results.
                currMSSqlMonitorIODataMap = new Dictionary<String, MSSqlIoStats>();

                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    ArrayList queryInfoList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
                    String query = null;
                    MSSQLVersionInfo queryInfo = null;

                    // Candidate selection mirrors the by-file reader. Execute-once queries run
                    // first, and "servername" queries are skipped. The first candidate whose
                    // numeric min/max range holds the server version is chosen; otherwise the last
                    // inspected candidate is used.
                    for (int i = 0; i < queryInfoList.Count; i++)
                    {
                        queryInfo = (MSSQLVersionInfo)queryInfoList[i];
                        query = HttpUtility.UrlDecode(queryInfo.getQuery());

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

                        if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1)
                        {
                            continue;
                        }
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

                    if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1) continue;
                    if (queryConfig.getQueryExecIndex() == nan) continue;
                    queryInfo = (MSSQLVersionInfo)queryInfoList[queryConfig.getQueryExecIndex()];
                    query = HttpUtility.UrlDecode(queryInfo.getQuery());
                    // The config placeholder "$(Instance)" is turned into a SQL parameter so the
                    // instance name is bound rather than pasted into the text.
                    query = query.Replace("$(Instance)", "@instance");

                    try
                    {
                        // With no instance configured, the literal string "null" is bound as the
                        // parameter value, not a database NULL.
                        if (mssqlProperty.getInstance() == null)
                        {
                            executeQuery(query, "@instance", "null");
                        }
                        else
                        {
                            executeQuery(query, "@instance", mssqlProperty.getInstance());
                        }

                        if (reader != null)
                        {
                            Dictionary<String, Dictionary<String, String>> dbKeyValueMap = populateIOStats(reader);
                            if (dbKeyValueMap == null)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Unable to parse output from Query");
                                return false;
                            }
                            // Returning here ends the whole call after the first configuration
                            // that executes, so any later configuration is not run.
                            return getAndSetMssqlIoStats(dbKeyValueMap);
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
                        // Reader and command are closed here on every exit from this
                        // configuration, including the return above.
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

        private Boolean getAndSetMssqlIoStats(Dictionary<String, Dictionary<String, String>> dbKeyValueMap)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "getAndSetMssqlIoStats", "Method Called. Per DB IO stat Map = " + dbKeyValueMap);
            }

            try
            {
                foreach (KeyValuePair<String, Dictionary<String, String>> detailsMap in dbKeyValueMap)
                {
                    String dbKeyName = detailsMap.Key;
                    // Splits the composite key back apart; "master@@_2" gives database "master"
                    // and file id 2.
                    String[] dbKeyNameSplitArray = dbKeyName.Split(new String[] { "@@_" }, StringSplitOptions.None);
                    String dbName = dbKeyNameSplitArray[0];
                    int fileId = Convert.ToInt32(dbKeyNameSplitArray[1]);
                    // The key leaves out the file id, so both files of a database share one entry.
                    String currKey = mssqlProperty.getServerName() + monParam.getMonVectorSeperator() + dbName;

                    Dictionary<String, String> metricIOMap = detailsMap.Value;
                    MSSqlIoStats MSSqlIoStats = null;

                    // A new stats object starts with every counter at "0" until the branches below
                    // overwrite them.
                    if (!currMSSqlMonitorIODataMap.TryGetValue(currKey, out MSSqlIoStats))
                    {
                        MSSqlIoStats = new MSSqlIoStats();
                    }
                    else
                    {
                        MSSqlIoStats = currMSSqlMonitorIODataMap[currKey];
                    }

                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "getAndSetMssqlIoStats", "Setting data for DB = " + dbKeyName);
                    }

                    // File id 1 fills the data-file fields and 2 the log-file fields. Any other id
                    // sets nothing, though the object is still stored below.
                    if (fileId == 1)
                    {
                        MSSqlIoStats.setDataFileBytesRead(getValueByMetricNameIO("num_of_bytes_read", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileBytesWrite(getValueByMetricNameIO("num_of_bytes_written", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileIoStalls(getValueByMetricNameIO("io_stall", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileRead(getValueByMetricNameIO("num_of_reads", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileWrite(getValueByMetricNameIO("num_of_writes", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileReadLatency(getValueByMetricNameIO("io_stall_read_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileWriteLatency(getValueByMetricNameIO("io_stall_write_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileAvgReadLatency(getValueByMetricNameIO("avg_io_stall_read_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setDataFileAvgWriteLatency(getValueByMetricNameIO("avg_io_stall_write_ms", dbKeyName, metricIOMap));
                    }
                    else if (fileId == 2)
                    {
                        MSSqlIoStats.setLogFileBytesRead(getValueByMetricNameIO("num_of_bytes_read", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileBytesWrite(getValueByMetricNameIO("num_of_bytes_written", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileIoStalls(getValueByMetricNameIO("io_stall", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileRead(getValueByMetricNameIO("num_of_reads", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileWrite(getValueByMetricNameIO("num_of_writes", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileReadLatency(getValueByMetricNameIO("io_stall_read_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileWriteLatency(getValueByMetricNameIO("io_stall_write_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileAvgReadLatency(getValueByMetricNameIO("avg_io_stall_read_ms", dbKeyName, metricIOMap));
                        MSSqlIoStats.setLogFileAvgWriteLatency(getValueByMetricNameIO("avg_io_stall_write_ms", dbKeyName, metricIOMap));
                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(className, "getAndSetMssqlIoStats", "MSsql iostats Usage Model = "
                                                            + MSSqlIoStats.tostring());
                    }

                    // Stores the object, adding it on first sight and replacing the entry
                    // otherwise.
                    MSSqlIoStats dummy = null;
                    if (currMSSqlMonitorIODataMap.TryGetValue(currKey, out dummy))
                    {
                        currMSSqlMonitorIODataMap[currKey] = MSSqlIoStats;
                    }
                    else
                    {
                        currMSSqlMonitorIODataMap.Add(currKey, MSSqlIoStats);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "getAndSetMssqlIOStats", "Caught Exception in getting MSSQL IO Stats - " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Looks up one metric in a row's map. A missing key or an empty value yields the text form
        /// of Double.NaN instead of a number. Any exception yields null.
        /// </summary>
        public String getValueByMetricNameIO(String metricName, String dbName, Dictionary<String, String> metricIOMap)
        {

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "getValueByMetricNameIO", "Method called. DB Name = " + dbName + ", Metric Name : " + metricName);
            }

            try
            {
                String dbMetricVal = null;
                if (!(metricIOMap.TryGetValue(metricName, out dbMetricVal)) || dbMetricVal.IsNullOrEmpty())
                {
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "getValueByMetricNameIO", "Value getting is null for key - " + metricName + " ,so converting null to 0.");
                    }
                    return "" + Double.NaN;
                }
                else
                {
                    return dbMetricVal;
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "getValueByMetricNameIO", "Error in getting value for metric [" + metricName + "], Exception - " + ex);
                return null;
            }
        }

        private Dictionary<String, Dictionary<String, String>> populateIOStats(SqlDataReader reader) {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "populateIOStats", "Method Called.");
            }

            try
            {
                Dictionary<String, Dictionary<String, String>> returnMap = new Dictionary<String, Dictionary<String, String>>();
                
                while (reader.Read())
                {
                    Dictionary<String, String> tempMap = new Dictionary<String, String>();

                    String dbName = reader.GetString(0);
                    String file_id = reader.GetInt16(1).ToString();
                    String key = dbName + "@@_" + file_id;

                    tempMap.Add("dbName", dbName);
                    tempMap.Add("file_id", file_id);
                    tempMap.Add("num_of_reads", reader.GetInt64(2).ToString());
                    tempMap.Add("num_of_bytes_read", reader.GetInt64(3).ToString());
                    tempMap.Add("io_stall_read_ms", reader.GetInt64(4).ToString());
                    tempMap.Add("io_stall_write_ms", reader.GetInt64(7).ToString());
                    tempMap.Add("size_on_disk_bytes", reader.GetInt64(9).ToString());
                    tempMap.Add("num_of_writes", reader.GetInt64(5).ToString());
                    tempMap.Add("num_of_bytes_written", reader.GetInt64(6).ToString());
                    tempMap.Add("io_stall", reader.GetInt64(8).ToString());
                    tempMap.Add("avg_io_stall_read_ms", reader.GetValue(11).ToString());
                    tempMap.Add("avg_io_stall_write_ms", reader.GetValue(12).ToString());

                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "populateIOStats", "Add data in map for key = "
                           + key + ", Value = " + tempMap);
                    }

                    // A repeated database and file id pair makes Add throw, so the whole parse
                    // returns null.
                    returnMap.Add(key, tempMap);
                }
                return returnMap;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "populateIOStats", "Error in parsinf query output - " + ex);
                // Null tells the caller the output could not be parsed, and the caller then fails
                // the run.
                return null;
            }
        }
    }
}
