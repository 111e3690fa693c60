/*
 * Shares a single ETW producer thread among all network-usage monitors. The first
 * checkAndStartEventProducer call creates the producer and its thread; monitors register by key
 * with addMonitorEntry; the producer calls setData for each TCP event, which fans the event out to
 * every registered monitor; removeMonitorFromMap drops a monitor and, once none remain, aborts the
 * producer thread. Each of these methods takes lock(this), so registration, removal and event
 * delivery never overlap.
 */
namespace CyreRa.networkUsage {
	using System;
	using System.Collections.Concurrent;
	using System.Threading;
	using System.Collections.Generic;

	public class NetworkEventController {
		private String className = "NetworkEventController";
		private ConcurrentDictionary<String, WindowNetworkUsage> monitorMap = new ConcurrentDictionary<String, WindowNetworkUsage>();
		private NetworkEventProducer eventProducer = null;
		private Thread ETWThread;
		private bool isEventControllerClose = false;

		private CmonLogger cmonLogger;
		private int debugLevel;

		/// <summary>
		/// Logger and debug level are overwritten by every caller, outside the lock. Only the call
		/// that creates the producer returns true; after closeEventProducer clears it, the next
		/// call starts a fresh thread.
		/// </summary>
		public bool checkAndStartEventProducer(CmonLogger cmonLogger, int debugLevel) {
			this.cmonLogger = cmonLogger;
			this.debugLevel = debugLevel;

			lock (this) {
				try {
					if(eventProducer == null) {
						eventProducer = new NetworkEventProducer (this, cmonLogger);
						ETWThread = new System.Threading.Thread(new System.Threading.ThreadStart(eventProducer.StartEtwSession));
						ETWThread.Name = "ETW_Thread";
						ETWThread.Start();
						cmonLogger.monitorInfoLog (className, "checkAndStartEventProducer", "Start TraceEventSession as thread");
						return true;
					} else {
						return false;
					}
				} catch(Exception exception) {
					cmonLogger.monitorStackTraceLog (className, "checkAndStartEventProducer", "Exception occured to start ETW Thread", exception);
					return false;
				}
			}
		}

		internal void addMonitorEntry(String monitorKey, WindowNetworkUsage windowNetworkUsage) {
			lock (this) {
				try {
					// TryAdd returns false on a duplicate key, leaving the first monitor
					// registered under that key.
					monitorMap.TryAdd (monitorKey, windowNetworkUsage);
					cmonLogger.monitorInfoLog (className, "addMonitorEntry", "Monitor (" + monitorKey + ") has been added in monitorMap. Date = "  + DateTime.Now.ToString());;
				} catch(Exception exception) {
					cmonLogger.monitorStackTraceLog (className, "addMonitorEntry", "Unable to add monitor (" + monitorKey + ") in monitorMap. Exception", exception);;
				}
			}
		}

		/// <summary>
		/// Called on the ETW thread for every TCP send or receive; one exception ends delivery of
		/// this event to any monitors not yet visited.
		/// </summary>
		internal void setData(int processID, string processName, System.Net.IPAddress destinationIP, int dataSize, byte dataMode) {
			lock (this) {
				try {
					foreach (KeyValuePair<String, WindowNetworkUsage> monitorEntry in monitorMap) {
						WindowNetworkUsage windowNetworkUsage = monitorEntry.Value;

						String vectorName = null;
						if (monitorEntry.Key.Contains("process")) {
							vectorName = processName + "_" + processID.ToString ();
						} else {
							vectorName = destinationIP.ToString ();
						}

						windowNetworkUsage.parseVectorAndData (vectorName, dataSize, dataMode);

						if(debugLevel >= CmonLogger.DEV_LEVEL) {
							cmonLogger.monitorInfoLog (className, "setData", "Data for monitor = " + monitorEntry.Key + ", vector = "  + vectorName + ", data = " + dataSize.ToString ());
						}
					}
				} catch (Exception exception) {
					cmonLogger.monitorStackTraceLog (className, "setData", "Exception occured to setting data.", exception);;
				}

			}
		}

		public void removeMonitorFromMap(String monitor) {
			lock (this) {
				try {
					WindowNetworkUsage networkUsage = null;
					// Removing an absent key does nothing, but the empty check still runs, so the
					// producer closes whenever the map ends up empty.
					monitorMap.TryRemove (monitor, out networkUsage);
					cmonLogger.monitorInfoLog (className, "removeMonitorFromMap", "Monitor (" + monitor + ") removed from monitorMap.");
					if (monitorMap.Count == 0) {
						cmonLogger.monitorInfoLog (className, "removeMonitorFromMap", "All Network Usage monitors has been stopped so closing Event Producer...");
						closeEventProducer ();
					}
				} catch(Exception exception) {
					cmonLogger.monitorStackTraceLog (className, "removeMonitorFromMap", "Exception occured to remove monitor [" + monitor + "] from monitorMap.", exception);;
				}
			}
		}


		/// <summary>
		/// Called with the controller lock held from removeMonitorFromMap, and without it from the
		/// producer's own error handler.
		/// </summary>
		internal void closeEventProducer() {
			cmonLogger.monitorInfoLog (className, "closeEventProducer", "Closing Producer (ETW) Thread...");

			try {
				// Thread.Abort raises ThreadAbortException inside the ETW thread, where
				// StartEtwSession catches it; leaving its using block disposes the trace session.
				ETWThread.Abort ();
			} catch(ThreadAbortException) {
			}
				
			eventProducer = null;
			isEventControllerClose = true;
			cmonLogger.monitorInfoLog (className, "closeEventProducer", "Producer (ETW) Thread aborted.");
		}

		/// <summary>
		/// True once closeEventProducer has run.
		/// </summary>
		public bool isClosedEventController() {
			return isEventControllerClose;
		}
	}
}
