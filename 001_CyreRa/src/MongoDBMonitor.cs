/*
 * Runs a MongoDB statistics monitor, either as a repeating sampler or as a single query. The
 * caller passes command-line style options, and parseOption stores them in the shared
 * MongoDBProperty. For the repeating path, startMonitorThread parses the options, builds a
 * MongoDBConfiguration from a JSON request and calls runDBMonThread. That either starts a thread
 * or runs startMonitor inline; startMonitor resolves the tier and server prefix, then runOnce
 * loops: connect, execute, print, sleep. getDataOnce follows a similar parse-configure-execute
 * order once and returns text instead of streaming it. The executor, property and configuration
 * objects are shared by every method and must be set before runOnce or printData touch them.
 */
using System.Threading;
using System;
using System.Text;
using CyreRa.monitor;
using CyreRa.common;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web;

namespace CyreRa.mongodb
{
	/// <summary>
	/// Fills the inherited monitor state from its constructors and drives a MongoDBExecutor through
	/// the sampling loop. Results and delete-vector messages are written with the inherited
	/// sendData, and shutdown goes through closeMonitor.
	/// </summary>
	internal class MongoDBMonitor : Generic_monitor
    {
        /// <summary>
        /// Parsed JSON monitor configuration. It is only assigned in startMonitorThread or
        /// getDataOnce, so runOnce and printData need one of those to run first.
        /// </summary>
        private MongoDBConfiguration dbConfig;

        /// <summary>
        /// Created per run from the factory, using the configuration type. It is closed in every
        /// exit path of runOnce, startMonitor, printData and getDataOnce.
        /// </summary>
        private MongoDBExecutor dbExecutor;

        /// <summary>
        /// Holds every parsed option and derived value (interval, tier/server prefix, retry count,
        /// timestamps). The executor reads it after initialize receives it.
        /// </summary>
        private MongoDBProperty dbProperty;

        /// <summary>
        /// Becomes true only when the -X (vecPrefix) option is seen in parseOption.
        /// </summary>
        private bool isVecPrefix;

