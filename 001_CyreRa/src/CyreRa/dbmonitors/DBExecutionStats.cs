/*
 * Runs a configured statement each cycle and reports only the rows whose tracked column changed in
 * the configured way since the previous cycle. parseData keys every row by the vector string that
 * genVector builds, keeps the last accepted value of the validate column in prevMap, and puts
 * reported rows into currVecMap. prevMapKeyList records vectors in the order they were first seen,
 * and clearPrevDataMap uses that order to drop the oldest ones once the count passes
 * getMaxStatmts. setAndExecuteQuery must run first, because it creates the queue and the map on
 * the first cycle and calls the trim on every later one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using WebSocketSharp;

namespace CyreRa.dbmonitors
{
    /// <summary>
    /// DBMonDataReaderFactory picks this class for cumulative stats types that are not runtime
    /// queries; isFirstTime, isRealTime and currVecMap belong to the base class.
    /// </summary>
    public class DBExecutionStats : DBQueryExecutor
    {
        private string className = "DBExecutionStats";
        /// <summary>
        /// Holds the last accepted value of the validate column for each vector. A missing entry is
        /// read as -1, so a stored value of -1 looks the same as a vector never seen.
        /// </summary>
        protected Dictionary<string, double> prevMap = new Dictionary<string, double>();
        /// <summary>
        /// Lists vectors in first-seen order and works as a FIFO that decides which prevMap entries
        /// to drop; it stays null until setAndExecuteQuery runs for the first time.
        /// </summary>
        Queue<string> prevMapKeyList;

        /// <summary>
        /// Drops the oldest vectors until the queue holds at most getMaxStatmts keys. For example,
        /// with a maximum of 100 and 103 queued keys, the first three are dequeued and removed from
        /// prevMap. This runs before a cycle's rows are parsed, so the maps can exceed the maximum
        /// by the vectors added during one cycle. Errors are logged and swallowed, so a failed trim
        /// does not stop the cycle.
        /// </summary>
        public void clearPrevDataMap()
        {
            string methodName = "clearPrevDataMap";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Method Called Queue size = " + prevMapKeyList.Count + ", Previous map = " + prevMap.Count + ", Max - " + dbProperty.getMaxStatmts());
            }

            try
            {
                if (prevMapKeyList.Count > dbProperty.getMaxStatmts())
                {
                    while (prevMapKeyList.Count > dbProperty.getMaxStatmts())
                    {
                        String queryKey = prevMapKeyList.Dequeue();
                        if (debugLevel >= CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Going to remove key - " + queryKey + ", from previous map.");
                        }
                        prevMap.Remove(queryKey);
                    }
                }
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Queue size = " + prevMapKeyList.Count + ", Prev map = " + prevMap.Count + ", Max = " + dbProperty.getMaxStatmts());
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in removing vector from previous map - " + e);
            }
        }

        /// <summary>
        /// Holds the statement chosen by queryToExecute; it is kept between cycles and only
        /// resolved again when queryExecuteIndex is -1.
        /// </summary>
        private string query;
        /// <summary>
        /// Returns false when no statement is available, when no reader comes back, or when
        /// parseData finds no rows. Returns true without running anything when queryToExecute hands
        /// back the SUCCESS marker.
        /// </summary>
        public override bool setAndExecuteQuery()
        {
            string methodName = "setAndExecuteQuery";
            if (debugLevel >= 2)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Method Called.");
            }
            IDbCommand command = null;
            IDataReader dataReader = null;
            try
            {
                // The first cycle starts with empty history; later cycles keep the history and
                // only trim its oldest entries.
                if (isFirstTime)
                {
                    prevMapKeyList = new Queue<String>();
                    prevMap = new Dictionary<string, double>();
                }
                else
                {
                    clearPrevDataMap();
                }

                if (currVecMap == null)
                {
                    currVecMap = new Dictionary<string, DBDataModel>();
                }

                List<DBQueryConfiguration> queryConfigurations = dbConfig.getQueryConfiguration();

                if (queryExecuteIndex == -1)
                {
                    query = queryToExecute(queryConfigurations, query);
                }

                if (query == null)
                {
                    return false;
                }
                if (query.Equals(DBConstants.SUCCESS.ToString()))
                {
                    return true;
                }
                try
                {
                    
                    // When parameters are present, the statement runs as a prepared one.
                    bool isStmtPrepared = paramList != null && paramList.Count > 0;
                    dataReader = executeQuery(query, isStmtPrepared,null, dataReader, command);
                    
                    if (dataReader != null)
                    {
                        bool status = parseData(metricInfoArrList, dataReader);
                        // isFirstTime is cleared only once a reader has come back, so the baseline
                        // cycle repeats while the statement never returns a reader.
                        isFirstTime = false;
                        if (status)
                        {
                            return true;
                        }
                    }
                        return false;
                   
                    
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Caught exception in parsing query data for statstype -" + dbProperty.getStatsType() + "], Exception - " + e.Message);
                    // The exception is rethrown after logging; the outer handler logs it again and
                    // rethrows it to the caller.
                    throw;
                }
                finally
                {
                    // This block runs on every exit, including the early returns inside the try.
                    closeReader(dataReader);
                    closeSqlCommand(command);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in parsing query data for statstype -" + dbProperty.getStatsType() + "], Exception - " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Walks every row and returns false only when the reader has no rows; exceptions are
        /// logged and rethrown.
        /// </summary>
        private bool parseData(List<DBMetricInfo> metricList, IDataReader reader)
        {
            String methodName = "parseData";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Method called.");
            }

            try
            {

                bool dataFound = false;
                while (reader.Read())
                {
                    dataFound = true;
                    DBDataModel dbDataModel = new DBDataModel(dbProperty.getMonType(), dbProperty.getStatsType(), dbConfig.getDataSeperator(), cmonLogger, debugLevel, metricList);
                    
                    // Fills the model from the current row; the null argument means there is no
                    // prefetched name/value map, unlike the row-wise path in DBMonGenericExecutor.
                    dbDataModel = setDataInMap(metricList, reader, dbDataModel, null);

                    // The vector string identifies the row across cycles; a row with an empty
                    // vector is neither tracked nor reported.
                    var vector = genVector(dbDataModel);
                    DBDataModel prevData = null;

                    if (!vector.IsNullOrEmpty() && prevMap != null && prevMapKeyList != null)
                    {
                        // -1 stands for "no previous value".
                        Double pVal = -1;
                        if (!prevMap.TryGetValue(vector, out pVal))
                        {
                            pVal = -1;
                        }
                        // First-seen branch, taken on the first cycle or when this vector has no
                        // previous value.
                        if (isFirstTime || pVal == -1)
                        {
                            // On the first cycle of a non-real-time monitor, rows only seed the
                            // baseline and are not reported. A real-time monitor, or a vector that
                            // first appears in a later cycle, is reported straight away.
                            if (isRealTime || !isFirstTime)
                            {
                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }
                                // Keeps each vector queued at most once; Contains scans the whole
                                // queue.
                                if (!prevMapKeyList.Contains(vector))
                                {
                                    prevMapKeyList.Enqueue(vector);
                                }
                            }

                            // The validate column's value becomes the baseline for the next
                            // cycle's comparison.
                            Double value = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                            if (!prevMap.TryGetValue(vector, out pVal))
                            {
                                prevMap.Add(vector, value);
                            }
                            else
                            {
                                prevMap[vector] = value;
                            }
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Vector - " + vector + ", Data - " + dbDataModel.printResult());
                            }
                        }
                        else if (pVal != -1)
                        {
                            // Later sighting: the row is reported and the baseline moves to its
                            // value only when the comparison holds; otherwise the row is dropped
                            // and the old baseline kept. For example, with the greater-than
                            // setting and a baseline of 10, a value of 15 is reported and becomes
                            // the new baseline, while 8 is dropped and 10 stays.
                            Double value = Convert.ToDouble(dbDataModel.getDataByIndex(dbConfig.getValidateColumn()));
                            // The setting is lowercased and then matched against the DBConstants
                            // comparison names; a setting that matches none of them reports
                            // nothing for vectors already seen.
                            String validation = dbConfig.getCompare().ToLower();
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "IN ELSE   prevData = "+pVal+", currData - "+value + ", compare = "+validation);
                            }
                            if (validation.Equals(DBConstants.LESS_THAN) && value < pVal)
                            {

                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                // Assigning through the indexer is enough here, because this
                                // branch only runs when the vector already has a prevMap entry.
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }

                            }
                            else if (validation.Equals(DBConstants.NOT_EQUAL_TO) && value != pVal)
                            {

                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }

                            }
                            else if (validation.Equals(DBConstants.EQUAL) && value == pVal)
                            {

                                // The equal setting uses exact double comparison, so 1.0 and
                                // 0.9999999 count as different.
                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }

                            }
                            else if (validation.Equals(DBConstants.LESS_THAN_EQUAL_TO) && value <= pVal)
                            {

                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }

                            }
                            else if (validation.Equals(DBConstants.GREATER_THAN) && value > pVal)
                            {


                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }

                            }
                            else if (validation.Equals(DBConstants.GREATER_THAN_EQUAL_TO) && value >= pVal)
                            {

                                if (!currVecMap.TryGetValue(vector, out prevData))
                                {
                                    currVecMap.Add(vector, dbDataModel);
                                }
                                else
                                {
                                    currVecMap[vector] = dbDataModel;
                                }

                                Double val = Convert.ToDouble(dbDataModel.getDataByIndex(Convert.ToInt32(dbConfig.getValidateColumn())));
                                prevMap[vector] = val;
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "In else Vector - " + vector + ", Data - " + dbDataModel.printResult());
                                }
                            }
                               
                        }
                        else
                        {
                            cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "isFirstTime - " + isFirstTime + ", vector - " + vector + ", dataReader is null for previous.");
                        }
                    }
                    dbDataModel = null;

                }
                // An empty result logs an Info event and reports failure; the history maps are
                // left unchanged.
                if (!dataFound)
                {
                    dBMonitors.logEvent("Info", "Data not found for statsType - " + dbProperty.getStatsType());
                    return false;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception is adding data to previous map - " + e.Message);
                throw;
            }
            return true;
        }
    }
}
