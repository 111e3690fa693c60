/*
 * Holds the settings parsed from one Metrics entry: the destination index, whether the value is
 * published or reset after output, a fetch source, a fallback value, replacement strings and a
 * description. Field initialisers supply the defaults for keys the JSON omits: fetchFrom "NaN",
 * publish true, empty alternate value and description, and reset false. EventLogsJsonParser fills
 * these objects, and EventLogDataModel reads the destination ID, publish flag and reset flag.
 */
using System;
using System.Collections.Generic;

namespace CyreRa.eventLogs
{
    class EventLogsMetricMetaData
    {
        /// <summary>
        /// Matched against the data-map keys in EventLogDataModel.printResult. The parser passes -1
        /// when DestinationID is missing.
        /// </summary>
        private int destinationID;
        private bool resetValue;
        private String fetchFrom = "NaN";
        private bool publishMetric = true;
        private String alternateValue = "";
        private String description = "";
        private List<String> replaceByList = new List<string>();

        public EventLogsMetricMetaData(int destinationID)
        {
            this.destinationID = destinationID;
        }

        /// <summary>
        /// Appends rather than replaces, so each call adds one more entry. getReplaceBy returns the
        /// live list.
        /// </summary>
        public void setReplaceBy(String replaceBy) { replaceByList.Add(replaceBy); }
        public List<string> getReplaceBy() { return replaceByList; }

        public void setResetValue(bool resetValue) => this.resetValue = resetValue;
        public bool getResetValue() => resetValue;

        public void setFetchFrom(String fetchFrom) => this.fetchFrom = fetchFrom;
        public String getFetchFrom() => fetchFrom;

        public void setDestinationID(int destinationID) => this.destinationID = destinationID;
        public int getDestinationID() => destinationID;

        public void setPublishMetric(bool publishMetric) => this.publishMetric = publishMetric;
        public bool getPublishMetric() => publishMetric;

        public void setAlternateValue(String alternateValue) => this.alternateValue = alternateValue;
        public String getAlternateValue() => alternateValue;

        public void setDesciption(String description) => this.description = description;
        public String getDescription() => description;

        /// <summary>
        /// Reports only the replacement list's count, not its entries, for debug logs.
        /// </summary>
        public String toString()
        {
            return "fetchFrom = " + fetchFrom +
                               " ,destinationID = " + destinationID +
                               " ,publishMetric = " + publishMetric +
                               " ,alternateValue =" + alternateValue +
                               " ,description = " + description +
                               " ,resetValue = " + resetValue +
                    " ,ReplaceBy List Count = " + replaceByList.Count;
        }
    }
}
