/*
 * Reads EventLogsConfiguration.json from a sys folder next to the assembly's parent directory. It
 * picks the top-level section named by the stats type, ignoring case. From that section it builds
 * an EventLogsConfiguration with the event path, the vector column indexes and one
 * EventLogsMetricMetaData for each Metrics entry. Keys missing from an entry leave that object's
 * defaults in place. Any exception, including a missing file, malformed JSON or a value of the
 * wrong shape, is logged with its stack trace, and the method returns null.
 */
using System;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Reflection;

namespace CyreRa.eventLogs
{
    class EventLogsJsonParser
    {
        private String statstype;
        private EventLogsMetricMetaData metricMetaData;
        private EventLogsConfiguration eventConfig;
        private CmonLogger cmonLogger;
        private String className = "EventLogsJsonParser";

        public EventLogsJsonParser(String statstype, CmonLogger cmonLogger)
        {
            // ToUpper throws if statstype is null. The lookups below ignore case in any event.
            this.statstype = statstype.ToUpper();
            this.cmonLogger = cmonLogger;
        }

        public EventLogsConfiguration parseConfigurationJson()
        {
            // Logged on every call, regardless of debug level.
            cmonLogger.monitorDebugLog(className, MethodBase.GetCurrentMethod().Name, "Method Called. Statstype - " + statstype);
            try
            {
                // GetDirectoryName is applied twice, once to drop the file name and once to go up
                // one folder. For example, C:\cmon\bin\CyreRa.dll gives C:\cmon, and the file read
                // is C:\cmon\sys\EventLogsConfiguration.json.
                String cmonFolder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(EventLogsJsonParser).Assembly.Location));
                String filePath = cmonFolder + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + "EventLogsConfiguration.json";
                // A missing file or invalid JSON throws here, and the parse then ends in the catch
                // block, returning null.
                JObject mssqlJson = JObject.Parse(File.ReadAllText(filePath));
                //Fetch the desired statsinfo
                if (statstype != null && mssqlJson.GetValue(statstype, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // Created only when the section exists. On a fresh parser with no matching
                    // section, eventConfig stays null, the toString call further down throws, and
                    // the catch block returns null.
                    eventConfig = new EventLogsConfiguration();
                    // The cast throws if the section is not a JSON object, and the whole parse
                    // then returns null.
                    JObject statsInfo = (JObject)mssqlJson.GetValue(statstype, StringComparison.CurrentCultureIgnoreCase);
                    //Set event path
                    if (statsInfo.GetValue("EventPath", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        eventConfig.setEventPath(statsInfo.GetValue("EventPath", StringComparison.CurrentCultureIgnoreCase).ToString());
                    }
                    if (statsInfo.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        cmonLogger.monitorDebugLog(className, MethodBase.GetCurrentMethod().Name, "Parsing the vector list.");
                        JArray vectorArray = (JArray)statsInfo.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);
                        //For each vector name column id
                        for (int i = 0; i < vectorArray.Count; i++)
                        {
                            // Each array element must convert to an int. A non-numeric entry
                            // throws and makes the whole parse return null.
                            eventConfig.addVectorNameIndex(Convert.ToInt32(vectorArray[i]));
                        }
                    }

                    if (statsInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
                    {
                        cmonLogger.monitorDebugLog(className, MethodBase.GetCurrentMethod().Name, "Parsing Metrics.");
                        JArray metricsArray = (JArray)statsInfo.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase);
                        //For each metrics entry in the statstype
                        for (int i = 0; i < metricsArray.Count; i++)
                        {
                            // Remains -1 when the entry has no DestinationID.
                            int destinaitonID = -1;
                            JObject metricInfo = (JObject)metricsArray[i];
                            //Read destination id and create a metric meta data object
                            if (metricInfo.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                destinaitonID = Convert.ToInt32(metricInfo.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase));
                            }
                            // A new object for each entry, so every list element is distinct even
                            // though the field is reused.
                            metricMetaData = new EventLogsMetricMetaData(destinaitonID);

                            //Read from
                            if (metricInfo.GetValue("FetchFrom", StringComparison.CurrentCultureIgnoreCase) != null)
                                metricMetaData.setFetchFrom(metricInfo.GetValue("FetchFrom", StringComparison.CurrentCultureIgnoreCase).ToString());
                            // Convert.ToBoolean on the token. When the key is absent,
                            // publishMetric keeps its default of true.
                            if (metricInfo.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase) != null)
                                metricMetaData.setPublishMetric(Convert.ToBoolean(metricInfo.GetValue("PublishMetric", StringComparison.CurrentCultureIgnoreCase)));
                            if (metricInfo.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                metricMetaData.setAlternateValue(metricInfo.GetValue("AlternateValue", StringComparison.CurrentCultureIgnoreCase).ToString());
                            if (metricInfo.GetValue("ResetValue", StringComparison.CurrentCultureIgnoreCase) != null)
                                metricMetaData.setResetValue(Convert.ToBoolean(metricInfo.GetValue("ResetValue", StringComparison.CurrentCultureIgnoreCase)));
                            if (metricInfo.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JArray replaceByArr = (JArray)metricInfo.GetValue("ReplaceBy", StringComparison.CurrentCultureIgnoreCase);
                                // Every element is appended in array order, building up the
                                // metric's replacement list.
                                for (int j = 0; j < replaceByArr.Count; j++)
                                {
                                    metricMetaData.setReplaceBy(replaceByArr[j].ToString());
                                }
                            }

                            if (metricInfo.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
                                metricMetaData.setDesciption(metricInfo.GetValue("Description", StringComparison.CurrentCultureIgnoreCase).ToString());

                            cmonLogger.monitorDebugLog(className, MethodBase.GetCurrentMethod().Name, "Metric Information - " + metricMetaData.toString());
                            // Entries are added in the same order as the JSON Metrics array.
                            eventConfig.AddMetricMetaData(metricMetaData);
                        }
                    }
                }
                // Reached only after a successful parse. When eventConfig is null, this call
                // throws into the catch below.
                cmonLogger.monitorDebugLog(className, "parseMSSqlConfigJson", "EventLogCofiguration data - " + eventConfig.toString());
                return eventConfig;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "parseMSSqlConfigJson", "Error in parsing the json configuration file - ", e);
                return null;
            }
        }

    }
}
