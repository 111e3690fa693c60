/*
 * Holds the SQL Server monitoring settings that readers look up: connection strings keyed by an
 * integer type, the query configurations readers iterate, the row indices that build each row's
 * vector key, and timeout values. It only stores and returns values, with no validation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace CyreRa
{
    public class MSSqlConfiguration
    {
        /// <summary>
        /// Connection strings by type. setConnectionURL uses Dictionary.Add, which throws on a
        /// duplicate key, so a second string for the same type is rejected.
        /// </summary>
        Dictionary<int, String> connectionURLMap = new Dictionary<int, String>(3);
        List<MSSqlQueryConfiguration> queryConfig = new List<MSSqlQueryConfiguration>(1);

        /// <summary>
        /// Stored as strings; MSSqlBlockingDataStatsReader converts each with Convert.ToInt32 to
        /// pick a column of the row, so each entry must be numeric.
        /// </summary>
        List<String> vectorNameIndex = new List<string>();

        int queryTimeoutIntervalDiff;
        int lockTimeoutIntervalDiff;

        string lockTimeout;

        public string getLockTimeout()
        {
            return lockTimeout;
        }
        public void setLockTimeout(string lockTimeout)
        {
            this.lockTimeout = lockTimeout;
        }

        public int getLockTimeoutIntervalDiff()
        {
            return lockTimeoutIntervalDiff;
        }
        public void setLockTimeoutIntervalDiff(int lockTimeoutIntervalDiff)
        {
            this.lockTimeoutIntervalDiff = lockTimeoutIntervalDiff;
        }
        public int getQueryTimeoutIntervalDiff()
        {
            return queryTimeoutIntervalDiff;
        }
        public void setQueryTimeoutIntervalDiff(int queryTimeoutIntervalDiff)
        {
            this.queryTimeoutIntervalDiff = queryTimeoutIntervalDiff;
        }

        public void addVectorNameIndex(string vectorNameIdx)
        {
            vectorNameIndex.Add(vectorNameIdx);
        }

        public List<String> getVectorNameList()
        {
            return vectorNameIndex;
        }

        public void setConnectionURL(int type, string connectionString)
        {
            connectionURLMap.Add(type, connectionString);
        }
        public string getConnectionString(int type)
        {
            string connectionString = null;
            // Returns null when no connection string was set for the type.
            connectionURLMap.TryGetValue(type, out connectionString);
            return connectionString;
        }

        public void addQueryConfiguration(MSSqlQueryConfiguration queryConfigauration)
        {
            queryConfig.Add(queryConfigauration);
        }
        /// <summary>
        /// Returns the list itself rather than a copy, so callers iterate the live configuration
        /// and any change made through it is shared.
        /// </summary>
        public List<MSSqlQueryConfiguration> getQueryConfig()
        {
            return queryConfig;
        }
    }
}
