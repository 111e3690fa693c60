/*
 * Chooses and builds the monitor object for a Windows monitor request, using the category map
 * registered for its program name in WindowClassMapping.perfClassGraphMap. A peripheral-query
 * program gets a WindowQueryMonitor over the whole map. For any other program, the first category
 * entry decides the type: monitor type 1 or 2 yields a ProcessExecutor, and anything else yields a
 * WindowInstanceCounter. On failure it returns null and appends to the caller's StringBuilder a
 * message that says whether the monitor should be retried. Most failures also mark the
 * MonParameters not running and ask the TestRunMgr to drop them from its list.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;
using log4net;

namespace CyreRa.monitor
{
    class WindowPerfMonFactory
    {
        // Variables Declaration...
        private WindowInstanceCounter winInstanceMonitor;
        /// <summary>
        /// Each call to GetWindowPerfMontiorObj overwrites these monitor fields, so they hold the
        /// last object built. Callers should use the returned value.
        /// </summary>
        private ProcessExecutor       processExecuter;
        private CmonUtils             cmonUtils;
        private TestRunMgr            testRunMgr;
        private readonly string       className = "WindowPerfMonFactory";

        /// <summary>
        /// The same CmonUtils instance is passed to every ProcessExecutor and WindowInstanceCounter
        /// this factory builds.
        /// </summary>
        public WindowPerfMonFactory(CmonUtils cmonUtils)
        {
            this.cmonUtils = cmonUtils;
        }

        /// <summary>
        /// Returns a WindowQueryMonitor, ProcessExecutor or WindowInstanceCounter typed as object,
        /// so callers must cast. The TestRunMgr is also kept in a field for the object's lifetime.
        /// </summary>
        public object GetWindowPerfMontiorObj(WindowMonArgs wMonArgs, MonParameters monParam, TcpClient socket, WindowSearchCMDargs windowCMDargs,MonitorDataContainer dataContainer, TestRunMgr testRunMgr, StringBuilder monitorRetryMsg)
        {

            this.testRunMgr = testRunMgr;
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "GetWindowPerfMontiorObj", "Window monParameters = " + wMonArgs.getProgramName());
            }

            string                            categoryName = "";
            Dictionary<string, WindowCategoryProperty> categoryGraphMap = null;

            try
            {
                // A program name with no entry in the mapping cannot be configured. The monitor is
                // stopped, removed from the test run, and tagged MONITOR_NOT_RETRY, so it is not
                // attempted again.
                if (!WindowClassMapping.perfClassGraphMap.TryGetValue(wMonArgs.getProgramName(), out categoryGraphMap))
                {
                    // Stop Monitor to start again...
                    monParam.setMonNotRunning();
                    testRunMgr.cleanUpMonParamListForNonExistCategry(monParam);
                    CmonLogger.errorLog(className, "GetWindowPerfMontiorObj", "Vbs Mapping not present in file. For program Name = " + wMonArgs.getProgramName());
                    monitorRetryMsg.Append(CmonUtils.monitorRetryMessage(TalvaRen.MONITOR_NOT_RETRY, monParam.getMonitorId()));
                    CmonLogger.errorLog(className, "GetWindowPerfMontiorObj", "Vbs Mapping not present in file. For program Name monitorRetryMsg = " + monitorRetryMsg);
                    return null;
                }

                // For query based monitor handle separately, because not need configure category yet and not multithreaded...
                if (wMonArgs.getProgramName().Equals(TalvaRen.WIN_PERIPHERAL_MON, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The query monitor receives the whole category map and polls every category
                    // on its own thread, so the per-category setup below is skipped.
                    return new WindowQueryMonitor(monParam, wMonArgs, categoryGraphMap,dataContainer);
                }

                // Loop start to configure all catagory
                foreach (KeyValuePair<string, WindowCategoryProperty> item in categoryGraphMap)
                {
                    // Every branch of this loop body returns, so only the first entry the
                    // dictionary enumerates is configured. An empty map skips the loop and ends in
                    // the no-retry path at the bottom.
                    categoryName                  = item.Key;
                    WindowCategoryProperty wcatObj = item.Value;

                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.infoLog(className, "GetWindowPerfMontiorObj", "categoryName = " + categoryName + ", Number of graphs = " + wcatObj.getGraphList().Count);
                    }

                    // Types 1 and 2 are served by a ProcessExecutor. If its constructor throws,
                    // the monitor is stopped and removed, but unlike other failures the message
                    // asks for MONITOR_RETRY.
                    if (wcatObj.getMonitorType() == 1 || wcatObj.getMonitorType() == 2)
                    {
                        try
                        {
                            processExecuter = new ProcessExecutor(monParam, dataContainer, wMonArgs.getPrinitLevel(), wMonArgs, wcatObj, cmonUtils);
                            if (processExecuter == null)
                            {
                                monParam.setMonNotRunning();
                                testRunMgr.cleanUpMonParamListForNonExistCategry(monParam);
                                CmonLogger.errorLog(className, "GetWindowPerfMontiorObj", "1/2 - Catagory not present in perfmon " + categoryName + ", vbs Name = " + wMonArgs.getProgramName());
                            }
                            else
                            {
                                return processExecuter;
                            }
                        }
                        catch (Exception ex)
                        {
                            monParam.setMonNotRunning();
                            testRunMgr.cleanUpMonParamListForNonExistCategry(monParam);
                            CmonLogger.errorLog(className, "GetWindowPerfMontiorObj", "1/2 - Catagory not present in perfmon " + categoryName + ", vbs Name = " + wMonArgs.getProgramName() + "Exception - " + ex);
                        }

                        // Ask for a retry of this monitor...
                        monitorRetryMsg.Append(CmonUtils.monitorRetryMessage(TalvaRen.MONITOR_RETRY, monParam.getMonitorId()));
                        return null;
                    }

                    // For http url group monitor with vector level, initialize url group map once...
                    if (wMonArgs.getProgramName().Equals(TalvaRen.HTTP_URL_GROUP, StringComparison.CurrentCultureIgnoreCase) && wMonArgs.getVectorLevel() != 0 && WindowClassMapping.httpUrlGroupMap == null)
                    {
                        // The URL group map is static and is built only once, by the first HTTP
                        // URL group monitor with a nonzero vector level, from that monitor's
                        // category. Later monitors find it non-null and reuse it.
                        WindowClassMapping.httpUrlGroupMap = new Dictionary<string, HttpURLGroupMon>();
                        WindowClassMapping.parseAndUpdateUrlGroupMap(wcatObj);
                    }

                    // All remaining monitor types are handled by WindowInstanceCounter, which is
                    // given the category name taken from the map key.
                    winInstanceMonitor = new WindowInstanceCounter(categoryName, wMonArgs, wcatObj, windowCMDargs, monParam, dataContainer, cmonUtils);
                    if (winInstanceMonitor == null)
                    {
                        CmonLogger.errorLog(className, "GetWindowPerfMontiorObj", "0 - Catagory not present in perfmon " + categoryName + ", vbs Name = " + wMonArgs.getProgramName());
                        return null;
                    }
                    else
                    {
                        return winInstanceMonitor;
                    }

                }// Loop End...

            }
            catch(Exception er)
            {
                // Stop Monitor to start again...
                monParam.setMonNotRunning();
                // Any exception escaping the steps above, including from the mapping lookup or the
                // URL group parse, stops and removes the monitor. Control then falls through to
                // the no-retry message below.
                testRunMgr.cleanUpMonParamListForNonExistCategry(monParam);
                CmonLogger.stackTraceLog(className, "GetWindowPerfMontiorObj", "caught exception wmi classes " + wMonArgs.getProgramName() + ", Category Name = " + categoryName + " Calling cleanUpMonParamListForNonExistCategry method in test run manager ", er);
            }

            // Reached after the outer catch or when the category map is empty; both cases are
            // reported as not to be retried.
            monitorRetryMsg.Append(CmonUtils.monitorRetryMessage(TalvaRen.MONITOR_NOT_RETRY, monParam.getMonitorId()));
            return null;
        } // End GetWindowPerfMontiorObj Method...
    } // End WindowPerfMonFactory class...
}
