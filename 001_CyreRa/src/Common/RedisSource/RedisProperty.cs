using System;
using System.Collections.Generic;

namespace CyreRa.Redis
{
    /// <summary>
    /// Arguments of the Redis monitor (cm_redis_stats) and the values it passes to RedisDataReader
    /// with them: the stats type to capture and the size (DBSIZE) of each database.
    /// </summary>
    class RedisProperty
    {
        private String host = "127.0.0.1";
        private int port = 6379;
        private String password = null;
        private String statsType = "";
        private long interval = 10000;
        private bool isSlowLogDisable = true;
        private bool isVersion = false;
        private int totalSlaves = 0;
        private String vectorPrefix = "";
        //DBSIZE of each database of the keyspace, by name ("db3")
        private Dictionary<String, long> dbSizeMap = new Dictionary<String, long>();

        public String getHost()
        {
            return host;
        }

        public void setHost(String host)
        {
            this.host = host;
        }

        public int getPort()
        {
            return port;
        }

        public void setPort(int port)
        {
            this.port = port;
        }

        public String getPassword()
        {
            return password;
        }

        public void setPassword(String password)
        {
            this.password = password;
        }

        public String getStatsType()
        {
            return statsType;
        }

        public void setStatsType(String statsType)
        {
            this.statsType = statsType;
        }

        public long getInterval()
        {
            return interval;
        }

        public void setInterval(long interval)
        {
            this.interval = interval;
        }

        public bool getIsSlowLogDisable()
        {
            return isSlowLogDisable;
        }

        public void setIsSlowLogDisable(bool isSlowLogDisable)
        {
            this.isSlowLogDisable = isSlowLogDisable;
        }

        public bool getIsVersion()
        {
            return isVersion;
        }

        public void setIsVersion(bool isVersion)
        {
            this.isVersion = isVersion;
        }

        public int getTotalSlaves()
        {
            return totalSlaves;
        }

        public void setTotalSlaves(int totalSlaves)
        {
            this.totalSlaves = totalSlaves;
        }

        public String getVectorPrefix()
        {
            return vectorPrefix;
        }

        public void setVectorPrefix(String vectorPrefix)
        {
            this.vectorPrefix = vectorPrefix;
        }

        public long getDbSize(String dbName)
        {
            long dbSize;
            return dbSizeMap.TryGetValue(dbName, out dbSize) ? dbSize : 0;
        }

        public void setDbSize(String dbName, long dbSize)
        {
            dbSizeMap[dbName] = dbSize;
        }

        public override String ToString()
        {
            return "RedisProperty [host=" + host + ", port=" + port + ", statsType=" + statsType + ", interval=" + interval
                + ", isSlowLogDisable=" + isSlowLogDisable + ", isVersion=" + isVersion + ", totalSlaves=" + totalSlaves
                + ", vectorPrefix=" + vectorPrefix + "]";
        }
    }
}
