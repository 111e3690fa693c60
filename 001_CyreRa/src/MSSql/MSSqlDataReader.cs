using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CyreRa.common;

namespace CyreRa
{
    /**
     * Base of every MSSQL stats reader (one per statsType, made by MSSqlDataReaderFactory).
     * It holds the MSSQL connection, command and data reader, runs the queries of the
     * configuration (MSSqlConfiguration.json or -Y monConfig) and keeps the current and
     * previous samples the readers fill and MSSqlDB prints.
     *
     * A reader fills one of the three maps:
     *   currVecMap                  - MSSqlDataModel per vector (most stats types)
     *   currMSSqlMonitorPerfDataMap - MSSqlPerfStats per vector (perf_stats)
     *   currMSSqlMonitorIODataMap   - MSSqlIoStats per vector (io_stats)
     *
     * Connection URL of the configuration (per auth type) may hold these place holders:
     *   $(Host), $(Port), $(UserName), $(Password), $(Database)
     */
    public abstract class MSSqlDataReader
    {
        private static String className = "MSSqlDataReader";

        // Value for "not set" (server version, query exec index), as MSSqlProperty and MSSqlQueryConfiguration use.
        protected const int nan = -123456789;

        // Database to which the connection is made, queries name other databases themselves.
        private const String DEFAULT_DATABASE = "master";

        protected MSSqlProperty mssqlProperty;
        protected MSSqlConfiguration mssqlConfig;
        protected CmonLogger cmonLogger;
        protected int debugLevel;
        protected MonParameters monParam;
        protected int monitorSeqnID;

        protected SqlConnection mssqlConnection;
        protected SqlCommand command;
        protected SqlDataReader reader;

        // Metric of the execute once query which holds the server name (set by executeQueryOnce).
        protected MSSQLMetricMetaData serverMetricList;

        protected Dictionary<String, MSSqlDataModel> currVecMap = new Dictionary<String, MSSqlDataModel>();
        protected Dictionary<String, MSSqlDataModel> prevVecMap;

        protected Dictionary<String, MSSqlPerfStats> currMSSqlMonitorPerfDataMap = new Dictionary<String, MSSqlPerfStats>();
        protected Dictionary<String, MSSqlPerfStats> prevMSSqlMonitorPerfDataMap;

        protected Dictionary<String, MSSqlIoStats> currMSSqlMonitorIODataMap = new Dictionary<String, MSSqlIoStats>();
        protected Dictionary<String, MSSqlIoStats> prevMSSqlMonitorIODataMap;

        private String realTimeQueryOutput;

        // True when called for one shot (mssql: in a listen session)
        public bool isRealTime = false;

        // Message of the last failed connection or query, empty when it went well.
        public String errMsg = "";

        /**
         * Sets the query(s) of the statsType, executes them and fills the current map.
         * @return false if data is not captured
         */
        public abstract bool setAndExecuteQuery();

