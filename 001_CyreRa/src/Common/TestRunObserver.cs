/*
 * Keeps a thread-safe map from test run key to TestRunController for one NDC server and drives
 * those controllers from NDC messages. attach registers a controller, and updateTestRunningInfo,
 * setStopTest and notifyAllObservers stop controllers and remove them from the map. endMonitor and
 * updateMonitorList forward per-monitor work to the controller found by key.
 * checkAndSwitchConnection compares each run's data connection with the active control connection,
 * closes mismatched ones, stops their LPS monitors and folds the outcomes into one status byte.
 * Retry, heartbeat and sample intervals and the host name come from the helper or the server info.
 */
namespace CyreRa {
    using System;
    using ConcurrentMap = System.Collections.Concurrent.ConcurrentDictionary<string, CyreRa.TestRunController>;
    public class TestRunObserver {

        private string className = typeof(TestRunObserver).Name;
        /// <summary>
        /// Keyed by the test run key carried in the messages; ConcurrentDictionary lets the loops
        /// below remove entries while enumerating without throwing.
        /// </summary>
        private ConcurrentMap runningTestRunMap = new ConcurrentMap();
        private ServerAgentHelper helper;
        private NDCServerInfo ndcServerInfo;
		/// <summary>
		/// Private status bytes; checkAndSwitchConnection starts from NO_ACKNOWLEGDE (-1) and also
		/// returns it on exception, and otherwise returns ServerAgentStatus values.
		/// </summary>
		private sbyte ACKNOWLEGED_FOR_CLOSE = 1;
        private sbyte NO_RUNNING_TEST;
        private sbyte NO_ACKNOWLEGDE = -1;
		
		public TestRunObserver(NDCServerInfo ndcServerInfo, ServerAgentHelper helper) {
			this.ndcServerInfo = ndcServerInfo;
            this.helper = helper;
        }
        
        /// <summary>
        /// Uses the NDC retry policy interval whenever the server info lists at least one server,
        /// and otherwise falls back to the helper's interval.
        /// </summary>
        public long getConnectionRetryInterval() {
        	if (ndcServerInfo.getServerInfoList().Count > 0) {
        		return ndcServerInfo.getNDCRetryPolicy().getTimeInterval();
        	}
			return helper.getConnectionRetryInterval();
        }

		public long getDataHBInterval() {
        	return helper.getDataConnHBInterval();
        }
        
        public long getDataSampleInterval() {
        	return helper.getDataSampleInterval();
        }
	        	
		/// <summary>
		/// Reconciles the map with the test runs the NDC reports as running, so each tracked key
		/// absent from that list is stopped and removed. For example, map {A, B} with list [A]
		/// stops and removes B. Returns false only when an exception is caught.
		/// </summary>
		public virtual bool updateTestRunningInfo(RunningTestInfoMessage infoMessage) {
			try {
		        CmonLogger.infoLog(className, "updateTestRunningInfo", "Running Test Run Info Message = " + infoMessage);
				System.Collections.Generic.List<string> testRunList =  infoMessage.getRunningTestList();
				// An empty report leaves every controller running and still returns true.
				if (testRunList.Count <= 0) {
		            if (CmonLogger.debugLevel >= CmonLogger.DEBUG )
						CmonLogger.infoLog(className, "updateTestRunningInfo", "testRunList count is - " + testRunList.Count);
					return true;
				}
                foreach (System.Collections.Generic.KeyValuePair<string, TestRunController> p in runningTestRunMap)
                {
                    string key = p.Key;
                    if (!testRunList.Contains(key))
                    {
                        CmonLogger.infoLog(className, "updateTestRunningInfo", "Test (" + key + " is not running at NDC[" + ndcServerInfo.ToString() + "]. Marking as Test Run Over");
                        TestRunController controller = runningTestRunMap[key];
                        controller.setStopTest();
                        runningTestRunMap.TryRemove(key, out controller);
                    }
                    else
                    {
                        CmonLogger.infoLog(className, "updateTestRunningInfo", "Test Run (" + key + ") is running at NDC[" + ndcServerInfo.ToString() + "].");
                    }
                }
			} catch (Exception ex) {
				CmonLogger.stackTraceLog(className, "updateTestRunningInfo", "caught exception in updating test running information", ex);
				return false;
			}
			return true;
		}

