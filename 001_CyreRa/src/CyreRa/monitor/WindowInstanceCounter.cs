/*
 * Samples one Windows performance counter category on each cycle and turns its counter values into
 * text lines sent through SendOutputByFrequency. The constructor opens the category on the local
 * or a remote machine and notes whether it has instances. Depending on the print level, it either
 * prepares the per-graph previous-sample map and a NaN row, or builds header state. Each
 * getPerfCounter call reads the whole category and filters instances by include and exclude lists.
 * It maps each instance to a vector name and computes a value from the previous and current
 * CounterSample into dataMap. printData then writes one line per vector, applies graph formulas
 * and emits DELETE_VECTOR for vectors that got no data. prevDataMap and vectorNameIDMap persist
 * across cycles, while dataMap is emptied after every print, so values appear only from a vector's
 * second cycle.
 */
namespace CyreRa.monitor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text; //for StringBuilder
    using CyreRa.common;
    using System.Data; //for data table

    /// <summary>
    /// Holds all per-category state for one monitor; startMonitorThread does nothing, so sampling
    /// happens only when getPerfCounter is called, with clearStrBuilder, getDelVector and
    /// clearObjects as helpers for the caller.
    /// </summary>
    public class WindowInstanceCounter : Generic_monitor
    {
        private string catagoryName = "";
        /// <summary>
        /// Maps a normalized vector name to every VectorInfo created for it; several entries appear
        /// when more than one counter instance normalizes to the same name, and entries are kept
        /// across cycles and reused through the isAlive check in ProcessInstanceDataCollection.
        /// </summary>
        private Dictionary<string, List<VectorInfo>> vectorNameIDMap = new Dictionary<string, List<VectorInfo>>();
        /// <summary>
        /// Current-cycle values keyed by VectorInfo.getVectorName() and then by lowercased counter
        /// name; filled by setData and emptied at the end of printData, so it never carries values
        /// from one cycle into the next.
        /// </summary>
        private Dictionary<string, Dictionary<string, float>> dataMap = new Dictionary<string, Dictionary<string, float>>();
        /// <summary>
        /// Shared scratch slot reassigned by getHeaderString, ProcessInstanceDataCollection and
        /// printData; its value has no meaning between calls.
        /// </summary>
        private VectorInfo vecInfo;
        /// <summary>
        /// Per graph, the last raw CounterSample for each vector, needed because a rate comes from
        /// two samples; it stays null unless the print level was DATA at construction.
        /// </summary>
        private Dictionary<string, Dictionary<string, CounterSample>> prevDataMap;
        private List<WindowCategoryProperty.GraphProperty> graphList = new List<WindowCategoryProperty.GraphProperty>();
        private StringBuilder strBuilder = new StringBuilder();
        private StringBuilder strBuilderDelMonitor = new StringBuilder();
        private WindowCategoryProperty windowCategoryProp;
        /// <summary>
        /// Include-list entries that have not matched any instance in the current cycle; refilled
        /// at the start of getPerfCounter and drained by isInstanceMatch.
        /// </summary>
        private HashSet<string> instanceNotPresent;
        public System.Diagnostics.PerformanceCounterCategory perfCounterCatagory;
        /// <summary>
        /// One NaN plus separator per graph, built once in setNANData as a ready-made row for a
        /// vector without data.
        /// </summary>
        private StringBuilder strbuilderNAN = new StringBuilder();
        /// <summary>
        /// Turns false when the category reports an empty instance list, which changes how
        /// printData builds the start of each row.
        /// </summary>
        private bool isInstanceBased = true;
        private WindowSearchCMDargs windowCMDargs;
        public DataTable loDataTable;
        /// <summary>
        /// Running counter passed to setCompleteVecName and incremented for every VectorInfo
        /// appended to a list.
        /// </summary>
        int vecSeqNum = 0;
        private byte categoryType = 0; //1-http urlgroup, 0-others
        /// <summary>
        /// Set false by the first printData that leaves text in strBuilder, at which point any
        /// pending delete text is discarded.
        /// </summary>
        private bool firstSampleFlag = true;

        // below variables are used for all DataModel type monitors
        private Dictionary<string, MonFreqDataModel> seqDataModelMap = new Dictionary<string, MonFreqDataModel>();
        private MonFreqDataModel dataModel = new MonFreqDataModel();
        /// <summary>
        /// Prefix "monID:" placed before DELETE_VECTOR lines; it stays empty unless the condition
        /// at the end of the constructor holds.
        /// </summary>
        private string monId = "";

        public WindowInstanceCounter(string catagoryName, WindowMonArgs windowMonArgs, WindowCategoryProperty windowCategoryProp,
            WindowSearchCMDargs windowCMDargs, MonParameters monParam, MonitorDataContainer dataContainer, CmonUtils cmonUtils)
        {
            // The comparison ignores case, so any casing of this category name switches on the
            // URL-group vector naming in getVectorName.
            if (catagoryName.Equals("HTTP Service Url Groups", StringComparison.CurrentCultureIgnoreCase))
                categoryType = 1;
            this.catagoryName = catagoryName;
            this.windowMonArgs = windowMonArgs;
            this.graphList = windowCategoryProp.getGraphList();
            this.windowCategoryProp = windowCategoryProp;
            this.windowCMDargs = windowCMDargs;
            this.monParameters = monParam;
            this.dataContainer = dataContainer;
            this.cmonUtils = cmonUtils;
            debugLevel = windowMonArgs.getDebugLevel();
            // The socket and its stream are taken only when the parameters carry a client socket;
            // otherwise they are not set here.
            if (monParameters.getClientSocket() != null)
            {
                this.socket = monParameters.getClientSocket();
                this.stream = socket.GetStream();
            }
            this.strTestRun = monParameters.getTestRun();
            // Log names combine test run and partition ID, e.g. test run "12" and partition 3 give
            // the file name "12_3" and the prefix "TR12".
            string catFileName = strTestRun + "_" + monParameters.getMonPartitionID();
            string logFilePrefix = "TR" + this.strTestRun;
            this.cmonLogger = new CmonLogger(catFileName, logFilePrefix);

            string[] instanelist = null; 
              
            // With no version argument the category is opened on the local machine; otherwise on
            // the remote server when one is given, else on the server name from the parameters,
            // each resolved through PerfCounterCategory.getMachineName.
            if (windowMonArgs.getVersion() == null)
                perfCounterCatagory = new PerformanceCounterCategory(catagoryName);
            else
            {
                if(windowMonArgs.getRemoteServer()!=null && !windowMonArgs.getRemoteServer().Equals(""))
                    perfCounterCatagory = new PerformanceCounterCategory(catagoryName,PerfCounterCategory.getMachineName(windowMonArgs.getRemoteServer()));
                else
                    perfCounterCatagory = new PerformanceCounterCategory(catagoryName,PerfCounterCategory.getMachineName(monParam.getGartaRixServerName()));
            }
            cmonLogger.monitorDebugLog(ce,"WindowInstanceCounter", "catagoryName = "+ catagoryName + ", monParam.getGartaRixServerName() = " + monParam.getGartaRixServerName());
            // GetInstanceNames returns an empty array for a single-instance category, and only
            // that case clears isInstanceBased; a null result leaves it true.
            instanelist = perfCounterCatagory.GetInstanceNames();
            if (instanelist != null && instanelist.Length == 0)
                isInstanceBased = false;

            // The DATA print level needs prevDataMap and the NaN row before any sampling, both
            // sized by graphList; the HEADER level only builds header state from the instance
            // names just read.
            if (windowMonArgs.getPrinitLevel() == TalvaRen.DATA)
                setprevDataMap();
            if (windowMonArgs.getPrinitLevel() == TalvaRen.HEADER)
                getHeaderString(instanelist);
            if (windowMonArgs.getPrinitLevel() == TalvaRen.DATA)
                setNANData();

            // With at most one sample and an outbound monitor, output lines are tagged with the
            // monitor ID; printData repeats this same test when it builds each row name.
            if (monParameters != null && monParameters.getNumSamples() <= 1 && !windowMonArgs.getIsInBound())
            {
                monId = windowMonArgs.getMonID() + ":";
            }
        }

        /// <summary>
        /// Left empty: this monitor runs no thread of its own and samples only when getPerfCounter
        /// is called.
        /// </summary>
        public override void startMonitorThread()
        {
            //nothing here
        }

        // Create Prepaire prev data map based on number of graph on Gui card.
        private void setprevDataMap()
        {
            if (graphList == null)
            {
                return;
            }
            // Each configured graph name becomes a key with a null map; ProcessInstanceDataObject
            // creates the per-vector map later and discards that first sample. Dictionary.Add
            // throws on a repeated graph name, so graph names must be unique.
            prevDataMap = new Dictionary<string, Dictionary<string, CounterSample>>();
            for (int index = 0; index < graphList.Count; index++)
            {
                prevDataMap.Add(graphList[index].getGraphName(), null);
            }
        }

        /// <summary>
        /// Appends one NaN and separator per graph, so the row length follows graphList; with three
        /// graphs the row has three NaN fields.
        /// </summary>
        private void setNANData()
        {       
            for (int index = 0; index < graphList.Count; ++index)
            {
                strbuilderNAN.Append(Double.NaN);
                strbuilderNAN.Append(WindowClassMapping.monDataseparator);
            }
        }

        /// <summary>
        /// Empties both output buffers so the caller can reuse them; printData also clears them
        /// when it starts.
        /// </summary>
        public void clearStrBuilder()
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(ce, "clearStrBuilder", "Method Called. Going to clear string builder which holds the data to be send.");
            }

            strBuilder.Clear();
            strBuilderDelMonitor.Clear();
        }

        /// <summary>
        /// Exposes the delete buffer; printData sends and clears each DELETE_VECTOR line as it
        /// builds it, so text is left here only when that send failed.
        /// </summary>
        public StringBuilder getDelVector()
        {
            return strBuilderDelMonitor;
        }

        /// <summary>
        /// Formats and sends one cycle. For each vector it writes the row name, then one value per
        /// graph in graphList order, each followed by monDataseparator, and ends the line with a
        /// newline. Returns false when any send fails or an exception occurs, and true otherwise,
        /// including when nothing was collected.
        /// </summary>
        public bool printData()
        {
            DataTable dt = null;
            try
            {
                strBuilder.Clear();
                strBuilderDelMonitor.Clear();

                // An empty dataMap means nothing was sampled this cycle, so no line is sent, not
                // even SAMPLE_BEGIN or SAMPLE_END.
                if (dataMap.Count == 0)
                {
                    return true;
                }

                // If num-sample flag come, need to send sample begin tag
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                    SendOutputByFrequency("SAMPLE_BEGIN\n");
                }

                // The DataTable is needed only for its Compute method, which evaluates each graph
                // formula as an expression.
                dt = new DataTable();
                string[] keys = vectorNameIDMap.Keys.ToArray();
                for(int j=0; j< keys.Length; j++)
                {
                    strBuilder.Clear();
                    string vectorName = keys[j];
                    List<VectorInfo> vecInfoList = vectorNameIDMap[vectorName];
                    for (int i = 0; i < vecInfoList.Count; i++)
                    {
                        strBuilder.Clear();
                        string instanceNameH = null;
                        vecInfo = vecInfoList[i];
                        string instanceName = vecInfo.getVectorName();

                        // The row name gets the "monID:" prefix under the same condition the
                        // constructor uses for monId.
                        if (monParameters != null && monParameters.getNumSamples() <= 1 && !windowMonArgs.getIsInBound())
                        {
                            instanceNameH = windowMonArgs.getMonID() + ":" + vecInfo.getCompleteVecName();
                        }
                        else
                        {
                            instanceNameH = vecInfo.getCompleteVecName();
                        }

                        Dictionary<string, float> instanceMap = null;
                        bool foundDatakey = dataMap.TryGetValue(instanceName, out instanceMap);
                        // The only case skipped is a key that exists with a null map; setData
                        // never stores null, so in practice every VectorInfo is visited.
                        if (!foundDatakey || instanceMap != null)
                        {
                            bool hasisDataItemAdded;
                            if (isInstanceBased)
                            {
                                //don't append 1st data sample since we can't calc the rate
                                if (!foundDatakey)
                                {
                                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                                    {
                                        CmonLogger.debugLog(ce, "printData", "Instance Name = " + vecInfo.getCompleteVecName() + ", Count = " + vecInfo.getVectCount());
                                    }

                                    // A vector with no data this cycle that had already been
                                    // printed (count above 1) gets a DELETE_VECTOR line sent at
                                    // once. Its count then drops to 0, so it must again collect
                                    // two cycles before its values are printed.
                                    if(vecInfo.getVectCount() > 1)
                                    {
                                        // Generate delete vector
                                        string delVecName = vecInfo.getCompleteVecName().Substring(0, vecInfo.getCompleteVecName().Length - 1);
                                        strBuilderDelMonitor.Append(monId + "DELETE_VECTOR|" + delVecName + "\n");
                                        
                                        if (!SendOutputByFrequency(strBuilderDelMonitor.ToString()))
                                        {
                                            return false;
                                        }
                                        strBuilderDelMonitor.Clear();
                                    }

                                    vecInfo.setVectCount(0);
                                    continue;
                                }
                                // A count of 1 means this is the vector's first cycle, for which
                                // no rate exists yet, so the name is written only from the second
                                // cycle on.
                                if (vecInfo.getVectCount() > 1)
                                    strBuilder.Append(instanceNameH);
                                else if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    CmonLogger.debugLog(ce, "printData", "First sample VectorID not appended in string builder. = " + vecInfo.getVectCount());
                            }
                            else
                            {
                                // Rows of single-instance categories carry no instance name, only
                                // the optional "monID:" and, when a version is given, "0:" plus
                                // the hierarchy prefix or vector name and a "|".
                                if (monParameters != null && monParameters.getNumSamples() <= 1 && !windowMonArgs.getIsInBound()
                                    && vecInfo.getVectCount() > 1)
                                {
                                    strBuilder.Append(windowMonArgs.getMonID() + ":");
                                }
                                if (windowMonArgs.getVersion() != null)
                                {
                                    if(windowMonArgs.getRemoteServer()!=null && !windowMonArgs.getRemoteServer().Equals(""))
                                        strBuilder.Append("0:" + windowMonArgs.getHierarchyPrefix() + "|");
                                    else
                                        strBuilder.Append("0:" + monParameters.getVectorName() + "|");
                                }
                            }

                            hasisDataItemAdded = false;
                            if (!foundDatakey)
                            {
                                strBuilder.Append(strbuilderNAN.ToString());
                            }
                            else
                            {
                                if (vecInfo.getVectCount() > 1)
                                {
                                    // Columns follow graphList order, so the column layout is
                                    // fixed by the configuration, not by the order in which
                                    // counters were read.
                                    for (int graphIndex = 0; graphIndex < graphList.Count; graphIndex++)
                                    {
                                        float value = -1;
                                        // Keys in instanceMap are lowercased counter names, hence
                                        // the ToLower; on a miss TryGetValue sets value to 0,
                                        // which replaces the starting -1.
                                        bool isPresent = instanceMap.TryGetValue(graphList[graphIndex].getGraphName().ToLower(), out value);
                                        string graphformat = graphList[graphIndex].getFormula();
                                        // A graph named "derived..." has no counter of its own.
                                        // Its formula names other counters between '$' signs, and
                                        // each is replaced by its current value, or 0 when
                                        // missing. For formula "$a$+$b$" with a=3 and b=4, the
                                        // text becomes "3+4".
                                        if (!isPresent && graphList[graphIndex].getGraphName().StartsWith("derived"))
                                        {
                                            List<string> derivedGraphs = getDerivedGraphs(graphformat);

                                            for (int count = 0; count < derivedGraphs.Count; count++)
                                            {
                                                instanceMap.TryGetValue(derivedGraphs[count].ToLower(), out value);
                                                graphformat = graphformat.Replace("$" + derivedGraphs[count] + "$", value + "");
                                            }
                                        }

                                        {
                                            if (graphList[graphIndex].getFormula() != null)
                                            {
                                                // "$VAL$" is replaced by this graph's value and the
                                                // text is evaluated by DataTable.Compute; formula
                                                // "$VAL$/1024" with value 2048 becomes "2048/1024",
                                                // which gives 2.
                                                graphformat = graphformat.Replace("$VAL$", value + "");   //replace formula format with value.
                                                try
                                                {
                                                    var res = dt.Compute(graphformat, "");

                                                    // An infinite or NaN result is written as 0 so the
                                                    // column stays numeric.
                                                    if (Double.IsInfinity(Convert.ToDouble(res)) || Double.IsNaN(Convert.ToDouble(res)))
                                                    {
                                                        strBuilder.Append("0");
                                                        if (CmonLogger.debugLevel >= CmonLogger.INFO)
                                                        {
                                                            CmonLogger.infoLog(ce, "printData", "Getting Infinity/NaN value for graph = " + graphList[graphIndex].getGraphName() + ", So setting 0 value.");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strBuilder.Append(res);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // A formula that Compute cannot evaluate also yields
                                                    // 0 for that column instead of dropping the whole
                                                    // row.
                                                    CmonLogger.errorLog(ce, "printData", "Unable to convert infinity value for graph = " + graphList[graphIndex].getGraphName() + ", So setting as it as value = 0. Exception - " + e);
                                                    strBuilder.Append(0);
                                                }
                                            }
                                            else
                                            {
                                                // Without a formula, the computed value is written
                                                // in the float's default string form.
                                                strBuilder.Append(value);
                                            }
                                            hasisDataItemAdded = true;
                                            strBuilder.Append(WindowClassMapping.monDataseparator);
                                        }
                                    }
                                }
                                else
                                {
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.debugLog(ce, "printData", "Data did not go for instance = " + instanceName);
                                    }
                                    //don't append 1st data sample since we can't calc the rate
                                }
                            }
                            // A line is sent only when at least one graph value was written, so
                            // vectors in their first cycle produce no output line.
                            if (hasisDataItemAdded)
                            {
                                strBuilder.Append("\n");
                                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(ce, "printData", "Data = " + strBuilder.ToString());
                                }
                                if (!SendOutputByFrequency(strBuilder.ToString()))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                disposeDataTable();

                // After the loop, strBuilder holds the last row built; once it is non-empty, the
                // first-sample phase ends and the delete buffer is cleared.
                if (firstSampleFlag && strBuilder.ToString().Length > 0)
                {
                    firstSampleFlag = false;
                    strBuilderDelMonitor.Clear();
                }
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(ce, "printData", "strBuilder = " + strBuilder.ToString());
                }

                // Clearing dataMap keeps each cycle's values separate, while prevDataMap and
                // vectorNameIDMap are kept for the next cycle.
                dataMap.Clear();

                // If num-sample flag come, need to send sample end tag
                if (monParameters != null && monParameters.getNumSamples() > 1)
                {
                    SendOutputByFrequency("SAMPLE_END\n");
                }

                return true;
            }
            catch (Exception e)
            {
                // The catch path also clears dataMap, so values from a failed cycle are not
                // printed in the next one.
                disposeDataTable();

                dataMap.Clear();
                CmonLogger.stackTraceLog(ce, "printData", "Exception in making data : ", e);
                return false;
            }
        }

        private void removeNotUsedVectorIDMapKey()
        {
        }

        /// <summary>
        /// Disposes the public loDataTable if set and nulls it, so repeated calls do nothing.
        /// </summary>
        public void disposeDataTable()
        {
            if (loDataTable != null)
            {
                loDataTable.Dispose();
                loDataTable = null;
            }
        }

        /// <summary>
        /// Empties the maps and buffers, including the NaN row, and drops the category reference,
        /// undoing what the constructor set up.
        /// </summary>
        public void clearObjects()
        {
            disposeDataTable();
            vectorNameIDMap.Clear();
            dataMap.Clear();
            prevDataMap.Clear();
            perfCounterCatagory = null;
            strBuilder.Clear();
            strbuilderNAN.Clear();
        }

        /// <summary>
        /// Exclusion wins over inclusion: any exclude entry found in the name rejects it.
        /// Otherwise, with a non-empty include list, the name must contain one entry, and the first
        /// match is removed from instanceNotPresent. With neither list every name passes, e.g.
        /// include ["w3wp"] accepts "w3wp#1" and rejects "svchost".
        /// </summary>
        private bool isInstanceMatch(string instanceName)
        {
            int includeInstanceLen;
            if (windowMonArgs.getExcludeInstances() != null && windowMonArgs.getExcludeInstances().Length != 0)
            {
                int len = windowMonArgs.getExcludeInstances().Length;
                for (int count = 0; count < len; count++)
                {
                    // Matching is a case-sensitive substring search, so "sql" does not exclude
                    // "SQLServer".
                    if (instanceName.Contains(windowMonArgs.getExcludeInstances()[count]))
                    {
                        return false;
                    }
                }
            }
            {
                includeInstanceLen = 0;
                if (windowMonArgs.getInstances() != null && windowMonArgs.getInstances().Length != 0)
                {
                    int len = windowMonArgs.getInstances().Length;
                    for (int count = 0; count < len; count++)
                    {
                        if (instanceName.Contains(windowMonArgs.getInstances()[count]))
                        {
                            if (instanceNotPresent != null)
                            {
                                instanceNotPresent.Remove(windowMonArgs.getInstances()[count]);
                            }
                            return true;
                        }
                        includeInstanceLen++;
                    }
                }
                // includeInstanceLen counts entries checked without a match, so it is above 0 only
                // when an include list exists and nothing in it matched.
                if (includeInstanceLen > 0)
                {
                    return false;
                }
            }
            return true;
        }

        // This function parses a $token1$token2$ string and returns the list of tokens in that string.
        private List<string> getDerivedGraphs(string str)
        {
            // Text between each pair of '$' becomes a token and text outside the pairs is ignored:
            // "$a$*$b$+1" gives ["a","b"]. An unclosed trailing token is dropped, and "$VAL$"
            // would itself come back as "VAL".
            List<string> derivedGraphs = new List<string>();

            bool startToken = false;
            bool readyForNextToken = false;
            string token = "";

            foreach (char c in str)
            {
                if (c == '$')
                {
                    if (!startToken)
                    {
                        startToken = true;
                    }
                    else if (!readyForNextToken)
                    {
                        // readyForNextToken is set and reset in the same step, so each closing '$'
                        // simply ends the token and the next '$' opens a new one.
                        readyForNextToken = true;
                        derivedGraphs.Add(token);

                        //cleanUP
                        startToken = false;
                        readyForNextToken = false;
                        token = "";
                    }
                }
                else
                {
                    if (startToken == true)
                    {
                        token += c;
                    }
                }
            }
            return derivedGraphs;
        }

        /// <summary>
        /// Used at HEADER print level. For each matched instance it resolves the vector name and,
        /// at print level 1, appends that name and a space to strBuilder; instances resolved to
        /// SKIP_SEARCH_ARGS are left out.
        /// </summary>
        private void getHeaderString(string[] arrTemp)
        {
            string searchArg;
            for (int currentInstanceIndex = 0; currentInstanceIndex < arrTemp.Length; currentInstanceIndex++)
            {
                if (isInstanceMatch(arrTemp[currentInstanceIndex]))
                {
                    StringBuilder instance = new StringBuilder();
                    instance.Append(arrTemp[currentInstanceIndex]);
                    searchArg = getVectorName(arrTemp[currentInstanceIndex]);
                    if (!searchArg.Equals(TalvaRen.SKIP_SEARCH_ARGS))
                    {
                        if (windowMonArgs.getPrinitLevel() == 1)
                        {
                            strBuilder.Append(searchArg + " ");
                        }

                        //add corresponding vector
                        string vectorName = instance.ToString();
                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            CmonLogger.debugLog(ce, "getHeaderString", "Key added in vectorNameIDMap - " + vectorName);
                        }

                        vecInfo = new VectorInfo();
                        vecInfo.setVectCount(vecInfo.getVectCount() + 1);
                    }
                } // end of isInstanceMatch
            }
        }

        /// <summary>
        /// Builds the vector name for one counter instance, returning "" on any exception.
        /// URL-group categories take the name from httpUrlGroupMap, and others may take it from
        /// process command-line arguments. The result is then normalized, prefixed and given a
        /// hierarchy prefix; SKIP_SEARCH_ARGS means the instance is not reported.
        /// </summary>
        private string getVectorName(string instanceName)
        {
            try
            {
                string searchArg = null;
                string instanceNameWoPID = instanceName.Split('#')[0];
                if (categoryType == 1 && windowMonArgs.getVectorLevel() != 0 && WindowClassMapping.httpUrlGroupMap.Count > 0)
                {
                    try
                    {
                        HttpURLGroupMon httpUrlGroupMon = null;
                        // httpUrlGroupMap is keyed by lowercase instance names; on a miss it is
                        // re-parsed once, and a second miss returns "" for this instance.
                        instanceName = instanceName.ToLower();
                        if (!WindowClassMapping.httpUrlGroupMap.TryGetValue(instanceName, out httpUrlGroupMon))
                        {
                            WindowClassMapping.parseAndUpdateUrlGroupMap(windowCategoryProp);
                            if (!WindowClassMapping.httpUrlGroupMap.TryGetValue(instanceName, out httpUrlGroupMon))
                            {
                                CmonLogger.errorLog(ce, "getVectorName", "Error to get instance = " + instanceName + ", from httpUrlGroupMap.");
                                return "";
                            }
                        }
                        // At vector level 1 the key is cut after its first '_', so "site_group1"
                        // becomes "group1"; a key with no '_' is kept whole, since IndexOf gives
                        // -1 and the substring starts at 0.
                        if (windowMonArgs.getVectorLevel() == 1)
                        {
                            string temp = httpUrlGroupMon.getVectorKey();
                            instanceNameWoPID = temp.Substring(temp.IndexOf('_') + 1);
                        }
                        else
                        {
                            instanceNameWoPID = httpUrlGroupMon.getVectorKey();
                        }
                        if (CmonLogger.debugLevel >= CmonLogger.INFO)
                        {
                            CmonLogger.infoLog(ce, "getVectorName", "Actual Vector (" + instanceName + ") replaced with (" + instanceNameWoPID + ")");
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception here is only logged, and the name goes on to normalization
                        // with whatever value instanceNameWoPID holds at that point.
                        CmonLogger.stackTraceLog(ce, "getVectorName", "[HTTP Service Url Groups] exception occur to generate vector for actual vector (" + instanceName + ")", e);
                    }
                }
                else if (windowCMDargs != null)
                {
                    // Command-line arguments are looked up by lowercase instance name; a null map
                    // means there is no argument data for this instance, so the full instance name
                    // is used.
                    Dictionary<string, string> cmdLineMap = windowCMDargs.getCmdLineArgsByInstanceName(instanceName.ToLower());                             
                    if (cmdLineMap != null)
                    {
                        cmdLineMap.TryGetValue("-pid", out searchArg);
                        if (searchArg.Equals("0"))
                        {
                            searchArg = null;
                        }
                        else
                        {
                            searchArg = "#" + searchArg;
                        }

                        // The first search pattern found among the arguments sets the name: the
                        // instance name before '#', then '_', then the argument value, so "java#2"
                        // with value "app1" gives "java_app1". If no pattern matches, the full
                        // instance name is used, or SKIP_SEARCH_ARGS is returned when
                        // skip-non-search-pattern is 1.
                        if ((windowMonArgs.getSearchPattern() != null) && (windowMonArgs.getSearchPattern().Length != 0))
                        {
                            bool getIDFromSearchArg = false;
                            for (int cnt1 = 0; cnt1 < windowMonArgs.getSearchPattern().Length; cnt1++)
                            {
                                string valueToProcess = "";
                                if (cmdLineMap.TryGetValue(windowMonArgs.getSearchPattern()[cnt1], out valueToProcess))
                                {
                                    instanceNameWoPID = instanceName.Split('#')[0] + "_" + valueToProcess;
                                    getIDFromSearchArg = true;
                                    break;
                                }
                                else
                                {
                                    instanceNameWoPID = instanceName;
                                }
                            }
                            if (!getIDFromSearchArg && windowMonArgs.getSkipNonSearchPattern() == 1)
                            {
                                return TalvaRen.SKIP_SEARCH_ARGS;
                            }
                        }
                        else
                        {
                            instanceNameWoPID = instanceName;
                        }
                    }
                    else
                    {
                        instanceNameWoPID = instanceName;
                    }
                }
                else
                {
                    instanceNameWoPID = instanceName;
                }
                                
                // Normalization trims the name and turns spaces and '|' into '_', so " My App|1"
                // becomes "My_App_1".
                instanceNameWoPID = instanceNameWoPID.Trim().Replace(" ", "_").Replace("|", "_");
                // Check set prefix string while parsing REAL_MON_ARGS
                string prefix = windowCategoryProp.getPrefix();
                // The prefix is added before token replacement, so its characters are also subject
                // to the replace step below.
                if (prefix != null && !prefix.Equals(""))
                {
                    instanceNameWoPID = prefix + instanceNameWoPID;
                }
                
                // Each character of the replace token is handled on its own: ',' and ':' turn
                // matching characters into '_', and any other character is removed. With token
                // "(,)", the name "a(b,c)" becomes "ab_c".
                string replaceToken = windowCategoryProp.getReplaceToken();
                if (replaceToken != null && !replaceToken.Equals(""))
                {
                    char[] toTokenName = replaceToken.ToCharArray();
                    for (int ch = 0; ch < toTokenName.Length; ch++)
                    {
                        if (toTokenName[ch] == ',' || toTokenName[ch] == ':')
                        {
                            instanceNameWoPID = instanceNameWoPID.Replace(toTokenName[ch], '_');
                        }
                        else
                        {
                            instanceNameWoPID = instanceNameWoPID.Replace(toTokenName[ch] + "", "");
                        }
                    }
                }
                // A remote server puts the hierarchy prefix and separator in front; otherwise a
                // non-empty version puts the vector name from the parameters in front; with
                // neither, the name is returned as it is.
                if (windowMonArgs.getRemoteServer() != null && !windowMonArgs.getRemoteServer().Equals(""))
                    instanceNameWoPID = windowMonArgs.getHierarchyPrefix() + monParameters.getMonVectorSeperator() + instanceNameWoPID;
                else if (windowMonArgs.getVersion() != null && !windowMonArgs.getVersion().Equals(""))
                    instanceNameWoPID = monParameters.getVectorName() + monParameters.getMonVectorSeperator() + instanceNameWoPID;
                return instanceNameWoPID;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "getVectorName", "Exception - ", e);
                return "";
            }
        }

        /// <summary>
        /// Calls setDeletable on every VectorInfo in every list; getPerfCounter runs it before each
        /// graph so that ProcessInstanceDataCollection can look for entries whose isAlive() is
        /// false and reuse them.
        /// </summary>
        private void setMarkDeletable()
        {
            string[] keys = vectorNameIDMap.Keys.ToArray();
            for(int j=0; j < keys.Length; j++)
            {
                string vectorName = keys[j];
                List<VectorInfo> vecInfoList = null;
                if (vectorNameIDMap.TryGetValue(vectorName, out vecInfoList))
                {
                    for (int i = 0; i < vecInfoList.Count; ++i)
                    {
                        vecInfoList[i].setDeletable();
                    }
                }
            }
        }

        /// <summary>
        /// Runs one sampling cycle: resets include-list tracking, reads the whole category at print
        /// level 0, and processes each counter that is a configured graph. It then logs include
        /// entries never seen and prints, returning printData's result, or false on an exception.
        /// </summary>
        public bool getPerfCounter()
        {
            try
            {
                // Every include entry starts as missing, and isInstanceMatch removes those that
                // match during this cycle.
                if (windowMonArgs.getInstances() != null && windowMonArgs.getInstances().Length != 0)
                {
                    if (instanceNotPresent == null)
                    {
                        instanceNotPresent = new HashSet<string>();
                    }
                    instanceNotPresent.Clear();
                    for (int i = 0; i < windowMonArgs.getInstances().Length; i++)
                    {
                        instanceNotPresent.Add(windowMonArgs.getInstances()[i]);
                    }
                }
                if (windowMonArgs.getPrinitLevel() == 0)
                {
                    // The loop pairs each counter name with its data by position in the two arrays
                    // copied from this one collection.
                    InstanceDataCollectionCollection lodiCollCollection = PerfCounterCategory.readCategory(perfCounterCatagory);

                    System.Collections.ICollection icKeys = lodiCollCollection.Keys;
                    string[] arrKeysArray = new string[icKeys.Count];
                    icKeys.CopyTo(arrKeysArray, 0);

                    System.Collections.ICollection icValues = lodiCollCollection.Values;
                    InstanceDataCollection[] idcValuesArray = new InstanceDataCollection[icValues.Count];
                    icValues.CopyTo(idcValuesArray, 0);

                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(ce, "getPerfCounter", "Category (" + catagoryName + ") has " + lodiCollCollection.Count + " graphs.");
                    }

                    // isFirstGraphLoop is true only for the first configured graph processed, so
                    // VectorInfo counts grow once per cycle rather than once per graph.
                    bool isFirstGraphLoop = true;
                    for (int currentElementIndex = 0; currentElementIndex < arrKeysArray.Length; currentElementIndex++)
                    {
                        //objects of prime interest
                        if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            CmonLogger.debugLog(ce, "getPerfCounter", "Category Name = " + catagoryName + ", Graph Name " + arrKeysArray[currentElementIndex]);
                        }

                        Dictionary<string, CounterSample> graphMapInstanceData = null;
                        // Only counters whose name is already a key of prevDataMap are processed;
                        // other counters in the category are skipped.
                        if(prevDataMap.TryGetValue(arrKeysArray[currentElementIndex], out graphMapInstanceData))
                        {
                            setMarkDeletable();
                            ProcessInstanceDataCollection(idcValuesArray[currentElementIndex], isFirstGraphLoop);
                            isFirstGraphLoop = false;
                        }
                    }
                }

                // if any item in instance list not present in perf counter then skip it in data.
                if (instanceNotPresent != null && instanceNotPresent.Count != 0)
                {
                    // Remaining entries are joined with ", " into one error line, so {"a","b"}
                    // gives "a, b".
                    StringBuilder instanceNotPresentStr = new StringBuilder();
                    int cnt = 0;
                    foreach (string instance in instanceNotPresent)
                    {
                        instanceNotPresentStr.Append(instance);
                        if ((++cnt) < instanceNotPresent.Count)
                        {
                            instanceNotPresentStr.Append(", ");
                        }
                    }
                    CmonLogger.errorLog(ce, "getPerfCounter", "Instance " + instanceNotPresentStr.ToString() + " is not present in Perf Counter for Category = " + catagoryName);
                }

                return printData();
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "getPerfCounter", "Exception Monitor : ", e);
                return false;
            }
        }

        /// <summary>
        /// For one counter, turns each matching instance into a VectorInfo and passes its raw
        /// sample on. A new vector name gets a fresh list and a VectorInfo with count 1. A known
        /// name reuses the first entry that is not alive, or appends a new one when all are alive,
        /// as when two instances share a name in one cycle.
        /// </summary>
        public void ProcessInstanceDataCollection(InstanceDataCollection instanceCollection, bool isFirstGraphLoop)
        {
            try
            {
                System.Collections.ICollection icKeys = instanceCollection.Keys;
                string[] arrKeysArray = new string[icKeys.Count]; //keep this
                icKeys.CopyTo(arrKeysArray, 0);
                System.Collections.ICollection icValues = instanceCollection.Values;
                InstanceData[] idcValuesArray = new InstanceData[icValues.Count];//keep this
                icValues.CopyTo(idcValuesArray, 0);

                for (int currentElementIndex = 0; currentElementIndex < icValues.Count; ++currentElementIndex)
                {
                    //objects of prime interest
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(ce, "ProcessInstanceDataCollection", "Instance Name = " + idcValuesArray[currentElementIndex].InstanceName);
                    }
                    if (isInstanceMatch(idcValuesArray[currentElementIndex].InstanceName))
                    {
                        string vectorName = getVectorName(idcValuesArray[currentElementIndex].InstanceName);
                        if (!vectorName.Equals(TalvaRen.SKIP_SEARCH_ARGS))
                        {
                            List<VectorInfo> vecInfoList = null;
                            bool vectorAvailable = vectorNameIDMap.TryGetValue(vectorName, out vecInfoList);
                            // A missing name gets an empty list added to the map before the
                            // VectorInfo is made, so later lookups for that name succeed.
                            if (vecInfoList == null)
                            {
                                vecInfoList = new List<VectorInfo>();
                                vectorNameIDMap.Add(vectorName, vecInfoList);
                            }
                            vecInfo = new VectorInfo();
                            if (!vectorAvailable)
                            {
                                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                                {
                                    CmonLogger.debugLog(ce, "ProcessInstanceDataCollection", "vector Name = " + vectorName);
                                }
                                // A vector seen for the first time gets count 1, so printData
                                // skips it; if it is reused in the next cycle, the first graph
                                // raises the count to 2 and its values are printed.
                                vecInfo.setVectCount(1);
                                vecInfo.setAlive();
                                vecInfo.setCompleteVecName(vecSeqNum, vecInfoList.Count, vectorName);
                                vecInfoList.Add(vecInfo);
                                vecSeqNum++;
                            }
                            else
                            {
                                int deletableVectorIndex = -1;
                                for (int index = 0; index < vecInfoList.Count; index++)
                                {
                                    if (!vecInfoList[index].isAlive())
                                    {
                                        vecInfo = vecInfoList[index];
                                        deletableVectorIndex = index;
                                        break;
                                    }
                                }
                                vecInfo.setAlive();
                                if (isFirstGraphLoop)
                                {
                                    // Only the first graph raises the count, so with five graphs
                                    // the count still moves by one per cycle.
                                    vecInfo.setVectCount(vecInfo.getVectCount() + 1);
                                }

                                // if -deletableVectorIndex- is -1, means still didn't find cell in vector List which is not in use.
                                if (deletableVectorIndex == -1)
                                {
                                    // When no entry was free, the fresh VectorInfo gets a new
                                    // complete name from vecSeqNum and the list size, and is
                                    // appended.
                                    CmonLogger.debugLog(ce, "ProcessInstanceDataCollection", "vecSeqNum = " + vecSeqNum + ", vecInfoList.Count = " + vecInfoList.Count + ", vecName = " + vectorName);
                                    vecInfo.setCompleteVecName(vecSeqNum, vecInfoList.Count, vectorName);
                                    vecInfoList.Add(vecInfo);
                                    vecSeqNum++;
                                }
                            }
                            // The counter name is lowercased here, which matches the lowercase
                            // lookups in printData.
                            ProcessInstanceDataObject(idcValuesArray[currentElementIndex], instanceCollection.CounterName.ToLower(), vecInfo.getVectorName());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "ProcessInstanceDataCollection", "Exception : ", e);
            }
        }

        /// <summary>
        /// Keeps the last raw sample per graph and vector and computes the value from the previous
        /// and current sample with CounterSample.Calculate. The first sample of any graph and
        /// vector pair is only stored, since a rate needs two samples.
        /// </summary>
        public void ProcessInstanceDataObject(InstanceData instData, string graph, string vecName)
        {
            try
            {
                CounterSample currentSample = instData.Sample;
                Dictionary<string, CounterSample> graphMapInstanceData;
                CounterSample prevData;
                // On the first cycle the key may exist with a null map set by setprevDataMap; a
                // new map is then made and the next check treats the vector as new.
                bool found = prevDataMap.TryGetValue(graph, out graphMapInstanceData);
                if (graphMapInstanceData == null)
                {
                    graphMapInstanceData = new Dictionary<string, CounterSample>();
                }
                // If the lowercased graph name was never a key, the new graph map is added under
                // that name.
                if (!found)
                {
                    graphMapInstanceData.Add(vecName, currentSample);
                    prevDataMap.Add(graph, graphMapInstanceData);
                    //Discard first sample, since we're dealing with rates
                    setData(graph, vecName, -1);
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(ce, "ProcessInstanceDataObject", "Skipping first sample for that graph = " + graph + ", instance = " + instData.InstanceName);
                    }
                    return;
                }
                if (!graphMapInstanceData.TryGetValue(vecName, out prevData))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(ce, "ProcessInstanceDataObject", "Instance present but graph not present. Graph = " + graph + ", instance = " + instData.InstanceName);
                    }
                    graphMapInstanceData.Add(vecName, currentSample);
                    prevDataMap[graph] = graphMapInstanceData;
                    //This means that this is the first time this instance is seen, resulting in a discarded sample
                    //Discard first sample, since we're dealing with rates
                    setData(graph, vecName, -1);
                    return;
                }
                // Calculate interprets the two samples according to their counter type; for a rate
                // counter the result is the change between them over the elapsed time.
                float value = CounterSample.Calculate(prevData, currentSample);
                // With MAX_VALUE enabled (not -1), NumberOfItems32 values at or above it become
                // NaN instead of being reported.
                if (TalvaRen.MAX_VALUE != -1)
                {
                    if (currentSample.CounterType == PerformanceCounterType.NumberOfItems32)
                    {
                        if (value >= TalvaRen.MAX_VALUE)
                        {
                            CmonLogger.infoLog(ce, "ProcessInstanceDataObject", "MAX_VALUE Exceeded for Graph = " + graph + ", Instance = " + instData.InstanceName + ", Value = " + value + ", So Setting NaN");
                            value = Single.NaN;
                        }
                    }
                }
                setData(graph, vecName, value);
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(ce, "ProcessInstanceDataObject", "Metric Name = " + graph + ", Instance Name = " + instData.InstanceName + ", Data = " + value.ToString("#.###"));
                }
                // Storing the current sample only after computing makes it the baseline for the
                // next cycle.
                graphMapInstanceData[vecName] = currentSample;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "ProcessInstanceDataObject", "Graph Name = " + graph + ", Instance Name = " + instData.InstanceName + "\nException Monitor : ", e);
            }
        }

        /// <summary>
        /// Stores one value in dataMap. -1 marks a discarded first sample and is not stored, so a
        /// computed value of exactly -1 is dropped as well. When a graph key already exists, the
        /// first value stays and later ones are only logged.
        /// </summary>
        private void setData(string graph, string instanceName, float data)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(ce, "setData", "Metric = " + graph + ", Instance = " + instanceName + ", Data = " + data);
            }
            try
            {
                if (data == -1)
                {
                    return;
                }
                Dictionary<string, float> instanceMap = null;
                if (dataMap.TryGetValue(instanceName, out instanceMap))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(ce, "setData", "Already Present Instance = '" + instanceName + "' for Graph = " + graph);
                    }
                    if (!instanceMap.ContainsKey(graph))
                    {
                        if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            CmonLogger.debugLog(ce, "setData", "Going to update following info in dataMap for instance[ " + instanceName + " ]. Graph = " + graph + ", Data = " + data);
                        }
                        instanceMap.Add(graph, data);
                        dataMap[instanceName] = instanceMap;
                        return;
                    }
                    else
                    {
                        if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            CmonLogger.errorLog(ce, "setData", "Already Present Graph = " + graph + ", in Instance = " + instanceName);
                        }
                    }
                }
                else
                {
                    instanceMap = new Dictionary<string, float>();
                    instanceMap.Add(graph, data);
                    dataMap.Add(instanceName, instanceMap);
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(ce, "setData", "Graph Name = " + graph + ", Instance Name = " + instanceName + "\nException Monitor : ", e);
            }
        }
    }
}