        /**
         * Called once before the configuration is parsed, so the configuration may be null here.
         * It is set later by updateMssqlConfig.
         */
        public void initialize(MSSqlProperty mssqlProperty, MSSqlConfiguration mssqlConfig, int monitorSeqnID, MonParameters monParam, CmonLogger cmonLogger, int debugLevel)
        {
            this.mssqlProperty = mssqlProperty;
            this.mssqlConfig = mssqlConfig;
            this.monitorSeqnID = monitorSeqnID;
            this.monParam = monParam;
            this.cmonLogger = cmonLogger;
            this.debugLevel = debugLevel;

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "initialize", "Reader initialized for statsType = " + mssqlProperty.getStatsType()
                    + ", Monitor sequence ID = " + monitorSeqnID + ", isRealTime = " + isRealTime);
            }
        }

        public void updateMssqlConfig(MSSqlConfiguration mssqlConfig)
        {
            this.mssqlConfig = mssqlConfig;
        }

        /**
         * Makes the connection using connection URL of the configuration for the auth type (-A).
         * Does nothing if connection is already open.
         */
        public bool makeConnection()
        {
            if (isConnected())
            {
                return true;
            }

            try
            {
                if (mssqlConfig == null)
                {
                    errMsg = "MSSQL configuration is not available";
                    cmonLogger.monitorErrorLog(className, "makeConnection", "MSSQL configuration is not set, so can not make connection for statsType = " + mssqlProperty.getStatsType());
                    return false;
                }

                int authType = Convert.ToInt32(mssqlProperty.getConnectionType());
                String connectionURL = mssqlConfig.getConnectionString(authType);
                if (connectionURL == null || connectionURL.Length <= 0)
                {
                    errMsg = "Connection URL is not configured for authentication mode " + authType;
                    cmonLogger.monitorErrorLog(className, "makeConnection", "Connection URL is not configured for authentication mode = " + authType + ", statsType = " + mssqlProperty.getStatsType());
                    return false;
                }

                return makeConnection(connectionURL);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                cmonLogger.monitorErrorLog(className, "makeConnection", "Error in getting connection URL for authentication mode [" + mssqlProperty.getConnectionType() + "] - " + e.Message);
                return false;
            }
        }

        /**
         * Makes the connection with the connection URL (place holders are filled here from MSSqlProperty).
         * Does nothing if connection is already open.
         */
        public bool makeConnection(String connectionURL)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "makeConnection", "Method Called. Host = " + mssqlProperty.getHost() + ", Port = " + mssqlProperty.getPort()
                    + ", statsType = " + mssqlProperty.getStatsType());
            }

            if (isConnected())
            {
                return true;
            }

            try
            {
                closeMssqlConnection();

                String password = mssqlProperty.getPassword();
                if (mssqlProperty.getIsPasswordEncrypted() && password != null && password.Length > 0)
                {
                    password = CmonUtils.decrypt(password);
                }

                String connectionString = connectionURL.Replace("$(Host)", mssqlProperty.getHost())
                                                       .Replace("$(Port)", mssqlProperty.getPort())
                                                       .Replace("$(UserName)", mssqlProperty.getUserName())
                                                       .Replace("$(Password)", password)
                                                       .Replace("$(Database)", DEFAULT_DATABASE);

                mssqlConnection = new SqlConnection(connectionString);
                mssqlConnection.Open();
                errMsg = "";

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "makeConnection", "Connection established with MSSQL Server [" + mssqlProperty.getHost() + ":" + mssqlProperty.getPort()
                        + "], Server Version = " + mssqlConnection.ServerVersion);
                }
                return true;
            }
            catch (SqlException e)
            {
                errMsg = e.Message;
                cmonLogger.monitorErrorLog(className, "makeConnection", "Error in making connection with MSSQL Server [" + mssqlProperty.getHost() + ":" + mssqlProperty.getPort()
                    + "] for statsType = " + mssqlProperty.getStatsType() + ", Error Number = " + e.Number + ", Error - " + e.Message);
                closeMssqlConnection();
                return false;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                cmonLogger.monitorErrorLog(className, "makeConnection", "Error in making connection with MSSQL Server [" + mssqlProperty.getHost() + ":" + mssqlProperty.getPort()
                    + "] for statsType = " + mssqlProperty.getStatsType() + ", Exception - " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorStackTraceLog(className, "makeConnection", "Exception - ", e);
                }
                closeMssqlConnection();
                return false;
            }
        }

        private bool isConnected()
        {
            return mssqlConnection != null && mssqlConnection.State == ConnectionState.Open;
        }

        /**
         * Executes the query and sets reader. Connection is made if not there.
         * If paramName is given and used in the query, paramValue is passed as its value. When the
         * query uses the name with an index (@name0, @name1 ...) the comma separated paramValue
         * gives one value for each of them.
         * On error, reader is null and errMsg holds the message of the MSSQL Server.
         */
        protected void executeQuery(String query, String paramName, Object paramValue)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "executeQuery", "Method Called. Query = " + query + ", Parameter [" + paramName + " = " + paramValue + "]");
            }

            errMsg = "";
            if (reader != null)
            {
                closeReader();
            }
            if (command != null)
            {
                closeSqlCommand();
            }

            try
            {
                if (!makeConnection())
                {
                    cmonLogger.monitorErrorLog(className, "executeQuery", "Connection is not available with MSSQL Server [" + mssqlProperty.getHost() + "], so query is not executed. Error - " + errMsg);
                    return;
                }

                command = new SqlCommand(getQueryWithLockTimeout(query), mssqlConnection);

                int queryTimeout = getQueryTimeout();
                if (queryTimeout > 0)
                {
                    command.CommandTimeout = queryTimeout;
                }

                if (paramName != null && paramName.Length > 0 && query.IndexOf(paramName, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    addParameters(query, paramName, paramValue);
                }

                reader = command.ExecuteReader();
            }
            catch (SqlException e)
            {
                errMsg = e.Message;
                reader = null;
                cmonLogger.monitorErrorLog(className, "executeQuery", "Error in executing query for statsType = " + mssqlProperty.getStatsType() + ", Error Number = " + e.Number + ", Error - " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorErrorLog(className, "executeQuery", "Query = " + query);
                }
                if (!isConnected())
                {
                    closeMssqlConnection();
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                reader = null;
                cmonLogger.monitorErrorLog(className, "executeQuery", "Error in executing query for statsType = " + mssqlProperty.getStatsType() + ", Exception - " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorStackTraceLog(className, "executeQuery", "Query = " + query + ", Exception - ", e);
                }
                if (!isConnected())
                {
                    closeMssqlConnection();
                }
            }
        }

        private void addParameters(String query, String paramName, Object paramValue)
        {
            if (paramValue is String && query.IndexOf(paramName + "0", StringComparison.OrdinalIgnoreCase) > -1)
            {
                String[] values = ((String)paramValue).Split(',');
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue(paramName + i, values[i].Trim());
                }
            }
            else
            {
                command.Parameters.AddWithValue(paramName, paramValue == null ? DBNull.Value : paramValue);
            }
        }

        /**
         * Query time out (in sec) is interval less QueryTimeOutIntervalDiff of the configuration.
         * Returns 0 to keep the default time out.
         */
        private int getQueryTimeout()
        {
            if (mssqlConfig == null || mssqlConfig.getQueryTimeoutIntervalDiff() <= 0)
            {
                return 0;
            }

            int timeout = mssqlProperty.getIntervalInSec() - mssqlConfig.getQueryTimeoutIntervalDiff();
            return timeout > 0 ? timeout : 0;
        }

        /**
         * If LockTimeOutKey (e.g. SET LOCK_TIMEOUT) is configured, query is prefixed by it with interval less
         * LockTimeOutIntervalDiff (in ms), so that a query waiting on locks gives up before next sample.
         */
        private String getQueryWithLockTimeout(String query)
        {
            if (mssqlConfig == null || mssqlConfig.getLockTimeout() == null || mssqlConfig.getLockTimeout().Trim().Length <= 0)
            {
                return query;
            }

            int lockTimeout = mssqlProperty.getIntervalInSec() - mssqlConfig.getLockTimeoutIntervalDiff();
            if (lockTimeout <= 0)
            {
                return query;
            }
            return mssqlConfig.getLockTimeout().Trim() + " " + (lockTimeout * 1000) + "; " + query;
        }

        /**
         * Executes the query marked ExecuteOnce in configuration. Its metrics tell what the columns are
         * (by Description):
         *   version      - version of MSSQL Server (major version, e.g. 15 from 15.0.2000.5) used to pick version wise query
         *   databaseName - database to monitor (one per row), taken only if databases are not given by -d
         *   any other    - server name, its metric gives destination ID of server name in data
         */
        protected bool executeQueryOnce(String query, List<MSSQLMetricMetaData> metricList)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "executeQueryOnce", "Method Called. Query = " + query);
            }

            try
            {
                executeQuery(query, null, null);
                if (reader == null)
                {
                    cmonLogger.monitorErrorLog(className, "executeQueryOnce", "Error in executing query for statsType = " + mssqlProperty.getStatsType() + ", Error - " + errMsg);
                    return false;
                }

                while (reader.Read())
                {
                    foreach (MSSQLMetricMetaData metric in metricList)
                    {
                        int columnID = metric.getColumnID();
                        if (columnID < 0 || columnID >= reader.FieldCount || reader.IsDBNull(columnID))
                        {
                            continue;
                        }

                        String value = reader.GetValue(columnID).ToString().Trim();
                        String description = metric.getDescription();

                        if (description != null && description.Equals("version", StringComparison.CurrentCultureIgnoreCase))
                        {
                            int version;
                            if (Int32.TryParse(value.Split('.')[0], out version))
                            {
                                mssqlProperty.setSqlServerVersion(version);
                            }
                            else
                            {
                                cmonLogger.monitorErrorLog(className, "executeQueryOnce", "Invalid MSSQL Server version [" + value + "], version wise query is not picked.");
                            }
                        }
                        else if (description != null && description.Equals("databaseName", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (!mssqlProperty.getDatabaseFlag() && !mssqlProperty.getDatabaseList().Contains(value))
                            {
                                mssqlProperty.setDatabase(value);
                            }
                        }
                        else
                        {
                            mssqlProperty.setServerName(value);
                            mssqlProperty.setServerDestID(metric.getDesinationID());
                            serverMetricList = metric;
                        }
                    }
                }

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "executeQueryOnce", "Server Name = " + mssqlProperty.getServerName() + ", Server Destination ID = " + mssqlProperty.getServerDestID()
                        + ", Server Version = " + mssqlProperty.getSqlServerVersion() + ", Databases = " + String.Join(",", mssqlProperty.getDatabaseList().ToArray()));
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "executeQueryOnce", "Error in getting data of execute once query for statsType = " + mssqlProperty.getStatsType() + ", Exception - " + e.Message);
                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorStackTraceLog(className, "executeQueryOnce", "Exception - ", e);
                }
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    closeReader();
                }
                if (command != null)
                {
                    closeSqlCommand();
                }
            }
        }

        public void closeReader()
        {
            try
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeReader", "Error in closing reader - " + e.Message);
            }
            finally
            {
                reader = null;
            }
        }

        public void closeSqlCommand()
        {
            try
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeSqlCommand", "Error in closing sql command - " + e.Message);
            }
            finally
            {
                command = null;
            }
        }

        public void closeMssqlConnection()
        {
            try
            {
                if (mssqlConnection != null)
                {
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "closeMssqlConnection", "Closing connection with MSSQL Server [" + mssqlProperty.getHost() + "] for statsType = " + mssqlProperty.getStatsType());
                    }
                    mssqlConnection.Close();
                    mssqlConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, "closeMssqlConnection", "Error in closing connection - " + e.Message);
            }
            finally
            {
                mssqlConnection = null;
            }
        }

        public Dictionary<String, MSSqlDataModel> getCurrentVecMap()
        {
            return currVecMap;
        }

        public void setPreviousVecMap(Dictionary<String, MSSqlDataModel> prevVecMap)
        {
            this.prevVecMap = prevVecMap;
        }

        public Dictionary<String, MSSqlPerfStats> getCurrentVecPerfMap()
        {
            return currMSSqlMonitorPerfDataMap;
        }

        public Dictionary<String, MSSqlPerfStats> getPreviousVecPerfMap()
        {
            return prevMSSqlMonitorPerfDataMap;
        }

        public void setPreviousVecPerfMap(Dictionary<String, MSSqlPerfStats> prevMSSqlMonitorPerfDataMap)
        {
            this.prevMSSqlMonitorPerfDataMap = prevMSSqlMonitorPerfDataMap;
        }

        public Dictionary<String, MSSqlIoStats> getCurrentVecIOMap()
        {
            return currMSSqlMonitorIODataMap;
        }

        public Dictionary<String, MSSqlIoStats> getPreviousVecIOMap()
        {
            return prevMSSqlMonitorIODataMap;
        }

        public void setPreviousVecIOMap(Dictionary<String, MSSqlIoStats> prevMSSqlMonitorIODataMap)
        {
            this.prevMSSqlMonitorIODataMap = prevMSSqlMonitorIODataMap;
        }

        public String getRealTimeQueryOutput()
        {
            return realTimeQueryOutput;
        }

        public void setRealTimeQueryOutput(String realTimeQueryOutput)
        {
            this.realTimeQueryOutput = realTimeQueryOutput;
        }
    }
}
