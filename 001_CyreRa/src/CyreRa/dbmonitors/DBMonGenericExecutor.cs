/*
 * Runs one configured statement against each database in the monitor's list and turns the results
 * into DBDataModel entries for reporting. setAndExecuteQuery resolves the statement, then goes
 * through either the sequential loop or the task-based loop, and both call
 * executeQueryAndParseData once per database. That method parses rows column-wise or as name/value
 * pairs, and it records any failure in dbWiseErrMsg instead of throwing, so one bad database does
 * not stop the rest. After the loop, DbWiseEventCapture turns the collected failures into a single
 * event, or into an exception when every database failed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static System.Net.Mime.MediaTypeNames;
using System.Threading.Tasks;
using WebSocketSharp;

namespace CyreRa.dbmonitors
{
    class DBMonGenericExecutor : DBQueryExecutor
    {
        private string className = "DBMonGenericExecutor";
        private string query;
        public override bool setAndExecuteQuery()
        {
            String methodName = "setAndExecuteQuery";

            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Method Called.");
            }
            try
            {
                // CSV-based monitors, and data separators other than a single space, collect rows
                // in a list; space-separated data goes into a map keyed by vector. Either
                // container is created once and then reused.
                if (dBMonitors.isCSVBasedMonitor || !dbConfig.getDataSeperator().Equals(" "))
                {
                    currVecList = currVecList != null ? currVecList : new List<DBDataModel>();
                }
                else
                {
                    currVecMap = currVecMap != null ? currVecMap : new Dictionary<string, DBDataModel>();
                }
                


                List<DBQueryConfiguration> queryConfigurations = dbConfig.getQueryConfiguration();

                // The statement is resolved only when queryExecuteIndex is -1; otherwise the one
                // from the earlier cycle is reused.
                if (queryExecuteIndex == -1)
                {
                    query = queryToExecute(queryConfigurations, query);
                }

                if (query == null)
                {
                    return false;
                }

                // The SUCCESS marker means there is nothing to run this cycle, and that still
                // counts as success.
                if (query.Equals(DBConstants.SUCCESS.ToString()))
                {
                    return true;
                }

                if (dbProperty.isRunAsAsync())
                {
                    // Blocks the calling thread until the task-based path completes, so callers
                    // get the same synchronous behaviour from either path.
                    asyncFetchAndParseData().GetAwaiter().GetResult();
                }
                else
                {
                    fetchAndParseData();
                }
                        
                

                // Returns true whenever the loop finishes, even if some databases failed or
                // returned no rows; only a failure of every database becomes an exception here.
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Caught exception in set and execute query for Statstype - " + dbProperty.getStatsType() + ", Execption - " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// A single database is handled inline, and several are handed to Task.WhenAll. The lambda
        /// contains no await, so each executeQueryAndParseData call runs to completion as Select is
        /// enumerated, one database after another on the calling thread.
        /// </summary>
        private async Task asyncFetchAndParseData()
        {
            string methodName = "asyncFetchAndParseData";
            try
            {

                var dbList = dbProperty.getDatabaseList();
                if (dbList.Count == 1)
                {
                    executeQueryAndParseData(dbList[0]);
                }
                else
                {
                    try
                    {
                        await Task.WhenAll(dbList
                        .Select(async databasename =>
                        {

                                executeQueryAndParseData(databasename);

                        })); ;
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception caught in DB wise thread for statstype -" + dbProperty.getStatsType() + "], Exception - " + e);
                        throw;
                    }
                }
                // Clear runs only when DbWiseEventCapture returns normally; when every database
                // failed, it throws first and the entries stay in dbWiseErrMsg.
                if (dbWiseErrMsg.Count > 0)
                {
                    DbWiseEventCapture(dbWiseErrMsg);
                    dbWiseErrMsg.Clear();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception while parsing query data for statstype -" + dbProperty.getStatsType() + "], Exception -" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sequential variant: databases are queried in list order on the calling thread, with the
        /// same error reporting afterwards.
        /// </summary>
        private void fetchAndParseData()
        {
            String methodName = "fetchAndParseData";

            try
            {
                foreach (var databasename in dbProperty.getDatabaseList())
                {
                    executeQueryAndParseData(databasename);
                }

                if (dbWiseErrMsg.Count > 0)
                {
                    DbWiseEventCapture(dbWiseErrMsg);
                    dbWiseErrMsg.Clear();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception while parsing query data for statstype -" + dbProperty.getStatsType() + "], Exception -" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the statement for one database and parses the result. Exceptions are logged and
        /// stored under the database name, or under DBConstants.sampleDB when the name is null, and
        /// they are not rethrown. A second failure for the same name replaces the first.
        /// </summary>
        private void executeQueryAndParseData(string databasename)
        {
            String methodName = "executeQueryAndParseData";
            IDataReader dataReader = null;
            IDbCommand command = null;
            try
            {
                bool isStmtPrepared = paramList != null && paramList.Count > 0;
                    dataReader = executeQuery(query, isStmtPrepared, databasename, dataReader, command);

                    
                    if (dataReader != null)
                    {
                        // isFirstTime is cleared as soon as a reader comes back, before parsing,
                        // so a parse error still ends the first cycle.
                        isFirstTime = false;
                        // Row-wise mode reads each row as a name/value pair; otherwise each row
                        // becomes its own data model.
                        if (!dbConfig.isFetchRowWiseData())
                        {
                            parseAndSetData(metricInfoArrList, dataReader, databasename);
                        }
                        else
                        {
                            parseRowWiseData(metricInfoArrList, dataReader, databasename);
                        }
                    }
                
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "DB Error in parsing query data for database -" + databasename + " & statstype -" + dbProperty.getStatsType() + "], Exception - " + e);
                this.dbWiseErrMsg[databasename ?? DBConstants.sampleDB] = e;
            }
            finally
            {
                closeReader(dataReader);
                closeSqlCommand(command);
            }
        }

        private void DbWiseEventCapture(ConcurrentDictionary<string, Exception> dbErrMap)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // When the failure count equals the database count, every database failed, and the
            // first stored exception is rethrown so the whole cycle fails; with a single database,
            // any failure takes this path. Which exception comes first follows
            // ConcurrentDictionary enumeration, not the order in which the failures happened.
            if (dbErrMap.Count == dbProperty.getDatabaseList().Count)
            {  
                throw dbErrMap.Values.First();
            }

            else
            {
                // Otherwise the messages are joined with ", "; for example, two failures with
                // messages A and B give "A, B". Database names are not included in the text.
                int j = 0;
                foreach (var i in dbErrMap.Keys)
                {

                    if (j < dbErrMap.Count - 1)
                    {
                        stringBuilder.Append(dbErrMap[i].Message + ", ");
                    }
                    else
                    {
                        stringBuilder.Append(dbErrMap[i].Message);
                    }

                    j++;
                }
                dBMonitors.logEvent("Critical", "Exception while getting data for following databases, Exception - "+stringBuilder);
                stringBuilder = null;
            }
        }

        /// <summary>
        /// Builds one data model per row and hands each one to addUpdateFetchedData. Returns false
        /// after logging an Info event when the reader has no rows; executeQueryAndParseData
        /// ignores the result.
        /// </summary>
        public bool parseAndSetData(List<DBMetricInfo> metricList, IDataReader reader, String databasename)
        {
            String methodName = "parseAndSetData";
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Method Called.");
            }
            try
            {
                bool dataFound = false;
                while (reader.Read())
                {
                    dataFound = true;
                    DBDataModel dbDataModel = new DBDataModel(monType, statsName, dbConfig.getDataSeperator(), cmonLogger, debugLevel, metricList);
                    
                    dbDataModel = setDataInMap(metricList, reader, dbDataModel, null);
                    addUpdateFetchedData(dbDataModel);
                    dbDataModel = null;
                }
                if (!dataFound)
                {
                    if (!databasename.IsNullOrEmpty())
                    {
                        dBMonitors.logEvent("Info", "Data not found in this time for database - " + databasename + " & for statsType - " + dbProperty.getStatsType());
                    }
                    else
                    {
                        dBMonitors.logEvent("Info", "Data not found in this time for statsType - " + dbProperty.getStatsType());
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "parseAndSetData", monType, statsName, "Error in parsing Query Data for statsType - " + dbProperty.getStatsType()+", Excp - "+e.Message);
                throw;
            }
        }

        /// <summary>
        /// Expects two columns per row, a metric name and its value, and folds all the rows into
        /// one data model for this database.
        /// </summary>
        private bool parseRowWiseData(List<DBMetricInfo> metricList, IDataReader reader, String databasename)
        {
            String methodName = "parseRowWiseData";
            if (debugLevel >= 2)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Method Called.");
            }
            DBDataModel dbDataModel = new DBDataModel(dbProperty.getMonType(), dbProperty.getStatsType(), dbConfig.getDataSeperator(), cmonLogger, debugLevel, metricList);
            Dictionary<string, string> dataMap = new Dictionary<string, string>();
            try
            {
                bool dataFound = false;

                try
                {

                    while (reader.Read())
                    {
                        dataFound = true;
                        // Names are trimmed, and a later row with the same name overwrites the
                        // earlier value.
                        string columnName = reader.GetValue(0)?.ToString().Trim(); 
                        // NaN is used when GetValue returns a null reference.
                        string value = reader.GetValue(1)?.ToString()??"NaN";
                        dataMap[columnName] = value;
                    }
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception occured while fetching column value from db - " + e.Message);
                    throw;
                }

                if (!dataFound)
                {
                    if (!databasename.IsNullOrEmpty())
                    {
                        dBMonitors.logEvent("Info", "Data not found in this time for database - " + databasename + " & for statsType - " + dbProperty.getStatsType());
                    }
                    else
                    {
                        dBMonitors.logEvent("Info", "Data not found in this time for statsType - " + dbProperty.getStatsType());
                    }
                    dbDataModel = null;
                    return false;
                }


                // With a real-time graph list, the model gets the server entry first and then one
                // value per listed metric, in list order. Without such a list, setDataInMap maps
                // the collected names through the metric list.
                if (dbProperty.getRealTimeGraphList() != null && dbProperty.getRealTimeGraphList().Length > 0)
                {
                    string defaultValue = "NaN";
                    dbDataModel.setData(dbProperty.getServerDestinationId(), dbProperty.getServer(), defaultValue);
                    long count = dbDataModel.getDatMapSize() + 1;
                    string value;
                    foreach (var metricname in dbProperty.getRealTimeGraphList())
                    {
                        try
                        {
                            // Empty names are skipped without using up an index.
                            if (!metricname.IsNullOrEmpty())
                            {
                                // The index is the map size plus one, recomputed for each metric,
                                // for example 2 when the model holds one entry. It is set before
                                // the lookup, so the catch below writes the default into the same
                                // slot.
                                count = dbDataModel.getDatMapSize() + 1;
                                // A metric the query did not return throws KeyNotFoundException,
                                // which is logged and replaced by the default value.
                                value = dataMap[metricname.Trim()];
                                dbDataModel.setData((int)count, value, defaultValue);
                            }
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorStackTraceLog(className, methodName, monType, statsName, "Exception in getting value for metric name - " + metricname + ", hence setting default value. Excp - ", e);
                            dbDataModel.setData((int)count, null, defaultValue);
                        }
                    }
                }
                else
                {
                    // The reader is already exhausted at this point, so the values come from
                    // dataMap.
                    dbDataModel = setDataInMap(metricList, reader, dbDataModel, dataMap);
                }
                
                // Added once per database, unlike the per-row adds in parseAndSetData.
                addUpdateFetchedData(dbDataModel);
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "parseRowWiseData", monType, statsName, "Error in parsing Query Data for statsType - " + dbProperty.getStatsType() + ", Excp - " + e.Message);
                throw;
            }
            finally
            {
                dbDataModel = null;
                dataMap = null;
            }
        }
    }
}
