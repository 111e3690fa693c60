using System;
using System.Collections.Generic;
using System.Text;
using CyreRa.dbmonitors;

/**
 * Settings of a generic DB monitor (cm_generic_db_monitor), from its arguments (GenericDBMonitorArgumentParser) and its
 * configuration file or JSON (GenericDBFileParser).
 */
namespace CyreRa.genericdb
{
    public class GenricDBConfiguration
    {
        // query parameters, bound as @<name> to the sample times (ms, less the epoch difference and the delay)
        public static readonly String CURR_TIMESTAMP_PARAMETER = "CURR_TIMESTAMP";
        public static readonly String PREV_TIMESTAMP_PARAMETER = "PREV_TIMESTAMP";
        public static readonly String CURR_TIME_PARAMETER = "CURR_TIME";
        public static readonly String PREV_TIME_PARAMETER = "PREV_TIME";

        // monitor types
        public static readonly String CUSTOM_MONITOR = "custom";
        public static readonly String DYNAMIC_MONITOR = "dynamic";

        // query statement types
        public static readonly int SIMPLE_QUERY = 0;
        public static readonly int PARAMETERIZED_QUERY = 1;


        // monitor configuration file (-f) or its JSON (-Y / the monitor config of the request)
        private string configFilePath = "";
        private string monConfig = "";

        // driver class (-c / driver-class): key of the connection string in sys/GenericDBConfiguration.json
        private string driverClassName = "";

        // database url (-u / url): its scheme (postgresql, mysql, mssql) chooses the driver
        private string databaseURL = "";
        private string oldURL = "";

        // connection string of the driver and auth type, with ${Server} ${Port} ${dbName} ${Timezone} ${Username} ${Password}
        private string connUrl = "";

        // auth type: the key of the connection string under the driver (no option sets it)
        private string authType = "0";

        // -h, --port, -a
        private string host = "";
        private string port = "";
        private string dbName = "";

        // -U / -P (-e: the password is encrypted)
        private string userName = "";
        private string password = "";
        private bool encryptedPassWord = false;

        // query (-q / query); it is parameterized when it holds a time parameter
        private string query = "";

        // custom: one line of the mapped columns; dynamic: one vector per row, named by the vector index columns
        private string monitorType = CUSTOM_MONITOR;

        // -m / metric-mapping, sorted by graph index
        private List<MappedProperty> metricMappingList = new List<MappedProperty>();

        // -I / vector-index: 1 based columns of the vector name
        private List<int> vectorIndexList = new List<int>();
        private string vectorPrefix = "";

        // -S / -N: vector names to keep / to drop
        private List<string> positiveFilterList = new List<string>();
        private List<string> negativeFilterList = new List<string>();

        // -V / default-value: vector name used when its column is empty
        private string defaultValue = DBConstants.NA;

        // -i (ms), -r, -o (ms), -s, -d, -C
        private int interval = 10000;
        private int monitorRetryConnection = 60;
        private long delayInterval = 0;
        private int vecPersistCount = 5;
        private bool disableDeleteVector = false;
        private bool dbConnEverySample = false;

        // -R / -H: tier and server, ${TIER} / ${SERVER} taken from the monitor vector name
        private string tier = "";
        private string server = "";

        // -z, -E, -n
        private string timezone = "";
        private long qualatraEpocDiff = 0;
        private int testRunParamValue = 0;

        // SSL, service account and -O connection parameters
        private string sslType = "";
        private string truststore = "";
        private string truststorePassword = "";
        private string keystore = "";
        private string keystorePassword = "";
        private string SAJsonFilePath = "";
        private string SATokenFilePath = "";
        private Dictionary<string, string> otherParamsMap = new Dictionary<string, string>();

        public string getConfigFilePath()
        {
            return configFilePath;
        }

        public void setConfigFilePath(string configFilePath)
        {
            this.configFilePath = configFilePath;
        }

        public string getMonConfig()
        {
            return monConfig;
        }

        public void setMonConfig(string monConfig)
        {
            this.monConfig = monConfig;
        }

        public string getDriverClassName()
        {
            return driverClassName;
        }

