/*
 * Runs an endless supervision loop that, once a minute, asks ServerAgentHelper whether the
 * configuration changed. When it has, the loop starts one ServerAgent thread for each configured
 * controller key not yet in serverAgentMap and flags the agents that already exist as updated.
 * serverAgentMap is the shared record of started agents: checkAndStartServerAgent adds to it, and
 * delServerAgent removes a key, so the next pass that sees a change starts a fresh agent for it.
 * After every pass, checkAndPerformGC forces a collection once its deadline has passed and issues
 * a restart command when the working set exceeds the configured limit.
 */
namespace CyreRa
{
	using System;
	using CmonConfig = common.CmonConfig;
	using CmonUtils = common.CmonUtils;

	/// <summary>
	/// Creates one ServerAgent for each configured NDC controller and starts
	/// a new thread for it. Controllers whose agent is already running are skipped
	/// and only marked as having an updated configuration.
	/// </summary>
	public class ServerAgentManager
	{

		private CmonConfig cmonConfig;
		private CmonUtils cmonUtils;
		private string className = "ServerAgentManager";
		/// <summary>
		/// Controller key to its agent; a key present here is never started again, only flagged as
		/// updated.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, ServerAgent> serverAgentMap = new System.Collections.Generic.Dictionary<string, ServerAgent>();
		/// <summary>
		/// Null until run creates it; each ServerAgent started by this manager is given this same
		/// helper reference.
		/// </summary>
		public ServerAgentHelper agentHelper;
		private TestRunMgr testRunMgr;
		/// <summary>
		/// Loop period in milliseconds (60,000 = one minute); the sleep log divides it down to
		/// whole minutes.
		/// </summary>
		private int agentWaitInterval = 60 * 1000;
		/// <summary>
		/// Holds the time taken at the end of the previous checkAndPerformGC pass, not the current
		/// time, and the deadline test compares against it.
		/// </summary>
		private long gcTimeStamp;
		private long nextGCTimeStamp;
		private long BYTE_TO_MB = 1024 * 1024;

		public ServerAgentManager(CmonConfig cmonConfig, CmonUtils cmonUtils, TestRunMgr testRunMgr)
		{
			this.cmonConfig = cmonConfig;
			this.testRunMgr = testRunMgr;
			this.cmonUtils = cmonUtils;
			CmonLogger.infoLog(className, "Constructor", "Server Agent Manager has been initialized.");
		}

		/// <summary>
		/// Removing the entry lets a later checkAndStartServerAgent pass create a new agent for
		/// this controller; an unknown key only logs.
		/// </summary>
		public virtual void delServerAgent(string ndcController)
		{
			if (serverAgentMap.ContainsKey(ndcController))
			{
				CmonLogger.infoLog(className, "delServerAgent", "Server Agent stopped for NDC Controller = " + ndcController);
				serverAgentMap.Remove(ndcController);
			}
			else
			{
				CmonLogger.infoLog(className, "delServerAgent", "Server Agent already stopped for NDC Controller = " + ndcController);
			}
		}

		/// <summary>
		/// Start new Server Agent thread for each of them, if already running then skip
		/// </summary>
		public void run()
		{
			CmonLogger.infoLog(className, "run", "method called");
			try
			{
				agentHelper = new ServerAgentHelper(cmonConfig, cmonUtils);
				gcTimeStamp = CmonUtils.getCurrentMilliSeconds();
				// The first collection is due one helper interval after start; e.g. a start of
				// 1,000,000 with an interval of 3,600,000 gives a deadline of 4,600,000.
				nextGCTimeStamp = gcTimeStamp + agentHelper.getGCTimestamp();
				CmonLogger.debugLog(className, "run", "First GC will be done at = " + Convert.ToString(nextGCTimeStamp) + " Current timestamp = " + Convert.ToString(gcTimeStamp));
				while (true)
				{
					// On a false result agent start-up is skipped, so controllers are only
					// rechecked on passes where the helper reports a change.
					if (agentHelper.updateAgentKeywords(serverAgentMap))
					{
						// Each reported change pushes the GC deadline to one interval past the
						// previous pass's timestamp.
						nextGCTimeStamp = gcTimeStamp + agentHelper.getGCTimestamp();

						if (agentHelper.getControllerAddressMap().Count > 0)
						{
							CmonLogger.infoLog(className, "run", "There are (" + Convert.ToString(agentHelper.getControllerAddressMap().Count) + ") NDC controller has been configured.");
							checkAndStartServerAgent();
						}
						else
						{
							CmonLogger.infoLog(className, "run", "There are no NDC controller has been configured.");
						}
					}
					else
					{
						CmonLogger.infoLog(className, "run", "Nothing changed in previous configuration.");
					}
					CmonLogger.infoLog(className, "run", "Server Agent Manager is sleeping for " + Convert.ToString(agentWaitInterval / 1000 / 60) + " minute.");
					// The GC and working-set checks run on every pass, changed or not, before the
					// sleep.
					checkAndPerformGC();
					System.Threading.Thread.Sleep(agentWaitInterval);
				}
			}
			catch (Exception e)
			{
				// An exception escaping any pass ends the loop and run returns after logging;
				// threads already started are not stopped here.
				CmonLogger.stackTraceLog(className, "run", "caught exception in runing Server Agent Manager", e);
			}
		}

