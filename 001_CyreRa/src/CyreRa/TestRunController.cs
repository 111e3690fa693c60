/*
 * Controls the monitors of one test run partition. The nested builder collects shared helpers, and
 * construction builds a data connection manager, a monitor data container and a heartbeat
 * messenger around them. monParameterList holds the monitors requested for the run, and
 * runningMonitorMap records which of them have been started: an ordinary monitor gets its own
 * MonitorExecutor thread, while a window monitor gets a null placeholder and is handed to a
 * WindowPerfMonExecutor shared by every window monitor of the same frequency. On each pass, run()
 * sends due heartbeats, reconciles the running map with the list on the progress schedule, starts
 * new monitors, sleeps and then pushes collected data to the NDC. When the test ends, it stops all
 * monitors, the data container and the data connection.
 */
using System;
using System.Collections.Concurrent;
using commonConnections.api;
using System.Collections.Generic;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using System.Linq;

namespace CyreRa
{
	//This class responsible to control monitors within Test Run
	//It mulitple responsibility to achive
	//1. Check new added monitor and configure monitor
	//2. Send data to central
	public class TestRunController
	{
		/// <summary>
		/// Passed as the first argument of every log call in this class, so log lines can be traced
		/// back here.
		/// </summary>
		private readonly string className = "TestRunController";
		private long partitionID;
		/// <summary>
		/// The "NA" default is always overwritten in init with the builder's test run name.
		/// </summary>
		private string testRun = "NA";
		/// <summary>
		/// Duplicates are decided by MonParameters equality, which addMonitor relies on through
		/// Contains. The same set instance is passed by reference to every MonitorExecutor and
		/// WindowPerfMonExecutor created here.
		/// </summary>
		private HashSet<MonParameters> monParameterList = new HashSet<MonParameters>();
	    private CmonUtils cmonUtils;
        private ServerAgentHelper agentHelper;
        private CmonConfig cmonConfig;
		/// <summary>
		/// Keyed by monitor id. The value is the thread's executor for ordinary monitors, or null
		/// for window monitors (see addWindowMon); ConcurrentDictionary accepts null values for
		/// reference types. Any key present here, null or not, makes checkAndConfigureMonitors
		/// treat that monitor as already started.
		/// </summary>
		private ConcurrentDictionary<string, MonitorExecutor> runningMonitorMap = new ConcurrentDictionary<string, MonitorExecutor>();
		/// <summary>
		/// Keyed by monitor frequency, so there is one window executor per distinct frequency, and
		/// it carries all window monitors with that frequency.
		/// </summary>
		private ConcurrentDictionary<int, WindowPerfMonExecutor> windowPerfMonExecutorMap = new ConcurrentDictionary<int, WindowPerfMonExecutor>();
		private TestRunMgr testRunMgr;
		/// <summary>
		/// Milliseconds between monitor configuration checks in run(); it also caps the loop's
		/// sleep. The builder overrides it only with a positive value.
		/// </summary>
		private long progressInterval = 10000;
		/// <summary>
		/// Set by setStopTest from outside or by run() itself; run() reads it at the top of each
		/// loop pass.
		/// </summary>
		private bool isToStopTest = false;
		private TestRunObserver testRunObserver;
		private TestHeartBeatMessanger messanger;
		private DataConnectionManager dataConnectionManager;
		public MonitorDataContainer monitorDataContainer;
		/// <summary>
		/// Zero means no check has been scheduled yet, so the first pass of run() checks at once
		/// because the current time in milliseconds is always at least 0.
		/// </summary>
		private long nextCheckMonitorConfigTime = 0;
		private NDCServerInfo ndcServerInfo;
		/// <summary>
		/// Private, so instances come only from TestRunControllerBuilder.build(). The log line
		/// reads ndcServerInfo, so the builder must have NDC server info set, otherwise this call
		/// throws a NullReferenceException.
		/// </summary>
		private TestRunController(TestRunControllerBuilder testRunControllerBuilder)
		{
			init(testRunControllerBuilder);
			CmonLogger.infoLog(className, "Constructor", "Test Run Controller("+testRun+"_"+partitionID+") initialied with NDC ["
					+ ndcServerInfo.getActiveNDCAddress() + "]");
		}
		/// <summary>
		/// Order matters: the observer must be non-null before attach is called, and the
		/// DataConnectionManager must exist before the MonitorDataContainer, which takes it as an
		/// argument.
		/// </summary>
		private void init(TestRunControllerBuilder builder)
		{
			this.testRun = builder.testRun;
			this.partitionID = builder.partitionID;
			this.cmonConfig = builder.cmonConfig;
			this.cmonUtils = builder.cmonUtils;
			this.agentHelper = builder.agentHelper;
			this.ndcServerInfo = builder.ndcServerInfo;
			// The builder field defaults to 0, so an unset interval keeps 10000; for example,
			// setProgressInterval(5000) replaces it with 5000, while -1 is ignored.
			if (builder.progressInterval > 0)
				this.progressInterval = builder.progressInterval;
			this.testRunMgr = builder.testRunMgr;
			this.testRunObserver = builder.testRunObserver;
			// Registers under the key testRun_partitionID, for example "T1_3"; run() later passes
			// the same key to testRunObserver.setStopTest.
			this.testRunObserver.attach(this,testRun+"_"+partitionID);
			this.dataConnectionManager = new DataConnectionManager(ndcServerInfo,testRunObserver,agentHelper,cmonUtils,testRun,partitionID);
			// The container's data heartbeat interval is taken from the observer, not from
			// progressInterval.
			this.monitorDataContainer = new MonitorDataContainer(dataConnectionManager,ndcServerInfo,testRun,partitionID,testRunObserver.getDataHBInterval());
			this.messanger = new TestHeartBeatMessanger(testRunMgr, testRun, partitionID);
		}

