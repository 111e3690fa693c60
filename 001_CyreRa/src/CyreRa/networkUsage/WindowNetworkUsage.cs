/*
 * A monitor that reports per-vector network throughput in bytes per second, fed by the shared ETW
 * session. Its own thread runs getData, which first registers with NetworkEventController and then
 * calls sendOutput once per interval. Between calls the ETW thread adds byte counts through
 * parseVectorAndData; sendOutput turns the totals into rates, gives each new vector a sequence ID,
 * reports quiet vectors as NaN and later deletes them, then clears the totals and restarts the
 * timing window. Both sides lock on this object, so events never land in a map while it is being
 * reported.
 */
namespace CyreRa.networkUsage {
	using System;
	using System.Net.Sockets;
	using System.Text;
	using CyreRa.monitor;
	using System.Threading;
	using System.Collections.Generic;
	using System.Linq;

	public class WindowNetworkUsage : Generic_monitor {
		/// <summary>
		/// Byte totals for one vector in one interval; both fields start at 0, so a vector seen
		/// only receiving reports 0 sent.
		/// </summary>
		private class NetworkUsageModel {
			private double receviedData;
			private double sendData;

			public double getReceviedData() {
				return this.receviedData;
			}

			public void setReceviedData(double receviedData) {
				this.receviedData = receviedData;
			}

			public double getSendData() {
				return this.sendData;
			}

			public void setSendData(double sendData) {
				this.sendData = sendData;
			}

			public void clear() {
				this.receviedData = double.NaN;
				this.sendData = double.NaN;
			}

			public override string ToString() {
				return string.Format("Received Data : {0}, Send Data : {1}", this.receviedData, this.sendData);
			}
		}

		private NetworkEventController netEventController;

		/// <summary>
		/// Per known vector, the number of consecutive quiet intervals already reported as NaN.
		/// </summary>
		private Dictionary<String, int> occuranceVecMap = new Dictionary<string, int> ();
		/// <summary>
		/// Vector name to numeric ID; after its first output line a vector is identified by ID
		/// alone.
		/// </summary>
		private Dictionary<String, int> vectorSeqIdMap = new Dictionary<string, int> ();
		/// <summary>
		/// Bytes gathered since the last sendOutput; emptied after every report.
		/// </summary>
		private Dictionary<String, NetworkUsageModel> vectorDataMap = new Dictionary<string, NetworkUsageModel> ();
		/// <summary>
		/// Start of the current reporting window and the divisor for every rate.
		/// </summary>
		private DateTime m_EtwStartTime;

		private string monitorType;
		/// <summary>
		/// Registration key in the controller, e.g. type "process" and test run "12" give
		/// "process_12"; the controller's "process" substring test on it decides how vectors are
		/// named.
		/// </summary>
		private string monitorType_TR; // For Map Key
		/// <summary>
		/// Next ID to hand out; it only grows, so an ID freed by DELETE_VECTOR is not reused.
		/// </summary>
		private int vecSeqNum;

		public WindowNetworkUsage(MonParameters monParameters, WindowMonArgs windowMonArgs, MonitorDataContainer dataContainer, NetworkEventController netEventController) {
			this.ce = "WindowNetworkUsage";
			this.windowMonArgs = windowMonArgs;
			this.monParameters = monParameters;
			this.dataContainer = dataContainer;
			this.netEventController = netEventController;

			monitorType = windowMonArgs.getMonitorType();
			debugLevel = windowMonArgs.getDebugLevel ();

			strTestRun = monParameters.getTestRun();
			String logFileName = strTestRun + "_" + monParameters.getMonPartitionID();
			String folder = "TR" + strTestRun;
			cmonLogger = new CmonLogger (logFileName, folder);

			// An empty type falls back to "process", so traffic is then grouped per process.
			if (monitorType == null || monitorType.Equals("")) {
				monitorType = "process";
				cmonLogger.monitorInfoLog(ce, "Constructor", "Monitor type is getting null/blank so setting process as default.");
			}

			monitorType_TR = monitorType + "_" + monParameters.getTestRun ();

			if (monParameters.getClientSocket () != null) {
				socket = monParameters.getClientSocket ();
				stream = socket.GetStream ();
			}
		}

		/// <summary>
		/// Runs on the monitor thread; events arriving before addMonitorEntry are not counted for
		/// this monitor.
		/// </summary>
		private void Initialise() {
			m_EtwStartTime = DateTime.Now;
			bool started = netEventController.checkAndStartEventProducer (cmonLogger, debugLevel);
			cmonLogger.monitorInfoLog (ce, "Initialise", "Trace Event Producer Status = " + started);
			netEventController.addMonitorEntry (monitorType_TR, this);
		}

		/// <summary>
		/// Unregisters before delegating to the base close, so the ETW thread stops delivering to
		/// this monitor; the last monitor to leave also stops the producer.
		/// </summary>
		public override void closeMonitor() {
			cmonLogger.monitorInfoLog(ce, "closeMonitor", "NetworkUsage closeMonitors.");
			netEventController.removeMonitorFromMap (monitorType_TR);
			closeMonitor(TalvaRen.MONITOR_RETRY);
		}

