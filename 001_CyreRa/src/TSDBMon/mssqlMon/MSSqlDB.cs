/*
 * Runs one MSSQL statistics monitor, either as a sampling loop or as a single real-time request.
 * Getopt-style options are parsed into an MSSqlProperty, a data reader is chosen by the parsed
 * stats type, and the JSON query configuration is loaded before any query runs. On the sampling
 * path, runOnce executes the reader's queries every interval. printData, printPerfData or
 * printIOData then turn the reader's current maps into lines sent with sendData. seqnDBMap is
 * shared by all three printers and getDataOnce, so each result key keeps one index in first-seen
 * order for the life of the instance.
 */
using System;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using Gnu.Getopt;
using System.Web;
using CyreRa.common;
using CyreRa.monitor;
using CyreRa.mssql;

namespace CyreRa
{
    /// <summary>
    /// Inherits fields such as monParameters, cmonUtils, cmonLogger, debugLevel, socket and stream
    /// from Generic_monitor; this class only assigns and reads them. Construction alone connects to
    /// nothing: startMonitorThread or getDataOnce must run first.
    /// </summary>
    class MSSqlDB : Generic_monitor
    {
        /// <summary>
        /// Parsed JSON configuration. It is null until startMonitorThread or getDataOnce parses it,
        /// and is handed to dataReader.initialize before that parse. The reader therefore first
        /// sees whatever value is current and gets the parsed one through updateMssqlConfig.
        /// </summary>
        private MSSqlConfiguration mssqlConfig;
        /// <summary>
        /// Query list copied from mssqlConfig after a successful parse; this class assigns it but
        /// does not read it again.
        /// </summary>
        private List<MSSqlQueryConfiguration> queryConfig;

        /// <summary>
        /// Created by MSSqlDataReaderFactory from the stats type. closeResource sets it back to
        /// null, so after any failure path that calls closeResource, a call through it needs a new
        /// reader first or it throws NullReferenceException.
        /// </summary>
        private MSSqlDataReader dataReader;

        /// <summary>
        /// Maps each result key to the map's size at the moment the key was first seen. For
        /// example, keys db1 then db2 get 0 and 1, and db1 keeps 0 in later samples even if db2
        /// disappears, so indices never shift between samples.
        /// </summary>
        private Dictionary<String, int> seqnDBMap = new Dictionary<String, int>();

        /// <summary>
        /// Counts failed samples in runOnce. It is not reset after a successful sample, so failures
        /// add up across the whole run until the count equals getMaxRetryConnection.
        /// </summary>
        private int currRetry = 0;
        /// <summary>
        /// Budget split between query text size and query plan size when -s is handled in
        /// parseOption; for example, -s 200 leaves 500 - 200 = 300 for the plan.
        /// </summary>
        private int totalQuerySize = 500;
        /// <summary>
        /// Raw -s value, kept as text because it is split on commas and converted only after every
        /// option has been read.
        /// </summary>
        private string queryAndPlanSize = "";
        /// <summary>
        /// Set only by -i. When it stays false, parseOption takes the interval from
        /// monParameters.getFrequency() instead.
        /// </summary>
        private bool intervalFlag;

        /// <summary>
        /// Holds every parsed option and is passed to the reader and the JSON parser. Each
        /// constructor seeds it with the monitor frequency before any option is parsed.
        /// </summary>
        private MSSqlProperty mssqlProperty;

        /**
	    * To Initialize Call for MSSQL DB monitor. Called by LPS Monitor Executor.
	    * 
	    * @param windowMonArgs
	    * @param monParameters
	    * @param cmonUtils
	    * @param dataContainer
	    */
        public MSSqlDB(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {
            this.ce = "MSSqlDB";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;
            // The test run and partition id name the log file and folder below, and runOnce passes
            // them to isTestOver on every sample.
            strTestRun = monParameters.getTestRun();
            partitionID = monParameters.getMonPartitionID();
            debugLevel = windowMonArgs.getDebugLevel();
            // A client socket is optional. When present, its stream is kept for sendData;
            // otherwise socket and stream are left as they were.
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();

            }
            mssqlProperty = new MSSqlProperty(monParameters.getFrequency());

            // The log file is named testRun_partition inside folder TR plus testRun; for example,
            // run 1234 with partition 0 gives file 1234_0 in folder TR1234.
            String fileName = strTestRun + "_"
                    + partitionID.ToString();

            String logFolder = "TR" + strTestRun;
            cmonLogger = new CmonLogger(fileName, logFolder);
        }

        /**
         * To Initialize Call for MSSQL DB monitor. Called by LPS MOnitor Executor.
         * 
         * @param monParameters
         * @param cmonUtils
         * @param monExecutor
         */
        public MSSqlDB(MonParameters monParameters, CmonUtils cmonUtils, MonitorExecutor monExecutor)
        {
            this.ce = "MSSqlDB";
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            // Storing monExecutor makes runMsSqlThread call startMonitor on the caller's thread
            // instead of starting a new one. This constructor does not set windowMonArgs or
            // debugLevel, so the monitor-ID prefix in the printers is never used on this path.
            this.monExecutor = monExecutor;
            strTestRun = monParameters.getTestRun();
            partitionID = monParameters.getMonPartitionID();
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();

            }
            mssqlProperty = new MSSqlProperty(monParameters.getFrequency());

            String fileName = strTestRun + "_"
                    + partitionID.ToString();
            String logFolder = "TR" + strTestRun;
            cmonLogger = new CmonLogger(fileName, logFolder);
        }

        /**  
         * To Initialize Call for MSSQL DB monitor. Called by CMon.cs.
         * 
         * @param monParameters
         * @param cmonUtils
         */
        public MSSqlDB(MonParameters monParameters, CmonUtils cmonUtils)
        {
            this.ce = "MSSqlDB";
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            // Stores no socket, executor or window arguments. It suits getDataOnce, which returns
            // its results as strings instead of sending them.
            mssqlProperty = new MSSqlProperty(monParameters.getFrequency());
            String fileName = strTestRun + "_"
                    + partitionID.ToString();
            String logFolder = "TR" + strTestRun;
            cmonLogger = new CmonLogger(fileName, logFolder);
        }

