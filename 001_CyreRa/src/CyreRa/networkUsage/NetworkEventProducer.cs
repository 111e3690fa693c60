/*
 * Runs the kernel ETW session on the controller's thread and forwards each TCP/IP receive and send
 * event, with process ID, process name, destination address, size and a direction byte, to
 * NetworkEventController.setData.
 */
namespace CyreRa.networkUsage {
	using System;
	using System.Threading;
	using Microsoft.Diagnostics.Tracing;
	using Microsoft.Diagnostics.Tracing.Parsers;
	using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
	using Microsoft.Diagnostics.Tracing.Session;

	public class NetworkEventProducer {
		String className = "NetworkEventProducer";
		TraceEventSession m_EtwSession;
		NetworkEventController networkEventController;
		CmonLogger cmonLogger;

		public NetworkEventProducer(NetworkEventController networkEventController, CmonLogger cmonLogger) {
			this.networkEventController = networkEventController;
			this.cmonLogger = cmonLogger;
		}

		public void StartEtwSession() {
			try {
				cmonLogger.monitorInfoLog (className, "StartEtwSession", "Start ETW Session. Timestamp = " + System.DateTime.Now.ToString());
				// The kernel session has a single system-wide name and creating it needs
				// administrator rights; a failure here reaches the general catch below.
				using (m_EtwSession = new TraceEventSession(KernelTraceEventParser.KernelSessionName)) {
					m_EtwSession.EnableKernelProvider(KernelTraceEventParser.Keywords.NetworkTCPIP);

					m_EtwSession.Source.Kernel.TcpIpRecv += delegate (TcpIpTraceData data) {
						networkEventController.setData(data.ProcessID, data.ProcessName, data.daddr, data.size, TalvaRen.RECEIVE);
					};

					m_EtwSession.Source.Kernel.TcpIpSend += delegate (TcpIpSendTraceData data) {
						networkEventController.setData(data.ProcessID, data.ProcessName, data.daddr, data.size, TalvaRen.SEND);
					};

					// Process blocks this thread, dispatching events to the handlers above until
					// the session stops or the thread is aborted.
					m_EtwSession.Source.Process();
				}
				cmonLogger.monitorInfoLog (className, "StartEtwSession", "End ETW Session. Timestamp = " + System.DateTime.Now.ToString());
			} catch(ThreadAbortException) {
				// Do nothing.
			} catch(Exception exception) {
				// Closing the producer clears the controller's reference, so a later
				// checkAndStartEventProducer call starts a new session thread.
				cmonLogger.monitorErrorLog (className, "StartEtwSession", "Exception at StartEtwSession: " + exception);
				networkEventController.closeEventProducer ();
			}
		}
	}
}