		public String getTestRun()
		{
			return this.testRun;
		}
		public long getPartitionID()
		{
			return this.partitionID;
		}
		public DataConnectionManager getDataConnectionManager()
		{
			return dataConnectionManager;
		}

		//This method is particularly useful when server agent is running on the same box as controller.
		//As in these case if controller switches to new NDC server, then LPS monitors are still pushing data to
		//previos NDC server, but controller is using new connection to report data for other monitors.
		//this method stop LPS moniters so when newly started it would use new connection created to NDC server
		public bool stopLPSMonitorsToChangeConnection()
		{
			// Locking on this serializes the method with addMonitor, checkAndConfigureMonitors and
			// checkRunningMonitorStatus. The nested delRunningMonitorFromMap call locks again,
			// which is allowed because Monitor locks are reentrant.
			lock (this)
			{
				CmonLogger.infoLog(className, "stopLPSMonitorsToChangeConnection", "method called. Test Run Controller(Test Run = "+ testRun+", Partition Id = "+ partitionID+", NDC ["+ndcServerInfo + "])");
				List<String> monIds = new List<String>();
				try
				{
					// The Keys property of ConcurrentDictionary returns a snapshot, so the
					// removals made later through delRunningMonitorFromMap do not disturb this
					// loop.
					foreach(string runningMonitorId in runningMonitorMap.Keys)
					{
						CmonLogger.infoLog(className, "stopLPSMonitorsToChangeConnection", "Monitor Id = "+runningMonitorId + " is marked to stop. Monitor Id : "+runningMonitorId);
						MonitorExecutor monitorExecutor = runningMonitorMap[runningMonitorId];
						foreach(MonParameters monParameters in monParameterList)
						{
							// Window monitors have a null executor and are skipped. A monitor is
							// stopped only when its id is in monParameterList with the
							// file-request type, and the break ends the search at the first match.
							if (monitorExecutor != null && runningMonitorId.Equals(monParameters.getMonitorId()) && monParameters.getType().Equals(Server.STR_CM_GET_FILE_REQ))
							{
								monIds.Add(runningMonitorId);
								monitorExecutor.stopMonitor(true);
								break;
							}
						}
					}
					CmonLogger.infoLog(className, "stopLPSMonitorsToChangeConnection", "Test Run = " + testRun + ", Partition Id = " + partitionID + "NDC["+ ndcServerInfo
							+ "], Stopping LPS monitor due to connection switch : " + monIds);
					// Removal from the map is deferred until all matched monitors have been
					// stopped. The method returns true even when nothing matched and false only
					// when an exception was caught.
					if (monIds.Count > 0)
					{
						CmonLogger.infoLog(className, "stopLPSMonitorsToChangeConnection", "Test Run = " + testRun + ", Partition Id = " + partitionID + "NDC[" + ndcServerInfo
								+ "], Stopping LPS monitor due to connection switch : " + monIds);
						foreach(String monId in monIds)
						{
							delRunningMonitorFromMap(monId);
						}
					}
					else
					{
						CmonLogger.infoLog(className, "stopLPSMonitorsToChangeConnection", "No LPS monitor are running in Test Run " +testRun + ", Partition Id = "+partitionID);
					}
					return true;
				}
				catch(Exception e)
				{
					CmonLogger.stackTraceLog(className, "stopLPSMonitorsToChangeConnection", "Exception in stopping LPS monitor ",e);
					return false;
				}
			}
		}