        public void setDriverClassName(string driverClassName)
        {
            this.driverClassName = driverClassName;
        }

        public string getDatabaseURL()
        {
            return databaseURL;
        }

        public void setDatabaseURL(string databaseURL)
        {
            this.databaseURL = databaseURL;
        }

        public void setOldURL(string oldURL)
        {
            this.oldURL = oldURL;
        }

        public string getConnUrl()
        {
            return connUrl;
        }

        public void setConnUrl(string connUrl)
        {
            this.connUrl = connUrl;
        }

        public string getAuthType()
        {
            return authType;
        }

        public string getHost()
        {
            return host;
        }

        public void setHost(string host)
        {
            this.host = host;
        }

        public string getPort()
        {
            return port;
        }

        public void setPort(string port)
        {
            this.port = port;
        }

        public string getDbName()
        {
            return dbName;
        }

        public void setDbName(string dbName)
        {
            this.dbName = dbName;
        }

        public string getUserName()
        {
            return userName;
        }

        public void setUserName(string userName)
        {
            this.userName = userName;
        }

        public string getPassword()
        {
            return password;
        }

        public void setPassword(string password)
        {
            this.password = password;
        }

        public bool getEncryptedPassWord()
        {
            return encryptedPassWord;
        }

        public void setEncryptedPassWord(bool encryptedPassWord)
        {
            this.encryptedPassWord = encryptedPassWord;
        }

        public string getQuery()
        {
            return query;
        }

        public void setQuery(string query)
        {
            this.query = query;
        }

        public string getMonitorType()
        {
            return monitorType;
        }

        public void setMonitorType(string monitorType)
        {
            this.monitorType = monitorType;
        }

        public List<MappedProperty> getMetricMappingList()
        {
            return metricMappingList;
        }

        public void setMetricMappingList(List<MappedProperty> metricMappingList)
        {
            this.metricMappingList = metricMappingList ?? new List<MappedProperty>();
        }

        public List<int> getVectorIndexList()
        {
            return vectorIndexList;
        }

        public void setVectorIndexList(List<int> vectorIndexList)
        {
            this.vectorIndexList = vectorIndexList ?? new List<int>();
        }

        public string getVectorPrefix()
        {
            return vectorPrefix;
        }

        public void setVectorPrefix(string vectorPrefix)
        {
            this.vectorPrefix = vectorPrefix;
        }

        public List<string> getPositiveFilterList()
        {
            return positiveFilterList;
        }

        public void setPositiveFilterList(List<string> positiveFilterList)
        {
            this.positiveFilterList = positiveFilterList ?? new List<string>();
        }

        public List<string> getNegativeFilterList()
        {
            return negativeFilterList;
        }

        public void setNegativeFilterList(List<string> negativeFilterList)
        {
            this.negativeFilterList = negativeFilterList ?? new List<string>();
        }

        public string getDefaultValue()
        {
            return defaultValue;
        }

