using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StackExchange.Redis;
using CyreRa.common;
using CyreRa.monitor;

namespace CyreRa.Redis
{
    /// <summary>
    /// Redis monitor (cm_redis_stats).
    /// Connects to a Redis server and every interval turns the output of INFO into the metric map
    /// RedisDataReader takes, then sends the lines the reader prints, until it is stopped or the test is over.
    /// Options:
    ///   -h/--host host (127.0.0.1)  -p/--port port (6379)  -P/--password password
    ///   -s/--statsType performance|system|activity|cache|slave|database|replication (mandatory)
    ///   -i/--interval milliseconds  -l/--slowLog (capture SLOWLOG for the performance stats)
    ///   -V/--version (extra metrics)  -T/--totalSlaves count (slaves the master should have)
    ///   -X/--vecPrefix prefix  -r/--retry max retry count  -D/--debug level
    /// </summary>
    public class RedisDBMonitor : Generic_monitor
    {
        public static readonly String REDIS_PERFORMANCE_STATS = "performance";
        public static readonly String REDIS_SYSTEM_STATS = "system";
        public static readonly String REDIS_ACTIVITY_STATS = "activity";
        public static readonly String REDIS_CACHE_STATS = "cache";
        public static readonly String REDIS_SLAVE_STATS = "slave";
        public static readonly String REDIS_DB_STATS = "database";
        public static readonly String REDIS_REPLICATION_STATS = "replication";

        private static readonly String[] STATS_TYPES = { REDIS_PERFORMANCE_STATS, REDIS_SYSTEM_STATS, REDIS_ACTIVITY_STATS,
            REDIS_CACHE_STATS, REDIS_SLAVE_STATS, REDIS_DB_STATS, REDIS_REPLICATION_STATS };

        //number of slow log entries read in one sample
        private static readonly int SLOW_LOG_COUNT = 128;

        private RedisProperty redisProperty = new RedisProperty();
        private RedisDataReader redisDataReader;
        private ConnectionMultiplexer redisClient;
        private Dictionary<string, int> vecSeqIDMap = new Dictionary<string, int>();
        private long lastSlowLogId = -1;
        private String lastError = "";

        public RedisDBMonitor(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {
            this.ce = "RedisDBMonitor";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;
            this.monType = TalvaRen.CM_REDIS_STATS;
            strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            debugLevel = windowMonArgs.getDebugLevel();
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();
            }
            interval = monParameters.getFrequency() > 0 ? monParameters.getFrequency() : windowMonArgs.getInterval();
            String logInstance = strTestRun + "_" + partitionID;
            String logFileName = "TR" + strTestRun;
            cmonLogger = new CmonLogger(logInstance, logFileName);
        }

