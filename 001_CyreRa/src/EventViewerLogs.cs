using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyreRa.eventReader;
using System.Text;

namespace CyreRa {

    /// <summary>
    /// EventViewerLogs class will get the Logs from Event Viewer and save all events into file.
    ///     1. get all logs file form Event Viewer
    ///     2. create file reader object based on log file ans event query.
    ///     3. read all the events from the from between - StartTime to EndTime
    ///     4. write all the event into file.
    /// </summary>
    class EventViewerLogs {
        private DateTime startTime;

        private String logType;

        private String eventUnhandled;

        private readonly String className = "EventViewerLogs";
        private StringBuilder strbuilder = new StringBuilder();
        private String separator = "|";
        String[] hierarchyPrefix;

        String version, remoteServer = "";
        List<String> logTypelist = new List<string>();

        MonParameters monParameters;

        public EventViewerLogs(String logType, String eventUnhandled, MonParameters monParameters, String remoteServer, String hierarchyPrfix) {

            this.logType = logType;
            startTime = DateTime.Now;
            this.eventUnhandled = eventUnhandled;
            this.monParameters = monParameters;
            this.remoteServer = remoteServer;

            if (remoteServer != null && hierarchyPrfix != null) {
                hierarchyPrefix = hierarchyPrfix.Split('>');
            }
            else {
                hierarchyPrefix = monParameters.getVectorName().Split('>');
            }
        }

        /// <summary>
        /// Get the list of Event log file from Event Viewer
        /// </summary>
        public Boolean getEventFileList() {
            logTypelist.Clear();
            List<String> tempLogList = new List<String>();
            EventLog[] eventLogFileList = null;
            try {
                if (remoteServer != null && !remoteServer.Equals("")) {
                    eventLogFileList = EventLog.GetEventLogs(remoteServer);
                }
                else {
                    eventLogFileList = EventLog.GetEventLogs();
                }
            }
            catch (Exception e) {
                CmonLogger.stackTraceLog(className, "getEventFileList", "Exception occurs in getting event logs - ", e);
                return false;
            }
            foreach (EventLog e in eventLogFileList) {
                try {
                    tempLogList.Add(e.Log);
                }
                catch (Exception ex) {
                    CmonLogger.stackTraceLog(className, "getEventFileList", "Exception occurs", ex);
                }
                finally {
                    e.Close();
                }
            }

            if (logType.Equals("") || logType.Equals("All")) {
                //Adding all the Logs to the List
                logTypelist.AddRange(tempLogList);
            }
            else {
                String[] eventTypeList = logType.Split(',');
                for (int index = 0; index < eventTypeList.Length; index++) {
                    if (tempLogList.Contains(eventTypeList[index])) {
                        logTypelist.Add(eventTypeList[index]);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Get the events from custome Event log file like Microsoft-Windows-TaskScheduler/Operational"
        /// </summary>
        public String getCustomEventLogs() {
            String actualLogType = "Microsoft-Windows-TaskScheduler/Operational";

            strbuilder.Clear();
            if (!logType.Equals("")) {
                actualLogType = logType;
            }

            DateTime currentTime = DateTime.Now;
            String eventLogsQuery = String.Format("*[System[TimeCreated[@SystemTime >= '{0}']]] and *[System[TimeCreated[@SystemTime <= '{1}']]]", startTime.ToUniversalTime().ToString("o"), currentTime.ToUniversalTime().ToString("o"));

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                CmonLogger.debugLog(className, "getCustomEventLogs", "startTime = " + startTime + " ,endTime = " + currentTime + " ,Log Type = " + actualLogType);
            try {
                EventLogQuery eventLogSession = new EventLogQuery(actualLogType, PathType.LogName, eventLogsQuery);
                if (remoteServer != null && !remoteServer.Equals("")) {
                    eventLogSession.Session = new EventLogSession(remoteServer);
                }
                EventLogReader eventLogReader = new EventLogReader(eventLogSession);
                // Iterate through the events in the Event Log.
                EventRecord eventdetail = eventLogReader.ReadEvent();
                while (eventdetail != null) {
                    String status = eventdetail.LevelDisplayName;
                    String description = eventdetail.FormatDescription();
                    IList<EventProperty> props = eventdetail.Properties;

                    strbuilder.Append(status);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.TimeCreated);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.Id);
                    strbuilder.Append(separator);

                    for (int i = 0; i < props.Count; i++) {
                        if ((props[i].Value != null) && props[i].Value.ToString().StartsWith(@"\")) {
                            strbuilder.Append(props[i].Value.ToString().Replace(@"\", ""));
                            strbuilder.Append(separator);
                            break;
                        }
                    }

                    strbuilder.Append(eventdetail.TaskDisplayName);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.Opcode);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.ActivityId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.ProviderName);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.ProviderId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.UserId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.LogName);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.MachineName);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.ProcessId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.ThreadId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.Keywords);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.UserId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.RelatedActivityId);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.OpcodeDisplayName);
                    strbuilder.Append(separator);
                    strbuilder.Append(eventdetail.RecordId);
                    strbuilder.Append(separator);
                    strbuilder.Append(description);
                    strbuilder.Append(separator);
                    strbuilder.Append(hierarchyPrefix[0]);
                    strbuilder.Append(separator);
                    strbuilder.Append(hierarchyPrefix[1]);
                    strbuilder.Append("\n");

                    eventdetail = eventLogReader.ReadEvent();
                }
            }
            catch (Exception) {
                CmonLogger.errorLog("className", "getCustomEventLogs", "Error while reading the event logs data for Log Type " + logType);
            }
            //Save the current time to start time for next time
            startTime = currentTime;

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                CmonLogger.debugLog("EventLog ", "getCustomEventLogs", "Log Type = " + logType + ", Data = " + strbuilder.ToString());

