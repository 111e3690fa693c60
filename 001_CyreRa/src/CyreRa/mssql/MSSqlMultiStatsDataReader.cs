/*
 * Runs every configured query for one sample and turns each returned row into a data model keyed
 * by a vector name built from chosen columns. setAndExecuteQuery resets currVecMap, runs any
 * pending execute-once entries for each query configuration, picks one version-specific query by
 * comparing the server version with each entry's bounds, runs it and hands the reader to
 * parseAndSetData. parseAndSetData converts each column through its MSSQLMetricMetaData rules,
 * adds the server name, builds the vector name and stores the model in currVecMap, where a later
 * row with the same name replaces an earlier one. Reader and command are closed after each query
 * and again on the way out.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{
    class MSSqlMultiStatsDataReader : MSSqlDataReader
    {
		private String className = "MSSqlMultiStatsDataReader";

        public MSSqlMultiStatsDataReader() : base()
        {
        }

        /// <summary>
        /// Returns false as soon as an execute-once step fails, a query leaves no reader, or any
        /// step throws; otherwise it returns true once all configurations have been processed.
        /// </summary>
        public override Boolean setAndExecuteQuery() 
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
            Boolean retValue;
            try
            {
                // A fresh map on each call means currVecMap holds only the rows from this sample.
                currVecMap = new Dictionary<String, MSSqlDataModel>();
                List<MSSqlQueryConfiguration> queryConfigList = mssqlConfig.getQueryConfig();
                foreach (MSSqlQueryConfiguration mssqlQueryConfiguration in queryConfigList)
                {
                    Boolean retVal;
                    String query= null;
                    List<MSSQLMetricMetaData> metricList = mssqlQueryConfiguration.getMetricMetaDataList();
                    // The entries are MSSQLVersionInfo objects held in an untyped ArrayList, hence
                    // the casts below.
                    System.Collections.ArrayList mssqlVersionInfoArray = mssqlQueryConfiguration.getVerionWiseQueryInfo();

                    for (int i = 0; i < mssqlVersionInfoArray.Count; i++)
                    {
                        MSSQLVersionInfo mssqlVersionInfo = (MSSQLVersionInfo) mssqlVersionInfoArray[i];
                        query = HttpUtility.UrlDecode(mssqlVersionInfo.getQuery());

                        // The flag is set to !retVal, so after a success the entry is skipped on
                        // later calls, while a failure keeps it pending and ends this call with
                        // false.
                        if (mssqlVersionInfo.getExecuteOnce())
                        {
                            retVal = executeQueryOnce(query, metricList);
                            mssqlVersionInfo.setExecuteOnce(!retVal);
                            if (!retVal)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                retValue = false;
                                goto PROCEDURE_END;
                            }

                            continue;
                        }
                        // A query containing servername, in any letter case, is never chosen as
                        // the version query.
                        if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) > -1)
                            continue;

                        // The range test applies only when the server version differs from nan and
                        // neither bound is "default"; otherwise the index is recorded below
                        // without any check and the scan continues, so a later entry can still
                        // replace it.
                        if (mssqlProperty.getSqlServerVersion() != nan && !mssqlVersionInfo.getMinVersion().Equals("default") && !mssqlVersionInfo.getMaxVersion().Equals("default"))
                        {
                            // A min of 0 means "up to max": with max 11, a server version of 10
                            // selects this entry.
                            if (Convert.ToInt32(mssqlVersionInfo.getMinVersion()) == 0 && mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(mssqlVersionInfo.getMaxVersion()))
                            {
                                mssqlQueryConfiguration.setQueryExecIndex(i);
                                break;
                            }
                            
                            // A max of 0 means "from min upward": with min 13, a version of 15
                            // selects the entry; an entry with both bounds non-zero passes neither
                            // test and is skipped.
                            if (mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(mssqlVersionInfo.getMinVersion()) && Convert.ToInt32(mssqlVersionInfo.getMaxVersion()) == 0)
                            {
                                mssqlQueryConfiguration.setQueryExecIndex(i);
                                break;
                            }

                            continue;
                        }
                            mssqlQueryConfiguration.setQueryExecIndex(i);
                    }

                    // Uses the query text of the last entry the loop visited, and needs a recorded
                    // index other than nan; the index lives on the configuration, so one recorded
                    // on an earlier call also counts.
                    if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1 && mssqlQueryConfiguration.getQueryExecIndex() != nan)
                    {
                        MSSQLVersionInfo mssqlVersionInfo = (MSSQLVersionInfo) mssqlVersionInfoArray[mssqlQueryConfiguration.getQueryExecIndex()];
                        query = HttpUtility.UrlDecode(mssqlVersionInfo.getQuery());

                        try
                        {
                            // The result is read through the inherited reader field, which is
                            // checked right after this call.
                            executeQuery(query, null, null);

                            if (reader != null)
                                parseAndSetData(reader, metricList); 
                            else
                            {
                                retValue = false;
                                goto PROCEDURE_END;
                            }
                        } 
                        catch(Exception e) 
                        {
                            cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + e);
                            retValue = false;
                            goto PROCEDURE_END;
                        }
                        finally {
                            // Closing here, per configuration, ensures each configuration's reader
                            // and command are released before the next configuration runs its own
                            // query.
                            if (reader != null)
                                closeReader();
                            if (command != null)
                                closeSqlCommand();
                        }
                    }
                }
                // A goto out of the try still runs the finally block first, so the cleanup happens
                // on every exit path.
                retValue = true;
                goto PROCEDURE_END;
            }
            catch (Exception e) 
            {
                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + e);
                retValue = false;
                goto PROCEDURE_END;
            }
            finally
            {
                if (reader != null)
                    closeReader();        
                if (command != null)
                    closeSqlCommand();
            }
PROCEDURE_END:
            return retValue;
        }

        /// <summary>
        /// Returns false on the first failure in any row, and rows already stored in currVecMap
        /// stay in place; it returns true once every row has been read.
        /// </summary>
        public Boolean parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
            try
            {
                while (reader.Read())
                {
                    // One model per row, so each row becomes its own entry under its vector name.
                    MSSqlDataModel mSSqlDataModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);
                    foreach (MSSQLMetricMetaData mssqlMetricMetaData in metricList)
                    {
                        try
                        {
                            // A column id of -1 or a database null skips conversion and stores the
                            // alternate value.
                            if (mssqlMetricMetaData.getColumnID() != -1 && !reader.IsDBNull(mssqlMetricMetaData.getColumnID()))
                            {
                                String columnValueString = null;
                                if (mssqlMetricMetaData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // BitConverter writes the bytes as dash-separated hex, so
                                    // {0x0A, 0xFF} gives "0A-FF", which becomes "0x0AFF".
                                    columnValueString = System.BitConverter.ToString((Byte[])reader[mssqlMetricMetaData.getColumnID()]);
                                    columnValueString = "0x" + columnValueString.Replace("-", "");
                                }
                                else if (mssqlMetricMetaData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (reader.GetBoolean(mssqlMetricMetaData.getColumnID()) == true)
                                        columnValueString = "1";
                                    else
                                        columnValueString = "0";
                                }
                                else
                                    columnValueString = reader.GetValue(mssqlMetricMetaData.getColumnID()).ToString().Trim();

                                // Text that is empty after trimming falls back to the alternate
                                // value before the replacements run.
                                if (columnValueString == null || columnValueString.Length <= 0)
                                    columnValueString = mssqlMetricMetaData.getAlternateVal();

                                if (mssqlMetricMetaData.getReplaceBy().Count > 0)
                                {
                                    foreach (string valuePair in mssqlMetricMetaData.getReplaceBy().ToArray())
                                    {
                                        string[] valueArray = HttpUtility.UrlDecode(valuePair).Split(':');
                                        columnValueString = columnValueString.Replace(valueArray[0], valueArray[1]);
                                    }
                                }

                                // Only columns with a configured cap are limited; for the "query"
                                // and "queryPlan" descriptions a positive property size replaces
                                // the cap, so a query size of 4 gives 4000 characters.
                                if (mssqlMetricMetaData.getMaxSize() > 0)
                                {
                                    if (mssqlMetricMetaData.getDescription().Equals("query", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQuerySize() > 0)
                                        mssqlMetricMetaData.setMaxSize(mssqlProperty.getQuerySize());
                                    else if (mssqlMetricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && mssqlProperty.getQueryPlanSize() > 0)
                                        mssqlMetricMetaData.setMaxSize(mssqlProperty.getQueryPlanSize());

                                    // An overlong plan is replaced by "-" entirely, while other
                                    // text keeps its first maxSize characters followed by a
                                    // "....Partial Data" marker.
                                    if (columnValueString.Length > mssqlMetricMetaData.getMaxSize())
                                    {
                                        if (mssqlMetricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase))
                                            columnValueString = "-";
                                        else
                                            columnValueString = columnValueString.Substring(0, mssqlMetricMetaData.getMaxSize()) + "....Partial Data";
                                    }
                                }

                                // This runs after the size check, so a disabled plan is stored as
                                // "-" whatever its length.
                                if (mssqlMetricMetaData.getDescription().Equals("queryPlan", StringComparison.CurrentCultureIgnoreCase) && !mssqlProperty.getIsQueryPlanEnable())
                                {
                                    columnValueString = "-";
                                }

                                // Encoding happens last, so the cap applies to the plain text and
                                // the encoded value may be longer than maxSize.
                                if (mssqlMetricMetaData.getEncodeStatus())
                                    columnValueString = HttpUtility.UrlEncode(columnValueString);

                                mSSqlDataModel.setDataMap(mssqlMetricMetaData.getDesinationID(), columnValueString);
                            }
                            else
                            {
                                mSSqlDataModel.setDataMap(mssqlMetricMetaData.getDesinationID(), mssqlMetricMetaData.getAlternateVal());
                            }
                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + ex);
                            return false;
                        }
                    }

                    // Every row also carries the server name at the server destination id, so the
                    // server name can be part of the vector name.
                    mSSqlDataModel.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());
                    // Keys are destination ids held as strings; each value that is present has its
                    // spaces turned into underscores and is joined with the monitor separator.
                    List<string> vectorNameList = mssqlConfig.getVectorNameList();
                    try
                    {
                        // Starts as null, and concatenating with null yields the plain text, so
                        // the first value gets no prefix.
                        String vectorName = null;
                        foreach (string key in vectorNameList)
                        {
                            String value = mSSqlDataModel.getDataByIndex(Convert.ToInt32(key)); ;
                            if(value != null)
                            {
                                value = value.Replace(" ", "_");
                                vectorName = vectorName + value + monParam.getMonVectorSeperator();
                            }
                        }
                        // Drops the trailing separator: with values "db 1" and "x" and separator
                        // "|", "db_1|x|" becomes "db_1|x".
                        vectorName = vectorName.Substring(0, vectorName.LastIndexOf(monParam.getMonVectorSeperator()));
                        if(vectorName != null)
                        {
                            MSSqlDataModel temp = null;
                            // Replaces an existing entry with the same vector name, so the last
                            // row with that name is the one kept.
                            if(currVecMap.TryGetValue(vectorName, out temp))
                                currVecMap[vectorName] = mSSqlDataModel;
                            else
                                currVecMap.Add(vectorName, mSSqlDataModel);
                        }
                    }
                    catch(Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing and setting data - " + e);
                        return false;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + ex);
                return false;
            }
        }
    }
}
