/*
 * Holds one stats type's event-log settings: the log channel path, the column indexes used to
 * build vector names, and the metric metadata list. EventLogsJsonParser fills these in as it reads
 * the JSON file.
 */
using System;
using System.Collections.Generic;

namespace CyreRa.eventLogs
{
    class EventLogsConfiguration
    {
        /// <summary>
        /// Kept when the JSON section has no EventPath key.
        /// </summary>
        private string eventPath = "Microsoft-Windows-TaskScheduler/Operational";
        private List<int> vectorNameIndex = new List<int>();
        private List<EventLogsMetricMetaData> metricMetaDataList = new List<EventLogsMetricMetaData>();

        public void setEventPath(String eventPath)
        {
            this.eventPath = eventPath;
        }

        public String getEventPath()
        {
            return eventPath;
        }

        public void addVectorNameIndex(int vectorNameIdx)
        {
            vectorNameIndex.Add(vectorNameIdx);
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes to it change this configuration.
        /// </summary>
        public List<int> getVectorNameList()
        {
            return vectorNameIndex;
        }

        public List<EventLogsMetricMetaData> getMetricMetaDataList()
        {
            return metricMetaDataList;
        }

        public void AddMetricMetaData(EventLogsMetricMetaData metricMetaData)
        {
            metricMetaDataList.Add(metricMetaData);
        }

        /// <summary>
        /// Reports list sizes only, for debug logging.
        /// </summary>
        public String toString()
        {
            return "eventPath = " + eventPath +
                " ,metricMetaDataList size = " + metricMetaDataList.Count +
                " ,vectorNameIndex size = " + vectorNameIndex.Count;
        }


    }
}
