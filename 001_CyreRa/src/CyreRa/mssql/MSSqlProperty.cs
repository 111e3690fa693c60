/*
 * Holds the connection and sampling settings for one monitored SQL Server: host, port,
 * credentials, interval, stats type, size caps, the query-plan switch, the server version and the
 * server identity. Apart from setDatabase, which appends, every member is a plain getter or
 * setter. The query readers read the size caps, the plan switch, the version, the server name and
 * destination id, queryTSInMin, threshold and delayInterval from it while they run and parse
 * queries.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{
	public class MSSqlProperty
	{
		private const int KBToBytes = 1000;
		private String host;
		/// <summary>
		/// Defaults to 1433, the standard SQL Server TCP port, and is kept as text.
		/// </summary>
		private String port = "1433";
		private String userName = "";
		private String password = "";
		/// <summary>
		/// Overwritten by the constructor; on every call after the first, the report reader adds
		/// delayInterval to this value when it fills the "Interval" placeholder.
		/// </summary>
		private long interval = 10 * 1000;
		private Boolean encodeDataStatus;
		private String statsType = "";
		private String connectionType = "0";
		private bool isSendReport = false;
		/// <summary>
		/// When false, both readers replace any column described as "queryPlan" with placeholder
		/// text.
		/// </summary>
		private bool isQueryPlanEnable = true;
		private bool isPasswordEncrypted = false;
		private int maxRetryConnection = 60;
		private Boolean databaseFlag = false;
		/// <summary>
		/// Filled one entry at a time by setDatabase, and getDatabaseList hands out the live list.
		/// </summary>
		private List<String> databaseList = new List<String>();
		private String instance = null;
		private String scriptType = "Default";
		private String[] realTimeGraphList = null;
		private int intervalInSec = 10;
		private int queryTSInMin;
		/// <summary>
		/// Has no setter, so it keeps 500000 unless code in this class changes it.
		/// </summary>
		private int totalSize = 500000; // 500 KB
		/// <summary>
		/// Counted in thousands of characters: the readers pass it to
		/// MSSQLMetricMetaData.setMaxSize, which multiplies it by 1000, and a value of 0 keeps the
		/// metric's own cap; queryPlanSize works the same way.
		/// </summary>
		private int querySize = 0;
		private int queryPlanSize = 0;
		/// <summary>
		/// The readers compare this with nan before applying any version range; it keeps this
		/// starting value until setSqlServerVersion is called.
		/// </summary>
		private int sqlServerVersion = -123456789;
		private int queryStatementSize = 0;

		private String serverName;
		/// <summary>
		/// Defaults to -1; the readers store the server name under this id for every row.
		/// </summary>
		private int serverDestinationId = -1;
		private String query;
		/// <summary>
		/// The default separator text, read back through getSeparator.
		/// </summary>
		private String seperator = "_@@##@@_";
		private string[] hostArr;
		private string[] portArr;
		private string[] userNameArr;
		private string[] passwordArr;
		private string[] connectionTypeArr;
		private String monitorConfigRequest = null;
        private Boolean isDbConnEverySample = false;
	    /// <summary>
	    /// Replaces the "Threshold" text in the report queries.
	    /// </summary>
	    private long threshold;
	    /// <summary>
	    /// Added to the report query window only when it is greater than zero.
	    /// </summary>
	    private long delayInterval;

	    public long getThreshold()
	    {
	        return threshold;
	    }

	    public void setThreshold(long threshold)
	    {
	        this.threshold = threshold;
	    }

	    public long getDelayInterval()
	    {
	        return delayInterval;
	    }

	    public void setDelayInterval(long delayInterval)
	    {
	        this.delayInterval = delayInterval;
	    }

	    public String getSeparator()
		{
			return seperator;
		}

		public void setSeperator(String seperator)
		{
			this.seperator = seperator;
		}

		public int getQueryStatementSize()
		{
			return queryStatementSize;
		}

		public void setQueryStatementSize(int queryStatementSize)
		{
			this.queryStatementSize = queryStatementSize;
		}

		public void setScriptType(String scriptType)
		{
			this.scriptType = scriptType;
		}

		public String getScriptType()
		{
			return scriptType;
		}

		public Boolean isEncodeDataStatus()
		{
			return encodeDataStatus;
		}

		public void setEncodeDataStatus(Boolean encodeDataStatus)
		{
			this.encodeDataStatus = encodeDataStatus;
		}

		public String getQuery()
		{
			return query;
		}

		public void setQuery(String query)
		{
			this.query = query;
		}

		/// <summary>
		/// Takes an int although the field is a long; setInterval accepts a long.
		/// </summary>
		public MSSqlProperty(int interval) : base()
		{
			this.interval = interval;
		}

		public int getIntervalInSec()
		{
			return intervalInSec;
		}

		public void setIntervalInSec(int intervalInSec)
		{
			this.intervalInSec = intervalInSec;
		}

		/// <summary>
		/// The report reader uses this only for its first query run, in place of the interval.
		/// </summary>
		public int getQueryTSInMin()
		{
			return queryTSInMin;
		}

		public void setQueryTSInMin(int queryTSInMin)
		{
			this.queryTSInMin = queryTSInMin;
		}

		public void setServerName(String serverName)
		{
			this.serverName = serverName;
		}

		public String getServerName()
		{
			return serverName;
		}

		public void setServerDestID(int serverDestinationId)
		{
			this.serverDestinationId = serverDestinationId;
		}

		public int getServerDestID()
		{
			return serverDestinationId;
		}

		public void setRealTimeGraphList(String[] realTimeGraphList)
		{
			this.realTimeGraphList = realTimeGraphList;
		}

		public String[] getRealTimeGraphList()
		{
			return realTimeGraphList;
		}

		public int getTotalSize()
		{
			return totalSize;
		}

		public void setQuerySize(int querySize)
		{
			this.querySize = querySize;
		}

		public int getQuerySize()
		{
			return querySize;
		}

		public void setQueryPlanSize(int queryPlanSize)
		{
			this.queryPlanSize = queryPlanSize;
		}

		public int getQueryPlanSize()
		{
			return queryPlanSize;
		}

		public void setIsPasswordEncrypted(Boolean isPasswordEncrypted)
		{
			this.isPasswordEncrypted = isPasswordEncrypted;
		}

		public Boolean getIsPasswordEncrypted()
		{
			return isPasswordEncrypted;
		}

		public void setInstance(String instance)
		{
			this.instance = instance;
		}

		public String getInstance()
		{
			return instance;
		}

		/// <summary>
		/// Appends rather than replaces, so calling it twice with the same name stores the name
		/// twice.
		/// </summary>
		public void setDatabase(String database)
		{
			databaseList.Add(database);
		}

		public List<String> getDatabaseList()
		{
			return databaseList;
		}

		public void setDatabaseFlag(Boolean databaseFlag)
		{
			this.databaseFlag = databaseFlag;
		}

		public Boolean getDatabaseFlag()
		{
			return databaseFlag;
		}

		public void setMaxRetryConnection(int maxRetryConnection)
		{
			this.maxRetryConnection = maxRetryConnection;
		}

		public int getMaxRetryConnection()
		{
			return maxRetryConnection;
		}

		public String getHost()
		{
			return host;
		}

		public void setHost(String host)
		{
			this.host = host;
		}

		public String getPort()
		{
			return port;
		}

		public void setPort(String port)
		{
			this.port = port;
		}

		public String getUserName()
		{
			return userName;
		}

		public void setUserName(String userName)
		{
			this.userName = userName;
		}

		public String getPassword()
		{
			return password;
		}

		public void setPassword(String password)
		{
			this.password = password;
		}

		public long getInterval()
		{
			return interval;
		}

		public void setInterval(long interval)
		{
			this.interval = interval;
		}

		public String getStatsType()
		{
			return statsType;
		}

		public void setStatsType(String statsType)
		{
			this.statsType = statsType;
		}

		public String getConnectionType()
		{
			return connectionType;
		}

		public void setConnectionType(String connectionType)
		{
			this.connectionType = connectionType;
		}

		public bool getIsSendReport()
		{
			return isSendReport;
		}

		public void setSendReport(bool isSendReport)
		{
			this.isSendReport = isSendReport;
		}

		public bool getIsQueryPlanEnable()
		{
			return isQueryPlanEnable;
		}

		public void setQueryPlanEnable(bool isQueryPlanEnable)
		{
			this.isQueryPlanEnable = isQueryPlanEnable;
		}

		/// <summary>
		/// The readers compare this with each query entry's min and max versions to choose which
		/// query text to run.
		/// </summary>
		public void setSqlServerVersion(int sqlServerVersion)
		{
			this.sqlServerVersion = sqlServerVersion;
		}

		public int getSqlServerVersion()
		{
			return sqlServerVersion;
		}

		public string[] getHostArr()
		{
			return hostArr;
		}

		public void setHostArr(string[] hostArr)
		{
			this.hostArr = hostArr;
		}

		public string[] getPortArr()
		{
			return portArr;
		}

		public void setPortArr(string[] portArr)
		{
			this.portArr = portArr;
		}

		public string[] getUserNameArr()
		{
			return userNameArr;
		}

		public void setUserNameArr(string[] userNameArr)
		{
			this.userNameArr = userNameArr;
		}

		public string[] getPasswordArr()
		{
			return passwordArr;
		}

		public void setPasswordArr(string[] passwordArr)
		{
			this.passwordArr = passwordArr;
		}

		public string[] getConnectionTypeArr()
		{
			return connectionTypeArr;
		}

		public void setConnectionTypeArr(string[] connectionTypeArr)
		{
			this.connectionTypeArr = connectionTypeArr;
		}

		public string getMonitorConfigRequest()
		{
			return monitorConfigRequest;
		}

		public void setMonitorConfigRequest(string monitorConfigRequest)
		{
			this.monitorConfigRequest = monitorConfigRequest;
		}

        public Boolean getDbConnEverySample()
        {
            return isDbConnEverySample;
        }
        public void setDbConnEverySample(Boolean isDbConnEverySample)
        {
            this.isDbConnEverySample = isDbConnEverySample;
        }
	}
}
