/*
 * Builds an MSSqlConfiguration from JSON for one kind of MSSQL statistics. parseMonConfigJson
 * reads a JSON string whose sections sit at the top level. parseMSSqlConfigJson reads
 * sys/MSSqlConfiguration.json, taking connection and timeout settings from its Configuration
 * object and vectors and queries from the object named by statsType. Both walk the same tree:
 * connection URLs by slot, timeout values, vector column IDs, then each query with its per-version
 * scripts for the chosen data source and its metric definitions. When an auth type is set, they
 * also resolve a connection string and may open a connection through the MSSqlDataReader. Both
 * fill and return the one configuration made in the constructor, and any exception is logged and
 * turned into a null result.
 */
using CyreRa.mssql;
using System;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Reflection;

namespace CyreRa
{
    /// <summary>
    /// Settings fixed at construction decide which JSON branches are read and whether a connection
    /// is attempted. The remaining fields are scratch holders that every parse rewrites.
    /// </summary>
    class MSSqlJsonParser
    {
        /// <summary>
        /// Source name passed to every debug and stack-trace log call.
        /// </summary>
        private string className = "MSSqlJsonParser";

        /// <summary>
        /// Key chosen inside each query's Script object. The constructor always replaces this
        /// initial value with its dataFrom argument, so a script block is read only when it has an
        /// entry named by that argument.
        /// </summary>
        private string dataFrom = "Default";

        /// <summary>
        /// Compared with MSSqlConstants.MSSQL_SERVER_NAME and MSSQL_QUERY to decide which checks
        /// apply. In parseMSSqlConfigJson it is also the key of the JSON section that holds the
        /// vectors and queries.
        /// </summary>
        private string statsType;
        /// <summary>
        /// Index into the connection URL slots: 0 is set from WinServerAuth, 1 from SQLServerAuth
        /// and 2 from WinServerAuthSSPI. The value -1 means no auth type, which skips the whole
        /// connection-string step in both parse methods.
        /// </summary>
        private int authType = -1;

        /// <summary>
        /// Result object, created once per parser. Both methods write into it and return this same
        /// reference, so a second call writes into what the first one returned rather than starting
        /// from an empty object.
        /// </summary>
        private MSSqlConfiguration mssqlconfig;
        /// <summary>
        /// Scratch holders reused while walking the JSON. A new object replaces each one per
        /// metric, per version entry and per query. After a parse they still point at the last item
        /// built.
        /// </summary>
        private MSSQLMetricMetaData metricMetaData;
        private MSSQLVersionInfo versionWiseQueryInfo;
        private MSSqlQueryConfiguration queryConfiguration;

        /// <summary>
        /// Used for deep-debug traces and for the stack trace when parsing fails.
        /// </summary>
        private CmonLogger cmonLogger;
        /// <summary>
        /// Deep-debug messages are written only when this is at least CmonLogger.DEEP_DEBUG.
        /// </summary>
        private int debugLevel;
        /// <summary>
        /// Receives the connection string. Once an auth type is set, a null reader makes either
        /// parse method return null, even when no connection would be opened.
        /// </summary>
        private MSSqlDataReader dataReader;
        /// <summary>
        /// When true, the parse methods still check the connection string and reader but never call
        /// makeConnection.
        /// </summary>
        private bool isRealTime;

        /// <summary>
        /// Stores the settings. authType arrives as text and is converted only when statsType is
        /// not exactly MSSQL_SERVER_NAME; for the server-name stats it stays -1 whatever is passed.
        /// A non-numeric authType throws FormatException here, outside any catch. A null one
        /// converts to 0, the WinServerAuth slot.
        /// </summary>
        public MSSqlJsonParser(string statsType, CmonLogger cmonLogger, int debugLevel, string dataFrom, MSSqlDataReader dataReader, string authType, bool isRealTime)
        {
            this.statsType = statsType;
            this.debugLevel = debugLevel;
            this.cmonLogger = cmonLogger;
            this.dataFrom = dataFrom;
            this.dataReader = dataReader;
            // string.Equals without a StringComparison is an ordinal, case-sensitive match, so a
            // statsType that differs from MSSQL_SERVER_NAME only in case still has its authType
            // converted.
            if (!statsType.Equals(MSSqlConstants.MSSQL_SERVER_NAME))
            {
                this.authType = Convert.ToInt32(authType);
            }

            this.isRealTime = isRealTime;
            // The configuration starts empty here and is filled only by the parse methods.
            this.mssqlconfig = new MSSqlConfiguration();
        }

