/*
 * Runs one control session per NDC controller on its own thread, opening a connection through
 * ConnectionManager and sending a server-info handshake. It then polls on a fixed interval with
 * config requests, reading one response line per loop pass. Each line is parsed into a typed
 * message and routed to NDCResponseMessageHandler, and the status codes from ServerAgentStatus
 * flow back up through the send methods to run(). There, CONNECTION_RETRY closes the session and
 * reconnects, possibly with a new port and protocol chosen during negotiation.
 * requestSequenceCount, nextGetConfigTimeStamp and the shared helper's controller address map are
 * the state the steps depend on, and stopServerAgent needs setServerAgentThread to have been
 * called first.
 */
using commonConnections.api;
using commonConnections.impl;
using CyreRa;
using CyreRa.common;
using System;
using System.Collections.Generic;

namespace CyreRa{

    /// <summary>
    /// Responsible for making, monitoring and parsing and Establishing control connection to NDCServer.
    /// </summary>
    public class ServerAgent : ServerAgentStatus{

    	/// <summary>
    	/// Used as the source tag in every log call made by this class.
    	/// </summary>
    	public string className = "ServerAgent";

    	private CmonConfig cmonConfig;
        private CmonUtils cmonUtils;

        /// <summary>
        /// Epoch milliseconds at which the next config request is due. Zero makes it due at once,
        /// and run() resets it to zero after each handshake.
        /// </summary>
        private long nextGetConfigTimeStamp;
        /// <summary>
        /// Counts scheduled config requests; it is only written to the logs.
        /// </summary>
        private long seqNum;
        private ServerAgentManager manager;
        private ServerAgentHelper helper;
        /// <summary>
        /// Set from outside through setCmonConfigUpdated; the polling loop reads it to break out
        /// and reconnect with a fresh handshake.
        /// </summary>
        private bool IsCmonConfigUpdated;
        private TestRunMgr testRunMgr; 
        private ServerAgentMessageParser messageParser;
        
        private System.Threading.Thread serverThread;

        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Number of config requests sent since the last line received from the NDC;
        /// checkMaxTimeoutExceedLimit compares it with the allowed miss count.
        /// </summary>
        private int requestSequenceCount;
        /// <summary>
        /// Set true at the start of run() and false by every closeControlConnection call.
        /// </summary>
        private bool isConnectionSwitchAcknowleged;
        internal TestRunObserver testRunObserver;

        private ConnectionManager controlConnectionMngr;

        private NDCResponseMessageHandler messageHandler;

        /// <summary>
        /// Running total of connections closed for missed replies; it is only logged and never
        /// reset.
        /// </summary>
        private int retryTimeOutSeqCount;

        /// <summary>
        /// The observer, parser and handler all share the same ndcServerInfo, helper and config
        /// objects. The control connection itself is created later, in run().
        /// </summary>
        public ServerAgent(CmonConfig cmonConfig, CmonUtils cmonUtils
            , NDCServerInfo ndcServerInfo
            , ServerAgentManager manager
            , TestRunMgr testRunMgr
            , ServerAgentHelper helper) {

            this.cmonConfig = cmonConfig;
            this.cmonUtils = cmonUtils;
            this.ndcServerInfo = ndcServerInfo;
            this.manager = manager;
            this.helper = helper;
            this.testRunMgr = testRunMgr;
            this.testRunObserver = new TestRunObserver(this.ndcServerInfo, this.helper);
            this.messageParser = new ServerAgentMessageParser(this.ndcServerInfo, this.cmonUtils, this.cmonConfig, this.helper);
            this.messageHandler = new NDCResponseMessageHandler(this.ndcServerInfo, this.helper, this.testRunObserver, this.cmonConfig, this.cmonUtils);
        }

        /// <summary>
        /// stopServerAgent aborts the thread stored here, so this must be called before any stop.
        /// </summary>
        public void setServerAgentThread(System.Threading.Thread serverThread) {
            this.serverThread = serverThread;
        }

        public NDCServerInfo getNdcServerInfo() {
            return ndcServerInfo;
        }

