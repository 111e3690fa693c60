using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using CyreRa.eventLogs;
using CyreRa.networkUsage;
using CyreRa.postgreSQL;
using CyreRa.genericdb;
using CyreRa.Redis;

namespace CyreRa
{
    // Runs the window monitors (GartaRixCScript / java commands) of one test run and one frequency.
    // Monitors are made by program name (the word after /nologo). Perf counter monitors (WindowInstanceCounter)
    // have no thread of their own: this thread takes their sample every interval. The other families run their
    // own thread once started; this thread stops them when the test is over, the monitor is deleted,
    // or the NetStorm connection of an inbound monitor is closed.
    public class WindowPerfMonExecutor
    {
        private static string className = "WindowPerfMonExecutor";
        private static Object classMappingLock = new Object();

        private string testRun;
        private long partitionID;
        private CmonUtils cmonUtils;
        private TestRunMgr testRunMgr;
        private MonitorDataContainer dataContainer; // outbound only, inbound monitors write to their socket
        private WindowPerfMonFactory windowPerfMonFactory;
        private WindowSearchCMDargs windowCMDargs;
        private Thread windowExecutorThread;
        private volatile bool isEndMonitorThread = false;
        private int interval = 10000;

        // Every running monitor, and the perf counter monitors sampled by this thread. Both are guarded by winMonList.
        private List<Generic_monitor> winMonList = new List<Generic_monitor>();
        private List<WindowPerfMontior> perfMonList = new List<WindowPerfMontior>();

        // Outbound: one executor per frequency of a TestRunController
        public WindowPerfMonExecutor(MonParameters monParameters, CmonConfig cmonConfig, CmonUtils cmonUtils, MonitorDataContainer dataContainer,
            TestRunMgr testRunMgr, NDCServerInfo ndcServerInfo, HashSet<MonParameters> monParameterList, string cmonHost)
            : this(monParameters.getTestRun(), monParameters.getMonPartitionID(), cmonConfig, cmonUtils, testRunMgr)
        {
            this.dataContainer = dataContainer;
            CmonLogger.infoLog(className, "WindowPerfMonExecutor", "Outbound window executor for Test Run = " + testRun + "_" + partitionID
                + ", Frequency = " + monParameters.getFrequency() + ", Cmon Host = " + cmonHost + ", NDC = [" + ndcServerInfo + "]");
        }

        // Inbound (listen mode): one executor per test run and frequency, kept by TestRunMgr
        public WindowPerfMonExecutor(string testRun, long partitionID, CmonConfig cmonConfig, CmonUtils cmonUtils, TestRunMgr testRunMgr)
        {
            this.testRun = testRun;
            this.partitionID = partitionID;
            this.cmonUtils = cmonUtils;
            this.testRunMgr = testRunMgr;
            this.windowPerfMonFactory = new WindowPerfMonFactory(cmonUtils);
        }

        public void setWindowExecutorThread(Thread windowExecutorThread)
        {
            this.windowExecutorThread = windowExecutorThread;
        }

        public Thread getWindowExecutorThread()
        {
            return windowExecutorThread;
        }

        // Makes the monitor named by the program name of monParameters and starts it. socket is the NetStorm
        // connection of an inbound monitor, null for an outbound one.
        public void addWinMon(MonParameters monParameters, TcpClient socket)
        {
            string monId = monParameters.getMonitorId();
            StringBuilder monitorRetryMsg = new StringBuilder();
            Generic_monitor monitor = null;
            try
            {
                lock (classMappingLock)
                {
                    WindowClassMapping.setClassMapping();
                }
                WindowMonArgs wMonArgs = new WindowMonArgs(monParameters.getCmdArgs(), monId, socket != null);
                string programName = wMonArgs.getProgramName();
                CmonLogger.infoLog(className, "addWinMon", "Test Run = " + testRun + "_" + partitionID + ", Mon ID = " + monId + ", Program Name = " + programName
                    + ", Inbound = " + wMonArgs.getIsInBound());

                monitor = newWinMon(wMonArgs, monParameters, socket, monitorRetryMsg);

                if (monitor == null)
                {
                    CmonLogger.errorLog(className, "addWinMon", "Monitor is not started for Mon ID = " + monId + ", Program Name = " + programName);
                    sendMonitorRetryMsg(monitorRetryMsg, socket);
                    return;
                }

                monitor.startMonitorThread();

                lock (winMonList)
                {
                    if (monitor is WindowInstanceCounter)
                    {
                        if (perfMonList.Count == 0)
                        {
                            // the first perf counter monitor sets the sample interval: take its first sample now
                            interval = wMonArgs.getInterval();
                            Monitor.PulseAll(winMonList);
                        }
                        WindowPerfMontior perfMon = new WindowPerfMontior();
                        perfMon.setWindowInstanceCounter((WindowInstanceCounter)monitor);
                        perfMonList.Add(perfMon);
                    }
                    winMonList.Add(monitor);
                }
                CmonLogger.infoLog(className, "addWinMon", "Monitor started. Mon ID = " + monId + ", Monitor = " + monitor.GetType().Name + ", Running monitors = " + winMonList.Count
                    + ", Sample interval = " + interval);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "addWinMon", "Error in starting monitor. Mon ID = " + monId + ", Args = " + monParameters.getCmdArgs(), e);
                monParameters.setMonNotRunning();
                if (monitorRetryMsg.Length == 0)
                    monitorRetryMsg.Append(CmonUtils.monitorRetryMessage(TalvaRen.MONITOR_RETRY, monId));
                sendMonitorRetryMsg(monitorRetryMsg, socket);
            }
        }

