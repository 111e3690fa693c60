/*
 * Keeps the set of controller endpoints an agent can reach: a main address, a SaaS address, a list
 * of backups and a rerouted assignment. Two mode codes pick among them, connectNDC for the
 * endpoint being connected to and activeNDC for the one treated as active. Every lookup goes
 * through getNDCAddressByMode, which maps a mode code to one stored address, and the public host,
 * port and address methods call it under lock(this). The add and update methods change the backup
 * list and set the DR flag from the resulting list under that same lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using commonConnections.impl;

namespace CyreRa
{
public class NDCServerInfo
{
	/// <summary>
	/// Request-type codes for connectionRequestType; this class only stores and returns them.
	/// </summary>
	public static sbyte MASTER_CONN_REQUEST = 1;
	public static sbyte SECONDARY_CONN_REQUEST = 2;
	public static sbyte FAILOVER_CONN_REQUEST = 3;
	public static sbyte SAAS_CONN_REQUEST = 4;

	/// <summary>
	/// Mode codes for connectNDC and activeNDC; getNDCAddressByMode and getNDCModeAsString treat
	/// any value other than 2, 3 or 4 as the main server.
	/// </summary>
	public static sbyte CONNECT_MASTER_NDC = 1;
	public static sbyte CONNECT_BACKUP_NDC = 2;
	public static sbyte CONNECT_ASSIGNED_NDC = 3;
	public static sbyte CONNECT_SAAS_CONTROLLER = 4;

	private int lastConnectRetry = 0;
	private NDCServerAddress saasNDCServer;
	private NDCServerAddress mainNDCServer;
	
	/// <summary>
	/// Public field that updateNDCServerInfo replaces wholesale; only index 0 is read when
	/// resolving backup mode.
	/// </summary>
	public List<NDCServerAddress> bckNDCserverInfoList = new List<NDCServerAddress>();
	private ReroutedNDCServerInfo reroutedNDCServerInfo;
	public NDCRetryPolicy retryPolicy = new NDCRetryPolicy();
	private bool IsDREnabled; //flag: true - DR enabled, false - DR discabled
	private bool IsClusterMode;
	private bool IsSaasMode = false;// flag: default false #false -NDC server, true- Saas 

	private sbyte connectionRequestType = MASTER_CONN_REQUEST;
        
	/// <summary>
	/// connectNDC selects the endpoint for the current or next connect attempt, and activeNDC
	/// selects the one treated as active; both start at master unless the constructor receives a
	/// SaaS address.
	/// </summary>
	public sbyte connectNDC = CONNECT_MASTER_NDC;
	public sbyte activeNDC = CONNECT_MASTER_NDC;

	/// <summary>
	/// A SaaS-typed address becomes saasNDCServer and switches both modes to the SaaS controller.
	/// Any other type becomes mainNDCServer and leaves the modes at master, with saasNDCServer
	/// still null.
	/// </summary>
	public NDCServerInfo(NDCServerAddress ndcServerAddress) 
	{
		if(ndcServerAddress.getType() == NDCServerAddress.SAAS)
		{
			saasNDCServer = ndcServerAddress;
			connectNDC = CONNECT_SAAS_CONTROLLER;
			activeNDC = CONNECT_SAAS_CONTROLLER;
			IsSaasMode = true;
		}
		else
		{
			mainNDCServer = ndcServerAddress;
		}
	}
	

	public void setMainNDCServer(NDCServerAddress mainNDCServer)
	{
		this.mainNDCServer = mainNDCServer;
	}
	
	/**
	 * @return the IsSaasMode
	 */
	public bool isSaasMode() 
	{
		return IsSaasMode;
	}

	/**
	 * @param IsSaasMode the IsSaasMode to set
	 */
	public void setSaasMode(bool IsSaasMode) 
	{
		this.IsSaasMode = IsSaasMode;
	}

	//this function called by websocket client
	public NDCServerAddress getSaasNDCServer()
	{
		return saasNDCServer;
	}
	
	//this function called by websocket client
	public void setSaasNDCServer(NDCServerAddress saasNDCServer)
	{
		this.saasNDCServer = saasNDCServer;
	}
	
	public int getLastConnectRetry()
	{
		return lastConnectRetry;
	}
	public void setLastConnectRetry(int lastConnectRetry)
	{
		this.lastConnectRetry = lastConnectRetry;
	}

	public sbyte getConnectNDC()
	{
		return connectNDC;
	}
	
	public void setConnectNDC(sbyte connectNDC)
	{
		this.connectNDC = connectNDC;
	}
	public sbyte getActiveNDC()
	{
		return activeNDC;
	}

	public void setActiveNDC(sbyte activeNDC)
	{
		this.activeNDC = activeNDC;
	}
	public sbyte getConnectionRequestType()
	{
		return connectionRequestType;
	}

	public void setConnectionRequestType(sbyte connectionRequestType)
	{
		this.connectionRequestType = connectionRequestType;
	}
	
	public bool isClusterMode()
	{
		return IsClusterMode;
	}
	
	public void setClusterMode(bool isClusterMode)
	{
		this.IsClusterMode = isClusterMode;
	}
	
	public bool isDREnabled()
	{
		return IsDREnabled;
	}
	
	public void setDREnabled(bool isDREnabled)
	{
		this.IsDREnabled = isDREnabled;
	}
	
	public ReroutedNDCServerInfo getReroutedNDCServerInfo()
	{
		return reroutedNDCServerInfo;
	}
	
	public void setReroutedNDCServerInfo(ReroutedNDCServerInfo reroutedNDCServerInfo)
	{
		this.reroutedNDCServerInfo = reroutedNDCServerInfo;
	}

	//this function called by websocket client
	public void addBackupNDCAddress(NDCServerAddress backupAddres)
	{
		// The lock keeps the list and the DR flag changing together; after an add the count is at
		// least one, so IsDREnabled ends true.
		lock (this) {
			this.bckNDCserverInfoList.Add(backupAddres);
			
			if(this.bckNDCserverInfoList == null || this.bckNDCserverInfoList.Count <= 0)
			{
				IsDREnabled = false;
			}
			else
			{
				IsDREnabled = true;
			}
		}
	}

	//this function called by websocket client
	public void updateNDCServerInfo(List<NDCServerAddress> bckNDCserverInfoList)
	{
		lock (this) {
			// Stores the caller's list object itself, not a copy; null or empty turns DR off,
			// anything else turns it on.
			this.bckNDCserverInfoList = bckNDCserverInfoList;
			
			if(bckNDCserverInfoList == null || bckNDCserverInfoList.Count <= 0) 
			{
				IsDREnabled = false;
			}
			else
			{
				IsDREnabled = true;
			}
		}
	}
	
	
	

	// with active.  primary/backup/secondary
	private NDCServerAddress getNDCAddressByMode(sbyte mode) 
	{
		if(mode == CONNECT_SAAS_CONTROLLER)
		{
			return saasNDCServer;
		} 
		else if(mode == CONNECT_ASSIGNED_NDC) 
		{
			return reroutedNDCServerInfo.getNdcAddress();
		} 
		else if(mode == CONNECT_BACKUP_NDC) 
		{
			return this.bckNDCserverInfoList[0];
		} 
		{
			return mainNDCServer;
		}
	}
	
	public string getActiveNDCAddress() 
	{
		lock (this) {
			// Example: with activeNDC at CONNECT_BACKUP_NDC and the first backup on port 7892,
			// this returns "<host>:7892".
			return getNDCAddressByMode(activeNDC).getConnectionInfo().getHost() + ":" + getNDCAddressByMode(activeNDC).getConnectionInfo().getPort();
		}
	}
	
	public NDCRetryPolicy getNDCRetryPolicy() 
	{
		return retryPolicy;
	}
	
	public void setNDCRetryPolicy(NDCRetryPolicy retryPolicy) 
	{
		this.retryPolicy = retryPolicy;
	}
	
	public List<NDCServerAddress> getServerInfoList() 
	{
		lock (this) {
			// The lock only covers reading the reference, and callers get the live list shared
			// with this instance.
			return bckNDCserverInfoList;
		}
	}
	
	public string getNDCHostByConnectingMode() 
	{
		lock (this) {
			return getNDCAddressByMode(connectNDC).getConnectionInfo().getHost();
		}
	}

	public int getNDCPortByConnectingMode() 
	{
		lock (this) {
			return getNDCAddressByMode(connectNDC).getConnectionInfo().getPort();
		}
	}
	
	public string getNDCAddressByConnectingMode() 
	{
		lock (this) {
			// lock is reentrant in C#, so the nested locks taken by the two helper calls don't
			// block the same thread.
			return getNDCHostByConnectingMode() + ":" + getNDCPortByConnectingMode();
		}
	}
	
	public NDCServerAddress getNDCAddressObjByConMode() 
	{
		lock (this) {
			return getNDCAddressByMode(connectNDC);
		}
	}
	
	public ConnectionInfo getConnectionInfoByConnectingMode() 
	{
		lock (this) {
			return getNDCAddressByMode(connectNDC).getConnectionInfo();
		}
	}
	
	//return the connection info of active mode. not connecting
	public ConnectionInfo currentActiveConnectionInfo() 
	{
		lock (this) {
			return getNDCAddressByMode(activeNDC).getConnectionInfo();
		}
	}
	
	public string getNDCMapKey() 
	{
		// The key is the connecting endpoint's "host:port", so it changes whenever connectNDC
		// changes.
		return getNDCAddressByConnectingMode();
	}
		
	private string getNDCModeAsString(sbyte mode) 
	{
		if(mode == CONNECT_SAAS_CONTROLLER)
		{
			return "SAAS";
		} 
		else if(mode == CONNECT_ASSIGNED_NDC) 
		{
			return "RE-ROUTE ASSIGNED";
		} 
		else if(mode == CONNECT_BACKUP_NDC) 
		{
			return "BACKUP";
		} 
		else 
		{
			return "MASTER/PRIMARY";
		}
	}

	public NDCServerAddress getMainNDCServer() 
	{
		return mainNDCServer;
	}
	
	public string getConnectModeAsString() 
	{
		return getNDCModeAsString(connectNDC);
	}

	public string getActiveModeAsString() 
	{
		return getNDCModeAsString(activeNDC);
	}
	
	public List<NDCServerAddress> getBackupNDCServerList() 
	{
		return this.bckNDCserverInfoList;
	}
	
	public override string ToString() 
	{
		lock (this) {
			// Parts appear only for endpoints that are set, and only the first backup is shown. A
			// null retry policy concatenates as empty, giving "RetryPolicy []".
			System.Text.StringBuilder traceInfo = new System.Text.StringBuilder();
			if(mainNDCServer != null)
			{
				traceInfo.Append("NDC Server [ Primary NDC=[" 
				                 + mainNDCServer.getConnectionInfo().getHost() + ":" 
				                 + mainNDCServer.getConnectionInfo().getPort() + "], ");
			}
			if(saasNDCServer != null)
			{
				traceInfo.Append("NDC Server [ Saas NDC=[" 
				                 + saasNDCServer.getConnectionInfo().getHost() + ":" 
				                 + saasNDCServer.getConnectionInfo().getPort() + "], ");
			}
			
			if(this.bckNDCserverInfoList.Count > 0) 
			{
				traceInfo.Append("Backup NDC [" 
				                 + this.bckNDCserverInfoList[0].getConnectionInfo().getHost() + ":" 
				                 + this.bckNDCserverInfoList[0].getConnectionInfo().getPort() + "], ");
			}
			
			traceInfo.Append("Active NDC [" 
			                 + getNDCModeAsString(activeNDC) + "], Connected/Connecting NDC [" 
			                 + getNDCModeAsString(connectNDC) + "], ");
			
			traceInfo.Append("RetryPolicy [" 
			                 + (this.retryPolicy != null ? this.retryPolicy.ToString() : null) + "], ");
			
			traceInfo.Append("DR State = " + IsDREnabled + ", ");
			traceInfo.Append("Cluster State = " + IsClusterMode);
			
			return traceInfo.ToString();
		}
	}
}
}