        /// <summary>
        /// Only this field is replaced; the observer, parser and handler keep the reference they
        /// received in the constructor.
        /// </summary>
        public void setNdcServerInfo(NDCServerInfo ndcServerInfo) {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// Picks the first NDC protocol, in NDC list order, that the agent also supports, then
        /// rekeys the controller address map and switches port and connection type to it. It
        /// returns CONNECTION_RETRY only when a real switch was made, so the caller reconnects on
        /// the new protocol.
        /// </summary>
        private SByte computeCommonProtocolNegotiation(List<ConnectionProtocolDTO> ndcSupportedProtList, List<ConnectionProtocolDTO> agentSupportedProtList) {
            ConnectionProtocolDTO commonProtocol = null;
            // Indexing element 0 is safe because getAndCheckProtocolNegotiation returns early on
            // an empty NDC list. When the agent already uses the NDC's top-priority type, nothing
            // changes.
            if (helper.getConnectionType().Equals(ndcSupportedProtList[0].getConnectionType())) {
                CmonLogger.infoLog(className, "computeCommonProtocolNegotiation", "NO Protocol negotoation is required as both agent are running with same priority prtocol = " + helper.getConnectionType());
                return COMPLETED;
            }

            // Stands for the protocol already in use (current type plus the main NDC port), so a
            // match on it needs no switch.
            ConnectionProtocolDTO firstPrority = new ConnectionProtocolDTO(helper.getConnectionType(), ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort().ToString());

            for (int i = 0; i < ndcSupportedProtList.Count; i++) {
                for (int j = 0; j < agentSupportedProtList.Count; j++) {
                    // An entry matches when equal, or when it has the same connection type with a
                    // different port. For example, with NDC list [A:1, B:2] and agent list [B:3],
                    // B:3 matches B:2 by type, and commonProtocol becomes B:2.
                    if (agentSupportedProtList[j].equals(ndcSupportedProtList[i]) || (agentSupportedProtList[j].checkConnectionTypeEqual(ndcSupportedProtList[i]) && !agentSupportedProtList[j].getPort().Equals(ndcSupportedProtList[i].getPort()))) {
                        if (firstPrority.equals(ndcSupportedProtList[i])) {
                            firstPrority = null;
                            return COMPLETED;
                        }
                        // The NDC's entry is kept rather than the agent's, so the NDC's port is
                        // the one applied below.
                        commonProtocol = ndcSupportedProtList[i];
                        break;
                    }
                }
                if (commonProtocol != null) {
                    break;
                }
            }
            if (commonProtocol == null) {
                return COMPLETED;
            }

            CmonLogger.infoLog(className, "computeCommonProtocolNegotiation", "CMON-NDC Protocol negotiation begins on Common Protocol  = " + commonProtocol.toString());

            // Built before the port changes, because this host:port is the key under which the
            // agent is currently registered in the controller map.
            string oldAddress = ndcServerInfo.getConnectionInfoByConnectingMode().getHost() + ":" + ndcServerInfo.getConnectionInfoByConnectingMode().getPort().ToString();

            if (helper.getControllerAddressMap().ContainsKey(oldAddress)) {
                CmonLogger.infoLog(className, "computeCommonProtocolNegotiation", "Removing Server Agent Connection Info form ServerAgent Controller Map = " + oldAddress);
                NDCServerInfo removedServerInfo;
                helper.getControllerAddressMap().TryRemove(oldAddress, out removedServerInfo);
            }

            // A non-numeric port string makes Convert.ToInt32 throw; the caller's catch then logs
            // it and returns COMPLETED, so the connection carries on unchanged.
            ndcServerInfo.getConnectionInfoByConnectingMode().setPort(Convert.ToInt32(commonProtocol.getPort()));
            helper.setConnectionType(commonProtocol.getConnectionType());
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "CMON communication protocol switches to Protocol [" + commonProtocol.getConnectionType() + "], PORT = " + Convert.ToInt32(commonProtocol.getPort()).ToString());
            // Registers the agent under host:newport. TryAdd leaves any entry already under that
            // key in place.
            helper.getControllerAddressMap().TryAdd(ndcServerInfo.getConnectionInfoByConnectingMode().getHost() + ":" + Convert.ToInt32(commonProtocol.getPort()).ToString(), ndcServerInfo);

            // The value travels back through parseMessageFromNDC to the send methods, which close
            // the connection so run() reconnects.
            return CONNECTION_RETRY;
        }

        /// <summary>
        /// Skips negotiation when the NDC sent no protocols or the agent has at most one. Any
        /// exception is logged and treated as COMPLETED, so a failed negotiation never drops the
        /// connection.
        /// </summary>
        private SByte getAndCheckProtocolNegotiation(List<ConnectionProtocolDTO> ndcSupportedProtList) {
            CmonLogger.infoLog(className, "getAndCheckProtocolNegotiation", "Cmon supported protocol list = " + helper.getConnectionDTOListElements(helper.getConnectionDTOList()) + ", NDC supported protocol list =" + helper.getConnectionDTOListElements(ndcSupportedProtList));
            try {
                if (ndcSupportedProtList.Count == 0) {
                    CmonLogger.infoLog(className, "getAndCheckProtocolNegotiation", "NDC Supported protocol list size = 0, No negotiation of protocol will take place.");
                    return COMPLETED;
                }

                List<ConnectionProtocolDTO> agentSupportedProtList = helper.getConnectionDTOList();
                if (agentSupportedProtList.Count <= 1) {
                    CmonLogger.infoLog(className, "getAndCheckProtocolNegotiation", "CMON-NDC do not required Protocol negotiation both are running with same set of protocol.");
                    return COMPLETED;
                }

                return computeCommonProtocolNegotiation(ndcSupportedProtList, agentSupportedProtList);

            } catch (Exception ex) {
                CmonLogger.stackTraceLog(className, "getAndCheckProtocolNegotiation", "Exception occured in protocl negotiation with NDC :- " + ndcServerInfo.getMainNDCServer().getConnectionInfo().getHost() + ":" + ndcServerInfo.getMainNDCServer().getConnectionInfo().getPort().ToString() + " [ ", ex);
                return COMPLETED;
            }
        }

