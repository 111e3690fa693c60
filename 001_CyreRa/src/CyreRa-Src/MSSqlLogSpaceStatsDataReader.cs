using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{
    /// <summary>
    /// Collects log and data file space figures per database. Each call to setAndExecuteQuery
    /// rebuilds currVecMap from scratch. tempdb is read through its own sub-queries instead of the
    /// per-database query.
    /// </summary>
    class MSSqlLogSpaceStatsDataReader : MSSqlDataReader
    {
        private string className = "MSSqlLogSpaceStatsDataReader";
        /// <summary>
        /// Returns false when a run-once query fails, when parsing a non-tempdb result throws, or
        /// on any other exception. An error while executing one database's query only skips that
        /// database. The finally block closes the reader and command on every path, including the
        /// early returns.
        /// </summary>
        public override bool setAndExecuteQuery()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
            }

            try
            {
                // Starts empty on each call, so vectors from databases that no longer return rows
                // do not carry over.
                currVecMap = new Dictionary<String, MSSqlDataModel>();
                foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
                {
                    ArrayList verionWiseQueryInfoList = queryConfig.getVerionWiseQueryInfo();
                    List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
                    String query = null;
                    MSSQLVersionInfo verionWiseQueryInfo = null;
                    for (int i = 0; i < verionWiseQueryInfoList.Count; i++)
                    {
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoList[i];
                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());

                        // The run-once flag is cleared only on success, so a failed run-once query
                        // is tried again on the next call. Its failure also ends this call with
                        // false before any later query config is processed.
                        if (verionWiseQueryInfo.getExecuteOnce())
                        { // To get the server name
                            // With the database flag set, a run-once query over sys.databases is
                            // skipped, and its flag stays set.
                            if (mssqlProperty.getDatabaseFlag() && (query.IndexOf("sys.databases") > -1))
                            {
                                continue;
                            }
                            bool serverNameRes = executeQueryOnce(query, metricMetaDataList);
                            verionWiseQueryInfo.setExecuteOnce(!serverNameRes);
                            if (!serverNameRes)
                            {
                                cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in getting server name.");
                                return false;
                            }
                        }
                        else if (query.IndexOf("servername", StringComparison.CurrentCultureIgnoreCase) <= -1) // Query to get the version for server or database
                        {
                            if (mssqlProperty.getSqlServerVersion() != nan)
                            {
                                if ((!verionWiseQueryInfo.getMinVersion().Equals("default")) && (!verionWiseQueryInfo.getMaxVersion().Equals("default")))
                                {
                                    // Convert.ToInt32 throws on a bound that is neither "default"
                                    // nor an integer. The outer handler catches that, and the call
                                    // returns false.
                                    if ((mssqlProperty.getSqlServerVersion() >= Convert.ToInt32(verionWiseQueryInfo.getMinVersion()))
                                        && (mssqlProperty.getSqlServerVersion() <= Convert.ToInt32(verionWiseQueryInfo.getMaxVersion())))
                                    {
                                        queryConfig.setQueryExecIndex(i);
                                        break;
                                    }
                                }
                            }
                            queryConfig.setQueryExecIndex(i);
                        }
                    }
                    // query still holds the text of the last entry the loop looked at, not
                    // necessarily the selected one. The "SERVERNAME" test ignores case; the
                    // sys.databases test does not.
                    if ((query.IndexOf("SERVERNAME", StringComparison.CurrentCultureIgnoreCase) <= -1)
                        && (query.IndexOf("select name from sys.databases") <= -1) && (queryConfig.getQueryExecIndex() != nan))
                    {
                        // Re-read from the selected index because query may belong to a later
                        // entry.
                        verionWiseQueryInfo = (MSSQLVersionInfo)verionWiseQueryInfoList[queryConfig.getQueryExecIndex()];
                        query = HttpUtility.UrlDecode(verionWiseQueryInfo.getQuery());
                        foreach (String databaseName in mssqlProperty.getDatabaseList())
                        {
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Database Name = " + databaseName);
                            }
                            // tempdb uses the "Temp Data" sub-query and getTempDBData. An
                            // exception here is only logged and the loop moves on. For the other
                            // databases, a parse exception ends the call with false.
                            if (databaseName.Equals("tempdb", StringComparison.CurrentCultureIgnoreCase)) // case for tempdb 
                            {
                                try
                                {
                                    String tempQuery = HttpUtility.UrlDecode(verionWiseQueryInfo.getSubQueries("Temp Data"));
                                    executeQuery(tempQuery, null, null);
                                    if (reader != null)
                                    {
                                        getTempDBData(metricMetaDataList, queryConfig, verionWiseQueryInfo);
                                    }
                                    else if (errMsg.IndexOf(TalvaRen.DB_ERR_OFFLINE_MSG) > -1)
                                    {
                                        addFileStateVal(metricMetaDataList, databaseName);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing query for tempdb - " + ex);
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
                            else// other databases
                            {
                                // The name is both substituted into the text and passed as
                                // @databaseName, so a query may use either form.
                                String dbQuery = query.Replace("$(databaseName)", databaseName);
                                try
                                {
                                    executeQuery(dbQuery, "@databaseName", databaseName);
                                }
                                catch (Exception ex)
                                {
                                    // An execution error skips only this database and is logged
                                    // only at DEBUG level.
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
                                        // A false result from parseAndSetData does not stop the
                                        // remaining databases; only an exception escaping here
                                        // returns false.
                                        parseAndSetData(reader, metricMetaDataList);
                                    }else if (errMsg.IndexOf(TalvaRen.DB_ERR_OFFLINE_MSG) > -1)
                                    {
                                        addFileStateVal(metricMetaDataList, databaseName);
                                    }else
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -"
                                       + mssqlProperty.getStatsType() + "], Exception - " + ex);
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
                // Also covers early returns and exceptions raised before an inner finally could
                // close these.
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
        /// Stores placeholder data for a database reported offline. Every metric gets its alternate
        /// value, except "state_desc", which gets "6". Errors are logged and swallowed.
        /// </summary>
        private void addFileStateVal(List<MSSQLMetricMetaData> metricList, String databaseName)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, "addFileStateVal", "Method Called.");
            }
            try
            {
                MSSqlDataModel sqlDataModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);
                foreach (MSSQLMetricMetaData metricMetaData in metricList)
                {
                    if (metricMetaData.getDescription().Equals("state_desc", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Must stay equal to LogSpace_state_desc.OFFLINE (6), so offline
                        // placeholders read the same as a parsed "OFFLINE" state.
                        sqlDataModel.setDataMap(metricMetaData.getDesinationID(), "6");
                    }
                    else
                    {
                        sqlDataModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                    }
                }
                // setting server name
                sqlDataModel.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());
                List<String> vectorName = mssqlConfig.getVectorNameList();
                try
                {
                    // One model instance is stored under both the "Rows" and "Log" keys, so a
                    // change made through one key shows through the other. For example, server
                    // "S", database "db1" and separator "." give "S.db1.Rows" and "S.db1.Log". An
                    // existing entry is replaced.
                    String vector = mssqlProperty.getServerName() + monParam.getMonVectorSeperator() + databaseName + monParam.getMonVectorSeperator() + "Rows";
                    if (vector != null)
                    {
                        MSSqlDataModel existedModel = null;
                        if (currVecMap.TryGetValue(vector, out existedModel))
                        {
                            currVecMap[vector] = sqlDataModel;
                        }
                        else
                        {
                            currVecMap.Add(vector, sqlDataModel);
                        }
                    }
                    vector = mssqlProperty.getServerName() + monParam.getMonVectorSeperator() + databaseName + monParam.getMonVectorSeperator() + "Log";
                    if (vector != null)
                    {
                        MSSqlDataModel existedModel = null;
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
                    cmonLogger.monitorErrorLog(className, "addFileStateVal", "Error in setting data - " + ex.Message);
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorErrorLog(className, "addFileStateVal", "Error in setting data - " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, "addFileStateVal", "Exception - " + ex.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorErrorLog(className, "addFileStateVal", "Exception - " + ex);
                }
            }
        }

        /// <summary>
        /// Turns each result row into one MSSqlDataModel stored in currVecMap. Any exception while
        /// reading a column or building the key ends the whole result with false; rows stored
        /// before that stay in the map.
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
                            // A column index of -1 or a NULL value gives the alternate value. A
                            // data type name that matches none of the branches below sets nothing
                            // for that destination.
                            if ((metricMetaData.getColumnID() != -1) && (!reader.IsDBNull(metricMetaData.getColumnID())))
                            {
                                // The typed getters throw when the column's SQL type does not fit
                                // the configured name, which ends the parse with false.
                                if (metricMetaData.getDataType().Equals("boolean", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (reader.GetBoolean(metricMetaData.getColumnID()))
                                    {
                                        sqlDataModel.setDataMap(metricMetaData.getDesinationID(), "1");
                                    }
                                    else
                                    {
                                        sqlDataModel.setDataMap(metricMetaData.getDesinationID(), "0");
                                    }
                                }
                                else if (metricMetaData.getDataType().Equals("smallInt", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetInt16(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetDecimal(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("guid", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetGuid(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("byte", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetByte(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("float", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetFloat(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("int", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetInt32(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("bigint", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetInt64(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("double", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetDouble(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("dateTimeZone", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Uses the current culture's default format, unlike
                                    // "dateOffset" and "date", which use a fixed "yyyy-MM-dd
                                    // HH:mm:ss".
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetDateTime(metricMetaData.getColumnID()).ToString());
                                }
                                else if (metricMetaData.getDataType().Equals("dateOffset", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetDateTimeOffset(metricMetaData.getColumnID()).ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else if (metricMetaData.getDataType().Equals("date", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), reader.GetDateTime(metricMetaData.getColumnID()).ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else if (metricMetaData.getDataType().Equals("varbinary", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    String dbBinary = "NA";
                                    // BitConverter joins bytes with dashes. Removing them and
                                    // adding the prefix turns bytes 0x0A, 0xFF into "0A-FF" and
                                    // then "0x0AFF".
                                    dbBinary = BitConverter.ToString((byte[])reader[metricMetaData.getColumnID()]);
                                    dbBinary = "0x" + dbBinary.Replace("-", "");
                                    sqlDataModel.setDataMap(metricMetaData.getDesinationID(), dbBinary);
                                }
                                else if (metricMetaData.getDataType().Equals("string", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int stringToInt = -1;
                                    String data = reader.GetString(metricMetaData.getColumnID());
                                    if (metricMetaData.getReplaceBy().Count > 0)
                                    {
                                        foreach (string val in metricMetaData.getReplaceBy().ToArray())
                                        {
                                            // Each rule is URL-decoded and split on ':' into old
                                            // and new text; for example, "ONLINE:UP" replaces
                                            // "ONLINE" with "UP". Rules apply in list order, so
                                            // later rules see earlier results. A rule without ':'
                                            // throws and ends the parse with false.
                                            string[] replaceValue = HttpUtility.UrlDecode(val).Split(':');
                                            data = data.Replace(replaceValue[0], replaceValue[1]);
                                        }
                                    }
                                    // Encoding comes after replacement, so the enum lookups below
                                    // compare against the encoded text.
                                    if (metricMetaData.getEncodeStatus())
                                    {
                                        data = HttpUtility.UrlEncode(data);
                                    }
                                    // Any string column whose whole value is exactly a state name,
                                    // case included, is stored as its number, e.g. "OFFLINE" ->
                                    // "6". State names are tried before recovery model names, e.g.
                                    // "SIMPLE" -> "3". Other text is stored unchanged.
                                    if (Enum.IsDefined(typeof(LogSpace_state_desc), data))
                                    {
                                        foreach (string name in Enum.GetNames(typeof(LogSpace_state_desc)))
                                        {
                                            if (name.Equals(data))
                                            {
                                                stringToInt = (int)Enum.Parse(typeof(LogSpace_state_desc), name);
                                                sqlDataModel.setDataMap(metricMetaData.getDesinationID(), stringToInt.ToString());
                                            }
                                        }
                                    }
                                    else if (Enum.IsDefined(typeof(LogSpace_recoveryModel_desc), data))
                                    {
                                        foreach (string name in Enum.GetNames(typeof(LogSpace_recoveryModel_desc)))
                                        {
                                            if (name.Equals(data))
                                            {
                                                stringToInt = (int)Enum.Parse(typeof(LogSpace_recoveryModel_desc), name);
                                                sqlDataModel.setDataMap(metricMetaData.getDesinationID(), stringToInt.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sqlDataModel.setDataMap(metricMetaData.getDesinationID(), data);
                                    }
                                }
                            }
                            else
                            {
                                sqlDataModel.setDataMap(metricMetaData.getDesinationID(), metricMetaData.getAlternateVal());
                            }
                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + ex.ToString());
                            return false;
                        }
                    }
                    // setting server name
                    sqlDataModel.setDataMap(mssqlProperty.getServerDestID(), mssqlProperty.getServerName());
                    List<String> vectorName = mssqlConfig.getVectorNameList();
                    try
                    {
                        String vector = null;
                        // Key parts come from the listed destinations, in list order. Missing
                        // values are skipped and spaces become underscores. vector starts as null,
                        // which concatenation treats as empty. For example, "S" and "my db" with
                        // "." give "S.my_db.", then "S.my_db".
                        foreach (string name in vectorName)
                        {
                            String vectorData = sqlDataModel.getDataByIndex(Convert.ToInt32(name));
                            if (vectorData != null)
                            {
                                vectorData = vectorData.Replace(" ", "_");
                                vector = vector + (vectorData) + monParam.getMonVectorSeperator();
                            }
                        }
                        // If no listed destination had data, vector is still null, this throws,
                        // and the parse ends with false.
                        vector = (vector.Substring(0, vector.LastIndexOf(monParam.getMonVectorSeperator())));
                        if (vector != null)
                        {
                            MSSqlDataModel existedModel = null;
                            // A later row with the same key replaces the earlier model.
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
                cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + ex);
                return false;
            }
        }

        /// <summary>
        /// Reads tempdb data file rows by fixed column positions and writes fixed destinations 1 to
        /// 8, bypassing the metric metadata. The "Temp Log" sub-query then overwrites the size
        /// figures of the tempdb log vector. Any exception, including a NULL in a column read with
        /// GetString, returns false.
        /// </summary>
        private bool getTempDBData(List<MSSQLMetricMetaData> metricMetaDataList, MSSqlQueryConfiguration queryConfig, MSSQLVersionInfo verionWiseQueryInfo)
        {
            try
            {
                while (reader.Read())
                {
                    String dbName = null;
                    String dataFileName = null;
                    MSSqlDataModel sqlDataModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricMetaDataList, serverMetricList, cmonLogger, debugLevel);

                    dataFileName = reader.GetString(5).ToString();
                    String dbState = reader.GetString(3).ToString();
                    if (Enum.IsDefined(typeof(LogSpace_state_desc), dbState))
                    {
                        foreach (string name in Enum.GetNames(typeof(LogSpace_state_desc)))
                        {
                            if (name.Equals(dbState))
                            {
                                int stringToInt = (int)Enum.Parse(typeof(LogSpace_state_desc), name);
                                sqlDataModel.setDataMap(1, stringToInt.ToString());
                            }
                        }
                    }
                    double dataFileSize = Convert.ToDouble(reader.GetDecimal(0));
                    sqlDataModel.setDataMap(2, dataFileSize.ToString());

                    if (reader.GetBoolean(4))
                    {
                        sqlDataModel.setDataMap(3, "1");
                    }
                    else
                    {
                        sqlDataModel.setDataMap(3, "0");
                    }

                    double dataFileFreeSize = Convert.ToDouble(reader.GetDecimal(1));
                    sqlDataModel.setDataMap(5, dataFileFreeSize.ToString());
                    // For example, size 100 and free 25 give used 75 and 75%. A size of 0 gives
                    // NaN or infinity rather than an exception.
                    double dataFileUsedSize = dataFileSize - dataFileFreeSize;
                    sqlDataModel.setDataMap(4, dataFileUsedSize.ToString());
                    double dataFileUsedPerc = (dataFileUsedSize / dataFileSize) * 100;
                    sqlDataModel.setDataMap(6, dataFileUsedPerc.ToString());
                    sqlDataModel.setDataMap(7, reader.GetString(6).ToString());
                    String recoveryModel = reader.GetString(7);
                    if (Enum.IsDefined(typeof(LogSpace_recoveryModel_desc), recoveryModel))
                    {
                        foreach (string name in Enum.GetNames(typeof(LogSpace_recoveryModel_desc)))
                        {
                            if (name.Equals(recoveryModel))
                            {
                                int stringToInt = (int)Enum.Parse(typeof(LogSpace_recoveryModel_desc), name);
                                sqlDataModel.setDataMap(8, stringToInt.ToString());
                            }
                        }
                    }
                    dbName = reader.GetString(2);

                    if ((dbName != null) && (dataFileName != null))
                    {
                        // Key shape is server, database and file name, e.g. "S.tempdb.file_log";
                        // the log pass below relies on this shape.
                        String vectorName = mssqlProperty.getServerName() + monParam.getMonVectorSeperator() + dbName + monParam.getMonVectorSeperator() + dataFileName;
                        MSSqlDataModel existedModel = null;
                        if (!(currVecMap.TryGetValue(vectorName, out existedModel)))
                        {
                            currVecMap.Add(vectorName, sqlDataModel);
                        }
                        else
                        {
                            currVecMap[vectorName] = sqlDataModel;
                        }
                    }

                }
                // log reader data
                if (reader != null)
                {
                    closeReader();
                }
                if (command != null)
                {
                    closeSqlCommand();
                }
                String query = HttpUtility.UrlDecode(verionWiseQueryInfo.getSubQueries("Temp Log"));
                executeQuery(query, null, -1);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        String databaseName = reader.GetString(0).Trim();
                        // Only the tempdb row of the log result is used.
                        if (databaseName.Equals("tempdb", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (String vectorKey in currVecMap.Keys)
                            {
                                // Selects the first key under "<server><sep>tempdb<sep>" whose
                                // last segment contains "LOG" in any case. If none matches, the
                                // row changes nothing.
                                if (vectorKey.StartsWith(mssqlProperty.getServerName() + monParam.getMonVectorSeperator() + databaseName + monParam.getMonVectorSeperator()) && vectorKey.Substring(vectorKey.LastIndexOf(monParam.getMonVectorSeperator())).IndexOf("LOG", StringComparison.CurrentCultureIgnoreCase) > -1)
                                {
                                    MSSqlDataModel sqlDataModel = null;
                                    currVecMap.TryGetValue(vectorKey, out sqlDataModel);
                                    if (databaseName.Equals("tempdb", StringComparison.CurrentCultureIgnoreCase)) // case for tempdb 
                                    {
                                        float dataFileSize = Convert.ToSingle(reader.GetSqlSingle(1).ToString());
                                        float dataFileUsedPerc = Convert.ToSingle(reader.GetSqlSingle(2).ToString());
                                        sqlDataModel.setDataMap(2, dataFileSize.ToString());
                                        sqlDataModel.setDataMap(6, dataFileUsedPerc.ToString());
                                        // Log figures replace those from the data pass. For
                                        // example, size 8 and 25% used give used 2 and free 6.
                                        double dataFileUsedSize = (dataFileSize * dataFileUsedPerc) / 100;
                                        sqlDataModel.setDataMap(4, dataFileUsedSize.ToString());
                                        double dataFileFreeSize = dataFileSize - dataFileUsedSize;
                                        sqlDataModel.setDataMap(5, dataFileFreeSize.ToString());
                                        currVecMap[vectorKey] = sqlDataModel;
                                    }
                                    // Ends the loop over currVecMap.Keys right after the map was
                                    // written, so the enumerator is never advanced after the
                                    // change. Only the first matching key is updated.
                                    break;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorErrorLog(className, "getTempDBData", "Error in getting tempdb data - " + ex);
                }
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
        /// These numbers are what is stored in place of state names. OFFLINE = 6 must match the
        /// literal in addFileStateVal.
        /// </summary>
        private enum LogSpace_state_desc
        {
            ONLINE = 0,
            RESTORING = 1,
            RECOVERING = 2,
            RECOVERY_PENDING = 3,
            SUSPECT = 4,
            EMERGENCY = 5,
            OFFLINE = 6,
            DEFUNCT = 7
        }
        /// <summary>
        /// Stored in place of recovery model names, which must match the returned text exactly,
        /// case included.
        /// </summary>
        private enum LogSpace_recoveryModel_desc
        {
            FULL = 1,
            BULK_LOGGED = 2,
            SIMPLE = 3
        }
    }
}
