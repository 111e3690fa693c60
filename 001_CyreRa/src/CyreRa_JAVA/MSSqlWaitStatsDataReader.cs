/*
 * Reads per-row wait statistics from a version-matched query and derives a per-interval rate for
 * each row. setAndExecuteQuery picks one query per configuration, binds the property's interval in
 * place of the word Interval, and hands the reader to parseAndSetData. That method turns each row
 * into an MSSqlDataModel through the metric metadata (type formatting, replacements, size limits,
 * URL-encoding). It keys each model in currVecMap by the server name plus the vector fields. When
 * prevVecMap is set, slot 8 of each model becomes the change in slot 4 since the matching previous
 * model, divided by the interval.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{

    class MSSqlWaitStatsDataReader : MSSqlDataReader
    {

        private String className = "MSSqlWaitStatsDataReader";
        /// <summary>
        /// Written into slot 8 of every model before the rate pass, and left there whenever
        /// prevVecMap is null.
        /// </summary>
        private int nanVal = -123456789;

        public override bool setAndExecuteQuery()
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");


            try
            {

                // Rebuilt per call; this class only reads prevVecMap and never assigns it.
                currVecMap = new Dictionary<String, MSSqlDataModel>();


                foreach (MSSqlQueryConfiguration msSqlQueryConfig in mssqlConfig.getQueryConfig())
                {

                    System.Collections.ArrayList queryVersionList = msSqlQueryConfig.getVerionWiseQueryInfo();

                    List<MSSQLMetricMetaData> metricMetaDataList = msSqlQueryConfig.getMetricMetaDataList();

                    String queryString = null;

                    MSSQLVersionInfo versionInfoObject = null;

                    // Version scan: executeOnce entries run once and have their flag cleared on
                    // success, while a failure aborts the call. Among entries without
                    // "servername", the first whose set min/max range holds the server version is
                    // chosen; if none matches, the last such entry is.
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

                    // Every configuration is handled in turn and all their rows accumulate in the
                    // same currVecMap. Only a null reader or an exception ends the call early.
                    if ((queryString.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= (-1)) && (msSqlQueryConfig.getQueryExecIndex() != nan))
                    {

                        versionInfoObject = (MSSQLVersionInfo)queryVersionList[msSqlQueryConfig.getQueryExecIndex()];

                        queryString = HttpUtility.UrlDecode(versionInfoObject.getQuery());

                        try
                        {
                            // Each case-sensitive occurrence of "Interval" in the query text
                            // becomes the @interval parameter, which is bound here to
                            // mssqlProperty.getInterval().
                            queryString = queryString.Replace("Interval", "@interval");

                            executeQuery(queryString, "@interval", mssqlProperty.getInterval());

                            // The result of parseAndSetData is not checked, so a parse failure
                            // still lets later configurations run and the call return true.
                            if (reader != null)
                                parseAndSetData(reader, metricMetaDataList);
                            else
                                return false;
                        }
                        catch (Exception exp)
                        {
                            cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + exp);
                            return false;
                        }
                        finally
                        {
                            // Reader and command are closed whether parsing succeeded or threw.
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
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + e);
                return false;
            }
            finally
            {
                // This cleanup covers exceptions raised before the inner try, such as a
                // non-integer version bound.
                if (reader != null)
                    closeReader();

                if (command != null)
                    closeSqlCommand();

            }



        }


        /// <summary>
        /// Gets and parses the data from query and populates current vector Map.
        /// </summary>
        public bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            try
            {

                if (reader == null)
                    return false;

                // One model per row. Each metric reads its column, or falls back to its alternate
                // value when the column ID is -1 or the cell is DBNull.
                while (reader.Read())
                {


                    MSSqlDataModel mssqlDModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, this.serverMetricList, this.cmonLogger, debugLevel);


                    foreach (MSSQLMetricMetaData metricMetaData in metricList)
                    {

                        try
                        {
                            if (metricMetaData.getColumnID() != -1 && !reader.IsDBNull(metricMetaData.getColumnID()))
                            {
                                String metricValue = null;

                                // varbinary cells become hex with a 0x prefix, e.g. bytes 0A FF
                                // give BitConverter's "0A-FF" and then "0x0AFF". Boolean cells
                                // become "1" or "0", and anything else is the trimmed ToString of
                                // the value.
                                if (metricMetaData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {

                                    metricValue = BitConverter.ToString((byte[])reader[metricMetaData.getColumnID()]);
                                    metricValue = "0x" + metricValue.Replace("-", "");

                                }
                                else if (metricMetaData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {

                                    if (reader.GetBoolean(metricMetaData.getColumnID()))
                                        metricValue = "1";
                                    else
                                        metricValue = "0";
                                }
                                else
                                {
                                    metricValue = reader.GetValue(metricMetaData.getColumnID()).ToString().Trim();
                                }

                                if (metricValue == null || metricValue.Length <= 0)
                                {
                                    metricValue = metricMetaData.getAlternateVal();
                                }

                                // Each replaceBy entry is URL-decoded and split on ':', and every
                                // occurrence of the first part is replaced by the second, e.g.
                                // "a:b" turns "banana" into "bbnbnb". An entry without ':' throws,
                                // and the whole parse returns false.
                                if (metricMetaData.getReplaceBy().Count > 0)
                                {

                                    foreach (String removeElm in metricMetaData.getReplaceBy().ToArray())
                                    {

                                        String[] repVal = HttpUtility.UrlDecode(removeElm).Split(':');

                                        metricValue = metricValue.Replace(repVal[0], repVal[1]);

                                    }

                                }

                                // A positive max size is swapped for the property's query or
                                // query-plan size when the description matches and that size is
                                // positive. setMaxSize is called on the metadata object that later
                                // rows reuse. Over-long query plans become "-"; other values are
                                // cut, e.g. a max of 10 on a 15-character value keeps 10
                                // characters plus "....Partial Data".
                                if (metricMetaData.getMaxSize() > 0)
                                {
                                    if (metricMetaData.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                        metricMetaData.setMaxSize(mssqlProperty.getQuerySize());
                                    else if (metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                        metricMetaData.setMaxSize(mssqlProperty.getQueryPlanSize());

                                    if (metricValue.Length > metricMetaData.getMaxSize())
                                    {
                                        if (metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                            metricValue = "-";
                                        else
                                            metricValue = metricValue.Substring(0, metricMetaData.getMaxSize()) + "....Partial Data";
                                    }
                                }

                                //Here if queryPlan forward "-" dash string.
                                if (metricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !mssqlProperty.getIsQueryPlanEnable())
                                {
                                    metricValue = "-";
                                }

                                // Encoding runs after truncation, so the encoded text can be
                                // longer than the max size.
                                if (metricMetaData.getEncodeStatus())
                                    metricValue = HttpUtility.UrlEncode(metricValue);

                                mssqlDModel.setDataMap(metricMetaData.getDesinationID(), metricValue);
                            }
                            else
                            {

                                mssqlDModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());

                            }


                        }
                        catch (Exception e)
                        {
                            // One failing metric abandons the rest of the result set; models for
                            // earlier rows stay in currVecMap.
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + e);
                            return false;
                        }

                    }
                    mssqlDModel.setDataMap(8, nanVal + ""); //Hard-code for metricListIndex 8 - is WAIT-TIME.

                    mssqlDModel.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());

                    List<String> vectorNameList = this.mssqlConfig.getVectorNameList();

                    try
                    {

                        // The key starts with the raw server name, so it is never null and the
                        // Substring below keeps at least that name. E.g. server "S1" and field
                        // values "LCK M" and "7" with "|" give "S1|LCK_M|7".
                        String vectorString = mssqlProperty.getServerName() + monParam.getMonVectorSeperator();

                        foreach (String vectorName in vectorNameList)
                        {
                            String value = mssqlDModel.getDataByIndex(Convert.ToInt32(vectorName));
                            if (value != null)
                            {
                                value = value.Replace(" ", "_");
                                vectorString = vectorString + value + monParam.getMonVectorSeperator();
                            }

                        }

                        vectorString = vectorString.Substring(0, vectorString.LastIndexOf(monParam.getMonVectorSeperator()));

                        if (vectorString != null)
                        {
                            MSSqlDataModel tempMODEL = null;
                            // A repeated key keeps the later row's model.
                            if (currVecMap.TryGetValue(vectorString, out tempMODEL))
                            {
                                currVecMap[vectorString] = mssqlDModel;
                            }
                            else
                            {
                                currVecMap.Add(vectorString, mssqlDModel);
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing and setting data - " + e);
                        return false;
                    }
                }

                if (prevVecMap != null)
                {

                    foreach (String CvKey in currVecMap.Keys)
                    {
                        MSSqlDataModel tCvM = (MSSqlDataModel)currVecMap[CvKey];

                        MSSqlDataModel tPvPM = null;

                        if (prevVecMap.TryGetValue(CvKey, out tPvPM))
                        {

                            double totalOccurrences = Convert.ToDouble(tPvPM.getDataByIndex(4));

                            double waitTimeValue = (Convert.ToDouble(tCvM.getDataByIndex(4)) - totalOccurrences) / mssqlProperty.getInterval();

                            tCvM.setDataMap(8, waitTimeValue + "");


                        }
                        else
                        {
                            tCvM.setDataMap(8, "0");
                        }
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
