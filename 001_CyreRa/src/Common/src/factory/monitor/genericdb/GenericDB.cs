/*
 * Polls a SQL Server, MySQL or PostgreSQL database on a fixed interval and sends each query result
 * as vector lines to the monitor's receiver. startMonitorThread passes the command tokens to
 * parseOption, which builds the configuration, resolves tier and server names and loads the
 * connection-string template; it then starts a thread that runs runOnce. runOnce connects with
 * retries and prepares the query once through checkAndReplacePSQuery. It then loops per sample:
 * populateData runs the query for a sliding time window and fills statsMap, and printData turns
 * statsMap into id-keyed lines plus NaN and delete messages. Connection objects, vector-id maps,
 * retry count and the prevTime/currTime window are instance fields shared by these methods and the
 * close helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using MySql.Data.MySqlClient;
using Npgsql;

using NpgsqlTypes;
using log4net;
using Newtonsoft.Json.Linq;

namespace CyreRa.genericdb
{
    /// <summary>
    /// Members used here but not declared in this class, such as logEvent, sendData, closeMonitor,
    /// isMonClosed, monExecutor and monitorSeqnID, come from Generic_monitor.
    /// </summary>
    public class GenericDB : Generic_monitor
    {
        /// <summary>
        /// Copies the shared monitor context into fields and reads the test run, partition and
        /// debug level once, for later log calls and test-over checks. The network stream is taken
        /// only when a client socket exists. The logger is keyed by testRun_partition with pattern
        /// TR plus the test run, e.g. test run 1234 and partition 5 give "1234_5" and "TR1234".
        /// </summary>
        public GenericDB(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils,
            MonitorDataContainer dataContainer)
        {
            this.ce = "GenericDB";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;
            this.strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            this.debugLevel = windowMonArgs.getDebugLevel();
            if (monParameters.getClientSocket() != null)
            {
                this.socket = monParameters.getClientSocket();
                this.stream = socket.GetStream();
            }

            string safeValue = strTestRun + "_" + partitionID;
            string pattern = @"TR" + strTestRun;
            cmonLogger = new CmonLogger(safeValue, pattern);
        }

        public override void startMonitorThread()
        {
            string methodName = "startMonitorThread";
            cmonLogger.monitorDebugLog(this.ce, methodName, "Method Called. Argument to be parsed by monitor - " + monParameters.getCmdArgs());
            // The tokens handed to parseOption start right after the first occurrence of the
            // generic-DB monitor keyword, so the keyword and anything before it are ignored.
            var monCmdArgs = monParameters.getCmdArgs();
            //monCmdArgs will contain string after GenericDBMonitor from data monitor
            List<string> commandList = CmonUtils.getCommandTokensList(monCmdArgs.Substring((monCmdArgs.IndexOf(TalvaRen.CM_GENERIC_DB_MONITOR) + (TalvaRen.CM_GENERIC_DB_MONITOR.Length))));
            // A false result covers bad arguments, a failed config-file load and a failed
            // connection-URL lookup; in each case the monitor closes without retry and no polling
            // thread is started.
            if (!parseOption(commandList))
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Error in parsing monitor arguments. So, closing monitor.");
                this.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                return;
            }
            this.runGenericDBMonThread();
        }

        public void runGenericDBMonThread()
        {
            String methodName = "runGenericDBMonThread";
            try
            {
                // A dedicated thread is started only when monExecutor is null; otherwise nothing
                // starts here. The thread name combines the monitor label with the sequence ID, so
                // threads of several monitors can be told apart in logs.
                if (monExecutor == null)
                {
                    dbThread = new Thread(startMonitor);
                    dbThread.Name = ce + "_" + getMonitorSeqnID().ToString();
                    dbThread.Start();

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(this.ce, methodName, "GenericDB Thread Started for Sequence id - " + getMonitorSeqnID().ToString());
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Exception in start thread", e);
                // Any failure to create or start the thread closes the monitor through the
                // no-argument closeMonitor.
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Builds the configuration from the tokens, then in order loads an optional config file,
        /// resolves tier and server names, copies the interval and looks up the connection-URL
        /// template. Returns false after usage if the file cannot be loaded, otherwise the result
        /// of getConnectionUrl. Any exception is logged, reported as a Critical event, resources
        /// are closed, the monitor is closed without retry and false is returned.
        /// </summary>
        public bool parseOption(List<string> args)
        {
            string methodName = "parseOption";
            cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called.");
            try
            {
                // The argument parser returns the configuration object that every later method
                // reads, or null when the tokens cannot be parsed.
                configuration = new GenericDBMonitorArgumentParser(cmonLogger, this, cmonUtils, monParameters).parseArgument(args);

                if (configuration == null)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Error in parsing arguments, hence closing the monitor.");
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                }
                cmonLogger.monitorDebugLog(this.ce, methodName, "Monitor confiuration object intialize with properties = " + configuration.ToString());
                // The file step runs when either a config file path or an inline monitor config is
                // non-empty; on failure outMessage holds the reason, which usage reports together
                // with the option list.
                if ((configuration.getConfigFilePath() != null && !configuration.getConfigFilePath().Equals("")) || (configuration.getMonConfig() != null && !configuration.getMonConfig().Equals("")))
                {
                    StringBuilder outMessage = new StringBuilder();
                    if (!GenericDBFileParser.parseAndLoadMonitorConfigFile(cmonLogger, configuration, outMessage, this))
                    {
                        usage(outMessage.ToString());
                        return false;
                    }
                }
                // When the tier option equals the TIER placeholder, case-insensitively, it is
                // replaced by the first part of this monitor's vector name; any other value is
                // kept as given. tierServer then starts with the tier and a trailing separator.
                // Example with separator '>' and vector name "T1>S1": a placeholder tier becomes
                // "T1" and tierServer becomes "T1>".
                if (configuration.getTier() != null && configuration.getTier().Length > 0)
                {
                    // The separator is converted to a single char for Split; a vector name with
                    // fewer than two parts leaves the option unchanged.
                    string[] vecParts = monParameters.getVectorName().Split(Convert.ToChar(monParameters.getMonVectorSeperator()));
                    if (vecParts.Length >= 2)
                    {
                        if (configuration.getTier().Equals(GerericDBConstants.TIER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            configuration.setTier(vecParts[0]);
                        }
                    }
                    tierServer = configuration.getTier() + monParameters.getMonVectorSeperator();
                    cmonLogger.monitorDebugLog(this.ce, methodName, "Actual Tier - " + tierServer);
                }
                // The same rule applies to the server, using the second part of the vector name,
                // and the result is appended to tierServer. Continuing the example, tierServer
                // becomes "T1>S1>". If only the server is set, tierServer holds just the server
                // and its separator.
                if (configuration.getServer() != null && configuration.getServer().Length > 0)
                {
                    string[] vecParts = monParameters.getVectorName().Split(Convert.ToChar(monParameters.getMonVectorSeperator()));
                    if (vecParts.Length >= 2)
                    {
                        if (configuration.getServer().Equals(GerericDBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            configuration.setServer(vecParts[1]);
                        }
                    }
                    tierServer = tierServer + configuration.getServer() + monParameters.getMonVectorSeperator();
                    cmonLogger.monitorDebugLog(this.ce, methodName, "Actual Server - " + tierServer);

                }
                // The interval is in milliseconds and is used by Thread.Sleep both between samples
                // and between connection retries.
                interval = configuration.getInterval();
                return getConnectionUrl();
            }
            catch (Exception exc)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Exception in initializing configuration object - ", exc);
                try
                {
                    // The event is sent in its own try so that a failing event send does not skip
                    // the resource and monitor close that follow.
                    logEvent("Critical", "Exception in initializing configuration object. Error: " + exc.Message);
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Unable to send log event -" + e);
                }
                closeResource();
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
            return false;
        }
        /// <summary>
        /// Looks up the connection-string template for the configured driver class and auth type in
        /// a JSON file, matching keys case-insensitively at each level. If the CONNECTION_URL
        /// section or the driver entry is absent, or the value found is empty, connUrl is left
        /// unchanged and true is still returned. Read, parse and lookup exceptions return false.
        /// </summary>
        private bool getConnectionUrl()
        {

            string methodName = "getConnectionUrl";
            try
            {
                
                // The file sits in a sys folder next to the folder that holds the assembly: for an
                // assembly at X/bin/a.dll the two GetDirectoryName calls give X, so the path is
                // X/sys/ followed by the file name.
                string connURLLocation = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(
                        (typeof(DBJsonParser)).Assembly.Location)) + System.IO.Path.DirectorySeparatorChar + "sys"
                        + System.IO.Path.DirectorySeparatorChar + GerericDBConstants.GENERIC_DB_CONFIGURATION_FILE;

                // JObject.Parse throws on text that is not a JSON object, so invalid content ends
                // in the catch and returns false.
                JObject jsonObject = JObject.Parse(File.ReadAllText(connURLLocation));

                if (jsonObject == null)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Configuration file " + connURLLocation + " is not in JSON format");
                    return false;
                }

                if (jsonObject.GetValue(GerericDBConstants.CONNECTION_URL, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    var connURLObject = (JObject)jsonObject.GetValue(GerericDBConstants.CONNECTION_URL, StringComparison.CurrentCultureIgnoreCase);
                    if (connURLObject.GetValue(configuration.getDriverClassName(), StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        // Two-level lookup: driver class name, then auth type. When the auth-type
                        // key is absent the value is null, ToString on it throws, and the catch
                        // returns false.
                        var driverClassType = ((JObject)connURLObject.GetValue(configuration.getDriverClassName(), StringComparison.CurrentCultureIgnoreCase)).GetValue(configuration.getAuthType(), StringComparison.CurrentCultureIgnoreCase);
                        string url = driverClassType.ToString();
                        CmonLogger.debugLog(this.ce, methodName, "URL - " + url);
                        if (url != null && url.Length > 0)
                        {
                            // The stored template still contains ${...} placeholders; connect
                            // fills them on every connection attempt.
                            configuration.setConnUrl(url);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Error in getting connection url - ", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Thread entry point. runOnce loops until the monitor is closed; anything it throws is
        /// logged with the sequence ID, then resources and the monitor are closed.
        /// </summary>
        public void startMonitor()
        {
            string methodName = "startMonitor";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called.");
            }
            try
            {
                runOnce();
            }
            catch (Exception exc)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Caught Exception in start monitor for monitor sequence Id - " + this.monitorSeqnID.ToString() + " -" + exc.Message);
                this.closeResource();
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Closes in dependency order: reader, then command, then connection. The reader and
        /// command helpers return early on null and catch their own close errors, so a failure
        /// there still lets the following steps run.
        /// </summary>
        public void closeResource()
        {
            string methodName = "closeResource";
            try
            {
                closeIDbReader();
                closeIDbCommand();
                closeConnection();
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Error in closing resources - ", e);
            }
        }

        /// <summary>
        /// Works in two phases. First, when the initial connect returns FALSE, it retries every
        /// interval until it connects, the test ends or currRetry reaches the configured maximum.
        /// Second, it prepares the query once and loops per sample: check for test end, run the
        /// query, print or handle the failure, then sleep for what is left of the interval and
        /// slide the time window.
        /// </summary>
        public void runOnce()
        {
            string methodName = "runOnce";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called.");
            }
            try
            {
                byte rCode = connect();
                if (rCode == GenericDB.FALSE)
                {
                    while (!isMonClosed)
                    {
                        // A value of 1 means the test run has ended, so resources and the monitor
                        // are closed without retry; there is no break, so the rest of this
                        // iteration still runs.
                        int isTestOver = cmonUtils.isTestOver(strTestRun, partitionID);
                        if (isTestOver == 1)
                        {
                            cmonLogger.monitorDebugLog(this.ce, methodName, "Test is over = " + strTestRun);
                            this.closeResource();
                            closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                        }
                        // With a maximum of 3, counts 0 to 2 log a retry event, count 3 logs the
                        // limit message and closes the monitor, and counts above 3 send nothing
                        // more. The equality test makes the limit message fire only once.
                        if (currRetry >= configuration.getMonitorRetryConnection())
                        {
                            if (currRetry == configuration.getMonitorRetryConnection())
                            {
                                cmonLogger.monitorErrorLog(this.ce, methodName, "Critical: Current retry ("
                                    + currRetry.ToString() + ") exceed maximum retry limit = "
                                    + configuration.getMonitorRetryConnection().ToString() + ". So closing monitor.");
                                logEvent("Critical", "Current retry (" + currRetry.ToString()
                                    + ") exceed maximum retry limit = " + configuration.getMonitorRetryConnection().ToString()
                                    + ". So closing monitor.");
                                this.closeResource();
                                this.closeMonitor();
                            }
                        }
                        else
                        {
                            logEvent("Critical", "Connection is not establised for Server url ("
                                 + configuration.getDatabaseURL() + ") so monitor going to retry. Current Retry Count = " + currRetry.ToString()
                                 + ", Max retry = " + configuration.getMonitorRetryConnection().ToString());
                            cmonLogger.monitorErrorLog(this.ce, methodName, "Connection is not establised for Server url ("
                                 + configuration.getDatabaseURL() + ") so monitor going to retry. Current Retry Count = " + currRetry.ToString()
                                 + ", Max retry = " + configuration.getMonitorRetryConnection().ToString());
                        }
                        // A successful reconnect leaves the loop without incrementing currRetry or
                        // sleeping.
                        rCode = connect();
                        if (rCode == GenericDB.TRUE)
                        {
                            break;
                        }
                        currRetry++;
                        Thread.Sleep(interval);
                    }
                }
                else if (rCode == GenericDB.EXIT)
                {
                    // EXIT from the first connect closes the monitor with retry; execution then
                    // continues to the sampling setup below.
                    closeMonitor(TalvaRen.MONITOR_RETRY);
                }

                // The query text and its parameter names are prepared once and reused for every
                // sample; currRetry restarts at 0 for the sampling phase and currTime becomes the
                // end of the first window.
                List<string> queryParams = this.checkAndReplacePSQuery();
                currRetry = 0;
                currTime = CmonUtils.getCurrentMilliSeconds();
                while (!isMonClosed)
                {
                    int isTestOver = cmonUtils.isTestOver(strTestRun, partitionID);
                    if (isTestOver == 1)
                    {
                        cmonLogger.monitorDebugLog(this.ce, methodName, "Test is over = " + strTestRun);
                        this.closeResource();
                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    }
                    int timeToProcesSample = 0;
                    // prevTime stays 0 until one full sleep has passed, so the first pass only
                    // sleeps; the first query therefore covers about one interval, from the first
                    // currTime to the next.
                    if (prevTime == 0)
                    {
                        cmonLogger.monitorInfoLog(this.ce, methodName, "Skiping first sample due to previous sample time is not initialied");
                    }
                    else
                    {
                        long sampleStartTime = CmonUtils.getCurrentMilliSeconds();
                        rCode = this.populateData(queryParams);

                        // Processing time covers populateData as a whole, including any reconnect,
                        // query execution and result parsing, and is later subtracted from the
                        // interval.
                        timeToProcesSample = Convert.ToInt32(CmonUtils.getCurrentMilliSeconds() - sampleStartTime);
                        if (monParameters != null)
                        {
                            // With more than one sample per message, each sample is framed by
                            // SAMPLE_BEGIN and SAMPLE_END; SAMPLE_BEGIN is sent after the query,
                            // whatever its outcome.
                            if (monParameters.getNumSamples() > 1)
                            {
                                this.sendData("SAMPLE_BEGIN\n");
                            }
                        }
                        // TRUE resets the retry count and sends the captured data; printData
                        // returns EXIT when sending fails, which closes the monitor with retry.
                        if (rCode == GenericDB.TRUE)
                        {
                            currRetry = 0;
                            byte printCode = this.printData();
                            if (printCode == GenericDB.EXIT)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Metrics is not sent to NS/NDE, may be connection closed from other side, so monitor is closed");
                                this.closeResource();
                                closeMonitor(TalvaRen.MONITOR_RETRY);
                            }
                        }
                        else if (rCode == GenericDB.FALSE)
                        {
                            // At exactly the maximum retry count the vectors are dropped through
                            // printNanData(false), which sends a delete message for dynamic
                            // monitors and clears the maps; above the maximum nothing is sent.
                            // Below the maximum a retry event is logged.
                            if (currRetry >= configuration.getMonitorRetryConnection())
                            {
                                if (currRetry == configuration.getMonitorRetryConnection())
                                {
                                    logEvent("Critical", "Current retry (" + currRetry.ToString()
                                         + ") exceed maximum retry limit = " + configuration.getMonitorRetryConnection().ToString()
                                         + ". So closing monitor.");
                                    this.printNanData(false);
                                }
                            }
                            else
                            {
                                logEvent("Critical", "Connection is not establised for Server url ("
                                     + configuration.getDatabaseURL() + ") so monitor going to retry. Current Retry Count = " + currRetry.ToString()
                                     + ", Max retry = " + configuration.getMonitorRetryConnection().ToString());
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Connection is not establised for Server url ("
                                     + configuration.getDatabaseURL() + ") so monitor going to retry. Current Retry Count = " + currRetry.ToString()
                                     + ", Max retry = " + configuration.getMonitorRetryConnection().ToString());
                                // currRetry is 0 on the first failure after a success, so NaN
                                // values are sent only from the second consecutive failure on.
                                if (currRetry != 0)
                                {
                                    this.printNanData(true);
                                }
                            }
                            // A FALSE reconnect counts one retry, sleeps a full interval, closes
                            // the sample frame and skips the timestamp update at the end of the
                            // loop, so prevTime and currTime keep their values and the next query
                            // uses the same window. Any other result falls through, and no data is
                            // printed for this sample.
                            rCode = connect();
                            if (rCode == GenericDB.FALSE)
                            {
                                currRetry++;
                                Thread.Sleep(interval);
                                if (monParameters != null && monParameters.getNumSamples() > 1)
                                {
                                    this.sendData("SAMPLE_END\n");
                                }
                                continue;
                            }
                        }
                        else
                        {
                            // EXIT from populateData, after a query error, a null result, a parser
                            // status message or a connect EXIT, closes resources and the monitor.
                            this.closeResource();
                            this.closeMonitor();
                        }
                        if (monParameters != null)
                        {
                            if (monParameters.getNumSamples() > 1)
                            {
                                this.sendData("SAMPLE_END\n");
                            }
                        }
                    }
                    // Sleeps only for the rest of the interval. Example: an interval of 10000 ms
                    // and a sample that took 2500 ms give a 7500 ms sleep. If the sample took
                    // 10000 ms or more, sleepTime is below 1, so there is no sleep and the window
                    // slides at once. A sample measured at 0 ms, or the skipped first pass, sleeps
                    // the full interval.
                    int sleepTime = interval;
                    if (timeToProcesSample > 0)
                    {
                        sleepTime = interval - timeToProcesSample;
                        if (debugLevel >= CmonLogger.DEV_LEVEL)
                        {
                            cmonLogger.monitorInfoLog(this.ce, methodName, "Time Taken in processing sample = " + timeToProcesSample.ToString() + ", sleep interval = " + sleepTime.ToString());
                        }
                        if (sleepTime < 1)
                        {
                            if (debugLevel >= CmonLogger.DEV_LEVEL)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Time Taken in processing sample = " + timeToProcesSample.ToString()
                                + " is more then or equal inteval, so monitor continue to next sample.");
                            }
                            prevTime = currTime;
                            currTime = CmonUtils.getCurrentMilliSeconds();
                            continue;
                        }
                    }
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(this.ce, methodName, "Thread sleeping for = " + sleepTime.ToString());
                    }
                    Thread.Sleep(sleepTime);
                    // The window slides after the sleep: the old end becomes the new start and the
                    // new end is now, so consecutive queries cover adjacent time ranges.
                    prevTime = currTime;
                    currTime = CmonUtils.getCurrentMilliSeconds();
                    if (debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        cmonLogger.monitorInfoLog(this.ce, methodName, "For next sample Prev Time Stamp = " + prevTime.ToString() + ", Current Time = " + currTime.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Caught Exception in runOnce for monitor [Sequence Id - "
                    + monitorSeqnID.ToString() + " ] - " + exc);
                this.closeResource();
                this.closeMonitor();
            }
        }

        private List<string> checkAndReplacePSQuery()
        {
            String methodName = "checkAndReplacePSQuery";
            List<string> queryParam = new List<string>();

            try
            {
                String urlQuery = configuration.getQuery();
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(this.ce, methodName, "Method called. Query = " + urlQuery);
                }
                // Index 0 is filled now and overwritten with the rewritten text at the end, so
                // populateData can always read queryParams[0].
                queryParam.Add(urlQuery);
                if (configuration.getQueryStatementType() == GenricDBConfiguration.PARAMETERIZED_QUERY)
                {
                    if (urlQuery.IndexOf(GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER) > (-1))
                    {
                        // Replace rewrites every occurrence, but the name is added once, so a
                        // single bound parameter serves all of them.
                        urlQuery = urlQuery.Replace(GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER, ("@" +
                                GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER));
                        queryParam.Add(GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER);
                    }
                    if (urlQuery.IndexOf(GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER) > (-1))
                    {
                        urlQuery = urlQuery.Replace(GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER, ("@" +
                                GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER));
                        queryParam.Add(GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER);
                    }
                    // The constant is used as a regex pattern, and the lookahead (?!STAMP) skips
                    // any occurrence directly followed by STAMP, so a time token is not matched
                    // inside a longer timestamp token.
                    if (Regex.IsMatch(urlQuery, GenricDBConfiguration.CURR_TIME_PARAMETER + "(?!STAMP)"))
                    {
                        urlQuery = Regex.Replace(urlQuery, GenricDBConfiguration.CURR_TIME_PARAMETER + "(?!STAMP)", ("@" +
                                GenricDBConfiguration.CURR_TIME_PARAMETER));
                        queryParam.Add(GenricDBConfiguration.CURR_TIME_PARAMETER);
                    }
                    if (Regex.IsMatch(urlQuery, GenricDBConfiguration.PREV_TIME_PARAMETER + "(?!STAMP)"))
                    {
                        urlQuery = Regex.Replace(urlQuery, GenricDBConfiguration.PREV_TIME_PARAMETER + "(?!STAMP)", ("@" +
                                GenricDBConfiguration.PREV_TIME_PARAMETER));
                        queryParam.Add(GenricDBConfiguration.PREV_TIME_PARAMETER);
                    }
                }
                // $TEST_RUN is substituted as text for both query types, not bound as a parameter,
                // so its value becomes part of the SQL.
                if (urlQuery.IndexOf("$TEST_RUN") > (-1))
                {
                    urlQuery = urlQuery.Replace("$TEST_RUN", configuration.getTestRunParamValue().ToString());
                    if (debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        cmonLogger.monitorDebugLog(this.ce, methodName, "Replacing Test Run in Query = " + configuration.getTestRunParamValue().ToString());
                    }
                }
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorDebugLog(this.ce, methodName, "Query = " + urlQuery);
                }
                queryParam[0] = urlQuery;
            }
            catch (Exception exc)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Error in creating runtime query -", exc);
            }
            return queryParam;
        }

        /// <summary>
        /// Byte result codes returned by connect, populateData and printData and compared in
        /// runOnce: TRUE is success, FALSE leads to a retry, EXIT in most paths leads to closing
        /// the monitor.
        /// </summary>
        public static byte EXIT = 2;
        public static byte FALSE = 0;
        public static byte TRUE = 1;

        /// <summary>
        /// Provider objects for the current connection; reader and command live for one query and
        /// are closed in populateData's finally, while conn may be kept across samples.
        /// </summary>
        private IDbConnection conn = null;
        private IDbCommand command = null;
        private IDataReader reader = null;

        private GenricDBConfiguration configuration = null;
        private Thread dbThread = null;
        /// <summary>
        /// Milliseconds; replaced by the configured interval in parseOption.
        /// </summary>
        private int interval = 10000; //interval for monitor
        /// <summary>
        /// Per vector, the count of consecutive samples in which a known vector was missing; it
        /// drives the NaN-then-delete decision in getDeleteVectorsFromSample and returns to 0
        /// whenever the vector is seen.
        /// </summary>
        private Dictionary<string, long> occuranceCountVecMap = new Dictionary<string, long>();
        /// <summary>
        /// Vector name to space-separated metric values for the latest sample; replaced as a whole
        /// by each successful query.
        /// </summary>
        private Dictionary<string, string> statsMap = new Dictionary<string, string>();
        /// <summary>
        /// Vector name to the numeric id used in sent lines. Ids come from vecSeqIdCount, which
        /// only increases, so a name that is removed and later seen again gets a new id.
        /// </summary>
        private ConcurrentDictionary<string, int> vecSeqIDMap = new ConcurrentDictionary<string, int>();
        private int vecSeqIdCount = 0;
        private int currRetry = 0;
        /// <summary>
        /// printNaN starts as one NaN and, on the first non-empty sample, gains one NaN per extra
        /// value in the first vector's data, e.g. "10 20 30" makes it "NaN NaN NaN"; isFirstTime
        /// limits this to once.
        /// </summary>
        private bool isFirstTime = true;
        private string printNaN = "NaN"; // Used to print NaN after current retry  = max retry
        private string vectorPrefix;

        //date calculation attributes
        private long currTime = 0;
        /// <summary>
        /// Epoch milliseconds that bound the query window, prevTime the start and currTime the end;
        /// prevTime stays 0 until the first sleep completes.
        /// </summary>
        private long prevTime = 0;
        private long queryExecutionTimeMillis = 0;

        /// <summary>
        /// Tier and server names with trailing separators, e.g. "T1&gt;S1&gt;", set in parseOption;
        /// empty when neither option is given.
        /// </summary>
        private string tierServer = "";

        /// <summary>
        /// Returns TRUE at once when a connection exists that is not closed. Otherwise fills the
        /// template placeholders, creates a provider connection and opens it. Exceptions deriving
        /// from DbException, which include the provider exceptions thrown by Open, return EXIT;
        /// other exceptions return FALSE, as does an unrecognised provider.
        /// </summary>
        public byte connect()
        {
            string methodName = "connect";
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called.");
            }

            StringBuilder connectionURL = null;
            try
            {
                // Any state other than Closed, such as Open, Connecting or Broken, counts as
                // connected here.
                if (conn == null || conn.State == ConnectionState.Closed)
                {
                    cmonLogger.monitorInfoLog(this.ce, methodName, "Going to connect for "
                        + configuration.getDriverClassName() + " Database Server - " + configuration.getHost());
                }
                else
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorInfoLog(this.ce, methodName, "Connection already established to Database Server "
                        + configuration.getHost());
                    }
                    return GenericDB.TRUE;
                }
                // A fresh builder from the stored template on each attempt, so the template in
                // configuration keeps its placeholders for the next try.
                connectionURL = new StringBuilder(configuration.getConnUrl());

                connectionURL.Replace("${Server}", configuration.getHost());
                connectionURL.Replace("${Port}", (configuration.getPort()));
                connectionURL.Replace("${dbName}", configuration.getDbName());
                connectionURL.Replace("${Timezone}", configuration.getTimezone());
                // If either the user name or the password is empty, neither placeholder is
                // replaced and both stay in the text.
                if (!configuration.getUserName().Equals("") && !configuration.getPassword().Equals(""))
                {
                    if (configuration.getEncryptedPassWord())
                    {    
                        // When the password is flagged as encrypted, the decrypted value goes into
                        // the connection string while the stored value stays encrypted.
                        string decryptedPassword = CmonUtils.decrypt(configuration.getPassword());
                        connectionURL.Replace("${Username}", configuration.getUserName());
                        connectionURL.Replace("${Password}", decryptedPassword);
                    }
                    else
                    {
                        connectionURL.Replace("${Username}", configuration.getUserName());
                        connectionURL.Replace("${Password}", configuration.getPassword());
                    }
                }
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorInfoLog(this.ce, methodName, "Connection URL" + configuration.getConnUrl());
                }
                // The provider is chosen from the lowercased database URL, not from the filled
                // template.
                conn = this.getDataConnection(connectionURL.ToString(), configuration.getDatabaseURL().ToLower());
                if (conn == null)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Unable to get connection object so closing monitor for sequence id - " + getMonitorSeqnID());
                    return GenericDB.FALSE;
                }

                // Open is the step that contacts the server; its provider exceptions land in the
                // DbException catch and return EXIT.
                conn.Open();

                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorInfoLog(this.ce, methodName, "Connection to database established succesfully. Connection URL ="
                            + configuration.getConnUrl());
                }
            }
            catch (DbException sqe)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "unable to connect database for connectionURL - " + configuration.getConnUrl(), sqe);
                connectionURL = null;
                return GenericDB.EXIT;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Unable to connect database for connectionUrl - " + configuration.getConnUrl(), e);
                connectionURL.Clear();
                return GenericDB.FALSE;
            }
            return GenericDB.TRUE;
        }

        //This method will use to send nan data after connection closed or somehow any exception comes.
        private void printNanData(bool retryStatus)
        {
            // With retryStatus true, sends placeholder values for the current sample: one printNaN
            // line for a custom monitor, otherwise one "id|NaN..." line per known vector. With
            // false, a dynamic monitor first announces removal of every known vector in one
            // DELETE_VECTOR line of id:name pairs separated by spaces; then, for any monitor type,
            // statsMap and vecSeqIDMap are cleared, so vectors seen later are announced again with
            // new ids. Any send error closes the monitor.
            string methodName = "printNanData";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "method called.");
            }

            try
            {
                int vectorId;
                if (retryStatus)
                {
                    if (configuration.getMonitorType().Equals(GenricDBConfiguration.CUSTOM_MONITOR,
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorInfoLog(this.ce, methodName, "Sending NaN data = " + printNaN);
                        }
                        // The monitor-ID prefix is added only in single-sample mode for a monitor
                        // that is not inbound; otherwise the line is sent bare. Every data line
                        // sent by this class follows the same rule.
                        if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                        {
                            this.sendData(windowMonArgs.getMonID() + ":" + printNaN + "\n");
                        }
                        else
                        {
                            this.sendData(printNaN + "\n");
                        }
                    }
                    else
                    {
                        foreach (string vecName in vecSeqIDMap.Keys)
                        {
                            string vector = vecName;
                            vecSeqIDMap.TryGetValue(vecName, out vectorId);

                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Sending NaN data for vector = " + vectorId + ":"
                                        + vector + "|" + printNaN);
                            }
                            if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                            {
                                this.sendData(windowMonArgs.getMonID() + ":" + vectorId
                                    + "|" + printNaN + "\n");
                            }
                            else
                            {
                                this.sendData(vectorId + "|" + printNaN + "\n");
                            }
                        }
                    }
                }
                else
                {
                    if (configuration.getMonitorType().Equals(GenricDBConfiguration.DYNAMIC_MONITOR,
                        StringComparison.CurrentCultureIgnoreCase))
                    {
                        StringBuilder deleteVector = new StringBuilder();
                        foreach (string vecName in vecSeqIDMap.Keys)
                        {
                            vecSeqIDMap.TryGetValue(vecName, out vectorId);
                            deleteVector.Append(vectorId).Append(":").Append(vecName).Append(" ");
                        }
                        if (deleteVector.ToString().Length > 0)
                        {
                            String retVal = "DELETE_VECTOR|" + deleteVector.ToString();

                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Sending Delete Vector Message to NS/NDE = "
                                        + retVal);
                            }
                            if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                            {
                                this.sendData(windowMonArgs.getMonID() + ":" + retVal + "\n");
                            }
                            else
                            {
                                this.sendData(retVal + "\n");
                            }
                        }
                    }
                    // vecSeqIdCount and occuranceCountVecMap are not reset here, so ids keep
                    // rising and old absence counts remain.
                    statsMap.Clear();
                    vecSeqIDMap.Clear();
                }
            }
            catch (Exception exc)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Connection closed by Netstorm -", exc);
                try
                {
                    logEvent("Critical", "Connection closed by netstorm");
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Unable to send log event -" + e);
                }
                this.closeResource();
                this.closeMonitor();
            }
        }
        //This method will print values in tsdb format.
        private byte printData()
        {
            // Sends statsMap as one line per vector. A vector seen for the first time is announced
            // as "id:name|values", with tierServer before the name; afterwards only "id|values" is
            // sent. Unless disabled, vectors missing from this sample then get NaN or delete
            // lines. Any exception sends a Critical event, closes everything and returns EXIT;
            // otherwise TRUE, including for an empty map.
            string methodName = "printData";
            try
            {
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorInfoLog(this.ce, methodName, "Captured stats map size - " + statsMap.Count.ToString());
                }
                if (statsMap == null)
                {
                    cmonLogger.monitorInfoLog(this.ce, methodName, "StatsMap is null");
                    logEvent("Critical", "No data captured for current sample.");
                }
                if (statsMap.Count > 0)
                {
                    // Names present in this sample, after normalization and filtering; used only
                    // to find vectors that vanished.
                    Dictionary<string, string> currVecMap = new Dictionary<string, string>();
                    foreach (string keyPram in statsMap.Keys)
                    {
                        string vecData = null;
                        string vectorName = keyPram;
                        statsMap.TryGetValue(vectorName, out vecData);
                        // The NaN width comes from the first vector of the first non-empty sample
                        // only; vectors with a different count of values still get that width.
                        if (isFirstTime)
                        {
                            string[] vecData1 = vecData.Split(' ');
                            for (int i = 1; i < vecData1.Length; i++)
                            {
                                printNaN = printNaN + " NaN";
                            }
                            isFirstTime = false;
                        }
                        // A key equal to the custom-monitor constant sends one line with fixed id
                        // 0 and the break ends the loop, so later keys are ignored. With
                        // tierServer and a prefix the name is tierServer plus prefix; without a
                        // prefix it is tierServer minus its trailing separator.
                        if (vectorName.Equals(GenricDBConfiguration.CUSTOM_MONITOR, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (tierServer != null && tierServer.Length > 0)
                            {
                                if (configuration.getVectorPrefix() != null && configuration.getVectorPrefix().Length > 0)
                                {
                                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                    {
                                        this.sendData(windowMonArgs.getMonID() + ":0:" + tierServer
                                            + configuration.getVectorPrefix() + "|" + vecData + "\n");
                                    }
                                    else
                                    {
                                        this.sendData("0:" + tierServer + configuration.getVectorPrefix() + "|" + vecData + "\n");
                                    }
                                }
                                else
                                {
                                    // Drops the trailing separator, e.g. "T1>S1>" becomes "T1>S1".
                                    string tierVectorSeperator = tierServer.Substring(0, tierServer.LastIndexOf(monParameters.getMonVectorSeperator()));
                                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                    {
                                        this.sendData(windowMonArgs.getMonID() + ":0:" + tierVectorSeperator + "|" + vecData + "\n");
                                    }
                                    else
                                    {
                                        this.sendData("0:" + tierVectorSeperator + "|" + vecData + "\n");
                                    }
                                }
                            }
                            else
                            {
                                if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                {
                                    this.sendData(windowMonArgs.getMonID() + ":" + vecData + "\n");
                                }
                                else
                                {
                                    this.sendData(vecData + "\n");
                                }
                            }
                            break;
                        }
                       
                        // Normalization: the prefix and separator go in front, then ',', '<' and
                        // ':' become '-', '.' becomes '_' and all whitespace is removed. Example:
                        // "db.users, main" becomes "db_users-main". The filter and the id map both
                        // use this normalized name.
                        if (configuration.getVectorPrefix() != null && configuration.getVectorPrefix().Length > 0)
                        {
                            vectorName = configuration.getVectorPrefix() + monParameters.getMonVectorSeperator() + vectorName;
                        }
                        vectorName = vectorName.Trim();
                        vectorName = vectorName.Replace(",", "-");
                        vectorName = vectorName.Replace(".", "_");
                        vectorName = vectorName.Replace("<", "-");
                        vectorName = vectorName.Replace(":", "-");
                        vectorName = Regex.Replace(vectorName, @"\s+", ""); //Remove Extra space from vector name

                        // A name on the negative list is skipped entirely: nothing is sent and it
                        // is not recorded as present, so if it was announced earlier the delete
                        // logic treats it as missing.
                        if (!this.isPostiveAndNegativeFilter(vectorName))
                        {
                            string currVecData;
                            if (!currVecMap.TryGetValue(vectorName, out currVecData))
                            {
                                currVecMap.Add(vectorName, "");
                            }
                            int vecId;
                            // New name: take the next id and send the announcement line that
                            // carries the name. Known name: send only the id and values.
                            if (!vecSeqIDMap.TryGetValue(vectorName, out vecId))
                            {
                                vecId = vecSeqIdCount++;
                                vecSeqIDMap.TryAdd(vectorName, vecId);

                                if (debugLevel >= CmonLogger.DEV_LEVEL)
                                {
                                    cmonLogger.monitorInfoLog(this.ce, methodName, "Result, vector Name = " + vectorName + " ,data = " + vecData);
                                }
                                if (tierServer != null && tierServer.Length > 0)
                                {
                                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                    {
                                        this.sendData(windowMonArgs.getMonID() + ":" + vecId + ":" + tierServer + vectorName + "|"
                                                + vecData + "\n");
                                    }
                                    else
                                    {
                                        this.sendData(vecId + ":" + tierServer + vectorName + "|" + vecData + "\n");
                                    }
                                }
                                else
                                {
                                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                    {
                                        this.sendData(windowMonArgs.getMonID() + ":" + vecId + ":" + vectorName + "|" + vecData + "\n");
                                    }
                                    else
                                    {
                                        this.sendData(vecId + ":" + vectorName + "|" + vecData + "\n");
                                    }
                                }
                            }
                            else
                            {
                                if (debugLevel >= CmonLogger.DEV_LEVEL)
                                {
                                    cmonLogger.monitorInfoLog(this.ce, methodName, "Result, vector id = " + vecId + " ,data = " + vecData);
                                }
                                if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                {
                                    this.sendData(windowMonArgs.getMonID() + ":" + vecId + "|" + vecData + "\n");
                                }
                                else
                                {
                                    this.sendData(vecId + "|" + vecData + "\n");
                                }
                            }
                        }
                    }
                    // NaN and delete lines come back as one newline-separated string; each
                    // non-empty line is sent on its own so the monitor-ID prefix rule applies per
                    // line.
                    if (!configuration.isDisableDeleteVector())
                    {
                        string returnVal = getDeleteVectorsFromSample(currVecMap);
                        if (returnVal != null && returnVal.Length > 0)
                        {
                            if (debugLevel >= CmonLogger.INFO)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "Sending delete vector messsage for " + returnVal);
                            }
                            foreach (string line in returnVal.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null & !windowMonArgs.getIsInBound())
                                {
                                    this.sendData(windowMonArgs.getMonID() + ":" + line + "\n");
                                }
                                else
                                {
                                    this.sendData(line + "\n");
                                }
                            }
                        }
                    }
                }
                return TRUE;
            }
            catch (Exception exc)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Exception in printing data - ", exc);
                try
                {
                    logEvent("Critical", "Exception in printing data, might be connection error.");
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(this.ce, methodName, "Unable to send log event -" + e);
                }
                this.closeResource();
                this.closeMonitor();
                return GenericDB.EXIT;
            }
        }

        /// <summary>
        /// Returns true when the normalized name is on the negative filter list, using exact,
        /// case-sensitive List.Contains; true means skip the vector. A null or empty list filters
        /// nothing, and no positive filter is applied here.
        /// </summary>
        private bool isPostiveAndNegativeFilter(string vectorName)
        {
            string methodName = "isPostiveAndNegativeFilter";
            if (debugLevel >= CmonLogger.DEV_LEVEL)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called. Vector Name " + vectorName);
            }
            List<string> negativeList = configuration.getNegativeFilterList();

            if (negativeList != null && negativeList.Count > 0)
            {
                if (negativeList.Contains(vectorName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every known vector. A vector present in this sample has its absence count set to
        /// 0. A missing one starts at 0 and rises by 1 each sample; while the count is not above
        /// vecPersistCount it gets an "id:name|NaN..." line, and once above it the vector goes on
        /// the delete list, leaves vecSeqIDMap and its count returns to 0. Example with
        /// vecPersistCount 2: missing samples 1 to 3 send NaN, sample 4 sends the delete.
        /// Exceptions give an empty string.
        /// </summary>
        private string getDeleteVectorsFromSample(Dictionary<string, string> currVecMap)
        {
            string methodName = "getDeleteVectorsFromSample";
            if (debugLevel >= CmonLogger.DEV_LEVEL)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called");
            }
            try
            {
                string vecData = null;
                int vectorId;
                long vectorCnt;
                StringBuilder deleteVector = new StringBuilder();
                StringBuilder retVal = new StringBuilder();
                foreach (string vectorName in vecSeqIDMap.Keys)
                {
                    // Keys of a ConcurrentDictionary is a snapshot, so the TryRemove below does
                    // not disturb this loop.
                    vecSeqIDMap.TryGetValue(vectorName, out vectorId);
                    if (!currVecMap.TryGetValue(vectorName, out vecData))
                    {
                        // A failed TryGetValue leaves vectorCnt at 0, which is the value compared
                        // below on a first absence.
                        if (!occuranceCountVecMap.TryGetValue(vectorName, out vectorCnt))
                        {
                            occuranceCountVecMap.Add(vectorName, 0L);
                        }
                        else
                        {
                            vectorCnt = vectorCnt + 1L;
                            occuranceCountVecMap[vectorName] = vectorCnt;
                        }
                        if (vectorCnt > configuration.getVecPersistCount())
                        {
                            if (debugLevel >= CmonLogger.DEV_LEVEL)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "vector = " + vectorName + " is deleted and vector persist count is reached to max limit = " + configuration.getVecPersistCount().ToString()
                                     + " , So sending the deleting vector");
                            }
                            deleteVector.Append(vectorId).Append(":").Append(vectorName).Append(" ");
                            vecSeqIDMap.TryRemove(vectorName, out vectorId);

                            if (!occuranceCountVecMap.TryGetValue(vectorName, out vectorCnt))
                            {
                                occuranceCountVecMap.Add(vectorName, 0L);
                            }
                            else
                            {
                                occuranceCountVecMap[vectorName] = 0L;
                            }
                        }
                        else
                        {
                            if (debugLevel >= CmonLogger.DEV_LEVEL)
                            {
                                cmonLogger.monitorInfoLog(this.ce, methodName, "vector = " + vectorName + " is deleted but vector count = " + vectorCnt.ToString()
                                     + " , So sending Nan value for delete vector.");
                            }
                            retVal.Append(vectorId).Append(":").Append(vectorName).Append("|").Append(printNaN).Append("\n");
                        }
                    }
                    else
                    {
                        if (!occuranceCountVecMap.TryGetValue(vectorName, out vectorCnt))
                        {
                            occuranceCountVecMap.Add(vectorName, 0L);
                        }
                        else
                        {
                            occuranceCountVecMap[vectorName] = 0L;
                        }
                    }
                }
                // With only NaN lines, they are returned alone; if any vector crossed the limit,
                // the NaN lines come first and the DELETE_VECTOR line last.
                if (retVal.Length > 0 && deleteVector.Length == 0)
                {
                    return retVal.ToString() + "";
                }
                if (deleteVector.Length > 0)
                {
                    String retValue = "";
                    if (!windowMonArgs.getIsInBound())
                    {
                        retValue = "DELETE_VECTOR|" + deleteVector.ToString() + "\n"; // the caller puts the monId in front
                    }
                    else
                    {
                        retValue = "DELETE_VECTOR|" + deleteVector.ToString() + "\n";
                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(this.ce, methodName, "Sending Delete Vector Message to NS/NDE = " + retValue);
                    }
                    return retVal.ToString() + retValue;
                }
                return "";
            }
            catch (Exception exc)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Exception is sending delete vector message" + exc.Message);
                return "";
            }
        }

        /// <summary>
        /// Runs the prepared query for the current window and replaces statsMap with the parsed
        /// result. Parameter values come from currTime and prevTime. The reader and command are
        /// always closed in finally, on success, on failure and on early returns.
        /// </summary>
        private byte populateData(List<string> queryParams)
        {
            string methodName = "populateData";
            try
            {
                command = null;

                String urlQuery = queryParams[0];
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(this.ce, methodName, "Method Called. Query - " + urlQuery);
                }
                // With a missing or closed connection it connects once, and FALSE or EXIT is
                // returned as is. With an open connection and reconnect-every-sample set, reader,
                // command and connection are closed first so connect builds a new one.
                if (conn == null || conn.State == ConnectionState.Closed)
                {
                    byte rCode = this.connect();
                    if (rCode == GenericDB.EXIT)
                    {
                        return GenericDB.EXIT;
                    }
                    if (rCode == GenericDB.FALSE)
                    {
                        return GenericDB.FALSE;
                    }
                }
                else
                {
                    if (configuration.getDbConnEverySample())
                    {
                        this.closeResource();
                        byte rCode = this.connect();
                        if (rCode == GenericDB.EXIT)
                        {
                            return GenericDB.EXIT;
                        }
                        if (rCode == GenericDB.FALSE)
                        {
                            return GenericDB.FALSE;
                        }
                    }
                }

                command = conn.CreateCommand();
                command.CommandText = urlQuery;
                command.CommandType = CommandType.Text;
                if (configuration.getQueryStatementType() == GenricDBConfiguration.PARAMETERIZED_QUERY)
                {
                    // Entries after index 0 are parameter names in the order found; each gets a
                    // fresh provider parameter named @name.
                    for (int i = 1; i < queryParams.Count; i++)
                    {
                        IDataParameter dataParameter = getDataParameter(configuration.getDatabaseURL().ToLower());
                        string param = queryParams[i];
                        if (param.Equals(GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Window end: currTime minus the epoch difference, which is multiplied
                            // by 1000, minus the delay interval. Example: currTime 5,000,000,
                            // difference 1000 and delay 30,000 give 5,000,000 - 1,000,000 - 30,000
                            // = 3,970,000.
                            long queryEndtime = currTime - ((configuration.getQualatraEpocDiff()) * 1000)
                                - (configuration.getDelayInterval());
                            dataParameter.ParameterName = "@" + GenricDBConfiguration.CURR_TIMESTAMP_PARAMETER;
                            dataParameter.Value = queryEndtime;
                            command.Parameters.Add(dataParameter);
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(this.ce, methodName, "Setting current timestamp parameter at index = " + i.ToString()
                                        + ", Start TimeStamp for query = " + queryEndtime.ToString() + ", Epoch time = " + ((configuration.getQualatraEpocDiff()) * 1000)
                                        + ", Current Time = " + currTime.ToString() + ", Delay interval = " + configuration.getDelayInterval().ToString());
                            }
                        }
                        else if (param.Equals(GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Window start uses prevTime with the same offsets, so start and end
                            // shift equally and stay as far apart as prevTime and currTime.
                            long queryStarttime = prevTime - ((configuration.getQualatraEpocDiff()) * 1000)
                                - (configuration.getDelayInterval());
                            dataParameter.ParameterName = "@" + GenricDBConfiguration.PREV_TIMESTAMP_PARAMETER;
                            dataParameter.Value = queryStarttime;
                            command.Parameters.Add(dataParameter);
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(this.ce, methodName, "Setting prev timestamp parameter at index = " + i.ToString()
                                        + ", End Timestamp = " + queryStarttime.ToString() + ", Epoch time = " + ((configuration.getQualatraEpocDiff()) * 1000)
                                        + ", Previous Time = " + prevTime.ToString() + ", Delay interval = "
                                        + configuration.getDelayInterval().ToString());
                            }
                        }
                        else if (param.Equals(GenricDBConfiguration.CURR_TIME_PARAMETER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The TIME variants receive the same millisecond values as the
                            // TIMESTAMP variants; only the parameter name differs.
                            long queryEndtime = currTime - ((configuration.getQualatraEpocDiff()) * 1000)
                                - (configuration.getDelayInterval());
                            dataParameter.ParameterName = "@" + GenricDBConfiguration.CURR_TIME_PARAMETER;
                            dataParameter.Value = queryEndtime;
                            command.Parameters.Add(dataParameter);
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(this.ce, methodName, "Setting current time parameter at index = "
                                        + i.ToString() + ", Start Time  for query = " + queryEndtime.ToString()
                                        + ", Epoch time = " + ((configuration.getQualatraEpocDiff()) * 1000)
                                        + ", Current Time = " + currTime.ToString() + ", Delay interval = "
                                        + configuration.getDelayInterval().ToString());
                            }
                        }
                        else if (param.Equals(GenricDBConfiguration.PREV_TIME_PARAMETER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            long queryStarttime = prevTime - ((configuration.getQualatraEpocDiff()) * 1000)
                                - (configuration.getDelayInterval());
                            dataParameter.ParameterName = "@" + GenricDBConfiguration.PREV_TIME_PARAMETER;
                            dataParameter.Value = queryStarttime;
                            command.Parameters.Add(dataParameter);
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(this.ce, methodName, "Setting prev time parameter at index = "
                                        + i.ToString() + ", Prev Time  for query = " + queryStarttime.ToString()
                                        + ", Epoch time = " + ((configuration.getQualatraEpocDiff()) * 1000)
                                        + ", Prev Time = " + prevTime.ToString() + ", Delay interval = "
                                        + configuration.getDelayInterval().ToString());
                            }
                        }
                    }
                }
                try
                {
                    long queryExecutionStartTime = CmonUtils.getCurrentMilliSeconds();
                    reader = command.ExecuteReader();
                    // Execution time is measured around ExecuteReader only and is just logged; the
                    // sleep calculation in runOnce uses its own measurement.
                    queryExecutionTimeMillis = CmonUtils.getCurrentMilliSeconds() - queryExecutionStartTime;
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(this.ce, methodName, "Query Time Taken in execution query = " + queryExecutionTimeMillis.ToString() + " ms.");
                    }
                    if (reader != null)
                    {
                        StringBuilder statusMessage = new StringBuilder();
                        // The parser turns the reader rows into vector name to value string; any
                        // text it writes to statusMessage is treated as fatal and returns EXIT.
                        statsMap = new GenericDBMonDataParser(cmonLogger, configuration,
                                monParameters.getMonVectorSeperator(), debugLevel).getMonitorDatabyType(reader, statusMessage);

                        if (statusMessage != null && statusMessage.Length > 0)
                        {
                            cmonLogger.monitorErrorLog(this.ce, methodName, "Error - " + statusMessage);
                            logEvent("Critical",  statusMessage.ToString());
                            return GenericDB.EXIT;
                        }
                    }
                    else
                    {
                        cmonLogger.monitorErrorLog(this.ce, methodName, "Result set is null. So, exiting monitor");
                        logEvent("Critical", "Query output is returned null, so exiting monitor");
                        return GenericDB.EXIT;
                    }
                }
                catch (DBConcurrencyException sqle)
                {
                    // DBConcurrencyException is reported as a query syntax error and returns EXIT.
                    cmonLogger.monitorStackTraceLog(this.ce, methodName, "Syntax error monitor query - " + urlQuery + ", and error in getting monitor data - ", sqle);
                    logEvent("Critical", "Syntax error monitor query: " + urlQuery);
                    return GenericDB.EXIT;
                }
                catch (Exception sqle)
                {
                    // Any other exception while executing or parsing closes the connection and
                    // returns FALSE, so runOnce goes into its reconnect path.
                    this.logEvent("Critical", "Caught exception in executing query - " + urlQuery);
                    cmonLogger.monitorStackTraceLog(this.ce, methodName, "Exception - ", sqle);
                    this.closeConnection();
                    return GenericDB.FALSE;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(this.ce, methodName, "Error in getting stats from database - ", e);
                return GenericDB.FALSE;
            }
            finally
            {
                // Runs after every return above, so the reader and command never outlive one
                // sample.
                this.closeIDbReader();
                this.closeIDbCommand();
            }
            return GenericDB.TRUE;
        }

        /// <summary>
        /// Closes and forgets the reader; a close error is only logged, and the field is cleared
        /// either way.
        /// </summary>
        private void closeIDbReader()
        {
            if (reader == null)
            {
                return;
            }
            try
            {
                reader.Close();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, "closeResultSet", "Error in closing IDbReader - " + e.Message);
            }
            reader = null;
        }

        /// <summary>
        /// Disposes and forgets the command; a dispose error is only logged, and the field is
        /// cleared either way.
        /// </summary>
        private void closeIDbCommand()
        {
            if (command == null)
            {
                return;
            }
            try
            {
                command.Dispose();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, "closeSqlCommand", "Error in closing IDbcommand - " + e.Message);
            }
            command = null;
        }

        /// <summary>
        /// Closes and clears conn only when it is not already closed; a closed connection object is
        /// kept, which connect treats like no connection. A close error leaves conn set.
        /// </summary>
        private void closeConnection()
        {
            string methodName = "closeConnection";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(this.ce, methodName, "Method Called.");
            }
            if (conn == null || conn.State == ConnectionState.Closed)
            {
                return;
            }

            try
            {
                conn.Close();
                conn = null;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Unable to close the Connection - " + e);
            }
        }

        /// <summary>
        /// Picks the provider from the first matching substring of the lowercased URL, checked in
        /// the order mssql, mysql, postgresql, e.g. a URL containing mysql selects MySQL.
        /// Pooling=False is appended, so each Close ends the session and each connect opens a new
        /// one. Returns null for any other URL, which connect reports as FALSE.
        /// </summary>
        private IDbConnection getDataConnection(string connURL, string oldConnUrl)
        {
            string methodName = "getDataConnection";
            try
            {
                if (oldConnUrl.IndexOf("mssql") > (-1))
                {
                    return new SqlConnection(connURL + ";Pooling=False");
                }
                if (oldConnUrl.IndexOf("mysql") > (-1))
                {
                    return new MySqlConnection(connURL + ";Pooling=False");
                }
                if (oldConnUrl.IndexOf("postgresql") > (-1))
                {
                    return new NpgsqlConnection(connURL + ";Pooling=False");
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Error in getting connection instance of database, old connection url - "
                    + oldConnUrl + ". Exception - " + e);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same substring rules as getDataConnection, returning an empty parameter of the matching
        /// provider type, or null for any other URL.
        /// </summary>
        private IDataParameter getDataParameter(string oldConnURL)
        {
            string methodName = "getDataConnection";
            try
            {
                if (oldConnURL.IndexOf("mssql") > (-1))
                {
                    return new SqlParameter();
                }
                if (oldConnURL.IndexOf("mysql") > (-1))
                {
                    return new MySqlParameter();
                }
                if (oldConnURL.IndexOf("postgresql") > (-1))
                {
                    return new NpgsqlParameter();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Error in getting IDbDataParameter of database for " + oldConnURL + ". Exception - " + e);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same substring rules, building a provider command bound to conn; the cast needs conn to
        /// be of the same provider.
        /// </summary>
        private IDbCommand getDataCommand(string connURL, string query, IDbConnection  conn)
        {
            string methodName = "getDataConnection";

            try
            {
                if (connURL.IndexOf("mssql") > (-1))
                {
                    return new SqlCommand(query, (SqlConnection)conn);
                }
                if (connURL.IndexOf("mysql") > (-1))
                {
                    return new MySqlCommand(query, (MySqlConnection)conn);
                }
                if (connURL.IndexOf("postgresql") > (-1))
                {
                    return new NpgsqlCommand(query, (NpgsqlConnection)conn);
                }

            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(this.ce, methodName, "Error in getting command instance of database for connection url - "
                    + connURL + ", query - " + query + ". Exception - " + e);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sends the given message and then the full option list as Critical events, and closes the
        /// monitor with retry. parseOption returns false after this, so startMonitorThread then
        /// also calls closeMonitor without retry.
        /// </summary>
        public void usage(string message)
        {
            this.logEvent("Critical", message);
            this.logEvent("Critical",
                    "Usage - java " + ce +
                    " -c [driver-classname] -u [databaseURL] -q [query] -i [interval] "
                    + "-r [monitor-retrycount] -T [monitor type] -I [vector-Index] -m [metric-mapping] -U [User Name] "
                    + "-P [Password] -f [configFilePath] [-X vector prefix] -V [DefaultValue] -C [DbConnectionEverySample] -s [vecPersistCount] "
                    + "-h [host] -p [port] -a [dbName] -S [positiveFilter] -N [negativeFilter] -z [timezone] "
                    + "-j [sslType] -t [truststore] -y [truststorePassword] -k [keystore] -K [keystorePassword] "
                    + "-d [disableDeleteVector] -L [printLevel] -e [isEncryptedPassword] -E [qualatraEpochDiff] -n [testRun] -o [delayInterval] -l [debugLevel] -Z [logFileSize] "
                    + "-g [ErrorTime]"
                    + "-D [to enable debug log]"
            );
            this.closeMonitor(TalvaRen.MONITOR_RETRY);
        }
    }
}