        /// <summary>
        /// Parses a monitor configuration passed as a JSON string, with every section at the top
        /// level. Returns the filled shared configuration, or null when a connection prerequisite
        /// fails or any exception is raised.
        /// </summary>
        public MSSqlConfiguration parseMonConfigJson(string monConfig)
        {
            try
            {
                // Malformed JSON, or JSON whose root is not an object, throws here and ends in the
                // catch, giving null.
                JObject jsonConfigurationParser = JObject.Parse(monConfig);

                if (!statsType.Equals(MSSqlConstants.MSSQL_SERVER_NAME)
                    && !statsType.Equals(MSSqlConstants.MSSQL_QUERY)
                    && monConfig == null && monConfig.Length <= 0)
                {
                    return null;
                }

               
                    // Key lookups throughout use GetValue with a case-insensitive comparison, so
                    // cyrera_connection_url also matches. Newtonsoft first tries the exact key, so
                    // an exact-case key wins when both are present.
                    if (jsonConfigurationParser.GetValue("CYRERA_CONNECTION_URL", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "parseMonConfigJson", "Connection URL parsing.");
                        }

                        // The cast requires a JSON object. A string or array here throws
                        // InvalidCastException, and the method returns null.
                        JObject connectionURLConfigJSON = (JObject)jsonConfigurationParser.GetValue("CYRERA_CONNECTION_URL", StringComparison.CurrentCultureIgnoreCase);

                        if (connectionURLConfigJSON.GetValue("WinServerAuth", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            // Each present key fills a fixed slot: WinServerAuth goes to 0,
                            // SQLServerAuth to 1 and WinServerAuthSSPI to 2. Absent keys leave
                            // their slot untouched. ToString on a JSON string token yields its raw
                            // text without quotes.
                            mssqlconfig.setConnectionURL(0, connectionURLConfigJSON.GetValue("WinServerAuth", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        if (connectionURLConfigJSON.GetValue("SQLServerAuth", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            mssqlconfig.setConnectionURL(1, connectionURLConfigJSON.GetValue("SQLServerAuth", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        if (connectionURLConfigJSON.GetValue("WinServerAuthSSPI", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            mssqlconfig.setConnectionURL(2, connectionURLConfigJSON.GetValue("WinServerAuthSSPI", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        // Make connection creation
                        if (authType > -1)
                        {
                            // authType picks one of the slots above; for example, authType 1 asks
                            // for the connection string built from the SQLServerAuth slot. A null
                            // or empty result aborts the whole parse with null, before timeouts,
                            // vectors or queries are read.
                            string connectionString = mssqlconfig.getConnectionString(authType);
                            if (connectionString == null || connectionString.Length <= 0)
                                return null;

                            // An auth type without a reader also aborts with null, whether or not
                            // a connection would be opened below.
                            if (dataReader == null)
                                return null;

                            // A connection is opened only when statsType matches MSSQL_SERVER_NAME
                            // ignoring case and real-time mode is off; a failed makeConnection
                            // aborts with null. In every other case the connection string is only
                            // checked for presence.
                            if (statsType.Equals(MSSqlConstants.MSSQL_SERVER_NAME, StringComparison.CurrentCultureIgnoreCase)
                                 && !isRealTime)
                            {

                                if (dataReader == null || !dataReader.makeConnection(connectionString))
                                    return null;

                            }
                        }
                    }

                    // Interval values go through ToString and Convert.ToInt32, so both 30 and "30"
                    // give 30. Text such as "30s" throws FormatException, and the parse returns
                    // null.
                    if (jsonConfigurationParser.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setQueryTimeoutIntervalDiff(Convert.ToInt32(jsonConfigurationParser.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }

                    if (jsonConfigurationParser.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setLockTimeoutIntervalDiff(Convert.ToInt32(jsonConfigurationParser.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }

                    // LockTimeOutKey is kept as text, unlike the two interval values above.
                    if (jsonConfigurationParser.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setLockTimeout(jsonConfigurationParser.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase).ToString());
                    }

                    // Each VectorColumnID entry is stored as its string form, in array order; for
                    // example, [1, 2] adds "1" and then "2". A value that is not an array throws
                    // at the cast.
                    if (jsonConfigurationParser.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "parseMonConfigJson", "Parsing the vector list.");
                        }
                        JArray vectorArray = (JArray)jsonConfigurationParser.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);

                        for (int j = 0; j < vectorArray.Count; j++)
                        {
                            mssqlconfig.addVectorNameIndex(vectorArray[j].ToString());
                        }
                    }

                    // Each element of Queries becomes one MSSqlQueryConfiguration holding its
                    // version-specific scripts and metric definitions.
                    if (jsonConfigurationParser.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            // At deep debug the entire parsed JSON, connection section included,
                            // is written to the log.
                            cmonLogger.monitorDebugLog(className, "parseMonConfigJson", "Parsing Queries. - " + jsonConfigurationParser);
                        }

                        JArray queriesArray = (JArray)jsonConfigurationParser.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase);

                        for (int i = 0; i < queriesArray.Count; i++)
                        {
                            // Every element must be a JSON object; anything else throws at the
                            // cast and the whole method returns null.
                            JObject queryInfo = (JObject)queriesArray[i];
                            queryConfiguration = new MSSqlQueryConfiguration();
                            if (queryInfo.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                // QueryExecIndex is converted straight from the token. When it is
                                // absent the query keeps whatever its constructor set.
                                queryConfiguration.setQueryExecIndex(Convert.ToInt32(queryInfo.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase)));
                            }
                            if (queryInfo.GetValue("Script", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JObject queryScriptData = (JObject)queryInfo.GetValue("Script", StringComparison.CurrentCultureIgnoreCase);

                                // Only the sub-object named by dataFrom is read; scripts for other
                                // sources are ignored. For example, with dataFrom "Default",
                                // Script {"Default": {...}, "Other": {...}} uses only the first. A
                                // Script without that key leaves the query with no version
                                // entries.
                                if (queryScriptData.GetValue(this.dataFrom, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JObject versionWiseQueryARR = (JObject)queryScriptData.GetValue(this.dataFrom, StringComparison.CurrentCultureIgnoreCase);
                                    if (versionWiseQueryARR.GetValue("Version", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionWiseQueryInfo = new MSSQLVersionInfo();
                                        // Version must be an array of objects. Each element is
                                        // cast to JObject, and a non-object element fails the
                                        // parse.
                                        JArray versionInfo = (JArray)versionWiseQueryARR.GetValue("Version", StringComparison.CurrentCultureIgnoreCase);

                                        // Each Version element yields its own MSSQLVersionInfo, so
                                        // a query can carry several scripts bounded by min and
                                        // max. The bounds are stored as text and are not compared
                                        // here.
                                        for (int j = 0; j < versionInfo.Count; j++)
                                        {
                                            versionWiseQueryInfo = new MSSQLVersionInfo();

                                            JObject verionInfoJSON = (JObject)versionInfo[j];

                                            if (verionInfoJSON.GetValue("min", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setMinVersion(verionInfoJSON.GetValue("min", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("max", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setMaxVersion(verionInfoJSON.GetValue("max", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setQuery(verionInfoJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                // ExecuteOnce goes through Convert.ToBoolean, so
                                                // JSON true or false works. A value that cannot
                                                // convert throws, and the parse returns null.
                                                versionWiseQueryInfo.setExecuteOnce(Convert.ToBoolean(verionInfoJSON.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase)));
                                            }

                                            // Every SubQueries entry needs both Name and Query. A
                                            // missing key gives a null token, its ToString throws,
                                            // and the whole parse returns null. The pairs are
                                            // handed to setSubQueries in array order.
                                            if (verionInfoJSON.GetValue("SubQueries", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                JArray subQueries = (JArray)verionInfoJSON.GetValue("SubQueries", StringComparison.CurrentCultureIgnoreCase);
                                                for (int subQueryIndex = 0; subQueryIndex < subQueries.Count; subQueryIndex++)
                                                {
                                                    JObject subQueryJSON = (JObject)subQueries[subQueryIndex];
                                                    string subQueryName = subQueryJSON.GetValue("Name", StringComparison.CurrentCultureIgnoreCase).ToString();

                                                    versionWiseQueryInfo.setSubQueries(subQueryName, subQueryJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString());
                                                }
                                            }

                                            // The version entry is attached only after all its
                                            // optional fields are set.
                                            queryConfiguration.AddVerionWiseQueryInfo(versionWiseQueryInfo);
                                        }
                                    }
                                }
                            }

                            // Each Metrics element becomes one MSSQLMetricMetaData attached to
                            // this query.
                            if (queryInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JArray metricARR = (JArray)queryInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase);
                                for (int k = 0; k < metricARR.Count; k++)
                                {
                                    // -1 marks a missing ColumnID or DestinationID.
                                    int columnId = -1;
                                    int destinationId = -1;
                                    JObject metricJSON = (JObject)metricARR[k];

                                    if (metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        columnId = Convert.ToInt32(metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase));
                                    }

                                    if (metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        destinationId = Convert.ToInt32(metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase));
                                    }

                                    // ColumnID is written 1-based in this JSON and shifted to
                                    // 0-based: 3 becomes 2 and 1 becomes 0. A 0 stays 0 and a
                                    // missing ID stays -1, so 0 and 1 end up the same.
                                    if (columnId >= 1)
                                    {
                                        columnId--;
                                    }

                                    metricMetaData = new MSSQLMetricMetaData(columnId, destinationId);


                                    // The key is read as MultipleBy, in any case, and passed to
                                    // setMultiplyBy. Both factors are converted to whole numbers,
                                    // so a fractional JSON value is rounded rather than kept.
                                    if (metricJSON.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setMultiplyBy(Convert.ToInt32(metricJSON.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDivideBy(Convert.ToInt32(metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setFormula(metricJSON.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    // Formula, DataType, Description, AlternateValue and GraphType
                                    // are stored as the token's text, with no check of their
                                    // content here.
                                    if (metricJSON.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDataType(metricJSON.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    // PublishMetric and Encode are converted with
                                    // Convert.ToBoolean, like ExecuteOnce.
                                    if (metricJSON.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setPublishMetric(Convert.ToBoolean(metricJSON.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDescription(metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    // MaxSize must convert to an int; anything else throws and
                                    // fails the parse.
                                    if (metricJSON.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setMaxSize(Convert.ToInt32(metricJSON.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setEncodeStatus(Convert.ToBoolean(metricJSON.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setAlternateVal(metricJSON.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setGraphType(metricJSON.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }
                                    // DerivedMetricID and ReplaceBy are arrays. Their entries are
                                    // handed one at a time, in order, to their setters as strings.
                                    if (metricJSON.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        JArray derivedMetricARR = (JArray)metricJSON.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase);
                                        for (int derivedMetricIndex = 0; derivedMetricIndex < derivedMetricARR.Count; derivedMetricIndex++)
                                        {
                                            metricMetaData.setDerivedMetricID(derivedMetricARR[derivedMetricIndex].ToString());
                                        }
                                    }

                                    if (metricJSON.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        JArray replaceByARR = (JArray)metricJSON.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase);
                                        for (int replaceIndex = 0; replaceIndex < replaceByARR.Count; replaceIndex++)
                                        {
                                            metricMetaData.setReplaceBy(replaceByARR[replaceIndex].ToString());
                                        }
                                    }
                                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, "parseMonConfigJson", "Going to add Metric Data to QueryConfigation = " + metricMetaData.toString());
                                    }
                                    // Added after every optional field is applied.
                                    queryConfiguration.AddMetricMetaData(metricMetaData);
                                }
                            }

                            // The query is added even when Script or Metrics is missing, so an
                            // empty object in Queries still yields a configuration entry.
                            mssqlconfig.addQueryConfiguration(queryConfiguration);
                        }
                    }

                
                // The same shared object is returned on every successful call.
                return mssqlconfig;
            }
            catch (Exception e)
            {
                // Any failure in parsing, casting or conversion lands here. The stack trace is
                // logged and null is returned, but values already written to the shared
                // configuration stay there.
                cmonLogger.monitorStackTraceLog(className, "parseMonConfigJson", "Error in parsing the json configuration file - ", e);
                return null;
            }
        }
        /// <summary>
        /// Reads MSSqlConfiguration.json and builds the configuration from it. Connection and
        /// timeout settings come from the Configuration object, and vectors and queries from the
        /// section keyed by statsType. Returns the shared configuration, or null on any failure.
        /// </summary>
        public MSSqlConfiguration parseMSSqlConfigJson()
        {
            try
            {

                // Read MSSqlConfiguration file from disk.
                string mssqlconfigurationFileData = File.ReadAllText(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + "MSSqlConfiguration.json");

                // The file lives in the parent of the folder holding the running assembly; with
                // the assembly at app\bin\CyreRa.dll the path is app\sys\MSSqlConfiguration.json.
                // A missing file or malformed JSON throws into the catch below and gives null.
                JObject jsonConfigurationParser = JObject.Parse(mssqlconfigurationFileData);

                // For any statsType other than MSSQL_SERVER_NAME and MSSQL_QUERY, the file must
                // have a section named by statsType, or null is returned before anything is
                // stored. Those two types may proceed without one.
                if (!statsType.Equals(MSSqlConstants.MSSQL_SERVER_NAME)
                    && !statsType.Equals(MSSqlConstants.MSSQL_QUERY)
                    && jsonConfigurationParser.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase) == null)
                {
                    return null;
                }

                // The presence check uses the exact key Configuration, while the fetch on the next
                // line ignores case. A key written in any other case therefore skips this block.
                if (jsonConfigurationParser.GetValue("Configuration") != null)
                {
                    JObject mainConfig = (JObject)jsonConfigurationParser.GetValue("Configuration", StringComparison.CurrentCultureIgnoreCase);

                    // Connection slots are filled as in parseMonConfigJson, but from the
                    // connectionURL key inside Configuration.
                    if (mainConfig.GetValue("connectionURL", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "parseMSSqlConfigJson", "Connection URL parsing.");
                        }

                        JObject connectionURLConfigJSON = (JObject)mainConfig.GetValue("connectionURL", StringComparison.CurrentCultureIgnoreCase);

                        if (connectionURLConfigJSON.GetValue("WinServerAuth", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            mssqlconfig.setConnectionURL(0, connectionURLConfigJSON.GetValue("WinServerAuth", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        if (connectionURLConfigJSON.GetValue("SQLServerAuth", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            mssqlconfig.setConnectionURL(1, connectionURLConfigJSON.GetValue("SQLServerAuth", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        if (connectionURLConfigJSON.GetValue("WinServerAuthSSPI", StringComparison.CurrentCultureIgnoreCase) != null)
                        {
                            mssqlconfig.setConnectionURL(2, connectionURLConfigJSON.GetValue("WinServerAuthSSPI", StringComparison.CurrentCultureIgnoreCase).ToString());
                        }

                        // Make connection creation
                        if (authType > -1)
                        {
                            // An auth type with an empty connection string or a null reader
                            // returns null here, before vectors and queries are read. Only
                            // non-real-time server-name stats open a connection.
                            string connectionString = mssqlconfig.getConnectionString(authType);
                            if (connectionString == null || connectionString.Length <= 0)
                                return null;

                            if (dataReader == null)
                                return null;

                            if (statsType.Equals(MSSqlConstants.MSSQL_SERVER_NAME, StringComparison.CurrentCultureIgnoreCase)
                                 && !isRealTime)
                            {

                                if (dataReader == null || !dataReader.makeConnection(connectionString))
                                    return null;
                            
                            }
                        }
                    }

                    // Interval and lock settings come from the Configuration object here rather
                    // than from the top level.
                    if (mainConfig.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setQueryTimeoutIntervalDiff(Convert.ToInt32(mainConfig.GetValue("QueryTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }

                    if (mainConfig.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setLockTimeoutIntervalDiff(Convert.ToInt32(mainConfig.GetValue("LockTimeOutIntervalDiff", StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }

                    if (mainConfig.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        mssqlconfig.setLockTimeout(mainConfig.GetValue("LockTimeOutKey", StringComparison.CurrentCultureIgnoreCase).ToString());
                    }
                }
                // The section named by statsType, matched ignoring case, holds the vectors and
                // queries. When it is absent, as the server-name and query types allow, the result
                // carries only connection and timeout settings.
                if (jsonConfigurationParser.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    JObject statsTypeConfigJSON = (JObject)jsonConfigurationParser.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase);

                    if (statsTypeConfigJSON.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "parseMSSqlConfigJson", "Parsing the vector list.");
                        }
                        JArray vectorArray = (JArray)statsTypeConfigJSON.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);

                        for (int j = 0; j < vectorArray.Count; j++)
                        {
                            mssqlconfig.addVectorNameIndex(vectorArray[j].ToString());
                        }
                    }

                    if (statsTypeConfigJSON.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            // At deep debug only this stats section is logged, not the whole file.
                            cmonLogger.monitorDebugLog(className, "parseMSSqlConfigJson", "Parsing Queries. - " + statsTypeConfigJSON);
                        }

                        JArray queriesArray = (JArray)statsTypeConfigJSON.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase);

                        // Each query is built as in parseMonConfigJson, with one difference in
                        // metric column IDs described below.
                        for (int i = 0; i < queriesArray.Count; i++)
                        {
                            JObject queryInfo = (JObject)queriesArray[i];
                            queryConfiguration = new MSSqlQueryConfiguration();
                            if (queryInfo.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                queryConfiguration.setQueryExecIndex(Convert.ToInt32(queryInfo.GetValue("QueryExecIndex", StringComparison.CurrentCultureIgnoreCase)));
                            }
                            if (queryInfo.GetValue("Script", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JObject queryScriptData = (JObject)queryInfo.GetValue("Script", StringComparison.CurrentCultureIgnoreCase);

                                // Script entries for sources other than dataFrom are skipped here
                                // too.
                                if (queryScriptData.GetValue(this.dataFrom, StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    JObject versionWiseQueryARR = (JObject)queryScriptData.GetValue(this.dataFrom, StringComparison.CurrentCultureIgnoreCase);
                                    if (versionWiseQueryARR.GetValue("Version", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        versionWiseQueryInfo = new MSSQLVersionInfo();
                                        JArray versionInfo = (JArray)versionWiseQueryARR.GetValue("Version", StringComparison.CurrentCultureIgnoreCase);

                                        for (int j = 0; j < versionInfo.Count; j++)
                                        {
                                            versionWiseQueryInfo = new MSSQLVersionInfo();

                                            JObject verionInfoJSON = (JObject)versionInfo[j];

                                            if (verionInfoJSON.GetValue("min", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setMinVersion(verionInfoJSON.GetValue("min", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("max", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setMaxVersion(verionInfoJSON.GetValue("max", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setQuery(verionInfoJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString());
                                            }

                                            if (verionInfoJSON.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                versionWiseQueryInfo.setExecuteOnce(Convert.ToBoolean(verionInfoJSON.GetValue("ExecuteOnce", StringComparison.CurrentCultureIgnoreCase)));
                                            }

                                            // A SubQueries entry missing Name or Query fails the
                                            // whole parse with null.
                                            if (verionInfoJSON.GetValue("SubQueries", StringComparison.CurrentCultureIgnoreCase) != null)
                                            {
                                                JArray subQueries = (JArray)verionInfoJSON.GetValue("SubQueries", StringComparison.CurrentCultureIgnoreCase);
                                                for (int subQueryIndex = 0; subQueryIndex < subQueries.Count; subQueryIndex++)
                                                {
                                                    JObject subQueryJSON = (JObject)subQueries[subQueryIndex];
                                                    string subQueryName = subQueryJSON.GetValue("Name", StringComparison.CurrentCultureIgnoreCase).ToString();

                                                    versionWiseQueryInfo.setSubQueries(subQueryName, subQueryJSON.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString());
                                                }
                                            }

                                            queryConfiguration.AddVerionWiseQueryInfo(versionWiseQueryInfo);
                                        }
                                    }
                                }
                            }

                            if (queryInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JArray metricARR = (JArray)queryInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase);
                                for (int k = 0; k < metricARR.Count; k++)
                                {
                                    int columnId = -1;
                                    int destinationId = -1;
                                    JObject metricJSON = (JObject)metricARR[k];

                                    if (metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        columnId = Convert.ToInt32(metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase));
                                    }

                                    if (metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        destinationId = Convert.ToInt32(metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase));
                                    }

                                    // Unlike parseMonConfigJson, ColumnID is passed on exactly as
                                    // written, with no 1-based to 0-based shift: a ColumnID of 3
                                    // stays 3, and a missing one is -1.
                                    metricMetaData = new MSSQLMetricMetaData(columnId, destinationId);


                                    // The JSON key is spelled MultipleBy here as well.
                                    if (metricJSON.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setMultiplyBy(Convert.ToInt32(metricJSON.GetValue("MultipleBy", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDivideBy(Convert.ToInt32(metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setFormula(metricJSON.GetValue("Formula", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDataType(metricJSON.GetValue("DataType", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setPublishMetric(Convert.ToBoolean(metricJSON.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setDescription(metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setMaxSize(Convert.ToInt32(metricJSON.GetValue("MaxSize", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setEncodeStatus(Convert.ToBoolean(metricJSON.GetValue("Encode", StringComparison.CurrentCultureIgnoreCase)));
                                    }

                                    if (metricJSON.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setAlternateVal(metricJSON.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        metricMetaData.setGraphType(metricJSON.GetValue("GraphType", StringComparison.CurrentCultureIgnoreCase).ToString());
                                    }

                                    if (metricJSON.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        JArray derivedMetricARR = (JArray)metricJSON.GetValue("DerivedMetricID", StringComparison.CurrentCultureIgnoreCase);
                                        for (int derivedMetricIndex = 0; derivedMetricIndex < derivedMetricARR.Count; derivedMetricIndex++)
                                        {
                                            metricMetaData.setDerivedMetricID(derivedMetricARR[derivedMetricIndex].ToString());
                                        }
                                    }

                                    if (metricJSON.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                                    {
                                        JArray replaceByARR = (JArray)metricJSON.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase);
                                        for (int replaceIndex = 0; replaceIndex < replaceByARR.Count; replaceIndex++)
                                        {
                                            metricMetaData.setReplaceBy(replaceByARR[replaceIndex].ToString());
                                        }
                                    }
                                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, "parseMSSqlConfigJson", "Going to add Metric Data to QueryConfigation = " + metricMetaData.toString());
                                    }
                                    queryConfiguration.AddMetricMetaData(metricMetaData);
                                }
                            }

                            // Added even when it has no scripts or metrics.
                            mssqlconfig.addQueryConfiguration(queryConfiguration);
                        }
                    }

                }
                // Returns the shared object, which also holds anything an earlier
                // parseMonConfigJson call on this parser stored.
                return mssqlconfig;
            }
            catch (Exception e)
            {
                // Covers a missing or unreadable file as well as bad JSON shapes and failed
                // conversions. Values already written to the shared configuration remain.
                cmonLogger.monitorStackTraceLog(className, "parseMSSqlConfigJson", "Error in parsing the json configuration file - ", e);
                return null;
            }
        }
    }
}