		public void addMonitor(MonParameters monParameters)
		{
			lock (this)
			{
				
				try
				{
					CmonLogger.infoLog(className, "addMonitor", "method called. Test Run = "+ testRun +", Partition id = "+ partitionID + ", NDC = ["+ndcServerInfo.getActiveNDCAddress()+"], Monitor = "+monParameters);
					// Stale or unlisted entries are pruned before the new entry is added. This
					// call only lists the monitor; the next configuration pass of run() starts it.
					checkRunningMonitorStatus();
					// An entry equal to an existing one is ignored, so the instance already in the
					// set is kept.
					if (!monParameterList.Contains(monParameters))
					{
						CmonLogger.infoLog(className, "addMonitor", "Test Run = "+ testRun +", Partition id = "+ partitionID + ", Adding MonID ["+monParameters.getMonitorId()+"] in monParameterList.");
						monParameterList.Add(monParameters);
					}
					else
					{
						CmonLogger.infoLog(className, "addMonitor", "Test Run = "+ testRun +", Partition id = "+ partitionID + ", MonID - "+monParameters.getMonitorId()+" already exists so, ignoring");
					}
					CmonLogger.infoLog(className, "addMonitor", "Current list of monitors = "+monParameterList.Count +", Test Run = "+ testRun +", Partition id = "+ partitionID + ", NDC = ["+ndcServerInfo.getActiveNDCAddress()+"]");
				}
				catch (Exception e)
				{
					CmonLogger.stackTraceLog(className, "addMonitor", "caught exception in addMonitor", e);
				}
				
			}
		}
		//This method is to mark to end of test
		public void setStopTest()
		{
		    CmonLogger.infoLog(className, "setStopTest", "method called. Test Run = " + testRun + ", NDC = " + ndcServerInfo.getActiveNDCAddress());
		    // Only sets the flag. The actual shutdown happens on run()'s next loop pass, which can
		    // be up to one sleep interval later.
		    isToStopTest = true;
		}
		//This method is called when monitor has to stop. this method will call appropriate method of monitor executer to stop
		//monitor. once monitor has been closed it will return true else flase
		public bool stopMonitor(string monitorId)
		{
			CmonLogger.infoLog(className, "stopMonitor", "method called. Monitor Id : "+monitorId);
			try
			{
				// Finds the listed entry whose id matches; an id absent from the list falls
				// through to the final log and still returns true.
				foreach (MonParameters monParameters in monParameterList)
				{
					if (monitorId.Equals(monParameters.getMonitorId()))
					{
						runningMonitorMap.TryGetValue(monitorId, out MonitorExecutor monitorExecutor);
						// A missing or null executor means a window monitor, so the id is removed
						// from the window executor for that monitor's frequency instead.
						if (monitorExecutor == null)
						{
							WindowPerfMonExecutor winMonExec = null;
							if (windowPerfMonExecutorMap != null && windowPerfMonExecutorMap.TryGetValue(monParameters.getFrequency(), out winMonExec) && winMonExec != null)
								winMonExec.delMonByMonIds(monitorId);
						}
						else
								monitorExecutor.stopMonitor(true);
						
						// Entries are dropped from both collections only when the monitor reports
						// it is no longer running after the stop request. Otherwise, the loop goes
						// on and the method still ends by returning true, so true does not prove
						// the monitor has stopped; false is returned only on an exception.
						if (!monParameters.isMonRunning())
						{
							delRunningMonitorFromMap(monitorId);
							monParameterList.Remove(monParameters);
							CmonLogger.infoLog(className, "stopMonitor", "Monitor Id = "+monitorId+" is marked to stop. Monitor : "+monParameters);
							return true;
						}
					}
				}
				CmonLogger.infoLog(className, "stopMonitor", "Monitor Id = "+monitorId+" is not found in  monParameterList so, ignoring");
				return true;
			}
			catch(Exception e)
			{
				CmonLogger.stackTraceLog(className, "stopMonitor", "Caught exception in stop monitor [" + monitorId + "]",e);
				return false;
			}
		}
		public void stopAllMonitors()
		{
			CmonLogger.infoLog(className, "stopAllMonitors", "method called. Test Run Controller(Test Run = "+ testRun+", Partition Id = "+ partitionID+", NDC ["+ndcServerInfo.getActiveNDCAddress()+"])");
			// Stops every ordinary executor and ends the window executor thread for its frequency.
			// The second loop then ends every window executor, including those whose frequency no
			// ordinary monitor shares.
			foreach (string runningMonitorId in runningMonitorMap.Keys)
			{
				MonitorExecutor monitorExecutor = runningMonitorMap[runningMonitorId];
				WindowPerfMonExecutor winMonExec = null;

				if (monitorExecutor != null)
				{
					monitorExecutor.stopMonitor(true);
					if (windowPerfMonExecutorMap != null && windowPerfMonExecutorMap.TryGetValue(monitorExecutor.getMonParameters().getFrequency(), out winMonExec))
					{
						if (winMonExec != null)
							winMonExec.endMonitorThread();
					}
				}
			}
			foreach (WindowPerfMonExecutor winExec in windowPerfMonExecutorMap.Values)
			{
				if (winExec != null)
					winExec.endMonitorThread();
			}
			// All three collections are emptied. A later checkAndConfigureMonitors call would find
			// nothing to start until addMonitor lists monitors again.
			windowPerfMonExecutorMap.Clear();
			runningMonitorMap.Clear();
			CmonLogger.infoLog(className, "stopAllMonitors", "Removing all monitor from monitor list : "+monParameterList);
			monParameterList.Clear();
		}
		public bool delRunningMonitorFromMap(string monitorId)
		{
			lock (this)
			{
				CmonLogger.infoLog(className, "delRunningMonitorFromMap", "Removing monitor (" + monitorId + " ) from Running Map : "
						+ runningMonitorMap);
				// This only removes the map entry; it does not stop the executor, so callers stop
				// the monitor first. It returns true only if an entry existed.
				if (runningMonitorMap.ContainsKey(monitorId))
				{
					MonitorExecutor removedMonExec;
					runningMonitorMap.TryRemove(monitorId, out removedMonExec);
					CmonLogger.infoLog(className, "delRunningMonitorFromMap", "Monitor is removed form running monitor map. Running Monitor Map: " + runningMonitorMap);
					return true;
				}
				CmonLogger.infoLog(className, "delRunningMonitorFromMap", "Monitor is not exist in running monitor map. Running Monitor Map: " + runningMonitorMap);
				return false;
			}
		}