        /**
	    * To print MsSql stats in TimeStampData.model at regular interval from MSSQL CARGO to NetStorm
	    */
        public void printData()
        {
            // Only logs at DEEP_DEBUG, since this runs once per sample.
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "printData", "Method Called.");
            }
            try
            {
                // Reads the map filled by the latest setAndExecuteQuery. runOnce calls this method
                // only when that map has at least one entry, so the loop always sends something.
                Dictionary<string, MSSqlDataModel> vec = dataReader.getCurrentVecMap();
                bool isLineChart = false;
                // The listed stats types produce indexed lines of the form seqn:key|result. Any
                // other type sends only the model's printResult, with neither key nor index, so
                // the receiver must get its labels from the result itself.
                if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_LOG_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVICE_UPTIME_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_TEMB_DB_STATS_MON, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVER_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVER_CONFIGURATION_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SQL_DB_CONNECTION_STATS, StringComparison.CurrentCultureIgnoreCase)
                    || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_TABLE_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase)
                   || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_IO_STATS, StringComparison.CurrentCultureIgnoreCase))
                {
                    isLineChart = true;
                }

                //Sending Sample Begin if NumSample is greater then 1
                if (isLineChart && monParameters != null && monParameters.getNumSamples() > 1)
                {
                    sendData("SAMPLE_BEGIN\n");
                }

                foreach (string key in vec.Keys)
                {
                    MSSqlDataModel data = null;
                    vec.TryGetValue(key, out data);

                    // Gives a new key the next free index before the lookup below, so the
                    // TryGetValue that follows always finds it.
                    if (isLineChart && !seqnDBMap.ContainsKey(key))
                    {
                        seqnDBMap.Add(key, seqnDBMap.Count);
                    }

                    if (isLineChart)
                    {
                        Int32 seqn = -1;
                        seqnDBMap.TryGetValue(key, out seqn);
                        // The monitor ID is prefixed only for a single sample, when window
                        // arguments exist and the monitor is not inbound. For example, monitor 7,
                        // index 0 and key master give 7:0:master|result; otherwise the line is
                        // 0:master|result.
                        if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null && !windowMonArgs.getIsInBound())
                        {
                            sendData(windowMonArgs.getMonID() + ":" + seqn + ":" + key + "|" + data.printResult() + "\n");
                        }
                        else
                        {
                            sendData(seqn + ":" + key + "|" + data.printResult() + "\n");
                        }
                    }
                    else
                    {
                        // Non-line-chart types send the bare result; seqnDBMap is not updated for
                        // them.
                        sendData(data.printResult() + "\n");
                    }
                }

                //Adding sampleEnd if numSample is greater then 1
                if (isLineChart && monParameters != null && monParameters.getNumSamples() > 1)
                {
                    sendData("SAMPLE_END\n");
                }

            }
            catch (Exception e)
            {
                // Closes the connection and the monitor, then rethrows. runOnce's catch logs the
                // exception again and repeats closeResource and closeMonitor; with dataReader
                // already null, closeResource skips the close.
                cmonLogger.monitorErrorLog(ce, "printData", "Monitor ID = " + monitorSeqnID + "Error in sending data to netstorm  for statstype [" + mssqlProperty.getStatsType() + "], Exception - " + e);
                closeResource();
                closeMonitor();
                throw e;
            }

        }

        /**
	* JsonParser is called if monitor runs in test. 
	* This method starts thread from here  
	*/
        public override void startMonitorThread()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Method Called.");
            }
            List<string> cmdArgsList = new List<String>();
            cmonLogger.monitorDebugLog(ce, "startMonitorThread", " Argument to be parsed by MSSQL monitor - " + monParameters.getCmdArgs());
            // Keeps only the text after the first occurrence of TalvaRen.MssqlMon. If the marker
            // is absent, IndexOf returns -1 and the substring starts at the marker's length minus
            // one.
            string cmdSubstring = monParameters.getCmdArgs().Substring(monParameters.getCmdArgs().IndexOf(TalvaRen.MssqlMon) + TalvaRen.MssqlMon.Length);
            cmonLogger.monitorDebugLog(ce, "startMonitorThread", " Argument to be parsed by MSSQL monitor - " + cmdSubstring);
            cmdArgsList = CmonUtils.getCommandTokensList(cmdSubstring);
            // Passing false means this is not real-time, so the -A range check for the server-name
            // stats type applies.
            bool success = this.parseOption(cmdArgsList, false);
            // A parse failure closes with MONITOR_NOT_RETRY because the same arguments would fail
            // again. A missing reader or a connection failure later uses the plain closeMonitor.
            if (!success)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error in parsing .");
                closeResource();
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
            else
            {
                //Create Reader depending on statsType to initialize a reader of certain REad Type
                dataReader = new MSSqlDataReaderFactory().getDataReader(mssqlProperty.getStatsType());
                // The factory returns null for a stats type it does not handle, which stops the
                // monitor before any configuration is read.
                if (dataReader == null)
                {
                    cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error in creating dataReader object.");
                    closeResource();
                    closeMonitor();
                    return;
                }

                // Runs before the JSON is parsed, so on the first start the reader receives a null
                // mssqlConfig. updateMssqlConfig below passes in the parsed one.
                dataReader.initialize(mssqlProperty, mssqlConfig, monitorSeqnID, monParameters, cmonLogger, debugLevel);
                //Read Config Json
                MSSqlJsonParser mssqlConfigParser = new MSSqlJsonParser(mssqlProperty.getStatsType(),
                        cmonLogger,
                        debugLevel,
                        mssqlProperty.getScriptType(),
                        dataReader,
                        mssqlProperty.getConnectionType(),
                        dataReader.isRealTime);

              
                // Configuration passed inline, either through -Y or through
                // monParameters.getMonConfig, takes precedence over the parser's own configuration
                // source.
                if (mssqlProperty.getMonitorConfigRequest() != null && mssqlProperty.getMonitorConfigRequest().Length > 0)
                {
                    mssqlConfig = mssqlConfigParser.parseMonConfigJson(mssqlProperty.getMonitorConfigRequest());
                }
                else
                {
                    mssqlConfig = mssqlConfigParser.parseMSSqlConfigJson();
                }

                // A null configuration means either JSON source failed. The monitor then closes
                // without retry and no thread is started.
                if (mssqlConfig != null)
                {
                    dataReader.updateMssqlConfig(mssqlConfig);
                    queryConfig = mssqlConfig.getQueryConfig();
                    this.runMsSqlThread();
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error in parsing json configuration file.");
                    closeResource();
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                }
            }

        }

        /** 
        * This method starts the thread for MSSQL Server Monitor depending on the flag being set
        */
        public void runMsSqlThread()
        {
            try
            {
                // Without an executor, a new thread runs startMonitor and this method returns at
                // once. With an executor, startMonitor runs inline and blocks the caller until the
                // sampling loop ends.
                if (monExecutor == null)
                {
                    monitorThread = new Thread(this.startMonitor);
                    monitorThread.Name = ce + "_" + mssqlProperty.getHost();
                    monitorThread.Start();
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "runMsSqlThread", "SqlThread started!");
                    }
                }
                else
                {
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "runMsSqlThread", "Thread not started as called from LPSMonExecutor");
                    }
                    startMonitor();
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown while starting the thread, or by an inline startMonitor, close
                // the connection and the monitor.
                cmonLogger.monitorStackTraceLog(ce, "startMsSqlThread", "Exception in start Thread.", e);
                closeResource();
                closeMonitor();
            }

        }

        /**
	     * This method sends MSSQL stats to NetStorm
	     */
        public void startMonitor()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitor", "Method Called.");
            }
            try
            {
                // Derives whole seconds from the millisecond interval by integer division; for
                // example, 15500 ms gives 15. This overwrites the raw -i value that parseOption
                // stored as seconds.
                mssqlProperty.setIntervalInSec((Int32)(mssqlProperty.getInterval() / (1000)));

                //Running Once
                runOnce();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor for monitor sequence Id - " + monitorSeqnID + " -" + e.Message);
            }
            finally
            {
                closeResource();
                closeMonitor();
            }

        }


        /**
        * This method setup connection for MSSQL Server and 
        */
        public void runOnce()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "runOnce", "Method Called.");
            }

            try
            {

                // Make DB connection
                if (!dataReader.makeConnection())
                {
                    closeResource();
                    closeMonitor();
                    return;
                }

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorInfoLog(ce, "runOnce", "Connection Established with " + mssqlProperty.getHost() + " MSSQL Server for statsType " + mssqlProperty.getStatsType());
                }


                // Leaves only through a return, when the test is over or the retry limit is
                // reached, or through an exception that reaches the catch below.
                while (true)
                {
                    // Checked at the start of every sample, so a test that ends during a sleep is
                    // noticed up to one full interval later.
                    if (cmonUtils.isTestOver(strTestRun, partitionID) == 1)
                    {
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Test is over = " + strTestRun);
                        }
                        closeResource();

                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                        return;
                    }
                    long startTime = CmonUtils.getCurrentMilliSeconds();

                    // A successful execute routes to the printer matching the stats type. IO and
                    // perf go to their own printers even when their maps are empty, because those
                    // printers also move the current maps to previous.
                    if (dataReader.setAndExecuteQuery())
                    {
                        if (!mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_IO_STATS, StringComparison.CurrentCultureIgnoreCase)
                        && !mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase)
                        && dataReader.getCurrentVecMap().Count > 0)
                        {
                            printData();
                            // Stores this sample as the reader's previous map only after it has
                            // been sent. If printData throws, the assignment is skipped.
                            dataReader.setPreviousVecMap(dataReader.getCurrentVecMap());
                        }
                        else if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_IO_STATS, StringComparison.CurrentCultureIgnoreCase))
                        {
                            printIOData();
                        }
                        else if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase))
                        {
                            printPerfData();
                        }
                        else
                        {
                            // Reached only when a generic stats type returned an empty map.
                            // Nothing is sent for that sample.
                            if (debugLevel >= CmonLogger.DEV_LEVEL)
                            {
                                cmonLogger.monitorErrorLog(ce, "runOnce", "Data not set into Dictionary - " + mssqlProperty.getStatsType());
                            }
                        }

                    }
                    else
                    {
                        cmonLogger.monitorErrorLog(ce, "runOnce", "Error in parsing query data for statsType - " + mssqlProperty.getStatsType());
                        // The test is equality, so with a maximum of 3, failures one to three
                        // raise the count to 3 and the fourth failure closes the monitor.
                        if (currRetry == mssqlProperty.getMaxRetryConnection())
                        {
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(ce, "runOnce", "Current retry (" + currRetry + ") exceed maximum retry limit " + mssqlProperty.getMaxRetryConnection() + ". So closing monitor.");
                            }
                            closeResource();
                            closeMonitor();
                            return;
                        }
                        else
                        {
                            currRetry++;
                            cmonLogger.monitorErrorLog(ce, "runOnce", "MSSQL Server (" + mssqlProperty.getHost() + "). Stats are not able to captured. Current Retry Count = " + currRetry);
                        }

                    }

                    //Close connection after 1 sample
                    if (mssqlProperty.getDbConnEverySample())
                    {
                        dataReader.closeReader();
                        dataReader.closeSqlCommand();
                        dataReader.closeMssqlConnection();
                    }

                    long endTime = CmonUtils.getCurrentMilliSeconds();

                    // The sleep that follows is the full interval, not the time left over. For
                    // example, interval 10000 and 3000 ms taken gives a 13000 ms cycle, while
                    // 10200 ms taken gives 10000 - 10200 = -200 < 1, so the next sample starts at
                    // once. A measured time of 0 always sleeps.
                    long timeTaken = endTime - startTime;
                    long interval = mssqlProperty.getInterval();
                    if (timeTaken > 0 && (interval - timeTaken) < 1)
                    {
                        cmonLogger.monitorInfoLog(ce, "runOnce", "Time Taken in processing sample = " + (timeTaken) + " is more then or equal inteval, so monitor continue to next sample.");
                        continue;
                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "runOnce", "Thread sleeping for = " + mssqlProperty.getInterval());
                    }
                    // Convert.ToInt32 throws OverflowException for intervals above Int32.MaxValue
                    // milliseconds, and the exception ends the loop through the catch below.
                    Thread.Sleep(Convert.ToInt32(mssqlProperty.getInterval()));
                }

            }
            catch (Exception e)
            {
                // Any exception, including one rethrown by printData, ends sampling after closing
                // the connection and the monitor.
                cmonLogger.monitorErrorLog(ce, "runOnce", "Monitor ID" + monitorSeqnID + "Caught Exception in runOnce for monitor [Sequence Id - " + monitorSeqnID + ", statsType = " + mssqlProperty.getStatsType() + " ] - " + e);
                closeResource();
                closeMonitor();
            }

        }

        /**
         * This method sends perf stats Netstorm
         * @return
         */
        private bool printPerfData()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(ce, "printPerfData", "Method Called.");
            }

            try
            {
                // The previous map comes from the last setPreviousVecPerfMap call and may be null
                // on the first sample. In that case every key gets a null previous value.
                Dictionary<String, MSSqlPerfStats> vec = dataReader.getCurrentVecPerfMap();
                Dictionary<String, MSSqlPerfStats> vecP = dataReader.getPreviousVecPerfMap();

                //Sending Sample Begin if NumSample is greater then 1
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                    sendData("SAMPLE_BEGIN\n");
                }

                foreach (string key in vec.Keys)
                {
                    MSSqlPerfStats data = null;
                    vec.TryGetValue(key, out data);

                    MSSqlPerfStats dataP = null;
                    if (vecP != null)
                    {
                        vecP.TryGetValue(key, out dataP);

                    }

                    // printResult is given the previous sample's stats for the same key, or null
                    // when the key is new or no previous map exists. The output text comes from
                    // that comparison, not from this method.
                    String output = data.printResult(dataP);

                    int seqn = -1;
                    // On a miss, TryGetValue sets seqn to 0, not -1. The value is therefore
                    // replaced with the map size before being stored, giving the next index in
                    // first-seen order.
                    if (!seqnDBMap.TryGetValue(key, out seqn))
                    {
                        seqn = seqnDBMap.Count;
                        seqnDBMap.Add(key, seqn);

                    }

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "printPerfData", "Sending Data to Netstorm - " + seqn + ":" + key + "|" + output + "\n");
                    }

                    // Same prefix rule as printData: monitor ID:index:key only for a single sample
                    // with window arguments and not inbound. Otherwise the line is
                    // index:key|output.
                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null && !windowMonArgs.getIsInBound())
                    {
                        sendData(windowMonArgs.getMonID() + ":" + seqn + ":" + key + "|" + output.ToString() + "\n");
                    }
                    else
                    {
                        sendData(seqn + ":" + key + "|" + output.ToString() + "\n");
                    }

                }

                //Adding sampleEnd if numSample is greater then 1
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                    sendData("SAMPLE_END\n");
                }

                // Runs only after every line is sent, so an exception during sending keeps the
                // older previous map.
                dataReader.setPreviousVecPerfMap(dataReader.getCurrentVecPerfMap());

                return true;


            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "printPerfData", "Caught Exception in printing stats on socket " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
					cmonLogger.monitorErrorLog(ce, "printPerfData", "Caught Exception in printing stats on socket " + e);
                }
                closeResource();
                closeMonitor();
                return false;
            }

        }


        /**
         * This method sends MSSql perfData stats in case of IO in TimeStampData.model format and return boolean
         * 
         * @return
         */
        private bool printIOData()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "printIOData", "Method Called.");
            }
            try
            {
                // The IO maps play the same roles as the perf maps: current from the latest
                // execute, previous from the last call of this method, possibly null at first.
                Dictionary<String, MSSqlIoStats> vec = dataReader.getCurrentVecIOMap();
                Dictionary<String, MSSqlIoStats> vecP = dataReader.getPreviousVecIOMap();

                //Sending Sample Begin if NumSample is greater then 1
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                    sendData("SAMPLE_BEGIN\n");
                }

                foreach (string key in vec.Keys)
                {
                    MSSqlIoStats data = null;
                    vec.TryGetValue(key, out data);

                    MSSqlIoStats dataP = null;
                    if (vecP != null)
                    {
                        vecP.TryGetValue(key, out dataP);

                    }

                    string output = data.printResult(dataP);

                    // Adds the key before the lookup, so the TryGetValue below always finds it and
                    // seqn never keeps -1.
                    if (!seqnDBMap.ContainsKey(key))
                    {
                        seqnDBMap.Add(key, seqnDBMap.Count);
                    }

                    int seqn = -1;
                    seqnDBMap.TryGetValue(key, out seqn);

                    if (monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null && !windowMonArgs.getIsInBound())
                    {
                        sendData(windowMonArgs.getMonID() + ":" + seqn + ":" + key + "|" + output.ToString() + "\n");
                    }
                    else
                    {
                        sendData(seqn + ":" + key + "|" + output.ToString() + "\n");
                    }

                }

                //Adding sampleEnd if stats type is IO and numSample is greater then 1
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                   sendData("SAMPLE_END\n");
                }

                // Moves the IO maps forward only after a complete send, so the next sample's
                // printResult sees this sample as its previous value.
                dataReader.setPreviousVecIOMap(dataReader.getCurrentVecIOMap());

                return true;


            }
            catch (Exception e)
            {
                // As in printPerfData, the false return is not checked by runOnce. The nulled
                // reader makes the next sample throw into runOnce's catch.
                cmonLogger.monitorErrorLog(ce, "printData", "Caught Exception in printing stats on socket " + e.ToString());
                closeResource();
                closeMonitor();
                return false;
            }

        }

        /**
         * To close MSSQL Connection.
         */
        public void closeResource()
        {
            String methodName = "closeResource";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(ce, methodName, "Method Called. Monitor sequence ID = " + monitorSeqnID + ", statstype - " + mssqlProperty.getStatsType());
            }

            try
            {
                // Closes only the connection. Reader and command are closed individually only in
                // runOnce's -R branch and in fetchServerName.
                if (dataReader != null)
                {
                    dataReader.closeMssqlConnection();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, "StatsType = " + mssqlProperty.getStatsType() + ", Exception occurs ", e);

            }
            finally
            {
                // The reader is dropped even if closing threw. Repeated calls then skip the close,
                // and any further use of dataReader needs a new instance from the factory.
                dataReader = null;
            }
        }


        /**
	 * This method parse the argument passed from CMon.cs while calling service.
	 * @param list of command line tokens
	 * @return
	 */
        public bool parseOption(List<string> sqlCommandArgsList, bool isRealTime)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called. Arguments to be parsed - " + sqlCommandArgsList.ToString());
            }
            try
            {

                //Checking If monconfig is passed from LPS
                if (monParameters != null && monParameters.getMonConfig() != null)
                {
                    mssqlProperty.setMonitorConfigRequest(monParameters.getMonConfig());
                }

                cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called. Data = " + mssqlProperty.getMonitorConfigRequest());

                // hFlag and cFlag record the mandatory -h and -t options. sFlag defers -s handling
                // until the script type from -S is known, whatever the option order.
                bool hFlag = false, cFlag = false, sFlag = false;
                string[] args = sqlCommandArgsList.ToArray();

                LongOpt[] longopts = new LongOpt[25];
                longopts[0] = new LongOpt("host", Argument.Required, null, 'h');
                longopts[1] = new LongOpt("port", Argument.Required, null, 'p');
                longopts[2] = new LongOpt("interval", Argument.Required, null, 'i');
                longopts[3] = new LongOpt("statsName", Argument.Required, null, 't');
                longopts[4] = new LongOpt("debugLevel", Argument.Required, null, 'D');
                longopts[5] = new LongOpt("maxRetryCount", Argument.Required, null, 'r');
                longopts[6] = new LongOpt("user", Argument.Required, null, 'U');
                longopts[7] = new LongOpt("pwd", Argument.Required, null, 'P');
                longopts[8] = new LongOpt("dbName", Argument.Required, null, 'd');
                longopts[9] = new LongOpt("dbQuery", Argument.Required, null, 'q');
                longopts[10] = new LongOpt("queryPlan", Argument.Required, null, 'Q');
                longopts[11] = new LongOpt("isEncryptPwd   ", Argument.No, null, 'e');
                longopts[12] = new LongOpt("threshold", Argument.Required, null, 'T');
                longopts[13] = new LongOpt("printLevel", Argument.Required, null, 'L');
                longopts[14] = new LongOpt("authMode", Argument.Required, null, 'A');
                longopts[15] = new LongOpt("querySize", Argument.Required, null, 's');
                longopts[16] = new LongOpt("firstSampleDataDur", Argument.Required, null, 'z');
                longopts[17] = new LongOpt("metric", Argument.Required, null, 'g');
                longopts[18] = new LongOpt("domain", Argument.Required, null, 'o');
                longopts[19] = new LongOpt("isDataEncrypt", Argument.No, null, 'E');
                longopts[20] = new LongOpt("source", Argument.Required, null, 'S');
                longopts[21] = new LongOpt("sep", Argument.Required, null, 'y');
                longopts[22] = new LongOpt("delayTime", Argument.Required, null, 'I');
                longopts[23] = new LongOpt("monConfig", Argument.Required, null, 'Y');
                longopts[24] = new LongOpt("isRefresh", Argument.No, null, 'R');

                // In the option string, a letter followed by a colon takes an argument, and R, e
                // and E are plain flags. Characters with no case, such as l or the question mark
                // Getopt returns for an unknown option, fall through the switch without effect.
                Getopt g = new Gnu.Getopt.Getopt(ce, args, "h:p:i:t:r:T:U:P:d:Q:L:A:s:z:g:q:o:S:y:I:l:D:Y:ReE", longopts);
                int c;

                // getopt returns -1 once the argument list is exhausted; each pass handles one
                // option, with its value in Optarg.
                while ((c = g.getopt()) != -1)
                {
                    switch (c)
                    {
                        case 'h':
                            mssqlProperty.setHost(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Argument MSSQL Host Name/IP = " + mssqlProperty.getHost());
                            hFlag = true;
                            break;

                        case 'Y':
                            // The -Y value arrives URL-encoded and is decoded before being stored
                            // as the configuration request.
                            mssqlProperty.setMonitorConfigRequest(HttpUtility.UrlDecode(g.Optarg));
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Mon Config  = " + mssqlProperty.getMonitorConfigRequest());
                            break;

                        case 'T':
                            string threshold = g.Optarg;
                            // A non-numeric value throws here, and the outer catch makes
                            // parseOption return false. -r, -Q and -I instead catch locally and
                            // keep parsing.
                            mssqlProperty.setThreshold(Convert.ToInt32(threshold));
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Threshold = " + threshold + ", After validation Threshold = " + mssqlProperty.getThreshold().ToString());
                            break;

                        case 'i':
                            string minInterval = g.Optarg;
                            // The raw -i value is stored as seconds, and the value returned by
                            // ValidateInterval as the interval that runOnce sleeps for.
                            // startMonitor later recomputes the seconds from that interval.
                            mssqlProperty.setIntervalInSec(Convert.ToInt32(minInterval));
                            intervalFlag = true;
                            mssqlProperty.setInterval(cmonUtils.ValidateInterval(minInterval));
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Interval = " + minInterval + ", After validation Interval = " + mssqlProperty.getInterval().ToString());
                            break;

                        case 't':
                            mssqlProperty.setStatsType(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "StatsType = " + mssqlProperty.getStatsType());
                            cFlag = true;
                            break;

                        case 'A':
                            mssqlProperty.setConnectionType(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "authentication mode - " + mssqlProperty.getConnectionType());
                            break;

                        case 'p':
                            mssqlProperty.setPort(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "MSSQL Port = " + mssqlProperty.getPort());
                            break;

                        case 'U':
                            mssqlProperty.setUserName(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "MSSQL UserName = " + mssqlProperty.getUserName());
                            break;

                        case 'P':
                            mssqlProperty.setPassword(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "MSSQL Password = ******");
                            break;

                        case 'r':
                            string retry = g.Optarg;
                            try
                            {
                                mssqlProperty.setMaxRetryConnection(Convert.ToInt32(retry));
                                cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Retry = " + retry);
                            }
                            catch (Exception)
                            {
                                cmonLogger.monitorErrorLog(ce, "parseOption", "Incorrect Argument Retry = " + retry + ", Setting default value 60");
                            }
                            break;

                        case 'd':
                            // The comma list is split and each name is passed to setDatabase,
                            // while the unsplit text is stored as the instance. For example, -d
                            // a,b passes a and b, stores the instance a,b, and the log reports the
                            // database list size.
                            mssqlProperty.setDatabaseFlag(true);

                            foreach (string dbName in g.Optarg.Split(','))
                            {
                                mssqlProperty.setDatabase(dbName);
                            }

                            mssqlProperty.setInstance(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Argument dbName = " + mssqlProperty.getInstance());
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Adding databases name to dataBaseList, Size =  " + mssqlProperty.getDatabaseList().Count);
                            break;

                        case 'Q':
                            string querPlan = g.Optarg;
                            try
                            {
                                // Only 1 enables the plan, and any other integer disables it. A
                                // non-integer is caught here and leaves the earlier setting
                                // unchanged.
                                if (Convert.ToInt32(querPlan) == 1)
                                {
                                    mssqlProperty.setQueryPlanEnable(true);
                                    this.cmonLogger.monitorDebugLog(ce, "parseOption", "Enable QueryPlan in report");
                                }
                                else
                                {
                                    mssqlProperty.setQueryPlanEnable(false);
                                    this.cmonLogger.monitorDebugLog(ce, "parseOption", "Disable QueryPlan in report.");
                                }
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorErrorLog(ce, "parseOption", "Incorrect QueryPlan Option = " + querPlan + ", Making default as false. Exception - " + e);
                            }
                            break;

                        case 'e':
                            mssqlProperty.setIsPasswordEncrypted(true);
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Password Encrypted Status = " + mssqlProperty.getIsPasswordEncrypted());
                            break;

                        case 's':
                            // Stored raw; it is converted only after the loop, once the script
                            // type from -S is known.
                            queryAndPlanSize = g.Optarg;
                            sFlag = true;
                            break;

                        case 'g':
                            {
                                // The metric list arrives URL-encoded; after decoding it is split
                                // on commas into the real-time graph list.
                                string graphList = HttpUtility.UrlDecode(g.Optarg);
                                cmonLogger.monitorDebugLog(ce, "parseOtption", "List = " + graphList);
                                mssqlProperty.setRealTimeGraphList(graphList.Split(','));
                                cmonLogger.monitorDebugLog(ce, "parseOtption", "Graph List = " + mssqlProperty.getRealTimeGraphList().Length);
                                break;
                            }

                        case 'z':
                            {
                                // Only a positive minute count replaces the current value, so 0 or
                                // a negative number keeps getQueryTSInMin. A non-numeric value
                                // throws into the outer catch.
                                int minQueryExecution = Convert.ToInt32(g.Optarg);
                                this.cmonLogger.monitorDebugLog(ce, "parseOption"
                                    , "data - " + Convert.ToInt32(g.Optarg) + ", Data for last Minutes -" + mssqlProperty.getQueryTSInMin());
                                if (minQueryExecution > 0)
                                {
                                    mssqlProperty.setQueryTSInMin(minQueryExecution);
                                }
                                this.cmonLogger.monitorDebugLog(ce, "parseOption", " , Minutes - " + mssqlProperty.getQueryTSInMin());
                                break;
                            }

                        case 'q':
                            mssqlProperty.setQuery(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", " , Runtime Query - " + mssqlProperty.getQuery());
                            break;

                        case 'E':
                            mssqlProperty.setEncodeDataStatus(true);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", " ,Encode Data - " + mssqlProperty.isEncodeDataStatus());
                            break;

                        case 'D':
                            // Changes debugLevel for the rest of parsing and for the whole run,
                            // including which log lines later methods write.
                            debugLevel = Convert.ToInt32(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", " ,debugLevel - " + debugLevel);
                            break;

                        case 'S':
                            mssqlProperty.setScriptType(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Script to be executed = " + mssqlProperty.getScriptType());
                            break;

                        case 'y':
                            mssqlProperty.setSeperator(g.Optarg);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Sepeartor = " + mssqlProperty.getSeparator());
                            break;

                        case 'I':
                            try
                            {
                                // Seconds are converted to milliseconds, so -I 5 stores 5000. Zero
                                // or a negative value is ignored, and a bad number is logged and
                                // ignored.
                                long delayInterval = Convert.ToInt64(g.Optarg);
                                if (delayInterval > 0)
                                {
                                    mssqlProperty.setDelayInterval(delayInterval * 1000);
                                }
                            }
                            catch (Exception e)
                            {
                                this.cmonLogger.monitorErrorLog(ce, "parseOption", "Exception in fetching delayInterval - " + e);
                            }
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Sepeartor = " + mssqlProperty.getSeparator());
                            break;

                        case 'R':
                            mssqlProperty.setDbConnEverySample(true);
                            this.cmonLogger.monitorDebugLog(ce, "parseOption", "Enable connection to db in every sample");
                            break;

                    }
                }

                // Mandatory options are checked only after every option is consumed, so their
                // order on the command line does not matter.
                if (!hFlag)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-h] <MSSQL IP> is required.");
                    return false;
                }
                if (!cFlag)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "-t <statsType> should be given it is Mandatory.");
                    return false;
                }
                // For a non-real-time server-name stats type, -A must convert to 0, 1 or 2. A
                // non-numeric value throws, and the outer catch returns false. The stats type is
                // compared case-sensitively here, unlike most comparisons in this class.
                if (!isRealTime && (mssqlProperty.getStatsType().Equals(MSSqlConstants.MSSQL_SERVER_NAME))
                    && (Convert.ToInt32(mssqlProperty.getConnectionType()) != 0
                        && Convert.ToInt32(mssqlProperty.getConnectionType()) != 1
                        && Convert.ToInt32(mssqlProperty.getConnectionType()) != 2))
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "-A should be among [0 - Windows connection with authentication mode enabled, 1 - MSSQL connection with authentication mode enabled., 2 - Windows connection without authentication mode enabled.] ");
                    return false;
                }

                // Without -i, the interval comes from the monitor frequency. Any value below 10 is
                // replaced with 10000.
                if (!intervalFlag)
                {
                    mssqlProperty.setInterval(monParameters.getFrequency());
                    if (mssqlProperty.getInterval() < 10)
                    {
                        cmonLogger.monitorErrorLog(ce, "parseOption", "Warning: File content check interval too small. It should be >= 10 ms. Setting it to 1000 ms.");
                        mssqlProperty.setInterval(10000);
                    }
                }

                //Added logic to get size
                if (sFlag)
                {
                    string[] queryPlanSizeArr = queryAndPlanSize.Split(',');
                    // With two values, query,plan, a positive first value wins and sets the query
                    // size. The plan gets the rest of 500, or with the ring-buffer script that
                    // rest is halved into plan and statement sizes. For example, 200,0 gives query
                    // 200 and plan 300, or plan and statement 150 each.
                    if (queryPlanSizeArr.Length > 1)
                    {
                        if (Convert.ToInt32(queryPlanSizeArr[0]) > 0)
                        {
                            mssqlProperty.setQuerySize(Convert.ToInt32(queryPlanSizeArr[0]));

                            if (mssqlProperty.getScriptType().Equals(TalvaRen.MSSQL_RING_BUFFER_SCRIPT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                int qPlanSize = (totalQuerySize - Convert.ToInt32(queryPlanSizeArr[0])) / 2;

                                mssqlProperty.setQueryPlanSize(qPlanSize);
                                mssqlProperty.setQueryStatementSize(qPlanSize);
                            }
                            else
                            {
                                mssqlProperty.setQueryPlanSize(totalQuerySize - Convert.ToInt32(queryPlanSizeArr[0]));
                            }
                        }
                        else if (Convert.ToInt32(queryPlanSizeArr[1]) > 0)
                        {
                            mssqlProperty.setQueryPlanSize(Convert.ToInt32(queryPlanSizeArr[1]));
                            if (mssqlProperty.getScriptType().Equals(TalvaRen.MSSQL_RING_BUFFER_SCRIPT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                int qPlanSize = (totalQuerySize - Convert.ToInt32(queryPlanSizeArr[1])) / 2;

                                mssqlProperty.setQueryPlanSize(qPlanSize);
                                mssqlProperty.setQueryStatementSize(qPlanSize);
                            }
                            else
                            {
                                mssqlProperty.setQuerySize(totalQuerySize - Convert.ToInt32(queryPlanSizeArr[1]));
                            }
                        }
                    }
                    else if (Convert.ToInt32(queryPlanSizeArr[0]) > 0)
                    {
                        mssqlProperty.setQuerySize(Convert.ToInt32(queryPlanSizeArr[0]));

                        if (mssqlProperty.getScriptType().Equals(TalvaRen.MSSQL_RING_BUFFER_SCRIPT, StringComparison.CurrentCultureIgnoreCase))
                        {
                            int qPlanSize = (totalQuerySize - Convert.ToInt32(queryPlanSizeArr[0])) / 2;

                            mssqlProperty.setQueryPlanSize(qPlanSize);
                            mssqlProperty.setQueryStatementSize(qPlanSize);
                        }
                        else
                        {
                            mssqlProperty.setQueryPlanSize(totalQuerySize - Convert.ToInt32(queryPlanSizeArr[0]));
                        }
                    }

                    //BadValue Logic or out of array
                    if ((mssqlProperty.getQueryPlanSize() + mssqlProperty.getQuerySize()) > mssqlProperty.getTotalSize())
                    {
                        mssqlProperty.setQueryPlanSize(mssqlProperty.getTotalSize() - mssqlProperty.getQuerySize());
                    }

                    cmonLogger.monitorDebugLog(ce, "parseOption"
                        , "Query size set = " + mssqlProperty.getQuerySize()
                        + ", Query Plan Size =  " + mssqlProperty.getQueryPlanSize() + " ,Statement size = " + mssqlProperty.getQueryStatementSize());

                }
                return true;
            }
            catch (Exception e)
            {
                // Any conversion or Getopt exception makes the whole parse fail, and the caller
                // then stops.
                cmonLogger.monitorErrorLog(ce, "parseOption", "Exception occurs - " + e.ToString());
                return false;
            }
        }


        /**
         * This method parses the serverName argumentes and set the value in mssqlProperty 
         * @return
         */
        private bool parseOptionForSN()
        {
            string methodName = "parseOptionForSN";

            try
            {

                // The configured separator becomes the split delimiter, so separators of several
                // characters work as a single delimiter.
                string[] delim = { mssqlProperty.getSeparator() };

                // Splits only when all five values are non-empty. Otherwise the arrays are left as
                // they were and the method still returns true, leaving fetchServerName to detect
                // the null arrays.
                if (mssqlProperty.getHost() != null && mssqlProperty.getHost().Length > 0
                    && mssqlProperty.getPort() != null && mssqlProperty.getPort().Length > 0
                    && mssqlProperty.getUserName() != null && mssqlProperty.getUserName().Length > 0
                    && mssqlProperty.getPassword() != null && mssqlProperty.getPassword().Length > 0
                    && mssqlProperty.getConnectionType() != null && mssqlProperty.getConnectionType().Length > 0
                    )
                {
                    // StringSplitOptions.None keeps empty entries, so positions stay aligned
                    // across the five arrays. For example, with separator ; the host text a;;b
                    // gives three entries.
                    mssqlProperty.setHostArr(mssqlProperty.getHost().Split(delim, StringSplitOptions.None));
                    mssqlProperty.setPortArr(mssqlProperty.getPort().Split(delim, StringSplitOptions.None));
                    mssqlProperty.setUserNameArr(mssqlProperty.getUserName().Split(delim, StringSplitOptions.None));
                    mssqlProperty.setPasswordArr(mssqlProperty.getPassword().Split(delim, StringSplitOptions.None));
                    mssqlProperty.setConnectionTypeArr(mssqlProperty.getConnectionType().Split(delim, StringSplitOptions.None));
                }

            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, methodName, "Error in parsing arguments for servername - " + e);
                return false;
            }

            return true;
        }


        /**
         * This mehtod is specific for monitor servername. this it will contact all the sql server passed in SN arguments
         * and get the dbConnection with MSSQL Server and if connection if established then it will iterate on all the 
         * qureies stored in serverNameQuery.json and place the output in a String Builder and return it. If connection 
         * with server is not established then it will place "NaN,NaN," in string builder.
         * @return Output String of ServerName
         */
        private string fetchServerName()
        {
            string methodName = "fetchServerName";
            if (this.debugLevel >= 2)
                cmonLogger.monitorInfoLog(ce, "fetchServerName", "Method Called");
            try
            {
                // The return value is not checked; fetchServerName relies on the null and length
                // checks that follow.
                parseOptionForSN();

                string separator = mssqlProperty.getSeparator();
                if (mssqlProperty.getHostArr() != null && mssqlProperty.getPortArr() != null
                    && mssqlProperty.getUserNameArr() != null && mssqlProperty.getPasswordArr() != null
                    && mssqlProperty.getConnectionTypeArr() != null
                    )
                {
                    // Every array must have as many entries as there are hosts, because entry i of
                    // each one describes the same server.
                    if (mssqlProperty.getHostArr().Length == mssqlProperty.getPortArr().Length
                        && mssqlProperty.getHostArr().Length == mssqlProperty.getUserNameArr().Length
                        && mssqlProperty.getHostArr().Length == mssqlProperty.getPasswordArr().Length
                        && mssqlProperty.getHostArr().Length == mssqlProperty.getConnectionTypeArr().Length
                        )
                    {
                        StringBuilder output = new StringBuilder();
                        String[] hostIPs = mssqlProperty.getHostArr();
                        String[] userNames = mssqlProperty.getUserNameArr();
                        String[] passwords = mssqlProperty.getPasswordArr();
                        String[] ports = mssqlProperty.getPortArr();
                        String[] connectionType = mssqlProperty.getConnectionTypeArr();

                        // Each pass sets the single-value host, port, connection type, user and
                        // password to the i-th server's details before the query runs, so one
                        // reader is reused for every server in turn.
                        for (int i = 0; i < hostIPs.Length; i++)
                        {

                            mssqlProperty.setHost(hostIPs[i]);
                            mssqlProperty.setPort(ports[i]);
                            mssqlProperty.setConnectionType(connectionType[i]);
                            mssqlProperty.setUserName(userNames[i]);
                            mssqlProperty.setPassword(passwords[i]);

                            //TO reinitialize all reader, expecially mssql connection so that new details can be placed
                            dataReader.closeReader();
                            dataReader.closeSqlCommand();
                            dataReader.closeMssqlConnection();

                            // A successful execute with an empty map appends nothing for that
                            // server, while a failure appends NaN,NaN followed by the separator.
                            if (dataReader.setAndExecuteQuery())
                            {
                                if (dataReader.getCurrentVecMap().Count > 0)
                                {
                                    Dictionary<String, MSSqlDataModel> vec = dataReader.getCurrentVecMap();

                                    foreach (string key in vec.Keys)
                                    {
                                        MSSqlDataModel data = null;
                                        vec.TryGetValue(key, out data);
                                        output = output.Append(data.printResult() + separator);
                                    }
                                }
                            }
                            else
                            {
                                output = output.Append("NaN,NaN" + separator);
                            }
                        }

                        // Cuts off the trailing separator and adds a newline; for example, with
                        // separator ; the output x,y;NaN,NaN; becomes x,y;NaN,NaN. If nothing was
                        // appended, LastIndexOf returns -1, Substring throws, and the catch
                        // returns an empty string.
                        return output.ToString().Substring(0, output.ToString().LastIndexOf(separator)) + "\n";

                    }
                    else
                    {
                        // Mismatched counts make the per-server pairing impossible, so an empty
                        // string is returned and getDataOnce turns it into an error reply.
                        cmonLogger.monitorInfoLog(ce, methodName, "All data array are not of same size."
                            + " Host - " + mssqlProperty.getHost()
                            + ", Port - " + mssqlProperty.getPort()
                            + ", Username - " + mssqlProperty.getUserName() + ", Password - ******"
                        + ", Connection type - " + mssqlProperty.getConnectionType());
                        return "";
                    }
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, methodName, "Either Host, port, user, password, connection type arr is null."
                        + " Host - " + mssqlProperty.getHost() + ", Port -" + mssqlProperty.getPort() + ", Username - " + mssqlProperty.getUserName()
                        + ", Password - ******" + ", Connection type - " + mssqlProperty.getConnectionType());
                    return "";
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, methodName, "Error in fetching servername - " + e);
                return "";
            }

        }


        /**
         * This method is parsing of only one commmand for real time, it basically make the db connection and then 
         * sets the query and prepare the model internally assigning the value for all query results
         * @param cmdArgs
         * @return
         */
        public String getDataOnce(string argument)
        {
            StringBuilder output = new StringBuilder(); ;


            List<string> argList = new List<String>();

            argList = CmonUtils.getCommandTokensList(argument);
            // Passing true skips the -A range check that non-real-time server-name requests must
            // pass.
            bool flag = this.parseOption(argList, true);



            if (flag)
            {
                //Create Reader depending on statsType to initialize a reader of certain REad Type
                dataReader = new MSSqlDataReaderFactory().getDataReader(mssqlProperty.getStatsType());
                if (dataReader == null)
                {
                    cmonLogger.monitorErrorLog(ce, "getDataOnce", "Error in getting dataReader");
                    return TalvaRen.CMD_EXECUTION_ERROR;
                }
                // Marked real-time before initialize and before the parser is built, which
                // receives this flag as well.
                dataReader.isRealTime = true;


                //Read Json configuration file. set the global query List

                dataReader.initialize(mssqlProperty, mssqlConfig, monitorSeqnID, monParameters, cmonLogger, debugLevel);

                MSSqlJsonParser mssqlConfigParser = new MSSqlJsonParser(mssqlProperty.getStatsType(),
                    cmonLogger,
                    debugLevel,
                    mssqlProperty.getScriptType(),
                    dataReader,
                    mssqlProperty.getConnectionType(),
                    dataReader.isRealTime);

                if (mssqlProperty.getMonitorConfigRequest() != null && mssqlProperty.getMonitorConfigRequest().Length > 0)
                {
                    mssqlConfig = mssqlConfigParser.parseMonConfigJson(mssqlProperty.getMonitorConfigRequest());
                }
                else
                {
                    mssqlConfig = mssqlConfigParser.parseMSSqlConfigJson();
                }




                if (mssqlConfig != null)
                {
                    dataReader.updateMssqlConfig(mssqlConfig);
                    queryConfig = mssqlConfig.getQueryConfig();
                    if (dataReader == null)
                    {
                        return TalvaRen.CMD_EXECUTION_ERROR;
                    }

                    //If server name, then make connection to all servers, then get the query then close the connection
                    if (mssqlProperty.getStatsType().Equals(MSSqlConstants.MSSQL_SERVER_NAME))
                    {
                        string SNData = fetchServerName();
                        if (SNData != null && SNData.Length > 0)
                        {
                            return SNData;
                        }
                        else
                        {
                            return MSSqlConstants.CMD_EXECUTION_ERROR;
                        }

                    }


                    // Make DB connection
                    if (!dataReader.makeConnection())
                    {
                        cmonLogger.monitorErrorLog(ce, "getDataOnce", "Error in establishing connection with MSSQL Server  [" + mssqlProperty.getHost() + "] for statsType = " + mssqlProperty.getStatsType());
                        return TalvaRen.CMD_EXECUTION_ERROR;
                    }

                    cmonLogger.monitorInfoLog(ce, "getDataOnce", "Connection Established with " + mssqlProperty.getHost() + " MSSQL Server for statsType " + mssqlProperty.getStatsType());


                    if (dataReader.setAndExecuteQuery())
                    {

                        // Generic stats types are formatted from the model map. An empty map
                        // returns an empty string rather than an error.
                        if (!mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_IO_STATS, StringComparison.CurrentCultureIgnoreCase)
                          && !mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase)
                          && !mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_QUERY, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (dataReader.getCurrentVecMap().Count > 0)
                            {

                                Dictionary<String, MSSqlDataModel> vec = dataReader.getCurrentVecMap();

                                foreach (string key in vec.Keys)
                                {
                                    MSSqlDataModel data = null;
                                    vec.TryGetValue(key, out data);

                                    if (!seqnDBMap.ContainsKey(key))
                                    {
                                        seqnDBMap.Add(key, seqnDBMap.Count);

                                    }
                                    
                                    // Listed types get index:key|result lines using the shared
                                    // index map, and all others get the bare result, matching
                                    // printData's line-chart rule except for the added real-time
                                    // server stats type.
                                    if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_LOG_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVICE_UPTIME_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_TEMB_DB_STATS_MON, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVER_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVER_STATS_REAL_TIME, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SERVER_CONFIGURATION_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_SQL_DB_CONNECTION_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_TABLE_SPACE_STATS, StringComparison.CurrentCultureIgnoreCase)
                                        || mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_IO_STATS, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        Int32 seqn = -1;
                                        seqnDBMap.TryGetValue(key, out seqn);
                                        output = output.Append(seqn + ":" + key + "|" + data.printResult() + "\n");
                                    }
                                    else
                                    {
                                        output = output.Append(data.printResult() + "\n");
                                    }
                                }
                            }
                            return output.ToString();
                        }

                        else if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_QUERY, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Ad-hoc query output comes from the reader as finished text, with no
                            // index or key added.
                            string queryOutput = dataReader.getRealTimeQueryOutput();
                            if (queryOutput != null)
                            {
                                return queryOutput;
                            }
                            else
                            {
                                cmonLogger.monitorDebugLog(ce, "getDataOnce", "Error in getting query output for query [ " + mssqlProperty.getQuery() + " ]. MSSQL Server for statsType " + mssqlProperty.getStatsType());
                                return TalvaRen.CMD_EXECUTION_ERROR;
                            }

                        }
                        else if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_PERF_STATS, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Previous perf values exist only if this reader stored them, so
                            // printResult may receive null. This path does not roll current to
                            // previous.
                            if (dataReader.getCurrentVecPerfMap().Count > 0)
                            {
                                Dictionary<string, MSSqlPerfStats> vec = dataReader.getCurrentVecPerfMap();
                                Dictionary<string, MSSqlPerfStats> vecP = dataReader.getPreviousVecPerfMap();

                                foreach (string key in vec.Keys)
                                {
                                    MSSqlPerfStats data = null;
                                    vec.TryGetValue(key, out data);

                                    if (!seqnDBMap.ContainsKey(key))
                                    {
                                        seqnDBMap.Add(key, seqnDBMap.Count);
                                    }
                                    Int32 seqn = -1; ;
                                    seqnDBMap.TryGetValue(key, out seqn);

                                    MSSqlPerfStats dataP = null;
                                    if (vecP != null)
                                    {
                                        vecP.TryGetValue(key, out dataP);
                                    }
                                    output = output.Append(seqn + ":").Append(key + "|").Append(data.printResult(dataP) + "\n");
                                }

                            }
                            return output.ToString();
                        }
                        else
                        {
                            // Only the IO stats type reaches this branch, since every other type
                            // was handled above.
                            if (dataReader.getCurrentVecIOMap().Count > 0)
                            {
                                Dictionary<string, MSSqlIoStats> vec = dataReader.getCurrentVecIOMap();
                                Dictionary<string, MSSqlIoStats> vecP = dataReader.getPreviousVecIOMap();

                                foreach (string key in vec.Keys)
                                {
                                    MSSqlIoStats data = null;
                                    vec.TryGetValue(key, out data);

                                    if (!seqnDBMap.ContainsKey(key))
                                    {
                                        seqnDBMap.Add(key, seqnDBMap.Count);
                                    }
                                    int seqn = -1;
                                    seqnDBMap.TryGetValue(key, out seqn);

                                    MSSqlIoStats dataP = null;
                                    if (vecP != null)
                                    {
                                        vecP.TryGetValue(key, out dataP);
                                    }
                                    output = output.Append(seqn + ":").Append(key + "|").Append(data.printResult(dataP) + "\n");

                                }

                            }
                            return output.ToString();

                        }


                    }
                    else
                    {
                        // For ad-hoc queries, the reader's error message is returned as Error:
                        // message. Other stats types get the generic execution error.
                        if (mssqlProperty.getStatsType().Equals(TalvaRen.MSSQL_QUERY, StringComparison.CurrentCultureIgnoreCase))
                        {
                            cmonLogger.monitorErrorLog(ce, "getDataOnce", "Data not set into Dictionary - " + mssqlProperty.getStatsType() + " ,Returning Error message - ");
                            return "Error: " + dataReader.errMsg + "\n";
                        }
                        else
                        {
                            cmonLogger.monitorErrorLog(ce, "getDataOnce", "Data not set into Dictionary - " + mssqlProperty.getStatsType());
                            return TalvaRen.CMD_EXECUTION_ERROR;
                        }
                    }
                }
                else
                {
                    // Reached when neither JSON source produced a configuration.
                    cmonLogger.monitorErrorLog(ce, "getDataOnce", "Error in executing query or parsing the data for statsType - " + mssqlProperty.getStatsType());
                    return TalvaRen.CMD_EXECUTION_ERROR;
                }
            }
            else
            {
                // Reached when parseOption returned false, including when a mandatory option was
                // missing or a value failed to convert.
                cmonLogger.monitorErrorLog(ce, "getDataOnce", "Error in parsing Configuration JSON File for statsType - " + mssqlProperty.getStatsType());
                return TalvaRen.CMD_EXECUTION_ERROR;
            }

        }

    }
}
