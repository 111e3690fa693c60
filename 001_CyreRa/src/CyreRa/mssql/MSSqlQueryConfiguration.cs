/*
 * Groups the alternative query texts for one statistic with the column mappings that parse its
 * result. The readers scan the version entries, record the chosen position with setQueryExecIndex,
 * run that entry's query, then apply the metric list to every row.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{
    public class MSSqlQueryConfiguration
    {
        private String className = "MSSqlQueryConfiguration";

        /// <summary>
        /// Kept between calls, so an index chosen on one sample is still set on the next; the
        /// readers compare it with nan before using it.
        /// </summary>
        private int queryExecIndex = -123456789;
        /// <summary>
        /// An untyped list whose entries the callers cast to MSSQLVersionInfo, so adding only
        /// through AddVerionWiseQueryInfo keeps those casts valid.
        /// </summary>
        private System.Collections.ArrayList verionWiseQueryInfo = new System.Collections.ArrayList();
        private List<MSSQLMetricMetaData> metricMetaDataList = new List<MSSQLMetricMetaData>();

        public void setQueryExecIndex(int queryExecIndex)
        {
            this.queryExecIndex = queryExecIndex;
        }

        public int getQueryExecIndex()
        {
            return queryExecIndex;
        }

        public List<MSSQLMetricMetaData> getMetricMetaDataList()
        {
            return metricMetaDataList;
        }

        public void AddMetricMetaData(MSSQLMetricMetaData metricMetaData)
        {
            metricMetaDataList.Add(metricMetaData);
        }

        public System.Collections.ArrayList getVerionWiseQueryInfo()
        {
            return verionWiseQueryInfo;
        }

        public void AddVerionWiseQueryInfo(MSSQLVersionInfo verionWiseQueryInfo)
        {
            this.verionWiseQueryInfo.Add(verionWiseQueryInfo);
        }

        public String toString()
        {
            String temp = className + " : [" + "queryExecIndex = " +
                        this.queryExecIndex + ", verionWiseQueryInfo Count = " + verionWiseQueryInfo.Count +
                    ", metricMetaDataList Count = " + metricMetaDataList.Count + "]";
            return temp;
        }
    }
}
