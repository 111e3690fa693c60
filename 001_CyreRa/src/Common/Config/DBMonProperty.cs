/*
 * Holds the settings of one database monitor as mutable fields, with defaults from field
 * initializers and the sampling interval from the constructor. Most get/set pairs only store and
 * return a value. A few accessors derive results: getQueryDelayInSec turns milliseconds into whole
 * seconds, getThreshold scales by 1000, and getDatabaseURL fills the placeholders of the URL
 * template from host, port, database, sid, token and the extra parameter map. Those inputs are
 * read when getDatabaseURL is called, so they must be set first. ToString renders every field for
 * logging, masks secrets and shows arrays only by length.
 */
using System.Collections.Generic;
/**
 * DB monitor common config Property object.
 */
namespace CyreRa
{
    public class DBMonProperty
    {
        /// <summary>
        /// Used as the class label in the error log written by getDatabaseURL, and printed first by
        /// ToString.
        /// </summary>
        string className = "DBMonProperty";

        /// <summary>
        /// URL template that getDatabaseURL fills in; it may hold ${Server}, ${Port}, ${dbName},
        /// ${Sid}, $TOKEN and any key of otherParamsMap. The field itself is never rewritten, so
        /// the template can be filled again after its inputs change.
        /// </summary>
        string databaseUrl = "";
		string host = "";

        string port = "";

        string sid = "";

        string userName = "";
        string password = "";
        string statsType = "";
        string monType = "";
        string database = "";
        /// <summary>
        /// Starts as an empty list, so getDatabaseList returns non-null unless setDatabaseList is
        /// given null.
        /// </summary>
        List<string> databaseList = new List<string>();

        // Integers
        int retryCount = 60;

        // Long
        long interval = 60000;

        // String
        string type = ""; // For future usage.
        /// <summary>
        /// These arrays stay null until their setters run; ToString prints only their length, and
        /// prints nothing after the "=" while one is null.
        /// </summary>
        private string[] hostArr;
        private string[] portArr;
        private string[] sidArr;
        private string[] userNameArr;
        private string[] passwordArr;


        // and boolean
        bool databaseFlag = false;
        /// <summary>
        /// Defaults to false because it has no initializer.
        /// </summary>
        bool isPasswordEncrypted;
        /// <summary>
        /// Defaults to true, unlike the other flags, so the query plan stays enabled unless
        /// setQueryPlanEnable(false) is called.
        /// </summary>
        bool isQueryPlanEnable = true;
        bool runAsAsync = false;
        /// <summary>
        /// Null until setRealTimeGraphList runs; ToString then prints an empty length.
        /// </summary>
        string[] realTimeGraphList = null;

        /// <summary>
        /// A fixed factor of 1000, not 1024; in this class it is only read by ToString.
        /// </summary>
        const int KBToBytes = 1000;
        int dataSize;
        /// <summary>
        /// Kept exactly as set; getThreshold returns it multiplied by 1000.
        /// </summary>
        long threshold;
        /// <summary>
        /// A string, not a number, with "0" as its default.
        /// </summary>
        string connectionType = "0";

        string serverName;

        //Added new entry for database version for NTAM-27145
        long version;

        string vectorPrefix = "";
        /// <summary>
        /// Defaults to the literal text "vectorPrefix", not to the value of the vectorPrefix field.
        /// </summary>
        string serverNameFormat = "vectorPrefix";

        // Added new parameter to control at queries level for NTAM-30666
        string query;
        string query2;

        // Added for NTAM-33189
        bool encodeDataStatus = false;

        // Added for NTAM-33188
        int maxVecPersistsCount = 5;

        // Added for NTAM-33213
        string seperator = "_@@##@@_";

        // Added for NTAM-34065
        long vecCleanUpTime = -1;

        /// <summary>
        /// Defaults to 10 when nothing is set.
        /// </summary>
        int prevMapDataInc = 10;

        // Added for NTAM-37864 - MS-SQL DB Query Slowness resolve
        long execMaxStatTime = 1 * 24 * 3600 * 1000;
        long maxStatmts = 5000;

        // Added for NTAM-42078
        string[] connectionTypeArr;

