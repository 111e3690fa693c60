/*
 * Collects PostgreSQL statistics on a background thread and sends them as text lines.
 * startMonitorThread parses the options, loads the query configuration for the stats type, fills
 * in the connection-string template and starts a thread running startMonitor, which calls runOnce.
 * runOnce calls createAndSendData once per interval until the monitor closes, and counts
 * consecutive failures against a retry limit. Each cycle runs the configured queries and turns
 * rows into named vectors with value slots. It drops filtered vectors, sends one line per vector,
 * and sends a DELETE_VECTOR line for vectors gone since the last cycle.
 */
using CyreRa.common;
using CyreRa.monitor;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyreRa.postgreSQL
{
    /// <summary>
    /// monitoring the PostgreSQL Monitor
    /// </summary>
    class PostgreSQLMonitor : Generic_monitor
    {
        /// <summary>
        /// Connection settings from -h, -p, -U and -P. parseOption requires hostName and port, and
        /// accepts userName and password only as a pair.
        /// </summary>
        private String hostName;
        private String port;
        private String userName;
        private String password;
        /// <summary>
        /// Set by the mandatory -s option and passed to PostgreSQLJsonParser to choose which JSON
        /// configuration is loaded.
        /// </summary>
        private String statsType;
        /// <summary>
        /// Database substituted for ${dbName}; stays "postgres" unless -n is given.
        /// </summary>
        private string dbName = "postgres";
        /// <summary>
        /// Consecutive failed cycles runOnce tolerates before closing the monitor; -r overrides it.
        /// With 60, the 61st failure in a row closes the monitor, because the limit is checked
        /// before currRetry is incremented.
        /// </summary>
        private int maxRetryConnection = 60;
        /// <summary>
        /// Count of consecutive failed cycles; any successful cycle resets it to 0.
        /// </summary>
        private int currRetry;
        /// <summary>
        /// Sleep between cycles, in milliseconds. The constructor replaces the 10000 default with
        /// the configured frequency, and a later -i option replaces that.
        /// </summary>
        private int interval = 10000;
        /// <summary>
        /// Set by the -e flag; makes startMonitorThread pass password through CmonUtils.decrypt
        /// before inserting it.
        /// </summary>
        private bool isPasswordEncrypted;
        /// <summary>
        /// Loaded once in startMonitorThread and read by connect and by every createAndSendData
        /// cycle.
        /// </summary>
        private PostgreSQLConfiguration postgresConfig;
        private PostgreSQLJsonParser postgresjsonparser;
        /// <summary>
        /// Column indexes, held as strings, whose row values are joined into the vector name.
        /// Reassigned from the current query's configuration before that query's rows are read.
        /// </summary>
        private List<String> vectorColumnId = new List<String>();
        /// <summary>
        /// Reassigned from postgresConfig at the start of each cycle.
        /// </summary>
        private List<PostgreSQLQueryConfiguration> postgresSqlQueryConfigList = new List<PostgreSQLQueryConfiguration>();
        /// <summary>
        /// Vector name mapped to (destination slot mapped to formatted value) for the cycle in
        /// progress; rebuilt empty at the start of each createAndSendData call.
        /// </summary>
        private Dictionary<String, Dictionary<int, String>> currVectorMap;
        /// <summary>
        /// Copy of currVectorMap from the previous successful cycle. Its keys are compared with the
        /// current cycle's keys to find vectors to delete.
        /// </summary>
        private Dictionary<String, Dictionary<int, String>> prevVectDataMap;
        /// <summary>
        /// Filters from -S and -N, split on commas; parseOption rejects giving both. Each stays
        /// null when its option is absent or has an empty value.
        /// </summary>
        private List<String> positiveFiltersList;
        private List<String> negativeFiltersList;
        /// <summary>
        /// Set by -L; defaults to "data".
        /// </summary>
        private String printLevel = "data";
        /// <summary>
        /// Set by -X. When non-empty it is written before the vector name in each line, joined with
        /// strVectorSeparator.
        /// </summary>
        private String vecPrefix = "";
        /// <summary>
        /// Vector name mapped to its output index. A name gets the map's current Count when it
        /// first appears and keeps that index across cycles. A vector that disappears and later
        /// returns reuses its index unless a filter removed the entry.
        /// </summary>
        private Dictionary<string, int> indexResultMap = new Dictionary<string, int>();
        /// <summary>
        /// Used both to join multi-column vector names and to replace the characters
        /// createAndSendData strips from names.
        /// </summary>
        private string strVectorSeparator = "_" ;
        private System.Threading.Thread postgresSQLThread;
        /// <summary>
        /// Appended to the worker thread's name and included in startMonitor's error message.
        /// </summary>
        public int monitorSeqnId;
        /// <summary>
        /// Shared by connect, runOnce and createAndSendData. connect creates it, and
        /// createAndSendData opens and closes it around each cycle.
        /// </summary>
        private NpgsqlConnection conn;
        /// <summary>
        /// Copies the shared objects into base-class fields and creates a per-run logger named
        /// after the test run and partition ID. For example, test run 1234 and partition 0 give log
        /// file name "1234_0" with prefix "TR1234". Options are parsed later, in
        /// startMonitorThread.
        /// </summary>
        public PostgreSQLMonitor(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils,MonitorDataContainer dataContainer)
        {
            ce = "PostgreSQLMonitor";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            debugLevel = windowMonArgs.getDebugLevel();
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;
            // The output stream is taken only when a client socket was supplied.
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();
            }
            strTestRun = monParameters.getTestRun();
            string logFileName = strTestRun + "_" + monParameters.getMonPartitionID().ToString();
            string logFileNamePrefix = "TR" + strTestRun;
            this.cmonLogger = new CmonLogger(logFileName, logFileNamePrefix);
            interval = monParameters.getFrequency();
        }
        /// <summary>
        /// Called after construction to get collection going. Any failure before the worker thread
        /// starts, whether in option parsing, JSON parsing or password decryption, closes the
        /// monitor with the no-retry code.
        /// </summary>
        public override void startMonitorThread()
        {
            cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Method Called.");

            List<string> cmdargs = CmonUtils.getCommandTokensList(monParameters.getCmdArgs());
            if (parseOption(cmdargs))
            {
                cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Arguments parsed successfully. Going to Parse JSON file.......");
                // The parser is created only after parseOption has run, because it needs
                // statsType, which -s sets.
                postgresjsonparser = new PostgreSQLJsonParser(statsType, cmonLogger, debugLevel);

                postgresConfig = postgresjsonparser.parsepostgresConfigJson();
                if (postgresConfig != null)
                {
                    // Each placeholder in the configured template is replaced by the parsed value.
                    // For example, "Host=${Server};Port=${Port}" with -h dbhost -p 5432 becomes
                    // "Host=dbhost;Port=5432". Placeholders not present in the template are left
                    // untouched by Replace.
                    string connectionString = postgresConfig.getConnectionString();
                    connectionString = connectionString.Replace("${Server}", hostName);
                    connectionString = connectionString.Replace("${Port}", port);
                    connectionString = connectionString.Replace("${Username}", userName);
                    connectionString = connectionString.Replace("${dbName}", dbName);
                    // parseOption accepts -U and -P only together, so here either both are set or
                    // neither is.
                    if (userName != null && password != null)
                    {
                        if (isPasswordEncrypted)
                        {
                            // The decrypted text replaces the stored password; a null result is
                            // treated as failure.
                            password = CmonUtils.decrypt(password);
                            if(password != null)
                            {
                                cmonLogger.monitorDebugLog(ce, "startMonitorThread", "Password decrypted successfully");
                                connectionString = connectionString.Replace("${Password}", password);
                            }
                            else
                            {
                                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error occured while decrypting password.So closing monitor.");
                                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                            }
                        }
                        else
                        {
                            connectionString = connectionString.Replace("${Password}", password);
                        }
                    }
                    else
                    {
                        // Without credentials the configured template is discarded, and a plain
                        // host, port and database string is built instead.
                        connectionString = "Host = " + hostName + "; Port =" + port + "; Database =" + dbName;
                    }

                    // Stores the final string on the configuration object before the worker thread
                    // is started.
                    postgresConfig.setConnectionURL(connectionString);
                    runPostgresSQLThread();
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error occured in JsonParsing");
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                }
            }
            else
            {
                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "ParseOption have some invalid arguments.");
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
        }

        /// <summary>
        /// Builds a new NpgsqlConnection from the configuration's connection string, stores it in
        /// conn and returns it. The connection is not opened here; createAndSendData opens it each
        /// cycle. Exceptions from building it, such as a malformed connection string, are logged
        /// and turned into a null return.
        /// </summary>
        private NpgsqlConnection connect()
        {
            cmonLogger.monitorInfoLog(ce, "connect", "Going to connect with [hostname = " + hostName + ",Port = " + port + ",Database name = " + dbName + "]");
            String connectionString = postgresConfig.getConnectionString();
            try
            {
                conn = new NpgsqlConnection(connectionString);
                cmonLogger.monitorInfoLog(ce, "connect", "connection to postgres database established succesfully.");
                return conn;
            }
            catch (NpgsqlException se)
            {
                cmonLogger.monitorStackTraceLog(ce, "connect", "Unable to create connection, NpgsqlException", se);
                return null;
            }

            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "connect", "Caught Exception in making connection = ", e);
                return null;
            }
        }

        /// <summary>
        /// Worker loop, run on the monitor thread via startMonitor. Each pass checks whether the
        /// test run is over, runs one cycle through getAndSetData, then sleeps. With the default
        /// limit of 60 and 10000 ms interval, failures 1 to 60 raise currRetry to 60, and the 61st
        /// consecutive failure closes the monitor roughly ten minutes after failures began.
        /// </summary>
        public void runOnce()
        {
            try
            {
                conn = connect();
                // connect returns null only when building the connection threw.
                if (conn == null)
                {
                    cmonLogger.monitorErrorLog(ce, "runOnce", "Connection is not establised with PostgreSQL Server (" + hostName + ":" + port + ")");
                    closeMonitor();
                }
                while (!isMonClosed)
                {
                    // isTestOver returning 1 marks the end of the test run; the monitor then
                    // closes with the no-retry code.
                    if (!isMonClosed && cmonUtils.isTestOver(monParameters.getTestRun(), monParameters.getMonPartitionID()) == 1)
                    {
                        cmonLogger.monitorInfoLog(ce, "runOnce", "Test is over = " + monParameters.getTestRun());
                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    }

                    if (getAndSetData())
                    {
                        // Only consecutive failures count toward the limit, so one good cycle
                        // starts the count over.
                        currRetry = 0;
                    }
                    else
                    {
                        // A fresh NpgsqlConnection replaces the old one, so the next cycle opens a
                        // new connection.
                        if (conn != null)
                        {
                            conn = connect();
                        }
                        if (currRetry >= maxRetryConnection)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Current retry (" + currRetry + ") exceed maximum retry limit " + maxRetryConnection + ". So closing monitor.");
                            closeMonitor();
                        }
                        else
                        {
                            currRetry++;
                            cmonLogger.monitorDebugLog(ce, "runOnce", "postgresSQL Server (" + hostName + ":" + port + ") Stats are not able to captured. Current Retry Count = " + currRetry);
                        }
                    }
                    cmonLogger.monitorDebugLog(ce, "runOnce", "Thread sleeping for = " + interval);
                    // Thread.Sleep takes milliseconds, so interval is in milliseconds.
                    System.Threading.Thread.Sleep(interval);

                }//end of while(true)
            }
            catch (Exception e)
            {
                // Any exception escaping the loop closes the monitor; startMonitor's finally block
                // then calls closeMonitor again.
                cmonLogger.monitorStackTraceLog(ce, "runOnce", "Exception = ", e);
                closeMonitor();
            }
        }

        /// <summary>
        /// Reads options from the token list and reports whether they are valid; false makes
        /// startMonitorThread close the monitor. Value options take the next token with ++i, so one
        /// left at the end of the list throws ArgumentOutOfRangeException. A non-numeric -i, -r or
        /// -D value throws FormatException. Both are caught and return false. Unrecognized tokens
        /// are skipped, and a repeated option keeps its last value.
        /// </summary>
        public bool parseOption(List<String> postgrescmdargs)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called.");
            }
            try
            {
                bool bHost = false, bPort = false, bstatsType = false;
                // StatsTypy records that -S was seen and ModuleSet that -N was seen; together they
                // enforce a single filter list. Upassed and UyesIsPassed record -U and -P.
                bool Upassed = false, UyesIsPassed = false, StatsTypy = false, ModuleSet = false;

                int iX = 0;
                for (int i = iX; i < postgrescmdargs.Count; i++)
                {
                    string key = postgrescmdargs[i];
                    if (key.Equals("-h", StringComparison.Ordinal)) // host
                    {
                        hostName = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument HostName = " + hostName);
                        bHost = true;
                    }
                    else if (key.Equals("-p", StringComparison.Ordinal)) // port
                    {
                        port = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument Port = " + port);
                        bPort = true;
                    }
                    else if (key.Equals("-n", StringComparison.Ordinal)) // database name
                    {
                        dbName = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument Database Name = " + dbName);
                    }
                    else if (key.Equals("-s", StringComparison.Ordinal)) // Stats Type
                    {
                        statsType = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument StatsType = " + statsType);
                        bstatsType = true;
                    }
                    else if (key.Equals("-U", StringComparison.Ordinal))
                    {
                        userName = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument UserName = " + userName);
                        Upassed = true;
                    }
                    else if (key.Equals("-P", StringComparison.Ordinal))
                    {
                        // Unlike the other values, the password is not written to the log.
                        password = postgrescmdargs[++i];
                        UyesIsPassed = true;
                    }
                    else if (key.Equals("-S", StringComparison.Ordinal))
                    {
                        string f_w = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument Positive Filters = " + f_w);
                        // An empty value leaves the list null, but the option still counts as
                        // given for the exclusion check below. For example, "-S db1,db2" gives
                        // ["db1", "db2"]. Tokens are kept untrimmed, and matching trims them
                        // later.
                        if ((f_w != null) && (!"".Equals(f_w)))
                        {
                            string[] tokens = f_w.Split(',');
                            positiveFiltersList = new List<String>();
                            for (int j = 0; j < tokens.Length; j++)
                            {
                                positiveFiltersList.Add(tokens[j]);
                            }
                        }
                        StatsTypy = true;
                    }
                    else if (key.Equals("-N", StringComparison.Ordinal))
                    {
                        String t_w = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument Negative Filters = " + t_w);
                        if ((t_w != null) && (!"".Equals(t_w)))
                        {
                            String[] tokens = t_w.Split(',');
                            negativeFiltersList = new List<String>();
                            for (int j = 0; j < tokens.Length; j++)
                            {
                                negativeFiltersList.Add(tokens[j]);
                            }
                        }
                        ModuleSet = true;
                    }
                    else if (key.Equals("-L", StringComparison.Ordinal))
                    {
                        printLevel = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Setting PrintLevel = " + printLevel);
                    }
                    else if (key.Equals("-X", StringComparison.Ordinal))
                    {
                        vecPrefix = postgrescmdargs[++i];
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Setting Vector Prefix = " + vecPrefix);
                    }
                    else if (key.Equals("-i", StringComparison.Ordinal)) //-i for interval
                    {
                        // Overrides the frequency set by the constructor; runOnce passes it to
                        // Thread.Sleep.
                        interval = Convert.ToInt32(postgrescmdargs[++i]);
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument interval = " + interval);
                    }
                    else if (key.Equals("-r", StringComparison.Ordinal)) //-r for retry count
                    {
                        maxRetryConnection = Convert.ToInt32(postgrescmdargs[++i]);
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Argument Retry Count= " + maxRetryConnection);
                    }
                    else if (key.Equals("-e", StringComparison.Ordinal))
                    {
                        // -e takes no value, so i is not advanced.
                        isPasswordEncrypted = true;
                        cmonLogger.monitorInfoLog(ce, "parseOption", "Given password is encrypted.");
                    }
                    else if (key.Equals("-D", StringComparison.Ordinal))
                    {
                        // Logging calls after this point use the new level.
                        debugLevel = Convert.ToInt32(postgrescmdargs[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Debug Level = " + debugLevel);
                    }
                }
                // Only -h, -p and -s are required; every other option has a default or is
                // optional.
                if ((!bHost) || (!bPort) || (!bstatsType)) //Check if hostname or port or stats type is not passed.
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-h/--host] , [-p/--port] or [-s/--statsType] are required.");
                    return false;
                }
                if ((StatsTypy) && (ModuleSet))
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Apply either positive filter or negative filter.");
                    return false;
                }
                // Rejects giving only one of -U and -P; neither or both is accepted.
                if (((Upassed == false) && (UyesIsPassed == true)) || ((Upassed == true) && (UyesIsPassed == false)))
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Both username(-U) and password(-P) is mandatory,in case of either username or password is used.");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "parseOption", "Exception = ", e);
                return false;
            }

        }//end parseOption

        /// <summary>
        /// Runs startMonitor on a new thread named from ce and monitorSeqnId, so startMonitorThread
        /// returns while collection continues in the background.
        /// </summary>
        public void runPostgresSQLThread()
        {
            try
            {
                postgresSQLThread = new System.Threading.Thread(startMonitor);
                postgresSQLThread.Name = ce + "_" + monitorSeqnId;
                postgresSQLThread.Start();
                cmonLogger.monitorInfoLog(ce, "runPostgresSQLThread", "PostgresSQLThread started!");
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "runPostgresSQLThread", "Exception in running PostgresSQL Thread.", e);
                closeMonitor();
            }
        }//end of runPostgresSQLThread()

        /// <summary>
        /// checks for the vectorName in positive and negative filter for penFilter and filterInData mode
        /// </summary>
        /// <param name="vectorName">vectoName(for example within snmp MIB it is INSTANCE) to check against the negative/positive filter.</param>
        /// <returns>true if the vectorName matches with the negative filter,or does not match with the positive filter; otherwise false.</returns>
        private bool isPostiveAndNegativeFilter(String vectorName)
        {
            //method is not supposed to do any thing when in noFilter mode
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorDebugLog(ce, "isPostiveAndNegativeFilter", "Method Called.");

            //in penFilter and filterInData modes
            if ((negativeFiltersList != null) && (negativeFiltersList.Count != 0))//execute only in case of filterNegative and noData
            {
                // A non-empty negative list takes precedence over the positive list. Both sides
                // are trimmed and compared ignoring case in the current culture. With negative
                // list ["TEMPLATE0"], " template0" returns true.
                bool found = false;
                for (int i = 0; i <= negativeFiltersList.Count - 1; i++)
                {
                    if (vectorName.Trim().Equals(negativeFiltersList[i].ToString().Trim(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (debugLevel >= CmonLogger.INFO)
                        {
                            cmonLogger.monitorInfoLog(ce, "isPostiveAndNegativeFilter", "found negative filter - " + vectorName);
                        }
                        found = true;
                        break;
                    }
                }
                if (found) //if vectorName match with negative filter
                {
                    return true;
                }
            }
            else if ((positiveFiltersList != null) && (positiveFiltersList.Count != 0)) //execute only in case of filterPositive and noData
            {
                // With positive list ["db1"], "DB1" returns false (kept) and "db2" returns true
                // (excluded).
                bool found = false;
                for (int i = 0; i <= positiveFiltersList.Count - 1; i++)
                {
                    if (vectorName.Trim().Equals(positiveFiltersList[i].ToString().Trim(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (debugLevel >= CmonLogger.INFO)
                        {
                            cmonLogger.monitorInfoLog(ce, "isPostiveAndNegativeFilter", "found positive filter - " + vectorName);
                        }
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    return false;
                }
                return true;
            }
            // With no filter configured, nothing is excluded.
            return false;
        }//end of isPostiveAndNegativeFilter()

        /// <summary>
        /// Thread entry point handed to the Thread in runPostgresSQLThread; the finally block calls
        /// closeMonitor however runOnce ends.
        /// </summary>
        public void startMonitor()
        {
            try
            {
                runOnce();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor [Monitor Sequence Id - " + monitorSeqnId + "] -" + e.Message);
            }
            finally
            {
                closeMonitor();
            }
        }//end startMonitor

        /// <summary>
        /// Converts createAndSendData's result, or any exception it throws, into the success flag
        /// that drives runOnce's retry count.
        /// </summary>
        private bool getAndSetData()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorDebugLog(ce, "getAndSetData", "method called");
            try
            {
                if (!createAndSendData())
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "getAndSetData", "Caught exception in running queries = ", e);
                return false;
            }
        }

        /// <summary>
        /// return data can be false in following cases:
        /// 1. In case of exception (either at connection level or at query level)
        /// </summary>
        /// <returns></returns>
        public bool createAndSendData()
        {
            // Runs one cycle: opens conn, runs every query, builds currVectorMap, applies filters,
            // sends vector lines and a delete line, saves the snapshot and closes conn. An
            // exception inside one query is logged and the remaining queries still run, so a cycle
            // can succeed with partial data.
            if (debugLevel >= CmonLogger.DEBUG)
                cmonLogger.monitorDebugLog(ce, "createAndSendData", "method called.");

            try
            {
                // With no connection object nothing is attempted, and runOnce counts this as a
                // failed cycle.
                if (conn == null)
                {
                    cmonLogger.monitorErrorLog(ce, "createAndSendData", "Connection is not exist. So creating the connection..");
                    return false;
                }
                postgresSqlQueryConfigList = postgresConfig.getPostgresSqlQueryConfig();
                if (debugLevel >= CmonLogger.INFO)
                    cmonLogger.monitorInfoLog(ce, "createAndSendData", "Number of Queries to be executes = " + postgresSqlQueryConfigList.Count);
                // Starts empty each cycle, so only vectors returned in this cycle are sent, and
                // comparing with prevVectDataMap finds the ones that vanished.
                currVectorMap = new Dictionary<string, Dictionary<int, string>>();
                conn.Open();
                foreach (PostgreSQLQueryConfiguration queryConfig in postgresSqlQueryConfigList)
                {
                    // Query text is URL-decoded before use, and "%20" and "+" become spaces. For
                    // example, "SELECT+datname+FROM+pg_database" becomes "SELECT datname FROM
                    // pg_database".
                    String qs = System.Web.HttpUtility.UrlDecode(queryConfig.getQuery());
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorInfoLog(ce, "createAndSendData", "Going to execute Query = " + qs);
                    }
                    vectorColumnId = queryConfig.getVectorColumnID();
                    try
                    {
                        // The using blocks dispose the command and reader after each query, so the
                        // next query on the same connection can open its own reader.
                        using (var cmd = new NpgsqlCommand(qs, conn))
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Dictionary<int, String> tempValuesMap = null;
                                String vectorName = "";
                                // Each non-empty index is read with GetString and the pieces are
                                // joined with "_". For example, indexes ["0","2"] with row values
                                // "mydb" and "public" give "mydb_public". GetString on a non-text
                                // column throws, and the per-query catch then abandons that
                                // query's remaining rows.
                                if (vectorColumnId.Count > 0)
                                {
                                    for (int i = 0; i < vectorColumnId.Count; i++)
                                    {
                                        String tempVectorColumnID = vectorColumnId[i];
                                        if (tempVectorColumnID != null && !tempVectorColumnID.Equals(""))
                                        {
                                            if (vectorName.Equals(""))
                                            {
                                                vectorName = reader.GetString(Convert.ToInt32(vectorColumnId[i]));
                                            }
                                            else
                                            {
                                                vectorName = vectorName + strVectorSeparator + reader.GetString(Convert.ToInt32(vectorColumnId[i]));
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // With no vector columns, every row of the query uses the
                                    // configured fixed name, so several rows merge into one
                                    // vector.
                                    vectorName = queryConfig.getVectorName();
                                }

                                // Spaces, backslashes, dots, ampersands and commas all become "_";
                                // for example, "my db.public" becomes "my_db_public".
                                vectorName = vectorName.Replace(" ", strVectorSeparator).Replace("\\", strVectorSeparator).Replace(".", strVectorSeparator).Replace("&", strVectorSeparator).Replace(",", strVectorSeparator);

                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(ce, "createAndSendData", "VectorName = " + vectorName);
                                }
                                List<PostgreSQLMetricData> metricDataList = queryConfig.getPostgresSQLMetricData();
                                // A name already seen this cycle, from an earlier row or another
                                // query, reuses its slot map. The entry is removed here and
                                // re-added after the update. Each enabled metric overwrites its
                                // destination slot, and other slots keep their earlier values.
                                if (currVectorMap.TryGetValue(vectorName, out tempValuesMap)) // If same vector name returned more then one time from query(which is possible)
                                {
                                    currVectorMap.Remove(vectorName);
                                    foreach (PostgreSQLMetricData mertricData in metricDataList)
                                    {
                                        String multiplyBy = mertricData.getMultiplyBy();
                                        String divideBy = mertricData.getDivideBy();
                                        if(mertricData.getEnableMetric())
                                        {
                                            // Dictionary.Add throws on an existing key, so the old
                                            // value is removed first. A data type other than
                                            // "integer", "bigint" or "double" adds nothing,
                                            // leaving this slot absent.
                                            tempValuesMap.Remove(Convert.ToInt32(mertricData.getDestinationID()));
                                            try
                                            {
                                                // Multiplication happens before division, and the
                                                // integer and bigint branches truncate. For example,
                                                // 7 with multiplyBy 100 and divideBy 3 gives 233,
                                                // while the double branch gives 7.0 * 1 / 2 = 3.5.
                                                if (mertricData.getDataType().Equals("integer"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()),((reader.GetInt32(Convert.ToInt32(mertricData.getColumnID())))* Convert.ToInt32(multiplyBy) / Convert.ToInt32(divideBy)).ToString());
                                                }
                                                else if (mertricData.getDataType().Equals("bigint"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), ((reader.GetInt64(Convert.ToInt32(mertricData.getColumnID())) * Convert.ToInt64(multiplyBy) / Convert.ToInt64(divideBy))).ToString());
                                                }
                                                else if (mertricData.getDataType().Equals("double"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), ((reader.GetDouble(Convert.ToInt32(mertricData.getColumnID()))) * Convert.ToDouble(multiplyBy) / Convert.ToDouble(divideBy)).ToString());
                                                }
                                            }
                                            catch(Exception)//case where value of column is null 
                                            {
                                                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                                {
                                                    cmonLogger.monitorErrorLog(ce, "createAndSendData", "ColumnData is null.Setting column data as NaN");
                                                }
                                                tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), "NaN");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A new vector starts with slots 0 to getTotalCount()-1 all
                                    // set to "NaN", so slots no metric fills still appear. For
                                    // example, a total of 3 with one metric at destination 1
                                    // reading 42 gives {0:"NaN",1:"42",2:"NaN"}.
                                    tempValuesMap = new Dictionary<int, string>();
                                    for (int i = 0; i < postgresConfig.getTotalCount(); i++)
                                    {
                                        tempValuesMap.Add(i, "NaN");
                                    }
                                    foreach (PostgreSQLMetricData mertricData in metricDataList)
                                    {
                                        String multiplyBy = mertricData.getMultiplyBy();
				                        String divideBy = mertricData.getDivideBy();
                                        if(mertricData.getEnableMetric())
                                        {
                                            // Remove comes before Add for the same reason as
                                            // above; a destination ID outside the pre-filled range
                                            // is added as a new slot.
                                            int key = Convert.ToInt32(mertricData.getDestinationID());
                                            String tempValInMap = "NaN";
                                            if (tempValuesMap.TryGetValue(key, out tempValInMap))
                                            {
                                                tempValuesMap.Remove(key);
                                            }
                                            try
                                            {
                                                if (mertricData.getDataType().Equals("integer"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), ((reader.GetInt32(Convert.ToInt32(mertricData.getColumnID()))) * Convert.ToInt32(multiplyBy) / Convert.ToInt32(divideBy)).ToString());
                                                }
                                                else if (mertricData.getDataType().Equals("bigint"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), ((reader.GetInt64(Convert.ToInt32(mertricData.getColumnID())) * Convert.ToInt64(multiplyBy) / Convert.ToInt64(divideBy))).ToString());
                                                }
                                                else if (mertricData.getDataType().Equals("double"))
                                                {
                                                    tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), ((reader.GetDouble(Convert.ToInt32(mertricData.getColumnID()))) * Convert.ToDouble(multiplyBy) / Convert.ToDouble(divideBy)).ToString());
                                                }
                                            }
                                            catch (InvalidCastException)//case where value of column is null 
                                            {
                                                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                                {
                                                    cmonLogger.monitorErrorLog(ce, "createAndSendData", "ColumnData is null.Setting column data as NaN");
                                                }
                                                tempValuesMap.Add(Convert.ToInt32(mertricData.getDestinationID()), "NaN");
                                            }
                                        }
                                    }
                                }

                                // Adding cannot collide, because an existing entry for this name
                                // was removed above.
                                currVectorMap.Add(vectorName, tempValuesMap);
                                // A name seen for the first time gets the next index. For example,
                                // "db1" then "db2" on an empty map get 0 and 1, and later cycles
                                // reuse those indexes.
                                int indexValue = 0;
                                if (!indexResultMap.TryGetValue(vectorName, out indexValue))
                                    indexResultMap.Add(vectorName, indexResultMap.Count);
                                // Vectors are inserted first and filtered afterwards. An excluded
                                // vector is removed from both maps, so it gets no line and no
                                // index.
                                if (isPostiveAndNegativeFilter(vectorName))
                                {
                                    // This repeats the positive check with exact, case-sensitive
                                    // Equals. isPostiveAndNegativeFilter already found no trimmed,
                                    // case-insensitive match, so this loop finds none either and
                                    // the vector is removed.
                                    if (positiveFiltersList != null && positiveFiltersList.Count!=0)
                                    {
                                        int i;
                                        for (i = 0; i < positiveFiltersList.Count; i++)
                                        {
                                            if (vectorName.Equals(positiveFiltersList[i]))
                                            {
                                                break;
                                            }
                                        }
                                        if (i == positiveFiltersList.Count)
                                        {
                                            currVectorMap.Remove(vectorName);
                                            indexResultMap.Remove(vectorName);
                                        }
                                    }
                                    else
                                    {
                                        // Removes the vector on the same trimmed, case-insensitive
                                        // match the filter check uses.
                                        for (int i = 0; i < negativeFiltersList.Count; i++)
                                        {
                                            if (vectorName.Trim().Equals(negativeFiltersList[i].ToString().Trim(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                currVectorMap.Remove(vectorName);
                                                indexResultMap.Remove(vectorName);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (NpgsqlException pe)
                    {
                        // Query errors are logged and the loop moves on to the next query; rows
                        // already read from the failed query stay in currVectorMap.
                        cmonLogger.monitorStackTraceLog(ce, "createAndSendData", "NpgSqlException = ", pe);
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorStackTraceLog(ce, "createAndSendData", "Exception", e);
                    }
                }
                // A vector is deleted when it was sent in the previous cycle but is missing now.
                // Each entry is "index:name " using the index kept in indexResultMap, for example
                // "1:db2 ".
                StringBuilder deleteVectors = new StringBuilder();
                if (prevVectDataMap != null && prevVectDataMap.Count > 0)
                {
                    foreach (String s in prevVectDataMap.Keys)
                    {
                        if (!currVectorMap.ContainsKey(s))
                        {
                            deleteVectors.Append(indexResultMap[s].ToString() + ":" + s + " ");
                        }
                    }
                    prevVectDataMap.Clear();
                }
                foreach (String vector in currVectorMap.Keys)
                {
                    // Values are written in the slot map's enumeration order, each followed by a
                    // space.
                    StringBuilder str = new StringBuilder();
                    foreach (String tempstr in currVectorMap[vector].Values)
                    {
                        str.Append(tempstr).Append(" ");
                    }
                    // A vector named "custom_monitor", in any case, is sent as bare values without
                    // index or name.
                    if (!vector.Equals("custom_monitor", StringComparison.CurrentCultureIgnoreCase)) //sending Vector Data.
                    {
                        StringBuilder vectorData = new StringBuilder();
                        // Inbound mode omits the monitor ID; otherwise each line starts with
                        // getMonitorId() and a colon. For example, inbound with index 2, prefix
                        // "prod", vector "mydb" and values "5 NaN " gives "2:prod_mydb|5 NaN \n".
                        // With monitor ID 7 outbound it becomes "7:2:prod_mydb|5 NaN \n".
                        if (this.windowMonArgs.getIsInBound())
                        {
                            if (vecPrefix != null && vecPrefix!="")
                            {
                                vectorData = vectorData.Append(indexResultMap[vector]).Append(":").Append(vecPrefix).Append(strVectorSeparator).Append(vector);
                            }
                            else
                            {
                                vectorData = vectorData.Append(indexResultMap[vector]).Append(":").Append(vector);
                            }
                        }
                        else
                        {
                            if (vecPrefix != null && vecPrefix!="")
                            {
                                vectorData = vectorData.Append(monParameters.getMonitorId()).Append(":").Append(indexResultMap[vector]).Append(":").Append(vecPrefix).Append(strVectorSeparator).Append(vector);
                            }
                            else
                            {
                                vectorData = vectorData.Append(monParameters.getMonitorId()).Append(":").Append(indexResultMap[vector]).Append(":").Append(vector);
                            }
                        }
                        sendData(vectorData.ToString() + "|" + str + "\n");
                    }
                    else //sending custom monitor data
                    {
                        cmonLogger.monitorDebugLog(ce, "createAndSendData", "Sending Custom Monitor Data.");
                        if (this.windowMonArgs.getIsInBound())
                        {
                            sendData(str + "\n");
                        }
                        else
                        {
                            sendData(monParameters.getMonitorId() + ":" + str + "\n");
                        }
                    }
                }
                // The delete line goes after this cycle's vector lines: an optional monitor ID
                // prefix, then "DELETE_VECTOR|" and the entries, for example "DELETE_VECTOR|1:db2
                // \n".
                if (deleteVectors.Length > 0)
                {
                    if (debugLevel >= CmonLogger.INFO)
                        cmonLogger.monitorInfoLog(ce, "createAndSendData", "Sending Delete Vector = " + deleteVectors);
                    sendData((this.windowMonArgs.getIsInBound() ? "" : monParameters.getMonitorId() + ":") + "DELETE_VECTOR|" + deleteVectors.ToString() + "\n");
                }
                deleteVectors = null;
                // The snapshot is a new outer dictionary, so building currVectorMap in the next
                // cycle does not change it. Only its keys are read later.
                prevVectDataMap = new Dictionary<String, Dictionary<int, String>>(currVectorMap);
                // The connection is closed after every successful cycle and reopened by the next
                // call.
                conn.Close();
            }
            catch (Exception e)
            {
                // Any exception outside the per-query block, such as conn.Open failing, ends the
                // cycle with false, and steps not yet reached in this cycle are skipped.
                cmonLogger.monitorStackTraceLog(ce, "createAndSendData", "caught exception in getting stats from PostgreSQL Server", e);
                conn.Close();
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Holds one configured query: its text, the column indexes that form vector names, a fixed
    /// vector name used when there are none, and the metrics read from each row. The getters return
    /// the stored lists themselves, so later additions through addToVectorColumnId or
    /// addPostgresSQLMetricData are visible to the caller.
    /// </summary>
    public class PostgreSQLQueryConfiguration
    {
        private String query;
        private string vectorName;
        /// <summary>
        /// Kept as strings; createAndSendData converts each non-empty entry with Convert.ToInt32
        /// when reading a row.
        /// </summary>
        private List<string> vectorColumnID = new List<string>();
        private List<PostgreSQLMetricData> postgresMetricList = new List<PostgreSQLMetricData>();

        /// <summary>
        /// Only the query is set here; the vector name stays null until setVectorName is called,
        /// and both lists start empty.
        /// </summary>
        public PostgreSQLQueryConfiguration(string query)
        {
            this.query = query;
        }

        public String getQuery()
        {
            return query;
        }

        public void addToVectorColumnId(string columnID)
        {
            vectorColumnID.Add(columnID);
        }

        public List<String> getVectorColumnID()
        {
            return vectorColumnID;
        }

        public void setVectorName(string vectorName)
        {
            this.vectorName = vectorName;
        }

        /// <summary>
        /// createAndSendData uses this name only when the vector column list is empty.
        /// </summary>
        public string getVectorName()
        {
            return vectorName;
        }

        public void addPostgresSQLMetricData(PostgreSQLMetricData metricData)
        {
            postgresMetricList.Add(metricData);
        }

        public List<PostgreSQLMetricData> getPostgresSQLMetricData()
        {
            return postgresMetricList;
        }
    }//end of class
}
