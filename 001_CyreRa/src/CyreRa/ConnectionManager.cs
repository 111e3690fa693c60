/*
 * Opens and re-opens the agent's link to an NDC controller through the commonConnections library,
 * picking socket or websocket from the helper's configured protocol string. createConnection
 * closes any live connection, refreshes the connection info of the current connecting mode and
 * asks AgentConnectionFactory for a new Connection. It then runs the control retry loop for
 * CONTROL, or makes one attempt at the active NDC for DATA. The control loop paces retries with
 * timestamps and counters kept on the shared NDCServerInfo, switches target when a retry budget
 * runs out, and returns BREAK_CONNECTION so the caller restarts against the new target.
 */
using System;


using CyreRa;
using CyreRa.common;

using commonConnections.api;
using commonConnections.impl;
using log4net.Core;
using Newtonsoft.Json;

namespace CyreRa
{
	/// <summary>
	/// One instance serves one connection sub type. The connection field is replaced on every
	/// createConnection call, and getConnection, connect and closeConnection all act on the current
	/// object.
	/// </summary>
	public class ConnectionManager
	{
		// Define member variable
		protected NDCServerInfo ndcServerInfo;
		
		// Server Agent Helper class contains cyreraConfigutions in static variables and other static methods top operate on those static variables.
		// As this class contains only static method to read static variables. So creating only single object in main method.
		protected ServerAgentHelper agentHelper;
		
		// Observer of running tests, used to mark all test runs over on long connectivity failure.
		protected TestRunObserver testRunObserver;

		// Connection sub type (CONTROL or DATA).
		protected  ConnectionSubType connectionSubType;
		
		// Connection Object. It is connection Object with Mode as Requested by NDC.
		protected Connection connection = null;

		// Connection Protocol Type
		protected ConnectionType connectionType;

		// Member Variable to Hold Class Object Name
		protected string ci = "ConnectionManager";
		
		public ConnectionManager(NDCServerInfo ndcServerInfo, ServerAgentHelper agentHelper, CmonUtils cmonUtils, TestRunObserver testRunObserver, ConnectionSubType connectionSubType)
		{
			this.ndcServerInfo = ndcServerInfo;
			this.testRunObserver = testRunObserver;
			this.agentHelper = agentHelper;
			// Derived here from the helper's protocol string and recomputed in createConnection,
			// because the failover step can change that string through setConnectionType.
			connectionType = getConnectionType(agentHelper.getConnectionType());
			this.connectionSubType = connectionSubType;
			CmonLogger.infoLog(ci,"contructor", "Connection Manager initialized. NDC: " + ndcServerInfo?.ToString() 
			                   + ", Time out = " + agentHelper.getNdcAckTimeout() + " ms, ConnectionType List = " + connectionType 
			                   + ":" + agentHelper.getConnectionType() + ", Protocol SUB Type = " + connectionSubType);
		}
		
		public ConnectionType getConnectionType(){
			return this.connectionType;
		}

		/// <summary>
		/// Connection type (TCP, WS, WSS) with commonConnections.api.ConnectionType(SOCKET, WEBSOCKET)
		/// </summary>
		/// <returns> Server Conneciton Type </returns>
		/// <param name="connectionStr">Connection string.</param>
		private ConnectionType getConnectionType(string connectionStr){
			CmonLogger.infoLog(ci, "getConnectionType", "Method called. connection string = " + connectionStr);
			// Comparisons ignore case, so "tcp" maps to SOCKET and both "ws" and "WSS" map to
			// WEBSOCKET. The secure flag for WSS is set separately in createConnection.
			if(connectionStr.Equals("TCP", StringComparison.CurrentCultureIgnoreCase)){
				return ConnectionType.SOCKET;
			}else if(connectionStr.Equals("WS", StringComparison.CurrentCultureIgnoreCase) || connectionStr.Equals("WSS", StringComparison.CurrentCultureIgnoreCase)){
				return ConnectionType.WEBSOCKET;
			}
			else{
				// Any other string, including an empty one, falls back to SOCKET. A null string
				// throws at the first Equals call.
				return ConnectionType.SOCKET;
			}
		}
		