        public override void startMonitorThread()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Method Called.");
            }
            List<String> cmdArgsList = CmonUtils.getCommandTokensList(monParameters.getCmdArgs());
            if (!parseOption(cmdArgsList))
            {
                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Invalid arguments [" + monParameters.getCmdArgs() + "], hence closing monitor.");
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                return;
            }
            try
            {
                monitorThread = new Thread(new ThreadStart(startMonitor));
                monitorThread.Name = ce + "_" + monitorSeqnID;
                monitorThread.Start();
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "startMonitorThread", "Redis monitor thread started!");
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "startMonitorThread", "Exception in running Redis monitor thread.", e);
                closeMonitor();
            }
        }

        /// <summary>
        /// Parses the monitor arguments into redisProperty; false when a mandatory one is missing or a value is wrong
        /// </summary>
        public bool parseOption(List<String> cmdArgsList)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called.");
            }
            try
            {
                bool isStatsTypeFound = false;
                for (int i = 0; i < cmdArgsList.Count; i++)
                {
                    String argument = cmdArgsList[i];
                    bool hasValue = i + 1 < cmdArgsList.Count;
                    if ((argument.Equals("-h") || argument.Equals("--host")) && hasValue)
                    {
                        redisProperty.setHost(cmdArgsList[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Host = " + redisProperty.getHost());
                    }
                    else if ((argument.Equals("-p") || argument.Equals("--port")) && hasValue)
                    {
                        redisProperty.setPort(Convert.ToInt32(cmdArgsList[++i]));
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Port = " + redisProperty.getPort());
                    }
                    else if ((argument.Equals("-P") || argument.Equals("--password")) && hasValue)
                    {
                        redisProperty.setPassword(cmdArgsList[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Password = ******");
                    }
                    else if ((argument.Equals("-s") || argument.Equals("--statsType")) && hasValue)
                    {
                        String statsTypeArg = cmdArgsList[++i];
                        String knownStatsType = STATS_TYPES.FirstOrDefault(s => s.Equals(statsTypeArg, StringComparison.CurrentCultureIgnoreCase));
                        if (knownStatsType == null)
                        {
                            cmonLogger.monitorErrorLog(ce, "parseOption", "Stats type [" + statsTypeArg + "] should be one of <" + String.Join(", ", STATS_TYPES) + ">.");
                            return false;
                        }
                        redisProperty.setStatsType(knownStatsType);
                        statsType = knownStatsType;
                        isStatsTypeFound = true;
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument StatsType = " + statsType);
                    }
                    else if ((argument.Equals("-i") || argument.Equals("--interval")) && hasValue)
                    {
                        interval = Convert.ToInt64(cmdArgsList[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument interval = " + interval);
                    }
                    else if (argument.Equals("-l") || argument.Equals("--slowLog"))
                    {
                        redisProperty.setIsSlowLogDisable(false);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Slow log capture enabled.");
                    }
                    else if (argument.Equals("-V") || argument.Equals("--version"))
                    {
                        redisProperty.setIsVersion(true);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument version = true");
                    }
                    else if ((argument.Equals("-T") || argument.Equals("--totalSlaves")) && hasValue)
                    {
                        redisProperty.setTotalSlaves(Convert.ToInt32(cmdArgsList[++i]));
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument total slaves = " + redisProperty.getTotalSlaves());
                    }
                    else if ((argument.Equals("-X") || argument.Equals("--vecPrefix")) && hasValue)
                    {
                        String vecPrefix = cmdArgsList[++i];
                        if (vecPrefix.Equals("NOPREFIX", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vecPrefix = "";
                        }
                        redisProperty.setVectorPrefix(vecPrefix);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument vectorPrefix = " + vecPrefix);
                    }
                    else if ((argument.Equals("-r") || argument.Equals("--retry")) && hasValue)
                    {
                        maxRetryConnection = Convert.ToInt32(cmdArgsList[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument max retry = " + maxRetryConnection);
                    }
                    else if ((argument.Equals("-D") || argument.Equals("--debug")) && hasValue)
                    {
                        debugLevel = Convert.ToInt32(cmdArgsList[++i]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Setting the debug level - " + debugLevel);
                    }
                }
                if (!isStatsTypeFound)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-s] is missing.");
                    return false;
                }
                if (interval <= 0)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Interval [" + interval + "] should be more than 0.");
                    return false;
                }
                redisProperty.setInterval(interval);
                cmonLogger.monitorInfoLog(ce, "parseOption", "Arguments = " + redisProperty.ToString());
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "parseOption", "Error in parsing arguments - ", e);
                return false;
            }
            return true;
        }

        public void startMonitor()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitor", "Method Called.");
            }
            try
            {
                runOnce();
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor [Monitor Sequence Id - " + monitorSeqnID + "] - " + ex.Message);
            }
            finally
            {
                closeRedisClient();
                closeMonitor();
            }
        }

        /// <summary>
        /// Samples the server every interval until the monitor is closed, the test is over or the retry limit is reached
        /// </summary>
        public void runOnce()
        {
            connect();
            redisDataReader = new RedisDataReader(cmonLogger, redisProperty.getStatsType(), interval, vecSeqIDMap, redisProperty.getTotalSlaves(), cmonUtils,
                redisProperty.getIsSlowLogDisable(), redisClient, redisProperty.getIsVersion(), redisProperty, debugLevel);
            while (!isMonClosed)
            {
                long startTime = CmonUtils.getCurrentMilliSeconds();
                if (isTestOver())
                {
                    cmonLogger.monitorInfoLog(ce, "runOnce", "Test is over = " + strTestRun);
                    closeRedisClient();
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    return;
                }
                if (getAndSendData())
                {
                    cg = 0;
                    sleepForInterval(startTime, interval);
                }
                else if (!checkAndUpdateRetryCount("Unable to get stats from Redis server (" + redisProperty.getHost() + ":" + redisProperty.getPort() + ") - " + lastError,
                    TalvaRen.MONITOR_RETRY, startTime, interval))
                {
                    return;
                }
            }
        }

        private void connect()
        {
            cmonLogger.monitorInfoLog(ce, "connect", "Connecting to Redis server (" + redisProperty.getHost() + ":" + redisProperty.getPort() + ")");
            ConfigurationOptions options = new ConfigurationOptions();
            options.EndPoints.Add(redisProperty.getHost(), redisProperty.getPort());
            if (redisProperty.getPassword() != null && !redisProperty.getPassword().Equals(""))
            {
                options.Password = redisProperty.getPassword();
            }
            //keep trying in the background when the server is down: each sample reports it until the retry limit
            options.AbortOnConnectFail = false;
            options.BacklogPolicy = BacklogPolicy.FailFast;
            options.ReconnectRetryPolicy = new LinearRetry(1000);
            options.AllowAdmin = true;
            options.ConnectTimeout = 5000;
            options.SyncTimeout = 5000;
            options.ClientName = "CyreRa_" + ce;
            //socket I/O on the thread pool: under Mono, Environment.Exit (the agent's stop) hangs on the dedicated threads of the shared socket manager
            options.SocketManager = SocketManager.ThreadPool;
            redisClient = ConnectionMultiplexer.Connect(options);
        }

        private void closeRedisClient()
        {
            try
            {
                if (redisClient != null)
                {
                    redisClient.Close(false);
                    redisClient = null;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "closeRedisClient", "Error in closing Redis connection - " + e.Message);
            }
        }

        /// <summary>
        /// One sample: INFO turned into the reader's metric map, captured, printed and sent
        /// </summary>
        private bool getAndSendData()
        {
            try
            {
                if (redisClient == null)
                {
                    connect();
                }
                IServer server = redisClient.GetServer(redisProperty.getHost(), redisProperty.getPort());
                IGrouping<string, KeyValuePair<string, string>>[] info = server.Info();
                if (info == null || info.Length == 0)
                {
                    lastError = "INFO returned nothing.";
                    return false;
                }
                Dictionary<String, String> infoStatsMap = getInfoStatsMap(server, info);
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "getAndSendData", "Metric map = " + String.Join(", ", infoStatsMap.Select(e => e.Key + "=" + e.Value)));
                }
                if (!redisDataReader.captureMetrics(infoStatsMap))
                {
                    lastError = "Unable to capture the metrics of INFO.";
                    return false;
                }
                List<String> dataList = redisDataReader.printResult(monParameters.getMonVectorSeperator(), redisProperty.getVectorPrefix());
                sendDataList(dataList);
                return true;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                cmonLogger.monitorErrorLog(ce, "getAndSendData", "Error in getting stats from Redis server - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Metric map of the stats type:
        /// database    - "dbN|keys", "dbN|expires", "dbN|avg_ttl" of the keyspace section (and each one's DBSIZE in redisProperty)
        /// replication - "master_repl_offset" and "slave_offset|ip_port" for each connected slave
        /// others      - every field of INFO, with "keys" / "expires" summed over the databases and,
        ///               for performance with slow log, "slowLogQuiers" / "TotalSlowLogQueryTime" (ms) of the new slow log entries
        /// </summary>
        private Dictionary<String, String> getInfoStatsMap(IServer server, IGrouping<string, KeyValuePair<string, string>>[] info)
        {
            Dictionary<String, String> infoStatsMap = new Dictionary<String, String>();
            String statsTypeName = redisProperty.getStatsType();
            if (statsTypeName.Equals(REDIS_DB_STATS))
            {
                foreach (KeyValuePair<string, string> dbEntry in getKeyspace(info))
                {
                    foreach (KeyValuePair<string, string> field in splitFields(dbEntry.Value))
                    {
                        infoStatsMap[dbEntry.Key + "|" + field.Key] = field.Value;
                    }
                    redisProperty.setDbSize(dbEntry.Key, server.DatabaseSize(Convert.ToInt32(dbEntry.Key.Substring(2))));
                }
            }
            else if (statsTypeName.Equals(REDIS_REPLICATION_STATS))
            {
                foreach (IGrouping<string, KeyValuePair<string, string>> section in info)
                {
                    foreach (KeyValuePair<string, string> entry in section)
                    {
                        if (entry.Key.Equals("master_repl_offset"))
                        {
                            infoStatsMap[entry.Key] = entry.Value;
                        }
                        else if (entry.Key.StartsWith("slave") && entry.Value.Contains("offset="))
                        {
                            Dictionary<String, String> slaveFields = splitFields(entry.Value);
                            String slaveName = entry.Key;
                            if (slaveFields.ContainsKey("ip") && slaveFields.ContainsKey("port"))
                            {
                                slaveName = slaveFields["ip"] + "_" + slaveFields["port"];
                            }
                            infoStatsMap["slave_offset|" + slaveName] = slaveFields["offset"];
                        }
                    }
                }
            }
            else
            {
                foreach (IGrouping<string, KeyValuePair<string, string>> section in info)
                {
                    if (section.Key.Equals("Keyspace", StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    foreach (KeyValuePair<string, string> entry in section)
                    {
                        infoStatsMap[entry.Key] = entry.Value;
                    }
                }
                long totalKeys = 0;
                long totalExpires = 0;
                foreach (KeyValuePair<string, string> dbEntry in getKeyspace(info))
                {
                    Dictionary<String, String> dbFields = splitFields(dbEntry.Value);
                    String value;
                    if (dbFields.TryGetValue("keys", out value))
                    {
                        totalKeys += Convert.ToInt64(value);
                    }
                    if (dbFields.TryGetValue("expires", out value))
                    {
                        totalExpires += Convert.ToInt64(value);
                    }
                }
                infoStatsMap["keys"] = totalKeys.ToString();
                infoStatsMap["expires"] = totalExpires.ToString();
                if (statsTypeName.Equals(REDIS_PERFORMANCE_STATS) && !redisProperty.getIsSlowLogDisable())
                {
                    setSlowLogStats(server, infoStatsMap);
                }
            }
            return infoStatsMap;
        }

        /// <summary>
        /// Entries of the slow log added since the last sample: their count and their total execution time in milliseconds
        /// </summary>
        private void setSlowLogStats(IServer server, Dictionary<String, String> infoStatsMap)
        {
            try
            {
                CommandTrace[] slowLogs = server.SlowlogGet(SLOW_LOG_COUNT);
                long slowLogQueries = 0;
                double totalSlowLogTime = 0;
                long maxSlowLogId = lastSlowLogId;
                foreach (CommandTrace slowLog in slowLogs)
                {
                    if (lastSlowLogId >= 0 && slowLog.UniqueId > lastSlowLogId)
                    {
                        slowLogQueries++;
                        totalSlowLogTime += slowLog.Duration.TotalMilliseconds;
                    }
                    maxSlowLogId = Math.Max(maxSlowLogId, slowLog.UniqueId);
                }
                //first sample: only remember where the slow log is
                lastSlowLogId = Math.Max(maxSlowLogId, 0);
                infoStatsMap["slowLogQuiers"] = slowLogQueries.ToString();
                infoStatsMap["TotalSlowLogQueryTime"] = totalSlowLogTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "setSlowLogStats", "Unable to read the slow log - " + e.Message);
            }
        }

        private static List<KeyValuePair<string, string>> getKeyspace(IGrouping<string, KeyValuePair<string, string>>[] info)
        {
            List<KeyValuePair<string, string>> keyspace = new List<KeyValuePair<string, string>>();
            foreach (IGrouping<string, KeyValuePair<string, string>> section in info)
            {
                if (section.Key.Equals("Keyspace", StringComparison.CurrentCultureIgnoreCase))
                {
                    keyspace.AddRange(section.Where(e => e.Key.StartsWith("db")));
                }
            }
            return keyspace;
        }

        //"keys=3,expires=0,avg_ttl=0" -> keys:3, expires:0, avg_ttl:0
        private static Dictionary<String, String> splitFields(String value)
        {
            Dictionary<String, String> fields = new Dictionary<String, String>();
            foreach (String field in value.Split(','))
            {
                String[] keyValue = field.Split(new char[] { '=' }, 2);
                if (keyValue.Length == 2)
                {
                    fields[keyValue[0].Trim()] = keyValue[1].Trim();
                }
            }
            return fields;
        }

        private void sendDataList(List<String> dataList)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return;
            }
            bool isSampleBased = monParameters.getNumSamples() > 1;
            if (isSampleBased)
            {
                sendData(SAMPLE_BEGIN + "\n");
            }
            foreach (String data in dataList)
            {
                if (!isSampleBased && !windowMonArgs.getIsInBound())
                {
                    sendData(windowMonArgs.getMonID() + ":" + data);
                }
                else
                {
                    sendData(data);
                }
            }
            if (isSampleBased)
            {
                sendData(SAMPLE_END + "\n");
            }
        }
    }
}