		//This method is used to configure monitor based on moniter you get
		//This method check each monitor in monitorParameter list
		//if monitors is already running for monitor id, it ignore it.
		//based on type of monitor it create new object.
		//monitor are created in different thread
		public virtual void checkAndConfigureMonitors()
		{
			lock (this)
			{
				if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.infoLog(className, "checkAndConfigureMonitors", "Number of monitors "+monParameterList.Count +". Test Run = "+ testRun +", Partition Id = "+ partitionID + ", NDC = ["+ndcServerInfo+"]");
				}
				foreach(MonParameters monParameters in monParameterList)
				{
					// Any id already in the running map, including window monitors with null
					// placeholders, is skipped, so each listed monitor is started at most once
					// while its entry remains.
					if (!runningMonitorMap.ContainsKey(monParameters.getMonitorId()))
					{
						// Both indexes are plain substring searches in the full command line; -1
						// means the text is absent.
						int cmScriptIndex = monParameters.getMonCmdWithArgs().IndexOf("GartaRixCScript");
						int threadBasedMonIndex = monParameters.getMonCmdWithArgs().IndexOf("java");
						CmonLogger.infoLog(className, "checkAndConfigureMonitors", "index of GartaRixCScript = "+cmScriptIndex+", Mon parameters = "+ monParameters.getMonCmdWithArgs());
						CmonLogger.infoLog(className, "checkAndConfigureMonitors", "index of threadBasedMon = "+threadBasedMonIndex+", Mon parameters = "+ monParameters.getMonCmdWithArgs());
						// Because && binds tighter than ||, the script marker alone selects the
						// window path, while "java" selects it only when the type is neither
						// cm_get_file_req nor cm_get_csv_req. For example, a "java ..." command of
						// type cm_get_file_req takes the else branch and gets its own
						// MonitorExecutor thread.
						if (cmScriptIndex > -1 || threadBasedMonIndex > -1  && !monParameters.getType().Equals("cm_get_file_req") && !monParameters.getType().Equals("cm_get_csv_req"))
						{
							// The window path registers the monitor with the test run manager and
							// then attaches it to the shared executor for its frequency.
							this.testRunMgr.addMon(monParameters.getTestRun(), monParameters, null);
							addWindowMon(monParameters);						
						}
						else
						{
							MonitorExecutor me = new MonitorExecutor(monParameters, cmonConfig, cmonUtils,
									monitorDataContainer, testRunMgr, ndcServerInfo, monParameterList,
									testRunObserver, this.agentHelper);
							Thread monitorExecutor = new Thread(me.run);
							// The map entry is added before the thread starts, so once this pass
							// releases the lock, other passes already see the monitor as started.
							runningMonitorMap.TryAdd(monParameters.getMonitorId(), me);
							CmonLogger.infoLog(className, "checkAndConfigureMonitors", "Starting Monitor = " + monParameters.getMonitorId()
									+ ", Test Run = " + testRun + ", Partition Id = " + partitionID + ", NDC [" + ndcServerInfo + "]");
							monitorExecutor.Start();
						}

					}
					else
					{
						if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
						{
							CmonLogger.infoLog(className, "checkAndConfigureMonitors", "Monitor Id = "+monParameters.getMonitorId()+" is already running. Monitor : "+monParameters);
						}
					}
				}
			}
		}

