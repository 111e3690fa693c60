/*
 * Rebuilds the inherited currVecMap on each call to setAndExecuteQuery. For each query
 * configuration, it picks a version-matched query, runs it and turns each result row into an
 * MSSqlDataModel, stored under a vector name made from the server name and configured columns.
 * Execute-once entries run through executeQueryOnce until one succeeds. The first session query
 * run by an instance has its "where sysprocess.last_batch" clause removed; later runs substitute
 * the poll interval into the text "Interval". After each query, the reader and command are closed.
 * The outer finally closes them again in case an exception skipped that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;

namespace CyreRa.mssql
{
    class MSSqlSessionStatsDataReader : MSSqlDataReader
    {
        private String className = "MSSqlSessionStatsDataReader";
        /// <summary>
        /// Instance-wide: it flips on the first configuration that reaches execution, so only one
        /// query per reader instance ever gets the truncated form.
        /// </summary>
        private bool isFirstQuery = true;

        /// <summary>
        /// Returns false on the first failing execute-once query or on an exception. Any entries
        /// already added to currVecMap stay there. Otherwise it returns true once every
        /// configuration has been handled.
        /// </summary>
        public override bool setAndExecuteQuery()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, MethodBase.GetCurrentMethod().Name, "Method Called.");
            try
            {
                //create new vecmap
                currVecMap = new Dictionary<string, MSSqlDataModel>();
                //iterate over each query to be exectude in query configuration
                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    // Each element is cast to MSSQLVersionInfo below. An empty list leaves query
                    // null, and the later IndexOf call throws into the outer catch.
                    ArrayList versionQueryList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricList = queryConfig.getMetricMetaDataList();
                    String query = null;
                    MSSQLVersionInfo versionQueryInfo = null;
                    //get the version and desired query from configuration
                    for (int j = 0; j < versionQueryList.Count; j++)
                    {
                        versionQueryInfo = (MSSQLVersionInfo)versionQueryList[j];
                        query = HttpUtility.UrlDecode(versionQueryInfo.getQuery());
                        //handle query with execute once attribute
                        if (versionQueryInfo.getExecuteOnce())
                        {
                            // On success, clearing the flag turns this entry into an ordinary one
                            // on later polls. On failure, the flag stays set so the next call
                            // retries, and this call stops all remaining configurations.
                            bool result = executeQueryOnce(query, metricList);
                            versionQueryInfo.setExecuteOnce(!result);
                            if (result == false)
                            {
                                cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in getting server name.");
                                return false;
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // Entries whose query mentions servername (ignoring case) are never
                            // chosen as the query to run.
                            if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1)
                            {
                                //if version specified and sql server version falls within the range specified by config then fetch the data and break from loop
                                if (mssqlProperty.getSqlServerVersion() != -1 && !versionQueryInfo.getMinVersion().Equals("default") &&
                                   !versionQueryInfo.getMaxVersion().Equals("default") &&
                                    mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(versionQueryInfo.getMinVersion()) &&
                                    mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(versionQueryInfo.getMaxVersion()))
                                {
                                    queryConfig.setQueryExecIndex(j);
                                    break;
                                }
                                // Records every eligible entry it passes, so when no range
                                // matches, the last non-servername entry becomes the fallback.
                                queryConfig.setQueryExecIndex(j);
                            }
                        }

                    }
                    //if query is not servername and version information is right then fetch the data
                    if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1 && queryConfig.getQueryExecIndex() != -1)
                    {
                        versionQueryInfo = (MSSQLVersionInfo)versionQueryList[queryConfig.getQueryExecIndex()];
                        query = HttpUtility.UrlDecode(versionQueryInfo.getQuery());
                        if (isFirstQuery)//set sessioncount to 0
                        {
                            isFirstQuery = false;
                            // IndexOf is case-sensitive. If the clause is missing, it returns -1,
                            // Substring throws, and the call returns false, with isFirstQuery
                            // already cleared.
                            query = query.Substring(0, query.IndexOf("where sysprocess.last_batch"));
                            executeQuery(query, null, null);
                        }
                        else
                        {
                            // Every case-sensitive occurrence of "Interval" is replaced with the
                            // property's interval value. For example, an interval of 10000 turns
                            // each "Interval" into "10000".
                            query = query.Replace("Interval", mssqlProperty.getInterval().ToString());
                            executeQuery(query, null, null);
                        }

                        try
                        {
                            //if reader object is made
                            if (reader != null)
                            {
                                //set the values for the query in prop
                                parseAndSetData(reader, metricList);
                            }
                            else
                                return false;
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + e);
                            return false;
                        }
                        finally
                        {
                            // Closed after each configuration, so the next query runs on a fresh
                            // reader and command.
                            if (reader != null)
                                closeReader();
                            if (command != null)
                                closeSqlCommand();
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, MethodBase.GetCurrentMethod().Name, "Error in executing Query, Exception - ", e);
                return false;
            }
            finally
            {
                // Covers early returns and exceptions that bypassed the inner finally.
                if (reader != null)
                    closeReader();
                if (command != null)
                    closeSqlCommand();
            }
        }
        /// <summary>
        /// Builds one MSSqlDataModel per row. Each metric is read from its column, converted to
        /// text, passed through fallback, replacement, size-limit, plan and encoding rules, and
        /// then stored at its destination ID. Rows go into currVecMap keyed by vector name, and a
        /// later row with the same name replaces an earlier one. Any exception returns false and
        /// drops the remaining rows, while rows already stored stay.
        /// </summary>
        public bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, MethodBase.GetCurrentMethod().Name, "Method Called.");
            try
            {
                if (reader == null)
                    return false;
                while (reader.Read())
                {
                    //reset map and get new map
                    MSSqlDataModel q = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList,cmonLogger, debugLevel);
                    //for each fetched column from query set data
                    foreach (MSSQLMetricMetaData metricData in metricList)
                    {
                        try
                        {
                            //fetch the data from column id for sql server version
                            if (metricData.getColumnID() != -1 && !reader.IsDBNull(metricData.getColumnID()))
                            {
                                String data = null;

                                if (metricData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // For example, bytes 0x01 and 0xAB give "01-AB" from
                                    // BitConverter, then "0x01AB" once the dashes are removed.
                                    data = BitConverter.ToString((byte[])reader[metricData.getColumnID()]);
                                    data = "0x" + data.Replace("-", "");
                                }
                                else if (metricData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (reader.GetBoolean(metricData.getColumnID()))
                                        data = "1";
                                    else
                                        data = "0";
                                }
                                else
                                    data = reader.GetValue(metricData.getColumnID()).ToString();


                                // Empty text, for example an empty string column, also falls back
                                // to the alternate value.
                                if (data == null || data.Length <= 0)
                                    data = metricData.getAlternateVal();

                                if (metricData.getReplaceBy().Count > 0)
                                {
                                    foreach (String replace in metricData.getReplaceBy().ToArray())
                                    {
                                        // Each entry is URL-decoded and then split on ':'; the
                                        // first part is replaced by the second. For example,
                                        // "a%20b:c" replaces "a b" with "c". An entry without ':'
                                        // throws here, and parsing returns false.
                                        String[] toRepalce = HttpUtility.UrlDecode(replace).Split(':');
                                        data = data.Replace(toRepalce[0], toRepalce[1]);
                                    }
                                }

                                if (metricData.getMaxSize() > 0)
                                {

                                    // setMaxSize changes the shared metric object, so the
                                    // property's size overrides the configured limit for every
                                    // later row and poll.
                                    if (metricData.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                        metricData.setMaxSize(mssqlProperty.getQuerySize());
                                    else if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                        metricData.setMaxSize(mssqlProperty.getQueryPlanSize());

                                    // For example, with a maximum of 5, "SELECT 1" becomes
                                    // "SELEC....Partial Data". A query plan that is too long is
                                    // replaced by "-" instead.
                                    if (data.Length > metricData.getMaxSize())
                                    {
                                        if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                            data = "-";
                                        else
                                            data = data.Substring(0, metricData.getMaxSize()) + "....Partial Data";
                                    }
                                }

                                // When plans are disabled, they are always blanked to "-",
                                // whatever their length.
                                if (metricData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !mssqlProperty.getIsQueryPlanEnable())
                                {
                                    data = "-";
                                }
                                // Encoding runs after truncation, so the encoded text can be
                                // longer than the maximum size.
                                if (metricData.getEncodeStatus())
                                    data = HttpUtility.UrlEncode(data);

                                q.setDataMap(metricData.getDesinationID(), data);

                            }
                            else
                            {
                                q.setDataMap(metricData.getDesinationID(), metricData.getAlternateVal());
                            }
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + e);
                            return false;
                        }
                    }
                    //set server name when query does not contain servername as col name
                    q.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());

                    List<String> vectorNameIdx = mssqlConfig.getVectorNameList();
                    //forming vecto name 
                    try
                    {
                        String vecName = mssqlProperty.getServerName() + monParam.getMonVectorSeperator();
                        // Each entry is a column index held as text. A non-numeric entry throws,
                        // and the method returns false. Missing values are skipped, and spaces
                        // become underscores. For example, values "db one" and "42" give server +
                        // separator + "db_one" + separator + "42".
                        foreach (String i in vectorNameIdx)
                        {
                            String temp = q.getDataByIndex(Convert.ToInt32(i));
                            if (temp != null)
                            {
                                temp = temp.Replace(" ", "_");
                                vecName = vecName + temp + monParam.getMonVectorSeperator();
                            }
                        }
                        //strip the last delmitter
                        vecName = vecName.Substring(0, vecName.LastIndexOf(monParam.getMonVectorSeperator()));
                        if (vecName == null) continue;
                        MSSqlDataModel dbDataModel = null;
                        //if data with same vecname exist then replace else add it
                        if (currVecMap.TryGetValue(vecName, out dbDataModel))
                            currVecMap[vecName] = q;
                        else
                            currVecMap.Add(vecName, q);
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in parsing and setting data - " + e);
                        return false;
                    }

                }

                return true; //returns at the end of query not in loop
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, MethodBase.GetCurrentMethod().Name, "Error in parsing Query Data - " + e);
                return false;
            }
        }
    }
}