        public void setDefaultValue(string defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public int getInterval()
        {
            return interval;
        }

        public void setInterval(int interval)
        {
            this.interval = interval;
        }

        public int getMonitorRetryConnection()
        {
            return monitorRetryConnection;
        }

        public void setMonitorRetryConnection(int monitorRetryConnection)
        {
            this.monitorRetryConnection = monitorRetryConnection;
        }

        public long getDelayInterval()
        {
            return delayInterval;
        }

        public void setDelayInterval(long delayInterval)
        {
            this.delayInterval = delayInterval;
        }

        public int getVecPersistCount()
        {
            return vecPersistCount;
        }

        public void setVecPersistCount(int vecPersistCount)
        {
            this.vecPersistCount = vecPersistCount;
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
            return dbConnEverySample;
        }

        public void setDbConnEverySample(bool dbConnEverySample)
        {
            this.dbConnEverySample = dbConnEverySample;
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

        public string getTimezone()
        {
            return timezone;
        }

        public void setTimezone(string timezone)
        {
            this.timezone = timezone;
        }

        public long getQualatraEpocDiff()
        {
            return qualatraEpocDiff;
        }

        public void setQualatraEpocDiff(long qualatraEpocDiff)
        {
            this.qualatraEpocDiff = qualatraEpocDiff;
        }

        public int getTestRunParamValue()
        {
            return testRunParamValue;
        }

        public void setTestRunParamValue(int testRunParamValue)
        {
            this.testRunParamValue = testRunParamValue;
        }

        public string getSslType()
        {
            return sslType;
        }

        public void setSslType(string sslType)
        {
            this.sslType = sslType;
        }

        public string getTruststore()
        {
            return truststore;
        }

        public void setTruststore(string truststore)
        {
            this.truststore = truststore;
        }

        public void setTruststorePassword(string truststorePassword)
        {
            this.truststorePassword = truststorePassword;
        }

        public string getKeystore()
        {
            return keystore;
        }

        public void setKeystore(string keystore)
        {
            this.keystore = keystore;
        }

        public void setKeystorePassword(string keystorePassword)
        {
            this.keystorePassword = keystorePassword;
        }

        public string getSAJsonFilePath()
        {
            return SAJsonFilePath;
        }

        public void setSAJsonFilePath(string SAJsonFilePath)
        {
            this.SAJsonFilePath = SAJsonFilePath;
        }

        public string getSATokenFilePath()
        {
            return SATokenFilePath;
        }

        public void setSATokenFilePath(string SATokenFilePath)
        {
            this.SATokenFilePath = SATokenFilePath;
        }

        public Dictionary<string, string> getOtherParamsMap()
        {
            return otherParamsMap;
        }

        public void setOtherParamsMap(Dictionary<string, string> otherParamsMap)
        {
            this.otherParamsMap = otherParamsMap ?? new Dictionary<string, string>();
        }

        public int getQueryStatementType()
        {
            if (query != null && (query.IndexOf(CURR_TIMESTAMP_PARAMETER) > -1 || query.IndexOf(PREV_TIMESTAMP_PARAMETER) > -1
                || query.IndexOf(CURR_TIME_PARAMETER) > -1 || query.IndexOf(PREV_TIME_PARAMETER) > -1))
            {
                return PARAMETERIZED_QUERY;
            }
            return SIMPLE_QUERY;
        }

        public override string ToString()
        {
            StringBuilder mapping = new StringBuilder();
            foreach (MappedProperty property in metricMappingList)
            {
                mapping.Append(property.ToString()).Append(" ");
            }
            return "GenricDBConfiguration [configFilePath=" + configFilePath + ", monConfig=" + (string.IsNullOrEmpty(monConfig) ? "" : "****") + ", driverClassName=" + driverClassName
                + ", databaseURL=" + databaseURL + ", authType=" + authType + ", host=" + host + ", port=" + port + ", dbName=" + dbName
                + ", userName=" + userName + ", password=" + (string.IsNullOrEmpty(password) ? "" : "****") + ", encryptedPassWord=" + encryptedPassWord
                + ", query=" + query + ", queryStatementType=" + getQueryStatementType() + ", monitorType=" + monitorType
                + ", metricMappingList=[" + mapping.ToString().Trim() + "], vectorIndexList=" + string.Join(",", vectorIndexList)
                + ", vectorPrefix=" + vectorPrefix + ", positiveFilterList=" + string.Join(",", positiveFilterList)
                + ", negativeFilterList=" + string.Join(",", negativeFilterList) + ", defaultValue=" + defaultValue + ", interval=" + interval
                + ", monitorRetryConnection=" + monitorRetryConnection + ", delayInterval=" + delayInterval + ", vecPersistCount=" + vecPersistCount
                + ", disableDeleteVector=" + disableDeleteVector + ", dbConnEverySample=" + dbConnEverySample + ", tier=" + tier + ", server=" + server
                + ", timezone=" + timezone + ", qualatraEpocDiff=" + qualatraEpocDiff + ", testRunParamValue=" + testRunParamValue
                + ", sslType=" + sslType + ", truststore=" + truststore + ", keystore=" + keystore + ", SAJsonFilePath=" + SAJsonFilePath
                + ", SATokenFilePath=" + SATokenFilePath + ", otherParamsMap size=" + otherParamsMap.Count + "]";
        }
    }
}