		//This method iterate through the running monitor map and 
		//if monitor Id is not available in monParameterList, it that monitor which mean it has removed from server
	    private void checkRunningMonitorStatus()
	    {
            lock (this)
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.infoLog(className, "checkRunningMonitorStatus", "method called. Test Run = " + testRun + ", Partition ID = " + partitionID
                        + ", NDC [" + ndcServerInfo + "]");
                }
                try
                {
                    // Works on a snapshot of the keys, so entries removed by stopMonitor or
                    // delRunningMonitorFromMap during the loop do not break the iteration.
                    foreach (string monitorId in runningMonitorMap.Keys)
                    {
                        MonitorExecutor monitor = runningMonitorMap[monitorId];
                        // A null value marks a window monitor. Its frequency is looked up in
                        // monParameterList, and curFreq stays -1 if the id is no longer listed.
                        if (runningMonitorMap[monitorId] == null)
                        {
                            CmonLogger.infoLog(className, "checkRunningMonitorStatus", "Window perf mon exector monitor for monitor = " + monitorId);
                            WindowPerfMonExecutor curExecutor = null;
                            int curFreq = -1;
                            foreach (MonParameters param in monParameterList)
                            {
                                if (param.getMonitorId().Equals(monitorId))
                                {
                                    curFreq = param.getFrequency();
                                    break;
                                }
                            }
                            if (windowPerfMonExecutorMap != null && windowPerfMonExecutorMap.TryGetValue(curFreq, out curExecutor) && curExecutor != null)
                            {
                                // A window monitor that is still running is left alone. One that
                                // is not running falls through to the else branch below, where
                                // stopMonitor removes it.
                                if (curExecutor.isMonRunning(monitorId))
                                    continue;
                                else
                                    CmonLogger.infoLog(className, "checkRunningMonitorStatus", "Window perf mon exector monitor for monitor [" + monitorId + "] is not running so, going to remove the entry from runningMonitorMap");
                            }
                        }
                        // An ordinary monitor that is still running but no longer listed (removed
                        // on the server side) is stopped and its map entry dropped. One that is
                        // still listed is kept.
                        if (monitor != null && monitor.isRunning())
                        {
                            bool isMonitorFound = false;
                            foreach (MonParameters monParameters in monParameterList)
                            {
                                if (monParameters.getMonitorId().Equals(monitorId))
                                {
                                    isMonitorFound = true;
                                    break;
                                }
                            }
                            if (!isMonitorFound)
                            {
                                CmonLogger.infoLog(className, "checkRunningMonitorStatus", "Monitor(Monitor Id = " + monitorId + ", Test Run = " + testRun + ", Partition Id = "
                                    + partitionID + ", NDC [" + ndcServerInfo + "] ) is not available into monitor list, it need to be stop");
                                monitor.stopMonitor(true);
                                delRunningMonitorFromMap(monitorId);
                            }
                            else
                            {
                                CmonLogger.infoLog(className, "checkRunningMonitorStatus", "Monitor(Monitor Id = " + monitorId + ", Test Run = " + testRun + ", Partition Id = "
                                    + partitionID + ", NDC [" + ndcServerInfo + "] is already running");
                            }
                        }
                        else
                        {
                            CmonLogger.infoLog(className, "checkRunningMonitorStatus", "Monitor(Monitor Id = " + monitorId + ", Test Run = " + testRun + ", Partition Id = "
                                    + partitionID + ", NDC [" + ndcServerInfo + "] ) is not running, Removing from running monitor map");
                            // Covers ordinary monitors whose thread has finished and window
                            // monitors found not running. stopMonitor drops their entries only if
                            // they report they are not running.
                            stopMonitor(monitorId);
                        }
                    }
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "checkRunningMonitorStatus", "caught exception in checking running monitors(Test Run =  "
                        + testRun + ", Partition ID = " + partitionID + ", NDC " + ndcServerInfo + ")", e);
                }
            }
	    }

	    public void addWindowMon(MonParameters monParameters)
	    {
	        CmonLogger.infoLog(className, "addWindowMon", "Adding monitor for Mon ID = " + monParameters.getMonitorId());

	        WindowPerfMonExecutor windowPerfMonExecutor = null;
            // The first window monitor of a frequency creates the executor from its own
            // parameters, names the thread after its test run and partition, and starts it. Later
            // monitors with that frequency are only added to the existing executor.
            windowPerfMonExecutorMap.TryGetValue(monParameters.getFrequency(), out windowPerfMonExecutor);
            if (windowPerfMonExecutor == null)
            {
                CmonLogger.infoLog(className, "addWindowMon", "Creating object of WindowPerfMonExecutor and start thread.");
                windowPerfMonExecutor = new WindowPerfMonExecutor(monParameters, cmonConfig, cmonUtils, monitorDataContainer, testRunMgr, ndcServerInfo, monParameterList, testRunObserver.getCmonHost());
                Thread windowPerfMonExec = new Thread(windowPerfMonExecutor.run);
                windowPerfMonExecutor.setWindowExecutorThread(windowPerfMonExec);
                windowPerfMonExecutor.getWindowExecutorThread().Name = "WindowMon - " + monParameters.getTestRun() + "_" + monParameters.getMonPartitionID();
                windowPerfMonExecutor.getWindowExecutorThread().Start();
                windowPerfMonExecutorMap.TryAdd(monParameters.getFrequency(), windowPerfMonExecutor);
            }
            windowPerfMonExecutor.addWinMon(monParameters, null);
            // The null placeholder marks the monitor as started, so checkAndConfigureMonitors does
            // not hand it over again.
            runningMonitorMap.TryAdd(monParameters.getMonitorId(), null);
	    }

	    //This method is an entry point for Test controller. This method send start test message to central, checks the monitor configuration
	    //and keep monitor data within interval. If test is over, this method will end automatically and all monitor will be stopped
		public void run()
		{
			CmonLogger.infoLog(className, "run", "method called");
			try
			{
				// The start message is sent once, before the loop; any exception after this point
				// reaches the catch block, which sends the end message.
				messanger.sendStartTestMessage();
				CmonLogger.infoLog(className, "run", "Data Sample Interval = " + testRunObserver.getDataSampleInterval() 
								+ ", HearBeat Interval = " + messanger.HeartBeatInterval + ", Progress Interval = " + progressInterval);
				// The loop sleeps for the smaller of progressInterval and the heartbeat interval.
				// For example, progress 10000 and heartbeat 5000 give 5000 ms, so heartbeats are
				// not delayed by the longer configuration schedule.
				long sleepInterval = progressInterval;

				if (sleepInterval > messanger.HeartBeatInterval)
					sleepInterval = messanger.HeartBeatInterval;
				// The loop is left only by a break in one of the two stop branches or by an
				// exception.
				while (true)
				{
					//Check End Test condition. Then send end test message to central, stop all monitor and test process
					if (isToStopTest)
					{
						// This branch, reached through setStopTest or through the printMetrics
						// path below, does not call testRunObserver.setStopTest, unlike the other
						// two end paths.
						messanger.sendEndTestRunMessage();
						CmonLogger.infoLog(className, "run", "Mark stop all running monitor or exiting Test Run Controller(Test Run = "
								+ testRun + ", Partition Id = " + partitionID + ", NDC [" + ndcServerInfo + "])");
						stopAllMonitors();
						monitorDataContainer.stopMonitorDataContainer();
						if (dataConnectionManager.getConnection() != null && dataConnectionManager.getConnection().isConnected())
						{
							CmonLogger.infoLog(className, "run", "Test Run("+testRun+", Partition Id ="+partitionID+") are over, hence closing data connection");
							dataConnectionManager.getConnection().closeConnection();
						}
						break;
					}
					else if (cmonUtils.isTestOver(testRun, partitionID) == 1)//Check from central, if test is marked over
					{
						CmonLogger.infoLog(className, "run", "Test run("+testRun+"_"+partitionID+") is over.");
						isToStopTest = true;
						messanger.sendEndTestRunMessage();
						CmonLogger.infoLog(className, "run", "Mark stop all running monitor or exiting Test Run Controller(Test Run = "
								+ testRun + ", Partition Id = " + partitionID + ", NDC [" + ndcServerInfo + "])");
						stopAllMonitors();
						monitorDataContainer.stopMonitorDataContainer();
						testRunObserver.setStopTest(testRun+"_"+partitionID);
						if (dataConnectionManager.getConnection() != null && dataConnectionManager.getConnection().isConnected())
						{
							CmonLogger.infoLog(className, "run", "Test Run("+testRun+", Partition Id ="+partitionID+") are over, hence closing data connection");
							dataConnectionManager.getConnection().closeConnection();
						}
						break;
					}
					else
					{
						//Check for if HB needs to be sent.
						if (CmonUtils.getCurrentMilliSeconds() >= messanger.NextHeartBeatInterval)
						{
							messanger.sendHeatBeatMessage();
						}
						// The due time comes from calculateNextCheckConfigTime, so reconciling
						// first and configuring second lets a monitor removed from the list be
						// stopped before new ones start.
						if (CmonUtils.getCurrentMilliSeconds() >= nextCheckMonitorConfigTime)
						{
							//Check for mointors which has been stopped and
							//stop it and remove from process list
							checkRunningMonitorStatus();
							//Check for time to time and call config, by doing this we can add new monitors to config wthiout having to schdule test
							checkAndConfigureMonitors();
							calculateNextCheckConfigTime();
						}
						//Check for data sample and print them
						CmonLogger.debugLog(className, "run", "Test Controller is sleeping for "+sleepInterval +" ms.");
						// The long value is cast to int for Thread.Sleep; the data push follows
						// the sleep, so each pass sends what was collected during that wait.
						Thread.Sleep((int)sleepInterval);
						// There is no break here. The next pass sees isToStopTest set and enters
						// the first branch, which sends the end message and runs the stop steps
						// again before the loop exits.
						if (!printMetrics())
						{
							CmonLogger.infoLog(className, "run", "Connection is closed from NDC, marking Test run("+testRun+"_"+partitionID+") is over");
							isToStopTest = true;
							messanger.sendEndTestRunMessage();
							CmonLogger.infoLog(className, "run", "Mark stop all running monitor or exiting Test Run Controller(Test Run = "
								+ testRun + ", Partition Id = " + partitionID + ", NDC [" + ndcServerInfo + "])");
							stopAllMonitors();
							monitorDataContainer.stopMonitorDataContainer();
							testRunObserver.setStopTest(testRun+"_"+partitionID);
							if (dataConnectionManager.getConnection() != null)
							{
								if (dataConnectionManager.getConnection().isConnected())
								{
									CmonLogger.infoLog(className, "run", "Test Run("+testRun+", Partition Id ="+partitionID+") are over, hence closing data connection");
									dataConnectionManager.getConnection().closeConnection();
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// On an exception, the end message is sent and monitors are stopped, but the data
				// container is not stopped and the observer is not told. The connection close has
				// its own try so that a failure there is only logged.
				CmonLogger.stackTraceLog(className, "run", "Caught exeption in processing Test Run = "+testRun+", Partition ID = "+partitionID+", NDC ["+ndcServerInfo+"]",e);
				messanger.sendEndTestRunMessage();
				stopAllMonitors();
				
				if (dataConnectionManager.getConnection() != null && dataConnectionManager.getConnection().isConnected())
							{
								CmonLogger.infoLog(className, "run", "Test Run("+testRun+", Partition Id ="+partitionID+") are over, hence closing data connection");
								try
								{
									dataConnectionManager.getConnection().closeConnection();
								}
								catch (Exception innerException)
								{
									CmonLogger.stackTraceLog(className, "run", "Caught exception in closing data connection for Test Run("+testRun+", Partition Id ="+partitionID+").", innerException);
								}
							}
			}
		}
		public void calculateNextCheckConfigTime()
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "calculateNextCheckConfigTime", "method called, Test Run = "+ testRun +", Partition Id = "+ partitionID);
			}
			// The first call anchors the schedule on the current time; later calls add the
			// interval to the previous target, so loop delays do not shift it. For example, with
			// now = 1000000 and an interval of 10000, the targets are 1010000 and then 1020000,
			// even if the check ran at 1013000. If the loop falls several intervals behind, a
			// check runs on each pass until it catches up.
			if (nextCheckMonitorConfigTime == 0)
				nextCheckMonitorConfigTime = CmonUtils.getCurrentMilliSeconds() + progressInterval;
			else
				nextCheckMonitorConfigTime += progressInterval;
			if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "calculateNextCheckConfigTime", "Next hearbeat will be sent on "+CmonUtils.getDateFromMilliseconds(nextCheckMonitorConfigTime) +", Test Run = "+testRun+", Parition Id = "+partitionID);
			}
		}
		public bool printMetrics()
		{
			try
			{
				// The container's response decides whether the test continues: FAIL is treated as
				// a failed send that keeps the test running, TEST_NOT_RUNNING returns false, and
				// any other value counts as sent.
				int response = monitorDataContainer.sendDataToNDC();
				if (response == Constants.FAIL)
				{
					CmonLogger.errorLog(className, "printMetrics", "Montior metrics has not to send to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID);
					return true;
				}
				else if (response == Constants.TEST_NOT_RUNNING)
				{
					CmonLogger.errorLog(className, "printMetrics", "Montior metrics has not to send to NDC as test is not running [" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID);
					return false;
				}
				else
				{
					if(CmonLogger.debugLevel >= CmonLogger.INFO)
						CmonLogger.infoLog(className, "printMetrics", "Monitor metrics has been sent to  NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID);
					return true;
				}
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "printMetrics", "Caught exception to send monitor metrics to NDC [" + ndcServerInfo.getActiveNDCAddress()+ "], Test Run = " + testRun + ", Partition Id = " + partitionID, e);
				// A caught exception also returns false, so run() treats it like a closed NDC
				// connection and ends the test.
				return false;
			}
		}

		//Builder class of Test run controller
		public class TestRunControllerBuilder
		{
			/// <summary>
			/// Public fields that init reads directly, so values set here without a setter are also
			/// picked up.
			/// </summary>
			public long partitionID;
			public CmonUtils cmonUtils;
			public CmonConfig cmonConfig;
			public TestRunMgr testRunMgr;
			public long progressInterval;
			public TestRunController testRunController;
			public TestRunObserver testRunObserver;
			public NDCServerInfo ndcServerInfo;
			public ServerAgentHelper agentHelper; 
			public string testRun = "NA";
			
			/// <summary>
			/// The constructor takes the values that identify the run and the observer that init
			/// attaches to, and init requires that observer to be non-null.
			/// </summary>
			public TestRunControllerBuilder(string testRun, long partitionId, TestRunObserver testRunObserver)
			{
				this.testRunObserver = testRunObserver;
				this.testRun = testRun;
				this.partitionID = partitionId;
			}
			public TestRunControllerBuilder setNDCServerInfo(NDCServerInfo ndcServerInfo)
			{
				// setNDCServerInfo and setServerInfo both write the same field; the last call
				// before build wins.
				this.ndcServerInfo = ndcServerInfo;
				return this;
			}
			public TestRunControllerBuilder setProgressInterval(long progressInterval)
			{
				this.progressInterval = progressInterval;
				return this;
			}
		    public TestRunControllerBuilder setAgentHelper(ServerAgentHelper agentHelper)
		    {
		        this.agentHelper = agentHelper;
		        return this;
		    }
		    public TestRunControllerBuilder setServerInfo(NDCServerInfo serverInfo)
		    {
		        ndcServerInfo = serverInfo;
		        return this;
		    }
		    public TestRunControllerBuilder setCmonUtils(CmonUtils cmonUtils)
			{
				this.cmonUtils = cmonUtils;
				return this;
			}
			public TestRunControllerBuilder setCmonConfig(CmonConfig cmonConfig)
			{
				this.cmonConfig = cmonConfig;
				return this;
			}
			public TestRunControllerBuilder setTestRunMgr(TestRunMgr testRunMgr)
			{
				this.testRunMgr = testRunMgr;
				return this;
			}
			public TestRunControllerBuilder setCmonLog()
			{
				// Returns the builder unchanged, because no logging setting is stored.
				return this;
			}
			public TestRunController build()
			{

				// NDC server info must be set before this call, since the controller constructor
				// logs the active NDC address.
				return new TestRunController(this);
			}
			public string getTestRun()
			{
				return this.testRun;
			}
			public void setTestRun(string testRun)
			{
				this.testRun = testRun;
			}
		}
	}
}