		// Added for NTAM-42732
		string tier;
		/// <summary>
		/// tier, server and tierServer are kept separately, and no setter builds tierServer from
		/// the other two.
		/// </summary>
		string server;
		/// <summary>
		/// Defaults to 10, and is kept apart from interval: setting one never changes the other.
		/// </summary>
		int intervalInSec = 10;
		string tierServer;

		//To override monitoring configuration from UI
		private string monitorConfigRequest;

        private string timeZone;

        //Added for Snowflake ssl certificate information
        private string sslType;
        /// <summary>
        /// Masked in ToString: trustStorePassword and keystorePassword are printed as ******, while
        /// trustStore and keystore are printed as they are.
        /// </summary>
        private string trustStore;
        private string trustStorePassword;
        private string keystore;
        private string keystorePassword;

        /// <summary>
        /// -1 is the default until setServerDestinationId assigns a value.
        /// </summary>
        int serverDestinationId = -1;
        //Added for emit Cassandra JMX Stats NTAM-62739
        bool extendedVer;
        bool disableDeleteVector;

        //Added for NTAM-63839, Mongo created a connection every sample
        bool isDbConnEverySample;

        /// <summary>
        /// Defaults to 0 because it has no initializer.
        /// </summary>
        private long delayInterval;
        private string SAJsonFilePath;
        private string SATokenFilePath;
        /// <summary>
        /// When non-null, getDatabaseURL puts this value in place of $TOKEN; ToString always prints
        /// it as ******.
        /// </summary>
        private string SAToken;
        /// <summary>
        /// Starts as an empty dictionary; its keys are literal substrings that getDatabaseURL
        /// replaces with their values.
        /// </summary>
        private Dictionary<string, string> otherParamsMap = new Dictionary<string, string>();

        // For NTAM-67150, added qualatra epoch diff in the config, this epoch diff is used to align Collectl and Vector data point timestamp in the vector server.
        private long qualatraEpocDiff;

        // For NTAM 69049 Mongo DB - If lastCheckpointSCN secondaryTimestamp is not found for vector data, add Collectl local time of that sample
        private long currTime;
        private long prevTime;

        // For NTAM-69366, Snowflake or any other databases would need to Report downtime metric by sending Query result as 0
        private int testRunParamValue;

        // For NTAM-71564 - Snowflake - Guaranteed Delay between Query, (No need of delay)
        private long queryDelayInMS;
        /// <summary>
        /// Defaults to 0 when setLimit is never called.
        /// </summary>
        private int limit = 0;

        // For NTAM-71684
        private long tsSinceEpochTime;

        // For NTAM-74876 Free TDS seats at any point
        private long connectTimeout = 60;
        /// <summary>
        /// connectTimeout and readTimeout both default to 60; nothing in this class converts them
        /// to another unit.
        /// </summary>
        private long readTimeout = 60;


        /// <summary>
        /// Only interval is taken here; every other field keeps its initializer or language
        /// default. For example, new DBMonProperty(30000) overrides the 60000 initializer.
        /// </summary>
        public DBMonProperty(long interval) {
            this.interval = interval;
        }

        /// <summary>
        /// Integer division truncates and negative results are clamped. For example, 1500 gives 1,
        /// 999 gives 0, and -2000 gives -2, which is returned as 0.
        /// </summary>
        public long getQueryDelayInSec() {
            long queryDelay = queryDelayInMS / 1000;
            if (queryDelay > 0)
                return queryDelay;
            return 0;
        }

        public long getQueryDelayInMS() {
            return queryDelayInMS;
        }

        public void setQueryDelayInMS(long queryDelayInMS) {
            this.queryDelayInMS = queryDelayInMS;
        }

        public long getTsSinceEpochTime() {
           return tsSinceEpochTime;
        }

        public void setTsSinceEpochTime(long tsSinceEpochTime) {
            this.tsSinceEpochTime = tsSinceEpochTime;
        }

        public int getTestRunParamValue() {
            return testRunParamValue;
        }

        public void setTestRunParamValue(int testRunParamValue) {
            this.testRunParamValue = testRunParamValue;
        }

        public long getCurrTime() {
            return currTime;
        }

        public void setCurrTime(long currTime) {
            this.currTime = currTime;
        }

        public long getPrevTime() {
            return prevTime;
        }

        public void setPrevTime(long prevTime) {
            this.prevTime = prevTime;
        }

