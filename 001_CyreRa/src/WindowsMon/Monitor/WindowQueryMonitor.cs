/*
 * Polls peripheral devices through WMI queries on a dedicated thread and streams lines of device
 * data to the server. startMonitorThread starts a thread that holds a lock on the monitor and
 * loops without end: it runs sendOutput, then sleeps for the configured interval. Each pass calls
 * getPerfCounter for every category, which reads the polled machine's clock, runs the category
 * query, filters devices by regex, gives each new device a fixed vector ID and formats one output
 * line per device. For non-report monitors, sendOutput then adds NaN lines for known vectors
 * missing this pass and a DELETE_VECTOR line for vectors missing too long. vectorNameIDMap,
 * occuranceVecMap and vecSeqNum persist across passes, while currVecMap and dataBuilder are
 * rebuilt each pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using CyreRa.common;

namespace CyreRa.monitor
{
    /// <summary>
    /// This is monitor class for monitor peripheral devices via wmi query...
    /// </summary>

    public class WindowQueryMonitor : Generic_monitor
    {
        // Variables declaration...
        private StringBuilder                        dataBuilder          = new StringBuilder();
        /// <summary>
        /// Per vector ID, counts consecutive passes in which a known vector was missing. sendOutput
        /// sets the count to 0 whenever the vector is present and deletes the vector once the count
        /// exceeds the configured persist count.
        /// </summary>
        private ConcurrentDictionary<string, int>    occuranceVecMap      = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Inner keys are the raw WMI vector names before any cleaning. Entries live across passes
        /// until sendOutput deletes the vector.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, VectorInfo>> vectorNameIDMap = new ConcurrentDictionary<string, ConcurrentDictionary<string, VectorInfo>>(); // category -> vector name -> vector
        /// <summary>
        /// Maps a category name to the vector IDs seen in the current pass. sendOutput creates it
        /// lazily and empties it at the end of each pass, so getPerfCounter can add each category
        /// again in the next pass.
        /// </summary>
        private Dictionary<string, List<string>>     currVecMap;
        /// <summary>
        /// Embedded in each new vector ID and shared by all categories. It is never reset, so a
        /// device deleted and later seen again receives an ID with a new number.
        /// </summary>
        private int                                  vecSeqNum;
        /// <summary>
        /// Timestamp from the last clock read, in yyyy-MM-dd HH:mm:ss form, written into report
        /// lines.
        /// </summary>
        private string                               serverDateTime = "";
        private Dictionary<string, WindowCategoryProperty> categoryGraphMap;

        /// ------------------------------------------------------------------------------------      
        /// <Description>
        /// This constructor is used to initialize variables of the monitor...
        /// </Description>
        // ----------------------------------------------------------------------------------        
        public WindowQueryMonitor(MonParameters monParameters, WindowMonArgs windowMonArgs, Dictionary<string, WindowCategoryProperty> categoryGraphMap, MonitorDataContainer dataContainer)
        {
            ce                            = "WindowQueryMonitor";
            this.windowMonArgs            = windowMonArgs;
            this.categoryGraphMap         = categoryGraphMap;
            this.monParameters            = monParameters;
            this.dataContainer            = dataContainer;

            // Debug level is fixed at construction, so later changes to the arguments do not alter
            // how much this monitor logs.
            debugLevel                    = windowMonArgs.getDebugLevel();

            // The socket and its stream are taken only when the parameters carry a client socket;
            // otherwise this constructor leaves them unassigned.
            if (monParameters.getClientSocket() != null)
            {
                socket                    = monParameters.getClientSocket();
                stream                    = socket.GetStream();
            }

            strTestRun                    = monParameters.getTestRun();


            // Log namespace joins the test run and partition ID: for example, test run 1234 with
            // partition 2 gives "1234_2" and the log file name "TR1234".
            string tempNs                 = strTestRun + "_" + monParameters.getMonPartitionID().ToString();
            string logFileName            = "TR" + strTestRun;

            // Create object of Cmonlogger...
            cmonLogger                    = new CmonLogger(tempNs, logFileName);

        } // End of WindowQueryMonitor...

        // ------------------------------------------------------------------------------------      
        // <Description>
        // Private Method -> set vector ID with Vector Name...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private void setVectorIDWithName(string vecName, VectorInfo vecInfo, WindowCategoryProperty windowCategoryProp)
        {
            try
            {
                // actualVectorName keeps the raw name as the map key, so getPerfCounter's lookups
                // use the unmodified WMI value while vecName is reshaped for the ID.
                string actualVectorName       = vecName;
                string vecID                  = "";

                // Outbound monitors start the ID with their monitor ID and a colon; inbound IDs
                // start directly with the sequence number.
                if (!windowMonArgs.getIsInBound())
                {
                    vecID                     = windowMonArgs.getMonID() + ":";
                }

                //In monitor name removing Whitespace char and replace by "_"
                vecName                       = vecName.Trim().Replace(" ", "_");

                //Prefix code added to support multi device...
                string deviceTypePrefix       = windowCategoryProp.getPrefix();
                // The category prefix is added after spaces became underscores, so spaces inside
                // the prefix survive, but the prefix is still subject to token replacement below.
                if (deviceTypePrefix != null && !deviceTypePrefix.Equals(""))
                {
                    vecName                   = deviceTypePrefix + vecName;
                }

                // Replace token...
                string tokens                 = windowCategoryProp.getReplaceToken();
                if (tokens != null && !tokens.Equals(""))
                {
                    // Each character of the token string is handled on its own: a comma or colon
                    // becomes an underscore and any other character is deleted. For example,
                    // tokens "(,)" turn "HP(A,B)" into "HPA_B", which keeps colons, the ID field
                    // separator, out of the name.
                    char[] tokenArr           = tokens.ToCharArray();
                    for (int cnt = 0; cnt < tokenArr.Length; cnt++)
                    {
                        if (tokenArr[cnt] == ',' || tokenArr[cnt] == ':')
                        {
                            vecName           = vecName.Replace(tokenArr[cnt], '_');
                        }
                        else
                        {
                            vecName           = vecName.Replace(tokenArr[cnt].ToString(), "");
                        }
                    }
                }

                // for report type and QUERY NPR
                string subVector              = "";
                // A hierarchy level is inserted only for non-report monitors with a version set.
                // It is the hierarchy prefix when polling a remote server, or the monitor's own
                // vector name otherwise, followed by the vector separator.
                if (!windowMonArgs.getMonitorType().Equals("report", StringComparison.CurrentCultureIgnoreCase) && windowMonArgs.getVersion() != null)
                {
                    if (windowMonArgs.getRemoteServer() != null)
                    {
                        subVector             = windowMonArgs.getHierarchyPrefix() + monParameters.getMonVectorSeperator();
                    }
                    else
                    {
                        subVector             = monParameters.getVectorName() + monParameters.getMonVectorSeperator();
                    }
                }

                // Worked ID: outbound monitor ID 7, sequence 3, no sub-vector, category "Printer
                // Device" and cleaned name "HP_Laser" give "7:3:Printer_Device", then the vector
                // separator, then "HP_Laser|". The trailing pipe lets callers append a value or
                // NaN directly.
                vecID                         = vecID + vecSeqNum + ":" + subVector + windowCategoryProp.getCategoryName().Replace(" ", "_") + monParameters.getMonVectorSeperator() + vecName + "|";
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "setVectorIDWithName", "VectorName = " + vecID);
                }

                // The ID is set on the caller's VectorInfo before the insert, so getPerfCounter
                // can read it from the same object. The sequence number advances only if nothing
                // above threw.
                vecInfo.setVectIDName(vecID);
                getVectorNameIDMap(windowCategoryProp).TryAdd(actualVectorName, vecInfo);
                vecSeqNum++;
            }
            catch (Exception ex)
            {
                // On an exception the vector is not stored and vecSeqNum is unchanged, so the next
                // pass treats the device as new and tries again.
                cmonLogger.monitorStackTraceLog(ce, "setVectorIDWithName", "Error in create vector Name = " + vecName + ", for query = " + windowCategoryProp.getWmiQuery(), ex);
            }
        } // End setVectorIDWithName Method...

        // The known vectors of a category
        private ConcurrentDictionary<string, VectorInfo> getVectorNameIDMap(WindowCategoryProperty windowCategoryProp)
        {
            // GetOrAdd creates a category's map on first use, so callers never receive null.
            return vectorNameIDMap.GetOrAdd(windowCategoryProp.getCategoryName(), categoryName => new ConcurrentDictionary<string, VectorInfo>());
        }
        
        // ------------------------------------------------------------------------------------      
        // <Description>
        // This method is used to get performance counter data...
        // </Description>
        // ----------------------------------------------------------------------------------        
        public string getPerfCounter(WindowCategoryProperty windowCategoryProp)
        {
            try
            {
                // dataBuilder is shared across categories and cleared here, so the returned string
                // is the only copy of this category's output once the next call starts.
                dataBuilder.Clear();
                // Collects IDs of devices output in this pass; it is stored in currVecMap for
                // sendOutput's missing-vector check.
                List<string> vecSameIntervalList = new List<string>();

                string wmiQuery = windowCategoryProp.getWmiQuery();
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "getPerfCounter", "Query = " + wmiQuery);
                }

                ManagementObjectSearcher mgmtObjSearcher = null;
                ManagementObjectSearcher mgmtObjSearcherForTime = null;

                // A version together with a remote server means polling that machine's root\cimv2
                // namespace: server "srv1" gives \\srv1\root\cimv2. Otherwise both queries use the
                // local default scope. The clock query shares the data query's scope, so
                // timestamps come from the polled machine.
                if (windowMonArgs.getVersion() != null && windowMonArgs.getRemoteServer() != null)
                {
                    String remoteServerName             = "\\\\" + windowMonArgs.getRemoteServer() + "\\root\\cimv2";

                    mgmtObjSearcher                     = new ManagementObjectSearcher(remoteServerName, wmiQuery);
                    mgmtObjSearcherForTime              = new ManagementObjectSearcher(remoteServerName, "select * from Win32_LocalTime");
                }
                else
                {
                    mgmtObjSearcher                     = new ManagementObjectSearcher(wmiQuery);
                    mgmtObjSearcherForTime              = new ManagementObjectSearcher("select * from Win32_LocalTime");
                }

                try
                {
                    // Getting system time...
                    if (mgmtObjSearcherForTime != null && mgmtObjSearcherForTime.Get().Count > 0)
                    {
                        // Zero-pads month, day, hour, minute and second to two digits, so Month 3
                        // becomes "03" and Minute 5 becomes "05", producing yyyy-MM-dd HH:mm:ss
                        // from Win32_LocalTime.
                        StringBuilder dtStr = new StringBuilder();

                        foreach (ManagementObject dateTimeObj in mgmtObjSearcherForTime.Get())
                        {
                            dtStr.Append(dateTimeObj["Year"]).Append("-");

                            if (dateTimeObj["Month"].ToString().Length == 1)
                            {
                                dtStr.Append("0").Append(dateTimeObj["Month"]).Append("-");
                            }
                            else
                            {
                                dtStr.Append(dateTimeObj["Month"]).Append("-");
                            }

                            if (dateTimeObj["Day"].ToString().Length == 1)
                            {
                                dtStr.Append("0").Append(dateTimeObj["Day"]);
                            }
                            else
                            {
                                dtStr.Append(dateTimeObj["Day"]);
                            }

                            dtStr.Append(" ");

                            if (dateTimeObj["Hour"].ToString().Length == 1)
                            {
                                dtStr.Append("0").Append(dateTimeObj["Hour"]).Append(":");
                            }
                            else
                            {
                                dtStr.Append(dateTimeObj["Hour"]).Append(":");
                            }

                            if (dateTimeObj["Minute"].ToString().Length == 1)
                            {
                                dtStr.Append("0").Append(dateTimeObj["Minute"]).Append(":");
                            }
                            else
                            {
                                dtStr.Append(dateTimeObj["Minute"]).Append(":");
                            }

                            if (dateTimeObj["Second"].ToString().Length == 1)
                            {
                                dtStr.Append("0").Append(dateTimeObj["Second"]);
                            }
                            else
                            {
                                dtStr.Append(dateTimeObj["Second"]);
                            }
                        }

                        if (dtStr != null && dtStr.Length > 0)
                        {
                            serverDateTime = dtStr.ToString();
                        }
                    }
                    else
                    {
                        // An empty clock result, or any exception while reading it, falls back to
                        // this process's local clock in the same format.
                        serverDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(ce, "getPerfCounter", "Error in getting date time from wmic so, getting value using DateTime.Now, Exception - " + e);
                    serverDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                // A query with no results returns null. sendOutput then skips the category, so its
                // missing-vector counts do not advance that pass.
                if (mgmtObjSearcher != null && mgmtObjSearcher.Get().Count > 0)
                {
                    // Starts loop for each avaliable device...
                    foreach (ManagementObject device in mgmtObjSearcher.Get())
                    {
                        // With a device filter, a device is kept only if its match-key property
                        // exists and at least one filter matches it as a case-insensitive regex.
                        // The match can occur anywhere in the value unless the pattern is
                        // anchored.
                        if (windowCategoryProp.getDeviceFilter() != null)
                        {
                            bool isDevMatched                      = false;
                            string matchedKey                      = windowCategoryProp.getMatchKey();

                            if (device.GetPropertyValue(matchedKey) == null)
                            {
                                continue;
                            }

                            foreach (string devFilter in windowCategoryProp.getDeviceFilter())
                            {
                                if (Regex.Match(device.GetPropertyValue(matchedKey).ToString(), devFilter, RegexOptions.IgnoreCase).Success)
                                {
                                    isDevMatched           = true;
                                    break;
                                }
                            }

                            if (!isDevMatched)
                            {
                                continue;
                            }
                        }    

                        string[] vectKayInQuery            = windowCategoryProp.getVectorKeyInQuery();
                        // A null vector name skips the device entirely, so it is neither output
                        // nor recorded as present in this pass.
                        string vectName                    = getVectorName(device, vectKayInQuery);

                        if(vectName == null)
                        {
                            cmonLogger.monitorErrorLog(ce, "getPerfCounter", "vector name got null. So continue...");
                            continue;
                        }

                        VectorInfo vecNameAndID            = null;

                        // Construct vector name...
                        if (!getVectorNameIDMap(windowCategoryProp).TryGetValue(vectName,out vecNameAndID))                        
                        {
                            // First sighting of this raw name in the category, so a vector ID is
                            // created and registered. That ID then stays fixed across passes until
                            // the vector is deleted.
                            vecNameAndID                   = new VectorInfo();
                            vecNameAndID.setVectName(vectName);
                            setVectorIDWithName(vectName, vecNameAndID, windowCategoryProp);
                        }

                        // Create device vector list it will used to check its present in document...
                        vecSameIntervalList.Add(vecNameAndID.getVectIDName());

                        // Report monitors emit a status-and-attributes line per device instead of
                        // graph values.
                        if (windowMonArgs.getMonitorType().Equals("report", StringComparison.CurrentCultureIgnoreCase))
                        {
                            WindowCategoryProperty.GraphProperty statusGraphProp          = null;
                            WindowCategoryProperty.GraphProperty reportGraphProp          = null;

                            // The scan keeps the last report-mode graph as the report graph and
                            // the last non-report graph whose type is "true" as the status graph.
                            // A device is skipped with an error unless both are found.
                            for (int i = 0; i < windowCategoryProp.getGraphList().Count; i++)
                            {
                                WindowCategoryProperty.GraphProperty graphpro             = windowCategoryProp.getGraphList().ElementAt<WindowCategoryProperty.GraphProperty>(i);
                                if (graphpro.getMode().Equals("report", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    reportGraphProp                                       = graphpro;
                                }
                                else if(graphpro.getGraphType() != null && graphpro.getGraphType().Equals("true", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    statusGraphProp                                       = graphpro;
                                }                                
                            }

                            if (statusGraphProp == null || reportGraphProp == null)
                            {
                            cmonLogger.monitorErrorLog(ce, "getPerfCounter", "(status graph or report graph) is missing, in category = " + windowCategoryProp.getCategoryName());
                            continue;
                            }

                            string name                                                = statusGraphProp.getGraphName();                            
                            string status                                              = getMonitorData(device, statusGraphProp, name);   
                                                    
                            // A device line is written when the monitor reports every device or
                            // when the device's mapped status is "0"; otherwise the device appears
                            // only in the present-ID list.
                            if(windowMonArgs.getDeviceReportLevel() || status.Equals("0"))
                            {
                            string vectorString                                          = vecNameAndID.getVectIDName();
                            // Strips the leading ID fields. For the outbound ID "7:3:X|", the
                            // search starts after the first colon, finds the second colon at index
                            // 3 and removes "7:3:", leaving "X|". The inbound ID "3:X|" loses just
                            // "3:".
                            string tempVector                                            = vectorString.Remove(0, vectorString.IndexOf(":", windowMonArgs.getIsInBound() ? 0 : vectorString.IndexOf(":") + 1) + 1);
                            if (!windowMonArgs.getIsInBound())
                            {
                                dataBuilder.Append(windowMonArgs.getMonID()              + ":");
                            }

                            // keyValue format labels each field; the other format is positional.
                            // DeviceName needs no pipe of its own because tempVector still ends
                            // with the ID's pipe.
                            if (windowMonArgs.getDeviceReportType().Equals("keyValue", StringComparison.CurrentCultureIgnoreCase))
                            {
                                dataBuilder.Append("DeviceType:"             + windowCategoryProp.getCategoryName()        + "|");
                                dataBuilder.Append("DeviceName:"             + tempVector);
                                dataBuilder.Append("Timestamp:"              + serverDateTime                              + "|");
                                dataBuilder.Append("Status:"                 + status                                      + "|");
                            }
                            else
                            {
                                dataBuilder.Append(windowCategoryProp.getCategoryName()        + "|");
                                dataBuilder.Append(tempVector);
                                dataBuilder.Append(serverDateTime                              + "|");
                                dataBuilder.Append(status                                      + "|");
                            }

                            string reportGraph                                       = reportGraphProp.getGraphName();
                            // getReportData appends each attribute followed by the report
                            // separator. The Remove drops that last separator, assuming it is one
                            // character long.
                            getReportData(device, reportGraph, ref dataBuilder, windowMonArgs);
                            dataBuilder.Remove(dataBuilder.Length - 1, 1);

                            // for query + NPR type
                            if (windowMonArgs.getVersion() != null)
                            {
                                // Versioned monitors append the tier: the hierarchy prefix when
                                // polling remotely, or the monitor's vector name otherwise,
                                // labelled TierServer in keyValue format.
                                if (windowMonArgs.getDeviceReportType().Equals("keyValue", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (windowMonArgs.getRemoteServer() != null)
                                    {
                                        dataBuilder.Append("|TierServer:" + windowMonArgs.getHierarchyPrefix());
                                    }
                                    else
                                    {
                                        dataBuilder.Append("|TierServer:" + monParameters.getVectorName());
                                    }
                                }
                                else
                                {
                                    if (windowMonArgs.getRemoteServer() != null)
                                    {
                                        dataBuilder.Append("|" + windowMonArgs.getHierarchyPrefix());
                                    }
                                    else
                                    {
                                        dataBuilder.Append("|" + monParameters.getVectorName());
                                    }
                                }
                            }

                            dataBuilder.Append("\n");
                            }
                        }
                        else
                        {
                            // A non-report line is the vector ID, whose pipe ends the name,
                            // followed by each non-report graph value. The values are joined by
                            // monDataseparator, and the trailing separator is removed afterwards.
                            dataBuilder.Append(vecNameAndID.getVectIDName());

                            // Loop all graphs per device...
                            for (int i = 0; i < windowCategoryProp.getGraphList().Count; i++)
                            {
                                WindowCategoryProperty.GraphProperty graphObj    = windowCategoryProp.getGraphList().ElementAt<WindowCategoryProperty.GraphProperty>(i);
                                string graphName                                 = graphObj.getGraphName();
                                // Report-mode graphs hold attribute lists meant for report lines,
                                // so they are left out of plain value lines.
                                if (!graphObj.getMode().Equals("report", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    string value                                 = getMonitorData(device, graphObj, graphName);
                                    dataBuilder.Append(value);
                                    dataBuilder.Append(WindowClassMapping.monDataseparator);
                                }
                            }  
                            dataBuilder.Remove(dataBuilder.Length - 1, 1);
                            dataBuilder.Append("\n");
                        }
                    }// Loop End here...
                    
                    // Keep current vector list of this category...
                    currVecMap.Add(windowCategoryProp.getCategoryName(), vecSameIntervalList);
                    // Because the Add runs before this return, any non-null result guarantees
                    // currVecMap holds this category, which sendOutput indexes without checking.
                    return dataBuilder.ToString();
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, "getPerfCounter", "No device have found with query = " + wmiQuery);
                    return null;
                }
            }
            catch(Exception exp)
            {
                cmonLogger.monitorStackTraceLog(ce, "getPerfCounter", "Exception in execute query = " + windowCategoryProp.getWmiQuery(), exp);
                // Any exception, including a failed WMI connection or query, returns null, which
                // sendOutput treats the same as having no data.
                return null;
            }

        } // End getPerfCounter Method.....

        // ------------------------------------------------------------------------------------      
        // <Description>
        // This method is used to get vector name...
        // </Description>
        // ----------------------------------------------------------------------------------   

        private string getVectorName(ManagementObject device, string[] vectorName)
        {
            // Joins the listed properties' values with WindowClassMapping.vectorSeparator:
            // properties Name and Port with values "HP" and "USB1" give "HP", the separator, then
            // "USB1". An empty property list leaves the result null, so the caller skips the
            // device.
            string vecrotrName      = null;
            try
            {
                for(int i = 0; i < vectorName.Length; i++)
                {
                    string vec      = Convert.ToString(device.GetPropertyValue(vectorName[i]));
                    if(vec == null)
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "getVectorName", "Vector is missing, So return null.");
                        }

                        return null;
                    }

                    if (i == 0)
                    {
                        vecrotrName += vec;
                    }
                    else
                    {
                        vecrotrName = vecrotrName + WindowClassMapping.vectorSeparator + vec;
                    }

                }

                return vecrotrName;
            }
            catch(Exception ete)
            {
                // An unknown property name makes GetPropertyValue throw, which ends here with
                // null, so the device is skipped.
                cmonLogger.monitorStackTraceLog(ce, "getVectorName", "Exception occurs to get vector Name - ", ete);
                return null;
            }
        }

        // ------------------------------------------------------------------------------------      
	    // <Description>
        // This method is used to get monitor data...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private string getMonitorData(ManagementObject device, WindowCategoryProperty.GraphProperty graphProObj, string graphName)
        {

            // Starts as an empty string, so an absent or unreadable property passes "" into the
            // code mapping or integer conversion below.
            string strFinalValue = "";
            try
            {
                // Get Value of Graph Attributes Form whole Device instance 
                try
                {
                    if (device.GetPropertyValue(graphName) != null)
                    {
                        strFinalValue = device.GetPropertyValue(graphName).ToString();
                    }
                }
                catch (Exception expn)
                {
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorErrorLog(ce, "getMonitorData", "Getting exception to extract value from graph (" + graphName + "). Exception = " + expn);
                    }
                }

            
                // Status codes are "raw:mapped" strings compared exactly with the fetched text,
                // and a "default:x" entry supplies the fallback. With codes 3:0, 7:1 and
                // default:2, fetched "7" gives "1" and fetched "5" gives "2"; without a default
                // entry, "5" gives "NaN".
                if (graphProObj.getStatusCode() != null)
                {
                    // Extract defaut code value and match with fatched value...
                    string defaultMatchCode = "NaN";
                    bool isMatched = false;
                    for (int i = 0; i < graphProObj.getStatusCode().Length; i++)
                    {
                        string[] statusCodeSplit = graphProObj.getStatusCode()[i].Split(':');
                        if (statusCodeSplit.Length > 1 && statusCodeSplit[0].Equals(strFinalValue))
                        {
                            isMatched = true;
                            strFinalValue = statusCodeSplit[1];
                            break;
                        }
                        else if (statusCodeSplit[0].Equals("default", StringComparison.CurrentCultureIgnoreCase))
                        {
                            defaultMatchCode = statusCodeSplit[1];
                        }
                    } // End status code count loop...

                    if (!isMatched)
                    {
                        strFinalValue = defaultMatchCode;
                        cmonLogger.monitorInfoLog(ce, "getMonitorData", "Setting default value (" + strFinalValue + ") for graph = " + graphName);
                    }

                }
                else
                {
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "getMonitorData", "Code Attribute is not defined in PerfCounter.xml file for graph = " + graphName + ", So sending direct fetched value = " + strFinalValue);
                    }


                    // Convert value to integer...
                    try
                    {
                        // Without codes, the value must parse as a whole Int64: "42" stays "42",
                        // while "" and "12.5" raise FormatException and become "NaN". An
                        // out-of-range number raises OverflowException, which the outer catch
                        // logs, and the raw fetched string is returned.
                        strFinalValue = Convert.ToInt64(strFinalValue).ToString();
                    }
                    catch (FormatException)
                    {
                        strFinalValue = "NaN";
                    }
                }

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "getMonitorData", "Graph = " + graphName + ", Value = " + strFinalValue);
                }

            }
            catch (Exception err)
            {
                cmonLogger.monitorStackTraceLog(ce, "getMonitorData", "Exception occurs - ", err);
            }

            return strFinalValue;
        } // End getMonitorData Method.....

        // ------------------------------------------------------------------------------------      
        // <Description>
        // This method is used to get report data...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private void getReportData(ManagementObject device, string graphs, ref StringBuilder dataBuilder, WindowMonArgs windowMonArgs)
        {
            try
            {
                // graphs is a comma-separated list of WMI property names. Each value is appended
                // in list order as name:value in keyValue format or as a bare value, then followed
                // by monDataReportseparator.
                string[] monAttributeList = graphs.Split(',');

                // Get Value of Graph Attributes Form whole Device instance
                foreach (string graphName in monAttributeList)
                {
                    string strFinalValue = "";
                    try
                    {
                        strFinalValue = device.GetPropertyValue(graphName).ToString();
                    }
                    catch (Exception)
                    {
                        cmonLogger.monitorErrorLog(ce, "getReportData", "Unable to get value from Graph = " + graphName);
                        // A missing property, or a null value whose ToString throws, becomes "-",
                        // so every listed field still occupies its position in the line.
                        strFinalValue = "-";
                    }

                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "getReportData", "Graph = " + graphName + ", Value = " + strFinalValue);
                    }
                    
                    if (windowMonArgs.getDeviceReportType().Equals("keyValue", StringComparison.CurrentCultureIgnoreCase))
                    {
                        dataBuilder.Append(graphName + ":" + strFinalValue);
                    }
                    else
                    {
                        dataBuilder.Append(strFinalValue);
                    }

                    dataBuilder.Append(WindowClassMapping.monDataReportseparator);
                }
            }
            catch (Exception err)
            {
                cmonLogger.monitorStackTraceLog(ce, "getReportData", "Exception occurs - ", err);
            }

        } // End getReportData Method...

        // ------------------------------------------------------------------------------------      
        /// <Description>
        /// Public Method - This method is used to start monitoring...
        /// </Description>
        // ----------------------------------------------------------------------------------        
        public override void startMonitorThread()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "startMonitorThread", "Method Called.");
            }

            // run thread method...
            runQueryMonThread();
        }

        // ------------------------------------------------------------------------------------      
        // <Description>
        // private Method - This method is used to call run thread for query based monitor...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private void runQueryMonThread()
        {
            // Create thread object for query monitor...
            monitorThread             = new System.Threading.Thread(run);

            // Each call creates and starts a new thread running run. IsBackground keeps its
            // default of false, so this thread keeps the process alive.
            monitorThread.Name        = "WindowQueryMonitor- " + windowMonArgs.getProgramName();
            
            // Start Thread object...
            monitorThread.Start();
            cmonLogger.monitorInfoLog(ce, "runQueryMonThread", "WindowQueryMonitor Thread started!");
        } // End runQueryMonThread Method...

        // ------------------------------------------------------------------------------------      
        // <Description>
        // This method is used to send data to Server...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private void sendOutput()
        {
            try
            {
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorInfoLog(ce, "sendOutput", "Total Device(s) defined in PerfCounter.xml file = " + categoryGraphMap.Values.Count);
                }

                // Created on the first pass; getPerfCounter adds to it during the loop below, so
                // it must exist before that loop.
                if (currVecMap == null)
                {
                    currVecMap = new Dictionary<string, List<string>>();
                }

                // Categories run one after another, and each one's output is sent before the next
                // query starts.
                foreach (WindowCategoryProperty windowCategoryProp in categoryGraphMap.Values)
                {
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "sendOutput", "Going to execute [Query = " + windowCategoryProp.getWmiQuery() + "] for Category = " + windowCategoryProp.getCategoryName());
                    }

                    string monData = getPerfCounter(windowCategoryProp);
                    if (monData == null)
                    {
                        // A category with no data sends nothing and skips the missing-vector
                        // bookkeeping for this pass.
                        cmonLogger.monitorErrorLog(ce, "sendOutput", "No data is available for query = " + windowCategoryProp.getWmiQuery());
                        continue;
                    }

                    // Don't code DELETE_VECTOR for report type...
                    if (!windowMonArgs.getMonitorType().Equals("report", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Here we are sending non exist Vector, it means Vector is not following so graph value set to "NaN"...
                        StringBuilder deleteVector  = new StringBuilder();

                        // Check each known vector against current vectors...
                        foreach (VectorInfo vecInfo in getVectorNameIDMap(windowCategoryProp).Values)
                        {
                            // Checks every vector ever registered for this category against the
                            // IDs output in this pass.
                            string key              = vecInfo.getVectIDName();

                            // Compare in previous vector list with current...
                            if (!currVecMap[windowCategoryProp.getCategoryName()].Contains(key))
                            {
                                // The key already ends with a pipe, so the missing vector's line
                                // reads as its full ID followed by NaN.
                                monData             = monData + key + "NaN\n";
                                // Present vectors have their count reset to 0, so a vector's first
                                // miss normally raises it to 1; a vector never recorded as present
                                // starts at 0. For example, with a persist count of 2, consecutive
                                // misses give 1, 2 and 3, and the third miss queues deletion while
                                // still emitting NaN.
                                if (!occuranceVecMap.ContainsKey(key))
                                {
                                    occuranceVecMap.TryAdd(key, 0);
                                }
                                else
                                {
                                    occuranceVecMap[key]    = occuranceVecMap[key] + 1;

                                    //if vector occurrence count is greater than configured occurrence count then delete vector...
                                    if(occuranceVecMap[key] > windowMonArgs.getMaxVectorPersistCount())
                                    {
                                        // For outbound monitors the monitor ID and its colon are
                                        // stripped, and the pipe becomes a space. The key "7:3:X|"
                                        // therefore becomes "3:X ", so several deletions join into
                                        // one space-separated list.
                                        deleteVector.Append(key.Substring(windowMonArgs.getIsInBound() ? 0 : key.IndexOf(":") + 1).Replace("|", " "));

                                        // Remove entry of vector...
                                        int occuranceInt;
                                        occuranceVecMap.TryRemove(key, out occuranceInt);

                                        VectorInfo vInfo;
                                        // Removal is by raw name, so if the device appears again
                                        // it gets a new ID with a new sequence number.
                                        getVectorNameIDMap(windowCategoryProp).TryRemove(vecInfo.getVectName(), out vInfo);
                                    }
                                }
                            }
                            else
                            {
                                // device id is present in document, so reset its occurance count...
                                occuranceVecMap[key] = 0;
                            }

                        } // loop end              

                        if (deleteVector.Length > 0)
                        {
                            // One DELETE_VECTOR line per category pass, prefixed with the monitor
                            // ID for outbound monitors and placed after the data and NaN lines.
                            monData             = monData + (windowMonArgs.getIsInBound() ? "" : windowMonArgs.getMonID() + ":") + "DELETE_VECTOR|" + deleteVector.ToString() + "\n";
                            cmonLogger.monitorInfoLog(ce, "sendOutput", "[Query = " + windowCategoryProp.getWmiQuery() + "] Delete Vector Message = DELETE_VECTOR|" + deleteVector.ToString());
                        }

                        deleteVector            = null;

                    }// End delete vector code

                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "sendOutput", "[Query = " + windowCategoryProp.getWmiQuery() + "] Data = \n" + monData);
                    }

                    // send data...
                    sendData(monData);
                } // End category...

                // Clear current vector list map...
                currVecMap.Clear();

            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "sendOutput", "Exception occurs to send Data.", e);
                // Any exception, including from sendData, ends the pass before currVecMap is
                // cleared and calls closeMonitor.
                closeMonitor();
            }
        } // End sendOutput Method...
        
        // ------------------------------------------------------------------------------------      
        // <Description>
        // This implements wmi monitor thread ...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private void run()
        {
            // The loop never exits, so this lock on the monitor instance is held for the thread's
            // whole life, and other code locking the same instance waits while it runs.
            lock (this)
            {
                // Each pass queries every category and only then sleeps for getInterval(), so a
                // slow pass pushes back the next one.
                cmonLogger.monitorInfoLog(ce, "run", "method called.");

                // Infinite while loop start here...
                while (true)
                {
                    // send query output...
                    sendOutput();

                    // thread will sleep...
                    System.Threading.Thread.Sleep(windowMonArgs.getInterval());

                } // Infinite while loop end here...
            }// End Synchronized block...
        } // End run Method...

        // ------------------------------------------------------------------------------------      
        // <Description>
        // private class to maintain vector...
        // </Description>
        // ----------------------------------------------------------------------------------        
        private class VectorInfo
        {
            /// <summary>
            /// vectIDName is the full formatted ID sent to the server. vecName is the raw WMI name
            /// used as the map key, which sendOutput needs in order to remove the entry on
            /// deletion.
            /// </summary>
            private string vectIDName;
            private string vecName;

            public void setVectIDName(string vectID)
            {
                this.vectIDName = vectID;
            }

            public string getVectIDName()
            {
                return vectIDName;
            }

            public void setVectName(string vecName)
            {
                this.vecName    = vecName;
            }

            public string getVectName()
            {
                return vecName;
            }

        } // End VectorInfo class...

    } // End WindowQueryMonitor class...
}
