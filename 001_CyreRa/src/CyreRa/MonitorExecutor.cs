using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using commonConnections.api;
using CyreRa.common;

namespace CyreRa
{
	//This class runs one monitor of an outbound test run (test run started by NDC) in its own thread.
	//1. Product monitor (named in MON_PGM_ARGS: MSSQL, PostgreSQL access log, DB monitor, MongoDB) runs as object through
	//   LPS Monitor Executor, which makes its own connection with NDC and sets it here (setConnMngr). Monitor sends its
	//   data through sendOutput on that connection.
	//2. Any other monitor is a program. Each line of its output is put into monitor data container of the test run
	//   as "<Monitor Id>:<line>", till monitor is stopped, test is over or program ends.
	public class MonitorExecutor
	{
		private static string className = "MonitorExecutor";
		private static int PROGRAM_OUTPUT_WAIT_INTERVAL = 1000; // wait for output of program at most 1 second before checking test run state
		private MonParameters monParameters;
		private CmonConfig cmonConfig;
		private CmonUtils cmonUtils;
		private MonitorDataContainer dataContainer;
		private TestRunMgr testRunMgr;
		private NDCServerInfo ndcServerInfo;
		private HashSet<MonParameters> monParameterList;
		private TestRunObserver testRunObserver;
		private ServerAgentHelper agentHelper;
		private string testRun = "NA";
		private long partitionID;
		private bool isLPSMon = false;

		//Connection with NDC of product monitor (set by LPS Monitor Executor)
		private ConnectionManager connMngr = null;
		//Process of program monitor
		private Process monProcess = null;
		//Thread running this executor
		private Thread executorThread = null;
		//true till executor thread ends
		private volatile bool running = true;
		//true once monitor has been asked to stop or has closed itself
		private volatile bool isStopped = false;
		//true when monitor is over as asked by NDC (end monitor, end test), so no retry message is sent for it
		private volatile bool isMonOver = false;
		private object sendLock = new object();
		private object processLock = new object();

		public MonitorExecutor(MonParameters monParameters, CmonConfig cmonConfig, CmonUtils cmonUtils, MonitorDataContainer dataContainer, TestRunMgr testRunMgr,
		                       NDCServerInfo ndcServerInfo, HashSet<MonParameters> monParameterList, TestRunObserver testRunObserver, ServerAgentHelper agentHelper)
		{
			this.monParameters = monParameters;
			this.cmonConfig = cmonConfig;
			this.cmonUtils = cmonUtils;
			this.dataContainer = dataContainer;
			this.testRunMgr = testRunMgr;
			this.ndcServerInfo = ndcServerInfo;
			this.monParameterList = monParameterList;
			this.testRunObserver = testRunObserver;
			this.agentHelper = agentHelper;
			this.testRun = monParameters.getTestRun();
			this.partitionID = monParameters.getMonPartitionID();
			this.isLPSMon = isLPSMonitor();
			CmonLogger.infoLog(className, "Constructor", "Monitor Executor initialized. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun
			                   + ", Partition Id = " + partitionID + ", Product Monitor = " + isLPSMon + ", NDC [" + ndcServerInfo + "]");
		}

		public MonParameters getMonParameters()
		{
			return monParameters;
		}

		//Monitor thread is still running
		public bool isRunning()
		{
			return running;
		}

		//Monitor has to end: it is stopped or test run is over
		public bool isMonitorOver()
		{
			return isStopped || isMonOver || cmonUtils.isTestOver(testRun, partitionID) == 1;
		}

		//Connection made by LPS Monitor Executor for product monitor
		public void setConnMngr(ConnectionManager connMngr)
		{
			CmonLogger.infoLog(className, "setConnMngr", "Monitor Id = " + monParameters.getMonitorId() + ", Socket = " + (connMngr == null ? "NA" : connMngr.getSocketAddress()));
			this.connMngr = connMngr;
		}

		//Product monitors are the ones LPS Monitor Factory knows
		private bool isLPSMonitor()
		{
			string cmdArgs = monParameters.getCmdArgs();
			if (cmdArgs == null)
				return false;
			return cmdArgs.IndexOf(TalvaRen.MssqlMon, StringComparison.CurrentCultureIgnoreCase) != -1
				|| cmdArgs.IndexOf(TalvaRen.CM_POSTRESS_ACCESSLOG, StringComparison.CurrentCultureIgnoreCase) != -1
				|| cmdArgs.IndexOf(TalvaRen.CM_DB_MONITOR_STATS, StringComparison.CurrentCultureIgnoreCase) != -1
				|| cmdArgs.IndexOf(TalvaRen.CM_GENERIC_MONGODB_MONITOR, StringComparison.CurrentCultureIgnoreCase) != -1;
		}