            return strbuilder.ToString();
        }

        /// <summary>
        /// Get the logs from event viewer.
        /// </summary>
        public String getViewerLogs() {
            strbuilder.Clear();

            Boolean returnStatus = getEventFileList();
            if (returnStatus == false) {
                CmonLogger.errorLog(className, "getViewerLogs", "Status to get event list - " + returnStatus);
                return null;
            }

            DateTime currentTime = DateTime.Now;
            for (int i = 0; i < logTypelist.Count; i++) {
                String eventLogsQuery = String.Format("*[System[TimeCreated[@SystemTime >= '{0}']]] and *[System[TimeCreated[@SystemTime <= '{1}']]]", startTime.ToUniversalTime().ToString("o"), currentTime.ToUniversalTime().ToString("o"));

                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    CmonLogger.debugLog(className, "getViewerLogs", "startTime = " + startTime + " ,endTime = " + currentTime + " ,Log Type = " + logTypelist[i]);
                try {
                    EventLogQuery eventLogSession = new EventLogQuery(logTypelist[i], PathType.LogName, eventLogsQuery);
                    if (remoteServer != null && !remoteServer.Equals("")) {
                        eventLogSession.Session = new EventLogSession(remoteServer);
                    }
                    EventLogReader eventLogReader = new EventLogReader(eventLogSession);
                    // Iterate through the events in the Event Log.
                    EventRecord eventdetail = eventLogReader.ReadEvent();
                    while (eventdetail != null) {
                        String status = eventdetail.LevelDisplayName;
                        String description = eventdetail.FormatDescription();

                        if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            CmonLogger.debugLog(className, "getViewerLogs", "LevelDisplayName : " + status + ", Desc - " + description + ", eventUnhandled - " + eventUnhandled);

                        // if status is Error then check for Unhandled Exception and set it to Unhandled Exception. It will be usefull in setting the Exit status of the file.
                        if (eventUnhandled != null && !eventUnhandled.Equals("") && (status.Equals("Error")) && description.Contains(eventUnhandled)) {
                            status = eventUnhandled;
                        }

                        strbuilder.Append(status);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.TimeCreated);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.ProviderName);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.Id);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.TaskDisplayName);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.ProcessId);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.Keywords);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.UserId);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.OpcodeDisplayName);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.LogName);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.MachineName);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.ThreadId);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.UserId);
                        strbuilder.Append(separator);
                        strbuilder.Append(eventdetail.RelatedActivityId);
                        strbuilder.Append(separator);
                        strbuilder.Append(hierarchyPrefix[0]);
                        strbuilder.Append(separator);
                        strbuilder.Append(hierarchyPrefix[1]);
                        strbuilder.Append("\n");

                        eventdetail = eventLogReader.ReadEvent();
                    }
                }
                catch (Exception) {
                    CmonLogger.errorLog("className", "getViewerLogs", "Error while reading the event logs data for Log Type " + logTypelist.ToString());
                }
            }//End of for loop

            //Save the current time to start time for next time
            startTime = currentTime;

            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                CmonLogger.debugLog("EventLog ", "getViewerLogs", "Total Log = " + logTypelist.Count + ", Data = " + strbuilder.ToString());

            return strbuilder.ToString();
        }
    }
}
