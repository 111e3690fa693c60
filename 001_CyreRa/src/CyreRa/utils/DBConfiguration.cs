using System;
using System.Collections.Generic;

namespace CyreRa
{
    public class DBConfiguration
    {
        private Dictionary<int, DBConnectionConfig> connUrlMap = new Dictionary<int, DBConnectionConfig>(1);
        private List<int> vecColID = new List<int>();
        private List<DBQueryConfiguration> dbQueryConf = new List<DBQueryConfiguration>();
        private List<String> servernameList = new List<string>();
        private int queryExecIdx;
        private String dataSeperator = " ";
        private String nanValue = "";
        private bool createPrevMap = false;
        private int queryTimeoutIntervalDiff;
        private int lockTimeoutIntervalDiff;
        private String lockTimeout;
        private bool cumulative = false;
        private List<int> keyColumn = new List<int>();
        private int validateColumn = -1;
        private bool fetchRowWiseData = false;
        private bool isFirstTime = true;
        private String compare = "";
        private bool executeMultipleQuery = false;
        private int nanValueCount = 0;

        public void setNaNValue(String nanValue)
        {
            this.nanValue = nanValue;
        }

        public String getNaNValue()
        {
            return nanValue;
        }

        public List<String> getServernameList()
        {
            return servernameList;
        }

        public void setServernameList(String serMonType)
        {
            servernameList.Add(serMonType.ToLower().Trim());
        }

        public String getLockTimeout()
        {
            return lockTimeout;
        }

        public void setLockTimeout(String lockTimeout)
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

        public int getQueryExecIdx()
        {
            return queryExecIdx;
        }

        public void setQueryExecIdx(int queryExecIdx)
        {
            this.queryExecIdx = queryExecIdx;
        }

        public String getDataSeperator()
        {
            return dataSeperator;
        }

        public void setDataSeperator(String dataSeperator)
        {
            this.dataSeperator = dataSeperator;
        }

        public bool isCreatePrevMap()
        {
            return true;
        }

        public void setCreatePrevMap(bool createPrevMap)
        {
            this.createPrevMap = createPrevMap;
        }

        public void addVectorColID(int vectorColIDx)
        {
            vecColID.Add(vectorColIDx);
        }

        public List<int> getVectorColID()
        {
            return vecColID;
        }

        public void addQueryConfiguration(DBQueryConfiguration queryConfig)
        {
            dbQueryConf.Add(queryConfig);
        }

        public List<DBQueryConfiguration> getQueryConfiguration()
        {
            return dbQueryConf;
        }

        public void setConnUrlMap(int key, DBConnectionConfig connConfig)
        {
            connUrlMap.Add(key, connConfig);
        }

        public DBConnectionConfig getConneUrlMap(int type)
        {
            DBConnectionConfig result = null;
            connUrlMap.TryGetValue(type, out result);
            return result;
        }

        public bool isCumulative()
        {
            return cumulative;
        }

        public void setCumulative(bool cumulative)
        {
            this.cumulative = cumulative;
        }

        public bool getExecuteMultipleQuery()
        {
            return executeMultipleQuery;
        }

        public void setExecuteMultipleQuery(bool executeMultipleQuery)
        {
            this.executeMultipleQuery = executeMultipleQuery;
        }

        public List<int> getKeyColumn()
        {
            return keyColumn;
        }

        public void setKeyColumn(int keyColumn)
        {
            this.keyColumn.Add(keyColumn);
        }

        public int getValidateColumn()
        {
            return validateColumn;
        }

        public void setValidateColumnl(int validateColumn)
        {
            this.validateColumn = validateColumn;
        }

        public bool isFetchRowWiseData()
        {
            return fetchRowWiseData;
        }

        public void setFetchRowWiseData(bool fetchRowWiseData)
        {
            this.fetchRowWiseData = fetchRowWiseData;
        }

        public String getCompare()
        {
            return compare;
        }

        public void setCompare(String compare)
        {
            this.compare = compare;
        }

        public bool getFirstTime()
        {
            return isFirstTime;
        }

        public void setFirstTime(bool isFirstTime)
        {
            this.isFirstTime = isFirstTime;
        }

        public int getNanValueCount()
        {
            return nanValueCount;
        }

        public void setNanValueCount(int nanValueCount)
        {
            this.nanValueCount = nanValueCount;
        }

        public override String ToString()
        {
            return "DBConfiguration [connUrlMap=" + connUrlMap + ", vecColID=" + vecColID + ", queryConfig=" + dbQueryConf + ", servernameList=" + servernameList + ", queryExecIdx=" + queryExecIdx + ", dataSeperator=" + dataSeperator + ", createPrevMap=" + createPrevMap + ", queryTimeoutIntervalDiff=" + queryTimeoutIntervalDiff + ", lockTimeoutIntervalDiff=" + lockTimeoutIntervalDiff + ", lockTimeout=" + lockTimeout + ", cumulative=" + cumulative + ", keyColumn=" + keyColumn + ", validateColumn=" + validateColumn + ", fetchRowWiseData=" + fetchRowWiseData + ", isFirstTime=" + isFirstTime + ", compare=" + compare + ", executeMultipleQuery=" + executeMultipleQuery + ", nanValueCount=" + nanValueCount + "]";
        }
    }
}