		public virtual string getCmonHost() {
			string mlgHost = helper.getServerName();
			// Falls back to the helper's host lookup only when the configured server name is the
			// empty string.
			if (mlgHost.Equals("")) {
				mlgHost = helper.GetHostName("HOST");
			}
			return mlgHost;
		}

		/// <summary>
		/// Stops every tracked test run and empties the map.
		/// </summary>
		public virtual void setStopTest() {
			notifyAllObservers();
		}

		/// <summary>
		/// An end-all message stops every monitor of the run, and any other message stops only the
		/// named monitor ID. A key not in the map makes the indexer throw, which the catch turns
		/// into false.
		/// </summary>
		public virtual bool endMonitor(NDCEndMonitorMessage endMonitorMessage) {
			CmonLogger.infoLog(className, "endMonitor", "End Monitor message received for Test Run [ Test Run = " + endMonitorMessage.getTestRun() + ", Partition Id = " + endMonitorMessage.getPartitionId() + "] from NDC = " + endMonitorMessage.getNDCAddress() + ", End Monitor ID  : " + endMonitorMessage.getMonitorID());
			try {
				TestRunController testRunController =  runningTestRunMap[endMonitorMessage.getTestRunKey()];
				if (endMonitorMessage.isAllEndMonitor()) {
					testRunController.stopAllMonitors();
				} else {
					testRunController.stopMonitor(endMonitorMessage.getMonitorID());
					CmonLogger.infoLog(className, "endMonitor", "Marking stop monitor flag for monitor Id = " + endMonitorMessage.getMonitorID() + "Test Run [ Test Run = " + endMonitorMessage.getTestRun() + ", Partition Id = " + endMonitorMessage.getPartitionId() + "] from NDC = " + endMonitorMessage.getNDCAddress());
				}
				return true;
			} catch (Exception ex) {
				CmonLogger.stackTraceLog(className, "endMonitor", "Caught exception in marking end monitor for Test =" + endMonitorMessage.getTestRun() + ", Partition ID = " + endMonitorMessage.getPartitionId() + "NDC [" + endMonitorMessage.getNDCAddress() + "].", ex);
				return false;
			}
		}

		public virtual bool updateMonitorList(NDCMonitorConfigMessage configMessage) {
			// The controller must already be attached: this lookup sits outside the try, so a
			// missing key throws to the caller instead of returning false.
			TestRunController testRunController =  runningTestRunMap[configMessage.getTestRunKey()] ;
			try {

				foreach (MonParameters monParameters in configMessage.getMonitorList()) {
					// Monitors whose test run is "NA" are skipped; every other one is added to the
					// controller.
					if (! monParameters.getTestRun().Equals("NA")) {
						testRunController.addMonitor(monParameters);
						CmonLogger.infoLog(className, "updateMonitorList", "Monitor received from NDC [ " + ndcServerInfo.ToString() + "] Test Run (" + configMessage.getTestRunKey() + "), Monitor = " + monParameters + ", Monitor pushed into Test Run");
					}
				}
				return true;
			} catch (Exception ex) {
				CmonLogger.stackTraceLog(className, "endMonitor", "Caught exception in add monitor for Test =" + configMessage.getTestRun() + ", Partition ID = " + configMessage.getPartitionId() + "NDC [" + configMessage.getNDCAddress() + "].", ex);
				return false;
			}
		}

		public virtual string printRunningTestMap() {
			return (runningTestRunMap.ToString());
		}

		public virtual bool isTestControllerExist(string testRunKey) {
			bool flag =  runningTestRunMap.ContainsKey(testRunKey);
			CmonLogger.infoLog(className, "isTestControllerExist", "Running Test List = " + runningTestRunMap.Keys + ", Checking for Test = " + testRunKey + ", Status = " + flag);
			return flag;
		}