		/// <summary>
		/// Runs on the ETW thread. The first event for a vector sets only its own direction; later
		/// events add to it. Example: receive 1500, send 400, receive 500 leave received 2000 and
		/// sent 400. After closeResource the map is null, and the resulting exception is caught and
		/// logged.
		/// </summary>
		public void parseVectorAndData(string vectorName, int dataSize, byte modeCheck) {
			lock (this) {
				try {
					NetworkUsageModel networkUsageModel = null;

					if (!vectorDataMap.TryGetValue (vectorName, out networkUsageModel)) {
						NetworkUsageModel networkUsageModelTmp = new NetworkUsageModel ();
						if (modeCheck == TalvaRen.RECEIVE) {
							networkUsageModelTmp.setReceviedData (dataSize);
						} else if (modeCheck == TalvaRen.SEND) {
							networkUsageModelTmp.setSendData (dataSize);
						}
						vectorDataMap.Add (vectorName, networkUsageModelTmp);
					} else {
						if (modeCheck == TalvaRen.RECEIVE) {
							networkUsageModel.setReceviedData (networkUsageModel.getReceviedData () + dataSize);
						} else if (modeCheck == TalvaRen.SEND) {
							networkUsageModel.setSendData (networkUsageModel.getSendData () + dataSize);
						}
						vectorDataMap[vectorName] = networkUsageModel;
					}
				} catch(Exception exception) {
					cmonLogger.monitorStackTraceLog (ce, "parseVectorAndData", "Exception = ", exception);
				}
			}
		}

		public void closeResource() {
			lock (this) {
				cmonLogger.monitorInfoLog (ce, "closeResource", "Going to close resource.");
				try {
					netEventController.removeMonitorFromMap (monitorType_TR);
					// Nulling the maps ends this monitor's use of them; any later sendOutput or
					// parseVectorAndData call throws and is caught.
					this.vectorDataMap = null;
					this.vectorSeqIdMap = null;
					this.occuranceVecMap = null;
				} catch(Exception exception) {
					cmonLogger.monitorErrorLog (ce, "closeResource", "Exception occured = " + exception);
				}
			}
		}

		public override void startMonitorThread() {
			monitorThread = new System.Threading.Thread(new System.Threading.ThreadStart(getData));
			monitorThread.Name = "NetworkUsageMonitor-" + monitorType_TR;
			monitorThread.Start();
			cmonLogger.monitorInfoLog(ce, "startMonitorThread", "WindowNetworkUsage Thread started!");
		}

		/// <summary>
		/// Initialise runs here rather than in the constructor, so the ETW session starts only once
		/// the monitor thread is running; the loop has no exit of its own.
		/// </summary>
		private void getData() {
			Initialise ();
			while (true) {
				sendOutput ();
				Thread.Sleep (windowMonArgs.getInterval ());
			}
		}

