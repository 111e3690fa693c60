/*
 * Holds the connection and collection settings for one MongoDB monitor as plain mutable fields
 * behind get/set pairs, with no validation or locking. Scalar fields such as host and port sit
 * beside array variants that stay null until they are assigned. databaseArr and collectionList
 * start as empty lists that callers fill one entry at a time and reset with the clear methods.
 * Only interval is fixed at construction, and every other value keeps its field default until a
 * setter runs. ToString renders all fields for logging, with the single password masked.
 */
namespace CyreRa.mongodb
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json.Linq;
	/// <summary>
	/// Pojo class for configuration data
	/// </summary>

	public class MongoDBProperty
	{

		/// <summary>
		/// Only read by ToString, where it labels the dump.
		/// </summary>
		private string className = "MongoDBProperty";
		private string host;
		/// <summary>
		/// The array fields start null, and their getters return null until the matching setter is
		/// called, so callers must check before indexing.
		/// </summary>
		private string[] hostArr;
		/// <summary>
		/// Default used when no port is configured; it is kept as a string and is neither parsed
		/// nor range-checked here.
		/// </summary>
		private string port = "27017";
		private string[] portArr;
		private string userName = "";
		private string[] userNameArr;
		private string password = "";
		private string[] passwordArr;
		private string authDatabase = "";
		private string[] authDatabaseArr;
		private string database = "";
		/// <summary>
		/// Created eagerly so that the append overload of setDatabaseArr and clearDatabaseArr work
		/// before any list has been assigned.
		/// </summary>
		private List<string> databaseArr = new List<string>();
		private bool isSSLEnabled;
		private bool[] isSSLEnabledArr;
		private bool isPasswordEncrypted;
		private bool isDataEncrypted;
		private string serverName;
		private string statsType = "";
		/// <summary>
		/// Independent of interval: changing one does not update the other, so callers that rely on
		/// both must set both.
		/// </summary>
		private int intervalInSec = 10;
		/// <summary>
		/// This initializer is always overwritten, because the only constructor takes interval as a
		/// parameter.
		/// </summary>
		private long interval = 10000;
		private string vectorPrefix = "";
		/// <summary>
		/// Default delimiter, replaceable through setSeperator; nothing here checks that a
		/// replacement is non-empty.
		/// </summary>
		private string seperator = "_@@##@@_";
		/// <summary>
		/// Defaults come from MongoDBConstants and can be replaced through setTier and setServer.
		/// </summary>
		private string tier = MongoDBConstants.TIER;
		private string server = MongoDBConstants.SERVER;
		private string tierServer;
		/// <summary>
		/// Defaults to 0 until setVersion is called.
		/// </summary>
		private long version;
		private int retryCount = 60;
		private int maxVecPersistsCount = 5;
		private string monitorConfigRequest = "";
		private bool disableDeleteVector;
		private bool isDbConnEverySample;
		private long delayInterval;
		private long queryDelayInMS;
		private int queryFilterIdx;
		private bool isSingleNode;
		private string pemFilePath = "";
		private string vecDBName = "";
		private string vecCollectionName = "";
		private List<string> collectionList = new List<string>();
		/// <summary>
		/// Defaults to 0 until setTsSinceEpochTime is called.
		/// </summary>
		private long tsSinceEpochTime ;

		/// <summary>
		/// Sole constructor, so every instance starts with a caller-chosen interval; there is no
		/// range check, so zero or negative values are stored as given.
		/// </summary>
		public MongoDBProperty(long interval)
		{
			this.interval = interval;
		}

		public long getTsSinceEpochTime()
		{
			return tsSinceEpochTime;
		}

		public void setTsSinceEpochTime(long tsSinceEpochTime)
		{
			this.tsSinceEpochTime = tsSinceEpochTime;
		}


		/// <summary>
		/// Sets the retry count </summary>
		/// <param name="retryCount"> count of thread retry </param>
		public void setRetryCount(int retryCount)
		{
			this.retryCount = retryCount;
		}

		public int getRetryCount()
		{
			return retryCount;
		}


		public int getMaxVecPersistsCount()
		{
			return maxVecPersistsCount;
		}

		public void setMaxVecPersistsCount(int maxVecPersistsCount)
		{
			this.maxVecPersistsCount = maxVecPersistsCount;
		}



		public string getHost()
		{
			return host;
		}

		public void setHost(string host)
		{
			this.host = host;
		}


		public string[] getHostArr()
		{
			return hostArr;
		}

		public void setHostArr(string[] hostArr)
		{
			this.hostArr = hostArr;
		}


		public string getPort()
		{
			return port;
		}

		public void setPort(string port)
		{
			this.port = port;
		}


		public string[] getPortArr()
		{
			return portArr;
		}

		public void setPortArr(string[] portArr)
		{
			this.portArr = portArr;
		}


		public string getUserName()
		{
			return userName;
		}

		public void setUserName(string userName)
		{
			this.userName = userName;
		}


		public string[] getUserNameArr()
		{
			return userNameArr;
		}

		public void setUserNameArr(string[] userNameArr)
		{
			this.userNameArr = userNameArr;
		}


		public string getPassword()
		{
			return password;
		}

		public void setPassword(string password)
		{
			this.password = password;
		}


		public string[] getPasswordArr()
		{
			return passwordArr;
		}

		public void setPasswordArr(string[] passwordArr)
		{
			this.passwordArr = passwordArr;
		}


		public bool getPasswordEncrypted()
		{
			return isPasswordEncrypted;
		}

		public void setPasswordEncrypted(bool isPasswordEncrypted)
		{
			this.isPasswordEncrypted = isPasswordEncrypted;
		}


		public string getServerName()
		{
			return serverName;
		}

		public void setServerName(string serverName)
		{
			this.serverName = serverName;
		}

		public int getIntervalInSec()
		{
			return intervalInSec;
		}

		public void setIntervalInSec(int intervalInSec)
		{
			this.intervalInSec = intervalInSec;
		}


		public long getInterval()
		{
			return interval;
		}

		public void setInterval(long interval)
		{
			this.interval = interval;
		}


		public string getVectorPrefix()
		{
			return vectorPrefix;
		}

		public void setVectorPrefix(string vectorPrefix)
		{
			this.vectorPrefix = vectorPrefix;
		}

		public string getSeperator()
		{
			return seperator;
		}

		public void setSeperator(string seperator)
		{
			this.seperator = seperator;
		}


		public string getTier()
		{
			return tier;
		}

		public void setTier(string tier)
		{
			this.tier = tier;
		}


		public string getServer()
		{
			return server;
		}

		public void setServer(string server)
		{
			this.server = server;
		}


		public string getTierServer()
		{
			return tierServer;
		}

		public void setTierServer(string tierServer)
		{
			this.tierServer = tierServer;
		}


		public string getMonitorConfigRequest()
		{
			return monitorConfigRequest;
		}

		public void setMonitorConfigRequest(string monitorConfigRequest)
		{
			this.monitorConfigRequest = monitorConfigRequest;
		}


		public bool isDisableDeleteVector()
		{
			return disableDeleteVector;
		}

		public void setDisableDeleteVector(bool disableDeleteVector)
		{
			this.disableDeleteVector = disableDeleteVector;
		}


		public bool getDbConnEverySample()
		{
			return isDbConnEverySample;
		}

		public void setDbConnEverySample(bool isDbConnEverySample)
		{
			this.isDbConnEverySample = isDbConnEverySample;
		}


		public long getDelayInterval()
		{
			return delayInterval;
		}

		public void setDelayInterval(long delayInterval)
		{
			this.delayInterval = delayInterval;
		}


		public long getQueryDelayInMS()
		{
			return queryDelayInMS;
		}

		public void setQueryDelayInMS(long queryDelayInMS)
		{
			this.queryDelayInMS = queryDelayInMS;
		}


		public bool getDataEncrypted()
		{
			return isDataEncrypted;
		}

		public void setDataEncrypted(bool isDataEncrypted)
		{
			this.isDataEncrypted = isDataEncrypted;
		}


		public int getQueryFilterIdx()
		{
			return queryFilterIdx;
		}

		public void setQueryFilterIdx(int queryFilterIdx)
		{
			this.queryFilterIdx = queryFilterIdx;
		}


		public string getPemFilePath()
		{
			return pemFilePath;
		}

		public void setPemFilePath(string pemFilePath)
		{
			this.pemFilePath = pemFilePath;
		}

		public bool getSingleNode()
		{
			return isSingleNode;
		}

		public void setSingleNode(bool isSingleNode)
		{
			this.isSingleNode = isSingleNode;
		}


		public string getAuthDatabase()
		{
			return authDatabase;
		}

		public void setAuthDatabase(string authDatabase)
		{
			this.authDatabase = authDatabase;
		}


		public string[] getAuthDatabaseArr()
		{
			return authDatabaseArr;
		}

		public void setAuthDatabaseArr(string[] authDatabaseArr)
		{
			this.authDatabaseArr = authDatabaseArr;
		}


		public string getDatabase()
		{
			return database;
		}

		public void setDatabase(string database)
		{
			this.database = database;
		}

		/// <summary>
		/// Returns the live list, not a copy, so additions or Clear calls made by the caller change
		/// this object's state.
		/// </summary>
		public List<string> getDatabaseArr()
		{
			return databaseArr;
		}

		/// <summary>
		/// Replaces the reference, so the object and the caller then share one list and a later
		/// clearDatabaseArr empties the caller's list too; passing null makes the append overload
		/// and clearDatabaseArr throw NullReferenceException.
		/// </summary>
		public void setDatabaseArr(List<string> databaseArr)
		{
			this.databaseArr = databaseArr;
		}


		/// <summary>
		/// Unlike the list overload, this appends one name to the current list; duplicates are
		/// kept, so call clearDatabaseArr before repopulating.
		/// </summary>
		public void setDatabaseArr(string database)
		{
			databaseArr.Add(database);

		}

		public void clearDatabaseArr()
		{
			databaseArr.Clear();
		}

		public bool getSSLEnabled()
		{
			return isSSLEnabled;
		}

		public void setSSLEnabled(bool isSSLEnabled)
		{
			this.isSSLEnabled = isSSLEnabled;
		}


		public bool[] getIsSSLEnabledArr()
		{
			return isSSLEnabledArr;
		}

		public void setIsSSLEnabledArr(bool[] isSSLEnabledArr)
		{
			this.isSSLEnabledArr = isSSLEnabledArr;
		}


		public long getVersion()
		{
			return version;
		}

		public void setVersion(long version)
		{
			this.version = version;
		}

		/// <summary>
		/// Call this before refilling with setCollectionList, which appends; otherwise names from
		/// the previous load remain.
		/// </summary>
		public void clearCollectionList()
		{
			collectionList.Clear();
		}

		/// <summary>
		/// Appends rather than replaces, so a repeated name is stored twice.
		/// </summary>
		public void setCollectionList(string collection)
		{
			collectionList.Add(collection);
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<string> getCollectionList()
		{
			return collectionList;
		}


		public string getVecDBName()
		{
			return vecDBName;
		}

		public void setVecDBName(string vecDBName)
		{
			this.vecDBName = vecDBName;
		}


		public string getVecCollectionName()
		{
			return vecCollectionName;
		}

		public void setVecCollectionName(string vecCollectionName)
		{
			this.vecCollectionName = vecCollectionName;
		}

		public string getStatsType()
		{
			return statsType;
		}

		public void setStatsType(string statsType)
		{ 
			this.statsType = statsType;
		}

		/// <summary>
		/// Convert.ToString on an array or list yields its type name (for example System.String[])
		/// rather than its elements, and an empty string when the field is null, so the Arr fields
		/// and collectionList show only whether they are set. The password is printed as ****
		/// whatever its value.
		/// </summary>
		public override string ToString()
		{
			return "MongoDBProperty [className=" + className + ", host=" + host + ", hostArr=" + Convert.ToString(hostArr) + ", port=" + port + ", portArr=" + Convert.ToString(portArr) + ", userName=" + userName + ", userNameArr=" + Convert.ToString(userNameArr) + ", password=" + "****" + ", passwordArr=" + Convert.ToString(passwordArr) + ", authDatabase="
			+ authDatabase + ", authDatabaseArr=" + Convert.ToString(authDatabaseArr) + ", database=" + database + ", databaseArr=" + Convert.ToString(databaseArr) + ", isSSLEnabled=" + isSSLEnabled + ", isSSLEnabledArr=" + Convert.ToString(isSSLEnabledArr) + ", isPasswordEncrypted=" + isPasswordEncrypted + ", isDataEncrypted=" +isDataEncrypted + ", serverName=" + serverName + ", statsType=" + statsType + ", intervalInSec=" + intervalInSec + ", interval=" +
			interval + ", vectorPrefix=" + vectorPrefix + ", seperator=" + seperator + ", tier=" + tier + ", server=" + server + ", tierServer=" + tierServer + ", version=" + version + ", monitorConfigRequest=" + monitorConfigRequest + ", disableDeleteVector=" + disableDeleteVector + ", isDbConnEverySample=" + isDbConnEverySample + ", delayInterval=" + delayInterval + ", queryDelayInMS="
			+ queryDelayInMS + ", queryFilterIdx=" + queryFilterIdx + ", pemFilePath=" + pemFilePath + ", isSingleNode=" + isSingleNode + ", vecDBName=" + vecDBName + ", vecCollectionName=" + vecCollectionName + ", collectionList=" + Convert.ToString(collectionList) + ", tsSinceEpochTime=" + tsSinceEpochTime + "]";
		}

	}

}
