/*
 * Runs configured MongoDB commands and turns their JSON replies into rows keyed by a vector id.
 * For each query configuration, setAndExecuteCmd runs any execute-once entries through
 * fetchDBDetails. It then picks one execute-every-time entry by configured version and sends that
 * entry's filter to every collection, every database, or the auth database. Each reply passes
 * through parseAndSetData to parseJsonObj, which builds one MongoDBDataModel per JSON object and
 * stores it in the shared currVecMap. The helpers rely on the mongoClient opened here and on
 * configProp's database and collection lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MongoDB.Bson;
using MongoDB.Driver;

namespace CyreRa.mongodb
{
    public class MongoDBRunCmdExecutor : MongoDBExecutor
    {
        private String className = "MongoDBRunCmdExecutor";

        /// <summary>
        /// Returns false when the connection fails, when an execute-once entry fails, when any
        /// exception escapes the loop, or when no row was stored. So true means currVecMap holds at
        /// least one row built during this call.
        /// </summary>
        public override Boolean setAndExecuteCmd()
        {
            String methodName = "setAndExecuteCmd";

            try
            {
                if (debugLevel >= CmonLogger.INFO)
                    cmonLogger.monitorDebugLog(className, methodName, "Method Called.");

                // Recreated on every call so rows never carry over from a previous pass, which the
                // success check at the end depends on.
                currVecMap = new Dictionary<String, MongoDBDataModel>();

                if (createConnection() == false)
                    return false;

                List<MongoDBQueryConfiguration> queryConfArr = dbConfig.getQueryConfig();

                for (int qm = 0; qm < queryConfArr.Count(); qm++)
                {
                    MongoDBQueryConfiguration queryConfig = queryConfArr[qm];
                    // Reset for each configuration so a choice made for one configuration cannot
                    // leak into the next; -1 means no entry is chosen.
                    queryExecuteIndex = -1;
                    List<MongoDBQueryInfo> queryInfoArr = queryConfig.getQueryInfo();
                    List<MongoDBMetricInfo> metricInfoArr = queryConfig.getMetricInfo();

                    if (queryExecuteIndex == -1)
                    {
                        for (int qi = 0; qi < queryInfoArr.Count(); qi++)
                        {
                            MongoDBQueryInfo queryInfo = queryInfoArr[qi];

                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                cmonLogger.monitorDebugLog(className, methodName, "queryExecuteIndex - " + queryExecuteIndex + ", Query Info - " + queryInfo);

                            // Execute-once entries run at once with only the first element of
                            // their filter array, or with a null filter when the array is empty. A
                            // failure abandons all remaining configurations and returns false.
                            if (queryInfo.isExecuteOnce())
                            {
                                JObject filter = null;
                                BsonDocument finalFilter = null;

                                if (queryInfo.getFilter() != null && queryInfo.getFilter().Count() > 0)
                                {
                                    filter = (JObject)queryInfo.getFilter()[0];
                                }

                                if (filter != null)
                                {
                                    finalFilter = generateFilter(filter);
                                }

                                if (debugLevel >= CmonLogger.DEBUG)
                                    cmonLogger.monitorDebugLog(className, methodName, "Command - " + finalFilter);

                                if (fetchDBDetails(finalFilter, metricInfoArr) == false)
                                {
                                    cmonLogger.monitorErrorLog(className, methodName, "Error in getting server details data");
                                    return false;
                                }

                                // Cleared only after fetchDBDetails succeeds, so later passes over
                                // this same entry object skip it while a failed entry is tried
                                // again next time.
                                queryInfo.setExecuteOnce(false);
                                continue;
                            }

                            // With version 0 the first every-time entry is chosen without
                            // breaking, so this stops the scan at the next every-time entry. That
                            // first entry therefore wins, and execute-once entries sitting between
                            // the two still run.
                            if (queryExecuteIndex != -1 && queryInfo.isExecuteEveryTime())
                            {
                                break;
                            }

                            if (queryInfo.isExecuteEveryTime())
                            {
                                // Version selection: 0 takes the first every-time entry,
                                // -123456789 selects nothing, and any other version takes the
                                // first entry whose range contains it.
                                if (configProp.getVersion() == 0)
                                {
                                    queryExecuteIndex = qi;
                                }
                                else if (configProp.getVersion() != -123456789)
                                {
                                    // A maximum of 0 leaves the range open above. Example: version
                                    // 5 skips (min 6, max 0) and (min 3, max 4), then takes (min
                                    // 4, max 8) since 4 <= 5 <= 8.
                                    if (queryInfo.getMaxVer() == 0)
                                    {
                                        if (configProp.getVersion() < queryInfo.getMinVer())
                                            continue;
                                        else
                                        {
                                            queryExecuteIndex = qi;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (configProp.getVersion() >= queryInfo.getMinVer()
                                            && configProp.getVersion() <= queryInfo.getMaxVer())
                                        {
                                            queryExecuteIndex = qi;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                        cmonLogger.monitorDebugLog(className, methodName, "queryExecuteIndex - " + queryExecuteIndex);

                    if (queryExecuteIndex != -1)
                    {
                        MongoDBQueryInfo queryInfo = queryInfoArr[queryExecuteIndex];

                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            cmonLogger.monitorDebugLog(className, methodName, "Query Info - " + queryInfo);

                        // Unlike the execute-once path, this uses the filter element at
                        // configProp.getQueryFilterIdx(). An index outside the array throws, and
                        // the outer catch makes the whole call return false.
                        if (queryInfo.isExecuteEveryTime())
                        {
                            JObject metric = null;
                            if (queryInfo.getFilter() != null && queryInfo.getFilter().Count() > 0)
                                metric = (JObject)queryInfo.getFilter()[configProp.getQueryFilterIdx()];

                            if (metric != null)
                            {
                                // getExecAt is compared case-insensitively. The collection target
                                // runs the command once per collection in each database, the
                                // database target once per database, and any other value once
                                // against the auth database.
                                if (queryInfo.getExecAt().Equals(MongoDBConstants.COLLECTION, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    runCommandOnCollection(metric, metricInfoArr, queryConfig);
                                }
                                else if (queryInfo.getExecAt().Equals(MongoDBConstants.DATABASE, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    runCommandOnDB(metric, metricInfoArr, queryConfig);
                                }
                                else
                                {
                                    var db = mongoClient.GetDatabase(configProp.getAuthDatabase());
                                    BsonDocument filter = generateFilter(metric);

                                    JObject result = runCommand(filter, db);

                                    parseAndSetData(result, metricInfoArr, queryConfig);
                                }
                            }
                        }
                    }
                }

                if (currVecMap != null && currVecMap.Count() > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in fetching data from collection and parsing the result");
                return false;
            }
        }


        /// <summary>
        /// Splits one command reply into rows. When the metric source type is JSONArray, each
        /// JObject element of the array at the source key becomes a row numbered by its index, and
        /// other elements are skipped; otherwise the whole reply is one row with counter 0.
        /// Example: a source key of cursor.firstBatch over a reply holding two documents there
        /// yields rows 0 and 1. Exceptions are logged and not rethrown, so callers go on to the
        /// next database or collection.
        /// </summary>
        private void parseAndSetData(JObject result, List<MongoDBMetricInfo> metricInfoArr, MongoDBQueryConfiguration queryConfig)
        {
            string methodName = "parseAndSetData";
            try
            {
                JToken resultData = result;
                int counter = 0;

                JArray parseKeyData = null;

                if (queryConfig.getMetricSrcInfo() != null)
                {
                    // SelectToken evaluates the source key as a JSON path against the whole reply.
                    parseKeyData = (JArray)result.SelectToken(queryConfig.getMetricSrcInfo().getKey());
                }

                if (debugLevel >= CmonLogger.DEBUG)
                    cmonLogger.monitorDebugLog(className, methodName, "result class type = " + resultData.GetType());

                if (queryConfig.getMetricSrcInfo() != null && queryConfig.getMetricSrcInfo().getType().Equals("JSONArray", StringComparison.CurrentCultureIgnoreCase))
                {
                    for (; counter < parseKeyData.Count(); counter++)
                    {
                        if (parseKeyData[counter].GetType() == typeof(JObject))
                        {
                            parseJsonObj((JObject)parseKeyData[counter], metricInfoArr, counter);
                        }
                    }
                }
                else
                {
                    if (resultData.GetType() == typeof(JObject))
                    {
                        parseJsonObj(result, metricInfoArr, counter);
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception in parsing the result - " + ex);
            }
        }

        /// <summary>
        /// Builds one row from a JSON object. Each metric's value is written into a fresh model at
        /// its destination id, and the model is then stored in currVecMap under a vector id built
        /// from it. counter is the row's index within the reply and reaches the vector id only when
        /// the data separator is a comma.
        /// </summary>
        private void parseJsonObj(JObject result, List<MongoDBMetricInfo> metricInfoArr, int counter)
        {
            String methodName = "parseJsonObj";
            try
            {
                MongoDBDataModel model = new MongoDBDataModel(dbConfig.getDataSeperator(), cmonLogger, metricInfoArr, debugLevel);

                foreach (MongoDBMetricInfo metric in metricInfoArr)
                {
                    // res starts as the whole object, so a MAIN_RESULT key keeps the entire
                    // object's JSON text as the value.
                    Object res = result;
                    String @default = metric.getAlternateValue();


                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        cmonLogger.monitorDebugLog(className, methodName, "Actual Result = " + res);
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        cmonLogger.monitorDebugLog(className, methodName, "Metric name - " + metric.getDesc()
                        + ", Column - " + metric.getKey() + ", Destination id - " + metric.getDestinationId());

                    if (metric.getKey() != null && metric.getKey().Length > 0)
                    {
                        if (!metric.getKey().Equals(MongoDBConstants.MAIN_RESULT, StringComparison.CurrentCultureIgnoreCase)
                            && !metric.getKey().Equals(MongoDBConstants.COMMAND, StringComparison.CurrentCultureIgnoreCase))
                        {
                            try
                            {
                                res = fetchDataFromJson(result, metric.getKey(), metric);
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + e);

                                res = @default;
                            }
                        }
                        else if (metric.getKey().Equals(MongoDBConstants.COMMAND, StringComparison.CurrentCultureIgnoreCase))
                        {
                            try
                            {
                                // The COMMAND key re-parses the whole reply as BSON and reads the
                                // key from it with fetchKeyData; any failure falls back to the
                                // alternate value.
                                BsonDocument bsonRes = BsonDocument.Parse(res.ToString());
                                res = fetchKeyData(bsonRes, metric.getKey());
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + e);

                                res = @default;
                            }
                        }

                        // The transforms run in this fixed order, each taking the previous output:
                        // key mapping, key exclusion, pattern replace, append, character replace,
                        // checkMaxSize, then encode and decode with the metric's algorithm.
                        // Reordering changes the stored value; for example, checkMaxSize sees the
                        // text before encode.
                        if (res != null)
                        {
                            res = mapKeyToValue(res.ToString(), metric);

                            res = excludeKey(res, metric.getExcludeKey());

                            res = replacePattern(res, metric.getReplaceFilter(), metric.getReplacePattern());

                            res = checkAndAppend(res.ToString(), metric.getAppend());

                            res = replaceCharacters(res.ToString(), metric.getReplaceBy());

                            res = checkMaxSize(res, metric.getMaxSize());

                            res = encode(res.ToString(), metric.getAlgorithm(), metric.isEncode());
                            res = decode(res.ToString(), metric.getAlgorithm(), metric.isEncode());
                        }
                        else
                        {
                            res = @default;
                        }
                    }
                    else
                    {
                        // An empty key marks a derived metric. createMD5Id reads a value already
                        // set in this model at the getConvertToMD5ID index, so the source metric
                        // must come earlier in metricInfoArr. The server-name and timestamp
                        // descriptions then replace that result with configProp values, and these
                        // description checks are case-sensitive, unlike the key checks.
                        res = createMD5Id(model.getDataByIndex(metric.getConvertToMD5ID()), metric);

                        if (metric.getDesc().Equals(MongoDBConstants.SERVERNAME))
                        {
                            res = configProp.getServerName();
                        }

                        if (metric.getDesc().Equals(MongoDBConstants.TS_SINCE_EPOCH_TIME_DIFF))
                        {
                            res = configProp.getTsSinceEpochTime();
                        }
                    }

                    model.setData(metric.getDestinationId(), res.ToString(), @default);
                }

                String VecColID = generateVector(dbConfig.getVecColID(), model);

                // Only a comma separator gets the row counter appended, keeping rows from one
                // array reply apart. Example: rows 0 and 1 of a reply whose vector is V become V,
                // separator, 0 and V, separator, 1.
                if (dbConfig.getDataSeperator().Trim().Equals(","))
                {
                    VecColID = VecColID + vectorSeperater + counter;
                }

                if (VecColID != null)
                {
                    // With a database list configured, a row is kept only if its vector id
                    // contains one of the names as a substring. Example: with names admin and
                    // test, both test_orders and testing_x are kept. A vector containing two names
                    // is stored twice under the same key.
                    if (configProp.getDatabaseArr() != null && configProp.getDatabaseArr().Count() > 0)
                    {
                        List<String> databaseNames = configProp.getDatabaseArr();

                        foreach (String databaseName in databaseNames)
                        {
                            if (VecColID.IndexOf(databaseName) > -1)
                            {
                                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                    cmonLogger.monitorDebugLog(className, methodName, "Vector - " + VecColID + ", Data - " + model.printResult());

                                MongoDBDataModel existingRow = null;
                                // A row already stored under this vector id is replaced, so the
                                // last row built for a key wins.
                                if (currVecMap.TryGetValue(VecColID, out existingRow))
                                {
                                    currVecMap[VecColID] = model;
                                }
                                else
                                {
                                    currVecMap.Add(VecColID, model);
                                }

                                // Compared without trimming, unlike the comma check above, so only
                                // a single-space separator updates the sequence id map.
                                if (dbConfig.getDataSeperator().Equals(" "))
                                {
                                    updateSeqIDMap(VecColID);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            cmonLogger.monitorDebugLog(className, methodName, "Vector - " + VecColID + ", Data - " + model.printResult());

                        MongoDBDataModel existingRow = null;
                        if (currVecMap.TryGetValue(VecColID, out existingRow))
                        {
                            currVecMap[VecColID] = model;
                        }
                        else
                        {
                            currVecMap.Add(VecColID, model);
                        }

                        if (dbConfig.getDataSeperator().Equals(" "))
                        {
                            updateSeqIDMap(VecColID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + ex);
            }
        }

        /// <summary>
        /// Runs one command in each database of configProp's list. When the list is empty, it is
        /// fetched through fetchListOfDatabases, and the method gives up if that fetch fails. The
        /// database name is recorded on configProp before its reply is parsed, and a null reply
        /// skips that database. An exception ends the loop, so later databases are not run in this
        /// call.
        /// </summary>
        protected void runCommandOnDB(JObject cmdObj, List<MongoDBMetricInfo> metricInfoArr, MongoDBQueryConfiguration queryConfig)
        {
            String methodName = "runCommandOnDB";
            try
            {
                if (configProp.getDatabaseArr() == null || configProp.getDatabaseArr().Count() <= 0)
                {
                    if (!fetchListOfDatabases())
                        return;
                }

                List<String> databaseList = configProp.getDatabaseArr();

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    cmonLogger.monitorDebugLog(className, methodName, "DatabaseList - " + databaseList.Count);

                for (int i = 0; i < databaseList.Count(); i++)
                {
                    BsonDocument filter = generateFilter(cmdObj);
                    JObject result = runCommand(filter, mongoClient.GetDatabase(databaseList[i]));
                    if (result != null)
                    {
                        configProp.setVecDBName(databaseList[i]);
                        parseAndSetData(result, metricInfoArr, queryConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, methodName,
                    "Error in executing command on database [ " + cmdObj + "] - " + ex);
            }
        }

        /// <summary>
        /// Runs one command per collection of each database. For each database,
        /// fetchListOfCollection must succeed, after which configProp.getCollectionList() is read
        /// as that database's collections. Both names are recorded on configProp before parsing. An
        /// exception from any step leaves through the outer catch, skipping every remaining
        /// collection and database.
        /// </summary>
        protected void runCommandOnCollection(JObject cmdObj, List<MongoDBMetricInfo> metricInfoArr, MongoDBQueryConfiguration queryConfig)
        {
            String methodName = "runCommandOnCollection";
            try
            {
                if (configProp.getDatabaseArr() == null || configProp.getDatabaseArr().Count() <= 0)
                {
                    if (!fetchListOfDatabases())
                        return;
                }

                List<String> databaseList = configProp.getDatabaseArr();

                if (debugLevel >= CmonLogger.DEBUG)
                    cmonLogger.monitorDebugLog(className, methodName, "DatabaseList - " + databaseList);

                for (int i = 0; i < databaseList.Count(); i++)
                {
                    if (fetchListOfCollection(databaseList[i]))
                    {
                        foreach (String collectionName in configProp.getCollectionList())
                        {
                            // The placeholders are replaced in the command's JSON text and the
                            // result is re-parsed, so cmdObj itself stays unchanged for the next
                            // collection.
                            JObject cmdObjClone = JObject.Parse(cmdObj.ToString().Replace(MongoDBConstants.DOLLAR_COLLECTION, collectionName)
                                .Replace(MongoDBConstants.DOLLAR_DATABASE, databaseList[i]));

                            BsonDocument filter = generateFilter(cmdObjClone);
                            object result = runCommand(filter, mongoClient.GetDatabase(databaseList[i]));
                            if (result != null)
                            {
                                configProp.setVecDBName(databaseList[i]);
                                configProp.setVecCollectionName(collectionName);

                                if (result.GetType() == typeof(JObject))
                                {
                                    parseAndSetData((JObject)result, metricInfoArr, queryConfig);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(className, methodName,
                    "Error in executing command [ " + cmdObj + "] - " + ex);
            }
        }
    }
}
