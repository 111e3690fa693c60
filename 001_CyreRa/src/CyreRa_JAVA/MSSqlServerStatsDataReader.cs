/*
 * Collects server-wide statistics that a version-matched query returns as name/value rows, and
 * maps them onto configured metric slots. setAndExecuteQuery picks one query per configuration and
 * runs it. populateServerStats then reads the rows into serverStatsData, and parseAndSetData
 * copies the value each metric's description names into an MSSqlDataModel. The model is stored in
 * the inherited currVecMap under a key built from the configured vector fields.
 * populateServerStats must run before parseAndSetData, since the latter reads the map the former
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{

    class MSSqlServerStatsDataReader : MSSqlDataReader
    {

        private String className = "MSSqlServerStatsDataReader";
        /// <summary>
        /// Row name to value text, rebuilt on each populateServerStats call; a later row with the
        /// same name overwrites an earlier one.
        /// </summary>
        Dictionary<String, String> serverStatsData;


        public override bool setAndExecuteQuery()
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");

            try
            {

                // currVecMap is replaced on every call, so models from earlier runs are dropped
                // before any query executes.
                currVecMap = new Dictionary<String, MSSqlDataModel>();




                foreach (MSSqlQueryConfiguration msSqlQueryConfig in mssqlConfig.getQueryConfig())
                {

                    System.Collections.ArrayList queryVersionList = msSqlQueryConfig.getVerionWiseQueryInfo();

                    List<MSSQLMetricMetaData> metricMetaDataList = msSqlQueryConfig.getMetricMetaDataList();

                    String queryString = null;

                    MSSQLVersionInfo versionInfoObject = null;

                    // Version scan. An executeOnce entry runs through executeQueryOnce and its
                    // flag is cleared on success, so later calls skip it; a failure stops the
                    // whole call. Each entry whose text lacks "servername" becomes the candidate
                    // index, and the first whose min/max range holds the server version ends the
                    // scan. E.g. ranges 9–10 and 11–16 with version 13: index 0, then 1 and break.
                    // With version 8 no range matches, and the last candidate, 1, stays chosen.
                    for (int i = 0; i < queryVersionList.Count; i++)
                    {
                        versionInfoObject = (MSSQLVersionInfo)queryVersionList[i];
                        queryString = HttpUtility.UrlDecode(versionInfoObject.getQuery());

                        if (versionInfoObject.getExecuteOnce())
                        {
                            bool executed = executeQueryOnce(queryString, metricMetaDataList);
                            versionInfoObject.setExecuteOnce(!executed);

                            if (!executed)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                return false;
                            }
                        }
                        else if ((queryString.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase)) <= (-1))
                        {
                            if ((mssqlProperty.getSqlServerVersion() != nan) && (!(versionInfoObject.getMinVersion().Equals("default"))) && (!(versionInfoObject.getMaxVersion().Equals("default"))) && (mssqlProperty.getSqlServerVersion() >= (Convert.ToInt32(versionInfoObject.getMinVersion()))) && (mssqlProperty.getSqlServerVersion() <= (Convert.ToInt32(versionInfoObject.getMaxVersion()))))
                            {

                                msSqlQueryConfig.setQueryExecIndex(i);
                                break;
                            }
                            else
                            {
                                msSqlQueryConfig.setQueryExecIndex(i);
                            }
                        }




                    }

                    // queryString is the text of the entry the scan stopped on, so a configuration
                    // whose last visited entry names servername runs no data query here. The
                    // chosen entry is then decoded again from the stored index.
                    if ((queryString.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= (-1)) && (msSqlQueryConfig.getQueryExecIndex() != nan))
                    {

                        versionInfoObject = (MSSQLVersionInfo)queryVersionList[msSqlQueryConfig.getQueryExecIndex()];

                        queryString = HttpUtility.UrlDecode(versionInfoObject.getQuery());

                        try
                        {
                            // No parameter is bound (null name, -1 value); the rows are then read
                            // through the inherited reader.
                            executeQuery(queryString, null, -1);

                            if (reader != null)
                            {
                                // A completed mapping returns at once, so configurations after
                                // this one are not reached on that call. A failed populate logs
                                // nothing and falls through to the finally, and the loop moves to
                                // the next configuration.
                                if (populateServerStats(reader) && serverStatsData != null)
                                {
                                    if (parseAndSetData(metricMetaDataList))
                                    {
                                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                            cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Data is successfully mapped.");
                                        return true;
                                    }
                                    else
                                    {
                                        cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in setting data for metrics configured in JSON");
                                        return false;
                                    }


                                }
                            }
                            else
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Resultset is null");
                                return false;
                            }
                        }
                        catch (Exception exp)
                        {
                            cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting data for Configured metrics - " + exp);
                            return false;
                        }
                        finally
                        {
                            // Reader and command are closed on every exit from this block,
                            // including the early returns above.
                            if (reader != null)
                                closeReader();

                            if (command != null)
                                closeSqlCommand();
                        }

                    }
                }

                // Reached when no configuration returned earlier, e.g. an empty configuration list
                // or every populate failing.
                return true;

            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "", "Error in executing and parsing the data for statsType - " + mssqlProperty.getStatsType() + ", Exception - " + e);
                return false;
            }
            finally
            {
                // This cleanup covers exceptions raised before the inner try, such as
                // Convert.ToInt32 failing on a version bound.
                if (reader != null)
                    closeReader();

                if (command != null)
                    closeSqlCommand();
            }

        }


        /// <summary>
        /// Builds one model per call. Each metric with a non-empty description takes the
        /// serverStatsData value stored under that description, or its alternate value when no row
        /// had that name. Metrics without a description get no entry from this loop.
        /// </summary>
        private bool parseAndSetData(List<MSSQLMetricMetaData> metricMetaDataList)
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");


            try
            {

                MSSqlDataModel mssqlDModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricMetaDataList, this.serverMetricList, this.cmonLogger, debugLevel);

                foreach (MSSQLMetricMetaData metricMetaData in metricMetaDataList)
                {

                    String lookupKey = metricMetaData.getDescription();
                    String metricValue = metricMetaData.getAlternateVal();

                    if (lookupKey != null && !lookupKey.Equals(""))
                    {

                        if (this.serverStatsData.TryGetValue(lookupKey, out metricValue))
                            mssqlDModel.setDataMap(metricMetaData.getDesinationID(), metricValue);
                        else
                            mssqlDModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                    }

                }

                // The server name is stored in the model under the property's server destination
                // ID, after the metric values.
                mssqlDModel.setDataMap(this.mssqlProperty.getServerDestID(), mssqlProperty.getServerName());

                List<String> vectorNameList = this.mssqlConfig.getVectorNameList();

                String vectorString = null;

                try
                {

                    // Vector key: each configured vector name is parsed as a data-map index,
                    // spaces in its value become underscores, and values are joined with the
                    // monitor separator, skipping nulls. E.g. indexes "1" and "3" holding "My
                    // Host" and "db1" with separator "|" give "My_Host|db1|".
                    foreach (String vectorName in vectorNameList)
                    {
                        String value = mssqlDModel.getDataByIndex(Convert.ToInt32(vectorName));

                        if (value != null)
                        {
                            value = value.Replace(" ", "_");
                            vectorString = vectorString + value + monParam.getMonVectorSeperator();
                        }
                    }
                    // Cutting at the last separator drops the trailing one ("My_Host|db1"). If no
                    // value was non-null, vectorString is still null, this call throws and the
                    // catch returns false.
                    vectorString = vectorString.Substring(0, vectorString.LastIndexOf(monParam.getMonVectorSeperator()));

                    if (vectorString != null)
                    {
                        MSSqlDataModel tempMODEL = null;
                        // An existing key is overwritten, so the newest model wins for a repeated
                        // vector key.
                        if (currVecMap.TryGetValue(vectorString, out tempMODEL))
                            currVecMap[vectorString] = mssqlDModel;
                        else
                            currVecMap.Add(vectorString, mssqlDModel);

                    }


                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(className, "parseAndSetData", "Exception in setting data for metrics in configuration json - " + e);
                    return false;
                }

                return true;


            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", " Exception - " + e);
                return false;
            }



        }

        /// <summary>
        /// Reads every row as a name from column 0, trimmed, and a number from column 1. A DBNull
        /// number is stored as the text of double.NaN.
        /// </summary>
        private bool populateServerStats(SqlDataReader reader)
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "populateServerStats", "Method Called.");


            try
            {

                this.serverStatsData = new Dictionary<String, String>();


                // A row that cannot be read, such as a null name or a column 1 that is not a
                // double, stops parsing and returns false. Rows read before it stay in the map.
                while (reader.Read())
                {
                    try
                    {

                        String cKey = reader.GetString(0).Trim();

                        double cValue = double.NaN;

                        if (!reader.IsDBNull(1))
                            cValue = reader.GetDouble(1);

                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            cmonLogger.monitorDebugLog(className, "populateServerStats", "[key,value] = [" + cKey + "," + cValue.ToString() + "]");

                        string destTemp;
                        // A repeated name overwrites its value, e.g. rows ("cpu ", 10) then
                        // ("cpu", 12.5) leave "cpu" mapped to "12.5".
                        if (!serverStatsData.TryGetValue(cKey, out destTemp))
                            serverStatsData.Add(cKey, cValue + "");
                        else
                            serverStatsData[cKey] = cValue.ToString();


                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, "populateServerStats", "Exception occured in paring data - " + e);
                        return false;
                    }
                }
                return true;

            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "populateServerStats", "Error in getting data from output of query. - " + e);
                return false;
            }


        }

    }
}