        // The monitor for the program name of wMonArgs (not started yet), null when there is none
        internal Generic_monitor newWinMon(WindowMonArgs wMonArgs, MonParameters monParameters, TcpClient socket, StringBuilder monitorRetryMsg)
        {
            string programName = wMonArgs.getProgramName();
            if (programName.Equals(TalvaRen.WIN_EVENT_LOG_MON, StringComparison.CurrentCultureIgnoreCase))
                return new WindowEventLogsMon(wMonArgs, monParameters, cmonUtils, dataContainer);
            else if (programName.Equals(TalvaRen.WIN_NETWORK_USAGE_MON, StringComparison.CurrentCultureIgnoreCase))
                return new WindowNetworkUsage(monParameters, wMonArgs, dataContainer, testRunMgr.getNetworkEventControllerObj());
            else if (programName.Equals(TalvaRen.NginxMon, StringComparison.CurrentCultureIgnoreCase))
                return new NginixMonitor(wMonArgs, monParameters, cmonUtils, dataContainer);
            else if (programName.Equals(TalvaRen.CM_GENERIC_JMX_MONITOR, StringComparison.CurrentCultureIgnoreCase))
                return new GenericJmxMonitor(wMonArgs, monParameters, cmonUtils, dataContainer);
            else if (programName.Equals(TalvaRen.PostgreSQLMonitor, StringComparison.CurrentCultureIgnoreCase))
                return new PostgreSQLMonitor(wMonArgs, monParameters, cmonUtils, dataContainer);
            else if (programName.Equals(TalvaRen.CM_GENERIC_DB_MONITOR, StringComparison.CurrentCultureIgnoreCase))
                return new GenericDB(wMonArgs, monParameters, cmonUtils, dataContainer);
            else if (programName.Equals(TalvaRen.CM_REDIS_STATS, StringComparison.CurrentCultureIgnoreCase))
                return new RedisDBMonitor(wMonArgs, monParameters, cmonUtils, dataContainer);
            else
            {
                // Perf counter categories, query (WMI) and command categories of PerfCounter.xml
                if (wMonArgs.getSearchPattern() != null && windowCMDargs == null)
                    windowCMDargs = new WindowSearchCMDargs();
                return windowPerfMonFactory.GetWindowPerfMontiorObj(wMonArgs, monParameters, socket, windowCMDargs, dataContainer, testRunMgr, monitorRetryMsg) as Generic_monitor;
            }
        }