        /// <summary>
        /// Parses one trimmed line and routes it by runtime message type. CONNECTION_RETRY comes
        /// back from a status update or negotiation, and the reroute and SaaS handler results pass
        /// through unchanged. An exception yields ERROR, and unmatched types fall through to
        /// COMPLETED.
        /// </summary>
        private SByte parseMessageFromNDC(String message) {
            CmonLogger.debugLog(className, "parseMessageFromNDC", "method called. NDC Controller [" + ndcServerInfo.getActiveNDCAddress() + "]");

            try {
                CmonLogger.debugLog(className, "parseMessageFromNDC", "Message recieved from NDC Controller [" + ndcServerInfo.getActiveNDCAddress() + "] is = " + message);
                NDCResponseMessage response = messageParser.parseMessage(message);

                if (response is NDCServerInfoMessage) {
                    // Only a server-info message without a protocol list is logged; one that
                    // carries a list is ignored here.
                    if (((NDCServerInfoMessage)response).getNdcSupportedProtList() == null) {
                        messageHandler.logNDCServerInfoResponse(response, message);
                    }

                } else if (response is NDCServerStatusMessage) {
                    // When the status update already asks for a reconnect, protocol negotiation is
                    // skipped for this message.
                    if (messageHandler.updateNDCServerInfo(response, message) == CONNECTION_RETRY) {
                        return CONNECTION_RETRY;
                    }
                    // A status message is where protocol negotiation starts, so it may end in
                    // CONNECTION_RETRY with a new port.
                    return getAndCheckProtocolNegotiation(((NDCServerStatusMessage)response).getNDCConnectionProtocolLIist());

                } else if (response is NDCPartitionSwitchMessage) {
                    messageHandler.logPartitionSwitchMessage(response, testRunObserver, message);

                } else if (response is NDCTestRunMessage) {
                    messageHandler.parseStartTestRunMessage(response, testRunMgr, testRunObserver, message);

                } else if (response is NDCEndTestMessage) {
                    messageHandler.parseEndTestRunMessage(response, testRunObserver, message);

                } else if (response is NDCEndMonitorMessage) {
                    messageHandler.parseEndMonitorMessage(response, testRunObserver, message);

                } else if (response is NDCMonitorConfigMessage) {
                    messageHandler.parseMonitorConfigMessage(response, testRunObserver, testRunMgr, message);

                } else if (response is NDCRunCommandMessage) {
                    messageHandler.parseRunCommandMessage(response, ndcServerInfo);

                } else if (response is RunningTestInfoMessage) {
                    messageHandler.logAndUpdateRunningTestInfo(response, testRunObserver);

                } else if (response is NDCRerouteConnMessage) {
                    // The handler's status is returned unchanged;
                    // sendConfigRequestAndParseResponse turns REROUTE_CONNECTION into a stopped
                    // test plus a reconnect.
                    return messageHandler.handleRerouteMessage(response, helper, message);

                } else if (response is NDCBlackListMessage) {
                    messageHandler.handleBlackListMessage(response, message);

                } else if (response is NDCSaasMessage) {
                    // Whatever the handler returns decides whether the caller reconnects.
                    return messageHandler.switchFromSaasToMainNDC(response, message);
                }

            } catch (System.Exception e) {
                CmonLogger.stackTraceLog(className, "parseMessageFromNDC", "Exception in parsing message from NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Message = " + message, e);
                return ServerAgentStatus.ERROR;
            }

            return COMPLETED;
        }

