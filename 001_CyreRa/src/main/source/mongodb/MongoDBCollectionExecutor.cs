/*
 * Collects MongoDB query results into a map of rows for one monitoring cycle. setAndExecuteCmd
 * opens a connection, then works through each query configuration. It runs any execute-once
 * queries and picks one every-time query whose version rule fits the configured version. It runs
 * that query per database, either on every listed collection or on a single named one. Each
 * non-null result list goes to parseAndSetData, which turns every document into JSON and fills one
 * MongoDBDataModel per document with a value for each metric, then stores the model in the
 * inherited currVecMap under a vector key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using MongoDB.Driver.Core.Misc;
using Newtonsoft.Json.Linq;

namespace CyreRa.mongodb
{
    /// <summary>
    /// Works only through inherited state and helpers (dbConfig, configProp, currVecMap,
    /// cmonLogger, debugLevel and the fetch, filter and transform methods); its own single field is
    /// the class name used in log lines.
    /// </summary>
    public class MongoDBCollectionExecutor : MongoDBExecutor
    {
        private readonly string className = "MongoDBCollectionExecutor";
		
		/// <summary>
		/// Nothing is set up here; all settings are read from the inherited fields when
		/// setAndExecuteCmd runs.
		/// </summary>
		public MongoDBCollectionExecutor()
		{
			
		}
		
		/// <summary>
        /// this method will executed the command and set the counter value in map
        /// </summary>
        public override bool setAndExecuteCmd()
        {
		    // Returns true only when at least one row lands in currVecMap. A failed connection, a
		    // failed execute-once query, a failed database listing or any thrown exception returns
		    // false.
		    string methodName = "setAndExecuteCmd";
			
			try
            {
				if (debugLevel >= CmonLogger.INFO) 
	            {
	                cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
				}
				
				// A fresh map on each call drops the previous cycle's rows, so the result reflects
				// only this run.
				currVecMap = new Dictionary<String, MongoDBDataModel>();
				
				// Nothing is queried without a connection, and a false return here leaves
				// currVecMap empty.
				if (!createConnection())
                {
                    return false;
                }
				
				//============ 2.0 Changes - Start ============
				List<MongoDBQueryConfiguration> dbQueryList = dbConfig.getQueryConfig();
                // Rows from every query configuration accumulate in the same currVecMap, while
                // each configuration passes its own metric list to the parser.
                for (int i = 0; i < dbQueryList.Count(); i++)
                {
                    MongoDBQueryConfiguration dbQueryConfig = dbQueryList[i];
                    // Reset per configuration so that a query picked for an earlier configuration
                    // never carries over.
                    queryExecuteIndex = -1;
                    List<MongoDBQueryInfo> queryList = dbQueryConfig.getQueryInfo();                 
                    List<MongoDBMetricInfo> metricList = dbQueryConfig.getMetricInfo();                    

                    if (queryExecuteIndex == -1)
                    {
                        // Scans queries in list order: execute-once entries run inline, and the
                        // scan stops at the first every-time entry whose version rule fits.
                        for (int j = 0; j < queryList.Count(); j++)
                        {
                            MongoDBQueryInfo queryInfo = queryList[j];
                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, "queryExecuteIndex - " + queryExecuteIndex + ", Query Info - " + queryInfo);
                            }

                            // An execute-once query always uses its first filter and passes this
                            // configuration's metrics to fetchDBDetails. Afterwards the flag is
                            // cleared on the stored query object, so later calls skip it.
                            if (queryInfo.isExecuteOnce())
                            {
                                // Change 2.0
                                JObject filter = null;
                                BsonDocument cmd = null;
                                if (queryInfo.getFilter() != null && queryInfo.getFilter().Count() > 0)
                                {
                                    filter = (JObject)queryInfo.getFilter()[0];

                                }
                                if (filter != null)
                                {
                                    cmd = generateFilter(filter);
                                }

                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, "Command - " + cmd);
                                }

                                // A failure here aborts the whole call, including any
                                // configurations not yet reached.
                                if (!fetchDBDetails(cmd, metricList))
                                {
                                    cmonLogger.monitorErrorLog(className, methodName, "Error in getting server details data");
                                    return false;
                                }
                                queryInfo.setExecuteOnce(false);
                                /* END - changes 2.0 */
                            }
                            else
                            {
                                if (queryExecuteIndex != -1 && queryInfo.isExecuteEveryTime())
                                {
                                    break;
                                }

                                if (queryInfo.isExecuteEveryTime())
                                {
                                    // Version 0 selects the first every-time query with no range
                                    // check, and version -123456789 selects none. For other
                                    // versions, maxVer 0 means no upper bound: with version 5,
                                    // minVer 3 is chosen and minVer 6 is skipped. Otherwise both
                                    // bounds apply inclusively, so the range 3..4 is passed over
                                    // and 3..5 is chosen.
                                    if (configProp.getVersion() == 0L)
                                    {
                                        queryExecuteIndex = j;
                                        break;
                                    }
                                    else if (configProp.getVersion() != -123456789L)
                                    {
                                        if (queryInfo.getMaxVer() == 0L)
                                        {
                                            if (configProp.getVersion() >= queryInfo.getMinVer())
                                            {
                                                queryExecuteIndex = j;
                                                break;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (configProp.getVersion() >= queryInfo.getMinVer() && configProp.getVersion() <= queryInfo.getMaxVer())
                                            {
                                                queryExecuteIndex = j;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, "queryExecuteIndex - " + queryExecuteIndex);
                    }

                    // When no every-time query was selected, nothing more runs for this
                    // configuration.
                    if (queryExecuteIndex != -1)
                    {
                        /* START - changes 2.0 */
                        MongoDBQueryInfo queryInfo = queryList[queryExecuteIndex];

                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, methodName, "Query Info - " + queryInfo);
                        }


                        if (queryInfo.isExecuteEveryTime())
                        {
                            // change 2.0: JSON changes
                            JObject filter = null;
                            BsonDocument cmd = null;
                            if (queryInfo.getFilter() != null && queryInfo.getFilter().Count() > 0)
                            {
                                // Unlike the execute-once path, the filter is picked by
                                // configProp's filter index, so that index must lie within this
                                // query's filter list.
                                filter = (JObject)queryInfo.getFilter()[configProp.getQueryFilterIdx()];
                            }
                            if (filter != null)
                            {
                                cmd = generateFilter(filter);
                            }
                            
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, "Filter - " + cmd);
                            }

                            // The database list is fetched only while configProp holds none, and a
                            // failed fetch aborts the call; a non-empty list is used as is.
                            if (configProp.getDatabaseArr().Count() <= 0 && !fetchListOfDatabases())
                            {
                                return false;
                            }

                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, "Database List - " + (configProp.getDatabaseArr() != null ? configProp.getDatabaseArr().ToString() : null));
                            }

                            if (configProp.getDatabaseArr() != null && configProp.getDatabaseArr().Count() > 0)
                            {
                                List<String> dbArr = configProp.getDatabaseArr();
                                for (int dbIndx = 0; dbIndx < dbArr.Count(); dbIndx++)
                                {
                                    List<BsonDocument> resultSet = null; // Change 2.0  mongodb 3.2 
                                    // An execAt of "collection" (any case) runs the predefined
                                    // query on each collection that fetchListOfCollection loads
                                    // for this database. Any other value runs it once against the
                                    // collection named by getQuery().
                                    if (queryInfo.getExecAt().Equals("collection", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // If the collection list cannot be loaded, only this
                                        // database is skipped; the call does not fail.
                                        if (fetchListOfCollection(dbArr[dbIndx]))
                                        {
                                            foreach (String col in configProp.getCollectionList())
                                            {
                                                resultSet = executeOnCollection(col, queryInfo.getPredefinedQuery(), cmd, dbArr[dbIndx]);
                                                // A null result has nothing to parse, and the
                                                // remaining databases and collections still run.
                                                if (resultSet != null)
                                                {
                                                    parseAndSetData(resultSet, metricList);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        resultSet = executeOnCollection(queryInfo.getQuery(), queryInfo.getPredefinedQuery(), cmd, dbArr[dbIndx]);
                                        if (resultSet != null)
                                        {
                                            parseAndSetData(resultSet, metricList);
                                        }
                                    }
                                }
                            }

                            /* END - changes 2.0 */

                        }
                    }
                }
				
				if (currVecMap != null && currVecMap.Count() > 0)
                {
                    return true;
                }
				
				return false;
            }
            catch (Exception exp)
            {
                // Any exception ends the cycle with false, even when some rows were already stored
                // in currVecMap.
                cmonLogger.monitorErrorLog(className, methodName, "Error in fetching data from collection and parsing the result");

                return false;
            }
        }

        /// <summary>
        /// this method will parse the result and set it into the map
        /// for each value of result set it will convert it into bson document and get the data for configured key
        /// </summary>
        /// <param name="resultSet">result documents</param>
        private void parseAndSetData(List<BsonDocument> resultSet, List<MongoDBMetricInfo> metricInfoArr)
        {
            // Each document in the list becomes one MongoDBDataModel row stored under its vector
            // key.
            string methodName = "parseAndSetData";
			
            try
            {
                // Starts at -1 and is incremented before use, so the first document is numbered 0;
                // the count restarts on each call.
                long doc_counter = -1;

                foreach (BsonDocument doc in resultSet)
                {
                    doc_counter++;

                    // soln 2
                    JToken ts = doc.GetElement("ts").ToString();
                    // The ts element is removed before JSON conversion and added back as an object
                    // whose $date member holds its text, minus the "ts=" prefix that
                    // BsonElement.ToString puts before the value. A document without ts makes
                    // GetElement throw, and the outer catch then ends parsing of the remaining
                    // documents.
                    doc.Remove("ts");
                    // Ordinary metric keys are read from this JSON copy. Command and execStats
                    // keys read the BSON doc, which by now no longer has ts.
                    JObject resDBObj = JObject.Parse(doc.ToJson(jsonWriterSettings)); // Real Document

                    // "ts" : Timestamp (1496132229, 27)
                    if (ts != null)
                    {
                        // "Timestamp(1496132229, 27)"
                        ts = ((ts.ToString()).Replace("ts=", ""));

                        JObject obj2 = new JObject();
                        obj2.Add("$date", ts);
                        resDBObj.Add("ts", obj2);
                    }

                    
                    // Each document gets its own model, holding this call's metric list so that
                    // printResult can apply each metric's publish flag and scaling.
                    MongoDBDataModel dataModel = new MongoDBDataModel(dbConfig.getDataSeperator(), cmonLogger, metricInfoArr, debugLevel);

                    foreach (MongoDBMetricInfo metricInfo in metricInfoArr)
                    {
                        // Starts as the whole document in JSON text, which is the value a
                        // MainResult key keeps.
                        Object data = resDBObj.ToString();
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, "resDBObj = " + resDBObj);
                    }

                    // LOOP START
                    String alternateVal = metricInfo.getAlternateValue();

                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName,
                            "Metric name - " + metricInfo.getDesc()
                            + ", Column - " + metricInfo.getKey()
                            + ", Destination id - " + metricInfo.getDestinationId());
                    }

                    // A metric with a key takes its value from the document, while one without a
                    // key is derived in the else branch.
                    if (metricInfo.getKey() != null && metricInfo.getKey().Length > 0)
                    {
                        // Ordinary keys are resolved through fetchDataFromJson; a lookup exception
                        // falls back to the metric's alternate value and the row is still built.
                        if ((!metricInfo.getKey().Equals(MongoDBConstants.MAIN_RESULT))
                            && (!metricInfo.getKey().Equals(MongoDBConstants.COMMAND))
                            && (!metricInfo.getKey().Equals(MongoDBConstants.PLAN)))
                        {
                            try
                            {
                              
                                data = fetchDataFromJson(resDBObj, metricInfo.getKey(), metricInfo);
                            }
                            catch (Exception exp)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + exp);
                                data = alternateVal;
                            }
                        }
                        else if ((metricInfo.getKey().Equals(MongoDBConstants.COMMAND))
                            || metricInfo.getKey().Equals(MongoDBConstants.PLAN))
                        {
                            // Command and execStats keys are read by fetchKeyData from the BSON
                            // document, with the same fallback to the alternate value on an
                            // exception.
                            try
                            {
                               
                                data = fetchKeyData(doc, metricInfo.getKey());
                            }
                            catch (Exception exp)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + exp);
                                data = alternateVal;
                            }

                        }


                        // Each transform takes the previous step's output, so changing their order
                        // changes the stored value. A null value skips every transform and uses
                        // the alternate value.
                        if (data != null)
                        {
                            data = excludeKey(data, metricInfo.getExcludeKey());

                            data = replacePattern(data, metricInfo.getReplaceFilter(), metricInfo.getReplacePattern());

                            data = mapKeyToValue(data.ToString(), metricInfo).ToString();

                            data = checkAndAppend(data.ToString(), metricInfo.getAppend());

                            data = replaceCharacters(data.ToString(), metricInfo.getReplaceBy());

                            data = checkMaxSize(data, metricInfo.getMaxSize());

                            data = encode(data.ToString(), metricInfo.getAlgorithm(), metricInfo.isEncode());
                            data = decode(data.ToString(), metricInfo.getAlgorithm(), metricInfo.isEncode());
                        }
                        else
                        {
                            data = alternateVal;
                        }


                    }
                    else
                    { 
                        // Keyless metrics pass to createMD5Id the value already stored at the
                        // getConvertToMD5ID destination, so that source metric must come earlier
                        // in the list. getDataByIndex gives "" for a negative index and null for
                        // one not yet set. A ServerName or TSEpochTimeDiff description (any case)
                        // then replaces the result with the value from configProp.
                        data = createMD5Id(dataModel.getDataByIndex(metricInfo.getConvertToMD5ID()), metricInfo);

                        if (metricInfo.getDesc().Equals(MongoDBConstants.SERVERNAME, StringComparison.CurrentCultureIgnoreCase))
                        {
                            data = configProp.getServerName();
                        }

                        if (metricInfo.getDesc().Equals(MongoDBConstants.TS_SINCE_EPOCH_TIME_DIFF, StringComparison.CurrentCultureIgnoreCase))
                        {
                            data = configProp.getTsSinceEpochTime().ToString();
                        }
                    }


                    // setData stores the alternate value instead when the text is empty or reads
                    // "null".
                    dataModel.setData(metricInfo.getDestinationId(), data.ToString(), alternateVal);
                    }

                    //Change 1.0
                    String key = generateVector(dbConfig.getVecColID(), dataModel);

                    // With a comma separator the document number is appended to the key, so
                    // documents with equal vector-column values stay distinct within one result
                    // list. For example, the third document gets vectorSeperater followed by 2.
                    if (dbConfig.getDataSeperator().Trim().Equals(","))
                    {
                        key += vectorSeperater + doc_counter;    
                    }

                    if (key != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, methodName, "Vector - "+key + ", Data - "+dataModel.printResult());
                        }

                        MongoDBDataModel chkDataModel;
                        // An existing key is overwritten, so the last document mapped to a key is
                        // the one kept.
                        if (currVecMap.TryGetValue(key, out chkDataModel))
                        {
                            currVecMap[key] = dataModel;
                        }
                        else
                        {
                            currVecMap.Add(key, dataModel);
                        }

                        // Only an exact single-space separator, untrimmed, records the key through
                        // updateSeqIDMap.
                        if (dbConfig.getDataSeperator().Equals(" "))
                        {
                            updateSeqIDMap(key);  //Change 1.0
                        }
                    }

                    /* LOOP END */
                }
            }
            catch (Exception exp)
            {
                // An error stops the rest of this result list; rows already stored stay in
                // currVecMap and the caller carries on.
                cmonLogger.monitorErrorLog(className, methodName, "Exception in parsing the result - "+exp);
            }
        }
    }
}