        /// <summary>
        /// Constructor for a monitor with window arguments and a data container. Only this overload
        /// takes the debug level from windowMonArgs; the others keep the inherited value until a -l
        /// option sets it. The log file name joins the test run and partition ID, so test run 1234
        /// with partition 5 logs as 1234_5 under TR1234.
        /// </summary>
        public MongoDBMonitor(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {
            this.ce = "MongoDBMonitor";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;
            this.strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            this.debugLevel = windowMonArgs.getDebugLevel();
            // The socket and its stream are taken only when the parameters carry a client socket,
            // so output via sendData depends on that socket being present.
            if (monParameters.getClientSocket() != null)
            {
                this.socket = monParameters.getClientSocket();
                this.stream = this.socket.GetStream();
            }
            // The property starts with the configured frequency. parseOption and
            // startMonitorThread later overwrite the interval fields from that same frequency or
            // from -i.
            this.dbProperty = new MongoDBProperty(monParameters.getFrequency());
            string logFileName = this.strTestRun + "_" + this.partitionID;
            string logFilePath = "TR" + this.strTestRun;
            this.cmonLogger = new CmonLogger(logFileName, logFilePath);
        }

        /// <summary>
        /// Constructor used with a MonitorExecutor. Because monExecutor is non-null, runDBMonThread
        /// runs startMonitor on the calling thread instead of creating a new one.
        /// </summary>
        public MongoDBMonitor(MonParameters monParameters, CmonUtils cmonUtils, MonitorExecutor monExecutor)
        {
            this.ce = "MongoDBMonitor";
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.monExecutor = monExecutor;
            this.strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            if (monParameters.getClientSocket() != null)
            {
                this.socket = monParameters.getClientSocket();
                this.stream = this.socket.GetStream();
            }
            this.dbProperty = new MongoDBProperty(monParameters.getFrequency());
            string logFileName = this.strTestRun + "_" + this.partitionID;
            string logFilePath = "TR" + this.strTestRun;
            this.cmonLogger = new CmonLogger(logFileName, logFilePath);
        }

        /// <summary>
        /// Minimal constructor that sets no socket, window arguments or executor. strTestRun and
        /// partitionID have not been assigned from monParameters at this point, so the log name
        /// uses whatever values the fields already hold.
        /// </summary>
        public MongoDBMonitor(MonParameters monParameters, CmonUtils cmonUtils)
        {
            this.ce = "MongoDBMonitor";
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dbProperty = new MongoDBProperty(monParameters.getFrequency());
            string logFileName = this.strTestRun + "_" + this.partitionID;
            string logFilePath = "TR" + this.strTestRun;
            this.cmonLogger = new CmonLogger(logFileName, logFilePath);
        }

        /// <summary>
        /// Reads GNU-style options into dbProperty and returns false on any parse exception or when
        /// no host was given. Defaults for the config request and interval are applied first, so
        /// options that follow override them. Each value is logged as it is set, except the
        /// password, which is masked.
        /// </summary>
        public bool parseOption(List<string> args)
        {
            string me = "parseOption";
            Gnu.Getopt.LongOpt[] opts;
            try
            {
                this.cmonLogger.monitorDebugLog(this.ce, me, "Method Called.");
                this.dbProperty.setMonitorConfigRequest(this.monParameters.getMonConfig());
                this.dbProperty.setInterval(this.monParameters.getFrequency());
                // Frequency is in milliseconds and integer division drops the remainder, so 60000
                // gives 60 seconds and 1500 gives 1.
                this.dbProperty.setIntervalInSec(this.monParameters.getFrequency() / 1000);
                try
                {
                    opts = new Gnu.Getopt.LongOpt[]
                    {
                        new Gnu.Getopt.LongOpt("host", Gnu.Getopt.Argument.Required, null, 'h'),
                        new Gnu.Getopt.LongOpt("port", Gnu.Getopt.Argument.Required, null, 'p'),
                        new Gnu.Getopt.LongOpt("user", Gnu.Getopt.Argument.Required, null, 'U'),
                        new Gnu.Getopt.LongOpt("pwd", Gnu.Getopt.Argument.Required, null, 'P'),
                        new Gnu.Getopt.LongOpt("isEncryptPwd", Gnu.Getopt.Argument.No, null, 'e'),
                        new Gnu.Getopt.LongOpt("dbName", Gnu.Getopt.Argument.Required, null, 'a'),
                        new Gnu.Getopt.LongOpt("vecPrefix", Gnu.Getopt.Argument.Required, null, 'X'),
                        new Gnu.Getopt.LongOpt("vecPersistCount", Gnu.Getopt.Argument.Required, null, 'C'),
                        new Gnu.Getopt.LongOpt("monConfig", Gnu.Getopt.Argument.Required, null, 'Y'),
                        new Gnu.Getopt.LongOpt("isDataEncrypt", Gnu.Getopt.Argument.No, null, 'E'),
                        new Gnu.Getopt.LongOpt("isVecDelete", Gnu.Getopt.Argument.No, null, 'V'),
                        new Gnu.Getopt.LongOpt("delayTime", Gnu.Getopt.Argument.Required, null, 'T'),
                        new Gnu.Getopt.LongOpt("sep", Gnu.Getopt.Argument.Required, null, 'y'),
                        new Gnu.Getopt.LongOpt("maxRetryCount", Gnu.Getopt.Argument.Required, null, 'r'),
                        new Gnu.Getopt.LongOpt("tier", Gnu.Getopt.Argument.Required, null, 't'),
                        new Gnu.Getopt.LongOpt("server", Gnu.Getopt.Argument.Required, null, 's'),
                        new Gnu.Getopt.LongOpt("debugLevel", Gnu.Getopt.Argument.Required, null, 'l'),
                        new Gnu.Getopt.LongOpt("isRefresh", Gnu.Getopt.Argument.No, null, 'R'),
                        new Gnu.Getopt.LongOpt("interval", Gnu.Getopt.Argument.Required, null, 'i'),
                        new Gnu.Getopt.LongOpt("queryFilterIdx", Gnu.Getopt.Argument.Required, null, 'I'),
                        new Gnu.Getopt.LongOpt("dbsName", Gnu.Getopt.Argument.Required, null, 'd'),
                        new Gnu.Getopt.LongOpt("keystoreFile", Gnu.Getopt.Argument.Required, null, 'F'),
                        new Gnu.Getopt.LongOpt("isSingleNode", Gnu.Getopt.Argument.No, null, 'n'),
                        new Gnu.Getopt.LongOpt("statsName", Gnu.Getopt.Argument.Required, null, 'S'),
                        new Gnu.Getopt.LongOpt("connMode", Gnu.Getopt.Argument.Required, null, 'M')
                    };
                    // In the short-option string, a letter followed by a colon takes an argument
                    // and a bare letter is a flag. The integers in the switch below are the
                    // character codes of those letters, matching the LongOpt table.
                    Gnu.Getopt.Getopt getopt = new Gnu.Getopt.Getopt(this.ce, args.ToArray(), "h:p:U:P:a:X:C:Y:T:q:y:r:t:s:l:i:I:M:d:F:S:enEVR", opts);
                    int c;
                    while ((c = getopt.getopt()) != -1)
                    {
                        switch (c)
                        {
                            // 104 is 'h', the host; it is the only option that parseOption
                            // requires.
                            case 104:
                                this.dbProperty.setHost(getopt.Optarg);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Host = " + this.dbProperty.getHost());
                                break;
                            case 112:
                                this.dbProperty.setPort(getopt.Optarg);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Database Port = " + this.dbProperty.getPort());
                                break;
                            // 85 is 'U', the user name; 80 below is 'P', the password, logged only
                            // as asterisks.
                            case 85:
                                this.dbProperty.setUserName(getopt.Optarg);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Database UserName = " + this.dbProperty.getUserName());
                                break;
                            case 80:
                                this.dbProperty.setPassword(getopt.Optarg);
                                if (this.debugLevel >= CmonLogger.INFO)
                                {
                                    this.cmonLogger.monitorInfoLog(this.ce, me, "Database Password = ******");
                                }
                                break;
                            // 83 is 'S', the stats type. It chooses the built-in configuration
                            // when no -Y request is given and enables the SERVERNAME path in
                            // getDataOnce.
                            case 83:
                                this.dbProperty.setStatsType(getopt.Optarg);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "StatsType is = " + this.dbProperty.getStatsType());
                                break;
                            // 101 is 'e', a flag marking the password as encrypted; the executor
                            // reads the flag from dbProperty.
                            case 101:
                                this.dbProperty.setPasswordEncrypted(true);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Password Encrypted Status = " + this.dbProperty.getPasswordEncrypted());
                                break;
                            case 97:
                                this.dbProperty.setAuthDatabase(getopt.Optarg);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Authenticate DB = " + this.dbProperty.getAuthDatabase());
                                break;
                            // 88 is 'X', the vector prefix; it also raises isVecPrefix.
                            case 88:
                                this.dbProperty.setVectorPrefix(getopt.Optarg);
                                this.isVecPrefix = true;
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Vector Prefix - " + this.dbProperty.getVectorPrefix());
                                break;
                            // 67 is 'C'. Convert.ToInt32 throws on non-numeric text, and that
                            // exception reaches the outer catch, making the whole parse return
                            // false.
                            case 67:
                                this.dbProperty.setMaxVecPersistsCount(Convert.ToInt32(getopt.Optarg));
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Vector Persist Count - " + this.dbProperty.getMaxVecPersistsCount());
                                break;
                            // 89 is 'Y'. The JSON monitor configuration arrives URL-encoded on the
                            // command line and is decoded before it is stored.
                            case 89:
                                this.dbProperty.setMonitorConfigRequest(HttpUtility.UrlDecode(getopt.Optarg));
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Setting monitor statstype json request - " + this.dbProperty.getMonitorConfigRequest());
                                break;
                            case 69:
                                this.dbProperty.setDataEncrypted(true);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Encode Data - " + this.dbProperty.getDataEncrypted());
                                break;
                            // 86 is 'V'. Once set, neither runOnce nor printData asks the executor
                            // for delete-vector messages.
                            case 86:
                                this.dbProperty.setDisableDeleteVector(true);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "Setting disable delete vector.");
                                break;
                            // 84 is 'T', given in seconds and stored in milliseconds, so 5 becomes
                            // 5000. Unparsable text sets the delay to 0 instead of failing the
                            // parse.
                            case 84:
                                {
                                    string delayTimeStr = getopt.Optarg;
                                    this.cmonLogger.monitorDebugLog(this.ce, me, "Setting the delay interval(Second)  = " + delayTimeStr);
                                    try
                                    {
                                        this.dbProperty.setDelayInterval(Convert.ToInt64(delayTimeStr) * 1000L);
                                    }
                                    catch (Exception e1)
                                    {
                                        this.dbProperty.setDelayInterval(0L);
                                        this.cmonLogger.monitorErrorLog(this.ce, me, "Previous Interval set by default as: - " + this.dbProperty.getDelayInterval());
                                        this.cmonLogger.monitorStackTraceLog(this.ce, "parseArgument", "Exception in parsing delay interval so setting default delay interavl 0, Exception = ", e1);
                                    }
                                    break;
                                }
                            // 121 is 'y', the separator that fetchServerName uses to split
                            // multi-host values and to join their results.
                            case 121:
                                this.dbProperty.setSeperator(getopt.Optarg);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Seperator - " + this.dbProperty.getSeperator());
                                break;
                            // 114 is 'r'. Only a positive count replaces the stored retry count;
                            // zero, a negative or unparsable value is logged and the earlier value
                            // is kept.
                            case 114:
                                {
                                    string retry = getopt.Optarg;
                                    try
                                    {
                                        int retryCount = Convert.ToInt32(retry);
                                        if (retryCount > 0)
                                        {
                                            this.dbProperty.setRetryCount(retryCount);
                                        }
                                        else
                                        {
                                            this.cmonLogger.monitorErrorLog(this.ce, me, "Incorrect Argument Given Retry Count = " + retryCount);
                                        }
                                        this.cmonLogger.monitorInfoLog(this.ce, me, "Retry Count = " + this.dbProperty.getRetryCount());
                                    }
                                    catch (Exception)
                                    {
                                        this.cmonLogger.monitorErrorLog(this.ce, me, "Incorrect Argument Retry = " + retry + ", Setting default value 60");
                                    }
                                    break;
                                }
                            case 116:
                                this.dbProperty.setTier(getopt.Optarg);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Tier - " + this.dbProperty.getTier());
                                break;
                            case 115:
                                this.dbProperty.setServer(getopt.Optarg);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Server - " + this.dbProperty.getServer());
                                break;
                            // 108 is 'l'. It overrides the debug level that the first constructor
                            // took from windowMonArgs.
                            case 108:
                                this.debugLevel = Convert.ToInt32(getopt.Optarg);
                                this.cmonLogger.monitorInfoLog(this.ce, me, "DebugLevel - " + this.debugLevel);
                                break;
                            // 82 is 'R'. With it, runOnce closes the client after every sample, so
                            // each sample's createConnection opens a new one.
                            case 82:
                                this.dbProperty.setDbConnEverySample(true);
                                this.cmonLogger.monitorDebugLog(this.ce, me, "Enable connection to db in every sample");
                                break;
                            // 105 is 'i'. ValidateInterval returns milliseconds, and only a
                            // positive result replaces the interval; a result of 0 or less keeps
                            // the frequency-based value. For example 30000 gives an interval of
                            // 30000 and 30 seconds.
                            case 105:
                                {
                                    string interval = getopt.Optarg;
                                    long ivalue = this.cmonUtils.ValidateInterval(interval);
                                    if (ivalue > 0L)
                                    {
                                        this.dbProperty.setInterval(this.cmonUtils.ValidateInterval(interval));
                                        this.dbProperty.setIntervalInSec((int)(ivalue / 1000L));
                                    }
                                    this.cmonLogger.monitorInfoLog(this.ce, me, "Argument Interval = " + interval + ", After validation Interval = " + this.dbProperty.getInterval());
                                    break;
                                }
                            // 100 is 'd'. A comma-separated list is split and each name is passed
                            // to setDatabaseArr one at a time, so "a,b" makes two calls.
                            case 100:
                                {
                                    string databases = getopt.Optarg;
                                    string[] dbArr = databases.Split(new char[]
                                                                     {
                                                                                                             ','
                                        });
                                    this.cmonLogger.monitorInfoLog(this.ce, me, "Database = " + databases);
                                    for (int i = 0; i < dbArr.Length; i++)
                                    {
                                        this.dbProperty.setDatabaseArr(dbArr[i]);
                                    }
                                    break;
                                }
                            // 77 is 'M'; its argument is only logged.
                            case 77:
                                this.cmonLogger.monitorInfoLog(this.ce, me, "All DB or specific DB = " + getopt.Optarg);
                                break;
                        }
                    }
                    // Host is the one mandatory value. Without it the monitor reports failure even
                    // though every other option parsed.
                    if (this.dbProperty.getHost() == null)
                    {
                        this.cmonLogger.monitorErrorLog(this.ce, me, "Mandatory option [-h] host is required.");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    this.cmonLogger.monitorErrorLog(this.ce, me, "Error in parsing monitor arguments - " + ex.ToString());
                    return false;
                }
            }
            catch (Exception ex2)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Error in parsing options - " + ex2);
                return false;
            }
        }

