using System;
using System.Diagnostics;
using System.Threading;
using CyreRa.common;

namespace CyreRa.monitor
{
    // Monitor of a PerfCounter.xml category of type vbs/cmd: every interval it runs the category's command
    // (<Command name=...>, where $HOST$, $COUNT$ and $SIZE$ stand for /host:, /count: and /size:, e.g. a ping)
    // and sends what MonitorUtility reads from its output: [monId:]0:<host>|avg min max received loss%
    public class ProcessExecutor : Generic_monitor
    {
        private string command;
        private string vector;

        public ProcessExecutor(MonParameters monParam, MonitorDataContainer dataContainer, byte printLevel, WindowMonArgs windowMonArgs,
            WindowCategoryProperty windowCategoryProp, CmonUtils cmonUtils)
        {
            this.ce = "ProcessExecutor";
            this.monParameters = monParam;
            this.dataContainer = dataContainer;
            this.windowMonArgs = windowMonArgs;
            this.cmonUtils = cmonUtils;
            this.debugLevel = windowMonArgs.getDebugLevel();
            this.interval = windowMonArgs.getInterval();
            this.strTestRun = monParam.getTestRun();
            this.partitionID = monParam.getMonPartitionID();
            if (monParam.getClientSocket() != null)
            {
                socket = monParam.getClientSocket();
                stream = socket.GetStream();
            }
            cmonLogger = new CmonLogger(strTestRun + "_" + partitionID, "TR" + strTestRun);

            command = windowCategoryProp.getWinCommand();
            if (command != null)
            {
                command = command.Replace("$HOST$", windowMonArgs.getHostName()).Replace("$COUNT$", windowMonArgs.getIcmpRequestCount())
                    .Replace("$SIZE$", windowMonArgs.getIcmpRequestSize());
            }
            vector = windowMonArgs.getHostName();
            cmonLogger.monitorInfoLog(ce, "ProcessExecutor", "Category = " + windowCategoryProp.getCategoryName() + ", Command = " + command
                + ", Vector = " + vector + ", Print level = " + printLevel + ", Interval = " + interval);
        }

        public override void startMonitorThread()
        {
            if (command == null || command.Trim().Length == 0)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitorThread", "No command is configured in PerfCounter.xml for " + windowMonArgs.getProgramName());
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                return;
            }
            monitorThread = new Thread(startMonitor);
            monitorThread.Name = ce + "_" + windowMonArgs.getProgramName();
            monitorThread.Start();
        }

        private void startMonitor()
        {
            try
            {
                while (!isMonClosed)
                {
                    long startTime = CmonUtils.getCurrentMilliSeconds();
                    if (isTestOver())
                    {
                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                        break;
                    }
                    if (runOnce(startTime))
                        sleepForInterval(startTime, interval);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "startMonitor", "Exception in running command = " + command, e);
            }
            finally
            {
                closeMonitor();
            }
        }

        // Returns false when the command could not be run (the retry count has then slept the interval)
        private bool runOnce(long startTime)
        {
            Process process = null;
            try
            {
                process = cmonUtils.startCommand(command, ce);
                string data = new MonitorUtility(vector).parseOutput(process.StandardOutput);
                process.WaitForExit();
                if (debugLevel >= CmonLogger.DEBUG)
                    cmonLogger.monitorDebugLog(ce, "runOnce", "Command = " + command + ", Exit code = " + process.ExitCode + ", Data = " + data);

                if (monParameters.getNumSamples() > 1)
                {
                    SendOutputByFrequency("SAMPLE_BEGIN\n");
                    SendOutputByFrequency(data);
                    SendOutputByFrequency("SAMPLE_END\n");
                }
                else
                {
                    SendOutputByFrequency(windowMonArgs.getIsInBound() ? data : windowMonArgs.getMonID() + ":" + data);
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "runOnce", "Error in running command = " + command, e);
                checkAndUpdateRetryCount(e.Message, TalvaRen.MONITOR_RETRY, startTime, interval);
                return false;
            }
            finally
            {
                if (process != null)
                    process.Dispose();
            }
        }
    }
}
