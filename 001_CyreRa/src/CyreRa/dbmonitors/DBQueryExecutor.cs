using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using CyreRa.common;
using MySql.Data.MySqlClient;
using Npgsql;

/**
 * Base of the DB monitor executors (DBMonGenericExecutor, DBExecutionStats, DBRuntimeQuery).
 * Holds the connection to the database (chosen by monitor type: PostgreSQL, MySQL/MariaDB, MS SQL Server),
 * picks the query of the server version, runs it and turns each row into a DBDataModel keyed by its vector.
 */
namespace CyreRa.dbmonitors
{
    public abstract class DBQueryExecutor
    {
        private string className = "DBQueryExecutor";

        protected int debugLevel;
        protected CmonLogger cmonLogger;
        protected DBMonProperty dbProperty;
        protected DBConfiguration dbConfig;
        protected DBMonitors dBMonitors;
        protected string monType = "";
        protected string statsName = "";
        protected string vectorSeperator = ">";
        protected bool isRealTime = false;
        protected bool isCreatePrevMap = false;
        protected bool isFirstTime = true;
        protected int queryExecuteIndex = -1;

        // parameters of a prepared statement, bound in order as @p1, @p2 ...
        protected List<object> paramList = new List<object>();
        // metrics of the query picked by queryToExecute
        protected List<DBMetricInfo> metricInfoArrList = new List<DBMetricInfo>();

        protected IDbConnection connection;
        protected IDbCommand command;
        protected IDataReader reader;

        public Dictionary<string, DBDataModel> currVecMap = null;
        public List<DBDataModel> currVecList = null;
        protected Dictionary<string, DBDataModel> prevVecMap = new Dictionary<string, DBDataModel>();

        // error of the last sample by database, reported as one event
        protected ConcurrentDictionary<string, Exception> dbWiseErrMsg = new ConcurrentDictionary<string, Exception>();

        private ConcurrentDictionary<string, long> seqIDMap = new ConcurrentDictionary<string, long>();
        private long seqID = -1;

        // connections to the other databases of the -d list
        private ConcurrentDictionary<string, IDbConnection> dbConnMap = new ConcurrentDictionary<string, IDbConnection>();
        private HashSet<string> executedOnceQueries = new HashSet<string>();
        private string serverVersion = null;
        private string realTimeQueryOutput = null;
        private object dataLock = new object();

        public abstract bool setAndExecuteQuery();

