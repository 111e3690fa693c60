/*
 * Holds one controller endpoint. It keeps a ConnectionInfo built from host, port and secure flag,
 * a role code (primary, backup, rerouted or SaaS), and the time of the last connect, which stays
 * -1 until setLastConnectTime is called.
 */
using commonConnections.impl;

namespace CyreRa
{
	public class NDCServerAddress
	{
		public static sbyte PRIMARY = 1;
		public static sbyte BACKUP = 2;
		public static sbyte REROUTED = 3;
		public static sbyte SAAS = 4;

		private ConnectionInfo connectionInfo;
		private sbyte type = PRIMARY;
		private long lastConnectTime = -1L;

		public NDCServerAddress(string host, int port, sbyte type, bool isSecure)
		{
			connectionInfo = new ConnectionInfo(host, port, isSecure);
			this.type = type;
		}
		
		public ConnectionInfo getConnectionInfo()
		{
			return connectionInfo;
		}
		
		public void setConnectionInfo(ConnectionInfo connectionInfo)
		{
			this.connectionInfo = connectionInfo;
		}
		public sbyte getType()
		{
			return type;
		}
		
		/// <summary>
		/// Any code other than SAAS, PRIMARY or BACKUP falls through to "Rerouted", including
		/// values outside 1 to 4.
		/// </summary>
		public string getTypeAsString()
		{
			if(type == SAAS)
				return "Saas";
			else if(type == PRIMARY)
				return "Primary";
			else if(type == BACKUP)
				return "Backup";
			return "Rerouted";
		}
		
		public long getLastConnectTime()
		{
			return lastConnectTime;
		}
		
		
		public void setLastConnectTime(long lastConnectTime)
		{
			this.lastConnectTime = lastConnectTime;
		}
		
		public override string ToString() 
		{
			// A null ConnectionInfo concatenates as an empty string in C#, which gives
			// "[Connection info = , type= ...]".
			return "[Connection info = " + (connectionInfo != null ? connectionInfo.ToString() : null) +", type= "+ getTypeAsString()+"]";
		}
	}
}