		private void sendOutput() {
			try {
			lock (this) { // events are added under this lock by the event producer's thread
				StringBuilder outputBuffer = new StringBuilder();
				StringBuilder deleteVectorIndex = new StringBuilder();

				// Rates use the real elapsed time of the window, not the configured interval, so a
				// late wake-up does not inflate them.
				double timeDifferenceInSeconds = (DateTime.Now - m_EtwStartTime).TotalSeconds;

				if (debugLevel >= CmonLogger.DEEP_DEBUG) {
					cmonLogger.monitorDebugLog (ce, "sendOutput", "timeDifferenceInSeconds = " + timeDifferenceInSeconds.ToString ());
				}

				foreach (KeyValuePair<String, NetworkUsageModel> pair in vectorDataMap) {
					string vectorName = pair.Key;
					bool isNewVector = false;
					int seqId;

					if (!vectorSeqIdMap.TryGetValue (vectorName, out seqId)) {
						// Every vector with data gets an ID here first, so the ID lookups below
						// always find one.
						vectorSeqIdMap.Add (vectorName, vecSeqNum++);
						isNewVector = true;
					}

					// The monitor ID prefix is added only for single-sample output that is not
					// in-bound; the same test guards the NaN and DELETE_VECTOR lines.
					if (monParameters != null && monParameters.getNumSamples () <= 1 && !windowMonArgs.getIsInBound ()) {
						outputBuffer.Append (monParameters.getMonitorId ()).Append (":");
					}

					outputBuffer.Append (vectorSeqIdMap[vectorName]);

					if (isNewVector) {
						outputBuffer.Append (":" + vectorName);
					}

					if (debugLevel >= CmonLogger.DEEP_DEBUG) {
						cmonLogger.monitorInfoLog (ce, "sendOutput", "Monitor = " + monitorType_TR + "Vector = " + vectorName + ", timeDiff = " + timeDifferenceInSeconds.ToString () 
							+ "\nRecv Data = " + pair.Value.getReceviedData().ToString() + ", Send Data = " + pair.Value.getSendData ().ToString ());
					}

					outputBuffer.Append ("|");
					// Example: 2000 bytes received and 400 sent over 5.0 seconds give 400 and 80;
					// a new vector with ID 3 is written as "3:svc_1234|400", the separator, then
					// "80".
					outputBuffer.Append (Math.Round(pair.Value.getReceviedData () / timeDifferenceInSeconds, 3));
					outputBuffer.Append (WindowClassMapping.monDataseparator);
					outputBuffer.Append (Math.Round(pair.Value.getSendData () / timeDifferenceInSeconds, 3));
					outputBuffer.Append ("\n");
				}

				// Iterates a copy of the pairs, because entries are removed inside the loop and
				// removing from the live dictionary would break enumeration.
				foreach (KeyValuePair<String, int> seqIdMap in vectorSeqIdMap.ToList ()) {
					string vectorName = seqIdMap.Key;
					NetworkUsageModel networkUsageModel = null;

					// missing vector which indicates network connection is close.
					if (!vectorDataMap.TryGetValue (vectorName, out networkUsageModel)) {
						int numOccurance;

						// The first quiet interval only starts the count and writes nothing; each
						// later one writes a NaN row and adds one.
						if (!occuranceVecMap.TryGetValue (vectorName, out numOccurance)) {
							occuranceVecMap.Add (vectorName, 0);
						} else {
							if (monParameters != null && monParameters.getNumSamples () <= 1 && !windowMonArgs.getIsInBound ()) {
								outputBuffer.Append (monParameters.getMonitorId ()).Append (":");
							}

							outputBuffer.Append (vectorSeqIdMap[vectorName] + "|");
							outputBuffer.Append (double.NaN);
							outputBuffer.Append (WindowClassMapping.monDataseparator);
							outputBuffer.Append (double.NaN);
							outputBuffer.Append ("\n");

							occuranceVecMap[vectorName] = occuranceVecMap[vectorName] + 1;

							if (debugLevel >= CmonLogger.DEEP_DEBUG) {
								cmonLogger.monitorDebugLog (ce, "sendOutput", "Vector Persist count = " + occuranceVecMap [vectorName] + " for vector = " + vectorName);
							}
						}
					} else {
						// Data arrived, so the quiet count restarts; the indexer also creates the
						// entry if it is missing.
						occuranceVecMap [vectorName] = 0;
					}



					// The short-circuit means occuranceVecMap is read only for quiet vectors,
					// which always have an entry by now. With a limit of 2, a vector that goes
					// quiet writes nothing in interval 1, NaN in intervals 2 and 3, and is deleted
					// in interval 3; with a limit of 0 it is deleted at once without a NaN row.
					if (!vectorDataMap.TryGetValue (vectorName, out networkUsageModel) && occuranceVecMap [vectorName] >= windowMonArgs.getMaxVectorPersistCount ()) {
						deleteVectorIndex.Append (vectorSeqIdMap [vectorName] + ":");
						deleteVectorIndex.Append (vectorName + " ");

						vectorSeqIdMap.Remove (vectorName);
						occuranceVecMap.Remove (vectorName);
					}
				}

				if (deleteVectorIndex.Length > 0) {
					if (debugLevel >= CmonLogger.DEEP_DEBUG) {
						cmonLogger.monitorDebugLog (ce, "sendOutput", "Delete Vector = " + deleteVectorIndex.ToString ());
					}

					if (monParameters != null && monParameters.getNumSamples () <= 1 && !windowMonArgs.getIsInBound ()) {
						outputBuffer = outputBuffer.Append (monParameters.getMonitorId ()).Append (":");
					}

					// Pairs are "id:name " separated by spaces, e.g. "DELETE_VECTOR|3:svc_1234 ".
					outputBuffer = outputBuffer.Append ("DELETE_VECTOR|" + deleteVectorIndex + "\n");
				}

				if (debugLevel >= CmonLogger.DEBUG) {
					cmonLogger.monitorDebugLog (ce, "sendOutput", "Data for Monitor [" + monitorType_TR + "]\n" + outputBuffer.ToString());
				}

				// With more than one sample the lines are framed between SAMPLE_BEGIN and
				// SAMPLE_END and carry no per-line monitor ID prefix.
				if (monParameters != null && monParameters.getNumSamples() > 1) {
					sendData("SAMPLE_BEGIN\n");
				}

				foreach (string line in outputBuffer.ToString ().Split (new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
					sendData (line + "\n"); // lines carry their monId: prefix already; a quiet interval sends nothing

				if (monParameters != null && monParameters.getNumSamples() > 1) {
					sendData("SAMPLE_END\n");
				}

				// Clearing the totals and resetting the start time makes the next rate cover only
				// the next window.
				vectorDataMap.Clear ();
				m_EtwStartTime = DateTime.Now;
			}
			}
			catch(Exception exception) {
				// Any failure ends this monitor: the maps are released and the base close runs.
				cmonLogger.monitorStackTraceLog(ce, "sendOutput", "Exception for Monitor [" + monitorType_TR + "]", exception);
				closeResource ();
				closeMonitor ();
			}
		}
	}
}