        public void initialize(int debugLevel, CmonLogger cmonLogger, DBMonProperty dbProperty, bool isCreatePrevMap, DBConfiguration dbConfig, string vectorSeperator, bool isRealTime, DBMonitors dBMonitors)
        {
            this.debugLevel = debugLevel;
            this.cmonLogger = cmonLogger;
            this.dbProperty = dbProperty;
            this.isCreatePrevMap = isCreatePrevMap;
            this.dbConfig = dbConfig;
            if (vectorSeperator != null && vectorSeperator.Length > 0)
            {
                this.vectorSeperator = vectorSeperator;
            }
            this.isRealTime = isRealTime;
            this.dBMonitors = dBMonitors;
            this.monType = dbProperty.getMonType();
            this.statsName = dbProperty.getStatsType();

            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, "initialize", monType, statsName, "Executor initialized. Vector seperator = " + this.vectorSeperator + ", isRealTime = " + isRealTime + ", createPrevMap = " + isCreatePrevMap);
            }
        }

        public Dictionary<string, DBDataModel> getCurrentVecMap()
        {
            if (currVecMap == null)
            {
                currVecMap = new Dictionary<string, DBDataModel>();
            }
            return currVecMap;
        }

        public void setPreviousVecMap(Dictionary<string, DBDataModel> vecMap)
        {
            // a copy: the current map is cleared after each sample
            prevVecMap = vecMap == null ? new Dictionary<string, DBDataModel>() : new Dictionary<string, DBDataModel>(vecMap);
        }

        public ConcurrentDictionary<string, long> getSeqIDMap()
        {
            return seqIDMap;
        }

        protected void updateSeqIDMap(string vector)
        {
            long value = -1;
            if (!seqIDMap.TryGetValue(vector, out value))
            {
                foreach (long id in seqIDMap.Values)
                {
                    if (id > seqID)
                    {
                        seqID = id;
                    }
                }
                seqID++;
                seqIDMap.TryAdd(vector, seqID);
            }
        }

        public string getRealTimeQueryOutput()
        {
            return realTimeQueryOutput;
        }

        public void setRealTimeQueryOutput(string realTimeQueryOutput)
        {
            this.realTimeQueryOutput = realTimeQueryOutput;
        }

        /**
         * Opens the connection to the first database of the list unless it is open already. Throws when the database cannot be reached.
         */
        public void createConnection()
        {
            // a sample starts here: the database errors of the previous one are dropped (when every database failed,
            // DBMonGenericExecutor rethrows the first error before clearing them)
            dbWiseErrMsg.Clear();
            openMainConnection();
        }

        private void openMainConnection()
        {
            string methodName = "openMainConnection";
            if (connection != null && connection.State == ConnectionState.Open)
            {
                return;
            }

            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Creating connection with " + monType + " server " + dbProperty.getHost() + ":" + dbProperty.getPort());
            }

            closeConnection(connection);
            connection = null;
            connection = openConnection(dbProperty.getDatabase());

            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Connection established with " + monType + " server " + dbProperty.getHost() + ":" + dbProperty.getPort());
            }
        }

        private IDbConnection getConnection(string databasename)
        {
            if (databasename == null || databasename.Length == 0 || databasename.Equals(dbProperty.getDatabase()))
            {
                openMainConnection();
                return connection;
            }

            IDbConnection dbConn = null;
            if (dbConnMap.TryGetValue(databasename, out dbConn) && dbConn != null && dbConn.State == ConnectionState.Open)
            {
                return dbConn;
            }
            closeConnection(dbConn);
            dbConn = openConnection(databasename);
            dbConnMap[databasename] = dbConn;
            return dbConn;
        }

        // after an error: the connection and the pooled ones to the same server (stale once the server restarted) are dropped
        private void dropConnection(string databasename)
        {
            IDbConnection dbConn = null;
            if (databasename == null || databasename.Length == 0 || databasename.Equals(dbProperty.getDatabase()))
            {
                dbConn = connection;
                connection = null;
            }
            else
            {
                dbConnMap.TryRemove(databasename, out dbConn);
            }
            clearPool(dbConn);
            closeConnection(dbConn);
        }

        private void clearPool(IDbConnection dbConn)
        {
            try
            {
                if (dbConn is NpgsqlConnection)
                {
                    NpgsqlConnection.ClearPool((NpgsqlConnection)dbConn);
                }
                else if (dbConn is MySqlConnection)
                {
                    MySqlConnection.ClearPool((MySqlConnection)dbConn);
                }
                else if (dbConn is SqlConnection)
                {
                    SqlConnection.ClearPool((SqlConnection)dbConn);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "clearPool", monType, statsName, "Error in clearing connection pool - " + e.Message);
            }
        }

        private IDbConnection openConnection(string database)
        {
            string methodName = "openConnection";
            IDbConnection dbConn = null;
            try
            {
                dbConn = newConnection(getConnectionString(database));
                dbConn.Open();
                setLockTimeout(dbConn);
                return dbConn;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in connecting to " + monType + " server " + dbProperty.getHost() + ":" + dbProperty.getPort() + (database != null && database.Length > 0 ? ", database " + database : "") + " - " + e.Message);
                clearPool(dbConn);
                closeConnection(dbConn);
                throw;
            }
        }

        private string getDriverType()
        {
            string driver = "";
            DBConnectionConfig connConfig = getConnectionConfig();
            if (connConfig != null && connConfig.getDriver() != null)
            {
                driver = connConfig.getDriver();
            }
            string type = (monType + " " + driver).ToLower();

            if (type.Contains(DBConstants.POSTGRES) || type.Contains("npgsql"))
            {
                return DBConstants.POSTGRES;
            }
            if (type.Contains(DBConstants.MYSQL) || type.Contains(DBConstants.MARIADB))
            {
                return DBConstants.MYSQL;
            }
            if (type.Contains(DBConstants.MSSQL) || type.Contains(DBConstants.SQLSERVER) || type.Contains("sqlclient"))
            {
                return DBConstants.MSSQL;
            }
            throw new Exception("Monitor type - " + monType + " is not supported. Supported types are " + DBConstants.POSTGRES + ", " + DBConstants.MYSQL + ", " + DBConstants.MARIADB + " and " + DBConstants.MSSQL);
        }

        private DBConnectionConfig getConnectionConfig()
        {
            int connType = 0;
            try
            {
                connType = Convert.ToInt32(dbProperty.getConnectionType());
            }
            catch (Exception)
            {
                connType = 0;
            }
            return dbConfig == null ? null : dbConfig.getConneUrlMap(connType);
        }

        /**
         * The connection string of the configuration (CONNECTION_URL of the auth mode) with ${Server}, ${Port}, ${dbName}, ${Sid}
         * and the -O parameters filled in; host, port, database, user and password given to the monitor are set on it.
         */
        private string getConnectionString(string database)
        {
            string url = "";
            DBConnectionConfig connConfig = getConnectionConfig();
            if (connConfig != null && connConfig.getConnUrl() != null)
            {
                url = connConfig.getConnUrl();
            }
            if (database == null)
            {
                database = "";
            }
            dbProperty.setDatabaseUrl(url.Replace("${dbName}", database));
            url = dbProperty.getDatabaseURL(cmonLogger);

            // drop the keys left empty
            DbConnectionStringBuilder urlBuilder = new DbConnectionStringBuilder();
            urlBuilder.ConnectionString = url;
            List<string> emptyKeys = new List<string>();
            foreach (string key in urlBuilder.Keys)
            {
                if (urlBuilder[key] == null || urlBuilder[key].ToString().Length == 0)
                {
                    emptyKeys.Add(key);
                }
            }
            foreach (string key in emptyKeys)
            {
                urlBuilder.Remove(key);
            }
            url = urlBuilder.ConnectionString;

            string user = dbProperty.getUserName();
            string password = dbProperty.getPassword();
            if (password != null && password.Length > 0 && dbProperty.getIsPasswordEncrypted())
            {
                password = CmonUtils.decrypt(password);
            }
            int port = -1;
            if (dbProperty.getPort() != null && dbProperty.getPort().Trim().Length > 0)
            {
                port = Convert.ToInt32(dbProperty.getPort().Trim());
            }
            int connectTimeout = (int)Math.Max(1, Math.Min(dbProperty.getConnectTimeout(), 1024));

            string driverType = getDriverType();
            if (driverType.Equals(DBConstants.POSTGRES))
            {
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(url);
                if (!urlBuilder.ContainsKey("Host") && !urlBuilder.ContainsKey("Server"))
                {
                    builder.Host = dbProperty.getHost();
                }
                if (port > 0 && !urlBuilder.ContainsKey("Port"))
                {
                    builder.Port = port;
                }
                if (database.Length > 0)
                {
                    builder.Database = database;
                }
                if (user != null && user.Length > 0)
                {
                    builder.Username = user;
                }
                if (password != null && password.Length > 0)
                {
                    builder.Password = password;
                }
                if (!urlBuilder.ContainsKey("Timeout"))
                {
                    builder.Timeout = connectTimeout;
                }
                return builder.ConnectionString;
            }
            else if (driverType.Equals(DBConstants.MYSQL))
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(url);
                if (!urlBuilder.ContainsKey("Server") && !urlBuilder.ContainsKey("Host"))
                {
                    builder.Server = dbProperty.getHost();
                }
                if (port > 0 && !urlBuilder.ContainsKey("Port"))
                {
                    builder.Port = (uint)port;
                }
                if (database.Length > 0)
                {
                    builder.Database = database;
                }
                if (user != null && user.Length > 0)
                {
                    builder.UserID = user;
                }
                if (password != null && password.Length > 0)
                {
                    builder.Password = password;
                }
                if (!urlBuilder.ContainsKey("Connection Timeout") && !urlBuilder.ContainsKey("Connect Timeout"))
                {
                    builder.ConnectionTimeout = (uint)connectTimeout;
                }
                return builder.ConnectionString;
            }
            else
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(url);
                if (!urlBuilder.ContainsKey("Data Source") && !urlBuilder.ContainsKey("Server"))
                {
                    builder.DataSource = port > 0 ? dbProperty.getHost() + "," + port : dbProperty.getHost();
                }
                if (database.Length > 0)
                {
                    builder.InitialCatalog = database;
                }
                if (user != null && user.Length > 0)
                {
                    builder.UserID = user;
                }
                if (password != null && password.Length > 0)
                {
                    builder.Password = password;
                }
                if (!urlBuilder.ContainsKey("Connect Timeout") && !urlBuilder.ContainsKey("Connection Timeout"))
                {
                    builder.ConnectTimeout = connectTimeout;
                }
                return builder.ConnectionString;
            }
        }

        private IDbConnection newConnection(string connectionString)
        {
            string driverType = getDriverType();
            if (driverType.Equals(DBConstants.POSTGRES))
            {
                return new NpgsqlConnection(connectionString);
            }
            else if (driverType.Equals(DBConstants.MYSQL))
            {
                return new MySqlConnection(connectionString);
            }
            return new SqlConnection(connectionString);
        }

        // LockTimeOutKey of the configuration (the statement, e.g. "SET lock_timeout TO") run with the interval less LockTimeOutIntervalDiff, in ms
        private void setLockTimeout(IDbConnection dbConn)
        {
            string methodName = "setLockTimeout";
            string lockTimeout = dbConfig == null ? null : dbConfig.getLockTimeout();
            if (lockTimeout == null || lockTimeout.Trim().Length == 0)
            {
                return;
            }
            long lockTimeoutMS = ((long)dbProperty.getIntervalInSec() - dbConfig.getLockTimeoutIntervalDiff()) * 1000;
            if (lockTimeoutMS <= 0)
            {
                return;
            }
            try
            {
                using (IDbCommand cmd = dbConn.CreateCommand())
                {
                    cmd.CommandText = lockTimeout.Trim() + " " + lockTimeoutMS;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in setting lock timeout [" + lockTimeout + " " + lockTimeoutMS + "] - " + e.Message);
            }
        }

        private int getQueryTimeout()
        {
            if (dbConfig != null && dbConfig.getQueryTimeoutIntervalDiff() > 0)
            {
                int timeout = dbProperty.getIntervalInSec() - dbConfig.getQueryTimeoutIntervalDiff();
                if (timeout > 0)
                {
                    return timeout;
                }
            }
            return (int)Math.Max(0, dbProperty.getReadTimeout());
        }

        /**
         * Runs the query on the connection of the database (the main one when no database is given) and returns its reader.
         * The connection that fails is dropped, so that the next sample connects again.
         */
        public IDataReader executeQuery(string query, bool isStmtPrepared, string databasename, IDataReader dataReader, IDbCommand command)
        {
            string methodName = "executeQuery";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Executing query on database [" + databasename + "], prepared = " + isStmtPrepared + ", query - " + query);
            }

            closeReader(dataReader);
            closeSqlCommand(command);

            try
            {
                IDbConnection dbConn = getConnection(databasename);
                IDbCommand cmd = dbConn.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = getQueryTimeout();

                if (isStmtPrepared)
                {
                    for (int i = 0; i < paramList.Count; i++)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        param.ParameterName = "@p" + (i + 1);
                        param.Value = paramList[i] ?? DBNull.Value;
                        cmd.Parameters.Add(param);
                    }
                    cmd.Prepare();
                }

                this.command = cmd;
                IDataReader dbReader = cmd.ExecuteReader();
                this.reader = dbReader;
                return dbReader;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in executing query on database [" + databasename + "] - " + e.Message);
                dropConnection(databasename);
                throw;
            }
        }

        private void executeNonQuery(string query)
        {
            using (IDbCommand cmd = getConnection(null).CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandTimeout = getQueryTimeout();
                cmd.ExecuteNonQuery();
            }
        }

        /**
         * Picks the query of the server version: the first Version entry whose [min, max] holds the version (max "0" means no limit).
         * The query is kept for the next samples (queryExecuteIndex) unless it is ExecuteEveryTime; an ExecuteOnce query runs once,
         * then SUCCESS is returned; on the first sample the FirstTimeQuery, if any, is returned instead.
         */
        public string queryToExecute(List<DBQueryConfiguration> queryConfigurations, string query)
        {
            string methodName = "queryToExecute";
            try
            {
                if (queryConfigurations == null || queryConfigurations.Count == 0)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "No query configured for statsType - " + statsName);
                    return query;
                }

                int versionIdx = -1;
                int queryIdx = pickQuery(queryConfigurations, out versionIdx);
                if (queryIdx < 0)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "No query found for server version - " + serverVersion + ", statsType - " + statsName);
                    dBMonitors?.logEvent("Major", "No query found for " + monType + " server version " + serverVersion + " for statsType - " + statsName);
                    return null;
                }

                DBVersionInfo versionInfo = queryConfigurations[queryIdx].getVerionWiseQueryInfo()[versionIdx];
                metricInfoArrList = queryConfigurations[queryIdx].getMetricMetaDataList();

                if (versionInfo.getExecuteOnce())
                {
                    string key = queryIdx + ":" + versionIdx;
                    if (executedOnceQueries.Contains(key))
                    {
                        return DBConstants.SUCCESS;
                    }
                    executedOnceQueries.Add(key);
                }

                if (dbConfig.getExecuteMultipleQuery())
                {
                    foreach (string multipleQuery in versionInfo.getMultpleQueryList())
                    {
                        try
                        {
                            executeNonQuery(HttpUtility.UrlDecode(multipleQuery));
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in executing query [" + multipleQuery + "] - " + e.Message);
                        }
                    }
                }

                if (isFirstTime && dbConfig.getFirstTime() && versionInfo.getFirstTimeQuery() != null && versionInfo.getFirstTimeQuery().Length > 0)
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Executing first time query.");
                    }
                    return HttpUtility.UrlDecode(versionInfo.getFirstTimeQuery());
                }

                if (!versionInfo.getExecuteEveryTime() && !versionInfo.getExecuteOnce())
                {
                    queryExecuteIndex = queryIdx;
                }

                string queryStr = HttpUtility.UrlDecode(versionInfo.getQuery());
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Server version - " + serverVersion + ", query - " + queryStr);
                }
                return queryStr;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in getting query to execute - " + e.Message);
                throw;
            }
        }

        private int pickQuery(List<DBQueryConfiguration> queryConfigurations, out int versionIdx)
        {
            string version = getServerVersion();
            for (int queryIdx = 0; queryIdx < queryConfigurations.Count; queryIdx++)
            {
                List<DBVersionInfo> versionList = queryConfigurations[queryIdx].getVerionWiseQueryInfo();
                for (int idx = 0; idx < versionList.Count; idx++)
                {
                    if (isVersionMatched(version, versionList[idx]))
                    {
                        versionIdx = idx;
                        return queryIdx;
                    }
                }
            }
            versionIdx = -1;
            return -1;
        }

        private string getServerVersion()
        {
            string methodName = "getServerVersion";
            if (serverVersion != null)
            {
                return serverVersion;
            }
            try
            {
                openMainConnection();
                DbConnection dbConn = connection as DbConnection;
                if (dbConn != null)
                {
                    Match match = Regex.Match(dbConn.ServerVersion, "\\d+(\\.\\d+)*");
                    if (match.Success)
                    {
                        serverVersion = match.Value;
                        dbProperty.setVersion(fmtVersion(serverVersion));
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in getting server version - " + e.Message);
                throw;
            }
            return serverVersion;
        }

        // "15.3" -> 15003000: major, minor and patch on three digits each
        private long fmtVersion(string version)
        {
            string[] parts = version.Split('.');
            long result = 0;
            for (int i = 0; i < 3; i++)
            {
                long part = 0;
                if (i < parts.Length)
                {
                    long.TryParse(parts[i], out part);
                }
                result = result * 1000 + Math.Min(part, 999);
            }
            return result;
        }

        private bool isVersionMatched(string version, DBVersionInfo versionInfo)
        {
            string minVer = versionInfo.getMinVer();
            string maxVer = versionInfo.getMaxVer();
            if (version == null)
            {
                return minVer == null || minVer.Trim().Length == 0 || minVer.Trim().Equals("0");
            }
            if (minVer != null && minVer.Trim().Length > 0 && compareVersion(version, minVer.Trim()) < 0)
            {
                return false;
            }
            if (maxVer != null && maxVer.Trim().Length > 0 && !maxVer.Trim().Equals("0") && compareVersion(version, maxVer.Trim()) > 0)
            {
                return false;
            }
            return true;
        }

        protected static int compareVersion(string version1, string version2)
        {
            string[] parts1 = version1.Split('.');
            string[] parts2 = version2.Split('.');
            int count = Math.Max(parts1.Length, parts2.Length);
            for (int i = 0; i < count; i++)
            {
                long part1 = 0, part2 = 0;
                if (i < parts1.Length)
                {
                    long.TryParse(parts1[i].Trim(), out part1);
                }
                if (i < parts2.Length)
                {
                    long.TryParse(parts2[i].Trim(), out part2);
                }
                if (part1 != part2)
                {
                    return part1 < part2 ? -1 : 1;
                }
            }
            return 0;
        }

        /**
         * Sizes the previous map of the cumulative stats: the rows the query gives now plus the load factor (-R, percent).
         */
        public void fetchPrevMapLimit()
        {
            string methodName = "fetchPrevMapLimit";
            try
            {
                int versionIdx = -1;
                List<DBQueryConfiguration> queryConfigurations = dbConfig.getQueryConfiguration();
                if (queryConfigurations == null || queryConfigurations.Count == 0)
                {
                    return;
                }
                int queryIdx = pickQuery(queryConfigurations, out versionIdx);
                if (queryIdx < 0)
                {
                    return;
                }
                string query = HttpUtility.UrlDecode(queryConfigurations[queryIdx].getVerionWiseQueryInfo()[versionIdx].getQuery()).Trim().TrimEnd(';');

                long rows = 0;
                using (IDbCommand cmd = getConnection(null).CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM (" + query + ") prev_map_rows";
                    cmd.CommandTimeout = getQueryTimeout();
                    rows = Convert.ToInt64(cmd.ExecuteScalar());
                }

                long limit = rows + (rows * dbProperty.getPrevMapDataInc()) / 100;
                if (limit > 0)
                {
                    dbProperty.setMaxStatmts(limit);
                }
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorInfoLog(className, methodName, monType, statsName, "Rows = " + rows + ", previous map limit = " + dbProperty.getMaxStatmts());
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in fetching previous map limit, keeping " + dbProperty.getMaxStatmts() + " - " + e.Message);
            }
        }

        /**
         * Sets the values of one row in the model: first the metrics read from a column (or, for row wise data, from the row
         * named by ColumnKey), then the ones derived from them (MD5, hash code, formula). Returns null when the row is skipped (SkipVal).
         */
        public DBDataModel setDataInMap(List<DBMetricInfo> metricList, IDataReader reader, DBDataModel dbDataModel, Dictionary<string, string> dataMap)
        {
            string methodName = "setDataInMap";
            if (dbDataModel == null || metricList == null)
            {
                return dbDataModel;
            }

            try
            {
                List<DBMetricInfo> derivedList = new List<DBMetricInfo>();
                foreach (DBMetricInfo metricInfo in metricList)
                {
                    string data = null;
                    if (dataMap != null)
                    {
                        string key = metricInfo.getColKey();
                        if (key == null || key.Trim().Length == 0)
                        {
                            key = metricInfo.getDescription();
                        }
                        if (key == null || key.Trim().Length == 0 || !dataMap.TryGetValue(key.Trim(), out data))
                        {
                            derivedList.Add(metricInfo);
                            continue;
                        }
                    }
                    else if (metricInfo.getColumnID() >= 0 && reader != null)
                    {
                        data = readColumn(reader, metricInfo);
                    }
                    else
                    {
                        derivedList.Add(metricInfo);
                        continue;
                    }

                    if (data != null && metricInfo.getSkipVal().Count > 0)
                    {
                        foreach (string skipVal in metricInfo.getSkipVal())
                        {
                            if (data.Trim().Equals(skipVal, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Skipping row as value [" + data + "] of destination " + metricInfo.getDestID() + " is to be skipped.");
                                }
                                return null;
                            }
                        }
                    }

                    data = processValue(metricInfo, data);
                    dbDataModel.setData(metricInfo.getDestID(), data, metricInfo.getAlternateVal());
                    if (isSampleDiffMetric(metricInfo) || isFormulaMetric(metricInfo))
                    {
                        dbDataModel.setRawData(metricInfo.getDestID(), data);
                    }
                    if (isFormulaMetric(metricInfo))
                    {
                        derivedList.Add(metricInfo);
                    }
                }

                foreach (DBMetricInfo metricInfo in derivedList)
                {
                    dbDataModel.setData(metricInfo.getDestID(), getDerivedValue(metricInfo, dbDataModel), metricInfo.getAlternateVal());
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in setting data in model - " + e.Message);
                throw;
            }
            return dbDataModel;
        }

        private static bool isFormulaMetric(DBMetricInfo metricInfo)
        {
            return metricInfo.getFormula() != null && metricInfo.getFormula().Trim().Length > 0;
        }

        private string readColumn(IDataReader reader, DBMetricInfo metricInfo)
        {
            int columnID = metricInfo.getColumnID();
            if (columnID >= reader.FieldCount)
            {
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "readColumn", monType, statsName, "Column " + columnID + " is not in the result of " + reader.FieldCount + " columns.");
                }
                return null;
            }
            if (reader.IsDBNull(columnID))
            {
                return null;
            }

            object value = reader.GetValue(columnID);
            if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (value is byte[])
            {
                return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
            }
            if (value is TimeSpan)
            {
                return fmtNumber(((TimeSpan)value).TotalMilliseconds);
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        private string processValue(DBMetricInfo metricInfo, string data)
        {
            if (data == null)
            {
                return null;
            }

            if (metricInfo.getDecode())
            {
                data = HttpUtility.UrlDecode(data);
            }
            if (metricInfo.getHtmlDecode())
            {
                data = HttpUtility.HtmlDecode(data);
            }

            string mappedVal = null;
            if (metricInfo.getMappingMap().Count > 0 && metricInfo.getMappingMap().TryGetValue(data.Trim(), out mappedVal))
            {
                data = mappedVal;
            }

            foreach (string replaceBy in metricInfo.getReplaceBy())
            {
                string[] replaceValue = HttpUtility.UrlDecode(replaceBy).Split(new char[] { ':' }, 2);
                if (replaceValue.Length == 2 && replaceValue[0].Length > 0)
                {
                    data = data.Replace(replaceValue[0], replaceValue[1]);
                }
            }

            if (metricInfo.isConvertDigest())
            {
                data = convertToDigest(data, metricInfo);
            }

            double number;
            if ((metricInfo.getMultiplyBy() != 1 || (metricInfo.getDivideBy() != 1 && metricInfo.getDivideBy() != 0) || metricInfo.getAddBy() != 0 || metricInfo.getSubtractBy() != 0)
                && double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                number = number * metricInfo.getMultiplyBy();
                if (metricInfo.getDivideBy() != 0)
                {
                    number = number / metricInfo.getDivideBy();
                }
                number = number + metricInfo.getAddBy() - metricInfo.getSubtractBy();
                data = fmtNumber(number);
            }

            if (metricInfo.getPrefixAppend() != null && metricInfo.getPrefixAppend().Length > 0)
            {
                data = metricInfo.getPrefixAppend() + data;
            }

            if (metricInfo.getMaxSize() > 0 && data.Length > metricInfo.getMaxSize())
            {
                data = data.Substring(0, metricInfo.getMaxSize());
            }

            if (metricInfo.isEncode())
            {
                data = HttpUtility.UrlEncode(data);
            }
            return data;
        }

        // literals of a statement replaced by the ReplacePattern ("?"): the DigestList regular expressions, else quoted strings and numbers
        private string convertToDigest(string data, DBMetricInfo metricInfo)
        {
            try
            {
                string replaceChar = metricInfo.getReplDigestChar();
                if (metricInfo.getDigestArr().Count > 0)
                {
                    foreach (string digest in metricInfo.getDigestArr())
                    {
                        data = Regex.Replace(data, digest, replaceChar);
                    }
                }
                else
                {
                    data = Regex.Replace(data, "'(?:[^']|'')*'", replaceChar);
                    data = Regex.Replace(data, "\\b\\d+(\\.\\d+)?\\b", replaceChar);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "convertToDigest", monType, statsName, "Error in converting data to digest - " + e.Message);
            }
            return data;
        }

        private string getDerivedValue(DBMetricInfo metricInfo, DBDataModel dbDataModel)
        {
            string methodName = "getDerivedValue";
            try
            {
                if (metricInfo.isConvertToMD5() && metricInfo.getConvertToMD5Id() >= 0)
                {
                    string data = dbDataModel.getDataByIndex(metricInfo.getConvertToMD5Id());
                    if (data == null)
                    {
                        return null;
                    }
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
                        StringBuilder builder = new StringBuilder();
                        foreach (byte b in hash)
                        {
                            builder.Append(b.ToString("X2"));
                        }
                        return builder.ToString();
                    }
                }

                if (metricInfo.isConvertToHashCode() && metricInfo.getHashCodeIndex() >= 0)
                {
                    string data = dbDataModel.getDataByIndex(metricInfo.getHashCodeIndex());
                    return data == null ? null : hashCode(data).ToString();
                }

                if (isFormulaMetric(metricInfo))
                {
                    return computeFormula(metricInfo.getFormula(), metricInfo, dbDataModel);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in deriving value of destination " + metricInfo.getDestID() + " - " + e.Message);
            }
            return null;
        }

        // the same value as java.lang.String.hashCode()
        private static int hashCode(string data)
        {
            int hash = 0;
            unchecked
            {
                foreach (char c in data)
                {
                    hash = 31 * hash + c;
                }
            }
            return hash;
        }

        /**
         * Formula over the values of the row: $VAL$ is the value read for the metric, $<n>$ the value of destination n
         * (e.g. "$2$ * 100 / ($2$ + $3$)"). Infinity or NaN gives 0.
         */
        private string computeFormula(string formula, DBMetricInfo metricInfo, DBDataModel dbDataModel)
        {
            string expression = formula;
            string ownValue = dbDataModel.getRawData(metricInfo.getDestID());
            expression = expression.Replace("$VAL$", toNumber(ownValue));
            expression = Regex.Replace(expression, "\\$(\\d+)\\$", m => toNumber(dbDataModel.getDataByIndex(Convert.ToInt32(m.Groups[1].Value))));

            double result = Convert.ToDouble(new DataTable().Compute(expression, ""), CultureInfo.InvariantCulture);
            if (double.IsInfinity(result) || double.IsNaN(result))
            {
                return "0";
            }
            return fmtNumber(result);
        }

        private static string toNumber(string data)
        {
            double number;
            if (data != null && double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && !double.IsNaN(number) && !double.IsInfinity(number))
            {
                return "(" + number.ToString("R", CultureInfo.InvariantCulture) + ")";
            }
            return "(0)";
        }

        protected static string fmtNumber(double number)
        {
            return number.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static bool isSampleDiffMetric(DBMetricInfo metricInfo)
        {
            string graphType = metricInfo.getGraphType();
            return graphType != null && (graphType.Equals(DBConstants.GRAPH_TYPE_DIFF, StringComparison.CurrentCultureIgnoreCase) || graphType.Equals(DBConstants.GRAPH_TYPE_RATE, StringComparison.CurrentCultureIgnoreCase));
        }

        /**
         * Metrics of GraphType diff / rate: the value read less the one of the previous sample of the vector (a counter that went back
         * counts from 0), per second for rate. Without a previous sample the alternate value is sent.
         */
        private void setSampleDiffData(string vector, DBDataModel dbDataModel)
        {
            List<DBMetricInfo> metricList = dbDataModel.getMetricList();
            if (metricList == null)
            {
                return;
            }

            DBDataModel prevModel = null;
            if (prevVecMap != null)
            {
                prevVecMap.TryGetValue(vector, out prevModel);
            }

            long elapsedMS = dbProperty.getCurrTime() - dbProperty.getPrevTime();
            if (dbProperty.getPrevTime() <= 0 || elapsedMS <= 0)
            {
                elapsedMS = dbProperty.getInterval();
            }

            bool isDiffApplied = false;
            foreach (DBMetricInfo metricInfo in metricList)
            {
                if (!isSampleDiffMetric(metricInfo))
                {
                    continue;
                }
                isDiffApplied = true;
                int destID = metricInfo.getDestID();
                double currValue, prevValue;
                string prevRaw = prevModel == null ? null : prevModel.getRawData(destID);
                if (prevRaw == null || !double.TryParse(dbDataModel.getRawData(destID), NumberStyles.Float, CultureInfo.InvariantCulture, out currValue)
                    || !double.TryParse(prevRaw, NumberStyles.Float, CultureInfo.InvariantCulture, out prevValue))
                {
                    dbDataModel.setData(destID, null, metricInfo.getAlternateVal());
                    continue;
                }

                double diff = currValue >= prevValue ? currValue - prevValue : currValue;
                if (metricInfo.getGraphType().Equals(DBConstants.GRAPH_TYPE_RATE, StringComparison.CurrentCultureIgnoreCase))
                {
                    diff = elapsedMS > 0 ? diff * 1000 / elapsedMS : 0;
                }
                dbDataModel.setData(destID, fmtNumber(diff), metricInfo.getAlternateVal());
            }

            // formulas are computed again over the values of this sample
            if (isDiffApplied)
            {
                foreach (DBMetricInfo metricInfo in metricList)
                {
                    if (isFormulaMetric(metricInfo) && !isSampleDiffMetric(metricInfo))
                    {
                        dbDataModel.setData(metricInfo.getDestID(), getDerivedValue(metricInfo, dbDataModel), metricInfo.getAlternateVal());
                    }
                }
            }
        }

        /**
         * Vector of a row: tier>server>, the vector prefix (-X), then the values of the VectorColumnID destinations, joined by the
         * vector seperator. The host when none of them is set.
         */
        public string genVector(DBDataModel dbDataModel)
        {
            string methodName = "genVector";
            if (dbDataModel == null)
            {
                return "";
            }

            try
            {
                StringBuilder vectorBld = new StringBuilder();
                if (dbProperty.getTierServer() != null && dbProperty.getTierServer().Length > 0)
                {
                    vectorBld.Append(dbProperty.getTierServer());
                    if (!dbProperty.getTierServer().EndsWith(vectorSeperator))
                    {
                        vectorBld.Append(vectorSeperator);
                    }
                }
                if (dbProperty.getVectorPrefix() != null && dbProperty.getVectorPrefix().Length > 0)
                {
                    vectorBld.Append(dbProperty.getVectorPrefix()).Append(vectorSeperator);
                }
                foreach (int vecColID in dbConfig.getVectorColID())
                {
                    string data = dbDataModel.getDataByIndex(vecColID);
                    vectorBld.Append(data == null || data.Trim().Length == 0 ? DBConstants.NAN : data.Trim()).Append(vectorSeperator);
                }

                if (vectorBld.Length == 0)
                {
                    return dbProperty.getHost();
                }
                string vector = vectorBld.ToString();
                return vector.Substring(0, vector.Length - vectorSeperator.Length);
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Error in generating vector - " + e.Message);
                return "";
            }
        }

        /**
         * Adds a row: to the list when the output is CSV (or not space separated), else to the vector map (diff / rate metrics
         * computed against the previous sample) with a sequence id for each new vector.
         */
        public void addUpdateFetchedData(DBDataModel dbDataModel)
        {
            string methodName = "addUpdateFetchedData";
            if (dbDataModel == null)
            {
                return;
            }

            lock (dataLock)
            {
                bool isCSVBased = dBMonitors != null && dBMonitors.isCSVBasedMonitor;
                if (isCSVBased || !dbConfig.getDataSeperator().Equals(" "))
                {
                    if (currVecList == null)
                    {
                        currVecList = new List<DBDataModel>();
                    }
                    currVecList.Add(dbDataModel);
                    return;
                }

                string vector = genVector(dbDataModel);
                if (vector == null || vector.Length == 0)
                {
                    cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Vector name is empty, row is not added - " + dbDataModel.printResult());
                    return;
                }

                setSampleDiffData(vector, dbDataModel);
                getCurrentVecMap()[vector] = dbDataModel;
                updateSeqIDMap(vector);

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Vector - " + vector + ", Data - " + dbDataModel.printResult());
                }
            }
        }

        public void closeReader(IDataReader dataReader)
        {
            try
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeReader", monType, statsName, "Error in closing reader - " + e.Message);
            }
            finally
            {
                if (dataReader != null && dataReader == reader)
                {
                    reader = null;
                }
            }
        }

        // the command given, else the last one executed
        public void closeSqlCommand(IDbCommand sqlCommand)
        {
            IDbCommand cmd = sqlCommand ?? command;
            try
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeSqlCommand", monType, statsName, "Error in closing command - " + e.Message);
            }
            finally
            {
                if (cmd != null && cmd == command)
                {
                    command = null;
                }
            }
        }

        private void closeConnection(IDbConnection dbConn)
        {
            try
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                    dbConn.Dispose();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeConnection", monType, statsName, "Error in closing connection - " + e.Message);
            }
        }

        public void closeResource()
        {
            string methodName = "closeResource";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Method Called.");
            }

            closeReader(reader);
            closeSqlCommand(command);
            closeConnection(connection);
            connection = null;
            serverVersion = null;
            foreach (string database in dbConnMap.Keys)
            {
                IDbConnection dbConn = null;
                if (dbConnMap.TryRemove(database, out dbConn))
                {
                    closeConnection(dbConn);
                }
            }
        }
    }
}