		private void checkAndStartServerAgent()
		{
			CmonLogger.infoLog(className, "checkAndStartServerAgent", "method called. NDC Controller = " + agentHelper.getControllerAddressMap());
			try
			{

				foreach (System.Collections.Generic.KeyValuePair<string, NDCServerInfo> entry in agentHelper.getControllerAddressMap())
				{
					string ndcController = entry.Key;
					NDCServerInfo ndcServerInfo = entry.Value;
					// The agent is stored in the map before its thread starts, so the entry exists
					// by the time the new thread runs.
					if (!serverAgentMap.ContainsKey(ndcController))
					{
						CmonLogger.infoLog(className, "run", "Starting Server Agent thread for controller = " + ndcController);
						ServerAgent serverAgentTask = new ServerAgent(cmonConfig, cmonUtils, ndcServerInfo, this, testRunMgr, agentHelper);
						System.Threading.Thread serverAgentThread = new System.Threading.Thread(new System.Threading.ThreadStart(serverAgentTask.run));
						serverAgentThread.Name = "ServerAgent";
						serverAgentTask.setServerAgentThread(serverAgentThread);
						serverAgentMap[ndcController] = serverAgentTask;
						serverAgentThread.Start();
					}
					else
					{
						CmonLogger.infoLog(className, "run", "Server Agent thread already running for controller = " + ndcController);
						serverAgentMap[ndcController].setCmonConfigUpdated(true);
					}
				}

			}
			catch (Exception e)
			{
				// The foreach sits inside this try, so one failure skips the remaining controllers
				// until a later changed pass.
				CmonLogger.stackTraceLog(className, "checkAndStartServerAgent", "Caught exception in checking state of NDC Controllers - " + agentHelper.getControllerAddressMap().Keys, e);
			}
		}

		private void checkAndPerformGC()
		{
			try
			{
				// A helper interval of zero or less disables forced collection, but the
				// working-set check below still runs.
				if (agentHelper.getGCTimestamp() > 0)
				{
					// The comparison uses the previous pass's stamp, so the check lags by one loop
					// period; with a deadline of 4,600,000 and passes at 4,590,000, 4,650,000 and
					// 4,710,000, the collection runs on the 4,710,000 pass.
					if (gcTimeStamp > nextGCTimeStamp)
					{
						try
						{
							if (CmonLogger.debugLevel >= CmonLogger.INFO)
							{
                                CmonLogger.infoLog(className, "checkAndPerformGC", "Memory Before GC = " + GC.GetTotalMemory(false));
							}
                            CmonLogger.monitorLog(className, "checkAndPerformGC", -1, "Memory Before GC = " + GC.GetTotalMemory(false));
							// The deadline advances from the old deadline, not from now, so a late
							// collection does not shift the schedule of later ones.
							nextGCTimeStamp += agentHelper.getGCTimestamp();

						    GC.Collect();
						    // Blocks this loop until the finalizers queued by the collection have
						    // run, so the after-GC figure reflects them.
						    GC.WaitForPendingFinalizers();
                            
							if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
							{
                                CmonLogger.debugLog(className, "checkAndPerformGC", "Memory After GC = " + GC.GetTotalMemory(false) + "\nGC done successfully at = " + Convert.ToString(gcTimeStamp));
							}
                            CmonLogger.monitorLog(className, "checkAndPerformGC", -1, "Memory After GC = " + GC.GetTotalMemory(false) + "\nGC done successfully at = " + Convert.ToString(gcTimeStamp));
						}
						catch (Exception e)
						{
							CmonLogger.stackTraceLog(className, "checkAndPerformGC", "Error in performing GC - ", e);
							CmonLogger.monitorLog(className, "checkAndPerformGC", -1, "Error in performing GC - " + e);
						}
					}
					gcTimeStamp = CmonUtils.getCurrentMilliSeconds();
					if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
					{
						CmonLogger.debugLog(className, "checkAndPerformGC", "Current timestamp - " + Convert.ToString(gcTimeStamp) + ", GC will be perfomed at - " + Convert.ToString(nextGCTimeStamp));
					}
				}
				// Working set in whole megabytes by integer division; e.g. 1,610,612,736 bytes
				// gives 1,536.
				long wmiMemusage = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / BYTE_TO_MB;

				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
					CmonLogger.debugLog(className, "checkAndPerformGC", "Current Working Set of CyreRa = " + Convert.ToString(wmiMemusage) + " MB");
				}
				// A limit of zero or less disables this check; while usage stays above the limit,
				// the restart command is issued again on every pass.
				if (agentHelper.getMaxWorkingSetSize() > 0 && wmiMemusage > agentHelper.getMaxWorkingSetSize())
				{
					CmonLogger.infoLog(className, "checkAndPerformGC", "Current Working Set (" + Convert.ToString(wmiMemusage) + " MB) exceeds of given limit of heap size (" + Convert.ToString(agentHelper.getMaxWorkingSetSize()) + " MB), So going to restart IxviTo service.");
					GartaRixCmd.getCommand("", "restart");
				}

			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "checkAndPerformGC", "Error in doing GC = ", e);
			}
		}
	}
}