        // A monitor that could not start asks NDC for a retry (or not). An inbound one writes it to its socket and closes it.
        private void sendMonitorRetryMsg(StringBuilder monitorRetryMsg, TcpClient socket)
        {
            if (monitorRetryMsg.Length == 0)
                return;
            try
            {
                byte[] buf = Encoding.ASCII.GetBytes(monitorRetryMsg.ToString());
                if (socket != null)
                {
                    NetworkStream stream = socket.GetStream();
                    stream.Write(buf, 0, buf.Length);
                    stream.Flush();
                    socket.Close();
                }
                else if (dataContainer != null)
                {
                    dataContainer.dumpData(buf, buf.Length);
                }
                CmonLogger.infoLog(className, "sendMonitorRetryMsg", "Monitor retry message sent = " + monitorRetryMsg);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "sendMonitorRetryMsg", "Error in sending monitor retry message = " + monitorRetryMsg, e);
            }
        }

        public void run()
        {
            CmonLogger.infoLog(className, "run", "Window executor thread started. Test Run = " + testRun + "_" + partitionID);
            try
            {
                while (!isEndMonitorThread)
                {
                    long startTime = CmonUtils.getCurrentMilliSeconds();
                    if (cmonUtils.isTestOver(testRun, partitionID) == 1)
                    {
                        CmonLogger.infoLog(className, "run", "Test Run (" + testRun + "_" + partitionID + ") is over, stopping window monitors.");
                        stopMonitors(getMonitors(monitor => true), TalvaRen.MONITOR_NOT_RETRY);
                        break;
                    }

                    List<Generic_monitor> failedMonitors = new List<Generic_monitor>();
                    lock (winMonList)
                    {
                        if (windowCMDargs != null && perfMonList.Count > 0)
                            windowCMDargs.setInstanceWithCmdArgs();
                        foreach (WindowPerfMontior perfMon in perfMonList)
                        {
                            if (!perfMon.getMonCounter())
                                failedMonitors.Add(perfMon.getWindowInstanceCounter());
                        }
                    }
                    if (failedMonitors.Count > 0)
                    {
                        CmonLogger.errorLog(className, "run", failedMonitors.Count + " monitor(s) failed to take sample, stopping them with retry.");
                        stopMonitors(getMonitors(failedMonitors.Contains), TalvaRen.MONITOR_RETRY);
                    }
                    stopMonitors(getMonitors(isMonitorEnded), TalvaRen.MONITOR_NOT_RETRY);

                    lock (winMonList)
                    {
                        long sleepFor = interval - (CmonUtils.getCurrentMilliSeconds() - startTime);
                        if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            CmonLogger.debugLog(className, "run", "Running monitors = " + winMonList.Count + ", sleeping for " + sleepFor + " ms.");
                        if (sleepFor > 0 && !isEndMonitorThread)
                            Monitor.Wait(winMonList, (int)sleepFor);
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "run", "Exception in window executor thread. Test Run = " + testRun + "_" + partitionID, e);
            }
            CmonLogger.infoLog(className, "run", "Window executor thread ended. Test Run = " + testRun + "_" + partitionID);
        }

        // A monitor has ended when it closed itself or, inbound, when it was marked not running (e.g. monitor
        // timeout, which also drops its server) or NetStorm closed its connection or sent end_monitor.
        private static bool isMonitorEnded(Generic_monitor monitor)
        {
            MonParameters monParameters = monitor.getMonParameter();
            Server server = monParameters.server;
            return monitor.isMonitorClosed() || (monParameters.isFromServerThread() && (server == null || server.tcpRecv() == Server.CONNECTION_CLOSED));
        }

        // Takes the monitors that match out of this executor.
        private List<Generic_monitor> getMonitors(Predicate<Generic_monitor> match)
        {
            List<Generic_monitor> monitors;
            lock (winMonList)
            {
                monitors = winMonList.FindAll(match);
                foreach (Generic_monitor monitor in monitors)
                {
                    winMonList.Remove(monitor);
                    perfMonList.RemoveAll(perfMon => perfMon.getWindowInstanceCounter() == monitor);
                }
            }
            return monitors;
        }

        // Closes monitors already taken out of this executor. Not under the lock: TestRunMgr has its own.
        private void stopMonitors(List<Generic_monitor> monitors, sbyte monitorRetryState)
        {
            foreach (Generic_monitor monitor in monitors)
            {
                MonParameters monParameters = monitor.getMonParameter();
                try
                {
                    CmonLogger.infoLog(className, "stopMonitors", "Stopping monitor. Mon ID = " + monParameters.getMonitorId() + ", Monitor = " + monitor.GetType().Name
                        + ", Retry state = " + monitorRetryState);
                    testRunMgr.delMon(monParameters.getTestRun(), monParameters, null);
                    if (monitorRetryState == TalvaRen.MONITOR_NOT_RETRY)
                        monitor.setMonOver(true);
                    if (monitor is WindowNetworkUsage)
                        monitor.closeMonitor(); // it also leaves the network event controller (a not-retry state is carried by setMonOver)
                    else
                        monitor.closeMonitor(monitorRetryState);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "stopMonitors", "Error in stopping monitor. Mon ID = " + monParameters.getMonitorId(), e);
                }
            }
        }

        // Stops the monitors with these ids (comma separated)
        public void delMonByMonIds(string monIds)
        {
            CmonLogger.infoLog(className, "delMonByMonIds", "Deleting monitor(s) = " + monIds + ", Test Run = " + testRun + "_" + partitionID);
            List<string> monIdList = new List<string>(monIds.Split(','));
            stopMonitors(getMonitors(monitor => monIdList.Contains(monitor.getMonParameter().getMonitorId())), TalvaRen.MONITOR_NOT_RETRY);
        }

        public bool isMonRunning(string monId)
        {
            lock (winMonList)
            {
                return winMonList.Exists(monitor => monitor.getMonParameter().getMonitorId().Equals(monId) && !monitor.isMonitorClosed());
            }
        }

        // Stops every monitor and ends the executor thread
        public void endMonitorThread()
        {
            CmonLogger.infoLog(className, "endMonitorThread", "Ending window executor. Test Run = " + testRun + "_" + partitionID);
            isEndMonitorThread = true;
            stopMonitors(getMonitors(monitor => true), TalvaRen.MONITOR_NOT_RETRY);
            lock (winMonList)
            {
                Monitor.PulseAll(winMonList);
            }
        }
    }
}