		/*
		*  this function returns the partition of testrun if the testrun with different partition key exists 
		*/
		public string isTRExistsWithDiffPartition(string testRun, string partition)
        {
            string methodName = "isTRExistsWithDiffPartition";
            string diffPartition = null;
            try
            {
                CmonLogger.infoLog(className, "isTRExistsWithDiffPartition", "partition - " + partition + " TR- " + testRun + " runningTestRunMap " + runningTestRunMap.Count);
                // Splits each key on '_' into a test run part and a partition part, and stops at
                // the first key whose first part equals the trimmed test run. With key T1_2, test
                // run T1 and partition 3 the result is "2", while partition 2 gives null. The
                // result is also null when no key matches or an exception is caught.
                foreach (System.Collections.Generic.KeyValuePair<string, TestRunController> p in runningTestRunMap)
                {
                    string[] trArr = p.Key.Split('_');
                    CmonLogger.infoLog(className, "isTRExistsWithDiffPartition", "trArr[0] = " + trArr[0] + ", trArr[1] - " + trArr[1]);

                    if (trArr[0].Equals(testRun.Trim()))
                    {
                        if (!trArr[1].Equals(partition.Trim()))
                        {
                            CmonLogger.infoLog(className, methodName, "Test [" + testRun + "] with Partition [" + partition + "] does not exists in runningTestRunMap. Key exists with partition [" + trArr[1] + "]");
                            diffPartition = trArr[1];
                            break;
                        }
                        else
                        {
                            CmonLogger.infoLog(className, methodName, "Test [" + testRun + "] with Partition [" + partition + "] exists in runningTestRunMap");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CmonLogger.errorLog(className, methodName, "Exception - " + ex);
            }
            return diffPartition;
        }

		/// <summary>
		/// Stops and removes one run; when the key is not tracked it changes nothing and returns
		/// false.
		/// </summary>
		public virtual bool setStopTest(string testRunKey) {
	        CmonLogger.infoLog(className, "setStopTest", "Test [" + testRunKey);
			
			if (runningTestRunMap.ContainsKey(testRunKey)) {
                TestRunController testRunController = runningTestRunMap[testRunKey];
                testRunController.setStopTest();
                runningTestRunMap.TryRemove(testRunKey, out testRunController);
				return true;
			}
	        return false;
		}

		/// <summary>
		/// Returns NO_RUNNING_TEST for an empty map; otherwise ACKNOWLEGED_FOR_CLOSE, once set,
		/// outranks ALREADY_CONNECTED. For example, if run A sits on the active NDC and run B
		/// elsewhere, A gives ALREADY_CONNECTED and B closes its link and raises the status to
		/// ACKNOWLEGED_FOR_CLOSE. In the reverse order A cannot lower it back. If every run lacks a
		/// data manager, the result stays NO_ACKNOWLEGDE.
		/// </summary>
		public sbyte checkAndSwitchConnection(ConnectionManager controlConnection) {
			try {
				// Host:port of the active control connection, the reference that each data
				// connection is compared to.
				string activeNDCAddr = controlConnection.getConnection().getRemoteHost() + ":" + controlConnection.getConnection().getRemotePort();
				CmonLogger.infoLog(className, "checkAndSwitchConnection", "NDC Control Address = " + activeNDCAddr);
			    if (runningTestRunMap.Count <= 0) {
			    	CmonLogger.infoLog(className, "checkAndSwitchConnection", "No test run is running in NDC = " + activeNDCAddr);
			        return ServerAgentStatus.NO_RUNNING_TEST;
			    }
                sbyte status = NO_ACKNOWLEGDE;
                if(runningTestRunMap.Count > 0)
                { 
                    foreach (string p in runningTestRunMap.Keys)
                    {
                        TestRunController testRunController = runningTestRunMap[p];
					    DataConnectionManager dataConnectionManager = testRunController.getDataConnectionManager();
					    if (dataConnectionManager == null) {
					    	CmonLogger.infoLog(className, "checkAndSwitchConnection", "Connection Manager is null for Test Run = " + p);
					    	continue;
					    }
                        // An empty remote host means the data link is down, so its LPS monitors
                        // are stopped and the close is acknowledged without closing anything.
                        if (dataConnectionManager.getConnection().getRemoteHost().Equals(""))
                        {
                            CmonLogger.infoLog(className, "checkAndSwitchConnection", "Currently Data connection is not available, so when it will make connection to active NDC");
                            stopLPSMonitors(testRunController);
                            status = ServerAgentStatus.ACKNOWLEGED_FOR_CLOSE;
                            continue;
                        }
                       string activeDataNDC = dataConnectionManager.getConnection().getRemoteHost() + ":" + dataConnectionManager.getConnection().getRemotePort();
                        if (activeDataNDC.Equals(activeNDCAddr))
                        {
                            CmonLogger.infoLog(className, "checkAndSwitchConnection", "Data connetion is currently connected with active NDC: " + activeNDCAddr + " for Test Run = " + testRunController.getTestRun() + ", Partition Id = " + testRunController.getPartitionID());
                            if (status != ServerAgentStatus.ACKNOWLEGED_FOR_CLOSE)
                                status = ServerAgentStatus.ALREADY_CONNECTED;
                            continue;
                        }
										
						CmonLogger.infoLog(className, "checkAndSwitchConnection", "Data connetion was connected with active NDC: " + activeDataNDC + " for Test Run = " + testRunController.getTestRun() + ", Partition Id = " + testRunController.getPartitionID());
						CmonLogger.infoLog(className, "checkAndSwitchConnection", "Control connetion is currently connected with active NDC: " + activeNDCAddr + " for Test Run = " + testRunController.getTestRun() + ", Partition Id = " + testRunController.getPartitionID());
						// The data link points at a different NDC than the control link, so it is
						// closed and its LPS monitors are stopped.
						dataConnectionManager.getConnection().closeConnection();
						stopLPSMonitors(testRunController);
						status = ServerAgentStatus.ACKNOWLEGED_FOR_CLOSE;
					}					
				}
                return status;

			} catch (Exception ex) {
				CmonLogger.stackTraceLog(className, "checkAndSwitchConnection", "Exception in check and switch data connection", ex);
				return NO_ACKNOWLEGDE;
			}
        }

		/// <summary>
		/// Returns the controller's own result, or false when the stop throws; the log lines run
		/// only after a successful stop.
		/// </summary>
		private bool stopLPSMonitors(TestRunController testRunController) {
			CmonLogger.infoLog(className, "stopLPSMonitors", "method called, Test Run = " + testRunController.getTestRun() + ", Partition ID = " + testRunController.getPartitionID());
			try {
				bool flag =  testRunController.stopLPSMonitorsToChangeConnection();
	        	CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Closing connection for LPS Monitor for Test Run " + testRunController.getTestRun() + ", Partition ID = " + testRunController.getPartitionID());
	        	CmonLogger.infoLog(className, "stopLPSMonitors", "Closing connection for LPS Monitor for Test Run = " + testRunController.getTestRun() + ", Partition ID = " + testRunController.getPartitionID());
				return flag;
			} catch (Exception ex) {
				CmonLogger.stackTraceLog(className, "stopLPSMonitors", "Exception" , ex);
				return false;
			}
		}

		/// <summary>
		/// Finished once no controller remains in the map.
		/// </summary>
		public bool isAllTestOver() {
			if (runningTestRunMap.Count == 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The indexer replaces any controller already stored under the same key without stopping
		/// it.
		/// </summary>
		public virtual void attach(TestRunController testController, string testRunKey) {
			CmonLogger.infoLog(className, "attach", "Adding Test Run in observer. Test Run = " + testRunKey + ", Current Test Runs = " + runningTestRunMap.Keys);
			runningTestRunMap[testRunKey] = testController;
			CmonLogger.infoLog(className, "attach", "After Adding Test Run in observer. Test Run = " + testRunKey + ", Current Test Runs = " + runningTestRunMap.Keys);
		}
		
		public virtual void notifyAllObservers() {
			if (runningTestRunMap.Count <= 0) {
				CmonLogger.debugLog(className, "notifyAllObservers(Stop All Test)", "No test is running to notify stop test.");
				return;
			}
            // Keys is a snapshot, so each controller present at the start is stopped before the
            // map is cleared.
            foreach (string p in runningTestRunMap.Keys)
            {
                TestRunController controller = runningTestRunMap[p];
                controller.setStopTest();
            }
            runningTestRunMap.Clear();
		}


	}
}
