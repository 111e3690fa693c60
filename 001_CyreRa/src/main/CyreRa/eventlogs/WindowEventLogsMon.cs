/*
 * Polls a Windows event log on a fixed interval, turns each matching event into a data model keyed
 * by a vector name, and sends those vectors to the server as text lines. startMonitorThread first
 * parses command-line options and a JSON configuration, then starts a thread that runs runOnce.
 * Each pass of that loop reads the events created since the previous successful read with
 * getAndSetData. printData then sends every known vector, followed by a DELETE_VECTOR line for
 * vectors not seen within the roll-over time. Three maps share per-vector state: currVecMap holds
 * the latest model, vectorPersistsMap the last-seen time and print count, and seqnMap the sequence
 * number. getAndSetData fills these maps, while printData and getDeleteVector read and prune them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using CyreRa.eventReader;
using System.Collections.Concurrent;
using CyreRa.monitor;
using CyreRa.common;
using System.Net.Sockets;
using System.Linq;
using System.Web;

// CyreRa.eventLogs.WindowEventLogsMon
namespace CyreRa.eventLogs
{
    // Monitor Specific Configuration parameters related to EventLogs & contain variables/methods related to WindowEventLogsMon monitor )
    public class WindowEventLogsMon : Generic_monitor
    {
        /// <summary>
        /// Holds the interval, roll-over time, stats type and filters. parseOption fills it, and
        /// every polling cycle reads it.
        /// </summary>
        private EventLogsProperty eventLogProp;
        private EventLogsConfiguration eventConfig;
        /// <summary>
        /// Lower bound of the next event query. It is set at construction and advanced to the
        /// query's upper bound only after a read succeeds, so a failed cycle re-reads the same
        /// window on the next pass.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Holds the test run value; in this class it is used only as the suffix of the polling
        /// thread's name.
        /// </summary>
        private string monitorType_TR;

        // List containing currVecMap( for storing EventLogDataModel Info ), vectorPersistsMap( for resolving timeOut to identify old 
        // Vector) and seqnMap( for storing current Vector sequence number for the particular navigationId attribute )
        private ConcurrentDictionary<string, EventLogDataModel> currVecMap = new ConcurrentDictionary<string, EventLogDataModel>();
        /// <summary>
        /// Per vector, the timestamp is refreshed by every matching event and measured by
        /// getDeleteVector, and the occurrence count is raised once per print.
        /// </summary>
        private Dictionary<string, VectorInfo> vectorPersistsMap = new Dictionary<string, VectorInfo>();
        /// <summary>
        /// Sequence number per vector, assigned on the vector's first print and removed together
        /// with the vector on roll-over.
        /// </summary>
        private Dictionary<string, long> seqnMap = new Dictionary<string, long>();

        /// <summary>
        /// Shared buffer that getDeleteVector clears and refills on each call, then returns to
        /// printData.
        /// </summary>
        StringBuilder strBuilderDelMonitor = new StringBuilder();

        // Used for monitors not running inbound
        private string tier = "";
        /// <summary>
        /// Filled from the vector name in the constructor. When a version is set and no remote
        /// server is given, getAndSetData puts tier, separator, server and separator in front of
        /// every vector name.
        /// </summary>
        private string server = "";

        /// <summary>
        /// Last sequence number handed out. It starts at -1 so the first vector gets 0, and it only
        /// grows, so a vector that expires and later reappears gets a new number.
        /// </summary>
        private long seqID = -1;

        /// <summary>
        /// Copies the shared arguments into the base-class fields, takes the socket stream when a
        /// client socket exists, splits tier and server out of the vector name, and creates the log
        /// writer. No option parsing happens until startMonitorThread.
        /// </summary>
        public WindowEventLogsMon(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {
            ce = "WindowEventLogsMon";

            this.startTime = DateTime.Now;
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;

            strTestRun = monParameters.getTestRun();
            partitionID = monParameters.getMonPartitionID();
            monitorType_TR = monParameters.getTestRun();

            debugLevel = windowMonArgs.getDebugLevel();

            // Initialise Socket & stream to open connection with server
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();
            }

            // In case of monitor not running in-bound
            string[] vectorNameArr = monParameters.getVectorName().Split('>');
            // Example: "Tier1>Server1" gives tier Tier1 and server Server1. A name without '>'
            // leaves both empty, and any parts after the second are ignored.
            if (vectorNameArr.Length >= 2)
            {
                this.tier = vectorNameArr[0];
                this.server = vectorNameArr[1];
            }

            eventLogProp = new EventLogsProperty();
            // Example: test run 1234 and partition 0 give the log name 1234_0 in the directory
            // TR1234.
            string ctlLogFileName = strTestRun + "_" + partitionID;
            string logDir = "TR" + strTestRun;
            cmonLogger = new CmonLogger(ctlLogFileName, logDir);
        }

        // Method to parse & check validity of command line argument provide from netstorm to EventLog monitor
        // Called from startMonitorThread()

        // Method for parsing command line option passed as a part of argument to monitor. All options parsed here are optional
        // Method also contain logic of setting default Parameters in case not get from command arguments
        // -i interval ; stat-type - ( EventsPerSec/ BusyPercent)
        private bool parseOption(List<string> cmdArgsList)
        {
            // Each recognised flag reads the token after it and skips that token with i++, and
            // unrecognised tokens are ignored. A flag given as the last token makes cmdArgsList[i
            // + 1] throw, and so does a non-numeric -t or -D value; the catch below turns both
            // into a false return.
            cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called. Size of cmdArgsList - " + cmdArgsList.Count);
            try
            {
                Boolean intervalParsed = false;
                Boolean positiveFParsed = false, negativeFParsed = false;

                for (int i = 0; i < cmdArgsList.Count; i++)
                {
                    string arg = cmdArgsList[i];

                    #region parsing attributes values
                    if (arg.Equals("-t"))
                    {
                        // Roll-over time in milliseconds; getDeleteVector compares it against the
                        // age of each vector's last matching event.
                        eventLogProp.setEventRollOverTime(Convert.ToInt64(cmdArgsList[i + 1]));
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Event RollOver Time in milliseconds = " + eventLogProp.getEventRollOverTime());
                        i++;
                    }
                    else if (arg.Equals("-i"))
                    {
                        string intervalStr = cmdArgsList[i + 1];
                        eventLogProp.setInterval(cmonUtils.ValidateInterval(intervalStr));
                        intervalParsed = true;
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Interval = " + intervalStr + ", After validation Interval = " + eventLogProp.getInterval());
                        i++;
                    }
                    else if (arg.Equals("-s"))
                    {
                        eventLogProp.setStatsType(cmdArgsList[i + 1]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Statstype = " + eventLogProp.getStatsType());
                        i++;
                    }
                    else if (arg.Equals("-p"))
                    {
                        // Comma-separated list. For example "A,B" gives two entries, which
                        // getAndSetData compares whole and case-sensitively against each event's
                        // task name.
                        eventLogProp.setPositiveFilter(new List<string>(cmdArgsList[i + 1].Split(',')));
                        positiveFParsed = true;
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Positive filter length = " + eventLogProp.getPositiveFilter().Count);
                        i++;
                    }
                    else if (arg.Equals("-n"))
                    {
                        eventLogProp.setNegativeFilter(new List<string>(cmdArgsList[i + 1].Split(',')));
                        negativeFParsed = true;
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Negative filter length = " + eventLogProp.getNegativeFilter().Count);
                        i++;
                    }
                    else if (arg.Equals("-D"))
                    {
                        debugLevel = Convert.ToInt32(cmdArgsList[i + 1]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Debug Level = " + debugLevel);
                        i++;
                    }
                    else if (arg.Equals("-R"))
                    {
                        string remoteServer = cmdArgsList[i + 1];

                        if (remoteServer != null) { windowMonArgs.setRemoteServer(remoteServer); }
                        cmonLogger.monitorDebugLog(ce, "parseOption", "remoteServer = " + remoteServer);
                        i++;
                    }
                    else if (arg.Equals("-X"))
                    {
                        string prefix = cmdArgsList[i + 1];
                        if (prefix != null) { windowMonArgs.setHierarchyPrefix(prefix); }
                        cmonLogger.monitorDebugLog(ce, "parseOption", "hierarchyPrefix = " + prefix);
                        i++;
                    }
                    #endregion
                }

                // Parsing from monitor.conf file
                if (!intervalParsed)
                {
                    // Without -i, the frequency from monitor.conf is used. A value below 10 is
                    // replaced by 10000, which runOnce passes to Thread.Sleep as milliseconds.
                    eventLogProp.setInterval(monParameters.getFrequency());
                    if (eventLogProp.getInterval() < 10)
                    {
                        cmonLogger.monitorErrorLog(ce, "parseOption", "Warning: Interval too small. It should be >= 10 s. Setting it to 10000 ms.");
                        eventLogProp.setInterval(10000);
                    }
                }

                // Taking decision of filter to be applied from argument parsing
                if (positiveFParsed && negativeFParsed)
                {
                    // Only one filter kind may be given. When both are present the method returns
                    // false, and startMonitorThread closes the monitor with MONITOR_NOT_RETRY.
                    cmonLogger.monitorErrorLog(ce, "parseOption", "In monitor configuration both positive & negative filter is provided. So, closing the monitor.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "parseOption", "Exception occurs - " + ex);
                return false;
            }
        }

        // Override Method to start monitor thread cor collection logs data
        // First parse the monitor arguments from monParameters (which is parameter on agent side able to parse monitor.conf & monitor server argumetns )
        // It parse monitor configuration from .json file based on which eventLog monitor is required to collect log
        public override void startMonitorThread() // override
        {
            // Runs on the caller's thread in a fixed order: parse the arguments, then load the
            // JSON configuration for the chosen stats type, then start the polling thread. A
            // failure at either parse step closes the monitor with MONITOR_NOT_RETRY, and no
            // thread is started.
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Method Called.");
            }

            cmonLogger.monitorDebugLog(ce, "startMonitorThread", " Argument to be parsed by EventLog monitor - " + monParameters.getCmdArgs());
            List<string> cmdArgsList = CmonUtils.getCommandTokensList(monParameters.getCmdArgs());
            bool ret = parseOption(cmdArgsList);

            cmonLogger.monitorInfoLog(ce, "startMonitorThread", "debugLevel = " + debugLevel);

            // Run the WindowEventLogsMon monitor only if needed attribute parsed properly
            // else throw error and close monitor
            if (ret)
            {
                // Parse json only, if all the mandatory variable parsed properly above
                EventLogsJsonParser eventJsonParser = new EventLogsJsonParser(eventLogProp.getStatsType(), cmonLogger);
                // eventConfig supplies the log path, the metric metadata list and the attribute
                // ids that build vector names. getAndSetData reads it on every cycle and expects
                // it to be non-null.
                eventConfig = eventJsonParser.parseConfigurationJson();
                if (eventConfig != null)
                {
                    // Json configuration file parsed successfully. Start runEventLogThread thread to collect & parse logs
                    runEventLogThread();
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error in parsing json configuration file. Hence closing the monitor.");
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                }
            }
            else
            {
                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "Error in parsing monitor arguments - " + cmdArgsList?.ToString());
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
        }

        // Method to collect EventLog data based on the parameters obtained from monitor configuration and predefined json file
        // Start thread to collect logs
        public void runEventLogThread()
        {
            try
            {
                // The thread runs startMonitor and is named from ce and the test run. If creating
                // or starting the thread throws, the monitor is closed instead.
                monitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(startMonitor));
                monitorThread.Name = ce + "-" + monitorType_TR;
                monitorThread.Start();
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorInfoLog(ce, "runEventLogThread", "EventLog thread started.");
                }
            }
            catch (Exception exp)
            {
                cmonLogger.monitorErrorLog(ce, "runEventLogThread", "Exception in starting runEventLogThread thread. " + exp);
                closeMonitor();
            }
        }

        // Method for configuring event and collecting/sending event statistics data
        public void startMonitor()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitor", "Method Called.");
            }
            try
            {
                // Whether runOnce throws or returns after its own catch, the finally below calls
                // closeMonitor, so the polling thread always ends by closing the monitor.
                runOnce();
            }
            catch (Exception startMonitorExceptionObj)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor for monitor sequence Id - " + monitorSeqnID + " -" + startMonitorExceptionObj.Message);
            }
            finally
            {
                closeMonitor();
            }
        }

        // Method for running WindowEventLog monitor. Periodically collects event data through getAndSetData
        // and sends it through printData
        public void runOnce()
        {
            cmonLogger.monitorInfoLog(ce, "runOnce", "Method Called.");
            try
            {
                // Each pass reads, then sends, then sleeps for the interval. A failed read skips
                // sending for that pass but the loop goes on. An exception escaping the body, such
                // as an interval too large for Convert.ToInt32, ends the loop.
                while (true)
                {
                    if (cmonUtils.isTestOver(strTestRun, partitionID) == 1)
                    {
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Test is over = " + strTestRun);
                        }

                        // Kill the slave monitors with soft kill
                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    }

                    // printData runs only after a successful read. A cycle whose read failed
                    // therefore neither re-sends vectors nor checks for roll-over deletions.
                    bool eventRet = getAndSetData();
                    if (eventRet)
                    {
                        //Send Generated Data to Netstorm
                        printData();
                    }
                    System.Threading.Thread.Sleep(Convert.ToInt32(eventLogProp.getInterval()));
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "runOnce", "Caught Exception in runOnce for monitor [Sequence Id - " + monitorSeqnID + " ,statstype = " + eventLogProp.getStatsType() + " ] - " + e);
                closeMonitor();
            }
        }

        //Send Data to Netstorm
        public void printData()
        {
            // Sends one line per vector in currVecMap, then at most one DELETE_VECTOR line. When
            // not inbound, each line starts with the monitor id: monitor id 7, sequence 0 and
            // vector T1>S1>Error give "7:0:T1>S1>Error|<result>\n". Inbound, the same vector gives
            // "0:T1>S1>Error|<result>\n". Any exception closes the monitor.
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "printData", "Method Called.");
            }

            try
            {
                if (debugLevel >= CmonLogger.DEV_LEVEL)
                {
                    cmonLogger.monitorDebugLog(ce, "printData", "currVecMap size - " + currVecMap.Count);
                }

                foreach (string vector in currVecMap.Keys)
                {
                    EventLogDataModel data = null;
                    currVecMap.TryGetValue(vector, out data);

                    if (debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        cmonLogger.monitorDebugLog(ce, "printData", " currVecMap key - " + vector);
                    }

                    // The first print of a vector assigns the next sequence number, and that
                    // number stays fixed until getDeleteVector removes the vector.
                    if (!seqnMap.ContainsKey(vector))
                    {
                        seqnMap.Add(vector, ++seqID);
                    }

                    long seqNumber = -1;
                    seqnMap.TryGetValue(vector, out seqNumber);

                    VectorInfo vectorMapKeyInfo = null;
                    vectorPersistsMap.TryGetValue(vector, out vectorMapKeyInfo);
                    if (vectorMapKeyInfo != null)
                    {
                        // The count grows by one per print, not per event, so a vector printed in
                        // three cycles reports 3 however many events matched. A new VectorInfo
                        // starts at 0, so the first print passes 1 to printResult.
                        vectorMapKeyInfo.setOccurenceCount(vectorMapKeyInfo.getOccurenceCount() + 1);
                    }

                    //Send all vectors
                    if ((!windowMonArgs.getIsInBound()) && (vectorMapKeyInfo != null))
                    {
                        sendData(windowMonArgs.getMonID() + ":" + seqNumber + ":" + vector + "|" + data.printResult(vectorMapKeyInfo.getOccurenceCount()) + "\n");
                    }
                    else if (vectorMapKeyInfo != null)
                    {
                        sendData(seqNumber + ":" + vector + "|" + data.printResult(vectorMapKeyInfo.getOccurenceCount()) + "\n");
                    }
                    else
                    {
                        cmonLogger.monitorErrorLog(ce, "printData", "Key " + vector + " is not present in vectorPersistsMap");
                    }


                }

                // Deletion is checked after sending, so a vector that expires in this cycle is
                // sent one last time and then deleted in the same cycle.
                strBuilderDelMonitor = getDeleteVector();
                // Example of a non-empty result: "3:T1>S1>Error 4:T1>S1>Warn ", each entry being
                // sequence, colon, vector name and a trailing space.
                if (strBuilderDelMonitor.Length > 0)
                {
                    if (!windowMonArgs.getIsInBound())
                    {
                        sendData(windowMonArgs.getMonID() + ":DELETE_VECTOR|" + strBuilderDelMonitor + "\n");
                    }
                    else
                    {
                        sendData("DELETE_VECTOR|" + strBuilderDelMonitor + "\n");
                    }

                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "printData", "Error in sending data to netstorm " +
                    " for statstype [" + eventLogProp.getStatsType() + "], Exception - " + ex);
                closeMonitor();
            }
        }

        // Create a vector deletion string
        private StringBuilder getDeleteVector()
        {
            // A vector expires once the time since its last matching event reaches the roll-over
            // time. With roll-over 60000 ms, last seen at 1,000,000 ms and now 1,060,000 ms, it is
            // appended as "seq:name " and removed from all three maps. On an exception the method
            // returns null instead of the buffer.
            try
            {
                strBuilderDelMonitor.Clear();
                // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside this
                // loop does not disturb the iteration.
                foreach (string vectName in currVecMap.Keys)
                {
                    VectorInfo vecMapDetails = null;
                    vectorPersistsMap.TryGetValue(vectName, out vecMapDetails);
                    // A vector without a VectorInfo entry is never expired here.
                    if (vecMapDetails != null)
                    {
                        if ((CmonUtils.getCurrentMilliSeconds() - vecMapDetails.getTimestamp()) >= eventLogProp.getEventRollOverTime())
                        {
                            long seqNum = -1;
                            seqnMap.TryGetValue(vectName, out seqNum);

                            strBuilderDelMonitor = strBuilderDelMonitor.Append(seqNum).Append(":").Append(vectName).Append(" ");
                            EventLogDataModel eventDataForKey = null;
                            // deleting obsolete  vector from vectorContainer
                            currVecMap.TryRemove(vectName, out eventDataForKey);
                            vectorPersistsMap.Remove(vectName);
                            seqnMap.Remove(vectName);
                        }
                    }
                }

                return strBuilderDelMonitor;
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "getDeleteVector", "Exception in creating delete vector - " + ex);
                return null;
            }
        }

        // Method for setting data in map container
        // get value from event properties and set in map object
        private bool getAndSetData()
        {
            // Reads every event created between startTime and now from the configured log and
            // builds one EventLogDataModel per event from the metric metadata. It applies the
            // task-name filter, derives a vector name and stores the model under that name. Any
            // exception returns false and leaves startTime unchanged.
            try
            {
                DateTime currTime = DateTime.Now;
                // XPath filter on the event's System TimeCreated attribute, with both bounds
                // inclusive and both written as round-trip ("o") UTC timestamps.
                string query = String.Format("*[System[TimeCreated[@SystemTime >= '{0}']]] and *[System[TimeCreated[@SystemTime <= '{1}']]]",
                    startTime.ToUniversalTime().ToString("o"), currTime.ToUniversalTime().ToString("o"));

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "getAndSetData", "query - " + query);
                }

                EventLogQuery eventsQuery = new EventLogQuery(eventConfig.getEventPath(), PathType.LogName, query);

                // A remote session is opened only when both a version and a remote server are set;
                // otherwise the local log is queried.
                if ((windowMonArgs.getVersion() != null) && (windowMonArgs.getRemoteServer() != null))
                {
                    eventsQuery.Session = new EventLogSession(windowMonArgs.getRemoteServer());
                }

                EventLogReader logReader = new EventLogReader(eventsQuery);

                // ReadEvent returns null after the last matching record, which ends the loop.
                for (EventRecord eventdetail = logReader.ReadEvent(); eventdetail != null; eventdetail = logReader.ReadEvent())
                {
                    //Initialize metricMetaDataList
                    List<EventLogsMetricMetaData> metricMetaDatas = eventConfig.getMetricMetaDataList();

                    // Initialize datapoint out of metricMetaDatas
                    EventLogDataModel eventData = new EventLogDataModel(metricMetaDatas, cmonLogger, debugLevel);

                    // filterFlag starts true for each event. Only a TaskName metadata entry can
                    // clear it, and once it is cleared the event is not stored.
                    bool filterFlag = true;
                    foreach (EventLogsMetricMetaData metricMetaData in metricMetaDatas)
                    {
                        //Metric data collect as alternate value first.
                        if ((metricMetaData.getFetchFrom() != null) && (!metricMetaData.getFetchFrom().Equals("")) && (!metricMetaData.getFetchFrom().Equals("NaN")))
                        {
                            // The alternate value is written first. It remains when the field name
                            // matches none of the cases below, or, for the display names and
                            // UserId, when the event has no value.
                            eventData.setData(metricMetaData.getDestinationID(), metricMetaData.getAlternateValue());
                            if (metricMetaData.getFetchFrom().Equals("TaskName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                var props = eventdetail.Properties;
                                for (int i = 0; i < props.Count; i++)
                                {
                                    // The task name is the first event property whose text starts
                                    // with a backslash, with every backslash removed. For example
                                    // "\Microsoft\Windows\Defrag" becomes
                                    // "MicrosoftWindowsDefrag". With no such property the
                                    // alternate value remains.
                                    if ((props[i].Value != null) && props[i].Value.ToString().StartsWith("\\"))
                                    {
                                        eventData.setData(metricMetaData.getDestinationID(), props[i].Value.ToString().Replace("\\", ""));
                                        break;
                                    }
                                }

                                //Apply filters events filters on the basis of attribute data
                                if (eventData.getDataByIndex(metricMetaData.getDestinationID()) != null)
                                {
                                    // A positive filter takes precedence when set: the event is
                                    // kept only if its task name is in the list. Otherwise a
                                    // negative filter drops events whose task name is in that
                                    // list.
                                    if (eventLogProp.getPositiveFilter() != null)
                                    {
                                        if (!eventLogProp.getPositiveFilter().Contains(eventData.getDataByIndex(metricMetaData.getDestinationID())))
                                        {
                                            filterFlag = false;
                                        }
                                    }
                                    else if (eventLogProp.getNegativeFilter() != null)
                                    {
                                        if (eventLogProp.getNegativeFilter().Contains(eventData.getDataByIndex(metricMetaData.getDestinationID())))
                                        {
                                            filterFlag = false;
                                        }
                                    }
                                }
                            }

                            // After a filter miss, the rest of this entry is skipped. Each later
                            // entry with a fetch-from field likewise keeps only its alternate
                            // value and skips replacement.
                            if (!filterFlag) { continue; }

                            // Field names are compared case-insensitively using the current
                            // culture.
                            if (metricMetaData.getFetchFrom().Equals("ActivityId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.ActivityId.ToString());

                            }
                            else if (metricMetaData.getFetchFrom().Equals("Id", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Id.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("Keywords", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Keywords.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("KeywordsDisplayNames", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Keyword display names are joined with commas, and a null
                                // collection gives an empty string.
                                eventData.setData(metricMetaData.getDestinationID(), String.Join(",", eventdetail.KeywordsDisplayNames ?? new List<string>()));
                            }
                            else if (metricMetaData.getFetchFrom().Equals("Level", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Level.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("LevelDisplayName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), (eventdetail.LevelDisplayName?.ToString() ?? metricMetaData.getAlternateValue()));
                            }
                            else if (metricMetaData.getFetchFrom().Equals("LogName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.LogName.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("MachineName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.MachineName.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("Opcode", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Opcode.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("OpcodeDisplayName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), (eventdetail.OpcodeDisplayName?.ToString() ?? metricMetaData.getAlternateValue()));
                            }
                            else if (metricMetaData.getFetchFrom().Equals("ProcessId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.ProcessId.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("ProviderId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.ProviderId.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("ProviderName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.ProviderName.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("RecordId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.RecordId.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("RelatedActivityId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.RelatedActivityId.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("Task", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Task.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("TaskDisplayName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), (eventdetail.TaskDisplayName?.ToString() ?? metricMetaData.getAlternateValue()));
                            }
                            else if (metricMetaData.getFetchFrom().Equals("ThreadId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.ThreadId.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("TimeCreated", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.TimeCreated.ToString());
                            }
                            else if (metricMetaData.getFetchFrom().Equals("UserId", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), (eventdetail.UserId?.ToString() ?? metricMetaData.getAlternateValue()));
                            }
                            else if (metricMetaData.getFetchFrom().Equals("Version", StringComparison.CurrentCultureIgnoreCase))
                            {
                                eventData.setData(metricMetaData.getDestinationID(), eventdetail.Version.ToString());
                            }
                        }
                        else if (metricMetaData.getDescription().Equals("Status", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Status, and every other entry without a usable fetch-from field,
                            // takes the alternate value unchanged.
                            eventData.setData(metricMetaData.getDestinationID(), metricMetaData.getAlternateValue());
                        }
                        else
                        {
                            eventData.setData(metricMetaData.getDestinationID(), metricMetaData.getAlternateValue());
                        }

                        // replace special character
                        if ((metricMetaData.getReplaceBy() != null) && (metricMetaData.getReplaceBy().Count > 0))
                        {
                            // Each replaceBy entry is URL-decoded and then split on ':' into
                            // search text and replacement. For example "%20:_" decodes to " :_"
                            // and turns spaces into underscores. Entries are applied in list order
                            // to the value already stored.
                            string[] replaceBy = metricMetaData.getReplaceBy().ToArray();
                            string resultDataString = eventData.getDataByIndex(metricMetaData.getDestinationID());
                            for (int i = 0; i < replaceBy.Length; i++)
                            {
                                string[] resultStr = HttpUtility.UrlDecode(replaceBy[i]).Split(':');
                                resultDataString = resultDataString.Replace(resultStr[0], resultStr[1]);
                            }
                            eventData.setData(metricMetaData.getDestinationID(), resultDataString);
                        }
                    }

                    try
                    {
                        //Add data in currVecMap
                        if (filterFlag)
                        {
                            // The vector name is an optional prefix followed by each attribute
                            // listed in getVectorNameList, with spaces turned into underscores,
                            // joined by the monitor separator.
                            List<int> vectorNameList = eventConfig.getVectorNameList();
                            // vector name
                            string vectorName = null;

                            // vectorName starts null, and C# string concatenation treats null as
                            // empty. With a remote server the prefix is the hierarchy prefix plus
                            // a separator; without one it is tier, separator, server, separator.
                            // With no version there is no prefix.
                            if (windowMonArgs.getVersion() != null)
                            {
                                if (windowMonArgs.getRemoteServer() != null)
                                {
                                    vectorName = windowMonArgs.getHierarchyPrefix() + monParameters.getMonVectorSeperator() + vectorName;
                                }
                                else
                                {
                                    vectorName = tier + monParameters.getMonVectorSeperator() + server + monParameters.getMonVectorSeperator() + vectorName;
                                }
                            }

                            foreach (int vectNameAttribsId in vectorNameList)
                            {
                                string substrName = eventData.getDataByIndex(vectNameAttribsId);
                                // One missing, empty or "NaN" attribute drops the vector for this
                                // event, and the event is not stored.
                                if ((substrName != null) && (substrName.Length > 0) && (!substrName.Equals("NaN")))
                                {
                                    substrName = substrName.Replace(" ", "_");
                                    vectorName = vectorName + substrName + monParameters.getMonVectorSeperator();
                                }
                                else
                                {
                                    cmonLogger.monitorInfoLog(ce, "getAndSetData", "Unable to fetch either status code or task name. So skipping - " + eventData.printResult(0));
                                    vectorName = null;
                                    break;
                                }
                            }

                            if (vectorName != null)
                            {
                                // The trailing separator is cut at its last occurrence. With
                                // separator '>', tier T1, server S1 and attributes "Error" and "My
                                // Task", "T1>S1>Error>My_Task>" becomes "T1>S1>Error>My_Task".
                                // With an empty attribute list and no version, vectorName stays
                                // null and nothing is stored.
                                vectorName = vectorName.Substring(0, vectorName.LastIndexOf(monParameters.getMonVectorSeperator()));
                                EventLogDataModel eventDataKey = null;
                                // A later event for the same vector replaces the stored model.
                                // Each vector therefore holds its most recent matching event,
                                // which is sent again every cycle until the vector expires.
                                if (currVecMap.TryGetValue(vectorName, out eventDataKey))
                                {
                                    currVecMap[vectorName] = eventData;
                                }
                                else
                                {
                                    currVecMap.TryAdd(vectorName, eventData);
                                }

                                VectorInfo vectorMapKeyInfo = null;
                                // The last-seen time is refreshed on every matching event, and
                                // getDeleteVector measures roll-over from it. A new vector starts
                                // with an occurrence count of 0.
                                if (vectorPersistsMap.TryGetValue(vectorName, out vectorMapKeyInfo))
                                {
                                    vectorMapKeyInfo.setTimestamp(CmonUtils.getCurrentMilliSeconds());
                                    vectorPersistsMap[vectorName] = vectorMapKeyInfo;
                                }
                                else
                                {
                                    vectorMapKeyInfo = new VectorInfo();
                                    vectorMapKeyInfo.setTimestamp(CmonUtils.getCurrentMilliSeconds());
                                    vectorPersistsMap.Add(vectorName, vectorMapKeyInfo);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An error while naming or storing one event aborts the whole read and
                        // returns false. Because startTime is not advanced, the same window is
                        // queried again on the next cycle.
                        cmonLogger.monitorErrorLog(ce, "getAndSetData", "Error in parsing information - " + e.Message);
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorErrorLog(ce, "getAndSetData", "Error in parsing information - " + e);
                        }
                        return false;
                    }
                }
                // The next query starts where this one ended.
                startTime = currTime;

                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "getAndSetData", "Error in getting and setting data - " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorErrorLog(ce, "getAndSetData", "Error in getting and setting data - " + e);
                }
                return false;
            }
        }
    }

    // class for keeping vector aspect data
    class VectorInfo
    {
        /// <summary>
        /// Milliseconds from CmonUtils.getCurrentMilliSeconds, taken at the vector's last matching
        /// event.
        /// </summary>
        private long timestamp;
        /// <summary>
        /// Number of times printData has sent the vector.
        /// </summary>
        private int occurenceCount;

        public void setTimestamp(long timestamp)
        {
            this.timestamp = timestamp;
        }

        public long getTimestamp()
        {
            return timestamp;
        }

        public void setOccurenceCount(int occurenceCount)
        {
            this.occurenceCount = occurenceCount;
        }

        public int getOccurenceCount()
        {
            return occurenceCount;
        }
    }
}
