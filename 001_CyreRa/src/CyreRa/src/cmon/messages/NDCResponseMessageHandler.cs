/*
 * Turns parsed NDC response messages into changes to shared connection state and to the test-run
 * lifecycle. Each public handler casts the base NDCResponseMessage to its concrete subtype, logs
 * the raw text, and then changes one or more of three things: the NDCServerInfo held for this
 * connection, the ServerAgentHelper's settings and controller address map, or the
 * TestRunObserver's running tests. Test-run controllers and run-command executors are started on
 * new named threads, so the calling thread is not held by their work. Several handlers return an
 * sbyte code: -1 after a switch of SaaS, main or backup NDC or after a SaaS auth error, 1 to stay
 * on the current connection, or ServerAgentStatus.REROUTE_CONNECTION. Whenever the target NDC
 * changes, the map entry under the old address string is removed and re-added under the new one,
 * so the key keeps matching the current connecting mode.
 */
using System;
using System.Threading;
using CyreRa.common;
using Newtonsoft.Json.Linq;

namespace CyreRa
{

    /// <summary>
    /// Every handler reads and writes the same ndcServerInfo instance, so one handler object serves
    /// the NDC connection described by that instance.
    /// </summary>
    class NDCResponseMessageHandler
    {

        /// <summary>
        /// Changed in place by most handlers (connect target, request type, cluster mode, retry
        /// policy, main and rerouted addresses). This same instance is what gets added to the
        /// helper's controller address map.
        /// </summary>
        private NDCServerInfo ndcServerInfo;
        /// <summary>
        /// Supplies the connection type, secure flag, auth token, protocol version, server, tier
        /// and instance names, and the controller address map keyed by the string from
        /// getNDCAddressByConnectingMode.
        /// </summary>
        private ServerAgentHelper helper = null;
        /// <summary>
        /// Used by checkTRExistsWithDiffPartition and handed to RunCommandExecutor. The parse
        /// methods instead use the observer passed in as an argument.
        /// </summary>
        private TestRunObserver testRunObserver;
        private CmonConfig cmonConfig;
        private CmonUtils cmonUtils;

        /// <summary>
        /// Source tag passed to every CmonLogger call from this class.
        /// </summary>
        string className = "NDCResponseMessageHandler";

        /// <summary>
        /// Only stores the references and checks none of them, so a null ndcServerInfo or helper
        /// fails later, on first use inside a handler.
        /// </summary>
        public NDCResponseMessageHandler(NDCServerInfo ndcServerInfo, ServerAgentHelper helper, TestRunObserver testRunObserver, CmonConfig cmonConfig, CmonUtils cmonUtils)
        {
            this.ndcServerInfo = ndcServerInfo;
            this.helper = helper;
            this.testRunObserver = testRunObserver;
            this.cmonConfig = cmonConfig;
            this.cmonUtils = cmonUtils;
        }