        /// <summary>
        /// Handshake: sends the server-info message and waits synchronously for one reply. A null
        /// reply means the peer closed the connection. A timeout is counted against the miss limit,
        /// and below the limit this returns COMPLETED, so run() enters polling without a reply. Any
        /// other connection error closes the connection and retries.
        /// </summary>
        private SByte sendServerInfoAndParseResponse() {
            // connectNDC selects which NDC the message is composed for.
            String serverInfoMsg = getServerMessage().getMessage(ndcServerInfo.connectNDC);
            CmonLogger.infoLog(className, "sendServerInfoAndParseResponse", "Server Info Message [" + serverInfoMsg + "] for NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Server Message to NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() + "], Message = " + serverInfoMsg);
            try {
                String serverInfoResponse = controlConnectionMngr.getConnection().sendRequestAndWaitForResponse(serverInfoMsg);
                if (serverInfoResponse == null) {
                    CmonLogger.errorLog(className, "sendServerInfoAndParseResponse", "Error: Connection has been closed from NDC Server [" + ndcServerInfo.getActiveNDCAddress() + "], Connection Address = " + controlConnectionMngr.getSocketAddress() + ".");
                    return CONNECTION_RETRY;
                }

                serverInfoResponse = serverInfoResponse.Trim();
                // Only CONNECTION_RETRY changes the outcome; ERROR or any other status falls
                // through to COMPLETED.
                SByte status = parseMessageFromNDC(serverInfoResponse);
                // Any reply counts as an answer, so the miss counter starts from zero for polling.
                requestSequenceCount = 0;

                if (status.Equals(CONNECTION_RETRY)) {
                    // Closing here lets the next createConnection in run() start on a fresh
                    // socket, built from any updated ndcServerInfo.
                    closeControlConnection();
                    CmonLogger.errorLog(className, "run", "Connection switch message reveived from NDC[ " + ndcServerInfo.getActiveNDCAddress() + "], Again Retrying to make connection...");
                    return CONNECTION_RETRY;
                }
            } catch (ConnectionException ex) {
                if (ex.getError().Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT)) {
                    if (checkMaxTimeoutExceedLimit() == CONNECTION_RETRY) {
                        return CONNECTION_RETRY;
                    }
                } else {
                    // Connection break, so need to close connection and main ServerAgent again tries to make connection.
                    closeControlConnection();
                    CmonLogger.errorLog(className, "sendServerInfoAndParseResponse", "connection is break from NDC Controller = " + ndcServerInfo + ", Again will retrying to make connection...");
                    return CONNECTION_RETRY;
                }
            }
            return COMPLETED;
        }

        /// <summary>
        /// Allowed misses come from integer division. For example, a 30000 ms max response time and
        /// a 10000 ms ack timeout give 3, so the connection closes once three sent requests are
        /// unanswered.
        /// </summary>
        private SByte checkMaxTimeoutExceedLimit() {
            CmonLogger.infoLog(className, "checkMaxTimeoutExceedLimit", "Time out from NDC Controller [" + ndcServerInfo.getActiveNDCAddress() + "], Connection Address = " + controlConnectionMngr.getSocketAddress());

            // Checking how many requests has been send without reply from NDC Controller
            // If the allowed number of requests went unanswered then close connection and retry agin to make connecton.. 
            if (helper.getMaxResponseTimeout() > helper.getNdcAckTimeout()) {
                
                int maxRequestSeqCount = helper.getMaxResponseTimeout() / helper.getNdcAckTimeout();

                CmonLogger.infoLog(className, "checkMaxTimeoutExceedLimit", "Max Miss Count = " + maxRequestSeqCount.ToString() + ", Request Sequence Count = " + requestSequenceCount.ToString() + ", Connection Address = " + controlConnectionMngr.getSocketAddress());

                // Only config requests raise the counter. A handshake timeout with the counter at
                // zero therefore never reaches the limit when it is at least 1.
                if (requestSequenceCount >= maxRequestSeqCount) {
                    //Max requests have been send without reponse form NDC, So closing existing connection & will retry to make connection again.
                    String ndcAdress = ndcServerInfo.getNDCAddressByConnectingMode();
                    retryTimeOutSeqCount++;
                    CmonLogger.infoLog(className, "checkMaxTimeoutExceedLimit", "No response is came  from NDC[" + ndcAdress + "] in last " + helper.getMaxResponseTimeout().ToString() + " ms., Closing cotrol connection and retry again. Due to timeout, connection has closed " + retryTimeOutSeqCount.ToString() + " times.");
                    CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getActiveNDCAddress() + "]", -1, "No response is came from NDC[" + ndcAdress + "] in last " + helper.getMaxResponseTimeout().ToString() + " ms., Closing cotrol connection and retry again. Due to timeout, connection has closed " + retryTimeOutSeqCount.ToString() + " times.");
                    closeControlConnection();
                    // Reset so that, after reconnecting, the count of unanswered requests starts
                    // from zero.
                    requestSequenceCount = 0;
                    return CONNECTION_RETRY;
                }
            } else {
                CmonLogger.errorLog(className, "checkMaxTimeoutExceedLimit", "Configure responce time [" + helper.getMaxResponseTimeout().ToString() + " ms] is less then NDC Acknowledgement time [" + helper.getNdcAckTimeout().ToString() + " ms]");
            }