        public long getQualatraEpocDiff() {
            return qualatraEpocDiff;
        }

        public void setQualatraEpocDiff(long qualatraEpocDiff) {
            this.qualatraEpocDiff = qualatraEpocDiff;
        }

        public string getSAJsonFilePath() {
            return SAJsonFilePath;
        }

        public void setSAJsonFilePath(string sAJsonFilePath) {
            SAJsonFilePath = sAJsonFilePath;
        }

        public string getSATokenFilePath() {
            return SATokenFilePath;
        }

        public void setSATokenFilePath(string sATokenFilePath) {
            SATokenFilePath = sATokenFilePath;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so entries added through it are used by
        /// the next getDatabaseURL call.
        /// </summary>
        public Dictionary<string, string> getOtherParamsMap() {
            return otherParamsMap;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key is already present and
        /// ArgumentNullException on a null key, so each placeholder key can be added only once.
        /// </summary>
        public void setOtherParamsMap(string key, string val) {
            otherParamsMap.Add(key, val);
        }

        public long getDelayInterval() {
            return delayInterval;
        }

        public void setDelayInterval(long delayInterval) {
            this.delayInterval = delayInterval;
        }

        public string getTimeZone() {
            return timeZone;
        }

        public void setTimeZone(string timeZone) {
            this.timeZone = timeZone;
        }

        public string getSslType() {
            return sslType;
        }

        public void setSslType(string sslType) {
            this.sslType = sslType;
        }

        public string getTrustStore() {
            return trustStore;
        }

        public void setTrustStore(string trustStore) {
            this.trustStore = trustStore;
        }

        public string getTrustStorePassword() {
            return trustStorePassword;
        }

        public void setTrustStorePassword(string trustStorePassword) {
            this.trustStorePassword = trustStorePassword;
        }

        public string getKeystore() {
            return keystore;
        }

        public void setKeystore(string keystore) {
            this.keystore = keystore;
        }

        public string getKeystorePassword() {
            return keystorePassword;
        }

        public void setKeystorePassword(string keystorePassword) {
            this.keystorePassword = keystorePassword;
        }

        /// <summary>
        /// The field is a plain bool, so it reads false until the setter is called.
        /// </summary>
        public bool getDbConnEverySample() {
            return isDbConnEverySample;
        }

        public void setDbConnEverySample(bool isDbConnEverySample) {
            this.isDbConnEverySample = isDbConnEverySample;
        }

        public bool isDisableDeleteVector() {
            return disableDeleteVector;
        }

        public void setDisableDeleteVector(bool disableDeleteVector) {
            this.disableDeleteVector = disableDeleteVector;
        }

        public void setTierServer(string tierServer) {
            this.tierServer = tierServer;
        }

        public string getTierServer() {
            return tierServer;
        }

        public string getTier() {
            return tier;
        }

        public void setTier(string tier) {
            this.tier = tier;
        }

        public string getServer() {
            return server;
        }

        public void setServer(string server) {
            this.server = server;
        }

        public int getServerDestinationId() {
            return serverDestinationId;
        }

        public void setServerDestinationId(int serverDestinationId) {
            this.serverDestinationId = serverDestinationId;
        }

        public int getMaxVecPersistsCount() {
            return maxVecPersistsCount;
        }

        public void setMaxVecPersistsCount(int maxVecPersistsCount) {
            this.maxVecPersistsCount = maxVecPersistsCount;
        }

        /// <summary>
        /// Returns the version field; setVersion is the matching setter.
        /// </summary>
        public long getVerison() {
            return version;
        }

        public void setVersion(long version) {
            this.version = version;
        }

        public string getVectorPrefix() {
            return vectorPrefix;
        }

        public void setVectorPrefix(string vectorPrefix) {
            this.vectorPrefix = vectorPrefix;
        }

        public string getServerNameFormat() {
            return serverNameFormat;
        }

        public void setServerNameFormat(string serverNameFormat) {
            this.serverNameFormat = serverNameFormat;
        }

        /// <summary>
        /// Stores the caller's array reference, so later changes to that array are seen through
        /// getRealTimeGraphList.
        /// </summary>
        public void setRealTimeGraphList(string[] realTimeGraphList) {
            this.realTimeGraphList = realTimeGraphList;
        }

        public string[] getRealTimeGraphList() {
            return realTimeGraphList;
        }

        // Methods

        public int getDataSize() {
            return dataSize;
        }

        public void setDataSize(int dataSize) {
            this.dataSize = dataSize;
        }

        /// <summary>
        /// Scales at read time. For example, after setThreshold(5) this returns 5000, and the
        /// stored value stays 5.
        /// </summary>
        public long getThreshold() {
            return threshold * 1000;
        }

        public void setThreshold(long threshold) {
            this.threshold = threshold;
        }

        public bool isEncodeDataStatus() {
            return encodeDataStatus;
        }

        public void setEncodeDataStatus(bool encodeDataStatus) {
            this.encodeDataStatus = encodeDataStatus;
        }

        public string getDatabase() {
            return database;
        }

		public void setDatabase(string database) {
			this.database = database;
		}

		/// <summary>
		/// Returns the live list, so changes made by callers affect this object.
		/// </summary>
		public List<string> getDatabaseList() {
			return databaseList;
		}

		public void setDatabaseList(List<string> databaseList) {
			this.databaseList = databaseList;
		}

		public bool isDatabaseFlag() {
			return databaseFlag;
		}

		public void setDatabaseFlag(bool databaseFlag) {
			this.databaseFlag = databaseFlag;
		}

		public string getMonType() {
            return monType;
        }

        public void setMonType(string monType) {
            this.monType = monType;
        }

        public string getType() {
            return type;
        }

        public void setType(string type) {
            this.type = type;
        }

        public string getQuery() {
            return query;
        }

        public void setQuery(string query) {
            this.query = query;
        }

        /// <summary>
        /// Returns true unless it has been set false, since the field starts true.
        /// </summary>
        public bool getQueryPlanEnable() {
            return isQueryPlanEnable;
        }

        public void setQueryPlanEnable(bool isQueryPlanEnable) {
            this.isQueryPlanEnable = isQueryPlanEnable;
        }

        public void setServerName(string serverName) {
            this.serverName = serverName;
        }

        public string getServerName() {
            return serverName;
        }

        public void setIsPasswordEncrypted(bool isPasswordEncrypted) {
            this.isPasswordEncrypted = isPasswordEncrypted;
        }

        public bool getIsPasswordEncrypted() {
            return isPasswordEncrypted;
        }

        public void setIsRunAsAsync(bool runAsAsync) {
            this.runAsAsync = runAsAsync;
        }

        public bool isRunAsAsync() {
            return runAsAsync;
        }

        /// <summary>
        /// retryCount defaults to 60 through its field initializer.
        /// </summary>
        public void setRetryCount(int retryCount) {
            this.retryCount = retryCount;
        }

        public int getRetryCount() {
            return retryCount;
        }

        public string getHost() {
            return host;
        }

        public void setHost(string host) {
            this.host = host;
        }

        public string getPort() {
            return port;
        }

        public void setPort(string port) {
            this.port = port;
        }

        public string getUserName() {
            return userName;
        }

        public void setUserName(string userName) {
            this.userName = userName;
        }

        public string getPassword() {
            return password;
        }

        public void setPassword(string password) {
            this.password = password;
        }

        /// <summary>
        /// Returns the constructor argument unless setInterval has replaced it; the 60000
        /// initializer is always overwritten by the constructor.
        /// </summary>
        public long getInterval() {
            return interval;
        }

        public void setInterval(long interval) {
            this.interval = interval;
        }

        public string getStatsType() {
            return statsType;
        }

        public void setStatsType(string statsType) {
            this.statsType = statsType;
        }

        // NTAM-4477 : Add connection type as a new parameter to run MySQL certificate issues
        public string getConnectionType() {
            return connectionType;
        }

        public void setConnectionType(string connectionType) {
            this.connectionType = connectionType;
        }

        public int getPrevMapDataInc() {
            return prevMapDataInc;
        }

        public void setPrevMapDataInc(int prevMapDataInc) {
            this.prevMapDataInc = prevMapDataInc;
        }

        /// <summary>
        /// Defaults to 1*24*3600*1000 = 86,400,000. That product is computed in int before being
        /// widened to long; a constant of 25 days or more would overflow int and fail to compile
        /// without long literals.
        /// </summary>
        public long getExecMaxStatTime() {
            return execMaxStatTime;
        }

        public void setExecMaxStatTime(long execMaxStatTime) {
            this.execMaxStatTime = execMaxStatTime;
        }

        public long getMaxStatmts() {
            return maxStatmts;
        }

        public void setMaxStatmts(long maxStatmts) {
            this.maxStatmts = maxStatmts;
        }

        public string getSeperator() {
            return seperator;
        }

        public void setSeperator(string seperator) {
            this.seperator = seperator;
        }

        /// <summary>
        /// Defaults to -1 when setVecCleanUpTime is never called.
        /// </summary>
        public long getVecCleanUpTime() {
            return vecCleanUpTime;
        }

        public void setVecCleanUpTime(long vecCleanUpTime) {
            this.vecCleanUpTime = vecCleanUpTime;
        }

        public int getIntervalInSec() {
            return intervalInSec;
        }

        public void setIntervalInSec(int intervalInSec) {
            this.intervalInSec = intervalInSec;
        }

        public string getQuery2() {
            return query2;
        }

        public void setQuery2(string query2) {
            this.query2 = query2;
        }

        public string getSid() {
            return sid;
        }

        public void setSid(string sid) {
            this.sid = sid;
        }

        public string getMonitorConfigRequest() {
            return monitorConfigRequest;
        }

        public void setMonitorConfigRequest(string monitorConfigRequest) {
            this.monitorConfigRequest = monitorConfigRequest;
        }

        public bool isExtendedVer() {
            return extendedVer;
        }

        public void setExtendedVer(bool extendedVer) {
            this.extendedVer = extendedVer;
        }

        public string getDatabaseUrl()
        {
            return databaseUrl;
        }

        public void setDatabaseUrl(string databaseUrl)
        {
            this.databaseUrl = databaseUrl;
        }

        /// <summary>
        /// Replaces the whole map. If this is given null, the Count check in getDatabaseURL throws,
        /// and that method logs the error and returns the raw template.
        /// </summary>
        public void setOtherParamsMap(Dictionary<string, string> otherParamsMap) {
            this.otherParamsMap = otherParamsMap;
        }

        public long getConnectTimeout() {
            return connectTimeout;
        }

        public void setConnectTimeout(long connectTimeout) {
            this.connectTimeout = connectTimeout;
        }

        public long getReadTimeout() {
            return readTimeout;
        }

        public void setReadTimeout(long readTimeout) {
            this.readTimeout = readTimeout;
        }

        public string getDatabaseURL(CmonLogger cmonLogger) {
            string methodName = "setDatabaseURL";
            try {
                string url = databaseUrl.Replace("${Server}", host);
                url = url.Replace("${Port}", port);
                url = url.Replace("${dbName}", database);
                /**Added for Oracle DB since it doesn not have Database parameter */
                url = url.Replace("${Sid}", sid);


                // When SAToken is null, $TOKEN is left in the URL as literal text.
                if (SAToken != null)
                    url = url.Replace("$TOKEN", SAToken);

                // Map keys are applied after the fixed placeholders, so a key also matches text
                // that an earlier substitution inserted. An empty key makes Replace throw
                // ArgumentException, which is handled by the catch below.
                if (otherParamsMap.Count > 0)
                {
                    foreach (string key in otherParamsMap.Keys)
                    {
                        string value = null;
                        otherParamsMap.TryGetValue(key, out value);
                        // Any occurrence of the key is replaced with its value; for example the
                        // key "${Warehouse}" with value "WH1" turns every "${Warehouse}" into
                        // "WH1". A null value deletes the key text.
                        url = url.Replace(key, value);
                    }
                }

                return url;
            } catch (System.Exception e) {
                // The error is logged with monType and statsType, so a failing monitor can be
                // identified.
                cmonLogger.monitorErrorLog(className, methodName, monType, statsType, "Exception - " + e);
            }
            // Reached only after an exception; it returns the template without any substitution,
            // which is null if databaseUrl was null.
            return databaseUrl;
        }

        public string getSAToken() {
            return SAToken;
        }

        public void setSAToken(string sAToken) {
            SAToken = sAToken;
        }

        public string[] getHostArr() {
            return hostArr;
        }

        public void setHostArr(string[] hostArr) {
            this.hostArr = hostArr;
        }

        public string[] getSidArr() {
            return sidArr;
        }

        public void setSidArr(string[] sidArr) {
            this.sidArr = sidArr;
        }

        public string[] getPortArr() {
            return portArr;
        }

        public void setPortArr(string[] portArr) {
            this.portArr = portArr;
        }

        public string[] getUserNameArr() {
            return userNameArr;
        }

        public void setUserNameArr(string[] userNameArr) {
            this.userNameArr = userNameArr;
        }

        public string[] getPasswordArr() {
            return passwordArr;
        }

        public void setPasswordArr(string[] passwordArr) {
            this.passwordArr = passwordArr;
        }

        public string[] getConnectionTypeArr() {
            return connectionTypeArr;
        }

        public void setConnectionTypeArr(string[] connectionTypeArr) {
            this.connectionTypeArr = connectionTypeArr;
        }

        public int getLimit() {
           return limit;
        }

        public void setLimit(int limit) {
            this.limit = limit;
        }

        /// <summary>
        /// Secrets (password, trustStorePassword, keystorePassword, SAToken) are printed as ******.
        /// Arrays are printed by length through a nullable int, so a null array prints nothing
        /// after "=". Threshold is printed as stored, without the 1000 factor that getThreshold
        /// applies.
        /// </summary>
        public override string ToString()
        {
           return "DBMonProperty [className=" + className + ", databaseUrl=" + databaseUrl + ", host=" + host + ", hostArr=" + (hostArr == null ? (int?) null : hostArr.Length) + ", sid=" + sid + ", sidArr=" + (sidArr == null ? (int?) null : sidArr.Length) + ", port=" + port + ", portArr=" + (portArr == null ? (int?) null : portArr.Length) + ", userName=" + userName + ", userNameArr=" + (userNameArr == null ? (int?) null : userNameArr.Length) + ", password=******" + ", passwordArr=" + (passwordArr == null ? (int?) null : passwordArr.Length) + ", statsType=" + statsType + ", monType=" + monType + ", database=" + database + ", isPasswordEncrypted=" + isPasswordEncrypted + ", realTimeGraphList=" + (realTimeGraphList == null ? (int?) null : realTimeGraphList.Length) + ", connectionType=" + connectionType + ", connectionTypeArr=" + (connectionTypeArr == null ? (int?) null : connectionTypeArr.Length) + ", KBToBytes=" + KBToBytes + ", dataSize=" + dataSize + ", serverName=" + serverName + ", version=" + version + ", intervalInSec=" + intervalInSec + ", interval=" + interval + ", query=" + query + ", query2=" + query2 + ", encodeDataStatus=" + encodeDataStatus + ", serverNameFormat=" + serverNameFormat + ", vectorPrefix=" + vectorPrefix + ", seperator=" + seperator + ", vecCleanUpTime=" + vecCleanUpTime + ", prevMapDataInc=" + prevMapDataInc + ", execMaxStatTime=" + execMaxStatTime + ", maxStatmts=" + maxStatmts + ", tier=" + tier + ", server=" + server + ", tierServer=" + tierServer + ", monitorConfigRequest=" + monitorConfigRequest + ", extendedVer=" + extendedVer + ", disableDeleteVector=" + disableDeleteVector + ", isDbConnEverySample=" + isDbConnEverySample + ", timeZone=" + timeZone + ", sslType=" + sslType + ", trustStore=" + trustStore + ", trustStorePassword=******" + ", keystore=" + keystore + ", keystorePassword=******" + ", delayInterval=" + delayInterval + ", SAJsonFilePath=" + SAJsonFilePath + ", SATokenFilePath=" + SATokenFilePath + ", SAToken=******" + ", otherParamsMap=" + otherParamsMap + ", qualatraEpocDiff=" + qualatraEpocDiff + ", currTime=" + currTime + ", prevTime=" + prevTime + ", testRunParamValue=" + testRunParamValue + ", queryDelayInMS=" + queryDelayInMS + ", limit=" + limit + ", databaseFlag=" + databaseFlag + ", isQueryPlanEnable=" + isQueryPlanEnable + ", connectTimeout=" + connectTimeout + ", readTimeout=" + readTimeout + ", threshold=" + threshold + ", runAsAsync=" + runAsAsync + ", tsSinceEpochTime=" + tsSinceEpochTime + "]";
        }
    }
}
