/*
 * Builds a DBConfiguration for one database monitor from JSON. The JSON comes from one of two
 * places: the configuration text carried in the DBMonProperty, read by monConfigJsonParser, or a
 * shared file in the agent's sys folder, read by jsonParser, where settings sit under the monitor
 * type and then the stats type. Both paths read the same groups in the same order: connection
 * entries and timeouts, monitor-level flags and column lists, then each query with its
 * version-specific SQL and its metric column descriptions. Query text is URL-decoded, run through
 * checkAndReplacePSQuery for placeholder substitution, and URL-encoded again before storage. Parse
 * errors and missing required entries are reported with an error code through
 * DBMonitors.logErrorMsg and make the parser return null; a failure inside substitution is only
 * logged.
 */
using CyreRa.dbmonitors;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;

namespace CyreRa
{
    /// <summary>
    /// Built from the monitor's property object, logger, debug level and DBMonitors error sink. A
    /// caller then invokes one of the two public parse methods and gets back dbConfig or null.
    /// </summary>
    class DBJsonParser
    {
        /// <summary>
        /// The single result object, created by the constructor and filled by whichever parse
        /// method runs. Both methods write into and return this same instance, so a second parse
        /// call writes into the object the first call returned instead of starting from an empty
        /// one.
        /// </summary>
        private DBConfiguration dbConfig;
        private CmonLogger cmonLogger;
        private DBMonProperty dbProperty;
        /// <summary>
        /// Compared with CmonLogger level constants before each log call. A message is written only
        /// when debugLevel is at least the level the message is tagged with, so raising it turns on
        /// more messages.
        /// </summary>
        private int debugLevel;
        /// <summary>
        /// Receives the coded error messages (ERR_E110 and ERR_E378 to ERR_E381) that accompany
        /// each null return from the parse methods.
        /// </summary>
        private DBMonitors dBMonitors;

        /// <summary>
        /// Fixed tag passed as the first argument to every logger call from this class, together
        /// with a per-method name.
        /// </summary>
        private String className = "DBJsonParser";
        /// <summary>
        /// monType and statsType start empty and are replaced from dbProperty in the constructor.
        /// Besides tagging log lines, jsonParser uses them as the keys that select the monitor
        /// section and the stats section of the configuration file.
        /// </summary>
        private String monType = "";
        private String statsType = "";
        /// <summary>
        /// Stays null unless dbProperty carries a non-empty configuration request. Only
        /// monConfigJsonParser reads it.
        /// </summary>
        private String monConfigJson;

        /// <summary>
        /// Copies monType, statsType and the configuration request out of dbProperty once, so later
        /// changes behind those getters do not reach an existing parser. dbProperty itself is kept
        /// because the connection type, test-run value, extra parameters and row limit are read
        /// from it during parsing.
        /// </summary>
        public DBJsonParser(DBMonProperty dbProperty, CmonLogger cmonLogger, int debugLevel, DBMonitors dBMonitors)
        {
            this.dbProperty = dbProperty;
            // A null request and an empty one are treated alike and leave monConfigJson unset.
            if (dbProperty.getMonitorConfigRequest() != null && dbProperty.getMonitorConfigRequest().Length > 0)
            {
                this.monConfigJson = this.dbProperty.getMonitorConfigRequest();
            }
            this.dBMonitors = dBMonitors;
            this.cmonLogger = cmonLogger;
            this.monType = dbProperty.getMonType();
            this.statsType = dbProperty.getStatsType();
            this.debugLevel = debugLevel;
            // The empty configuration is created here, once per parser, rather than inside each
            // parse method, which is why both methods share it.
            this.dbConfig = new DBConfiguration();
        }

        /// <summary>
        /// Parses the monitor configuration sent with the request. Unlike jsonParser, every setting
        /// sits at the top level of the JSON object, with no monitor-type or stats-type nesting,
        /// and metric ColumnID values are shifted from one-based to zero-based. Returns dbConfig on
        /// success and null after reporting an error code otherwise.
        /// </summary>
        public DBConfiguration monConfigJsonParser()
        {
            String methodName = "monConfigJsonParser";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Method Called. monConfigJson = " + this.monConfigJson);
            }

            // Any exception below ends in the catch at the bottom, which reports ERR_E110 with the
            // exception message and returns null. Causes include malformed JSON, a token of the
            // wrong kind in one of the casts, and a failed integer or boolean conversion. dbConfig
            // still keeps whatever was set before the failure.
            try
            {
                // JObject.Parse throws, rather than returning, for text that is not valid JSON or
                // whose root is not an object, such as a top-level array. Key lookups that follow
                // ignore case using the current culture's rules.
                JObject json = JObject.Parse(this.monConfigJson);
                if (json == null)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Configuration file is not in JSON format");
                    dBMonitors.logErrorMsg("ERR_E378", "Monitor configuration json is not in JSON format");
                    return null;
                }

