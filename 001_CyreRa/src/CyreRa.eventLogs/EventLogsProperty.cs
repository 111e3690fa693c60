/*
 * Holds the run settings for an event-log stats type: the stats type name, positive and negative
 * filter lists, the roll-over time and the polling interval. The roll-over time is stored in
 * minutes but returned in milliseconds. The interval is stored and returned unchanged.
 */
using System;
using System.Collections.Generic;

namespace CyreRa.eventLogs
{
    class EventLogsProperty
    {

        private String statstype;
        /// <summary>
        /// Stored in minutes, so setEventRollOverTime expects minutes. The default of 1440 is one
        /// day.
        /// </summary>
        private long eventRollOverTime = 24 * 60; //In minutes
        private long interval = 10 * 1000; //In milli seconds
        /// <summary>
        /// Both lists stay null until their setters are called. The getters return the same list
        /// objects that were set.
        /// </summary>
        private List<String> positiveFilter, negativeFilter;

        public void setPositiveFilter(List<String> positiveFilter)
        {
            this.positiveFilter = positiveFilter;
        }

        public List<String> getPositiveFilter()
        {
            return positiveFilter;
        }

        public void setNegativeFilter(List<String> negativeFilter)
        {
            this.negativeFilter = negativeFilter;
        }

        public List<String> getNegativeFilter()
        {
            return negativeFilter;
        }

        public void setStatsType(String statstype)
        {
            this.statstype = statstype;
        }
        public String getStatsType()
        {
            return statstype;
        }

        public void setEventRollOverTime(long eventRollOverTime)
        {
            this.eventRollOverTime = eventRollOverTime;
        }

        public long getEventRollOverTime()
        {
            // Converts minutes to milliseconds. For example, the default 1440 becomes 1440 × 60 ×
            // 1000 = 86,400,000.
            return (eventRollOverTime * 60 * 1000);
        }

        public void setInterval(long interval)
        {
            this.interval = interval;
        }

        public long getInterval()
        {
            return interval;
        }

        /// <summary>
        /// Prints the stored minute value, not the millisecond value that getEventRollOverTime
        /// returns.
        /// </summary>
        public String toString()
        {
            return "statstype = " + statstype +
                               " ,eventRollOverTime = " + eventRollOverTime +
                               " ,interval = " + interval;
        }
    }
}
