/*
 * Message holding a server's tier, server and instance names, the protocol names it supports and a
 * cluster mode code, alongside the NDCServerInfo inherited from NDCResponseMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreRa
{
	public class NDCServerInfoMessage : NDCResponseMessage
	{
		string tierName;
		string serverName;
		string intanceName;
		
		/*------------------ protocolo list to send from NDC server --------------*/
		private List<String> protocoloList;
		
		public int getClusterMode() 
		{
			return clusterMode;
		}
		
		public void setClusterMode(int clusterMode) 
		{
			this.clusterMode = clusterMode;
		}
		
		public void setNDCSupportedProtocolList(List<String> protocoloList) 
		{
			this.protocoloList = protocoloList;
		}
		
		public List<String> getNdcSupportedProtList() 
		{
			return protocoloList;
		}

		public string TierName{ get { return tierName; } set { tierName = value; } }

		public string ServerName{ get { return serverName; } set { serverName = value; } }

		public string IntanceName{ get { return intanceName; } set { intanceName = value; } }

		/// <summary>
		/// Declared after the accessors that use it; starts at -1 until setClusterMode is called.
		/// </summary>
		private int clusterMode = -1;

		public NDCServerInfoMessage(NDCServerInfo ndcServerInfo):base() 
		{
			this.ndcServerInfo = ndcServerInfo;
		}

		public override string ToString() 
		{
			// Dereferences ndcServerInfo without a null check, so the constructor argument must
			// not be null.
			return "NDCServerInfoMessage [Tier Name=" + tierName + ", Server Name=" + serverName + ", Intance Name=" + intanceName + ", " + ndcServerInfo.ToString() +", clusterMode=" + clusterMode +"]";
		}
	}
}
