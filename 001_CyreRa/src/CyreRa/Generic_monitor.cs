/*
 * Turns the text lines a monitor produces into output, and handles the monitor's shutdown, retries
 * and vectors that disappear. Every send takes one of three paths: the socket stream if one is
 * open, else the monitor executor, else the data container. When more than one sample is
 * configured, SendOutputByFrequency buffers digit-led data lines between SAMPLE_BEGIN and
 * SAMPLE_END per sequence id, and checkAndSendData writes all vectors once that many sample blocks
 * have been gathered. getDeleteVectorsFromSample emits NaN rows and DELETE_VECTOR|seq:vector
 * lines, the same delete format that the parser reads back through detDelVectors.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
namespace CyreRa
{

    /**
     * 
     * This class is used for common working for all monitors like:
     * 1] sending monitor data (frequency based samples) to NS/NDC
     * 2] retry handling, error messages and events
     * 3] detecting and sending delete vectors
     * 
     */
    public abstract class Generic_monitor : MonitorModel
    {
        /// <summary>
        /// String passed as the first argument to the logger calls in this class.
        /// </summary>
        protected string ce = "cm_generic_monitor";

        /// <summary>
        /// Parser state for SendOutputByFrequency: -1 means outside a sample block, so data lines
        /// are sent straight away. 0 means inside a block, so data lines are buffered. 1 means a
        /// block just ended and must be flushed before the state goes back to -1.
        /// </summary>
        private sbyte SAMPLE_FLAG = -1;
        private sbyte SAMPLE_BEGIN_FLAG = 0;
        private sbyte SAMPLE_END_FLAG = 1;
        /// <summary>
        /// Single-byte separators copied into the output buffers when sample and delete lines are
        /// built.
        /// </summary>
        private byte[] colonArr = { (byte)':' };
        private byte[] pipeArr = { (byte)'|' };
        private byte[] spaceArr = { (byte)' ' };
        private byte[] newLineArr = { (byte)'\n' };

        /// <summary>
        /// One "nan " per value of the first buffered data line, built once and reused for every
        /// vector slot that received no data; e.g. a first line with values "10 20" gives "nan nan
        /// ".
        /// </summary>
        private byte[] nanSample;
        /// <summary>
        /// Index of the sample block being filled, running from 0 up to the number of samples;
        /// checkAndSendData advances it and resets it to 0 when it flushes.
        /// </summary>
        private int currIndex = 0;
        /// <summary>
        /// Cached ASCII monitor id followed by ':', built on first use and put in front of data and
        /// delete lines when window arguments are present and not inbound.
        /// </summary>
        private byte[] monId;
        /// <summary>
        /// Buffered samples keyed by the sequence id text before ':' or '|' in a data line;
        /// digit-led lines with neither character share the key "-1".
        /// </summary>
        private Dictionary<string, MonFreqDataModel> seqDataModelMap = new Dictionary<string, MonFreqDataModel>();
        /// <summary>
        /// Scratch slot used as the out target of TryGetValue in several methods, so its value only
        /// means something right after such a lookup.
        /// </summary>
        private MonFreqDataModel dataModel = new MonFreqDataModel();
        public static string SAMPLE_BEGIN = "SAMPLE_BEGIN";
        public static string SAMPLE_END = "SAMPLE_END";
        /// <summary>
        /// Output buffer rebuilt for each vector in checkAndSendData; the exception log there reads
        /// its position and limit.
        /// </summary>
        private NIOByteBuffer bb = null;
        /// <summary>
        /// Collects every vector deleted in one flush into a single DELETE_VECTOR line; null when
        /// none was marked.
        /// </summary>
        private NIOByteBuffer delBB = null;

        /// <summary>
        /// Prefix of delete lines; detDelVectors skips exactly these 14 characters.
        /// </summary>
        private static byte[] DELETE_VEC = System.Text.Encoding.ASCII.GetBytes("DELETE_VECTOR|");
        public static string QUALATRA_VECTOR = "QUALATRA_VECTOR";

        public long interval = 10000;// 10 seconds = 10000 milliseconds
        /// <summary>
        /// Number of consecutive getDeleteVectorsFromSample calls a vector may be absent before it
        /// is reported deleted; earlier absences produce NaN rows instead.
        /// </summary>
        public int maxVecPersistCount = 5;
        /// <summary>
        /// Retry budget for checkAndUpdateRetryCount; any negative value disables the limit,
        /// because the check requires it to be above -1.
        /// </summary>
        public int maxRetryConnection = 60; // by default retry 60 times..
	
	    /// <summary>
	    /// Test run and partition passed to isTestOver and written into the shutdown log lines.
	    /// </summary>
	    public string strTestRun = "000";
        protected long partitionID = 7777;
        /// <summary>
        /// Static, so a change affects the NaN rows and delete lines built by every monitor
        /// instance.
        /// </summary>
        public static string separator = " ";

        /// <summary>
        /// Passed with statsType to each logger call so log lines name the monitor.
        /// </summary>
        public string monType = "";
        public string statsType = "";

        /// <summary>
        /// Set through setMonOver; when true, endMonitorThread does not send the retry-state
        /// message.
        /// </summary>
        public bool isMonitorOver = false;
        // The LPS Monitors
        public System.Net.Sockets.TcpClient getSocket()
        {
            return socket;
        }

        private NDCServerInfo ndcServerInfo;


        /// <summary>
        /// Set by closeMonitor so later calls return early.
        /// </summary>
        protected bool isMonClosed = false;

        // The LPS Monitors
        public bool isMonitorClosed()
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                cmonLogger.monitorDebugLog(ce, "isMonitorClosed", monType, statsType, "isMonClosed = " + isMonClosed);
            return isMonClosed;
        }

        public MonParameters getMonParameter()
        {
            return this.monParameters;
        }
        /// <summary>
        /// Compared with CmonLogger levels to decide whether the extra debug lines are written.
        /// </summary>
        public int debugLevel = 0; // For normal logs
        /// <summary>
        /// Per-vector count of consecutive absences kept by getDeleteVectorsFromSample, cleared
        /// when the vector reappears or is deleted.
        /// </summary>
        protected Dictionary<string, int> ch = new Dictionary<string, int>();
        protected MonitorExecutor monExecutor;

        protected CmonLogger cmonLogger;


        protected int monitorSeqnID;

        protected MonParameters monParameters;
        protected Thread monitorThread;
        protected MonitorDataContainer dataContainer;


        protected CyreRa.monitor.WindowMonArgs windowMonArgs;
        public CmonUtils cmonUtils;

        public CmonConfig cmonConfig;
        public string vectorPrefix;
        protected System.Net.Sockets.TcpClient socket;
        protected System.Net.Sockets.NetworkStream stream;
        protected Server cf = null;
        /// <summary>
        /// Incremented on each checkAndUpdateRetryCount call and compared there with
        /// maxRetryConnection.
        /// </summary>
        protected int cg = 0;

        protected MonitorExecutor executor;

        public abstract void startMonitorThread();

        public WindowMonArgs getWindowMonArgs() { return windowMonArgs; }
        /// <summary>
        /// When true, events and error messages sent through the data container get no monitor id
        /// prefix.
        /// </summary>
        public bool isCSVBasedMonitor = false;
        public javax.management.remote.JMXConnector jmxc
        {
            get;
            set;
        }

        public bool isMonOver()
        {
            return isMonitorOver;
        }

        public void setMonOver(bool isMonitorOver)
        {
            this.isMonitorOver = isMonitorOver;
        }

        public int getMonitorSeqnID() { return monitorSeqnID; }
        public void setMonitorSeqnID(int monitorSeqnID) { this.monitorSeqnID = monitorSeqnID; }


        public virtual void closeMonitor()
        {
            // Closes with the default retry state TalvaRen.MONITOR_RETRY.
            closeMonitor(TalvaRen.MONITOR_RETRY); //Just Close Monitor (don't have status)
        }

        public void closeMonitor(sbyte monitorRetryState)
        {
            // Runs before the closed check, so even a repeated call marks the parameters as not
            // running.
            monParameters.setMonNotRunning();
            string cs = "closeMonitor";
            if (isMonClosed)
                return;
            cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "Method Called. Monitor sequence ID = " + monitorSeqnID);

            try
            {
                // Set before teardown starts; the finally block sets it again, so it stays true
                // even when teardown throws.
                isMonClosed = true;
                cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "Method Called. isMonClosed = " + isMonClosed);
                // Teardown follows how the monitor sends its output: an open stream and socket are
                // closed, an executor is told to end its thread, and otherwise the end message is
                // written through the data container.
                if (socket != null)
                {
                    cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "Monitor [sequence ID = " + monitorSeqnID + "] going to stop and socket will be closed.");
                    if (stream != null) stream.Close();
                    socket.Close();
                }
                //Monitor Started as Object
                else if (monExecutor != null)
                {
                    cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "Monitor going to stop and socket will be closed. [" + monParameters.getCmdArgs() + "]");
                    monExecutor.endMonitorThread();
                }
                //Monitor Started as Process
                else
                {
                    endMonitorThread(monitorRetryState);
                }

                try
                {
                    // Abort is tried only after the transport is shut; any exception from it is
                    // logged and teardown goes on.
                    if (monitorThread != null && monitorThread.IsAlive)
                        monitorThread.Abort();
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(ce, cs, monType, statsType, "Monitor [sequence ID = " + monitorSeqnID + "] Thread Aborted! : " + e);
                }
            }

            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, cs, monType, statsType, " Exception occurs in closing monitor - " + e);
            }
            finally
            {
                // With socket and stream cleared, later sends skip the socket path and fall
                // through to the executor or the data container.
                monitorThread = null;
                socket = null;
                stream = null;
                isMonClosed = true;
            }
        }

        /*
         * monitorRetryState send status of monitor end to either NS/ND
         * with out this changes for passive NS/ND it will not restart the monitor on next test run.
         */
        protected void endMonitorThread(sbyte monitorRetryState)
        {
            string cs = "endMonitorThread";
            cmonLogger.monitorInfoLog(ce, cs, monType, statsType, "Method called. Monitor Id = " + monParameters.getMonitorId() + ", TestRun = " + strTestRun +
                    ", Partition = " + partitionID + ", Monitor Retry State = " + monitorRetryState + "]");
            try
            {
                // Skipped once setMonOver(true) has been called. Otherwise a
                // "retry=<state>;mon_id=<id>;" line is written to the data container and the
                // returned status is logged.
                if (!isMonitorOver)
                {
                    try
                    {
                        string monitorEndRequest = "ndc_gartarix_msg:retry=" + monitorRetryState + ";mon_id=" +
                        monParameters.getMonitorId() + ";\n";
                        byte[] buf = System.Text.Encoding.ASCII.GetBytes(monitorEndRequest);
                        int status = dataContainer.dumpData(buf, buf.Length);
                        cmonLogger.monitorInfoLog(ce, cs, monType, statsType, "EndMonitor msg send = " + monitorEndRequest + ", status - " + status);
                    }
                    catch (System.Exception e)
                    {
                        cmonLogger.monitorErrorLog(ce, cs, monType, statsType, "Unable to send monitorEndRequest for MonitorID = " + monParameters.getMonitorId() + ", Exception - " + e);
                    }
                }
                else
                {
                    cmonLogger.monitorInfoLog(ce, cs, monType, statsType, "Not sending monitorRetryState as end monitor message received from NS/NDC.");
                }
            }
            catch (System.Exception exc)
            {
                cmonLogger.monitorErrorLog(ce, cs, monType, statsType, "Caught exception in closing Monitor Id = " + monParameters.getMonitorId() + ", TestRun = " + strTestRun +
                    ", Partition = " + partitionID + ", Exception - " + exc);
            }
        }

        protected void sendData(String metricData)
        {
            // Every string goes through the sample parser: plain lines are forwarded and sample
            // lines are buffered.
            SendOutputByFrequency(metricData);
        }

        /*
         * Function to write data in monitorOutputFile ## Must use byte now
         */
        protected bool sendOutput(byte[] outputByteBuffer)
        {
            // Returns false on null input, when the data container returns -1, or when a write
            // throws. On the executor path the bytes are decoded as ASCII and the executor's own
            // result is returned.
            if (outputByteBuffer == null)
            {
                return false;
            }
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "sendOutput", monType, statsType, "Method Called." + outputByteBuffer);
            }
            try
            {
                if (socket != null)
                {
                    stream.Write(outputByteBuffer, 0, outputByteBuffer.Length);
                    stream.Flush();
                }
                else if (monExecutor != null)
                {
                    return monExecutor.sendOutput(System.Text.Encoding.ASCII.GetString(outputByteBuffer), false);
                }
                else
                {
                    if (dataContainer.dumpData(outputByteBuffer, outputByteBuffer.Length) == -1)
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "sendOutput", monType, statsType, "Exception occurs", e);
                return false;
            }
        }

        /**
             * This function is used to update retry count,
             * this function is called when some error occur in monitor or either there is some issue in client
             * side.
             * This function finished the monitor if retry is greater than equal to max limit. 
             * 
             * @param monRetryState  
             * @example monitor forcefully over when retry limit exceed
             *             if (!checkAndUpdateRetryCount(e.getMessage(), TalvaRen.MONITOR_FATAL_ERROR, startTime, Interval))
             *               continue; //start monitor on next cycle 
             */
        public bool checkAndUpdateRetryCount(string errorMsg, sbyte monRetryState, long startTime, long Interval)
        {
            // Each call uses one retry. Example with maxRetryConnection 60: calls 1 to 59 log a
            // Major event, sleep out the rest of the interval and return true. Call 60 logs
            // ERR_RETRY_LIMIT_REACHED, closes the monitor with the given state and returns false.
            // With 0, the first call already closes.
            cg++;
            errorMsg = "Current Retry count = " + cg + ". Maximum limit = " + maxRetryConnection + " Error: " + errorMsg;
            if ((cg >= maxRetryConnection) && (maxRetryConnection > -1))
            {
                logErrorMsg("ERR_RETRY_LIMIT_REACHED", errorMsg);
                closeMonitor(monRetryState);
                return false;
            }
            else
            {
                logEvent("Major", errorMsg);
                sleepForInterval(startTime, Interval);
                return true;
            }
        }

        public void sleepForInterval(long startTime, long Interval)
        {
            // Sleeps whatever remains of Interval counted from startTime. Example: Interval 10000
            // with 2500 ms already spent sleeps 7500. Spending 10000 or more returns at once. A
            // zero or negative elapsed time sleeps the full interval.
            long timeTaken = CmonUtils.getCurrentMilliSeconds() - startTime;
            long sleepFor = Interval;
            if (timeTaken > 0)
            {
                sleepFor = (Interval - timeTaken);
                if (debugLevel >= CmonLogger.INFO)
                    cmonLogger.monitorDebugLog(ce, "runOnce", monType, statsType, "Time Taken in processing sample = " + timeTaken + "ms, sleep interval = " + sleepFor);
                if (sleepFor < 1)
                {
                    cmonLogger.monitorDebugLog(ce, "runOnce", monType, statsType, "Time Taken in processing sample = " + timeTaken + "ms is more than or equal to the interval, so monitor continues to the next sample.");
                    return;
                }
            }
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorDebugLog(ce, "runOnce", monType, statsType, "Thread sleeping for = " + sleepFor);
            }
            try
            {
                // The long is cast to int, so the interval must fit in an int of milliseconds.
                System.Threading.Thread.Sleep((int)sleepFor); // msec
            }
            catch (ThreadInterruptedException ie)
            {
                cmonLogger.monitorErrorLog(ce, "SleepForInterval", monType, statsType, "Thread interrupted while sleeping - " + ie.Message);
            }
        }

        // -----------------------------------------------------------------------------
        //  Send output Methods
        // -----------------------------------------------------------------------------
        protected void sendOutput(String metricData)
        {
            // Unlike the byte overload, this one reports no status and lets write exceptions reach
            // the caller.
            if (metricData == null)
            {
                return;
            }
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorDebugLog(ce, "sendOutput", monType, statsType, "Method Called. dataList = " + metricData);
            }

            byte[] outputByteFile;
            if (socket != null)
            {
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(metricData);
                stream.Write(outputByteFile, 0, outputByteFile.Length);
                stream.Flush();
            }
            //if monitor is started as Monitor object - where socket == null
            else if (monExecutor != null)
            {
                monExecutor.sendOutput(metricData, false);
            }
            else
            {
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(metricData);
                dataContainer.dumpData(outputByteFile, outputByteFile.Length);
            }
        }

        /**
         * This function is used to send output (to show output to nsu show monitor
         * Example of dataList = CpuDetails|+Id+tab+Name+tab+GuestMetrics+tab+CpuUsageMhz+tab+CpuUsagePercentage+;
         * @param dataList
         */

        protected void sendData(List<string> dataList)
        {
            // Each element is made to end in '\n' because SendOutputByFrequency drops a data
            // line's last character as its terminator. Window monitors that are not inbound also
            // get the monitor id and ':' in front.
            string cs = "sendData";
            if (debugLevel >= CmonLogger.DEV_LEVEL)
            {
                cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "Method Called.");
            }
            if ((dataList == null) || dataList.Count <= 0)
            {
                cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "dataList is null/empty.");
                return;
            }
            foreach (string e in dataList)
            {
                if (windowMonArgs != null && !windowMonArgs.getIsInBound())
                {
                    sendData(windowMonArgs.getMonID() + ":" + e + (e.EndsWith("\n") ? "" : "\n"));
                }
                else
                {
                    sendData(e + (e.EndsWith("\n") ? "" : "\n"));
                }
            }
        }

        /**
         * Function used to log event
         * @param severity
         * @param msg
         */


        public void logEvent(string severity, string msg)
        {

            // Line breaks become spaces so the event stays on one output line.
            msg = ((msg != null) ? msg.Replace("\r", " ").Replace("\n", " ") : msg);
            byte[] outputByteFile = null;
            string logMsg = cmonUtils.get_ns_log_event(severity, msg);
            if (socket != null)
            {
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(logMsg);
                stream.Write(outputByteFile, 0, outputByteFile.Length);
                stream.Flush();
            }
            else if (monExecutor != null)
            {
                monExecutor.sendOutput(logMsg, true);
            }
            else
            {
                // Only the data-container path adds the monitor id prefix, and only for monitors
                // that are not CSV based.
                if (!isCSVBasedMonitor && windowMonArgs != null)
                {
                    logMsg = windowMonArgs.getMonID() + ":" + logMsg;
                }
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(logMsg);
                dataContainer?.dumpData(outputByteFile, outputByteFile.Length);

            }
            // Every event is also written to the error log, whatever its severity.
            cmonLogger.monitorErrorLog(ce, "logEvent", monType, statsType, logMsg);
        }

        /**
         * This function is used to send error message
         * @param int errorCode,String errorMsg
         */

        public void logErrorMsg(string errorCode, string errorMsg)
        {
            byte[] outputByteFile = null;
            errorMsg = ((errorMsg != null) ? errorMsg.Replace("\r", " ").Replace("\n", " ") : errorMsg);
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            // Builds a line of the form status=ERROR;Code=<code>;msg=<text> and sends it over the
            // same three paths as logEvent; unlike logEvent, this method checks the logger for
            // null.
            buf.Append("status=ERROR" + ";Code=" + errorCode).Append(";msg=" + errorMsg).Append("\n");
            if (cmonLogger != null)
            {
                cmonLogger.monitorErrorLog(ce, "logErrorMsg", monType, statsType, buf.ToString());
            }
            if (socket != null)
            {
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(buf.ToString());
                stream.Write(outputByteFile, 0, outputByteFile.Length);
                stream.Flush();
            }
            else if (monExecutor != null)
            {
                monExecutor.sendOutput(buf.ToString(), true);
            }

            else
            {
                string logMsg;
                if (!isCSVBasedMonitor && windowMonArgs != null)
                {
                    logMsg = windowMonArgs.getMonID() + ":" + buf.ToString();
                }
                else
                {
                    logMsg = buf.ToString();
                }
                outputByteFile = System.Text.Encoding.ASCII.GetBytes(logMsg);
                dataContainer?.dumpData(outputByteFile, outputByteFile.Length);
            }
        }

        /*
         * Check and send is module wise
         */
        private bool checkAndSendData()
        {
            // Called once per finished sample block. Example with getNumSamples 3: the first two
            // calls only move currIndex to 1 and 2. The third resets it to 0, writes one line per
            // buffered vector, then one DELETE_VECTOR line if any vector was marked. Returns false
            // only when an exception was caught.
            string cs = "checkAndSendData";
            try
            {
                currIndex++;
                cmonLogger.monitorDebugLog(ce, cs, monType, statsType, monParameters.getCmdArgs() + ", Method Called.");
                if (currIndex == monParameters.getNumSamples())
                {
                    currIndex = 0;
                    IEnumerator<string> mapKeyIte = seqDataModelMap.Keys.GetEnumerator();
                    delBB = null;
                    List<string> delSeqIdList = new List<string>();//seq id is key for map so it will not allow to remove element when iterating, so adding it to list
                    while (mapKeyIte.MoveNext())
                    {
                        bb = null;
                        // A fresh 1048576-byte buffer is made for each vector line.
                        bb = new NIOByteBuffer(1048576);
                        //Changes needs only to update single vector for multiple vector based monitors
                        string seqID = (string)mapKeyIte.Current;
                        seqDataModelMap.TryGetValue(seqID, out dataModel);

                        // Outbound window monitors start each line with the cached monitor id.
                        if (windowMonArgs != null && !windowMonArgs.getIsInBound())
                        {
                            if (monId == null)
                            {
                                // One byte longer than the id, to hold the trailing ':'.
                                monId = new byte[monParameters.getMonitorId().Length + 1];
                                System.Text.Encoding.ASCII.GetBytes(monParameters.getMonitorId().ToCharArray(), 0, monParameters.getMonitorId().
                                Length, monId, 0);
                                monId[monParameters.getMonitorId().Length] = (byte)':';
                            }
                            bb.put(monId, 0, monParameters.getMonitorId().Length + 1);
                        }
                        // The "-1" key holds lines without a sequence id, so it gets no id, vector
                        // name or pipe. Other vectors get "seq|", or "seq:vector|" on their first
                        // flush only.
                        if (!seqID.Equals("-1"))
                        { //For Insert new Vector OR delete Vector
                            bb.put(dataModel.getSeqIdArr(), 0, dataModel.getSeqIdArr().Length);
                            if (dataModel.IsFirstSample())
                            {
                                bb.put(colonArr, 0, 1);
                                bb.put(dataModel.getVecArr(), 0, dataModel.getVecArr().Length);

                                dataModel.setFirstSample(false);
                            }
                            bb.put(pipeArr, 0, 1);

                        }
                        // Each sample slot is written followed by a space, with nanSample standing
                        // in for an empty slot. For example, slots holding "10 20" and "11 21"
                        // give "5:cpu0|10 20 11 21 \n" on a vector's first flush.
                        for (int i = 0; i < dataModel.getDataArrL().Count; i++)
                        {
                            //if metric not avilable send nan
                            if (dataModel.getDataArrL()[i] != null)
                            {
                                bb.put(dataModel.getDataArrL()[i], 0, dataModel.getDataArrL()[i].Length);
                            }
                            else
                            {
                                bb.put(nanSample, 0, nanSample.Length);
                            }
                            bb.put(spaceArr, 0, 1);
                        }

                        bb.put(newLineArr, 0, newLineArr.Length);
                        // A vector marked for deletion still has its last data line sent. It is
                        // then listed in the shared delete line instead of being reset for the
                        // next round.
                        if (dataModel.IsDeleteVec())
                        {
                            if (delBB == null)
                            {
                                delBB = new NIOByteBuffer(1048576);
                                if (windowMonArgs != null && !windowMonArgs.getIsInBound())
                                {
                                    // monId is already set here, because this vector's data line
                                    // took the prefix branch under the same condition.
                                    delBB.put(monId, 0, monParameters.getMonitorId().Length + 1);
                                }
                                delBB.put(DELETE_VEC, 0, DELETE_VEC.Length);
                            }

                            delBB.put(dataModel.getSeqIdArr(), 0, dataModel.getSeqIdArr().Length);
                            delBB.put(colonArr, 0, 1);
                            delBB.put(dataModel.getVecArr(), 0, dataModel.getVecArr().Length);
                            delBB.put(spaceArr, 0, 1);
                            mapKeyIte.Dispose();
                            delSeqIdList.Add(seqID);
                        }
                        else
                        {
                            // Vectors that remain are cleared for the next round of samples.
                            dataModel.reset(monParameters.getNumSamples(), true);
                        }
                        int len = bb.position();
                        byte[] bbData = bb.getBuffer();
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "checkAndSendData", monType, statsType, monParameters.getCmdArgs() + ", Data = " + CmonUtils.ConvertByteArrayToString(bbData));
                        }
                        if (!sendOutput(bbData))
                        {
                            CmonLogger.errorLog(ce, "checkAndSendData", monParameters.getCmdArgs() + ", Error in sending Data...");
                        }

                    }
                    //if delete vector has some data, needs to be send
                    if (delBB != null)
                    {
                        // The delete line goes out after all data lines. Its keys leave the map
                        // once it has been passed to sendOutput, whether or not that send
                        // succeeded.
                        delBB.put(newLineArr, 0, newLineArr.Length);
                        int len = delBB.position();
                        byte[] bbData = delBB.getBuffer();
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "checkAndSendData", monType, statsType, monParameters.getCmdArgs() + ", Delete Data = " + CmonUtils.ConvertByteArrayToString(bbData));
                        }
                        if (!sendOutput(bbData))
                        {
                            CmonLogger.errorLog(ce, "checkAndSendData", monParameters.getCmdArgs() + ", Error in sending delete vector");
                        }
                        foreach (string key in delSeqIdList)
                        {
                            seqDataModelMap.Remove(key);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "checkAndSendData", monParameters.getCmdArgs() + ", Capacity " + bb.remaining() + ", Limit = " + bb.limit() + ", Position = " + bb.position() + ", Error in sending data for MonitorID = " + monParameters.getMonitorId()
                    , e);
                return false;
            }
        }

        /**
		 * this function detect the delete vectors
		 * when vectors are deleted they got removed from seqIdMap
		 * This function is called to send deleted vector so that they are also removed from vector list
		 */
        private void detDelVectors(string metricData)
        {
            // Parses "DELETE_VECTOR|seq:vector seq:vector ...": skips the 14-character prefix,
            // splits on spaces and marks each known sequence id; unknown ids are only logged.
            // Marked vectors are dropped at the next flush in checkAndSendData.
            string[] arr = (((metricData.Substring(14, metricData.Length - 14)).Split(' ')));
            foreach (string element in arr)
            {
                string[] keyVal = element.Split(':');
                if (seqDataModelMap.TryGetValue(keyVal[0], out dataModel))
                {
                    dataModel.setDeleteVec(true);
                }
                else
                {
                    CmonLogger.errorLog(ce, "detDelVectors", monParameters.getCmdArgs() + ", Delete Line error " + metricData);
                }
            }
        }

        /*
         * Freq based implementation
         * -1 means new vector
         * 1 means data has been sent
         */

        public bool SendOutputByFrequency(string str)
        {

            // Routes one output line according to the parser state. Inside a block, a line
            // starting with a digit is buffered and a DELETE_VECTOR line marks vectors.
            // SAMPLE_BEGIN and SAMPLE_END change state only when more than one sample is
            // configured. Any other line, including data lines outside a block, is sent at once.
            // Exceptions are logged and rethrown.
            try
            {
                int idIndex = -1;
                int vecIndex = -1;
                bool endSampleFlag = false; //if true means file is ended and need call checkandsend for delete vec sinc
                if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG && char.IsDigit(str.First<char>()))
                {//digit means file is started from Sample Begin only
                    char[] strArr = str.ToCharArray();
                    string strKey = "-1";
                    int strArrLen = strArr.Length - 1;
                    // Scans all but the last character for the first '|' and any ':' before it.
                    // Example: "5:cpu0|10 20\n" gives idIndex 1, vecIndex 6 and key "5". "5|11
                    // 21\n" gives vecIndex 1 and key "5". "10 20\n" has neither and keeps key
                    // "-1".
                    for (int x = 0; x < strArrLen; x++)
                    {
                        if ((strArr[x] == '|') && vecIndex == -1)
                        {//for new vector pipe will present
                            vecIndex = x;
                            break;
                        }
                        else if ((strArr[x] == ':') && idIndex == -1)
                        {// for existing vec
                            idIndex = x;
                        }
                    }
                    byte[] vecBytes = null;
                    int idInInt = -1;
                    if ((idIndex != -1) || (vecIndex != -1))
                    { //any one vector or existing vector hit 
                        if (idIndex != -1)
                        { // for  existing vector
                            idInInt = idIndex;
                        }
                        else
                        {
                            idInInt = vecIndex;
                        }
                        strKey = str.Substring(0, idInInt);
                    }
                    // Both separators mean the line names its vector, so a model holding the id
                    // and vector-name bytes is created once per sequence id; a repeat of the same
                    // id keeps the first model.
                    if ((idIndex != -1) && (vecIndex != -1))
                    {//this is for new vector
                        if (!seqDataModelMap.TryGetValue(strKey, out dataModel))
                        {
                            dataModel = new MonFreqDataModel();
                            byte[] vecBytes1 = new byte[vecIndex - idIndex - 1];
                            System.Text.Encoding.ASCII.GetBytes(strArr, 1 + idIndex, vecIndex - idIndex - 1, vecBytes1, 0);
                            byte[] seqIdByte = new byte[idInInt];
                            System.Text.Encoding.ASCII.GetBytes(strArr, 0, idInInt, seqIdByte, 0);
                            //set model in map
                            dataModel.setSeqIdArr(seqIdByte);
                            dataModel.setVecArr(vecBytes1);
                            seqDataModelMap.Add(strKey, dataModel);
                        }
                    }
                    else if (idIndex == -1 && vecIndex == -1)
                    { // event or custom monitor
                        // A digit-led line with no separator goes under "-1", with the whole line
                        // minus its terminator as the value bytes.
                        vecBytes = new byte[strArrLen];
                        System.Text.Encoding.ASCII.GetBytes(strArr, 0, strArrLen, vecBytes, 0);

                        //this will generate new seq id and vector with -1 value needs to be removed
                        if (!seqDataModelMap.TryGetValue(strKey, out dataModel))
                        {
                            dataModel = new MonFreqDataModel();
                            //if in -1 entry vector is coming need to remove the entry
                            sbyte[] vec_flag = { -1 };
                            seqDataModelMap.Add(strKey, dataModel);
                        }
                    }
                    if (vecIndex != -1)
                    {
                        // The values are the bytes after '|' up to but not including the last
                        // character, e.g. "10 20".
                        vecBytes = new byte[strArrLen - vecIndex - 1];
                        System.Text.Encoding.ASCII.GetBytes(strArr, vecIndex + 1, vecBytes.Length, vecBytes, 0);
                    }
                    if (seqDataModelMap.TryGetValue(strKey, out dataModel))
                    {
                        if (nanSample == null)
                        {
                            // The NaN template takes its width from the value count of the first
                            // buffered line only, so all vectors share that width.
                            str = (vecIndex != -1 ? str.Substring(vecIndex + 1, str.Length - vecIndex - 2) : str.Substring(0, str.Length - 1)).Trim(); // removing last char
                            int valSize = str.Split(' ').Length;
                            byte[] nan = System.Text.Encoding.ASCII.GetBytes("nan ");
                            nanSample = new byte[valSize * 4];
                            int i = 0;
                            for (int x = 0; x < valSize; x++)
                            {
                                for (int y = 0; y < 4; y++)
                                {
                                    nanSample[i] = nan[y];
                                    i++;
                                }
                            }
                        }
                        /**
                         * To match Topology change issue: 
                         // window monitor has not sent SAMPLE_END entry and sent two set of samples one after the other.
                         */
                        seqDataModelMap.TryGetValue(strKey, out dataModel);
                        // Only logged; the data is still passed to addData with this index.
                        if (currIndex > monParameters.getNumSamples())
                        {
                            CmonLogger.errorLog(ce, "SendOutputByFrequency", monParameters.getCmdArgs() + ", Current Index get Exceed. Insert currIndex = " + currIndex + ", monParameters.getNumSamples() "
                            + monParameters.getNumSamples());
                        }
                        // Stores the values in slot currIndex of this vector's model, which is
                        // sized for getNumSamples slots.
                        dataModel.addData(monParameters.getNumSamples(), currIndex, vecBytes);
                    }
                }
                else if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG && str.StartsWith("DELETE_VECTOR"))
                {
                    detDelVectors(str);
                }
                else if (str.StartsWith(SAMPLE_BEGIN))
                {
                    // A SAMPLE_BEGIN that arrives while a block is still open ends that block. The
                    // state jumps to 1 so the block is flushed below, and endSampleFlag reopens a
                    // block afterwards.
                    if (monParameters.getNumSamples() > 1)
                    {
                        if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG)
                        {
                            endSampleFlag = true;
                            SAMPLE_FLAG = SAMPLE_END_FLAG;
                        }
                        else
                        {
                            SAMPLE_FLAG = SAMPLE_BEGIN_FLAG;

                        }
                    }

                }
                else if (str.StartsWith(SAMPLE_END))
                {
                    if (monParameters.getNumSamples() > 1)
                    {
                        SAMPLE_FLAG = SAMPLE_END_FLAG;
                    }
                }
                else
                {
                    sendOutput(str);
                }
                // Runs for SAMPLE_END and for a SAMPLE_BEGIN that closed an open block; the state
                // returns to -1 before the flush.
                if (SAMPLE_FLAG == SAMPLE_END_FLAG)
                {
                    SAMPLE_FLAG = -1;
                    //for window monitor when file has index logic execute here
                    if (!checkAndSendData())
                    {
                        return false;
                    }
                }

                if (endSampleFlag)
                {
                    // Reopens the block for the samples that follow the SAMPLE_BEGIN that caused
                    // the flush.
                    SAMPLE_FLAG = SAMPLE_BEGIN_FLAG;
                }
            }
            catch (Exception e)
            {// something got wrong inside we can not do anything just throw it to monitor
                cmonLogger.monitorStackTraceLog(ce, monParameters.getCmdArgs() + ", SendOutputByFrequency", monType, statsType, "Exception occurs"
                    , e);
                throw e;
            }

            return true;
        }

        //------------------------------------
        // Close Java Monitor Connection
        //------------------------------------
        public void closeConnection()
        {
            cmonLogger.monitorDebugLog(ce, "closeConnection", monType, statsType, "Close Connection Method called. Going to Close connection : " + jmxc);
            // The property is cleared only when close throws an IOException.
            if (jmxc != null)
            {
                try
                {
                    cmonLogger.monitorDebugLog(ce, "closeConnection", monType, statsType, "Going to Close connection : " + jmxc.getConnectionId());
                    jmxc.close();
                }
                catch (System.IO.IOException e)
                {
                    cmonLogger.monitorStackTraceLog(ce, "closeConnection", monType, statsType, "Exception", e);
                    jmxc = null;
                }

            }
        }

        //---------------------------------------
        //  To Check if Test is OVER >
        //  check for heartbeat from NS. If heartbeat could not be read, i.e. heartbeat connection is close, monitor stopped
        //---------------------------------------
        protected bool isTestOver()
        {
            // Reports the test over when the run/partition check returns 1, when cf.tcpRecv
            // returns Server.CONNECTION_CLOSED, or when executor reports the monitor over. The
            // checks run in that order and stop at the first true one.
            if (cmonUtils.isTestOver(strTestRun, this.partitionID) == 1)
            {
                cmonLogger.monitorDebugLog(ce, "isTestOver", monType, statsType, "Test (" + strTestRun + ") is over!");
                return true;
            }
            if (cf != null && cf.tcpRecv() == Server.CONNECTION_CLOSED)
            {
                cmonLogger.monitorDebugLog(ce, "isTestOver", monType, statsType, "Inbound: Unable to read heartbeat from NS.");
                return true;
            }

            if (executor != null && executor.isMonitorOver())
            {
                cmonLogger.monitorDebugLog(ce, "isTestOver", monType, statsType, "Outbound: Unable to read heartbeat from NS/ND.");
                return true;
            }
            return false;
        }
        #region Delete_Vector
        /**
		 * Generate Vector Information for Delete Vector
		 * @param vecSeqIdMap
		 * @param currentVectorList
		 * @param numOfMetrics
		 * 
		 */
        public List<string> getDeleteVectorsFromSample(System.Collections.Concurrent.ConcurrentDictionary<string, long> vecSeqIdMap, HashSet<string> currentVectorList, int numOfMetrics)
        {
            // Ages out vectors missing from the current sample. Each absent vector's counter in ch
            // grows by one per call. Below maxVecPersistCount it yields a "seq|NaN ...\n" row when
            // numOfMetrics is positive. On reaching the count, the vector is moved into one
            // "DELETE_VECTOR|seq:vector ...\n" line and removed from vecSeqIdMap and ch. With the
            // default 5, calls 1 to 4 give NaN rows and call 5 the delete entry.
            string cs = "getDeleteVectorsFromSample";

            if (CmonLogger.debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorDebugLog(ce, cs, monType, statsType,
                                       $"vecSeqIdMap = {vecSeqIdMap.Count}, currentVectorList = {currentVectorList.Count}, numOfMetrics = {numOfMetrics}");
            }

            try
            {
                List<string> delVecs = new List<string>();
                StringBuilder delVector = new StringBuilder();
                foreach (string vec in vecSeqIdMap.Keys)
                {
                    // Vectors whose name contains QUALATRA_VECTOR are skipped, so they get no NaN
                    // rows and are not deleted here.
                    if (vec.Contains(QUALATRA_VECTOR))
                    {
                        continue;
                    }
                    if (!currentVectorList.Contains(vec))
                    {
                        if (!ch.ContainsKey(vec))
                        {

                            ch[vec] = 1;
                        }
                        else
                        {
                            ch[vec] = (int)ch[vec] + 1;
                        }
                        if ((int)ch[vec] >= maxVecPersistCount)
                        {

                            // The map value is the sequence id written before ':'.
                            delVector.Append(vecSeqIdMap[vec]).Append(":").Append(vec).Append(separator);
                            vecSeqIdMap.TryRemove(vec, out _);
                            ch.Remove(vec);
                        }
                        //send nan when some vector is not responsing.
                        else if (numOfMetrics > 0)
                        {
                            delVecs.Add(vecSeqIdMap[vec] + "|" + printNanResult(numOfMetrics));
                        }
                    }
                    else
                    {
                        // A vector present in this sample starts its absence count again from
                        // zero.
                        ch.Remove(vec);
                    }
                }
                if (delVector.Length > 0)
                {
                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, cs, monType, statsType, "DELETE_VECTOR = " + delVector);
                    }
                    delVecs.Add("DELETE_VECTOR|" + delVector + "\n");
                }
                if (delVecs.Count > 0)
                {
                    return delVecs;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, cs, monType, statsType, "Exception in generating Delete Vector.", e);
            }
            // Null means no NaN row or delete line was produced, or an exception was caught.
            return null;
        }
        #endregion
        private StringBuilder printNanResult(int numOfMetrics)
        {
            // Builds numOfMetrics NaN values, each followed by the separator, then '\n'; e.g. 2
            // metrics give two NaN values and a newline.
            StringBuilder buffer = new StringBuilder();
            for (int i = 0; i < numOfMetrics; i++)
                buffer.Append(Double.NaN).Append(separator);

            return buffer.Append("\n");
        }
    }

}