		//Entry point of monitor thread
		public void run()
		{
			string fn = "run";
			executorThread = Thread.CurrentThread;
			sbyte retryState = TalvaRen.MONITOR_RETRY;
			CmonLogger.infoLog(className, fn, "Method called. Monitor = " + monParameters);
			try
			{
				testRunMgr.addMon(testRun, monParameters, null);
				if (isLPSMon)
				{
					CmonLogger.infoLog(className, fn, "Starting product monitor. Monitor Id = " + monParameters.getMonitorId() + ", Args = " + monParameters.getCmdArgs());
					bool isStarted = new LPSMonExecutor(cmonUtils, monParameters, ndcServerInfo, testRunObserver, this, agentHelper).startMonitor();
					if (!isStarted)
						CmonLogger.errorLog(className, fn, "Product monitor is not started. Monitor Id = " + monParameters.getMonitorId() + ", Args = " + monParameters.getCmdArgs());
				}
				else
				{
					retryState = runProgramMonitor();
				}
			}
			catch (ThreadAbortException)
			{
				CmonLogger.infoLog(className, fn, "Monitor thread is stopped. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
				Thread.ResetAbort();
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, fn, "Caught exception in running monitor. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID, e);
			}
			finally
			{
				finishMonitor(retryState);
			}
		}

		//Runs monitor program and puts each line of its output into data container.
		//Returns the retry state to report if the monitor ends by itself.
		private sbyte runProgramMonitor()
		{
			string fn = "runProgramMonitor";
			string command = monParameters.getMonCmdWithArgs();
			CmonLogger.infoLog(className, fn, "Starting monitor program. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + command);
			Process process = null;
			try
			{
				process = cmonUtils.startCommand(command, className);
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, fn, "Caught exception in starting monitor program. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + command, e);
			}
			if (process == null)
			{
				CmonLogger.errorLog(className, fn, "Monitor program is not started. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + command);
				return TalvaRen.MONITOR_NOT_RETRY;
			}
			lock (processLock)
			{
				monProcess = process;
			}
			if (isStopped)
			{
				killProcess();
				return TalvaRen.MONITOR_NOT_RETRY;
			}

			int numLines = 0;
			try
			{
				StreamReader outputReader = process.StandardOutput;
				Task<string> pendingLine = null;
				while (true)
				{
					if (isStopped)
					{
						CmonLogger.infoLog(className, fn, "Monitor is stopped. Monitor Id = " + monParameters.getMonitorId());
						break;
					}
					if (cmonUtils.isTestOver(testRun, partitionID) == 1)
					{
						CmonLogger.infoLog(className, fn, "Test run is over. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
						isMonOver = true;
						break;
					}
					if (pendingLine == null)
						pendingLine = outputReader.ReadLineAsync();
					if (!pendingLine.Wait(PROGRAM_OUTPUT_WAIT_INTERVAL))
						continue;
					string line = pendingLine.Result;
					pendingLine = null;
					if (line == null)
					{
						CmonLogger.infoLog(className, fn, "Monitor program has ended. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + command + ", Number of lines = " + numLines);
						break;
					}
					numLines++;
					if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
						CmonLogger.debugLog(className, fn, "Monitor Id = " + monParameters.getMonitorId() + ", Output = " + line);
					if (!sendOutput(line + "\n", false))
						CmonLogger.errorLog(className, fn, "Monitor data is not added into data container. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
				}
			}
			catch (Exception e)
			{
				if (!isStopped)
					CmonLogger.stackTraceLog(className, fn, "Caught exception in reading output of monitor program. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + command, e);
			}
			finally
			{
				killProcess();
			}
			return TalvaRen.MONITOR_RETRY;
		}

		//Sends monitor data or event.
		//Product monitor: on its own connection with NDC. Program monitor: into data container, prefixed by monitor id.
		public bool sendOutput(string data, bool isEvent)
		{
			string fn = "sendOutput";
			if (data == null || data.Length == 0)
				return false;
			if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
				CmonLogger.debugLog(className, fn, "Monitor Id = " + monParameters.getMonitorId() + ", Event = " + isEvent + ", Data = " + data);
			try
			{
				if (connMngr != null)
				{
					Connection connection = connMngr.getConnection();
					if (connection == null || !connection.isConnected())
					{
						CmonLogger.errorLog(className, fn, "Connection with NDC is not available. Monitor Id = " + monParameters.getMonitorId() + ", Socket = " + connMngr.getSocketAddress());
						return false;
					}
					lock (sendLock)
					{
						connection.sendRequest(data);
					}
					return true;
				}
				if (dataContainer == null)
				{
					CmonLogger.errorLog(className, fn, "Data container is not available. Monitor Id = " + monParameters.getMonitorId());
					return false;
				}
				byte[] dataBytes = CmonUtils.ConvertStringToByteArray(monParameters.getMonitorId() + ":" + (data.EndsWith("\n") ? data : data + "\n"));
				return dataContainer.dumpData(dataBytes, dataBytes.Length) == 0;
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, fn, "Caught exception in sending monitor output. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID, e);
				return false;
			}
		}

		//Monitor has closed itself (called by monitor on close) or is asked to stop:
		//mark it not running, close its connection with NDC and end its program
		public void endMonitorThread()
		{
			CmonLogger.infoLog(className, "endMonitorThread", "Method called. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
			isStopped = true;
			monParameters.setMonNotRunning();
			closeConnection();
			killProcess();
		}

		//Stop monitor as asked by Test Run Controller (end monitor, end test, connection switch).
		//isMonitorOver = true means monitor is over as asked by NDC, so no retry message is sent for it.
		public void stopMonitor(bool isMonitorOver)
		{
			CmonLogger.infoLog(className, "stopMonitor", "Method called. Monitor Id = " + monParameters.getMonitorId() + ", isMonitorOver = " + isMonitorOver + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
			if (isMonitorOver)
				isMonOver = true;
			endMonitorThread();
			//Product monitor runs in this executor thread and checks only for test over, so end its thread
			Thread thread = executorThread;
			if (isLPSMon && running && thread != null && thread.IsAlive && thread != Thread.CurrentThread)
			{
				try
				{
					CmonLogger.infoLog(className, "stopMonitor", "Stopping product monitor thread. Monitor Id = " + monParameters.getMonitorId());
					thread.Abort();
				}
				catch (Exception e)
				{
					CmonLogger.errorLog(className, "stopMonitor", "Error in stopping monitor thread. Monitor Id = " + monParameters.getMonitorId() + ", Error - " + e.Message);
				}
			}
		}

		//Executor thread ends: release connection/program, tell NDC if the monitor ended by itself, remove monitor from Test Run Manager
		private void finishMonitor(sbyte retryState)
		{
			string fn = "finishMonitor";
			try
			{
				closeConnection();
				killProcess();
				monParameters.setMonNotRunning();
				if (!isMonOver && cmonUtils.isTestOver(testRun, partitionID) != 1 && dataContainer != null)
				{
					string monitorRetryMsg = CmonUtils.monitorRetryMessage(retryState, monParameters.getMonitorId());
					byte[] buf = CmonUtils.ConvertStringToByteArray(monitorRetryMsg);
					int status = dataContainer.dumpData(buf, buf.Length);
					CmonLogger.infoLog(className, fn, "Monitor end message = " + monitorRetryMsg.Trim() + ", status = " + status);
				}
				testRunMgr.delMon(testRun, monParameters, null);
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, fn, "Caught exception in ending monitor. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID, e);
			}
			finally
			{
				running = false;
				CmonLogger.infoLog(className, fn, "Monitor thread is over. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
			}
		}

		private void closeConnection()
		{
			ConnectionManager connManager = connMngr;
			if (connManager == null)
				return;
			try
			{
				if (connManager.getConnection() != null && connManager.getConnection().isConnected())
				{
					CmonLogger.infoLog(className, "closeConnection", "Closing connection with NDC. Monitor Id = " + monParameters.getMonitorId() + ", Socket = " + connManager.getSocketAddress());
					connManager.closeConnection();
				}
			}
			catch (Exception e)
			{
				CmonLogger.errorLog(className, "closeConnection", "Error in closing connection. Monitor Id = " + monParameters.getMonitorId() + ", Error - " + e.Message);
			}
		}

		private void killProcess()
		{
			Process process;
			lock (processLock)
			{
				process = monProcess;
			}
			if (process == null)
				return;
			try
			{
				if (!process.HasExited)
				{
					CmonLogger.infoLog(className, "killProcess", "Ending monitor program. Monitor Id = " + monParameters.getMonitorId() + ", Command = " + monParameters.getMonCmdWithArgs());
					CmonUtils.stopProcess(process);
				}
			}
			catch (Exception e)
			{
				CmonLogger.errorLog(className, "killProcess", "Error in ending monitor program. Monitor Id = " + monParameters.getMonitorId() + ", Error - " + e.Message);
			}
		}
	}
}
