namespace CyreRa
{
	/// <summary>
	/// Assigned (re-routed) NDC the controller asked the agent to connect to (reroute message, type 9),
	/// with the time of the last successful connect / disconnect to it and its address,
	/// which the agent reports in its next server info message.
	/// </summary>
	public class ReroutedNDCServerInfo
	{
		private NDCServerAddress ndcAddress;
		private long lastSucessConnectTimeStamp = -1L;
		private long lastSucessDisConnectTimeStamp = -1L;
		private string lastSucessNDCAdress = "NA";

		public ReroutedNDCServerInfo(NDCServerAddress ndcAddress)
		{
			this.ndcAddress = ndcAddress;
		}

		public NDCServerAddress getNdcAddress()
		{
			return ndcAddress;
		}

		public long getLastSucessConnectTimeStamp()
		{
			return lastSucessConnectTimeStamp;
		}

		public void setLastSucessConnectTimeStamp(long lastSucessConnectTimeStamp)
		{
			this.lastSucessConnectTimeStamp = lastSucessConnectTimeStamp;
		}

		public long getLastSucessDisConnectTimeStamp()
		{
			return lastSucessDisConnectTimeStamp;
		}

		public void setLastSucessDisConnectTimeStamp(long lastSucessDisConnectTimeStamp)
		{
			this.lastSucessDisConnectTimeStamp = lastSucessDisConnectTimeStamp;
		}

		public string getLastSucessNDCAdress()
		{
			return lastSucessNDCAdress;
		}

		public void setLastSucessNDCAdress(string lastSucessNDCAdress)
		{
			this.lastSucessNDCAdress = lastSucessNDCAdress;
		}

		public override string ToString()
		{
			return "ReroutedNDCServerInfo [NDC Address=" + (ndcAddress != null ? ndcAddress.ToString() : null) + ", Last Sucess Connect TimeStamp=" + lastSucessConnectTimeStamp
				+ ", Last Sucess DisConnect TimeStamp=" + lastSucessDisConnectTimeStamp + ", Last Sucess NDC Adress=" + lastSucessNDCAdress + "]";
		}
	}
}