        /// <summary>
        /// Asks the observer whether this test run is already running under another partition, and
        /// if so stops that older run so that two partitions of one test do not run together. Any
        /// exception is logged and swallowed, so a failed lookup never blocks the start that
        /// follows. Example: testRunNum "100" with partition "3" arriving while the observer
        /// reports " 2 " stops "100_2".
        /// </summary>
        private void checkTRExistsWithDiffPartition(string testRunNum, string partition)
        {
            try
            {
                string stuck_test_partitionId = this.testRunObserver.isTRExistsWithDiffPartition(testRunNum, partition);
                // A null or empty answer means no other partition of this test run is active.
                if (stuck_test_partitionId != null && stuck_test_partitionId.Length > 0)
                {
                    // Trim strips whitespace around the returned partition id, so the key matches
                    // the testRun_partition form used for controller keys.
                    string stuck_test_partitionTestId = testRunNum + "_" + stuck_test_partitionId.Trim();
                    CmonLogger.infoLog(this.className, "checkTRExistsWithDiffPartition", "Going to stop testRunController for [" + stuck_test_partitionTestId + "] as new request with testRun_Partition [" + testRunNum + "_" + partition + "] received.");
                    this.testRunObserver.setStopTest(stuck_test_partitionTestId);
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(this.className, "checkTRExistsWithDiffPartition", "Exception - " + e);
            }
        }

        /// <summary>
        /// Makes sure a controller exists for the message's test run key, creating one if needed,
        /// and then passes the monitor list to the observer. The argument order differs from
        /// parseStartTestRunMessage: the observer comes before testRunMgr.
        /// </summary>
        public void parseMonitorConfigMessage(NDCResponseMessage responseMessage, TestRunObserver testRunObserver, TestRunMgr testRunMgr, string message)
        {
            NDCMonitorConfigMessage monitorConfigMessage = (NDCMonitorConfigMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Message from NDC for Monitor = " + message);
            // A missing monitor list is only logged. Execution continues, and updateMonitorList
            // still receives the message.
            if(monitorConfigMessage.getMonitorList() == null)
            {
                CmonLogger.debugLog(className, "parseMonitorConfigMessage", "Monitor List is not avialable in message. NDC [" + ndcServerInfo?.ToString() + "] " + monitorConfigMessage?.ToString());

            }
            // A monitor config can arrive for a test that was never started. In that case a
            // controller is built and started here, ahead of the monitor update below.
            if (!testRunObserver.isTestControllerExist(monitorConfigMessage.getTestRunKey()))
            {
                CmonLogger.debugLog(className, "parseMonitorConfigMessage", "Monitor List is received from NDC [ "+ ndcServerInfo?.ToString() + "] but Test Run (" + monitorConfigMessage.getTestRun() + "_" + monitorConfigMessage.getPartitionId() + ") is not started. Test Run is starting before trigger monitors");
                // Any other partition of the same test run is stopped before the new partition's
                // controller starts.
                this.checkTRExistsWithDiffPartition(monitorConfigMessage.getTestRun(), monitorConfigMessage.getPartitionId().ToString());
                // The controller shares this handler's server info, utils, config and helper, and
                // takes the caller's testRunMgr and observer. The progress interval comes from the
                // message.
                TestRunController testRunController = new TestRunController.TestRunControllerBuilder(monitorConfigMessage.getTestRun(), monitorConfigMessage.getPartitionId(),testRunObserver).
                     setServerInfo(this.ndcServerInfo).
                         setProgressInterval(monitorConfigMessage.getProgressInterval()).
                             setTestRunMgr(testRunMgr).
                             setCmonUtils(cmonUtils).
                             setCmonConfig(this.cmonConfig).
                             setAgentHelper(helper).
                             build();
                // The thread name carries testRun_partition so the thread can be matched to its
                // test in logs and thread dumps.
                Thread testRun = new Thread(new ThreadStart(testRunController.run));
                testRun.Name = "Test Run Controller [" + monitorConfigMessage.getTestRun() + "_" + monitorConfigMessage.getPartitionId() + "]";
                testRun.Start();
            }
            // The update result is only logged. A false result does not change control flow.
            bool isMonitorsUpdated = testRunObserver.updateMonitorList(monitorConfigMessage);
            CmonLogger.debugLog(className, "parseMonitorConfigMessage", "Test Run [ Test Run = " + monitorConfigMessage.getTestRun() + ", Partition Id = " + monitorConfigMessage.getPartitionId() + "].  Monitor Update Status = " + isMonitorsUpdated);
        }

        /// <summary>
        /// Starts a controller thread for a new test run and ignores a repeated start for a key
        /// that already has a controller. Its argument order differs from
        /// parseMonitorConfigMessage: testRunMgr comes before the observer.
        /// </summary>
        public void parseStartTestRunMessage(NDCResponseMessage responseMessage, TestRunMgr testRunMgr, TestRunObserver testRunObserver, string message)
        {
            NDCTestRunMessage testRunMessage = (NDCTestRunMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC for New Test Run = " + message);
            // The duplicate check comes before checkTRExistsWithDiffPartition, so a repeated start
            // never stops another partition.
            if (testRunObserver.isTestControllerExist(testRunMessage.getTestRunKey()))
            {
                CmonLogger.debugLog(className, "parseStartTestRunMessage", "Duplicate Start Test Run message received from NDC [" + testRunMessage + "], Message = " + testRunMessage);
                CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Duplicate Start Test Run message received from NDC [" + testRunMessage + "], Message = " + testRunMessage);
                return;
            }
            // The partition id is converted to a string because the observer compares partitions
            // as text.
            checkTRExistsWithDiffPartition(testRunMessage.getTestRun(), testRunMessage.getPartitionId().ToString());
            CmonLogger.debugLog(className, "parseStartTestRunMessage", "Parse start Helper ="+helper);

            // The controller is built and its run method bound in one expression. This method
            // keeps no reference to it; the thread is what runs it.
            Thread testRun = new Thread(new ThreadStart(new TestRunController.TestRunControllerBuilder(testRunMessage.getTestRun(), testRunMessage.getPartitionId(),testRunObserver).
                 setServerInfo(this.ndcServerInfo).
                     setProgressInterval(testRunMessage.getProgressInterval()).
                         setCmonUtils(cmonUtils).
                         setCmonConfig(this.cmonConfig).
                         setTestRunMgr(testRunMgr).
                         setAgentHelper(helper).
                         build().run));
            testRun.Name = "Test Run Controller [" + testRunMessage.getTestRun() + "_" + testRunMessage.getPartitionId() + "]";
            testRun.Start();
            CmonLogger.debugLog(className, "parseStartTestRunMessage", "New Test Run has been started. " + testRunMessage);
        }

        /// <summary>
        /// Copies whichever of the server, tier and instance names are present into the helper; a
        /// null field leaves the helper's earlier value. It then applies the cluster mode flag.
        /// </summary>
        public void logNDCServerInfoResponse(NDCResponseMessage responseMessage, string message)
        {

            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Message from NDC = " + message);
            NDCServerInfoMessage ndcServerInfoMessage = (NDCServerInfoMessage)responseMessage;
            if (ndcServerInfoMessage.ServerName != null)
            {
                CmonLogger.debugLog(className, "logNDCServerInfoResponse", "Server is found = " + ndcServerInfoMessage.ServerName);
                helper.setServerName(ndcServerInfoMessage.ServerName);
                CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Recieved Server from NDC = " + ndcServerInfoMessage.ServerName);
            }
            if (ndcServerInfoMessage.TierName != null)
            {
                CmonLogger.debugLog(className, "logNDCServerInfoResponse", "Tier is found = " + ndcServerInfoMessage.TierName);
                helper.setTierName(ndcServerInfoMessage.TierName);
                CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Recieved Tier from NDC = " + ndcServerInfoMessage.TierName);
            }
            if (ndcServerInfoMessage.IntanceName != null)
            {
                CmonLogger.debugLog(className, "logNDCServerInfoResponse", "Instance is found = " + ndcServerInfoMessage.IntanceName);
                helper.setInstanceName(ndcServerInfoMessage.IntanceName);
                CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Recieved Instance from NDC = " + ndcServerInfoMessage.IntanceName);
            }
            // A cluster mode of -1 or less means the field was not sent. A value of 1 enables
            // cluster mode. Any other non-negative value disables it and points the connection
            // back to the master NDC.
            if (ndcServerInfoMessage.getClusterMode() > -1)
            {
                if (ndcServerInfoMessage.getClusterMode() == 1)
                {
                    ndcServerInfo.setClusterMode(true);
                }
                else
                {
                    // Disabling cluster mode also resets the request type and the connect target
                    // to master, so the next connection does not go to an assigned or backup NDC.
                    ndcServerInfo.setClusterMode(false);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                }
                CmonLogger.debugLog(className, "logNDCServerInfoResponse", "Updateing cluster mode status = " + ndcServerInfo.isClusterMode().ToString());
            }
        }

        /// <summary>
        /// Handles the SaaS controller's reply. On a status code above 0 it only logs the error.
        /// Otherwise it retargets the connection to the main NDC with the host, port, protocol,
        /// token and protocol version from the message. It returns -1 on both paths, and the final
        /// log line states that the SaaS connection is being broken.
        /// </summary>
        public sbyte switchFromSaasToMainNDC(NDCResponseMessage responseMessage, string message)
        {
            NDCSaasMessage ndcSaasMessage = (NDCSaasMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC = " + ndcSaasMessage.toString());
            if(ndcSaasMessage.getStatusCode() > 0)
            {
                CmonLogger.infoLog(className, "switchFromSaasToMainNDC", "Error Status comming from Saas controller. Error code = " + ndcSaasMessage.getErrorCode() + ", Error Message = " + ndcSaasMessage.getErrorMsg());
            }
            else
            {
                CmonLogger.infoLog(className, "switchFromSaasToMainNDC", "Going to switch Saas controller to Main NDC");            
                // Read before setConnectNDC changes the target, so this value names the SaaS entry
                // that must be removed from the controller map below.
                string connInfo = this.ndcServerInfo.getNDCAddressByConnectingMode();            
                ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                // The connection type is replaced only when a protocol is present; otherwise the
                // helper keeps its previous type.
                if (ndcSaasMessage.getProtocol() != null)
                {
                   helper.setConnectionType(ndcSaasMessage.getProtocol());
                }
                // The secure flag is set only for "WSS" in any letter case. Any other protocol
                // clears it, and so does an absent one. Example: "wss" gives true; "WS" or null
                // gives false.
                if (ndcSaasMessage.getProtocol() != null && ndcSaasMessage.getProtocol().Equals("WSS", StringComparison.OrdinalIgnoreCase))
                {
                    helper.setSecuredConn(true);
                }
                else
                {
                    helper.setSecuredConn(false);
                }
                NDCServerAddress ndcServerAddress = null;
                // The first switch creates a PRIMARY address using the secure flag just set. Later
                // switches update only the host and port of the existing address, so its earlier
                // secure setting is kept.
                if (ndcServerInfo.getMainNDCServer() == null)
                {
                    ndcServerAddress = new NDCServerAddress(ndcSaasMessage.getHost(), ndcSaasMessage.getPort(), NDCServerAddress.PRIMARY,helper.IsSecuredConn());
                    ndcServerInfo.setMainNDCServer(ndcServerAddress);
                    CmonLogger.infoLog(className, "switchFromSaasToMainNDC", "Saas Info = " + connInfo + ", Setting Main NDC [" + ndcSaasMessage.getHost() + ":" + ndcSaasMessage.getPort() + "]");
                }
                else
                {
                    ndcServerAddress = ndcServerInfo.getMainNDCServer();
                    ndcServerAddress.getConnectionInfo().setHost(ndcSaasMessage.getHost());
                    ndcServerAddress.getConnectionInfo().setPort(ndcSaasMessage.getPort());
                    CmonLogger.infoLog(className, "switchFromSaasToMainNDC", "Saas Info " + connInfo + ", Updating Main NDC Host and Port [" + ndcSaasMessage.getHost() + ":" + ndcSaasMessage.getPort() + "]");
                }
                // Re-keys the map: the entry under the old SaaS address is removed and the same
                // server info is added under the main NDC address. TryAdd does nothing if that key
                // is already present.
                if (helper.getControllerAddressMap().ContainsKey(connInfo))
                {
                    CmonLogger.infoLog(className, "switchFromSaasToMainNDC", "Removing Server Agent Connection Info form ServerAgent Controller Map = " + connInfo);
                    NDCServerInfo removedServerInfo;
                    helper.getControllerAddressMap().TryRemove(connInfo, out removedServerInfo);
                }
                helper.getControllerAddressMap().TryAdd(ndcServerInfo.getNDCAddressByConnectingMode(), ndcServerInfo);
                // The token and protocol version are copied as received, without a null check.
                helper.setAuthToken(ndcSaasMessage.getAuthtoken());
                helper.setProtoVersion(ndcSaasMessage.getProtoVer());
            }
            CmonLogger.infoLog(className, "switchFromSaasToMainNDC", ndcServerInfo.getNDCAddressByConnectingMode() + "\nGoing to break connection from Saas\n\n" + helper.getControllerAddressMap());
            return -1;
        }

        /// <summary>
        /// Applies a server status reply. It returns -1 when the connection has to be made again:
        /// on a SaaS auth error, or after switching between master and backup. Otherwise it returns
        /// 1.
        /// </summary>
        public sbyte updateNDCServerInfo(NDCResponseMessage responseMessage, string message)
        {
            NDCServerStatusMessage serverStatusMessage = (NDCServerStatusMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC = " + message);
            CmonLogger.debugLog(className, "updateNDCServerInfo", "Recieved message from NDC [" + ndcServerInfo.ToString() + "] = " + serverStatusMessage.ToString());
            // In SaaS mode an ERROR result, in any letter case, ends processing with -1. Retry,
            // cluster and state fields in the same message are then ignored.
            if (ndcServerInfo.isSaasMode() && serverStatusMessage.getResult().Equals("ERROR", StringComparison.OrdinalIgnoreCase))
            {
                CmonLogger.infoLog(className, "updateNDCServerInfo", ndcServerInfo.getNDCAddressByConnectingMode() + ", Error Code = " + serverStatusMessage.getErrorCode() + ", Auth Token is not valid send by NDC " + serverStatusMessage.getErrorMsg());
                // Only a non-negative error code retargets the connection to the SaaS controller
                // with the SaaS protocol. A negative code returns -1 with the target unchanged.
                if (serverStatusMessage.getErrorCode() > -1)
                {
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_SAAS_CONTROLLER);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.SAAS_CONN_REQUEST);
                    helper.setConnectionType(helper.getSaasProtocol());
                }
                return -1;
            }
            // The retry count and the interval each overwrite the policy only when positive; 0 or
            // a negative value keeps the current setting.
            if (serverStatusMessage.getMaxRetry() > 0)
            {
                CmonLogger.debugLog(className, "updateNDCServerInfo", "Recieved Max Retry Connection from NDC, updating into memory = " + serverStatusMessage.getMaxRetry());
                ndcServerInfo.getNDCRetryPolicy().setRetryCount(serverStatusMessage.getMaxRetry());
            }
            if (serverStatusMessage.getRetryInterval() > 0)
            {
                CmonLogger.debugLog(className, "updateNDCServerInfo", "Recieved Retry Interval from NDC, updating into memory = " + serverStatusMessage.getRetryInterval());
                ndcServerInfo.getNDCRetryPolicy().setTimeInterval(serverStatusMessage.getRetryInterval());
            }
            // Same cluster rule as in logNDCServerInfoResponse: 1 enables; any other non-negative
            // value disables it and resets to master.
            if (serverStatusMessage.getClusterMode() > -1)
            {
                if (serverStatusMessage.getClusterMode() == 1)
                {
                    ndcServerInfo.setClusterMode(true);
                }
                else
                {
                    ndcServerInfo.setClusterMode(false);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                }
                CmonLogger.debugLog(className, "updateNDCServerInfo", "Updateing cluster mode status = " + ndcServerInfo.isClusterMode().ToString());
            }
            // A null or empty state logs the active NDC and falls through to return 1.
            if (serverStatusMessage.getState() != null && !serverStatusMessage.getState().Equals(""))
            {
                CmonLogger.debugLog(className, "updateNDCServerInfo", "Recieved NDC State " + serverStatusMessage.getState());
                // A SWITCH_NDC state always resets the request type to master, even when no backup
                // is configured and the connection stays on primary.
                if (serverStatusMessage.getState().Equals(ServerAgentStatus.SWITCH_NDC))
                {
                    CmonLogger.debugLog(className, "updateNDCServerInfo", "Connection is going to made with primary, hence changing the request type to 1");
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                    // The target flips only when more backups are listed than
                    // NDC_BACKUP_AVAILABLE. A master target becomes backup, and any other target
                    // (backup, assigned or SaaS) becomes master.
                    if (ndcServerInfo.getBackupNDCServerList().Count > ServerAgentStatus.NDC_BACKUP_AVAILABLE)
                    {                     
                        // Captured before the flip, so it names the map entry of the NDC being
                        // left.
                        string connInfo = this.ndcServerInfo.getNDCAddressByConnectingMode();
                        if (ndcServerInfo.getConnectNDC() == NDCServerInfo.CONNECT_MASTER_NDC)
                        {
                            ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_BACKUP_NDC);
                        }
                        else
                        {
                            ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                        }
                        CmonLogger.debugLog(className, "updateNDCServerInfo", "Connected NDC [" + ndcServerInfo.getActiveNDCAddress() + "] has been down, switching to alternative NDC Controller " + ndcServerInfo.getNDCAddressByConnectingMode());
                        CmonLogger.monitorLog(className, "NDC[" + connInfo + "]", -1, "Connected NDC [" + ndcServerInfo.getActiveNDCAddress() + "] has been down, switching to alternative NDC Controller " + ndcServerInfo.getNDCAddressByConnectingMode());
                        if (helper.getControllerAddressMap().ContainsKey(connInfo))
                        {
                            CmonLogger.infoLog(className, "updateNDCServerInfo", "Removing Server Agent Connection Info [" + connInfo + "] form ServerAgent Controller Map.");
                            NDCServerInfo removedServerInfo;
                            helper.getControllerAddressMap().TryRemove(connInfo, out removedServerInfo);
                        }
                        helper.getControllerAddressMap().TryAdd(ndcServerInfo.getNDCAddressByConnectingMode(), ndcServerInfo);
                        // -1 signals that the connection must be rebuilt against the newly
                        // selected NDC.
                        return -1;
                    }      
                    else
                    {
                        // Without enough backups the target is left as it is, and the method
                        // returns 1 after the request type has already been set to master.
                        CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Primary NDC [" + ndcServerInfo.getActiveNDCAddress() + " has been] down, but back up NDC is not configured, so will continue on primary server");
                        CmonLogger.debugLog(className, "updateNDCServerInfo", "Primary NDC [" + ndcServerInfo.getActiveNDCAddress() + "] has been down, but back up NDC is not configured, so will continue on primary server");
                    }
                }
            }
            else
            {
                CmonLogger.debugLog(className, "updateNDCServerInfo", "Server Agent connection with Active NDC = " + ndcServerInfo.getActiveNDCAddress());
            }
            return 1;
        }

        /// <summary>
        /// Applies retry and cluster settings from a blacklist reply, using the same positive-only
        /// retry rule and the same cluster rule as updateNDCServerInfo. It returns nothing. The
        /// connect target changes only when cluster mode is sent with a value other than 1.
        /// </summary>
        public void handleBlackListMessage(NDCResponseMessage responseMessage, string message)
        {
            NDCBlackListMessage blackListMessage = (NDCBlackListMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC = " + message);
            if (blackListMessage.getMaxRetry() > 0)
            {
                ndcServerInfo.getNDCRetryPolicy().setRetryCount(blackListMessage.getMaxRetry());
            }
            if (blackListMessage.getRetryInterval() > 0)
            {
                ndcServerInfo.getNDCRetryPolicy().setTimeInterval(blackListMessage.getRetryInterval());
            }
            if (blackListMessage.getClusterMode() > -1)
            {
                if (blackListMessage.getClusterMode() == 1)
                {
                    ndcServerInfo.setClusterMode(true);
                }
                else
                {
                    ndcServerInfo.setClusterMode(false);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                }
                // This log is written only inside the cluster branch, so a message without cluster
                // mode updates the retry policy silently.
                CmonLogger.debugLog(className, "handleBlackListMessage", "Updated cluster mode status = " + ndcServerInfo.isClusterMode().ToString()+", Retry Policy = "+ndcServerInfo.getNDCRetryPolicy());                
            }
        }

        /// <summary>
        /// Records the assigned (rerouted) NDC address and then picks the next target from the
        /// cluster flag. The connection type is set on the agentHelper argument, while the secure
        /// flag and the controller map come from this handler's helper field.
        /// </summary>
        public sbyte handleRerouteMessage(NDCResponseMessage responseMessage, ServerAgentHelper agentHelper, string message)
        {
            NDCRerouteConnMessage rerouteConnMessage = (NDCRerouteConnMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Reroute Message from NDC = " + message);
            ReroutedNDCServerInfo reroutedNDCServerInfo = ndcServerInfo.getReroutedNDCServerInfo();
            // The first reroute creates a REROUTED address using the helper's current secure flag.
            // Later reroutes change only the host and port of the existing address.
            if (reroutedNDCServerInfo == null)
            {
                reroutedNDCServerInfo = new ReroutedNDCServerInfo(new NDCServerAddress(rerouteConnMessage.getReRouteNDChost(), rerouteConnMessage.getReRouteNDCPort(), NDCServerAddress.REROUTED,helper.IsSecuredConn()));
                CmonLogger.debugLog(className, "handleRerouteMessage", "Setting assigned NDC [" + rerouteConnMessage.getReRouteNDChost() + ":" + rerouteConnMessage.getReRouteNDCPort() + "]");
                ndcServerInfo.setReroutedNDCServerInfo(reroutedNDCServerInfo);
            }
            else
            {
                reroutedNDCServerInfo.getNdcAddress().getConnectionInfo().setHost(rerouteConnMessage.getReRouteNDChost());
                reroutedNDCServerInfo.getNdcAddress().getConnectionInfo().setPort(rerouteConnMessage.getReRouteNDCPort());
                CmonLogger.debugLog(className, "handleRerouteMessage", "Updating assigned NDC [" + rerouteConnMessage.getReRouteNDChost() + ":" + rerouteConnMessage.getReRouteNDCPort() + "]");
            }
            // The request type shown here is set only in the cluster-enabled branch below.
            CmonLogger.debugLog(className, "handleRerouteMessage", "Setting rerouting request to connect assigned NDC [" + rerouteConnMessage.getReRouteNDChost() + ":" + rerouteConnMessage.getReRouteNDCPort() + "] and connection request type = " + NDCServerInfo.SECONDARY_CONN_REQUEST);
            if (rerouteConnMessage.getMaxRetryCount() > 0)
            {
                ndcServerInfo.getNDCRetryPolicy().setRetryCount(rerouteConnMessage.getMaxRetryCount());
            }
            if (rerouteConnMessage.getRetryInterval() > 0)
            {
                ndcServerInfo.getNDCRetryPolicy().setTimeInterval(rerouteConnMessage.getRetryInterval());
            }
            CmonLogger.debugLog(className, "handleRerouteMessage", "Updated Retry Policy = " + ndcServerInfo.getNDCRetryPolicy());
            // The protocol is applied without a null check, unlike switchFromSaasToMainNDC.
            agentHelper.setConnectionType(rerouteConnMessage.getReRouteProtocol());
            CmonLogger.debugLog(className, "handleRerouteMessage", "Updated Connection Type = " + agentHelper.getConnectionType());
            if (rerouteConnMessage.getClusterMode() > -1)
            {
                // Captured before any retarget, so it names the map entry to remove if the target
                // changes.
                string connInfo = this.ndcServerInfo.getNDCAddressByConnectingMode();
                // Cluster mode 1 moves the connection to the assigned NDC with a secondary
                // request, re-keys the map and returns REROUTE_CONNECTION.
                if (rerouteConnMessage.getClusterMode() == 1)
                {                    
                    ndcServerInfo.setClusterMode(true);
                    CmonLogger.debugLog(className, "handleRerouteMessage", "Updated cluster mode status " + ndcServerInfo.isClusterMode().ToString());
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_ASSIGNED_NDC);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.SECONDARY_CONN_REQUEST);
                    CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Cluster Mode is enabled, Connection will switch to NDC[" + rerouteConnMessage.getReRouteNDChost() + ":" + rerouteConnMessage.getReRouteNDCPort() + "] and connection request type = " + NDCServerInfo.SECONDARY_CONN_REQUEST);
                    if (helper.getControllerAddressMap().ContainsKey(connInfo))
                    {
                        CmonLogger.infoLog(className, "handleRerouteMessage", "Removing Server Agent Connection Info [" + connInfo + "] form ServerAgent Controller Map.");
                        NDCServerInfo removedServerInfo;
                        helper.getControllerAddressMap().TryRemove(connInfo, out removedServerInfo);
                    }
                    helper.getControllerAddressMap().TryAdd(ndcServerInfo.getNDCAddressByConnectingMode(), ndcServerInfo);
                    return ServerAgentStatus.REROUTE_CONNECTION;
                }
                else
                {
                    // Any other non-negative value disables cluster mode. This branch needs a main
                    // NDC server to be set, because its host and port are read right away.
                    ndcServerInfo.setClusterMode(false);
                    CmonLogger.debugLog(className, "handleRerouteMessage", "Updated cluster mode status " + ndcServerInfo.isClusterMode().ToString()+", Connect Mode NDC ["+ ndcServerInfo.getNDCAddressByConnectingMode() + "], Master NDC["+ ndcServerInfo.getMainNDCServer().getConnectionInfo().getHost() + ":" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort() + "]");
                    // The current address string is compared with main host + ":" + port. Example:
                    // current "a:1" against main "b:1" differs, so the target moves to master, the
                    // map is re-keyed and REROUTE_CONNECTION is returned.
                    if (!ndcServerInfo.getNDCAddressByConnectingMode().Equals(ndcServerInfo.getMainNDCServer().getConnectionInfo().getHost()+":"+ ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort()))
                    {
                        ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                        ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                        CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Cluster Mode is disabled, Connection will switch to Master NDC[" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getHost() + ":" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort() + "] and connection request type = " + NDCServerInfo.MASTER_CONN_REQUEST);
                        if (helper.getControllerAddressMap().ContainsKey(connInfo))
                        {
                            CmonLogger.infoLog(className, "handleRerouteMessage", "Removing Server Agent Connection Info [" + connInfo + "] form ServerAgent Controller Map.");
                            NDCServerInfo removedServerInfo;
                            helper.getControllerAddressMap().TryRemove(connInfo, out removedServerInfo);
                        }
                        helper.getControllerAddressMap().TryAdd(ndcServerInfo.getNDCAddressByConnectingMode(), ndcServerInfo);
                        return ServerAgentStatus.REROUTE_CONNECTION;
                    }
                    // Already on master: the target and request type are set to master again, the
                    // map is left alone, and 1 is returned so the connection is kept.
                    ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
                    ndcServerInfo.setConnectionRequestType(NDCServerInfo.MASTER_CONN_REQUEST);
                    CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Cluster Mode is disabled, Already connected to Master NDC[" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getHost() + ":" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort() + "] and connection request type = " + NDCServerInfo.MASTER_CONN_REQUEST);
                    return 1;
                }
            }
            // Without a cluster flag (value below 0), only the assigned address, retry policy and
            // protocol change, and REROUTE_CONNECTION is returned with the connect target as it
            // was.
            return ServerAgentStatus.REROUTE_CONNECTION;
        }

        /// <summary>
        /// Only logs a partition switch. The key is built as testRun_partition to check whether a
        /// controller exists, and neither branch changes any state.
        /// </summary>
        public void logPartitionSwitchMessage(NDCResponseMessage responseMessage, TestRunObserver testRunObserver, string message)
        {
            NDCPartitionSwitchMessage partitionSwitchMessage = (NDCPartitionSwitchMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC = " + message);
            string testId = partitionSwitchMessage.getTestRun() + "_" + partitionSwitchMessage.getPartitionId();
            if (testRunObserver.isTestControllerExist(testId))
            {
                CmonLogger.debugLog(className, "logPartitionSwitchMessage", "Recieved Test Run Partition Switch Message from NDC [" + ndcServerInfo?.ToString() + "] = " + partitionSwitchMessage);               
                return;
            }
            CmonLogger.debugLog(className, "logPartitionSwitchMessage", "Recieved Test Run Partition Switch Message from NDC [" + ndcServerInfo?.ToString() + "] = " + partitionSwitchMessage + ", but test [Test Run = " + partitionSwitchMessage.getTestRun() + ", Parition ID = " + partitionSwitchMessage.getPartitionId() + "] is not exist");
        }

        /// <summary>
        /// setStopTest runs before anything is logged. A false result is treated as a duplicate end
        /// message for a test that is no longer in the running map.
        /// </summary>
        public void parseEndTestRunMessage(NDCResponseMessage responseMessage, TestRunObserver testRunObserver, string message)
        {
            NDCEndTestMessage endTestMessage = (NDCEndTestMessage)responseMessage;
            bool isEndTest = testRunObserver.setStopTest(endTestMessage.getTestRunKey());
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC for End Test = " + message);
            if (isEndTest)
            {
                CmonLogger.debugLog(className, "parseEndTestRunMessage", "End Test recieved from NDC [" + ndcServerInfo.ToString() + "], " + endTestMessage);
                return;
            }
            CmonLogger.debugLog(className, "parseEndTestRunMessage", "Duplicate Test recieved from NDC [" + ndcServerInfo.ToString() + "], " + endTestMessage + ", Test already removed from running Test Map " + testRunObserver.printRunningTestMap());
        }

        /// <summary>
        /// Ends monitors only when the message carries a real monitor id, meaning not null, not
        /// "NA" and not empty, and only when a controller exists for its test run key. Every other
        /// case is only logged.
        /// </summary>
        public void parseEndMonitorMessage(NDCResponseMessage responseMessage, TestRunObserver testRunObserver, string message)
        {
            NDCEndMonitorMessage endMonitorMessage = (NDCEndMonitorMessage)responseMessage;
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "Message from NDC for End Monitor  = " + message);
            if (endMonitorMessage.getMonitorID() != null && !endMonitorMessage.getMonitorID().Equals("NA") && !endMonitorMessage.getMonitorID().Equals(""))
            {
                if (testRunObserver.isTestControllerExist(endMonitorMessage.getTestRunKey()))
                {
                    bool isMonitorsUpdated = testRunObserver.endMonitor(endMonitorMessage);
                    CmonLogger.debugLog(className, "parseEndMonitorMessage", "Test Run [ Test Run = " + endMonitorMessage.getTestRun() + ", Partition Id = " + endMonitorMessage.getPartitionId() + "]. End Monitor Update Status = " + isMonitorsUpdated);
                }
                else
                {
                    CmonLogger.debugLog(className, "parseEndMonitorMessage", "Test Run [ Test Run = " + endMonitorMessage.getTestRun() + ", Partition Id = " + endMonitorMessage.getPartitionId() + "] is not running");
                }
            }
            else
            {
                CmonLogger.debugLog(className, "parseEndMonitorMessage", "End Monitor message received from NDC [" + endMonitorMessage.getNDCAddress() + "], but end monitor ids are not received.");
            }
        }

        /// <summary>
        /// This ndcServerInfo parameter hides the field, so both the retry decrement and the
        /// executor use the caller's instance. The executor also receives the field testRunObserver
        /// and runs on its own named thread.
        /// </summary>
        public void parseRunCommandMessage(NDCResponseMessage responseMessage, NDCServerInfo ndcServerInfo)
        {
            NDCRunCommandMessage ndcRunCommandMessage = (NDCRunCommandMessage)responseMessage;
            CmonLogger.debugLog(className, "parseRunCommandMessage", "Received Run Command Request Id = " + ndcRunCommandMessage.RequestId + ", NDC ["+ndcRunCommandMessage.getNDCAddress());
            // Lowers the stored last-connect-retry value by one before the executor starts.
            ndcServerInfo.setLastConnectRetry(ndcServerInfo.getLastConnectRetry() - 1);
            RunCommandExecutor executor = new RunCommandExecutor(ndcRunCommandMessage, cmonConfig, cmonUtils, helper, testRunObserver, ndcServerInfo);
            Thread runCommands = new Thread(new ThreadStart(executor.run));
            runCommands.Name = "Run Command Executor: Request Id = " + ndcRunCommandMessage.RequestId + " NDC [" + ndcRunCommandMessage.getNDCAddress() + "]";
            runCommands.Start();
            CmonLogger.debugLog(className, "parseRunCommandMessage", "RunCommand Executor has been started for Run Command Request Id = " + ndcRunCommandMessage.RequestId + ", NDC [" + ndcRunCommandMessage.getNDCAddress());
        }
        
        /// <summary>
        /// Passes running-test info to the observer. The returned status is only logged.
        /// </summary>
        public void logAndUpdateRunningTestInfo(NDCResponseMessage responseMessage, TestRunObserver testRunObserver)
        {
            RunningTestInfoMessage testInfoMessage = (RunningTestInfoMessage)responseMessage;
            CmonLogger.debugLog(className, "logAndUpdateRunningTestInfo", "Received Test Running Info = "+testInfoMessage);
            bool isTestInfoUpdated = testRunObserver.updateTestRunningInfo(testInfoMessage);
            CmonLogger.debugLog(className, "logAndUpdateRunningTestInfo", "Running Test Info Update Status = "+ isTestInfoUpdated);
        }      
    }

    /// <summary>
    /// Response message for a run-command request. The constructor assigns the inherited
    /// ndcServerInfo member, and the request id is set afterwards through the property.
    /// </summary>
    public class NDCRunCommandMessage : NDCResponseMessage 
    {
        private string requestId;

        public NDCRunCommandMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }
        /// <summary>
        /// Plain backing-field property. It is null until the parser assigns it.
        /// </summary>
        public string RequestId
        {
            get
            {
                return this.requestId;
            }

            set
            {
                this.requestId = value;
            }
        }

        /// <summary>
        /// Calls ToString on ndcServerInfo directly, so a message built with a null server info
        /// throws here.
        /// </summary>
        public override string ToString()
        {
            return $"NDCRunCommandMessage [Request Id={RequestId}, {ndcServerInfo.ToString()}]";
        }
    }
}