        /// <summary>
        /// Builds the tier/server prefix in dbProperty that the executor uses for vector names. Any
        /// exception is logged and swallowed, leaving whatever prefix was already stored.
        /// </summary>
        private void setTierServer()
        {
            string me = "setTierServer";
            char buildVecNameSeperator = '>';
            try
            {
                if (this.monParameters == null)
                {
                    // With no monitor parameters, the prefix is built with '>' only when both tier
                    // and server differ from the placeholder constants.
                    if (!this.dbProperty.getTier().Equals(MongoDBConstants.TIER, StringComparison.CurrentCultureIgnoreCase) && !this.dbProperty.getServer().Equals(MongoDBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.dbProperty.setTierServer(this.dbProperty.getTier() + ">" + this.dbProperty.getServer() + ">");
                    }
                }
                else
                {
                    // With monitor parameters, the vector separator comes from them. A tier or
                    // server equal to its placeholder is replaced by the matching segment of the
                    // monitor's own vector name.
                    buildVecNameSeperator = Convert.ToChar(this.monParameters.getMonVectorSeperator());
                    if (this.dbProperty.getTier() != null && this.dbProperty.getTier().Length > 0)
                    {
                        if (this.dbProperty.getTier().Equals(MongoDBConstants.TIER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // For vector name "T1>S1>x" with separator '>', segment 0 ("T1")
                            // replaces the placeholder tier and the prefix becomes "T1>". A name
                            // with fewer than two segments keeps the placeholder.
                            string[] vecSplit = this.monParameters.getVectorName().Split(new char[] { buildVecNameSeperator });
                            if (vecSplit.Length >= 2)
                            {
                                this.dbProperty.setTier(vecSplit[0]);
                            }
                        }
                        this.dbProperty.setTierServer(this.dbProperty.getTier() + buildVecNameSeperator);
                    }
                    if (this.dbProperty.getServer() != null && this.dbProperty.getServer().Length > 0)
                    {
                        if (this.dbProperty.getServer().Equals(MongoDBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Continuing the example, segment 1 ("S1") replaces the placeholder
                            // server and is appended to the prefix already built, giving "T1>S1>".
                            // If the tier was empty, the server is appended to whatever prefix was
                            // stored before.
                            string[] vecSplit2 = this.monParameters.getVectorName().Split(new char[] { buildVecNameSeperator });
                            if (vecSplit2.Length >= 2)
                            {
                                this.dbProperty.setServer(vecSplit2[1]);
                            }
                        }
                        this.dbProperty.setTierServer(this.dbProperty.getTierServer() + this.dbProperty.getServer() + buildVecNameSeperator);
                        if (this.debugLevel >= 1)
                        {
                            this.cmonLogger.monitorErrorLog(this.ce, me, "Tier-Server - " + this.dbProperty.getTierServer());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Error in setting tier and server name - " + e);
            }
        }

        /// <summary>
        /// Entry point for the sampling run. It resolves the tier/server prefix, then runs runOnce.
        /// The finally block closes the Mongo client and the monitor however runOnce ends, even
        /// though runOnce's own error path has already done the same.
        /// </summary>
        public void startMonitor()
        {
            string me = "startMonitor";
            if (this.debugLevel >= CmonLogger.DEBUG)
            {
                this.cmonLogger.monitorInfoLog(this.ce, me, "Method Called.");
            }
            try
            {
                this.setTierServer();
                this.runOnce();
            }
            catch (Exception ex)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Caught Exception in start monitor for monitor sequence Id - " + this.monitorSeqnID + " -" + ex.Message);
            }
            finally
            {
                if (this.dbExecutor != null)
                {
                    this.dbExecutor.closeMongoClient();
                }
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Sampling loop. It creates and initializes the executor from dbConfig, then repeats:
        /// check for test end, connect, execute, send or report, then sleep for the rest of the
        /// interval. It leaves the loop only through closeMonitor calls or an exception, which is
        /// logged before the client and monitor are closed.
        /// </summary>
        public void runOnce()
        {
            string me = "runOnce";
            if (this.debugLevel >= CmonLogger.DEBUG)
            {
                this.cmonLogger.monitorInfoLog(this.ce, me, "Method Called.");
            }
            try
            {
                // Counts consecutive connection failures and is reset only after a successful
                // command. With a retry count of 3, failures one to three raise it to 3, and the
                // fourth consecutive failure closes the monitor.
                int retryCountMax = 0;
                // The executor class is chosen by the type in the JSON configuration, so dbConfig
                // must already be set by startMonitorThread.
                this.dbExecutor = new MongoDBExecutorFactory().getExecutor(this.dbConfig.getType());
                if (this.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    this.cmonLogger.monitorInfoLog(this.ce, me, "dbExecutor " + this.dbExecutor.GetType());
                }
                if (this.dbExecutor == null)
                {
                    this.cmonLogger.monitorErrorLog(this.ce, me, "No Object is created in MongoDBExecutorFactory");
                    this.closeMonitor();
                }
                // initialize passes the shared property and configuration objects, so later
                // changes to dbProperty (tier/server, timestamp, query delay) are visible to the
                // executor.
                this.dbExecutor.initialize(this.cmonLogger, this.dbProperty, this.dbConfig, this.monParameters.getMonVectorSeperator(), this.cmonUtils, this.debugLevel);
                while (true)
                {
                    // A result of 1 from isTestOver means the test run has finished. The monitor
                    // is then closed with the not-retry flag after the client is released.
                    if (this.cmonUtils.isTestOver(this.strTestRun, this.partitionID) == 1)
                    {
                        if (this.debugLevel >= CmonLogger.DEBUG)
                        {
                            this.cmonLogger.monitorDebugLog(this.ce, me, "Test is over = " + this.strTestRun);
                        }
                        if (this.dbExecutor != null)
                        {
                            this.dbExecutor.closeMongoClient();
                        }
                        this.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    }
                    // Sample start time in epoch milliseconds, used both for the sample timestamp
                    // and for the sleep calculation at the end of the loop.
                    long currSampleMilliSecEpoch = CmonUtils.getCurrentMilliSeconds();

                    // A connection is attempted every sample. With -R the client is closed after
                    // each sample, so this reconnects each time.
                    if (!this.dbExecutor.createConnection())
                    {
                        if (retryCountMax == this.dbProperty.getRetryCount())
                        {
                            this.cmonLogger.monitorDebugLog(this.ce, me, "Current retry (" + retryCountMax + ") exceed maximum retry limit " + this.dbProperty.getRetryCount() + ". So closing monitor.");
                            if (this.dbExecutor != null)
                            {
                                this.dbExecutor.closeMongoClient();
                            }
                            this.closeMonitor();
                        }
                        else
                        {
                            retryCountMax++;
                            this.cmonLogger.monitorErrorLog(this.ce, me, "Database Server (" + this.dbProperty.getHost() + "). Stats are not able to captured. Current Retry Count = " + retryCountMax);
                        }
                    }
                    else
                    {
                        // Sample timestamp in seconds, shifted by the epoch difference from the
                        // monitor parameters. For example 1700000000500 ms with a difference of
                        // 1000 gives 1699999000.
                        this.dbProperty.setTsSinceEpochTime(currSampleMilliSecEpoch / 1000L - this.monParameters.getQualatra_epoch_diff());
                        // On success, the failure counter resets and the data is sent. The current
                        // vector map is then cleared so that the next sample starts empty.
                        if (this.dbExecutor.setAndExecuteCmd())
                        {
                            retryCountMax = 0;
                            this.printData();
                            this.dbExecutor.clearCurVecMap();
                        }
                        else
                        {
                            // Even when no data came back, delete-vector or NaN messages are sent
                            // for vectors that already have sequence IDs. This happens only in
                            // space-separated output and when deletion is not disabled.
                            if (!this.dbProperty.isDisableDeleteVector() && this.dbConfig.getDataSeperator().Equals(" ") && this.dbExecutor.getSeqIDMap().Count > 0)
                            {
                                // The first argument is true when there are no window arguments or
                                // the window monitor is inbound. It is the same expression
                                // printData uses.
                                List<string> deleteVecMsg = this.dbExecutor.getDeleteVectorsFromSample(this.windowMonArgs == null || this.windowMonArgs.getIsInBound(), this.monParameters.getMonitorId());
                                if (deleteVecMsg != null)
                                {
                                    this.cmonLogger.monitorInfoLog(this.ce, me, "Sending either Delete Vector Message or nan = " + deleteVecMsg);
                                    this.sendData(deleteVecMsg);
                                }
                            }
                            this.cmonLogger.monitorErrorLog(this.ce, me, "No data fetched for ThreadID - " + this.monitorSeqnID);
                        }
                    }
                    if (this.dbProperty.getDbConnEverySample() == true)
                    {
                        this.dbExecutor.closeMongoClient();
                    }
                    // Sleep fills the rest of the interval. With a 60000 ms interval and a 1500 ms
                    // sample, the sleep is 58500 ms. A 61000 ms sample gives a negative remainder,
                    // so 1000 ms is recorded as query delay and the next sample starts at once.
                    long timetaken = CmonUtils.getCurrentMilliSeconds() - currSampleMilliSecEpoch;
                    long sleepTime = this.dbProperty.getInterval();
                    if (timetaken > 0L)
                    {
                        sleepTime = this.dbProperty.getInterval() - timetaken;
                        if (sleepTime < 1L)
                        {
                            this.dbProperty.setQueryDelayInMS(timetaken - this.dbProperty.getInterval());
                            this.cmonLogger.monitorInfoLog(this.ce, me, "Time Taken in processing sample = " + timetaken + " is more then or equal inteval, so monitor continue to next sample.");
                            continue;
                        }
                    }
                    if (this.debugLevel >= CmonLogger.INFO)
                    {
                        this.cmonLogger.monitorInfoLog(this.ce, me, "Time Taken in processing sample = " + timetaken + ", sleep interval = " + sleepTime);
                    }
                    // Convert.ToInt32 throws OverflowException for a sleep longer than
                    // Int32.MaxValue milliseconds; that would end the loop through the catch
                    // below.
                    Thread.Sleep(Convert.ToInt32(sleepTime));
                }
            }
            catch (Exception ex3)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, string.Concat(new string[]
                                                                           {
                                                                               "Caught Exception in runOnce for monitor [Sequence Id - ",
                                                                               this.monitorSeqnID.ToString(),
                                                                               ", statsType = ",
                                                                               this.dbProperty.getStatsType(),
                                                                               " ] - ",
                                                                               ex3.ToString()
                    }));
                if (this.dbExecutor != null)
                {
                    this.dbExecutor.closeMongoClient();
                }
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Sends the current sample. In space-separated mode, each vector with a sequence ID is
        /// written as "seqId:vecName|values" and a missing vector is written with NaN values;
        /// otherwise each result is written on its own line. Errors close the client and monitor
        /// and are rethrown, so runOnce's handler also runs.
        /// </summary>
        private void printData()
        {
            string me = "printData";
            if (this.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                this.cmonLogger.monitorInfoLog(this.ce, me, "Method Called.");
            }
            try
            {
                Dictionary<string, MongoDBDataModel> keyval = this.dbExecutor.getCurrVecMap();
                // When more than one sample is requested in space-separated mode, the sample's
                // lines are wrapped in SAMPLE_BEGIN and SAMPLE_END markers.
                if (this.dbConfig.getDataSeperator().Equals(" ") && this.monParameters != null && this.monParameters.getNumSamples() > 1)
                {
                    this.sendData("SAMPLE_BEGIN\n");
                }
                if (this.dbConfig.getDataSeperator().Equals(" "))
                {
                    // Iteration follows the sequence-ID map instead of the current results, so
                    // every vector already known gets a line this sample, whether or not it
                    // returned data.
                    ConcurrentDictionary<string, long> seqNoMaps = this.dbExecutor.getSeqIDMap();
                    foreach (string vecName in seqNoMaps.Keys)
                    {
                        MongoDBDataModel dbModel = null;
                        long seqId = -1L;
                        // The -1 default is replaced whenever the key exists. The key comes from
                        // the same map's Keys, but another thread could remove it from the
                        // concurrent map between reads.
                        seqNoMaps.TryGetValue(vecName, out seqId);
                        if (keyval.TryGetValue(vecName, out dbModel))
                        {
                            // In single-sample mode for an outbound window monitor, the window
                            // monitor ID is prefixed, giving "monID:seqId:vecName|values".
                            if (this.monParameters != null && this.monParameters.getNumSamples() <= 1 && this.windowMonArgs != null && !this.windowMonArgs.getIsInBound())
                            {
                                this.sendData(this.windowMonArgs.getMonID() + ":" + seqId + ":" + vecName + "|" + dbModel.printResult() + "\n");
                            }
                            else
                            {
                                this.sendData(seqId + ":" + vecName + "|" + dbModel.printResult() + "\n");
                            }
                        }
                        else
                        {
                            if (this.monParameters != null && this.monParameters.getNumSamples() <= 1 && this.windowMonArgs != null && !this.windowMonArgs.getIsInBound())
                            {
                                // A vector with a sequence ID but no result this sample gets NaN
                                // values, with the count taken from the configuration.
                                this.sendData(this.windowMonArgs.getMonID() + ":" + seqId + ":" + vecName + "|" + this.dbExecutor.printNanResult(this.dbConfig.getNanValueCount()) + "\n");
                            }
                            else
                            {
                                this.sendData(seqId + ":" + vecName + "|" + this.dbExecutor.printNanResult(this.dbConfig.getNanValueCount()) + "\n");
                            }
                        }
                    }
                    // After the per-vector lines, vectors that the executor reports as gone are
                    // announced, unless -V disabled deletion.
                    if (!this.dbProperty.isDisableDeleteVector())
                    {
                        List<string> deleteVecMsg = this.dbExecutor.getDeleteVectorsFromSample(this.windowMonArgs == null || this.windowMonArgs.getIsInBound(), this.monParameters.getMonitorId());
                        if (deleteVecMsg != null)
                        {
                            this.cmonLogger.monitorInfoLog(this.ce, me, "Sending Delete Vector Message or nan message = " + deleteVecMsg);
                            this.sendData(deleteVecMsg);
                        }
                    }
                }
                else
                {
                    // With a non-space data separator, only the current results are sent, as bare
                    // printResult lines with no sequence ID or vector name.
                    foreach (string vecName2 in keyval.Keys)
                    {
                        MongoDBDataModel dbModel2 = null;
                        keyval.TryGetValue(vecName2, out dbModel2);
                        this.sendData(dbModel2.printResult() + "\n");
                    }
                }
                if (this.dbConfig.getDataSeperator().Equals(" ") && this.monParameters != null && this.monParameters.getNumSamples() > 1)
                {
                    this.sendData("SAMPLE_END\n");
                }
            }
            catch (Exception e)
            {
                this.cmonLogger.monitorErrorLog(this.ce, "printData", "Error in sending data to netstorm  for statstype [" + this.dbProperty.getStatsType() + "], Exception - " + e);
                if (this.dbExecutor != null)
                {
                    this.dbExecutor.closeMongoClient();
                }
                this.closeMonitor();
                // Rethrowing keeps runOnce from treating a failed send as a normal sample.
                throw;
            }
        }

        /// <summary>
        /// Thread entry for the monitor framework. It extracts this monitor's arguments from the
        /// full command, parses them, builds dbConfig from the JSON request or the stats type, then
        /// starts sampling. A parse failure closes the monitor without retry.
        /// </summary>
        public override void startMonitorThread()
        {
            string me = "startMonitorThread";
            this.cmonLogger.monitorInfoLog(this.ce, me, "Method Called.");
            // The monitor's own arguments begin after the position of the MongoDB monitor marker
            // in the command string, advanced by the length of the stats constant.
            string cmdStr = this.monParameters.getCmdArgs().Substring(this.monParameters.getCmdArgs().IndexOf(TalvaRen.CM_GENERIC_MONGODB_MONITOR) + TalvaRen.CM_DB_MONITOR_STATS.Length);
            this.cmonLogger.monitorDebugLog(this.ce, me, " Argument to be parsed by mongoDB monitor - " + cmdStr);
            List<string> args = CmonUtils.getCommandTokensList(cmdStr);
            // The interval is reset from the frequency before parsing, so an -i option can still
            // replace it.
            this.dbProperty.setInterval(this.monParameters.getFrequency());
            this.dbProperty.setIntervalInSec((int)(this.dbProperty.getInterval() / 1000L));
            if (this.parseOption(args))
            {
                MongoDBJsonParser mjp;
                // An explicit -Y request takes precedence; otherwise the parser builds the
                // configuration for the -S stats type.
                if (this.dbProperty.getMonitorConfigRequest() != null && this.dbProperty.getMonitorConfigRequest().Length > 0)
                {
                    mjp = new MongoDBJsonParser(this.dbProperty.getMonitorConfigRequest(), this.cmonLogger, this.debugLevel);
                }
                else
                {
                    mjp = new MongoDBJsonParser(this.cmonLogger, this.debugLevel, this.dbProperty.getStatsType());
                }
                this.dbConfig = mjp.monConfigJsonParser();
                this.runDBMonThread();
            }
            else
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Error in parsing json file");
                this.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
        }

        /// <summary>
        /// Runs startMonitor on a new named thread unless a MonitorExecutor was supplied, in which
        /// case it runs on the caller's thread and blocks until sampling ends. Failure to start is
        /// logged and closes the monitor.
        /// </summary>
        public void runDBMonThread()
        {
            string me = "runDBMonThread";
            try
            {
                if (this.monExecutor == null)
                {
                    this.monitorThread = new Thread(new ThreadStart(this.startMonitor));
                    // The thread name joins the monitor name and host, for example
                    // MongoDBMonitor_db1.
                    this.monitorThread.Name = this.ce + "_" + this.dbProperty.getHost();
                    this.monitorThread.Start();
                    if (this.debugLevel >= CmonLogger.DEBUG)
                    {
                        this.cmonLogger.monitorDebugLog(this.ce, me, "dbThread Started");
                    }
                }
                else
                {
                    if (this.debugLevel >= CmonLogger.DEBUG)
                    {
                        this.cmonLogger.monitorInfoLog(this.ce, me, "Thread not started as called from LPSMonExecutor");
                    }
                    this.startMonitor();
                }
            }
            catch (Exception ex)
            {
                this.cmonLogger.monitorStackTraceLog(this.ce, me, "Exception in start thread", ex);
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Splits host, port, user name, password and auth database on the -y separator into
        /// parallel arrays, for use by fetchServerName. The arrays are set only when all five
        /// values are present and non-empty; otherwise they stay as they were and true is still
        /// returned.
        /// </summary>
        private bool parseOptionForSN()
        {
            string me = "parseOptionForSN";
            try
            {
                string seperator = this.dbProperty.getSeperator();
                string[] delimiter = new string[]
                {
                    seperator
                };
                if (this.dbProperty.getHost() != null && this.dbProperty.getHost().Length > 0 && this.dbProperty.getPort() != null && this.dbProperty.getPort().Length > 0 && this.dbProperty.getUserName() != null && this.dbProperty.getUserName().Length > 0 && this.dbProperty.getPassword() != null && this.dbProperty.getPassword().Length > 0 && this.dbProperty.getAuthDatabase() != null && this.dbProperty.getAuthDatabase().Length > 0)
                {
                    // StringSplitOptions.None keeps empty entries, so "h1,,h3" gives three hosts,
                    // one of them empty, and indexes stay aligned with the other arrays.
                    this.dbProperty.setHostArr(this.dbProperty.getHost().Split(delimiter, StringSplitOptions.None));
                    this.dbProperty.setPortArr(this.dbProperty.getPort().Split(delimiter, StringSplitOptions.None));
                    this.dbProperty.setUserNameArr(this.dbProperty.getUserName().Split(delimiter, StringSplitOptions.None));
                    this.dbProperty.setPasswordArr(this.dbProperty.getPassword().Split(delimiter, StringSplitOptions.None));
                    this.dbProperty.setAuthDatabaseArr(this.dbProperty.getAuthDatabase().Split(delimiter, StringSplitOptions.None));
                }
            }
            catch (Exception ex)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Error in parsing arguments for servername - " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queries each host in turn and joins the results with the -y separator into one line. On
        /// any failure or mismatch it returns an empty string after logging, with the password
        /// masked.
        /// </summary>
        private string fetchServerName()
        {
            string me = "fetchServerName";
            try
            {
                this.parseOptionForSN();
                string seperator = this.dbProperty.getSeperator();
                if (this.dbProperty.getHostArr() != null && this.dbProperty.getPortArr() != null && this.dbProperty.getUserNameArr() != null && this.dbProperty.getPasswordArr() != null && this.dbProperty.getAuthDatabaseArr() != null)
                {
                    // Host, port, user and password arrays must have equal lengths. The auth
                    // database array is indexed by the same position in the loop.
                    if (this.dbProperty.getHostArr().Length == this.dbProperty.getPortArr().Length && this.dbProperty.getHostArr().Length == this.dbProperty.getUserNameArr().Length && this.dbProperty.getHostArr().Length == this.dbProperty.getPasswordArr().Length)
                    {
                        StringBuilder sb = new StringBuilder();
                        string[] splitHost = this.dbProperty.getHostArr();
                        string[] splitUsername = this.dbProperty.getUserNameArr();
                        string[] splitPassword = this.dbProperty.getPasswordArr();
                        string[] splitPort = this.dbProperty.getPortArr();
                        string[] splitAuthentication = this.dbProperty.getAuthDatabaseArr();
                        // Each pass overwrites the single-value fields in dbProperty with one
                        // entry. The executor reads the shared property, so its next command
                        // targets that host.
                        for (int i = 0; i < splitHost.Length; i++)
                        {
                            this.dbProperty.setHost(splitHost[i]);
                            this.dbProperty.setPort(splitPort[i]);
                            this.dbProperty.setUserName(splitUsername[i]);
                            this.dbProperty.setPassword(splitPassword[i]);
                            this.dbProperty.setAuthDatabase(splitAuthentication[i]);
                            // The client is closed before each host so the next command connects
                            // with the new host's credentials.
                            this.dbExecutor.closeMongoClient();
                            if (this.dbExecutor.setAndExecuteCmd())
                            {
                                if (this.dbExecutor.getCurrVecMap().Count > 0)
                                {
                                    Dictionary<string, MongoDBDataModel> vecMap = this.dbExecutor.getCurrVecMap();
                                    foreach (string vecName in vecMap.Keys)
                                    {
                                        MongoDBDataModel dbModel = null;
                                        vecMap.TryGetValue(vecName, out dbModel);
                                        if (dbModel != null)
                                        {
                                            // Every vector result from this host is appended
                                            // followed by the separator.
                                            sb = sb.Append(dbModel.printResult() + seperator);
                                        }
                                        else
                                        {
                                            // A vector key with a null model gets two NaN fields
                                            // joined by the data separator.
                                            sb = sb.Append("NaN" + this.dbConfig.getDataSeperator() + "NaN" + seperator);
                                        }
                                    }
                                    // A host whose command succeeded but returned no vectors
                                    // appends nothing, so its position is missing from the joined
                                    // line.
                                    continue;
                                }
                            }
                            else
                            {
                                // A failed command appends a NaN pair, using a space as the data
                                // separator when no configuration was parsed.
                                sb = sb.Append("NaN" + (this.dbConfig == null ? " " : this.dbConfig.getDataSeperator()) + "NaN" + seperator);
                            }
                        }
                        // The trailing separator is removed. With separator "," and two failed
                        // hosts, "NaN NaN,NaN NaN," becomes "NaN NaN,NaN NaN" followed by a
                        // newline.
                        return sb.ToString().Substring(0, sb.ToString().LastIndexOf(seperator)) + "\n";
                    }
                    this.cmonLogger.monitorErrorLog(this.ce, me, string.Concat(new string[]
                                                                               {
                                                                                   "All data array are not of same size. Host - ",
                                                                                   this.dbProperty.getHost(),
                                                                                   ", Port - ",
                                                                                   this.dbProperty.getPort(),
                                                                                   ", Username - ",
                                                                                   this.dbProperty.getUserName(),
                                                                                   ", Password - ",
                                                                                   "******",
                                                                                   ", Authentication Database - ",
                                                                                   this.dbProperty.getAuthDatabase()
                        }));
                    return "";
                }
                this.cmonLogger.monitorErrorLog(this.ce, me, string.Concat(new string[]
                                                                           {
                                                                               "Either Host, port, user, password, connection type arr is null. Host - ",
                                                                               this.dbProperty.getHost(),
                                                                               ", Port -",
                                                                               this.dbProperty.getPort(),
                                                                               ", Username - ",
                                                                               this.dbProperty.getUserName(),
                                                                               ", Password - ",
                                                                               "******",
                                                                               ", Authentication type - ",
                                                                               this.dbProperty.getAuthDatabase()
                    }));
                return "";
            }
            catch (Exception ex)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Error in fetching servername - " + ex);
            }
            return "";
        }

        /// <summary>
        /// Runs one query from an argument string and returns its output as text. On failure it
        /// returns an execution-error constant. Without a -Y configuration, only the SERVERNAME
        /// stats type is allowed. The finally block clears the results and closes the client on
        /// every return path.
        /// </summary>
        public string getDataOnce(string argument)
        {
            string me = "getDataOnce";
            try
            {
                StringBuilder monData = new StringBuilder();
                List<string> args = CmonUtils.getCommandTokensList(argument);
                bool parse = this.parseOption(args);
                if (parse)
                {
                    // Only an explicit request builds dbConfig here. The SERVERNAME path can
                    // continue with dbConfig still null, and the executor is then requested with
                    // an empty type.
                    if (this.dbProperty.getMonitorConfigRequest() != null && this.dbProperty.getMonitorConfigRequest().Length > 0)
                    {
                        MongoDBJsonParser mjp = new MongoDBJsonParser(this.dbProperty.getMonitorConfigRequest(), this.cmonLogger, this.debugLevel);
                        this.dbConfig = mjp.monConfigJsonParser();
                    }
                    else if (!this.dbProperty.getStatsType().Equals(MongoDBConstants.SERVERNAME, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return MongoDBConstants.CMD_EXECUTION_ERROR;
                    }
                    if (this.dbConfig != null)
                    {
                        this.dbExecutor = new MongoDBExecutorFactory().getExecutor(this.dbConfig.getType());
                    }
                    else
                    {
                        this.dbExecutor = new MongoDBExecutorFactory().getExecutor("");
                    }
                    if (this.dbExecutor == null)
                    {
                        this.cmonLogger.monitorErrorLog(this.ce, me, "No Object is created in MongoDBExecutorFactory");
                        this.closeMonitor();
                        return MongoDBConstants.CMD_EXECUTION_ERROR;
                    }
                    // The vector separator is fixed to '>' for one-shot queries instead of coming
                    // from the monitor parameters.
                    this.dbExecutor.initialize(this.cmonLogger, this.dbProperty, this.dbConfig, ">", this.cmonUtils, this.debugLevel);
                    this.cmonLogger.monitorInfoLog(this.ce, me, "**** " + this.dbExecutor.GetType());
                    this.setTierServer();
                    // SERVERNAME uses the first query index, then fetchServerName, which queries
                    // every host in the -y separated lists.
                    if (this.dbProperty.getStatsType().Equals(MongoDBConstants.SERVERNAME, StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.dbExecutor.setQueryExecuteIndex(0);
                        return this.fetchServerName();
                    }
                    parse = this.dbExecutor.setAndExecuteCmd();
                    if (parse)
                    {
                        Dictionary<string, MongoDBDataModel> vecMaps = this.dbExecutor.getCurrVecMap();
                        if (vecMaps.Count > 0)
                        {
                            foreach (string vecName in vecMaps.Keys)
                            {
                                MongoDBDataModel dbModel = null;
                                vecMaps.TryGetValue(vecName, out dbModel);
                                // Space-separated output prefixes each line with the vector name,
                                // as "vecName|values"; other separators return only the values.
                                if (this.dbConfig.getDataSeperator().Equals(" "))
                                {
                                    monData.Append(vecName).Append("|").Append(dbModel.printResult()).Append("\n");
                                }
                                else
                                {
                                    monData.Append(dbModel.printResult()).Append("\n");
                                }
                            }
                            return monData.ToString();
                        }
                        this.cmonLogger.monitorErrorLog(this.ce, me, "No Data found.");
                        return TalvaRen.CMD_EXECUTION_ERROR;
                    }
                    this.cmonLogger.monitorErrorLog(this.ce, me, "Error in executing query or getting result.");
                    return TalvaRen.CMD_EXECUTION_ERROR;
                }
                else
                {
                    this.cmonLogger.monitorErrorLog(this.ce, me, "Error in parsing monitor arguments.");
                    return TalvaRen.CMD_EXECUTION_ERROR;
                }
            }
            catch (Exception e)
            {
                this.cmonLogger.monitorErrorLog(this.ce, me, "Exception - " + e);
                return MongoDBConstants.CMD_EXECUTION_ERROR;
            }
            finally
            {
                if (this.dbExecutor != null)
                {
                    this.dbExecutor.clearCurVecMap();
                    this.dbExecutor.closeMongoClient();
                }
            }
        }
    }
}