                // Connection entries, and the three timeout settings read with them, are taken
                // only when the connection key is present. Without that key the timeout keys are
                // ignored even if they exist in the request.
                if (json.GetValue(CyreRa.dbmonitors.DBConstants.CYRERA_CONNECTION_URL, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    JArray connURLmetadata = (JArray)json.GetValue(CyreRa.dbmonitors.DBConstants.CYRERA_CONNECTION_URL, StringComparison.CurrentCultureIgnoreCase);
                    // The numeric connection type from dbProperty acts as an index into this
                    // array, so the array must hold more entries than that number. For example,
                    // type 1 needs at least two entries. A shorter array is reported as ERR_E381
                    // and null is returned before any other setting is read. A type that does not
                    // convert to an integer throws into the catch instead.
                    if (connURLmetadata.Count > Convert.ToInt32(this.dbProperty.getConnectionType()))
                    {
                        // Every entry is stored, not only the one the connection type points at.
                        // Each is keyed in dbConfig by its position in the array.
                        for (int connindex = 0; connindex < connURLmetadata.Count; connindex++)
                        {
                            JObject tempConnMetaData = (JObject)connURLmetadata[connindex];
                            DBConnectionConfig conConfigObj = new DBConnectionConfig();
                            if (tempConnMetaData != null)
                            {
                                // Each entry holds its URL under a key equal to its own array
                                // position as text. The first object needs the key "0", the third
                                // the key "2". An entry without that key yields a null token, and
                                // ToString on it throws into the catch, so the whole parse returns
                                // null.
                                conConfigObj.setConnUrl((tempConnMetaData.GetValue(connindex + "")).ToString());
                                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "connection string is == " + conConfigObj.getConnUrl());
                                }

                                // Driver is optional. When it is absent, setDriver is not called
                                // and the DBConnectionConfig keeps whatever driver it was
                                // constructed with.
                                if (tempConnMetaData.GetValue("Driver", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    conConfigObj.setDriver((tempConnMetaData.GetValue("Driver", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                //Set Connection URL in DB Configuration
                                dbConfig.setConnUrlMap(connindex, conConfigObj);
                            }
                        }
                    }
                    else
                    {
                        dBMonitors.logErrorMsg("ERR_E381", "Connection information object for authentication type - " + this.dbProperty.getConnectionType() + " is null.");
                        return null;
                    }

                    if (json.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        // The value is converted through its text, so a JSON number 5 and a string
                        // "5" both give 5. A fractional or non-numeric value throws.
                        dbConfig.setQueryTimeoutIntervalDiff(Convert.ToInt32((json.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase)).ToString()));
                    }

                    if (json.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        dbConfig.setLockTimeoutIntervalDiff(Convert.ToInt32((json.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase)).ToString()));
                    }

                    if (json.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        // LockTimeOutKey is kept as raw text, unlike the two interval differences
                        // beside it, which must be integers.
                        dbConfig.setLockTimeout((json.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase)).ToString());
                    }
                }

                // From here on, settings are read whether or not the connection key was present.
                if (json.GetValue("DataSeperator", StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // The separator is compared with a single space when metrics are parsed, to
                    // decide whether NaN placeholder text is built. The whole document is already
                    // parsed, so this value applies even if Queries appears before DataSeperator
                    // in the JSON text.
                    dbConfig.setDataSeperator((json.GetValue("DataSeperator", StringComparison.CurrentCultureIgnoreCase)).ToString());
                }

                if (json.GetValue("PrevMap", StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // PrevMap is converted from the token directly, while the flags below are
                    // converted from the token's text.
                    dbConfig.setCreatePrevMap(Convert.ToBoolean(json.GetValue("PrevMap", StringComparison.CurrentCultureIgnoreCase)));
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.CUMULATIVE, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // Convert.ToBoolean on text accepts true or false in any letter case. A JSON
                    // true becomes "True" through ToString and passes, while 1 or "yes" throws.
                    dbConfig.setCumulative(Convert.ToBoolean((json.GetValue(CyreRa.dbmonitors.DBConstants.CUMULATIVE, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.FETCH_ROW_WISW_DATA, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    dbConfig.setFetchRowWiseData(Convert.ToBoolean((json.GetValue(CyreRa.dbmonitors.DBConstants.FETCH_ROW_WISW_DATA, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.KEYCOLUMN, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // Every element of the key column array is handed to setKeyColumn in array
                    // order. An element that is not an integer throws and ends the parse.
                    JArray keyColumnArr = (JArray)json.GetValue(CyreRa.dbmonitors.DBConstants.KEYCOLUMN, StringComparison.CurrentCultureIgnoreCase);

                    for (int c = 0; c < keyColumnArr.Count; ++c)
                    {
                        dbConfig.setKeyColumn(Convert.ToInt32((keyColumnArr[c]).ToString()));
                    }

                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.VALIDATE_COLUMN, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // A single validate column number, unlike the key columns, which come as an
                    // array.
                    dbConfig.setValidateColumnl(Convert.ToInt32((json.GetValue(CyreRa.dbmonitors.DBConstants.VALIDATE_COLUMN, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.COMPARE, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    dbConfig.setCompare((json.GetValue(CyreRa.dbmonitors.DBConstants.COMPARE, StringComparison.CurrentCultureIgnoreCase)).ToString());
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.IS_FIRST_TIME, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    dbConfig.setFirstTime(Convert.ToBoolean((json.GetValue(CyreRa.dbmonitors.DBConstants.IS_FIRST_TIME, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                }

                if (json.GetValue(CyreRa.dbmonitors.DBConstants.EXECUTE_MULTIPLE_QUERY, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    dbConfig.setExecuteMultipleQuery(Convert.ToBoolean((json.GetValue(CyreRa.dbmonitors.DBConstants.EXECUTE_MULTIPLE_QUERY, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                }
                
                // Vector column IDs are passed on exactly as written. The one-based shift applied
                // later to metric ColumnID values does not apply here.
                if (json.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    JArray vectorColArr = (JArray)json.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);

                    for (int c = 0; c < vectorColArr.Count; ++c)
                    {
                        this.dbConfig.addVectorColID(Convert.ToInt32((vectorColArr[c]).ToString()));
                    }
                }

                // Each element of Queries becomes one DBQueryConfiguration. It is added to
                // dbConfig in array order once its metrics are parsed. An element that is not a
                // JSON object fails the cast and ends the parse.
                if (json.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "Parsing Queries.");
                    }

                    JArray queryArraymetadata = (JArray)json.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase);
                    for (int queryindex = 0; queryindex < queryArraymetadata.Count; queryindex++)
                    {
                        JObject tempQueryMetaData = (JObject)queryArraymetadata[queryindex];
                        DBQueryConfiguration queryConfigObj = new DBQueryConfiguration();
                        // A query element without a Query object still yields a
                        // DBQueryConfiguration, one that holds only metrics and no version
                        // entries.
                        if (tempQueryMetaData.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            JObject tempQuMD = (JObject)tempQueryMetaData.GetValue("Query", StringComparison.CurrentCultureIgnoreCase);

                            if (tempQuMD.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                // QueryExecIndex is passed to dbConfig itself, not to the query
                                // object. Every query that gives one makes another call on the
                                // same shared configuration.
                                dbConfig.setQueryExecIdx(Convert.ToInt32((tempQuMD.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase))));
                            }

                            if (tempQuMD.GetValue("Version", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JArray verionArr = (JArray)tempQuMD.GetValue("Version", StringComparison.CurrentCultureIgnoreCase);
                                // Each version object yields one DBVersionInfo, attached to the
                                // query in array order. The min and max bounds are kept as text
                                // and not compared or validated here.
                                for (int versionIdx = 0; versionIdx < verionArr.Count; versionIdx++)
                                {
                                    //version wise query parsing
                                    DBVersionInfo versionInfo = new DBVersionInfo();
                                    JObject verObject = (JObject)verionArr[versionIdx];
                                    if (verObject.GetValue("min", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionInfo.setMinVer(((JToken)verObject.GetValue("min", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                    }
                                    if (verObject.GetValue("max", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionInfo.setMaxVer(((JToken)verObject.GetValue("max", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                    }
                                    if (verObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // The query is URL-decoded, its placeholders are
                                        // substituted, and it is URL-encoded again, so the stored
                                        // query is in encoded form. Decoding turns '+' into a
                                        // space, so a literal plus sign must be written %2B. For
                                        // example, SELECT+1%2B2 decodes to SELECT 1+2 and is
                                        // stored as SELECT+1%2b2. Substituted values are encoded
                                        // along with the rest of the text.
                                        String tempQuery = checkAndReplacePSQuery(HttpUtility.UrlDecode(verObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString()));
                                        versionInfo.setQuery(HttpUtility.UrlEncode(tempQuery));
                                    }

                                    if (verObject.GetValue(CyreRa.dbmonitors.DBConstants.FIRST_TIME_QUERY, StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // The first-time query goes through the same decode,
                                        // substitute and re-encode sequence as the main query,
                                        // with the same dbProperty values.
                                        String firstTimeQueryStr = checkAndReplacePSQuery(HttpUtility.UrlDecode(verObject.GetValue(CyreRa.dbmonitors.DBConstants.FIRST_TIME_QUERY, StringComparison.CurrentCultureIgnoreCase).ToString()));

                                        versionInfo.setFirstTimeQuery(HttpUtility.UrlEncode(firstTimeQueryStr));
                                    }

                                    if (verObject.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // The three execution flags are each optional and
                                        // converted from the token directly. An absent key leaves
                                        // the DBVersionInfo default untouched.
                                        versionInfo.setExecuteOnce(Convert.ToBoolean(verObject.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase)));
                                    }
                                    if (verObject.GetValue("DatabaseQuery", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionInfo.setDatabaseQuery(Convert.ToBoolean(verObject.GetValue("DatabaseQuery", StringComparison.CurrentCultureIgnoreCase)));
                                    }
                                    if (verObject.GetValue("ExecuteEveryTime", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionInfo.setExecuteEveryTime(Convert.ToBoolean(verObject.GetValue("ExecuteEveryTime", StringComparison.CurrentCultureIgnoreCase)));
                                    }
                                    if (verObject.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // At version level ReplaceBy is a single value stored as
                                        // text. At metric level it is an array.
                                        versionInfo.setReplaceBy((verObject.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                    }

                                    //Check if multiple queries mapping is present for particular version
                                    if (verObject.GetValue(CyreRa.dbmonitors.DBConstants.MULTIPLE_QUERIES, StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // Each element of the multiple-queries array is added as
                                        // text, in order. These elements do not get the URL
                                        // decoding or placeholder substitution applied to Query
                                        // and the first-time query.
                                        JArray multipleqrs = (JArray)verObject.GetValue(CyreRa.dbmonitors.DBConstants.MULTIPLE_QUERIES, StringComparison.CurrentCultureIgnoreCase);

                                        for (int idx = 0; idx < multipleqrs.Count; ++idx)
                                        {
                                            versionInfo.setMultpleQueryList((multipleqrs[idx]).ToString());
                                        }
                                    }

                                    if (debugLevel >= CmonLogger.DEV_LEVEL)
                                    {
                                        // Logged only at DEV_LEVEL and above, after all of this
                                        // version's keys are read and before it is attached to the
                                        // query.
                                        cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Version Info - " + versionInfo.ToString());
                                    }

                                    queryConfigObj.AddVerionWiseQueryInfo(versionInfo);
                                }
                            }
                        }

                        //parsing the metrics
                        StringBuilder nanValueStrBldr = new StringBuilder();
                        // The NaN placeholder text and its count start from zero for each query,
                        // so they reflect only the metrics of the query being parsed.
                        int NANValueNameCount = 0;
                        if (tempQueryMetaData.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            JArray colMetaData = (JArray)tempQueryMetaData.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase);
                            for (int colMDindex = 0; colMDindex < colMetaData.Count; colMDindex++)
                            {
                                // Both IDs default to -1 when their key is absent.
                                int innerColId = -1, innerDestId = -1;
                                JObject tempColMD = (JObject)colMetaData[colMDindex];

                                if (tempColMD.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    innerColId = Convert.ToInt32((tempColMD.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase)));
                                }

                                if (tempColMD.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    innerDestId = Convert.ToInt32((tempColMD.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase)));
                                }

                                // ColumnID is one-based in the request and becomes a zero-based
                                // index here, so 1 becomes 0 and 4 becomes 3. A given 0 stays 0,
                                // so 0 and 1 both reach DBMetricInfo as 0. Negative values,
                                // including the -1 default, pass unchanged. jsonParser does not
                                // apply this shift.
                                if (innerColId >= 1)
                                {
                                    innerColId -= 1;
                                }

                                DBMetricInfo metricMetaDataObj = new DBMetricInfo(innerColId, innerDestId);

                                if (tempColMD.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    // The multiplier is read from the key spelled MultipleBy and
                                    // passed to setMultiplyBy. Like DivideBy below, it goes
                                    // through integer conversion.
                                    metricMetaDataObj.setMultiplyBy(Convert.ToInt32((tempColMD.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase))));
                                }

                                if (tempColMD.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setDivideBy(Convert.ToInt32((tempColMD.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase))));
                                }

                                if (tempColMD.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setFormula((tempColMD.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                if (tempColMD.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setDataType((tempColMD.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                // ColumnKey, like PrefixAppend further down, is looked up with
                                // exact letter case, unlike the other metric keys. A key written
                                // columnkey or COLUMNKEY is not picked up.
                                if (tempColMD.GetValue("ColumnKey") != null)
                                {
                                    metricMetaDataObj.setColKey((tempColMD.GetValue("ColumnKey")).ToString());
                                }

                                // Whether this metric counts as published decides, together with
                                // the separator, whether it adds to the NaN placeholder text
                                // below.
                                if (tempColMD.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setPublishMetric(Convert.ToBoolean((tempColMD.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase))));
                                }

                                if (tempColMD.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setDescription((tempColMD.GetValue("Description", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                if (tempColMD.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setMaxSize(Convert.ToInt32((tempColMD.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase))));
                                }

                                if (tempColMD.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setEncode(Convert.ToBoolean((tempColMD.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase))));
                                }

                                if (tempColMD.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    // AlternateValue is also the text that goes into the NaN
                                    // placeholder line assembled after this metric's other
                                    // settings are read.
                                    metricMetaDataObj.setAlternateVal((tempColMD.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                if (tempColMD.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setGraphType((tempColMD.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                }

                                if (tempColMD.GetValue("ConvertToHashCode", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setConvertToHashCode(Convert.ToBoolean((tempColMD.GetValue("ConvertToHashCode", StringComparison.CurrentCultureIgnoreCase))));
                                }
                                if (tempColMD.GetValue("ConvertToMD5", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setConvertToMD5(Convert.ToBoolean((tempColMD.GetValue("ConvertToMD5", StringComparison.CurrentCultureIgnoreCase))));
                                }
                                if (tempColMD.GetValue("hashCodeIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    // Both index values, this one and convertToMD5Id below, must
                                    // be integers. An absent key leaves the DBMetricInfo default
                                    // in place.
                                    metricMetaDataObj.setHashCodeIndex(Convert.ToInt32((tempColMD.GetValue("hashCodeIndex", StringComparison.CurrentCultureIgnoreCase))));
                                }
                                if (tempColMD.GetValue("convertToMD5Id", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setConvertToMD5Id(Convert.ToInt32((tempColMD.GetValue("convertToMD5Id", StringComparison.CurrentCultureIgnoreCase))));
                                }
                                if (tempColMD.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JArray derivedMetricIDs = (JArray)tempColMD.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase);

                                    // One setDerivedMetricID call is made per array element, in
                                    // array order.
                                    for (int c = 0; c < derivedMetricIDs.Count; ++c)
                                    {
                                        metricMetaDataObj.setDerivedMetricID(Convert.ToInt32((derivedMetricIDs[c]).ToString()));
                                    }
                                }
                                if (tempColMD.GetValue("PrefixAppend") != null)
                                {
                                    metricMetaDataObj.setPrefixAppend((tempColMD.GetValue("PrefixAppend")).ToString());
                                }
                                if (tempColMD.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    // At metric level ReplaceBy must be an array, and each element
                                    // is added as text. A single string here fails the JArray cast
                                    // and ends the parse.
                                    JArray replacebyArr = (JArray)tempColMD.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase);

                                    for (int c = 0; c < replacebyArr.Count; ++c)
                                    {
                                        metricMetaDataObj.setReplaceBy((replacebyArr[c]).ToString());
                                    }
                                }
                                if (tempColMD.GetValue("SkipVal", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JArray vectorColArr = (JArray)tempColMD.GetValue("SkipVal", StringComparison.CurrentCultureIgnoreCase);

                                    // Each skip value is added as text, so a JSON number 0 is
                                    // stored as "0".
                                    for (int skipIdx = 0; skipIdx < vectorColArr.Count; ++skipIdx)
                                    {
                                        metricMetaDataObj.setSkipVal((vectorColArr[skipIdx]).ToString());
                                    }
                                }
                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JArray digestValues = (JArray)tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase);
                                    // Digest entries are added as text, one call per element, in
                                    // array order.
                                    for (int c = 0; c < digestValues.Count; ++c)
                                    {
                                        metricMetaDataObj.setDigestArr((digestValues[c]).ToString());
                                    }
                                }
                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setConvertDigest(Convert.ToBoolean((tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                                }
                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setReplDigestChar(tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase).ToString());
                                }

                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    // The decode flag and the HTML-decode flag are separate
                                    // settings. Each is read only when its own key is present.
                                    metricMetaDataObj.setDecode(Convert.ToBoolean(tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase).ToString()));
                                }
                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    metricMetaDataObj.setHtmlDecode(Convert.ToBoolean((tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                                }

                                if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.MAPPING_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JObject mappingList = (JObject)tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.MAPPING_LIST, StringComparison.CurrentCultureIgnoreCase);
                                    // Each property of the mapping object is copied as a name and
                                    // text pair. The names are collected into a list first, and
                                    // each value is fetched again by that exact name. A nested
                                    // object or array value is stored as its JSON text.
                                    foreach (string strKey in mappingList.Properties().Select(p => p.Name).ToList())
                                    {
                                        metricMetaDataObj.setMappingMap(strKey, (mappingList.GetValue(strKey)).ToString());
                                    }
                                }
                                // When the data separator is a single space and the metric is
                                // published, its alternate value plus a trailing space is appended
                                // and the count rises. For example, two published metrics with
                                // alternate values NaN and 0 give count 2 and the text "NaN 0 ".
                                // Unpublished metrics add nothing.
                                if (dbConfig.getDataSeperator().Equals(" ") && metricMetaDataObj.getPublishMetric())
                                {
                                    nanValueStrBldr.Append(metricMetaDataObj.getAlternateVal()).Append(" ");
                                    NANValueNameCount++;
                                }

                                if (debugLevel >= CmonLogger.DEV_LEVEL)
                                {
                                    // Logged only at DEV_LEVEL and above, once every key of the
                                    // metric has been applied.
                                    cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Metric Info - " + metricMetaDataObj.ToString());
                                }

                                // Metrics are attached in the order they appear in the Metrics
                                // array.
                                queryConfigObj.AddMetricMetaData(metricMetaDataObj);
                            }
                        }

                        //Set NANValue properties of DBConfiguration if Datasepearator is blank
                        dbConfig.setNanValueCount(NANValueNameCount);
                        // These setters run after every query with that query's own totals. A
                        // query without Metrics, or one without published metrics under a space
                        // separator, passes 0 and an empty string.
                        dbConfig.setNaNValue(nanValueStrBldr.ToString());
                        // The query is added even when it had neither a Query object nor Metrics.
                        dbConfig.addQueryConfiguration(queryConfigObj);
                    } //Query parsing completed
                }             

                // Reached only when nothing threw and, if a connection array was present, it was
                // long enough for the connection type.
                return dbConfig;
            }
            catch (Exception exp)
            {
                // The stack trace goes to the monitor log, while only the exception message is
                // passed on with ERR_E110.
                cmonLogger.monitorStackTraceLog(className, methodName, monType, statsType, "Exception in parsing monConfigJSON.", exp);
                dBMonitors.logErrorMsg("ERR_E110", exp.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the shared configuration file, selects the object named by monType, then inside it
        /// the object named by statsType, and parses it the way monConfigJsonParser parses the
        /// request. There are three differences: a server name list is read from the file's top
        /// level, the connection array sits on the monitor object under the literal key
        /// CONNECTION_URL, and metric ColumnID values are stored without the one-based shift.
        /// </summary>
        public DBConfiguration jsonParser()
        {
            String methodName = "jsonParser";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Method Called.");
            }

            String filePath = null;
            try
            {
                // The file is looked for in a sys folder beside the folder holding this assembly.
                // For example, an assembly at <root>/bin/x.dll gives <root>/sys/ followed by the
                // configured file name. The result depends on where the assembly is loaded from,
                // not on the current working directory.
                filePath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(DBJsonParser).Assembly.Location))
                    + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + CyreRa.dbmonitors.DBConstants.DB_CONFIGURATION_FILE;

                // The whole file is read and parsed again on every call. Nothing from a previous
                // call is cached in this class.
                JObject json = JObject.Parse(File.ReadAllText(filePath));

                if (json == null)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Configuration file at " + filePath + " is not in JSON format");
                    dBMonitors.logErrorMsg("ERR_E378", "DB Configuration file at " + filePath + " is not in JSON format");
                    return null;
                }

                // Server names are taken before the monitor section is checked, so they are set on
                // dbConfig even when the method later returns null for a missing monitor or stats
                // entry.
                if (json.GetValue(CyreRa.dbmonitors.DBConstants.SERVERNAME_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    JArray servernameList = (JArray)json.GetValue(CyreRa.dbmonitors.DBConstants.SERVERNAME_LIST, StringComparison.CurrentCultureIgnoreCase);
                    for (int p = 0; p < servernameList.Count; ++p)
                    {
                        dbConfig.setServernameList((servernameList[p]).ToString());
                    }
                }
                // The monitor section is matched against monType ignoring case. If none matches,
                // the else branch at the end reports ERR_E380 and returns null.
                if (json.GetValue(monType, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    JObject dbMonObj = (JObject)json.GetValue(monType, StringComparison.CurrentCultureIgnoreCase);

                    // Connection entries and timeouts live on the monitor object, so every stats
                    // type under one monitor shares them.
                    if (dbMonObj.GetValue("CONNECTION_URL", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        JArray connURLmetadata = (JArray)dbMonObj.GetValue("CONNECTION_URL", StringComparison.CurrentCultureIgnoreCase);
                        // As in monConfigJsonParser, the array must have more entries than the
                        // numeric connection type, or ERR_E381 is reported and null returned.
                        if (connURLmetadata.Count > Convert.ToInt32(this.dbProperty.getConnectionType()))
                        {
                            for (int connindex = 0; connindex < connURLmetadata.Count; connindex++)
                            {
                                JObject tempConnMetaData = (JObject)connURLmetadata[connindex];
                                DBConnectionConfig conConfigObj = new DBConnectionConfig();
                                if (tempConnMetaData != null)
                                {
                                    // URL keys are the entry's array position as text: "0" for the
                                    // first entry, "1" for the second, and so on. A missing key
                                    // throws into the general catch.
                                    conConfigObj.setConnUrl((tempConnMetaData.GetValue(connindex + "")).ToString());
                                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "connection string is == " + conConfigObj.getConnUrl());
                                    }

                                    if (tempConnMetaData.GetValue("Driver", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        conConfigObj.setDriver((tempConnMetaData.GetValue("Driver", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                    }

                                    //Set Connection URL in DB Configuration
                                    dbConfig.setConnUrlMap(connindex, conConfigObj);
                                }
                            }
                        }
                        else
                        {
                            dBMonitors.logErrorMsg("ERR_E381", "Connection information object for authentication type - " + this.dbProperty.getConnectionType() + " is null.");
                            return null;
                        }

                        // The three timeout settings are read only inside the CONNECTION_URL
                        // branch. A monitor section without connection entries ignores them.
                        if (dbMonObj.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setQueryTimeoutIntervalDiff(Convert.ToInt32((dbMonObj.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        if (dbMonObj.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setLockTimeoutIntervalDiff(Convert.ToInt32((dbMonObj.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        if (dbMonObj.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setLockTimeout((dbMonObj.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase)).ToString());
                        }
                    }

                    // Every remaining setting comes from the object named by statsType inside the
                    // monitor section, looked up ignoring case. The else branch below handles a
                    // stats type with no section.
                    if (dbMonObj.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        JObject monTypeObj = (JObject)dbMonObj.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase);

                        if (monTypeObj.GetValue("DataSeperator", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            // The separator chosen here decides, for this stats type's metrics,
                            // whether NaN placeholder text is built.
                            dbConfig.setDataSeperator((monTypeObj.GetValue("DataSeperator", StringComparison.CurrentCultureIgnoreCase)).ToString());
                        }

                        if (monTypeObj.GetValue("PrevMap", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setCreatePrevMap(Convert.ToBoolean(monTypeObj.GetValue("PrevMap", StringComparison.CurrentCultureIgnoreCase)));
                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.CUMULATIVE, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setCumulative(Convert.ToBoolean((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.CUMULATIVE, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.FETCH_ROW_WISW_DATA, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setFetchRowWiseData(Convert.ToBoolean((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.FETCH_ROW_WISW_DATA, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        // Key columns, like vector column IDs below, go in one call per array
                        // element, in order.
                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.KEYCOLUMN, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            JArray keyColumnArr = (JArray)monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.KEYCOLUMN, StringComparison.CurrentCultureIgnoreCase);

                            for (int c = 0; c < keyColumnArr.Count; ++c)
                            {
                                dbConfig.setKeyColumn(Convert.ToInt32((keyColumnArr[c]).ToString()));
                            }

                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.VALIDATE_COLUMN, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setValidateColumnl(Convert.ToInt32((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.VALIDATE_COLUMN, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.COMPARE, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setCompare((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.COMPARE, StringComparison.CurrentCultureIgnoreCase)).ToString());
                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.IS_FIRST_TIME, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setFirstTime(Convert.ToBoolean((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.IS_FIRST_TIME, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }

                        if (monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.EXECUTE_MULTIPLE_QUERY, StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            dbConfig.setExecuteMultipleQuery(Convert.ToBoolean((monTypeObj.GetValue(CyreRa.dbmonitors.DBConstants.EXECUTE_MULTIPLE_QUERY, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                        }
                        
                        if (monTypeObj.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            JArray vectorColArr = (JArray)monTypeObj.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);

                            for (int c = 0; c < vectorColArr.Count; ++c)
                            {
                                this.dbConfig.addVectorColID(Convert.ToInt32((vectorColArr[c]).ToString()));
                            }
                        }

                        // Each query element becomes one DBQueryConfiguration, added to dbConfig
                        // after its metrics are parsed. A non-object element fails the cast and
                        // ends the parse.
                        if (monTypeObj.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "Parsing Queries.");
                            }

                            JArray queryArraymetadata = (JArray)monTypeObj.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase);
                            for (int queryindex = 0; queryindex < queryArraymetadata.Count; queryindex++)
                            {
                                JObject tempQueryMetaData = (JObject)queryArraymetadata[queryindex];
                                DBQueryConfiguration queryConfigObj = new DBQueryConfiguration();
                                if (tempQueryMetaData.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JObject tempQuMD = (JObject)tempQueryMetaData.GetValue("Query", StringComparison.CurrentCultureIgnoreCase);

                                    if (tempQuMD.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        // As in monConfigJsonParser, QueryExecIndex is set on
                                        // dbConfig, not on the query.
                                        dbConfig.setQueryExecIdx(Convert.ToInt32((tempQuMD.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase))));
                                    }

                                    if (tempQuMD.GetValue("Version", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        JArray verionArr = (JArray)tempQuMD.GetValue("Version", StringComparison.CurrentCultureIgnoreCase);
                                        // One DBVersionInfo is built per version object, with min
                                        // and max kept as text.
                                        for (int versionIdx = 0; versionIdx < verionArr.Count; versionIdx++)
                                        {
                                            //version wise query parsing
                                            DBVersionInfo versionInfo = new DBVersionInfo();
                                            JObject verObject = (JObject)verionArr[versionIdx];
                                            if (verObject.GetValue("min", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionInfo.setMinVer(((JToken)verObject.GetValue("min", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                            }
                                            if (verObject.GetValue("max", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionInfo.setMaxVer(((JToken)verObject.GetValue("max", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                            }
                                            if (verObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                // Decoded, substituted and re-encoded exactly as in
                                                // monConfigJsonParser, using the same dbProperty
                                                // values, so a file query can hold the same
                                                // placeholders as a request query.
                                                String tempQuery = checkAndReplacePSQuery(HttpUtility.UrlDecode(verObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString()));
                                                versionInfo.setQuery(HttpUtility.UrlEncode(tempQuery));
                                            }

                                            if (verObject.GetValue(CyreRa.dbmonitors.DBConstants.FIRST_TIME_QUERY, StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                String firstTimeQueryStr = checkAndReplacePSQuery(HttpUtility.UrlDecode(verObject.GetValue(CyreRa.dbmonitors.DBConstants.FIRST_TIME_QUERY, StringComparison.CurrentCultureIgnoreCase).ToString()));

                                                versionInfo.setFirstTimeQuery(HttpUtility.UrlEncode(firstTimeQueryStr));
                                            }


                                            if (verObject.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionInfo.setExecuteOnce(Convert.ToBoolean(verObject.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase)));
                                            }
                                            if (verObject.GetValue("DatabaseQuery", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionInfo.setDatabaseQuery(Convert.ToBoolean(verObject.GetValue("DatabaseQuery", StringComparison.CurrentCultureIgnoreCase)));
                                            }
                                            if (verObject.GetValue("ExecuteEveryTime", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionInfo.setExecuteEveryTime(Convert.ToBoolean(verObject.GetValue("ExecuteEveryTime", StringComparison.CurrentCultureIgnoreCase)));
                                            }
                                            if (verObject.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                // The version-level ReplaceBy token is stored as
                                                // text. An array here would be stored as its JSON
                                                // text.
                                                versionInfo.setReplaceBy(verObject.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            //Check if multiple queries mapping is present for particular version
                                            if (verObject.GetValue(CyreRa.dbmonitors.DBConstants.MULTIPLE_QUERIES, StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                JArray multipleqrs = (JArray)verObject.GetValue(CyreRa.dbmonitors.DBConstants.MULTIPLE_QUERIES, StringComparison.CurrentCultureIgnoreCase);

                                                for (int idx = 0; idx < multipleqrs.Count; ++idx)
                                                {
                                                    // Multiple-query entries are stored as written, with
                                                    // no decoding or substitution.
                                                    versionInfo.setMultpleQueryList((multipleqrs[idx]).ToString());
                                                }
                                            }


                                            if (debugLevel >= CmonLogger.DEV_LEVEL)
                                            {
                                                cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Version Info - " + versionInfo.ToString());
                                            }

                                            queryConfigObj.AddVerionWiseQueryInfo(versionInfo);
                                        }
                                    }
                                }

                                //parsing the metrics
                                StringBuilder nanValueStrBldr = new StringBuilder();
                                int NANValueNameCount = 0;
                                if (tempQueryMetaData.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JArray colMetaData = (JArray)tempQueryMetaData.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase);
                                    for (int colMDindex = 0; colMDindex < colMetaData.Count; colMDindex++)
                                    {
                                        // Both IDs default to -1. ColumnID is passed on as
                                        // written, so a file value of 3 reaches DBMetricInfo as 3,
                                        // while the same value in a request becomes 2.
                                        int tmpColID = -1, tmpDestID = -1;
                                        JObject tempColMD = (JObject)colMetaData[colMDindex];

                                        if (tempColMD.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            tmpColID =  Convert.ToInt32((tempColMD.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase)));
                                        }

                                        if (tempColMD.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            tmpDestID = Convert.ToInt32((tempColMD.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase)));
                                        }

                                        DBMetricInfo metricMetaDataObj = new DBMetricInfo(tmpColID, tmpDestID);

                                        if (tempColMD.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setMultiplyBy(Convert.ToInt32((tempColMD.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase))));
                                        }

                                        if (tempColMD.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setDivideBy(Convert.ToInt32((tempColMD.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase))));
                                        }

                                        if (tempColMD.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setFormula((tempColMD.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                        }

                                        if (tempColMD.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setDataType((tempColMD.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                        }

                                        // Exact-case lookup, as for PrefixAppend below: only the
                                        // spelling ColumnKey is found.
                                        if (tempColMD.GetValue("ColumnKey") != null)
                                        {
                                            metricMetaDataObj.setColKey((tempColMD.GetValue("ColumnKey")).ToString());
                                        }

                                        if (tempColMD.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setPublishMetric(Convert.ToBoolean((tempColMD.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase))));
                                        }

                                        if (tempColMD.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setDescription((tempColMD.GetValue("Description", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                        }

                                        if (tempColMD.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setMaxSize(Convert.ToInt32((tempColMD.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase))));
                                        }

                                        if (tempColMD.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setEncode(Convert.ToBoolean((tempColMD.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase))));
                                        }

                                        if (tempColMD.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setAlternateVal((tempColMD.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                        }

                                        if (tempColMD.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setGraphType((tempColMD.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase)).ToString());
                                        }

                                        if (tempColMD.GetValue("ConvertToHashCode", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setConvertToHashCode(Convert.ToBoolean((tempColMD.GetValue("ConvertToHashCode", StringComparison.CurrentCultureIgnoreCase))));
                                        }
                                        if (tempColMD.GetValue("ConvertToMD5", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setConvertToMD5(Convert.ToBoolean((tempColMD.GetValue("ConvertToMD5", StringComparison.CurrentCultureIgnoreCase))));
                                        }
                                        if (tempColMD.GetValue("hashCodeIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setHashCodeIndex(Convert.ToInt32((tempColMD.GetValue("hashCodeIndex", StringComparison.CurrentCultureIgnoreCase))));
                                        }
                                        if (tempColMD.GetValue("convertToMD5Id", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setConvertToMD5Id(Convert.ToInt32((tempColMD.GetValue("convertToMD5Id", StringComparison.CurrentCultureIgnoreCase))));
                                        }
                                        if (tempColMD.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            JArray derivedMetricIDs = (JArray)tempColMD.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase);

                                            for (int c = 0; c < derivedMetricIDs.Count; ++c)
                                            {
                                                metricMetaDataObj.setDerivedMetricID(Convert.ToInt32((derivedMetricIDs[c]).ToString()));
                                            }
                                        }
                                        if (tempColMD.GetValue("PrefixAppend") != null)
                                        {
                                            metricMetaDataObj.setPrefixAppend((tempColMD.GetValue("PrefixAppend")).ToString());
                                        }
                                        if (tempColMD.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            // ReplaceBy at metric level must be an array of
                                            // values, each added as text.
                                            JArray replacebyArr = (JArray)tempColMD.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase);

                                            for (int c = 0; c < replacebyArr.Count; ++c)
                                            {
                                                metricMetaDataObj.setReplaceBy((replacebyArr[c]).ToString());
                                            }
                                        }
                                        if (tempColMD.GetValue("SkipVal", StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            JArray vectorColArr = (JArray)tempColMD.GetValue("SkipVal", StringComparison.CurrentCultureIgnoreCase);

                                            for (int skipIdx = 0; skipIdx < vectorColArr.Count; ++skipIdx)
                                            {
                                                metricMetaDataObj.setSkipVal((vectorColArr[skipIdx]).ToString());
                                            }
                                        }
                                        if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            JArray digestValues = (JArray)tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase);
                                            for (int c = 0; c < digestValues.Count; ++c)
                                            {
                                                metricMetaDataObj.setDigestArr((digestValues[c]).ToString());
                                            }
                                        }
                                         if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setConvertDigest(Convert.ToBoolean((tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                                        }
                                        if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setReplDigestChar(tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase).ToString());
                                        }                                    
                                        if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setDecode(Convert.ToBoolean(tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase).ToString()));
                                        }
                                        if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            metricMetaDataObj.setHtmlDecode(Convert.ToBoolean((tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase)).ToString()));
                                        }

                                        if (tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.MAPPING_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
                                        {
                                            JObject mappingList = (JObject)tempColMD.GetValue(CyreRa.dbmonitors.DBConstants.MAPPING_LIST, StringComparison.CurrentCultureIgnoreCase);
                                            // Mapping names and values are copied as text pairs,
                                            // each value fetched again by its exact name.
                                            foreach (string strKey in mappingList.Properties().Select(p => p.Name).ToList())
                                            {
                                                metricMetaDataObj.setMappingMap(strKey, (mappingList.GetValue(strKey)).ToString());
                                            }
                                        }
                                        // Same NaN rule as in monConfigJsonParser. The count is
                                        // raised before the append here, which gives the same
                                        // result.
                                        if (dbConfig.getDataSeperator().Equals(" ") && metricMetaDataObj.getPublishMetric())
                                        {
                                            NANValueNameCount++;
                                            nanValueStrBldr.Append(metricMetaDataObj.getAlternateVal()).Append(" ");
                                        }

                                        if (debugLevel >= CmonLogger.DEV_LEVEL)
                                        {
                                            cmonLogger.monitorInfoLog(className, methodName, monType, statsType, "Metric Info - " + metricMetaDataObj.ToString());
                                        }

                                        queryConfigObj.AddMetricMetaData(metricMetaDataObj);
                                    }
                                }

                                //Set NANValue properties of DBConfiguration if Datasepearator is blank
                                dbConfig.setNanValueCount(NANValueNameCount);
                                // Called after every query with that query's own count and
                                // placeholder text, 0 and an empty string when nothing qualified.
                                dbConfig.setNaNValue(nanValueStrBldr.ToString());
                                dbConfig.addQueryConfiguration(queryConfigObj);
                            } //Query parsing completed
                        }
                    }
                    else {
                        // A stats type equal to DBConstants.QUERY, ignoring case, needs no section
                        // of its own. The configuration is returned with only the server names and
                        // the monitor-level connection and timeout settings filled in. Any other
                        // missing stats type is an error.
                        if (statsType.Equals(CyreRa.dbmonitors.DBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase)) {
                            return dbConfig;
                        }
                        cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Entry for StatsType - " + statsType + " is missing.");
                        dBMonitors.logErrorMsg("ERR_E379", "Entry for StatsType - " + statsType + " is missing in json.");
                        return null;
                    }
                }
                else {
                    // Reached when the file has no section for monType. The server name list has
                    // already been set on dbConfig by then.
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Entry for monitor - " + monType + " is missing.");
                    dBMonitors.logErrorMsg("ERR_E380", "Entry for monitor - " + monType + " is missing in json.");
                    return null;
                }
                
                // Reached after a stats section was parsed without exceptions or a short
                // connection array.
                return dbConfig;
            }
            catch (FileNotFoundException fileNotFountExp)
            {
                // Only a missing file lands here, and the path appears in both messages. A missing
                // directory raises DirectoryNotFoundException, which is not a
                // FileNotFoundException, so it goes to the general catch below, also with
                // ERR_E110.
                cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "File " + filePath + " not exist on agent side. Excp - " + fileNotFountExp);
                dBMonitors.logErrorMsg("ERR_E110", "File " + filePath + " not exist on agent side.");
                return null;
            }
            catch (Exception exp)
            {
                // The stack trace goes to the monitor log, while only the exception message is
                // passed on with ERR_E110.
                cmonLogger.monitorStackTraceLog(className, methodName, monType, statsType, "Error in parsing the monitor json configuration file.", exp);
                dBMonitors.logErrorMsg("ERR_E110", exp.Message);
                return null;
            }
        }

        /// <summary>
        /// Substitutes placeholder text in a decoded query using values from dbProperty, in a fixed
        /// order: the TEST_RUN token first, then every key of the other-parameters map, then the
        /// ROWS_LIMIT token. Matching is plain, case-sensitive text replacement of every
        /// occurrence. Because the row limit is replaced last, a parameter value that itself
        /// contains the ROWS_LIMIT token also receives the limit.
        /// </summary>
        private String checkAndReplacePSQuery(String query)
        {
            String methodName = "checkAndReplacePSQuery";

            try
            {
                // Runs first, so the TEST_RUN token text inside a parameter value inserted later
                // is left as it is.
                query = query.Replace(CyreRa.dbmonitors.DBConstants.TEST_RUN, dbProperty.getTestRunParamValue().ToString());

                // A null or empty parameter map skips this step entirely.
                if (dbProperty.getOtherParamsMap() != null && dbProperty.getOtherParamsMap().Count > 0)
                {
                    // Map keys are the literal text to find. For example, a key $DB$ mapped to
                    // sales turns FROM $DB$.t into FROM sales.t. Keys are applied in the map's
                    // enumeration order, so when one key is contained in another, the outcome
                    // depends on which comes first.
                    foreach (String argVal in dbProperty.getOtherParamsMap().Keys)
                    {
                        String val;
                        // The key comes from the map's own key set, so the lookup finds it. If the
                        // stored value is null, Replace removes every occurrence of the key text.
                        dbProperty.getOtherParamsMap().TryGetValue(argVal, out val);
                        query = query.Replace(argVal, val);
                    }
                }
                // The limit is inserted as text, so a limit of 100 turns each ROWS_LIMIT token
                // into 100.
                query = query.Replace(CyreRa.dbmonitors.DBConstants.ROWS_LIMIT, dbProperty.getLimit().ToString());
                
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, monType, statsType, "Query = " + query);
                }

            }
            catch (Exception exp)
            {
                // A failure part way through, such as an empty map key that makes Replace throw,
                // is only logged. The caller still receives the query with the replacements made
                // before the failure, and parsing continues.
                cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Exception in replacing arguments in query ["
                    + query + "] - " + exp);
            }
            // The result is decoded text. The callers URL-encode it again before storing it.
            return query;
        }
    }
}
