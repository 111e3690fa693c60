/*
 * Runs the configured job-history queries against SQL Server and turns each result row into a
 * keyed data vector. For each query configuration, setAndExecuteQuery walks its version-specific
 * query list, sends execute-once entries through executeQueryOnce, picks one remaining entry by
 * server version, substitutes the interval parameter, executes it and hands the reader to
 * parseAndSetData. parseAndSetData converts each row's columns to strings according to the metric
 * metadata and stores the row in currVecMap under a key built from configured vector-name indices.
 * Both methods share the inherited reader, command, currVecMap and property objects, and the
 * reader and command are closed after each query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa 
{
    /// <summary>
    /// Class to read JobHistory MSSQL Data.
    /// </summary>
    class MSSqlJobHistoryDataReader : MSSqlDataReader
    {
        /// <summary>
        /// Used as the source tag in every log call of this class.
        /// </summary>
        private string className = "MSSqlJobHistoryDataReader";

        /// <summary>
        /// Sets and Executes the Query
        /// Select the query matching the server version
        /// Set Query, if success execute query on server, else log error and return false
        /// If a reader is available, parse output and return true, else log error and return false
        /// </summary>
        /// <returns>True or False</returns>
        public override bool setAndExecuteQuery()
        {
            if(debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Method Called.");
            try
            {
                // Reset at the start of each run so currVecMap holds only vectors parsed in this
                // run.
                currVecMap = new Dictionary<string, MSSqlDataModel>();
                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    ArrayList verionWiseQueryList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
                    String executeQuery = null;

                    MSSQLVersionInfo versionWiseQuery = null;
                    // Each entry that is neither execute-once nor mentions servername records its
                    // index, and a version-range match stops the scan. Example: server version 13
                    // with ranges 10-12 then 13-15 sets index 0, then 1 and breaks. If nothing
                    // matches, the last eligible entry scanned stays selected, which is how
                    // "default" entries get chosen.
                    for(int i = 0 ; i < verionWiseQueryList.Count ; i++)
                    {
                        versionWiseQuery = (MSSQLVersionInfo) verionWiseQueryList[i];
                        executeQuery = HttpUtility.UrlDecode(versionWiseQuery.getQuery());

                        if(versionWiseQuery.getExecuteOnce())
                        {
                            bool isQueryExecuted = executeQueryOnce(executeQuery, metricMetaDataList);
                            // A successful run clears the flag so later calls skip this entry; a
                            // failure keeps it set and ends the whole call with false.
                            versionWiseQuery.setExecuteOnce(!isQueryExecuted);
                            if(!isQueryExecuted)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                return false;
                            }
                            else
                                continue;
                        }

                        // Queries mentioning servername in any letter case are never selected as
                        // the main query.
                        if(executeQuery.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1)
                            continue;

                        // Entries with "default" bounds never match here. A non-numeric bound
                        // makes Convert.ToInt32 throw, which the outer catch turns into false.
                        if(mssqlProperty.getSqlServerVersion() != nan && !versionWiseQuery.getMinVersion().Equals("default") && !versionWiseQuery.getMaxVersion().Equals("default")
                            && mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(versionWiseQuery.getMinVersion()) && mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(versionWiseQuery.getMaxVersion()))
                        {
                            queryConfig.setQueryExecIndex(i);
                            break;
                        }
                        queryConfig.setQueryExecIndex(i);
                    }

                    // The servername test uses the query text of the last entry the loop examined,
                    // so the query runs only when that text lacks servername and an index was
                    // recorded.
                    if(executeQuery.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1 && queryConfig.getQueryExecIndex() != nan)
                    {
                        versionWiseQuery = (MSSQLVersionInfo) verionWiseQueryList[queryConfig.getQueryExecIndex()];
                        executeQuery = HttpUtility.UrlDecode(versionWiseQuery.getQuery());
                        // Both placeholder forms become the @interval parameter. The second
                        // Replace is case-sensitive and also changes "Interval" inside longer
                        // words.
                        executeQuery =  executeQuery.Replace("$(interval)", "@interval");
                        executeQuery =  executeQuery.Replace("Interval", "@interval");
                        // Example: interval 300 plus delay interval 60 passes 360; a delay of zero
                        // or less leaves 300.
                        long interval = mssqlProperty.getInterval();
                        if(mssqlProperty.getDelayInterval() > 0)
                            interval = interval + mssqlProperty.getDelayInterval();
                        // The this prefix calls the inherited method rather than the local string
                        // of the same name.
                        this.executeQuery(executeQuery, "@interval", interval);

                        try
                        {
                            // A missing reader ends the whole call with false; the finally still
                            // releases the command.
                            if(reader != null)
                                parseAndSetData(reader, metricMetaDataList);
                            else
                                return false;
                        }
                        catch(Exception e)
                        {
                            cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -"+mssqlProperty.getStatsType()+"], Exception - "+e);
                            return false;
                        }
                        finally
                        {
                            if(reader != null)
                                closeReader();
                            if(command != null)
                                closeSqlCommand();
                        }
                    }
                }
                // Reached only after every query configuration has been handled without an early
                // false.
                return true;
            }
            catch(Exception e)
            {
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - "+e);
                return false;
            }
            finally
            {
                if(reader != null)
                    closeReader();
                if(command != null)
                    closeSqlCommand();
            }
        }

        /// <summary>
        /// Parse and Set Data
        /// Iterate ResultSet, 
        /// form Vectors and add it in Output List
        /// For each vector, read column value set it
        /// For every attribute in vector name list, get Attribute ID from connector Vector and set vector(separated by -) in currVectors
        /// send current vectors in output list
        /// </summary>
        /// <param name="reader">A SqlDataReader object</param>
        /// <param name="metricList">A List of metric metadata</param>
        /// <returns>True or False</returns>
        public bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {
            if(debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            try 
            {
                if(reader == null)
                    return false;
                while(reader.Read())
                {
                    // A new vector per row, so each row becomes a separate entry in currVecMap.
                    MSSqlDataModel vec = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);
                    foreach(MSSQLMetricMetaData metricMetaData in metricList)
                    {
                        try
                        {
                            // A column ID of -1 or a database NULL stores the alternate value
                            // instead of reading the column.
                            if(metricMetaData.getColumnID() != -1 && !reader.IsDBNull(metricMetaData.getColumnID()))
                            {
                                String dataVal = null;
                                if(metricMetaData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    dataVal = BitConverter.ToString((byte[])reader[metricMetaData.getColumnID()]);
                                    // Example: bytes 0x0A and 0xFF give "0A-FF", then "0x0AFF".
                                    dataVal = "0x"+dataVal.Replace("-","");
                                }
                                else if(metricMetaData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if(reader.GetBoolean(metricMetaData.getColumnID()))
                                        dataVal = "1";
                                    else 
                                        dataVal = "0";
                                }
                                else
                                    dataVal = reader.GetValue(metricMetaData.getColumnID()).ToString().Trim();
                                // A non-null value can still be empty after Trim, which also falls
                                // back to the alternate value.
                                if(dataVal == null || dataVal.Length <= 0) //data is empty or null
                                    dataVal = metricMetaData.getAlternateVal();
                                if(metricMetaData.getReplaceBy().Count > 0 )
                                {
                                    foreach(string val in metricMetaData.getReplaceBy().ToArray())
                                    {
                                        // Each entry is URL-decoded and split at ':', and every
                                        // occurrence of the first part is replaced by the second,
                                        // e.g. "Yes:1" turns "Yes" into "1". An entry without ':'
                                        // throws and is caught below.
                                        String[] splitVal = HttpUtility.UrlDecode(val).Split(':');
                                        dataVal = dataVal.Replace(splitVal[0], splitVal[1]);
                                    }
                                }
                                if(metricMetaData.getMaxSize() > 0)
                                {
                                    // setMaxSize writes the configured size into the shared
                                    // metadata, so it stays in effect for later rows and calls.
                                    if(metricMetaData.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                    {
                                        metricMetaData.setMaxSize(mssqlProperty.getQuerySize());
                                    }
                                    else if(metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                    {
                                        metricMetaData.setMaxSize(mssqlProperty.getQueryPlanSize());
                                    }
                                    // Example: with a limit of 10, a 15-character value keeps its
                                    // first 10 characters followed by "....Partial Data", while an
                                    // oversized query plan becomes "-".
                                    if(dataVal.Length > metricMetaData.getMaxSize())
                                    {
                                        if(metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                            dataVal = "-";
                                        else   
                                            dataVal =  dataVal.Substring(0, metricMetaData.getMaxSize())+"....Partial Data";
                                    }
                                    
                                }
                                // A disabled query plan is replaced whatever its size.
                                if(metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !mssqlProperty.getIsQueryPlanEnable())
                                   dataVal = "-";
                                // Encoding happens after the length limit, so the limit applies to
                                // the unencoded text.
                                if(metricMetaData.getEncodeStatus())
                                    dataVal = HttpUtility.UrlEncode(dataVal);
                                vec.setDataMap(metricMetaData.getDesinationID(), dataVal);
                            }
                            else
                                vec.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                        }
                        catch(Exception e)
                        {
                            // One failing column abandons the rest of the result; vectors already
                            // stored in currVecMap remain.
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector for statstype [ "+mssqlProperty.getStatsType()+" ] = " + e);
                            return false;
                        }
                    }
                    // The server name is stored in every vector so it can take part in the key.
                    vec.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());
                    List<String> vecList = mssqlConfig.getVectorNameList();
                    try
                    {
                        String vecStr = null;
                        // Concatenating onto a null string yields just the appended text. Example:
                        // indices "1" and "3" holding "Job A" and "Success" give "Job_A",
                        // separator, "Success", separator. Null values are skipped.
                        foreach(String indices in vecList)
                        {
                            String data = vec.getDataByIndex(Convert.ToInt32(indices));
                            if(data != null)
                            {
                                data = data.Replace(" ", "_");
                                vecStr = vecStr +data + monParam.getMonVectorSeperator();
                            }
                        }
                        // Drops the trailing separator. If every value was null, vecStr is still
                        // null and Substring throws, ending the parse with false.
                        vecStr = vecStr.Substring(0, vecStr.LastIndexOf(monParam.getMonVectorSeperator()));
                        if(vecStr != null )
                        {
                            MSSqlDataModel tempVec = null;
                            // A later row with the same key replaces the earlier vector, so each
                            // key keeps only its last row.
                            if(currVecMap.TryGetValue(vecStr, out tempVec))
                                currVecMap[vecStr] = vec;
                            else
                                currVecMap.Add(vecStr, vec);
                        }
                    }
                    catch(Exception e)
                    {
                        // This failure is logged at debug level, unlike the other errors in this
                        // class.
                        cmonLogger.monitorDebugLog(className, "parseAndSetData", "Error in parsing and setting data - "+e);
                        return false;
                    }
                }
                // True only after every row has been read and stored.
                return true;
            }
            catch(Exception e)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - "+e);
                return false;
            }
        }
    }
}