            return COMPLETED;
        }

        /// <summary>
        /// The outer loop owns reconnects. A FAIL from createConnection removes this agent from the
        /// manager and stops it, while CONNECTION_RETRY simply tries again with the updated NDC
        /// info. After a handshake, the inner loop polls until a retry or a config change breaks
        /// out. Any exception removes the agent and closes the connection, which ends the method.
        /// </summary>
        public void run() {
            try {
                isConnectionSwitchAcknowleged = true;

                CmonLogger.infoLog(className, "run", "method called. Server Agent [" + ndcServerInfo + "]");

                // One ConnectionManager is created per run and reused for every reconnect inside
                // the loop.
                controlConnectionMngr = new ConnectionManager(ndcServerInfo, helper, cmonUtils, testRunObserver, ConnectionSubType.CONTROL);
                while (true) {
                    SByte connStatus = controlConnectionMngr.createConnection();
                    if (connStatus == Constants.FAIL) {
                        // Ndc not available , So remove this thread.
                        CmonLogger.infoLog(className, "run", "Stopping Server Agent thread for NDC Controller [" + ndcServerInfo + "]");
                        // The agent is removed from the manager under its map key before
                        // stopServerAgent closes the connection and aborts the stored thread.
                        manager.delServerAgent(ndcServerInfo.getNDCMapKey());
                        stopServerAgent();
                        return;
                    } else if (connStatus.Equals(CONNECTION_RETRY)) {
                        CmonLogger.errorLog(className, "run", "DR/Static scaling happened, So will make connection with updated NDC = " + ndcServerInfo.getNDCAddressByConnectingMode());
                        continue;
                    }

                    if (!isConnectionSwitchAcknowleged) {
                        isConnectionSwitchAcknowleged = false;
                        acknowledgeSwitchConnection();
                    }

                    // A failed handshake goes straight back to createConnection;
                    // sendServerInfoAndParseResponse has already closed the connection where
                    // needed.
                    if (sendServerInfoAndParseResponse() == CONNECTION_RETRY) {
                        continue;
                    }

                    // Cleared because the handshake just sent already carries the cmon.env
                    // modification time.
                    if (IsCmonConfigUpdated) {
                        CmonLogger.infoLog(className, "sendServerInfo", "Making isCmonConfigUpdated = false, NDC = " + ndcServerInfo);
                        IsCmonConfigUpdated = false;
                    }
                    // Zero is always at or before the current time, so the first loop pass sends a
                    // config request at once.
                    nextGetConfigTimeStamp = 0;

                    while (true) {
                        bool isSendConfigMessage = false;
                        // When no request is due, sendConfigRequestAndParseResponse only reads the
                        // next line from the NDC.
                        if (CmonUtils.getCurrentMilliSeconds() >= getNextGetConfigTime()) {
                            //Next Config Message has to send
                            CmonLogger.debugLog(className, "run", "Time to send config request...");
                            isSendConfigMessage = true;
                        }

                        if (sendConfigRequestAndParseResponse(isSendConfigMessage) == CONNECTION_RETRY) {
                            // Some retry paths in sendConfigRequestAndParseResponse return without
                            // closing, so the connection is closed here before the outer loop
                            // reconnects.
                            closeControlConnection();
                            break;
                        }

                        // Breaking without closing sends control back to createConnection, so a
                        // new handshake reports the updated configuration.
                        if (isCmonConfigUpdated()) {
                            setCmonConfigUpdated(false);
                            CmonLogger.infoLog(className, "run", "CydeVo Config file (cmon.env) has been modified, So will make new connection to send updated configuration to NDC " + ndcServerInfo.getActiveNDCAddress());
                            break;
                        }

                        // After connection established, if server is removed then close connection.
                        if (!helper.getControllerAddressMap().ContainsKey(ndcServerInfo.getNDCMapKey())) {
                            CmonLogger.infoLog(className, "run", "NDC Controller [" + ndcServerInfo + "] is not available in cmon.env. So Closing Server Agent Thread for NDC Controller [" + ndcServerInfo + "]");
                            manager.delServerAgent(ndcServerInfo.getNDCMapKey());
                            stopServerAgent();
                        }

                    }
                }

            } catch (Exception e) {
                CmonLogger.stackTraceLog(className, "run", "Server Agent[" + ndcServerInfo + "] exit, due to exception", e);
                manager.delServerAgent(ndcServerInfo.getNDCMapKey());
                closeControlConnection();
            }
        }

        public Boolean isCmonConfigUpdated() {
            return IsCmonConfigUpdated;
        }

        public void setCmonConfigUpdated(Boolean IsCmonConfigUpdated) {
            this.IsCmonConfigUpdated = IsCmonConfigUpdated;
        }

        /// <summary>
        /// Checks the connection, optionally sends a config request, then reads one line and parses
        /// it. REROUTE_CONNECTION, CONNECTION_RETRY and ERROR all become CONNECTION_RETRY, and a
        /// reroute also stops the running test. Read timeouts go through the miss limit; other
        /// connection errors return CONNECTION_RETRY, and run() does the closing.
        /// </summary>
        private SByte sendConfigRequestAndParseResponse(bool isSendConfigMessage) {
            CmonLogger.debugLog(className, "sendConfigRequestAndParseResponse", "Method called. Need to Send Config Message = " + isSendConfigMessage.ToString() + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Request Time-out Count = " + requestSequenceCount.ToString());

            // A missing or disconnected connection returns at once, before any counter or schedule
            // change.
            if (controlConnectionMngr.getConnection() == null || !controlConnectionMngr.getConnection().isConnected()) {
                CmonLogger.errorLog(className, "sendConfigRequestAndParseResponse", "Connection has been closed with NDC [ " + ndcServerInfo.getActiveNDCAddress() + "]");
                return CONNECTION_RETRY;
            }

            if (isSendConfigMessage) {
                // Raised before sending, so the count includes the request about to go out.
                requestSequenceCount++;
                CmonLogger.debugLog(className, "sendConfigRequestAndParseResponse", "Config Message Sequence = " + seqNum.ToString());
                // No request is sent to the SaaS controller, but the counter still rises and the
                // schedule still advances, so missing lines can still hit the timeout limit.
                if (ndcServerInfo.connectNDC != NDCServerInfo.CONNECT_SAAS_CONTROLLER) {
                    try {
                        controlConnectionMngr.getConnection().sendRequest(NDCMessages.getConfigMessage());
                        CmonLogger.debugLog(className, "sendConfigRequestAndParseResponse", "SuccessFully sent Config Message :" + NDCMessages.getConfigMessage());
                    } catch (ConnectionException ex) {
                        CmonLogger.stackTraceLog(className, "sendConfigRequestAndParseResponse", "Caught exception in sending config message. Error Type = " + ex.getError().ToString(), ex);
                        return CONNECTION_RETRY;
                    }
                }
                // Reached only after a successful send or the SaaS skip; a send failure returns
                // first and leaves the schedule as it was.
                calculateGetConfigTimePeriod();
            }
            try {
                // A ConnectionException with SOCKET_TIME_OUT is handled below as a missed reply,
                // not as a broken link.
                String getConfigResponse = controlConnectionMngr.getConnection().readResponseLine();
                if (getConfigResponse == null) {
                    CmonLogger.errorLog(className, "sendConfigRequestAndParseResponse", "Response Message = " + getConfigResponse + ", Connection has been closed with NDC [ " + ndcServerInfo.getActiveNDCAddress() + "]");
                    return CONNECTION_RETRY;
                }
                getConfigResponse = getConfigResponse.Trim();

                CmonLogger.debugLog(className, "sendConfigRequestAndParseResponse", "Message Recieved : " + getConfigResponse + ", NDC[" + ndcServerInfo.getActiveNDCAddress() + "]");
                // Any line received, whatever its type, clears the miss count.
                requestSequenceCount = 0;
                SByte messageReadStatus = parseMessageFromNDC(getConfigResponse);

                if (messageReadStatus == REROUTE_CONNECTION) {
                    CmonLogger.infoLog(className, "sendConfigRequestAndParseResponse", "Due to NDC Connection Reroute message reveived from NDC[ " + ndcServerInfo + "], Stopping running test if any...");
                    // The running test is stopped before the control connection moves to another
                    // NDC.
                    testRunObserver.setStopTest();
                    CmonLogger.infoLog(className, "sendConfigRequestAndParseResponse", "Connection Reroute message reveived from NDC[ " + ndcServerInfo + "], Current NDC connection is closing and making connection to another NDC...");
                    return CONNECTION_RETRY;
                }

                if (messageReadStatus == CONNECTION_RETRY) {
                    CmonLogger.errorLog(className, "sendConfigRequestAndParseResponse", "Connection switch message reveived from NDC[ " + ndcServerInfo + "], Again Retrying to make connection...");
                    return CONNECTION_RETRY;
                }
                                
                if (messageReadStatus == ERROR) {
                    CmonLogger.errorLog(className, "sendConfigRequestAndParseResponse", "Connection error from NDC [ " + ndcServerInfo + "], Again Retrying to make connection...");
                    return CONNECTION_RETRY;
                }

            } catch (ConnectionException ex) {
                if (ex.getError().Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT)) {                    
                    if (checkMaxTimeoutExceedLimit() == CONNECTION_RETRY) {
                        return CONNECTION_RETRY;
                    }
                } else {
                    // Connection break, so need to close connection and main ServerAgent again tries to make connection.
                    CmonLogger.stackTraceLog(className, "sendConfigRequestAndParseResponse", "Connection is break from NDC", ex);
                    return CONNECTION_RETRY;
                }
            }
            return COMPLETED;
        }

        /// <summary>
        /// Asks the observer to check or switch the data connection against this control
        /// connection. The outcome is only logged, and a status not listed produces no log line.
        /// </summary>
        private void acknowledgeSwitchConnection() {
            SByte needSwitching = testRunObserver.checkAndSwitchConnection(controlConnectionMngr);

            if (needSwitching.Equals(NO_RUNNING_TEST)) {
                CmonLogger.infoLog(className, "acknowledgeSwitchConnection", "No test run is running in NDC = " + ndcServerInfo.getActiveNDCAddress());

            } else if (needSwitching.Equals(ACKNOWLEGED_FOR_CLOSE)) {
                CmonLogger.infoLog(className, "acknowledgeSwitchConnection", "Data connetion is acknowleged to connect with active NDC = " + ndcServerInfo.getActiveNDCAddress());

            } else if (needSwitching.Equals(ALREADY_CONNECTED)) {
                CmonLogger.infoLog(className, "acknowledgeSwitchConnection", "Data connetion is alread connected with active NDC = " + ndcServerInfo.getActiveNDCAddress());

            } else if (needSwitching.Equals(NO_ACKNOWLEGDE)) {
                CmonLogger.infoLog(className, "acknowledgeSwitchConnection", "No acknowlegdement .");
            }
        }

        private long getNextGetConfigTime() {
            return nextGetConfigTimeStamp;
        }

        /// <summary>
        /// The first call anchors the schedule to now plus the interval, and later calls add the
        /// interval to the previous stamp, so the cadence does not drift with processing time. For
        /// example, now 1000 and interval 5000 give 6000, then 11000 and 16000. If the loop falls
        /// behind, past-due stamps make several passes in a row send requests until the schedule
        /// catches up.
        /// </summary>
        private void calculateGetConfigTimePeriod() {
            seqNum++;
            if (nextGetConfigTimeStamp == 0) {
                nextGetConfigTimeStamp = CmonUtils.getCurrentMilliSeconds() + helper.getNDCGetConfigInterval();
            } else {
                nextGetConfigTimeStamp += helper.getNDCGetConfigInterval();
            }
            CmonLogger.infoLog(className, "calculateGetConfigTimePeriod", "Next Config Message Time Stamp = " + nextGetConfigTimeStamp.ToString() + ", Sequence = " + seqNum.ToString());
        }

        /// <summary>
        /// Gathers the agent's identity, environment and previous-connection details into the
        /// handshake message. The server name falls back to the host name when it is blank. Without
        /// rerouted info, the previous connection is sent as timestamp -1, duration 0 and "NA".
        /// </summary>
        private ServerMessage getServerMessage() {

            String machineType = "Windows";
            String cmonHome = cmonConfig.getCmonWorkPath();

            String serverName = helper.getServerName();
            String hostName = helper.GetHostName("HOST");

            if (helper.getServerName().Trim().Equals("")) {
                serverName = hostName;
            }

            long timestamp = -1;
            long duration = 0;
            String lastNDCAdress = "NA";

            ReroutedNDCServerInfo ndcInfo = ndcServerInfo.getReroutedNDCServerInfo();

            if (ndcInfo != null) {
                timestamp = ndcServerInfo.getReroutedNDCServerInfo().getLastSucessConnectTimeStamp();

                // While still connected (disconnect stamp -1, connect stamp above 0), the duration
                // runs up to now. After a disconnect it is disconnect minus connect, for example
                // 25000 - 10000 = 15000. In every other case it stays 0.
                if (ndcInfo.getLastSucessDisConnectTimeStamp() == -1 && ndcInfo.getLastSucessConnectTimeStamp() > 0) {
                    duration = CmonUtils.getCurrentMilliSeconds() - ndcInfo.getLastSucessConnectTimeStamp();
                } else if (ndcInfo.getLastSucessDisConnectTimeStamp() > ndcInfo.getLastSucessConnectTimeStamp()) {
                    duration = ndcInfo.getLastSucessDisConnectTimeStamp() - ndcInfo.getLastSucessConnectTimeStamp();
                }
                lastNDCAdress = ndcInfo.getLastSucessNDCAdress();
            }

            ServerMessage serverMessage = new ServerMessage.ServerMessagePropBuilder().
                setEnvName(helper.getEnvName()).
            setTierName(helper.getTierName()).
            setServerIp(getServerIP()).
            setInstanceName(helper.getInstanceName()).
            setCmonVersion(helper.getCmonVersion()).
            setServerName(serverName).
            setMachineType(machineType).
            setCmonHome(cmonHome).
            setCmonPid(cmonUtils.getPID()).
            setHostName(hostName).
            setRequestType(ndcServerInfo.getConnectionRequestType()).
            setLastConnectionDestination(lastNDCAdress).
            setLastConnectionDuration(duration).
            setLastConnectionTimeStamp(timestamp).
            setSupportedProtocols(getProtocolList()).
            setCmonEnvLastModifiedTime(helper.getLastModifiedCmonEnvFile()).
            setProjectKey(helper.getProjectKey()).
            setAuthToken(helper.getAuthToken()).
            setProtoVersion(helper.getProtoVersion()).
            setTag(helper.getResolvedTag()).
            setAttributes(helper.getResolvedAttr()).
            build();

            return serverMessage;
        }

        /// <summary>
        /// Joins the supported connection types in list order with commas, so types A and B give
        /// "A,B". An empty list falls back to the helper's current connection type.
        /// </summary>
        private String getProtocolList() {
            String retString = "";
            if (helper.getConnectionDTOList().Count > 0) {
                for (int i = 0; i < helper.getConnectionDTOList().Count; i++) {
                    if (i == 0) {
                        retString += helper.getConnectionDTOList()[i].getConnectionType();
                    } else {
                        retString = retString + "," + helper.getConnectionDTOList()[i].getConnectionType();
                    }
                }
            } else {
                return helper.getConnectionType();
            }
            return retString;
        }

        /// <summary>
        /// Falls back to "NA" only when getLocalHost throws ConnectionException; any other
        /// exception propagates to the caller.
        /// </summary>
        private String getServerIP() {
            string serverIP = "NA";
            try {
                serverIP = controlConnectionMngr.getConnection().getLocalHost();
            } catch (ConnectionException) {
            }
            return serverIP;
        }

        /// <summary>
        /// Clears the acknowledgement flag and logs the disconnect unless the socket address reads
        /// NA:NA. It then closes through the manager. When the active NDC is the assigned one, it
        /// records the disconnect time, which feeds the duration in the next handshake.
        /// </summary>
        public virtual void closeControlConnection() {
            CmonLogger.infoLog(className, "closeControlConnection", "method called. NDC = " + ndcServerInfo.getActiveNDCAddress());
            isConnectionSwitchAcknowleged = false;
            if (controlConnectionMngr != null && !controlConnectionMngr.getSocketAddress().Trim().Equals("NA:NA")) {
                CmonLogger.monitorLog(className, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", -1, "Disconnected to NDC[ " + ndcServerInfo.getNDCAddressByConnectingMode() + "], Socket = " + controlConnectionMngr.getSocketAddress());
            }

            if (controlConnectionMngr != null) {
                controlConnectionMngr.closeConnection();
                if (ndcServerInfo.getActiveNDC() == NDCServerInfo.CONNECT_ASSIGNED_NDC) {
                    ndcServerInfo.getReroutedNDCServerInfo().setLastSucessDisConnectTimeStamp(CmonUtils.getCurrentMilliSeconds());
                }
            }
        }

        /// <summary>
        /// Delegates to the observer, which holds the running-test state.
        /// </summary>
        public virtual void stopRunningTest() {
            CmonLogger.infoLog(className, "stopRunningTest", "method called");
            testRunObserver.setStopTest();
        }

        /// <summary>
        /// Closes the connection and stops the test before aborting the stored thread. When called
        /// on that thread itself, Abort raises ThreadAbortException here, which is logged. The
        /// runtime raises it again at the end of the catch block, so the thread still ends.
        /// </summary>
        public virtual void stopServerAgent() {
            CmonLogger.infoLog(className, "stopServerAgent", "Going to stop ServerAgent for NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() + "]");
            try {
                closeControlConnection();
                stopRunningTest();
                serverThread.Abort();
            } catch (System.Threading.ThreadAbortException) {
                CmonLogger.errorLog(className, "stopServerAgent", "ServerAgent thread has been stopped for NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]");
            } catch (System.Exception e) {
                CmonLogger.stackTraceLog(className, "stopServerAgent", "Caught exception in stoping Server Agent Thread for NDC Controller [" + ndcServerInfo.getActiveNDCAddress() + "]", e);
            }
        }

    }

}