		/// <summary>
		/// Gets a reference to commonConnection Connection Object
		/// </summary>
		/// <returns>connection object.</returns>
		public Connection getConnection(){
			return connection;
		}

		/// <summary>
		/// Method to create control connect or switch from master NDC to ASSIGNED NDC or Ask ASSIGNED NDC to switch back as MASTER NDC
		/// </summary>
		/// <returns>The ContRoller Connection Object or signal to require new instance of server agent class with new NDC</returns>
		private sbyte createControlConnection() {
			CmonLogger.infoLog(ci, "createControlConnection", "Method called. Connecting to NDC : " + ndcServerInfo.getNDCAddressByConnectingMode() + ",  NDC Connect Mode = " + ndcServerInfo.getConnectModeAsString() +
			                  ". NDC Last connect TimeStamp = " + ndcServerInfo.getNDCAddressObjByConMode().getLastConnectTime());
			long currentTime;
			// A last connect time of -1 means no attempt has been recorded for the address of the
			// current connecting mode, so the pacing below is skipped.
			if( ndcServerInfo.getNDCAddressObjByConMode().getLastConnectTime() > -1 ) {
				// Elapsed milliseconds since the last attempt. For example, a last attempt at
				// 10000 and a current time of 13000 give 3000.
				currentTime = CmonUtils.getCurrentMilliSeconds() - ndcServerInfo.getNDCAddressObjByConMode().getLastConnectTime();
				CmonLogger.debugLog(ci, "createControlConnection", "Lag between last connect time(" + ndcServerInfo.getNDCAddressObjByConMode().getLastConnectTime() + ") is " 
				                  + currentTime + " ms, NDC Retry Interval = " + ndcServerInfo.getNDCRetryPolicy().getTimeInterval());
				// Make (NDC Retry count) consecutive immediate connection to Controller.
				if(ndcServerInfo.getLastConnectRetry() < ndcServerInfo.getNDCRetryPolicy().getRetryCount()){
					// Up to retryCount calls in a row wait only pauseInterval. With retryCount 3,
					// calls 1 to 3 pause briefly, and the fourth takes the else branch, resets the
					// counter and waits out the rest of timeInterval.
					ndcServerInfo.setLastConnectRetry( ndcServerInfo.getLastConnectRetry() + 1 );
					CmonLogger.infoLog(ci, "createControlConnection", "making immediate connection to NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "] with Retry = " +
						                       ndcServerInfo.getLastConnectRetry() + " with interval = " + ndcServerInfo.getNDCRetryPolicy().getPauseInterval() + " ms.");
					CmonLogger.monitorLog(ci, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]", 
					                      -1, 
					                      "Making immediate connection to NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() 
					                      + "] with retry = " + ndcServerInfo.getLastConnectRetry() 
					                      + " with interval = " + ndcServerInfo.getNDCRetryPolicy().getPauseInterval() + " ms.");
					// The long interval is cast to int for Thread.Sleep, and any exception while
					// sleeping is logged and the attempt goes ahead.
					try{
						// Purposefully making delay before connecting to other mode (i.e. Primary-Backup). 
						System.Threading.Thread.Sleep((int) ndcServerInfo.getNDCRetryPolicy().getPauseInterval() );
					}catch(Exception e){
						CmonLogger.stackTraceLog(ci, "createControlConnection", "Caught exception in sleeping in thread before switch in NDC = " + ndcServerInfo.getNDCAddressByConnectingMode() , e);
					}
				}else { // Resetting Retrying Count = 0, and Sleeping Thread before connection to switched mode.
					// Resetting the counter starts a fresh round of short-pause retries on the
					// following calls.
					ndcServerInfo.setLastConnectRetry(0);
					if( currentTime < ndcServerInfo.getNDCRetryPolicy().getTimeInterval() ) {
						// Only the remainder of the interval is slept. With timeInterval 10000 and
						// 3000 ms elapsed, the agent sleeps 7000 ms. If 10000 ms or more have
						// passed, there is no sleep.
						long retryTime = ndcServerInfo.getNDCRetryPolicy().getTimeInterval() - currentTime;
						if( retryTime > 0 ) {
							CmonLogger.infoLog(ci, "createControlConnection", "Befor making connection to NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() +
							                   ", Agent is sleeping for " + retryTime + " milliseconds." );
							// Sending monitoring message for sleep start
							CmonLogger.monitorLog(ci, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]" , 
							                      -1, "Befor making connection to NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() +
							                      ", Agent is sleeping for " + retryTime + " milliseconds." );
							// Sleeping Thread with time which is lag between current time and max retry interval passed after last connection time.
							try{
								System.Threading.Thread.Sleep((int) retryTime  );
							}catch(Exception e){
								CmonLogger.stackTraceLog(ci, "createControlConnection", "Caught exception in sleeping in thread before switch in NDC = " + ndcServerInfo.getNDCAddressByConnectingMode() , e);
							}
						}
					}
				}
				
			}else{
				// First connection attempt: connect immediately.
				ndcServerInfo.setLastConnectRetry(1); 
				CmonLogger.infoLog(ci, "createControlConnection", "Making immediate connection to NDC[" +  ndcServerInfo.getNDCAddressByConnectingMode() + "] with Retry = " + ndcServerInfo.getLastConnectRetry() );
				CmonLogger.monitorLog(ci, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]" , 
				                      -1, "Making immediate connection to NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() 
				                      + "] with retry = " + ndcServerInfo.getLastConnectRetry() );
			}

			CmonLogger.debugLog(ci, "createControlConnection", "Connection type = " + connectionType );
			// Monitoring to identify long connectivity failure 
			long allConnectingTime = 0;
			// These counters are local to this call. allConnectingTime adds up retry sleeps to
			// detect a long outage, and testOverSet makes sure test runs are stopped at most once
			// per call.
			bool testOverSet = false;
			int retryForServerConExceptions=0;
			while(true){

				// The counter is incremented before the check, so with retryCount 3 there are
				// three connect attempts, and the fourth iteration performs the switch.
				retryForServerConExceptions++;
                
                // Targets are switched only in cluster, DR or SaaS mode. In any other mode the
                // loop runs until it connects, the NDC key leaves the controller map, or the retry
                // block throws.
                if(ndcServerInfo.isClusterMode()  || ndcServerInfo.isDREnabled() || ndcServerInfo.isSaasMode()){
					if(retryForServerConExceptions > ndcServerInfo.getNDCRetryPolicy().getRetryCount()){
						// The address is captured before setConnectNDC changes the mode, so the
						// old address can be logged and removed from the controller map.
						string switchingConNDC = ndcServerInfo.getNDCAddressByConnectingMode();
						// SaaS is checked first, then cluster, then DR. The SaaS switch happens
						// only from master or assigned. If a SaaS controller is already the
						// target, nothing changes, but the map update and BREAK_CONNECTION below
						// still run.
						if(ndcServerInfo.isSaasMode() && ndcServerInfo.getSaasNDCServer() !=null){
							if(ndcServerInfo.getConnectNDC() ==  NDCServerInfo.CONNECT_MASTER_NDC || ndcServerInfo.getConnectNDC() == NDCServerInfo.CONNECT_ASSIGNED_NDC){
								
								ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_SAAS_CONTROLLER);
								ndcServerInfo.setConnectionRequestType(NDCServerInfo.SAAS_CONN_REQUEST);
								// Switching to the SaaS controller also switches the helper's
								// protocol to the SaaS protocol, which the next createConnection
								// reads.
								agentHelper.setConnectionType(agentHelper.getSaasProtocol());

								CmonLogger.monitorLog(ci, "NDC[" + switchingConNDC + "]" , -1, "Saas Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
								                      ") is occured, switching connection Master or Assigned NDC[" +
				                                      switchingConNDC + "] to saas controller [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
								CmonLogger.infoLog(ci, "createControlConnection", "Saas Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                                   ") is occured, switching connection Master or Assigned NDC[" +
				                                   switchingConNDC + "] to Saas Controller [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
							}	
							
						}else if(ndcServerInfo.isClusterMode() && ndcServerInfo.getReroutedNDCServerInfo() != null){
							// In cluster mode the target toggles. Master goes to assigned with a
							// secondary request type, and any other mode goes back to master with
							// a failover request type.
							if(ndcServerInfo.getConnectNDC() ==  NDCServerInfo.CONNECT_MASTER_NDC){
								ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_ASSIGNED_NDC);
								ndcServerInfo.setConnectionRequestType(NDCServerInfo.SECONDARY_CONN_REQUEST);

								CmonLogger.monitorLog(ci, "NDC[" + switchingConNDC + "]" , -1, "Cluster Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Master NDC[" +
				                      switchingConNDC + "] to Assigned NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
								CmonLogger.infoLog(ci, "createControlConnection", "Cluster Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Master NDC[" +
				                      switchingConNDC + "] to Assigned NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
							}else{
								ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
								ndcServerInfo.setConnectionRequestType(NDCServerInfo.FAILOVER_CONN_REQUEST);

								CmonLogger.monitorLog(ci, "NDC[" + switchingConNDC + "]" , -1, "Cluster Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Assigned NDC[" +
				                      switchingConNDC + "] to Master NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
								CmonLogger.infoLog(ci, "createControlConnection", "Cluster Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Assigned NDC[" +
				                      switchingConNDC + "] to Master NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
							}
						}else if(ndcServerInfo.isDREnabled() && ndcServerInfo.getBackupNDCServerList().Count > 0){
							// In DR mode the target toggles between master and backup, and the
							// connection request type is left unchanged.
							if(ndcServerInfo.getConnectNDC() ==  NDCServerInfo.CONNECT_MASTER_NDC){
								ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_BACKUP_NDC);
								CmonLogger.monitorLog(ci, "NDC[" + switchingConNDC + "]" , -1, "DR Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Primary NDC[" +
				                      switchingConNDC + "] to Backup NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
								CmonLogger.infoLog(ci, "createControlConnection", "DR Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Primary NDC[" +
				                      switchingConNDC + "] to Backup NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
							}else{
								ndcServerInfo.setConnectNDC(NDCServerInfo.CONNECT_MASTER_NDC);
								CmonLogger.monitorLog(ci, "NDC[" + switchingConNDC + "]" , -1, "DR Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Backup NDC[" +
				                      switchingConNDC + "] to Primary NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
								CmonLogger.infoLog(ci, "createControlConnection", "DR Mode is enabled, Max retry count(" + ndcServerInfo.getNDCRetryPolicy().getRetryCount()+
				                      ") is occured, switching connection Backup NDC[" +
				                      switchingConNDC + "] to Primary NDC [" + ndcServerInfo.getNDCAddressByConnectingMode()+ "].");
							}
						}

						// The controller map is re-keyed from the old address to the new target's
						// address. TryAdd does not replace an entry that already exists under that
						// key.
						retryForServerConExceptions = 0;
						if(agentHelper.getControllerAddressMap().ContainsKey(switchingConNDC)){
							CmonLogger.infoLog(ci, "createControlConnection", "Removing Server Agent Connection Info [" + switchingConNDC + "] form ServerAgent Controller Map.");
							NDCServerInfo switchServerInfo;
							agentHelper.getControllerAddressMap().TryRemove(switchingConNDC, out switchServerInfo);
						}
						agentHelper.getControllerAddressMap().TryAdd(ndcServerInfo.getNDCAddressByConnectingMode(), ndcServerInfo);

						// When the helper holds any connection protocol entries, the type of the
						// first entry becomes the configured protocol. This runs after the SaaS
						// branch has set its protocol.
						if(agentHelper.getConnectionDTOList().Count>0){
							agentHelper.setConnectionType(agentHelper.getConnectionDTOList()[0].getConnectionType());
						}
						// The caller gets BREAK_CONNECTION rather than a connection, because
						// NDCServerInfo now points at a different target.
						return Constants.BREAK_CONNECTION;
					}
				}
				// The attempt time is stamped before connecting, so the pacing on the next call
				// measures from when this attempt began. It is stamped again after a success.
				ndcServerInfo.getNDCAddressObjByConMode().setLastConnectTime(CmonUtils.getCurrentMilliSeconds());
				if(this.connect(ndcServerInfo.getConnectionInfoByConnectingMode())){
					retryForServerConExceptions = 0;
					ndcServerInfo.getNDCAddressObjByConMode().setLastConnectTime(CmonUtils.getCurrentMilliSeconds());
					string prevNDC = ndcServerInfo.getNDCAddressByConnectingMode();
					CmonLogger.infoLog(ci, "createControlConnection", "NDC Server before connection mode " + ndcServerInfo?.ToString());
					// The active NDC is updated only after a successful connect, so
					// getActiveNDCAddress reports the mode actually in use.
					ndcServerInfo.setActiveNDC(ndcServerInfo.getConnectNDC());
					CmonLogger.monitorLog(ci, "NDC[" + prevNDC + "]" , -1, "Connected to NDC[ " + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + this.getSocketAddress());
					CmonLogger.infoLog(ci, "createControlConnection", "Connection made to NDC : " +  ndcServerInfo.getActiveNDCAddress());
					CmonLogger.infoLog(ci, "createControlConnection", "NDC Server after connection mode = " + ndcServerInfo?.ToString());

					// To monitoring rerouting NDC time out
					if(ndcServerInfo.getConnectNDC() == NDCServerInfo.CONNECT_ASSIGNED_NDC){
						// A successful connect to the assigned NDC records its time and address
						// and clears the disconnect time to -1. Rerouting timeout monitoring uses
						// these values.
						ReroutedNDCServerInfo reroutedNDCConInfo = ndcServerInfo.getReroutedNDCServerInfo();
						reroutedNDCConInfo.setLastSucessConnectTimeStamp(CmonUtils.getCurrentMilliSeconds());
						reroutedNDCConInfo.setLastSucessDisConnectTimeStamp(-1);
						reroutedNDCConInfo.setLastSucessNDCAdress(ndcServerInfo.getNDCAddressByConnectingMode());
					}
					
					return Constants.SUCCESS;
                }/*if(this.connect(ndcServerInfo.getConnectionInfoByConnectingMode())) ENDS*/
                
                // After a failed attempt, if the NDC's key is no longer in the controller map, the
                // loop stops with FAIL instead of retrying.
                if ( !agentHelper.getControllerAddressMap().ContainsKey( ndcServerInfo.getNDCMapKey() ))
                {
                    CmonLogger.infoLog(ci, "createControlConnection", "NDC Controller [" + ndcServerInfo?.ToString() + "] is not available in cmon.env or GCP mapping configuration. "+
	                                   "So Closing Server Agent Thread for NDC Controller: " + ndcServerInfo?.ToString());
	                CmonLogger.monitorLog(ci, "createControlConnection", -1, "NDC Controller [" + ndcServerInfo.getNDCAddressByConnectingMode() + "] is not available in cmon.env or GCP mapping configuration. "+
	                                      "So Unregistering the Server Agent Thread for NDC Controller: " + ndcServerInfo.getNDCAddressByConnectingMode());
	                return Constants.FAIL;
                }
                try{
					long sleepTime = ndcServerInfo.getNDCRetryPolicy().getTimeInterval();
					// Only sleep time is counted, not time spent inside connect. With a 10000 ms
					// interval, 30 failures total exactly 300000, which is not over the limit. The
					// 31st failure reaches 310000 and stops the test runs.
					allConnectingTime+= sleepTime;
					// Mark all test runs over once connection attempts have lasted more than 5 minutes
					if(allConnectingTime>5 * 60 * 1000 & testOverSet==false){
						CmonLogger.monitorLog(ci, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]" , -1, "Max connect time(" 
						                      + 5 * 60 * 1000/1000 + ") seconds is excceded to" 
						                      + " make connection with NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() 
						                      + "], Marking all Test Run is Over. Test Runs= = " 
						                      + testRunObserver.printRunningTestMap());
						CmonLogger.infoLog(ci, "createControlConnection", "Max connect time(" + 5 * 60 * 1000/1000 + ") seconds is excceded to" +
						                   " make connection with NDC [" + ndcServerInfo.getNDCAddressByConnectingMode() +
						                   "], Marking all Test Run is Over. Test Runs= = " + testRunObserver.printRunningTestMap());
						// Running tests are stopped once, but the loop keeps retrying afterwards.
						testRunObserver.setStopTest();
						testOverSet = true;
					}
						
					CmonLogger.monitorLog(ci, "NDC[" + ndcServerInfo.getNDCAddressByConnectingMode() + "]" , 
					                      -1, "Trying connection with NDC again after " + sleepTime 
					                      + " ms. Retry Count = " + retryForServerConExceptions 
					                      + ", NDC Controller = [" + ndcServerInfo.getNDCAddressByConnectingMode() + "]");
					CmonLogger.infoLog(ci, "createControlConnection", "Trying connection with NDC again after " + sleepTime 
					                   + " ms. Retry Count = " + retryForServerConExceptions 
					                   + ", NDC Controller = [" + ndcServerInfo.getNDCAddressByConnectingMode() + "]");
					// Resetting lastConnectRetry makes the next createControlConnection call begin
					// with short-pause retries again.
					ndcServerInfo.setLastConnectRetry(0);
					System.Threading.Thread.Sleep((int) sleepTime);
				}catch(Exception){
					CmonLogger.errorLog(ci, "createControlConnection", "Exception in connect NDC Controller");
                    return Constants.FAIL;
				}
			} /* While(true) Loop for retry of connection ENDS */
		}
		
		/// <summary>
		/// Returns false only when closing throws ConnectionException. The connection field is not
		/// cleared, so getConnection still returns the closed object.
		/// </summary>
		public bool closeConnection(){
			try{
				if( connection != null ){
					CmonLogger.infoLog(ci, "closeConnection", "Closing connection for connection type =  " +  connectionType +
                                       " where NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + connection.getLocalHost() + ":" + connection.getLocalPort());
					((Connection)connection).closeConnection();
				}
			}catch(ConnectionException e){
				CmonLogger.stackTraceLog(ci, "closeConnection", "caught exception in closing connection [" + ndcServerInfo.getActiveNDCAddress() + "]", e);
				return false;
			}
			return true;
			
		}
		public sbyte createConnection() {
			CmonLogger.infoLog(ci, "createConnection", "Method called.");
			//Closing exsisting connection
			if( connection != null && connection.isConnected() ){
				this.closeConnection();
			}
			//Setting Connection Type as selected in project Settings
			connectionType = getConnectionType(agentHelper.getConnectionType());
			// Setting secure mode and untrusted certificate mode for WSS connection only
			if(agentHelper.getConnectionType().Equals("WSS", StringComparison.CurrentCultureIgnoreCase) ){
					// Only WSS marks the connection info secure, and it takes the certificate mode
					// from the helper's static setting.
					ndcServerInfo.getConnectionInfoByConnectingMode().setSecure(true);
					ndcServerInfo.getConnectionInfoByConnectingMode().setEnableUntrustedCertificate(ServerAgentHelper.untrustedCertificateMode);
                    CmonLogger.infoLog(ci, "createControlConnection", "setting untrusted certificate mode = "+ndcServerInfo.getNDCAddressObjByConMode().getConnectionInfo().getEnableUntrustedCertificate());

            }else {
					// For TCP and WS the secure flag is cleared and the certificate mode is set to
					// 1.
					ndcServerInfo.getConnectionInfoByConnectingMode().setSecure(false);
					ndcServerInfo.getConnectionInfoByConnectingMode().setEnableUntrustedCertificate(1);
			}

			// Query parameters are cleared on every call, before the fields below are filled in
			// again.
			ndcServerInfo.getConnectionInfoByConnectingMode().clearURLQueryParams();
			//WS endpoint Prefix to be set in cmon.env in project based on NDC gateway.
			if(agentHelper.getNDEndpointPrefix() != null){
				// The prefix and app name are written only when the helper's value is non-null, so
				// a value set earlier stays in place otherwise. Tier and server name are always
				// overwritten.
				ndcServerInfo.getConnectionInfoByConnectingMode().setEndpointPrefix(agentHelper.getNDEndpointPrefix());
			}
			
			ndcServerInfo.getConnectionInfoByConnectingMode().setAgentName("cyrera");
			if(agentHelper.getAppName() != null ){
				ndcServerInfo.getConnectionInfoByConnectingMode().setAppName(agentHelper.getAppName());
			}
			ndcServerInfo.getConnectionInfoByConnectingMode().setTier(agentHelper.getTierName());
			ndcServerInfo.getConnectionInfoByConnectingMode().setServerName(agentHelper.getServerName());

			CmonLogger.infoLog(ci, "createConnection", "Connection Type =" + connectionType + ", NDC Server Info = " + ndcServerInfo?.ToString() );
			try{
				// If the factory throws ConnectionException, FAIL is returned and the field keeps
				// the previous Connection object.
				connection = AgentConnectionFactory.getInstance().createConnectionInstance(connectionType, connectionSubType);
			}catch(ConnectionException e){
				CmonLogger.stackTraceLog(ci, "createConnection", "Caught exception in creating connection object for " + connectionType + 
				                        ", Server " + ndcServerInfo?.ToString(), e);
				return Constants.FAIL;
			}
			
			try{
				// CONTROL goes through the paced retry and failover loop. DATA makes a single
				// attempt at currentActiveConnectionInfo, the target the control connection last
				// reached.
				if( connectionSubType.Equals(ConnectionSubType.CONTROL)){
					//To set control connection object, To make connection with mode Primary, Backup, Assigned, SaaS
					return createControlConnection();
				}else{
					if(connect(ndcServerInfo.currentActiveConnectionInfo())){
						return Constants.SUCCESS;
					}
				}
			}catch(Exception e){
				// Exceptions that connect lets through, such as non-ConnectionException errors,
				// end here and give FAIL.
				CmonLogger.stackTraceLog(ci, "createConnection", "Caught exception in making connection to Server = " + ndcServerInfo.currentActiveConnectionInfo()?.ToString() +
				                         " for " + connectionType, e);
			}
			
			return Constants.FAIL;
		}
		
		/// <summary>
		/// The timeout is set to the ack timeout before connecting. After a success, CONTROL keeps
		/// the ack timeout and DATA switches to 20000 ms. A non-SUCCESS result or a
		/// ConnectionException returns false, and other exceptions reach the caller.
		/// </summary>
		protected bool connect(ConnectionInfo connectionInfo){
			try{
				CmonLogger.infoLog(ci, "connect", "Going to make connection with " + connectionInfo?.ToString());
				// setting time out for all types connection
				((Connection)connection).setConnectionTimeOut(agentHelper.getNdcAckTimeout());
				
				if( connection.connect(connectionInfo)== Constants.SUCCESS){
					if(connectionSubType.Equals(ConnectionSubType.CONTROL)){
						CmonLogger.infoLog(ci, "connect", "Setting Time-out (" + agentHelper.getNdcAckTimeout() + ") for CONTROL Connection.");
						connection.setConnectionTimeOut(agentHelper.getNdcAckTimeout());
					}else if(connectionSubType.Equals(ConnectionSubType.DATA)){
						CmonLogger.infoLog(ci, "connect", "Setting Time-out (20000) for DATA Connection.");
						connection.setConnectionTimeOut(20000);
					}
					return true;
				}
			}catch(ConnectionException e){
				CmonLogger.errorLog(ci, "connect","Error Cause of exception  : " + e.getError() + ", Error message recieved :" + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Gets the socket address in format- remote host : local port
		/// </summary>
		/// <returns> Remote host and local port</returns>
		public string getSocketAddress(){
			try{
				// Combines the remote host with the local port. Any exception, including one from
				// a null connection, yields "NA:NA".
				return this.connection.getRemoteHost() + ":" + this.connection.getLocalPort();
			}catch(Exception){
				return "NA:NA";
			}
		}
		
	}
}
