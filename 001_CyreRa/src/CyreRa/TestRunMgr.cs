/*
 * Keeps an in-memory record of each test run and its monitors, keyed by the run number with "_"
 * and the partition ID appended when the partition ID is positive. It mirrors each live run with
 * an empty marker file in a running_tests folder under the work path. Start and heartbeat messages
 * create or refresh a run's entry; addMon and delMon attach and detach monitor parameters. An end
 * message, a heartbeat-miss timeout or an expired keep-alive ends a run. Ending a run removes its
 * marker file, logger-map entry, control-connection entry and per-frequency perf monitor threads.
 * run() drives the periodic sweep every five minutes, and most mutating methods lock on the
 * instance; the start and heartbeat handlers rely only on the concurrent map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Management;  
using CyreRa.common;
using CyreRa.monitor;
using log4net;
using CyreRa.networkUsage;

namespace CyreRa
{
	/// <summary>
	/// Shared by the message handlers and the sweep thread; lock(this) is re-entrant, so locked
	/// methods can call newTestStarts, which takes the same lock.
	/// </summary>
	public class TestRunMgr
	{
		/// <summary>
		/// Derives the run key the same way as addMon and hands the parameters to that run's
		/// deleteUnusedMonInfo. An unknown run, or a null entry, is only reported at deep-debug
		/// level, and any exception is logged and swallowed.
		/// </summary>
		public virtual void  cleanUpMonParamListForNonExistCategry(MonParameters monParam)
		{
			/*This method will remove mon params from list for mon whose category file is not exist in testrun controller*/
            lock (this)
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					CmonLogger.debugLog(className, "cleanUpMonParamListForNonExistCategry", "Remove the mon Parameters from the list for non existing category. Mon PAram - " + monParam.ToString());
				}
				
				try
				{
				    
					long   tmpPartitionID = monParam.getMonPartitionID();
					String monTestRun = monParam.getTestRun();
					// Any touch counts as activity; checkConnections compares this timestamp
					// against five minutes when no runs are left.
					latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
					
					if (tmpPartitionID > 0)
					{
						// Example: run "1234" with partition 3 becomes "1234_3"; a partition of 0
						// or less keeps "1234".
						monTestRun = monTestRun + "_" + tmpPartitionID;
					}
					
					if (mapTestRunDataObj.ContainsKey(monTestRun))
					{
						//Test Run Already Exist, add mon to existing test run
						if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							CmonLogger.debugLog(className, "cleanUpMonParamListForNonExistCategry", "Test Run(" + monTestRun + ")already exists.");
						}
						
						TestRunMonInfo testRunMonInfoObj = mapTestRunDataObj[monTestRun];
						if (testRunMonInfoObj != null)
						{
							if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
							{
								CmonLogger.debugLog(className, "cleanUpMonParamListForNonExistCategry ", " testRunMonInfo in not null");
							}
							
							testRunMonInfoObj.deleteUnusedMonInfo(monParam);
						}
						else
						{
							{
								if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
								{
									CmonLogger.errorLog(className, "cleanUpMonParamListForNonExistCategry", " testRunMonInfo in null");
								}
							}
						}
					}
					else
					{
						{
							if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
							{
								CmonLogger.errorLog(className, "cleanUpMonParamListForNonExistCategry", "mapTestRunDataObj is null.");
							}
						}
					}
				}
				catch (System.Exception e)
				{
					CmonLogger.stackTraceLog(className, "cleanUpMonParamListForNonExistCategry", "Exception - ", e);
				}
				
			}
		}
		
		private CmonConfig cmonConfig;
		private CmonUtils cmonUtils;
		private System.String cmonWorkPath;
		/// <summary>
		/// checkConnections converts this to milliseconds as minutes * 60 * 1000, so 5 gives 300000
		/// ms of keep-alive after all monitors end.
		/// </summary>
		private int testRunKeepAliveTime; //In Minutes
		/// <summary>
		/// Key is the run number plus an optional "_partitionID" suffix; every lookup in this class
		/// rebuilds that key before using the map.
		/// </summary>
		ConcurrentDictionary<String, TestRunMonInfo> mapTestRunDataObj = new ConcurrentDictionary<String, TestRunMonInfo>();
		
		private static System.String className = "TestRunMgr";
		/// <summary>
		/// Set once the sweep finds no runs and no recent activity, so that notice is logged only
		/// once; newTestStarts clears it again.
		/// </summary>
		private bool killMonitorDone = false;
		/// <summary>
		/// Refreshed by every handler; read only by the idle check at the end of checkConnections.
		/// </summary>
		private long latestActivityTimeStamp;

        // Calculate interval for check and remove logs
        private double logsRetentionPeriod;
        /// <summary>
        /// Retention period converted from days to milliseconds in initForLogRetentionPeriod.
        /// </summary>
        private long logsToBeRetentedInMS;  
        /// <summary>
        /// The smaller of the retention period and one day; checkAndRemoveLogs fires once this much
        /// time has passed since lastLogCheckedTimeStamp.
        /// </summary>
        private long logsCheckInterval;
        // logsCheckInterval = min(logsToBeRentedInMS, dayInMS)
        
        private static long MS_IN_ON_DAY = 86400000;
       
        /// <summary>
        /// Set at construction and reset both by initForLogRetentionPeriod and each time
        /// checkAndRemoveLogs fires.
        /// </summary>
        private long lastLogCheckedTimeStamp = CmonUtils.getCurrentMilliSeconds();
        /// <summary>
        /// Created lazily by addMon for network usage monitors and replaced when the existing one
        /// reports it is closed; null until then.
        /// </summary>
        private NetworkEventController netEventController;

        // key => testRun_partitionID, value => Map<monFrequency, WindowPerfMonExecutor>
        private ConcurrentDictionary<String, ConcurrentDictionary<int, WindowPerfMonExecutor>> windowPerfMonTRThreadMap = new ConcurrentDictionary<String, ConcurrentDictionary<int, WindowPerfMonExecutor>>();
        /// <summary>
        /// Key is the run number without any partition suffix, as derived at removal by cutting at
        /// the first underscore.
        /// </summary>
        public ConcurrentDictionary<String, MonParameters> controlConnMap = new ConcurrentDictionary<String, MonParameters>();
		
        /// <summary>
        /// cmonUtils must exist before delAllRunningTR, which uses it to remove the folder, and
        /// cmonConfig must be set before initForLogRetentionPeriod reads it.
        /// </summary>
        public TestRunMgr(CmonConfig cmonConfig, int testRunKeepAliveTime)
		{
			this.cmonConfig = cmonConfig;
			cmonUtils = new CmonUtils(cmonConfig, "");
			this.testRunKeepAliveTime = testRunKeepAliveTime;
			// Clears marker files left by an earlier process so that only runs started from now on
			// have files.
			delAllRunningTR();
			latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
            initForLogRetentionPeriod();
		}

       /* *** init all component of logRetentionperiod *** */

        public virtual void initForLogRetentionPeriod() {

             // The value is in days; a non-numeric setting makes Double.Parse throw, which escapes
             // from the constructor.
             logsRetentionPeriod = Double.Parse(cmonConfig.getValue("logsRetentionPeriod").ToString()); 

             // recalculate
             logsToBeRetentedInMS  = (long) (  logsRetentionPeriod * ( 1000 * 60 * 60 * 24) )  ;
             // Example: 7 days gives min(604800000, 86400000) = 86400000, so the check runs daily;
             // 0.5 days keeps 43200000.
             logsCheckInterval     = Math.Min(logsToBeRetentedInMS, MS_IN_ON_DAY);

             if( CmonLogger.debugLevel >= CmonLogger.INFO) {
                 CmonLogger.debugLog(className, "initForLogRetentionPeriod", "log retention period = " +logsRetentionPeriod.ToString()+ " in ms and check interval = "+ logsCheckInterval.ToString()+ " in ms.");
             }

            // Restarts the interval, so a reinit postpones the next check by a full interval.
            lastLogCheckedTimeStamp = CmonUtils.getCurrentMilliSeconds();
        }

		/// <summary>
		/// Removes the whole running_tests folder, not only the individual files, if it exists.
		/// </summary>
		private void  delAllRunningTR()
		{
			String pathOfRunningTrDir = PathOfRunningDir;
			if (System.IO.Directory.Exists(pathOfRunningTrDir))
			{
				if (CmonLogger.debugLevel >= CmonLogger.INFO)
				{
					CmonLogger.debugLog(className, "delAllRunningTR", "Deleting all running test run which may be left after CydeVo was stopped");
				}
				cmonUtils.removeDir(pathOfRunningTrDir);
			}
		}

        /// <summary>
        /// Re-reads the work path on every access and caches it in cmonWorkPath. No separator is
        /// inserted before "logs", so the configured path has to carry its own trailing separator,
        /// e.g. "C:\cmon\" gives "C:\cmon\logs\running_tests".
        /// </summary>
        private String PathOfRunningDir
        {
            get
            {
                cmonWorkPath = cmonConfig.getCmonWorkPath();

                return (cmonWorkPath + "logs" + System.IO.Path.DirectorySeparatorChar + "running_tests");
            }
        }
		
		/// <summary>
		/// Despite the name, this returns the marker file path for one run, and it ensures the
		/// folder exists. The file itself is created by the caller.
		/// </summary>
		private String getPathOfRunningTRDir(String testRunNum)
		{
			String pathOfRunningTRDir = PathOfRunningDir;

            // Both paths are normalised with GetFullPath; the folder path gets exactly one
            // trailing separator so the prefix test below cannot match a sibling folder such as
            // running_tests2.
            String runningDirFullPath = Path.GetFullPath(pathOfRunningTRDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String runningFileFullPath = Path.GetFullPath(pathOfRunningTRDir + System.IO.Path.DirectorySeparatorChar + testRunNum);
            // A name that resolves outside the folder, e.g. "..\x", fails the prefix test. An
            // empty name resolves to the folder itself, whose length is not greater, so it is also
            // rejected.
            if (!runningFileFullPath.StartsWith(runningDirFullPath, StringComparison.OrdinalIgnoreCase) || runningFileFullPath.Length <= runningDirFullPath.Length)
            {
                throw new ArgumentException("Test run name does not denote a file in the running tests folder: " + testRunNum);
            }

            // CreateDirectory does nothing when the folder already exists, so this only matters
            // after the folder was removed.
            if (!File.Exists(pathOfRunningTRDir + System.IO.Path.DirectorySeparatorChar + testRunNum)) {
				DirectoryInfo dir = Directory.CreateDirectory(pathOfRunningTRDir);
			}
			
			pathOfRunningTRDir = pathOfRunningTRDir + System.IO.Path.DirectorySeparatorChar + testRunNum;
			
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "getPathOfRunningTRDir", "Creating testRun file for " + pathOfRunningTRDir);
			}
			return pathOfRunningTRDir;
		}
		
		/// <summary>
		/// Clears killMonitorDone so the idle notice can fire again later, then creates the empty
		/// marker file if absent. Returns false after logging when anything throws, including the
		/// ArgumentException for a name outside the folder.
		/// </summary>
		public bool  newTestStarts(String testRunNum)
		{
			lock (this)
			{
			    
				try
				{
					killMonitorDone = false;
					if (CmonLogger.debugLevel >= CmonLogger.INFO)
					{
						CmonLogger.debugLog(className, "newTestStarts", "Creating testRun file for " + testRunNum);
					}

                    
                    String pathOfRunningTRDir = getPathOfRunningTRDir(testRunNum);
					if (!System.IO.File.Exists(pathOfRunningTRDir))
					{
						System.IO.File.Create(pathOfRunningTRDir);
					}
					return true;
				}
				catch (System.Exception e)
				{
					CmonLogger.monitorLog(testRunNum, className + "|newTestStarts", - 1, "Error in creating running test run file");
					CmonLogger.stackTraceLog(className, "newTestStarts", "Exception - ", e);
					return false;
				}
			}
		}
		
		/// <summary>
		/// Adds a monitor to its run, creating both the run entry and the marker file when the run
		/// is unknown. A run created here uses CydeVo.maxHBMisCount and no heartbeat data, unlike
		/// runs created by start or heartbeat messages.
		/// </summary>
		public virtual void  addMon(String testRunNum, MonParameters monParameters, System.String socketAddress)
		{
			lock (this)
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "addMon", "Method called.");
				}

				long tmpPartitionID = (long)monParameters.getMonPartitionID();
				latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
				
				if (tmpPartitionID > 0)
				{
					testRunNum = testRunNum + "_" + tmpPartitionID;
				}
				
				if (mapTestRunDataObj.ContainsKey(testRunNum))
				{
					//Test Run Already Exist, add mon to existing test run
					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
					{
						CmonLogger.infoLog(className, "addMon", "Test Run(" + testRunNum + ") present for monitor = " + monParameters.getMonName());
					}
					mapTestRunDataObj[testRunNum].addMonInfo(monParameters);

					String runningTestFile = PathOfRunningDir + System.IO.Path.DirectorySeparatorChar + testRunNum;
					// The entry can outlive its marker file, e.g. after external deletion, so the
					// file is recreated on the next monitor request.
					if (!System.IO.File.Exists(runningTestFile))
					{
						CmonLogger.errorLog(className, "addMon", "Test Run (" + testRunNum + ") is in memory, but running file is not existing, Monitor request came, so creating test run file.");
						CmonLogger.monitorLog(testRunNum, "NA", -1, "Test Run (" + testRunNum + ") is in memory, but running file is not existing, Monitor request came, so creating test run file.");
						newTestStarts(testRunNum);
					}
				}
				else
				{
					CmonLogger.monitorLog(testRunNum, "NA", -1, "Test Run (" + testRunNum + ") is not in memory, Monitor request came, so creating test run file.");
					CmonLogger.infoLog(className, "addMon", "Got requested monitor for Test Run   " + testRunNum);
					newTestStarts(testRunNum);
                    
					// Stored only after newTestStarts, and stored even if that call returned
					// false.
					TestRunMonInfo testRunMonInfo = new TestRunMonInfo(testRunNum, monParameters, CydeVo.maxHBMisCount);
					mapTestRunDataObj[testRunNum] = testRunMonInfo;
				}
				
				// A case-insensitive match of TalvaRen.WIN_NETWORK_USAGE_MON anywhere in the
				// command arguments is enough to need the shared network event controller.
				if (monParameters.getCmdArgs().IndexOf(TalvaRen.WIN_NETWORK_USAGE_MON, StringComparison.CurrentCultureIgnoreCase) > -1)
				{
					if (netEventController == null || netEventController.isClosedEventController())
					{
						netEventController = new NetworkEventController();
						CmonLogger.infoLog(className, "addMon", "WindowNetworkUsage Monitor initiating...");
					}
				}
				
				CmonLogger.monitorLog(testRunNum, monParameters.getMonName(), monParameters.getSeqNum(), "Monitor Starts. Monitor parameters = " + monParameters.ToString() + ", Socket = " + socketAddress);
			}

        }

		/// <summary>
		/// Returns null until addMon has seen a network usage monitor.
		/// </summary>
		public NetworkEventController getNetworkEventControllerObj()
		{
			return netEventController;
		}

		/// <summary>
		/// Detaches a monitor from its run. When none remain, allMonOver starts the keep-alive
		/// countdown; the marker file is left in place, and checkConnections deletes it later.
		/// </summary>
		public virtual void  delMon(String testRunNum, MonParameters monParameters, String socketAddress)
		{
			lock (this)
			{
				latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "delMon", "Method called. Monitor Name = " + monParameters.getMonName());
				}
				
				try
				{
					long tmpPartitionID = (long)monParameters.getMonPartitionID();
					
					if (tmpPartitionID > 0)
					{
						testRunNum = testRunNum + "_" + tmpPartitionID;
					}
					
					if (mapTestRunDataObj.ContainsKey(testRunNum))
					{
						TestRunMonInfo testRunMonInfo = mapTestRunDataObj[testRunNum];
						
						testRunMonInfo.deleteMonInfo(monParameters);
						
						String runningTestFile = PathOfRunningDir + System.IO.Path.DirectorySeparatorChar + testRunNum;
						
						// Only the log text depends on the marker file; the removal and the
						// all-over check run either way.
						if (System.IO.File.Exists(runningTestFile))
						{
							CmonLogger.monitorLog(testRunNum, monParameters.getMonName(), monParameters.getSeqNum(), "Monitor ends(Running TestRun file - " + runningTestFile + " exists). Monitor parameters = " + monParameters.ToString() + ", Socket = " + socketAddress);
						}
						else
						{
							CmonLogger.monitorLog(testRunNum, monParameters.getMonName(), monParameters.getSeqNum(), "Monitor ends(Running TestRun file - " + runningTestFile + " does not exist). Monitor parameters = " + monParameters.ToString() + ", Socket = " + socketAddress);
						}
						if (testRunMonInfo.areAllMonOver())
						{
							allMonOver(testRunMonInfo, testRunNum);
						}
					}
					else
					{
						if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
						{
							CmonLogger.monitorLog(testRunNum, className + "|delMon", monParameters.getSeqNum(), "All monitor ends of this test run");
						}
					}
				}
				catch (System.Exception e)
				{
					CmonLogger.stackTraceLog(className, "delMon", "Exception - ", e);
				}
			}
		}
		
		/// <summary>
		/// Records when the last monitor ended; checkConnections ends the run once
		/// testRunKeepAliveTime minutes pass after that stamp.
		/// </summary>
		private void  allMonOver(TestRunMonInfo testRunMonInfo, System.String testRunNum)
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "allMonOver", "Method called. Test Run = " + testRunNum);
			}
			testRunMonInfo.setAllMonEndTime();
			CmonLogger.monitorLog(testRunNum, "NA", - 1, "All monitors started so far are over. Test run may be still running. So running tests file for this test run will be deleted after " + testRunKeepAliveTime + " minute");
		}
		
		public virtual void  procTestRunEndMsgFromNetStorm(String testRunNum, long partitionID)
		{
		    procTestRunEndMsgFromNetStorm(testRunNum, partitionID, true);
		}
		
		/// <summary>
		/// Handles an end-of-run message: marks the run ended and deletes its marker file, then
		/// drops the logger entry, the map entry and the control-connection entry, and stops its
		/// perf monitor threads.
		/// </summary>
		public virtual void  procTestRunEndMsgFromNetStorm(String testRunNum, long partitionID, bool isOutBound)
		{
            lock (this)
			{
				CmonLogger.infoLog(className, "procTestRunEndMsgFromNetStorm", "Method called. Test run = " + testRunNum + ", Partition ID = " + partitionID);
				latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
				try
				{
					if (partitionID > 0)
					{
						testRunNum = testRunNum + "_" + partitionID;
					}
					
					TestRunMonInfo testRunMonInfo;
					// TryGetValue leaves testRunMonInfo null for an unknown key, which is the
					// ignore path below.
					mapTestRunDataObj.TryGetValue(testRunNum, out testRunMonInfo);

                    if (testRunMonInfo == null)
					{
						CmonLogger.errorLog(className, "procTestRunEndMsgFromNetStorm", "Test run is no longer existing in hash table. Ignored");
						return;
					}
					
					testRunMonInfo.setAllMonEndTime();
					// testRunEnds deletes the marker file only on the first call for a run, since
					// it clears testRunning.
					testRunEnds(testRunMonInfo, testRunNum, "Test run end message received from NetStorm");

                    ILog testRunNumLogger = null;
					if (!CmonLogger.TRPartitionLoggerMap.TryRemove(testRunNum, out testRunNumLogger))
					{
						CmonLogger.errorLog(className, "procTestRunEndMsgFromNetStorm", "Test Run (" + testRunNum + ") not removed from TRPartitionLoggerMap");
					}
					
					if (mapTestRunDataObj.ContainsKey(testRunNum))
					{

                        //Remove testruns from hashtable
						TestRunMonInfo old;
						mapTestRunDataObj.TryRemove(testRunNum, out old);
						
						MonParameters temp;
						int sepIndex = testRunNum.IndexOf("_");
						// Example: "1234_3" gives "1234"; a key with no underscore is used whole.
						// A run number that itself contains an underscore is cut at its first one.
						String controlConnKey = sepIndex > -1 ? testRunNum.Substring(0, sepIndex) : testRunNum;
						controlConnMap.TryRemove(controlConnKey, out temp);
						CmonLogger.errorLog(className, "procTestRunEndMsgFromNetStorm", "Remove TR (" + controlConnKey + ") from controlConnMap.");
					}
					
					//stop windowPerfMon thread
					stopPerMonExecutor(testRunNum);
				}
				catch (System.Exception e)
				{
					CmonLogger.stackTraceLog(className, "procTestRunEndMsgFromNetStorm", "Exception - ", e);
				}
			}
		}
		
		//This will remove the running test runs file
		private bool  testRunEnds(TestRunMonInfo testRunMonInfo, System.String testRunNum, System.String strMsg)
		{
			CmonLogger.infoLog(className, "testRunEnds", "Method called. Test run = " + testRunNum + ", strMsg = " + strMsg + ", testRunMonInfo.testRunning = " + testRunMonInfo.testRunning);
			try
			{
				// The testRunning flag makes this run at most once per run; later calls return
				// false without touching the file.
				if (!testRunMonInfo.testRunning)
				{
					return false;
				}
				
				// Cleared before the file work, so an exception below still leaves the run marked
				// ended while returning false.
				testRunMonInfo.testRunning = false;
				
				CmonLogger.monitorLog(testRunNum, className + "|testRunEnds", - 1, "Test run ends. " + strMsg);
				
				String pathOfRunningTRDir = getPathOfRunningTRDir(testRunNum);
				if (System.IO.File.Exists(pathOfRunningTRDir))
				{
					CmonLogger.infoLog(className, "testRunEnds", "Deleting Test Run File = " + pathOfRunningTRDir);
					CmonLogger.monitorLog(testRunNum, className + "|testRunEnds", 0, "Deleting running test run file. File = " + pathOfRunningTRDir);

                    // Forces a collection and waits for finalizers before deleting, so a file
                    // handle held only by an unreachable object is released first. On Windows an
                    // open handle without delete sharing makes File.Delete fail.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

					System.IO.File.Delete(pathOfRunningTRDir);
				}
				else
				{
					CmonLogger.errorLog(className, "testRunEnds", "Test run running file is not existing " + pathOfRunningTRDir);
				}
				return true;
			}
			catch (System.Exception e)
			{
				CmonLogger.stackTraceLog(className, "testRunEnds", "Exception - ", e);
				return false;
			}
		}
		
		public virtual void  processStartTestRunMsgFromNetStorm(String testRunNum, int hbInterval, long partitionID, int maxHBMissCount)
		{
		    processStartTestRunMsgFromNetStorm(testRunNum, hbInterval, partitionID, maxHBMissCount, true);
		}
		
		/// <summary>
		/// Registers a run on its start message, without taking the instance lock. A repeat start
		/// only refreshes the heartbeat interval, the max miss count and the last timestamp, and it
		/// does not touch the marker file.
		/// </summary>
		public virtual void  processStartTestRunMsgFromNetStorm(String testRunNum, int hbInterval, long partitionID, int maxHBMissCount, bool isOutBound)
		{
			CmonLogger.infoLog(className, "processStartTestRunMsgFromNetStorm", "Method called. Test Run Start TestRunNum = " + testRunNum + ", HbInterval (ms)= " + hbInterval + " maxHBMissCount= " + maxHBMissCount + ", Partition ID = " + partitionID);
			latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
			String tmpTestRunNum = testRunNum;
			if (partitionID > 0)
			{
				tmpTestRunNum = testRunNum + "_" + partitionID;
			}
			
			if (mapTestRunDataObj.ContainsKey(tmpTestRunNum))
			{
				CmonLogger.monitorLog(className, "processStartTestRunMsgFromNetStorm", - 1, "Start Test Run request - Testrun already exists. In the Map = " + tmpTestRunNum);
				TestRunMonInfo objTestRunMonInfo = mapTestRunDataObj[tmpTestRunNum];
				objTestRunMonInfo.hbInterval = (int) hbInterval;
				// Resetting the timestamp to now restarts the miss count in processHbMissCount
				// from zero.
				objTestRunMonInfo.hbLastTimeStamp = CmonUtils.getCurrentMilliSeconds();
				objTestRunMonInfo.maxHBMissCount = maxHBMissCount;
				return ;
			}
			
			CmonLogger.monitorLog(tmpTestRunNum, "NA", - 1, "New test run starts");
			newTestStarts(tmpTestRunNum);
			
			CmonLogger.monitorLog(tmpTestRunNum, "NA", - 1, "Test Run Starts, Test Run  = " + tmpTestRunNum + ", HbInterval (ms)= " + hbInterval + ", maxHBMissCount= " + maxHBMissCount + "");
			
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "processStartTestRunMsgFromNetStorm", "Test Run added. TR =" + testRunNum + ", maxHBMissCount= " + maxHBMissCount + "");
			}
			
			// Sequence number -1 marks that no heartbeat has arrived yet; the timestamp starts
			// now, so misses are counted from the start message.
			TestRunMonInfo testRunMonInfo = new TestRunMonInfo(tmpTestRunNum, (int) hbInterval, - 1, CmonUtils.getCurrentMilliSeconds(), maxHBMissCount);
			mapTestRunDataObj[tmpTestRunNum] = testRunMonInfo;
		}
		
	    public virtual void processHeartBeatMsgFromNetstorm(String testRun, int hbInterval, int SeqNo, long partitionID, int maxHBMissCount)
		{
			processHeartBeatMsgFromNetstorm(testRun,  hbInterval,  SeqNo,  partitionID,  maxHBMissCount, true);
		}
			
		/// <summary>
		/// Updates heartbeat settings for a known run through its setters. This path does not
		/// assign hbLastTimeStamp directly, unlike the start handler.
		/// </summary>
		public virtual void processHeartBeatMsgFromNetstorm(String testRun, int hbInterval, int SeqNo, long partitionID, int maxHBMissCount, bool isOutbound)
		{
			latestActivityTimeStamp = CmonUtils.getCurrentMilliSeconds();
			String tmpTestRunNum = testRun;
			if (partitionID > 0)
			{
				tmpTestRunNum = testRun + "_" + partitionID;
			}
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "processHeartBeatMsgFromNetstorm", "TestRunMun = " + tmpTestRunNum + ", HbInterval (ms)= " + hbInterval + ", SeqNo = " + SeqNo + " maxHBMissCount= " + maxHBMissCount);
			}
			// A heartbeat for an unknown run is taken as a new run starting: the marker file and
			// an entry seeded with this sequence number and the current time are created below.
			if (mapTestRunDataObj.ContainsKey(tmpTestRunNum))
			{
				TestRunMonInfo testRunMonInfo = mapTestRunDataObj[tmpTestRunNum];

                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "processHeartBeatMsgFromNetstorm", "Seq no = " + SeqNo + ", Prev SeqNo = " + testRunMonInfo.hbLastSeqNum + ", Prev TimeStamp = " + testRunMonInfo.hbLastTimeStamp);
				}

				testRunMonInfo.setHbInterval((int) hbInterval);
				testRunMonInfo.setHbLastSeqNum(SeqNo);
				testRunMonInfo.setMaxHBMissCount(maxHBMissCount);
				return ;
			}
			
			CmonLogger.errorLog(className, "processHeartBeatMsgFromNetstorm", "Warning :: Heart Beat received which is not existing in HashMap testRunNum = " + tmpTestRunNum + ", HBInterval = " + hbInterval + ", SeqNo = " + SeqNo + " maxHBMissCount= " + maxHBMissCount);
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "processHeartBeatMsgFromNetstorm", "Warning :: Heart Beat received which is not existing in HashMap testRunNum = " + tmpTestRunNum + ", HBInterval = " + hbInterval + ", SeqNo = " + SeqNo + " maxHBMissCount= " + maxHBMissCount);
			}
			CmonLogger.monitorLog(tmpTestRunNum, className + "|processHeartBeatMsgFromNetstorm", 0, "Warning :: Heart Beat received which is not existing in HashMap testRunNum = " + tmpTestRunNum + ", HBInterval = " + hbInterval + ", SeqNo = " + SeqNo + " maxHBMissCount= " + maxHBMissCount + ".So may be new Test Run start, creating new ruuning test file.");
			newTestStarts(tmpTestRunNum);
			TestRunMonInfo testRunMonInfo_new = new TestRunMonInfo(tmpTestRunNum, hbInterval, SeqNo, CmonUtils.getCurrentMilliSeconds(), maxHBMissCount);
			mapTestRunDataObj[tmpTestRunNum] = testRunMonInfo_new;
		}

        /// <summary>
        /// Returns one executor per run key and monitor frequency, each run on its own thread. The
        /// thread is started on first use and restarted on a fresh Thread if it has stopped.
        /// </summary>
        public WindowPerfMonExecutor getWindowPerfMonExecutor(String testrun, long partitionID, String calledFrom, int monFrequency)
        {

            lock (this)
            {
                testrun = testrun.Trim();
                WindowPerfMonExecutor windowExecutor = null;
                ConcurrentDictionary<int, WindowPerfMonExecutor> winExecutorMap = null;
                // Example: "1234 " with partition 2 and frequency 60 gives key "1234_2" and thread
                // name "WindowPefMon_1234_2_60".
                String testRunKey = (partitionID > 0 ? testrun + "_" + partitionID : testrun).Trim();
				
                if (!windowPerfMonTRThreadMap.TryGetValue(testRunKey, out winExecutorMap))
                {
                    // Start new Thread
                    CmonLogger.debugLog(className, "getWindowPerfMonExecutor", "calledFrom = " + calledFrom + ", Test Run = " + testRunKey + ", Starting WindowPerfMonitor thread...");
                  
                    windowExecutor = new WindowPerfMonExecutor(testrun, partitionID, cmonConfig, cmonUtils, this);
                    winExecutorMap = new ConcurrentDictionary<int, WindowPerfMonExecutor>();
                    winExecutorMap.TryAdd(monFrequency, windowExecutor);
                    // The inner map is published before the thread starts, so stopPerMonExecutor
                    // can already find the executor while it spins up.
                    windowPerfMonTRThreadMap.TryAdd(testRunKey, winExecutorMap);    


                    Thread winExecutorThread = new Thread(new ThreadStart(windowExecutor.run));
                    winExecutorThread.Name = "WindowPefMon_" + testRunKey + "_" + monFrequency;
                    windowExecutor.setWindowExecutorThread(winExecutorThread);

                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "getWindowPerfMonExecutor", "Size of window executor thread = " + windowPerfMonTRThreadMap.Count);
                    }

                    winExecutorThread.Start();
                }
                else
                {
                    // The thread is already/still running
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "getWindowPerfMonExecutor", "WindowPerfMonitor thread is running. TR=" + testrun + "_" + partitionID);
                    }
                    winExecutorMap = windowPerfMonTRThreadMap[testRunKey];

                    // A new frequency for an existing run gets its own executor and thread inside
                    // the same inner map.
                    if (!winExecutorMap.TryGetValue(monFrequency, out windowExecutor))
                    {
						windowExecutor = new WindowPerfMonExecutor(testrun, partitionID, cmonConfig, cmonUtils, this);
                        winExecutorMap.TryAdd(monFrequency, windowExecutor);

                        Thread winExecutorThread = new Thread(new ThreadStart(windowExecutor.run));
                        winExecutorThread.Name = "WindowPefMon_" + testRunKey + "_" + monFrequency;
                        windowExecutor.setWindowExecutorThread(winExecutorThread);

                        winExecutorThread.Start();
                    }
					
					// The same executor object is reused on a new thread, so its state carries
					// over; the restarted thread is named only "WindowPefMon".
					if (!windowExecutor.getWindowExecutorThread().IsAlive)
					{
						// The thread is not running (probably due to change of Monitor), it need to be restarted
						Thread winExecutorThread = new Thread(new ThreadStart(windowExecutor.run));
						winExecutorThread.Name = "WindowPefMon";
						windowExecutor.setWindowExecutorThread(winExecutorThread);
						
						if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
						{
							CmonLogger.debugLog(className, "getWindowPerfMonExecutor", "Going to restart windowPerfMonExecutor thread = " + windowPerfMonTRThreadMap.Count + ", TR = " + testrun + "_" + partitionID);
						}
						
						winExecutorThread.Start();
					}
                }
				
                return windowExecutor;
            }
        }
		
		/// <summary>
		/// Takes no lock itself; the callers in this class hold the instance lock. Asks every
		/// executor of the run to end, then drops the run's inner map. It does not wait for the
		/// threads to finish, and the key must include any partition suffix.
		/// </summary>
		public void stopPerMonExecutor(String testRunNum) {

            ConcurrentDictionary<int, WindowPerfMonExecutor> winExecutorMap = null;
            if (windowPerfMonTRThreadMap.TryGetValue(testRunNum, out winExecutorMap)) {

                if (CmonLogger.debugLevel >= CmonLogger.DEBUG) {
                    CmonLogger.debugLog(className, "stopPerMonExecutor", "Test Run = " + testRunNum + " Stopping WindowPerfMonitor thread...");
                }

                foreach (KeyValuePair<int, WindowPerfMonExecutor> win in winExecutorMap)
				{
					win.Value.endMonitorThread();
				}
				
                windowPerfMonTRThreadMap.TryRemove(testRunNum, out winExecutorMap);
                winExecutorMap = null;
            }
            else
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "stopPerMonExecutor", "WindowPerfMonitor Thread already stopped for Test Run = " + testRunNum);
                }
            }
		}
		
		/// <summary>
		/// Compares the time since the last check with logsCheckInterval. When it is exceeded, it
		/// writes a monitor log line and restarts the interval from now.
		/// </summary>
		private void  checkAndRemoveLogs()
		{
		   
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				CmonLogger.debugLog(className, "checkAndRemoveLogs", "method called");
			}
			
			long currentTimeStamp = CmonUtils.getCurrentMilliSeconds();
            long loggingPeriodTS = currentTimeStamp - lastLogCheckedTimeStamp;
            

            if( CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG) {
                CmonLogger.debugLog(className, "checkAndRemoveLogs", "Logs are being maintained for loggingPeriod = " +loggingPeriodTS.ToString()+ ", logsCheckInterval = "+ logsCheckInterval.ToString()+ "" );
            }

			// Example: with a one-day interval and five-minute sweeps, this fires on the first
			// sweep after 86400000 ms have passed.
			if(  loggingPeriodTS > logsCheckInterval )
			{
              if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
              {
                    CmonLogger.debugLog(className, "checkAndRemoveLogs", "Going to clear log, because logs check interval is over. logsCheckInterval = " + logsCheckInterval + " (ms) , Current Time = " + currentTimeStamp + " (ms), Last Log Checked Time = " + lastLogCheckedTimeStamp + " (ms) , Elapsed Time = " + (currentTimeStamp - lastLogCheckedTimeStamp) + " (ms)" );
              }

              CmonLogger.monitorLog("NA", "NA", - 1, "Going to clear log, because logs check interval is over. logsCheckInterval = " + logsCheckInterval + " (ms) , Current Time = " + currentTimeStamp + " (ms), Last Log Checked Time = " + lastLogCheckedTimeStamp + " (ms) , Elapsed Time = " + (currentTimeStamp - lastLogCheckedTimeStamp) + " (ms)" );

			  lastLogCheckedTimeStamp = currentTimeStamp ;
            }
		}
		
        /// <summary>
        /// Blocks forever, so it is meant to run on its own thread.
        /// </summary>
        public virtual void  run()
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "run", "Method called.");
			}
			try
			{
				while (true)
				{
				    
					// The inner handler catches anything thrown by Sleep or the checks, including
					// an interrupt during Sleep, so one failed sweep does not end the loop.
					try
					{
     					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
						{
							CmonLogger.debugLog(className, "run", "Thread is sleeping for 5 minute.");
						}
						// 300000 ms is five minutes.
						Thread.Sleep(300000);

						checkConnections();
						checkAndRemoveLogs();
					}
					catch (System.Exception e)
					{
						CmonLogger.stackTraceLog(className, "run", "Exception - ", e);
					}
				}
			}
			
			catch (System.Exception e)
			{
				CmonLogger.stackTraceLog(className, "run", "Exception - ", e);
			}
		}
		
		// Will return 1 if monitor timeout happened and cleanup done. Otehrwise will return 0
		private int  checkIfMonTimeout(System.String testRunNum, TestRunMonInfo testRunMonInfo, MonParameters monParameters)
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "checkIfMonTimeout", "Method called. Monitor/Vector name = " + monParameters.getMonName() + ", Mon timeout = " + monParameters.getMon_timeout());
			}
			
            if (monParameters.getMon_timeout() > 0 && (CmonUtils.getCurrentMilliSeconds() - monParameters.getStartMonTime()) > monParameters.getMon_timeout())
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "checkIfMonTimeout", "Monitor is running for more than maximum time allowed (" + monParameters.getMon_timeout() + " milliseconds). Stopping monitor. Monitor/Vector name = " + monParameters.getMonName());
				}
				// The socket is closed only when the server reference is set and still connected;
				// the monitor is deleted either way.
				if (monParameters.server != null)
				{
					if (monParameters.getClientSocket().Connected)
					{
						try
						{
							monParameters.getClientSocket().Close();
						}
						catch (System.Exception e)
						{
							CmonLogger.errorLog(className, "checkIfMonTimeout", "Error in closing connection with netstorm : " + e);
						}
					}
				}
				else
				{
					CmonLogger.errorLog(className, "checkIfMonTimeout", "Server is already null and monitor timeout.");
				}
				
				testRunMonInfo.deleteMonInfo(monParameters);
				CmonLogger.monitorLog(testRunNum, monParameters.getMonName(), monParameters.getSeqNum(), "Monitor ends due to timeout.");
				return 1;
			}
			
			return 0;
		}
		
		// This method will keep checking state of running monitor. Will close the monitor thread if connection with
		// client get closed. Will decide whether test run is running still or it has been ended. 
		private void  checkConnections()
		{
		    
			lock (this)
			{
			   
				try
				{
					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
					{
						CmonLogger.debugLog(className, "checkConnections", "Method called.");
					}
					int monTimeout = 0;
					
					// ConcurrentDictionary.Keys returns a snapshot, so removing runs inside the
					// loop does not disturb the enumeration.
					foreach (System.String testRunNum in mapTestRunDataObj.Keys)
					{
						if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
						{
							CmonLogger.debugLog(className, "checkConnections", "Checking connection for test run - " + testRunNum);
						}
						TestRunMonInfo testRunMonInfo = mapTestRunDataObj[testRunNum];
						
						MonParameters monParameters = null;
						monTimeout = 0;
						
						System.Collections.ArrayList listOfMonInfo = testRunMonInfo.listOfMonInfo;
						for (int j = 0; j < listOfMonInfo.Count; j++)
						{
							// After the loop this variable holds the last monitor examined, or
							// null for an empty list, and it is passed to processHbMissCount
							// below.
							monParameters = (MonParameters) listOfMonInfo[j];

                            // Runs first so that a connection seen closed while reading is closed
                            // before the connection test below.
                            readHeartBeatOnDC(monParameters);						
							
							if (!monParameters.isMonRunning())
							{
								if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
								{
									CmonLogger.debugLog(className, "checkConnections", "Monitor is not running. Monitor/Vector name = " + monParameters.getMonName());
								}
								
								try
								{
									listOfMonInfo.RemoveAt(j);
									// Stepping back keeps the next element, which shifts into slot
									// j, from being skipped. Example: for [A,B,C] with A not
									// running, j goes 0 to -1 and the loop's increment brings it
									// back to 0, now B.
									j--;
								}
								catch (System.Exception e)
								{
									CmonLogger.stackTraceLog(className, "checkConnections", "Caught exception in removing montitor from monitor info list", e);
								}
							}
							else if (monParameters.isFromServerThread())
							{
								bool isConnected = monParameters.getClientSocket().Connected;
								if (!isConnected)
								{
									if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
									{
										CmonLogger.debugLog(className, "checkConnections", "Connection is not connected (isConnected = " + isConnected + "). Monitor/Vector name = " + monParameters.getMonName() + ", Socket = " + monParameters.getClientSocket());
									}
									
									CmonLogger.monitorLog(testRunNum, monParameters.getMonName(), monParameters.getSeqNum(), "Connection closed by netstorm. Test run may be over.");
									//will make sure that monitor is deleted
									testRunMonInfo.deleteMonInfo(monParameters);
									monTimeout++;
								}
								else
								{
									if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
									{
										CmonLogger.debugLog(className, "checkConnections", "Connection is not closed. Monitor/Vector name = " + monParameters.getMonName() + ", Socket = " + monParameters.getClientSocket());
									}
									monTimeout += checkIfMonTimeout(testRunNum, testRunMonInfo, monParameters);
								}
							}
						}
						// Only stamps the end time when this sweep itself stopped a monitor;
						// delMon stamps it on the normal path.
						if (monTimeout > 0 && (testRunMonInfo.areAllMonOver()))
						{
							if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
							{
								CmonLogger.debugLog(className, "checkConnections", "After stopping " + monTimeout + " monitors, all monitors are over for test run " + testRunNum);
							}
							allMonOver(testRunMonInfo, testRunNum);
						}
						
						if (testRunMonInfo.areAllMonOver() && testRunMonInfo.testRunning)
						{
							CmonLogger.debugLog(className, "checkConnections", "All monitors are over and test is running = " + testRunMonInfo.getTestRun() + ", Current timestamp = " + CmonUtils.getCurrentMilliSeconds() + ", testRunMonInfo.getAllMonEndTime() = " + testRunMonInfo.getAllMonEndTime() + ", Keep alive time = " + (testRunKeepAliveTime * 60 * 1000));
							// Example: with 5 minutes of keep-alive and all monitors over at time
							// T, the run ends on the first sweep after T + 300000 ms.
							if (CmonUtils.getCurrentMilliSeconds() - testRunMonInfo.getAllMonEndTime() > testRunKeepAliveTime * 60 * 1000)
							{
								if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
								{
									CmonLogger.debugLog(className, "checkConnections", "Keep alive time is over. Time after all monitors over = " + (CmonUtils.getCurrentMilliSeconds() - testRunMonInfo.getAllMonEndTime()) + ", Keep alive time for Test run = " + (testRunKeepAliveTime * 60 * 1000));
								}
								testRunEnds(testRunMonInfo, testRunNum, "All runing monitors are over and keep alive time is also complete");
								
								ILog testRunNumLogger = null;
								if (!CmonLogger.TRPartitionLoggerMap.TryRemove(testRunNum, out testRunNumLogger))
								{
									CmonLogger.errorLog(className, "checkConnections", "Test Run (" + testRunNum + ") not removed from TRPartitionLoggerMap.");
								}
								TestRunMonInfo old;
								mapTestRunDataObj.TryRemove(testRunNum, out old);

                                MonParameters temp;
								int sepIndex = testRunNum.IndexOf("_");
								String controlConnKey = sepIndex > -1 ? testRunNum.Substring(0, sepIndex) : testRunNum;
								controlConnMap.TryRemove(controlConnKey, out temp);
								CmonLogger.errorLog(className, "procTestRunEndMsgFromNetStorm", "Remove TR (" + controlConnKey + ") from controlConnMap.");
								
								stopPerMonExecutor(testRunNum);
								// The run is already gone, so the heartbeat check below is skipped
								// for it.
								continue;
							}
							else
							{
								if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
								{
									CmonLogger.debugLog(className, "checkConnections", "Keep alive time is not over. Time after all monitors over = " + (CmonUtils.getCurrentMilliSeconds() - testRunMonInfo.getAllMonEndTime()) + ", Keep alive time for Test run = " + (testRunKeepAliveTime * 60 * 1000));
								}
							}
						}
						
						// A true result means the run was just ended for missed heartbeats, so its
						// map and connection entries are dropped here.
						if (processHbMissCount(testRunNum, testRunMonInfo, monParameters))
						{						    
							//remove testrun from logger map
							
							ILog testRunLogger = null;
							if (!CmonLogger.TRPartitionLoggerMap.TryRemove(testRunNum, out testRunLogger))
							{
								CmonLogger.errorLog(className, "checkConnections", "Test Run (" + testRunNum + ") not removed from TRPartitionLoggerMap.");
							}
							TestRunMonInfo old;
							mapTestRunDataObj.TryRemove(testRunNum, out old);
                            
                            MonParameters temp;
							int sepIndex = testRunNum.IndexOf("_");
							String controlConnKey = sepIndex > -1 ? testRunNum.Substring(0, sepIndex) : testRunNum;
							controlConnMap.TryRemove(controlConnKey, out temp);
							CmonLogger.errorLog(className, "procTestRunEndMsgFromNetStorm", "Remove TR (" + controlConnKey + ") from controlConnMap.");
							// Perf monitor threads are stopped only when the last monitor examined
							// came from a server thread; with an empty list they are left running.
							if (monParameters != null && monParameters.isFromServerThread())
							{
								stopPerMonExecutor(testRunNum);
							}
						}
						
                    }
					
                    // Example: no runs remain and nothing has touched this object for more than
                    // 300000 ms, so the notice is logged once and the flag set until newTestStarts
                    // clears it.
                    if (mapTestRunDataObj.Count == 0 && !killMonitorDone && (CmonUtils.getCurrentMilliSeconds() - latestActivityTimeStamp) > 300000)
                    {
                        CmonLogger.monitorLog("NA", className + "|checkConnections", - 1, "All running test runs are over. Going to stop all monitors if still running");
                        killMonitorDone = true;
                    }
				}
				catch (System.Exception e)
				{
					CmonLogger.stackTraceLog(className, "checkConnections", "Exception", e);
				}
			}
			
		}
		
		//This method will read message from NDC using non-blocking read. We assume that NDC will not send anything to port except
		//Heart Beat
		private void  readHeartBeatOnDC(MonParameters monParameters)
		{
			try
			{
				if (monParameters.getClientSocket() != null)
				{
					System.IO.Stream stremObj = monParameters.getClientSocket().GetStream();
					
					System.String message = "";
					byte[] messageBytes = new byte[1024];
					
					stremObj.ReadTimeout = 10;
					int bytesRead;
					try
					{
						bytesRead = stremObj.Read(messageBytes, 0, messageBytes.Length);
					}
					finally
					{
						// The configured timeout is restored in finally so it holds even when the
						// short read throws.
						stremObj.ReadTimeout = CydeVo.monSocketTimeOut;
					}
					if (bytesRead == 0)
					{
						CmonLogger.infoLog(className, "readHeartBeatOnDC", "Connection closed by NS. MonParameters Info = " + monParameters.getCmdArgs());
						monParameters.getClientSocket().Close();
						return;
					}
					
					// The bytes are turned into text only for debug logging, one byte per
					// character, and otherwise discarded.
					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
					{
						for (int i = 0; i < bytesRead; i++)
						{
							message += System.Convert.ToChar(messageBytes[i]);
						}
						
						CmonLogger.debugLog(className, "readHeartBeatOnDC", "Heartbeat recevied from NS = " + message + ", MonParameters Info = " + monParameters.getCmdArgs());
					}
					
					stremObj.ReadTimeout = CydeVo.monSocketTimeOut;
				}
			}
			catch (System.IO.IOException e)
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					// A read that times out surfaces as an IOException wrapping a SocketException
					// with TimedOut or WouldBlock. That is the normal idle case and is logged only
					// at debug level, as are other IO errors.
					if (e.InnerException is SocketException se && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
					{
						CmonLogger.infoLog(className, "readHeartBeatOnDC", "Timeout from NDC");
					}
					else
					{
						CmonLogger.errorLog(className, "readHeartBeatOnDC", "Caught IO exception in reading message from NDC|" + e.Message);
					}
				}
			}
			catch (System.Exception e)
			{
				CmonLogger.stackTraceLog(className, "readHeartBeatOnDC", "Exception", e);
			}
		}
				
		//Returns boolean if there are HB misses
		// This method has to be called after talking to at least one monitor of respective test run
		
		private bool  processHbMissCount(System.String testRunNum, TestRunMonInfo testRunMonInfo, MonParameters monParameters)
		{
			long hbMissCount;
			int maxHBMissCount = testRunMonInfo.maxHBMissCount;			
			
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				CmonLogger.debugLog(className, "processHbMissCount", "Method Called : processHbMessages " + testRunNum + ", MaxHbMissCount " + maxHBMissCount);
			}
			
			if (maxHBMissCount == 0)
			{
				return false;
			}
			
			long lastTimeStamp = testRunMonInfo.hbLastTimeStamp;
			long interval = testRunMonInfo.hbInterval;
			
			long currentTimeStamp = CmonUtils.getCurrentMilliSeconds();
			
			// Without an interval or a timestamp, the miss count stays 0 and so never reaches a
			// positive maximum.
			if (interval == 0 || lastTimeStamp <= 0)
			{
				hbMissCount = 0 ;
				if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					CmonLogger.debugLog(className, "processHbMissCount", " Zero Heart Beat Interval = " + interval + " or Last heart beat time stamp is not set. hbLastTimeStamp = " + lastTimeStamp);
				}

			}
			else
			{
				// Integer division counts whole intervals only. Example: a 10000 ms interval and a
				// last timestamp 45000 ms ago give 4 misses, which reaches a maximum of 3.
				hbMissCount = (currentTimeStamp - lastTimeStamp) / interval;
			}

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG) {
                CmonLogger.debugLog(className, "processHbMissCount", "processHbMessages Current TimeStamp = " + currentTimeStamp + ", LastTimeStamp = " + lastTimeStamp + ", Interval = " + interval + ", MaxHBMisCount = " + maxHBMissCount + ", MisCount = " + hbMissCount);
            }


			// A negative maximum makes any count, even zero, reach the threshold.
			if (hbMissCount >= maxHBMissCount)
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "processHbMissCount", "Heart beat miss count (" + hbMissCount + ") reached/exceeded the threshold limit (" + maxHBMissCount + "). Marking test run is over. Test Run = " + testRunNum);
				}
				testRunMonInfo.setAllMonEndTime();
				// Returns true below even when testRunEnds finds the run already ended, so the
				// caller still removes it from the maps.
				testRunEnds(testRunMonInfo, testRunNum, "Heart beat miss count (" + hbMissCount + ") reached/exceeded the threshold limit (" + maxHBMissCount + "). Marking test run is over. Test Run = " + testRunNum);
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "processHbMissCount", "processHbMessages: Test Run is marked as over.");
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Closes the stream and then the socket of every stored control connection. A failure on
		/// one entry is logged and the loop moves on. Entries stay in controlConnMap.
		/// </summary>
		public void  killControlConn()
		{
			CmonLogger.infoLog(className, "killControlConn", "Going to close all control connections.");
			
			if (controlConnMap != null)
			{
				CmonLogger.infoLog(className, "killControlConn", "controlConnMap Size = " + controlConnMap.Count);
				
				// Keys is a snapshot, so concurrent changes to the map do not break this loop.
				foreach(String tr in controlConnMap.Keys)
				{
					MonParameters controlConn = controlConnMap[tr];
					if (controlConn != null && controlConn.getClientSocket() != null)
					{
						try
						{
							controlConn.getClientSocket().GetStream().Close();
							controlConn.getClientSocket().Close();
						}
						catch (System.Exception e)
						{
							CmonLogger.errorLog(className, "killControlConn", e.Message);
						}
					}
					CmonLogger.infoLog(className, "killControlConn", "Control Connection closed for TestRun : " + tr);
				}
			}
		}

    }
}
