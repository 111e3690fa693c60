using System;
using System.Collections.Generic;
using System.Threading;
using CyreRa.common;

namespace CyreRa {
    /// <summary>
    /// 
    /// It is class containig the message parameters to process the monitor configuration messages
    /// </summary>
    public class MonitorConfigMessageParser : NDCMessageParserStrategy {

        private const String className = "MonitorConfigMessageParser";

        private CmonUtils cmonUtils;

        private CmonConfig cmonConfig;

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /**Constructor**/
        public MonitorConfigMessageParser(CmonUtils cmonUtils, CmonConfig cmonConfig, NDCServerInfo ndcServerInfo) {
            this.cmonConfig = cmonConfig;
            this.cmonUtils = cmonUtils;
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the monitor config message of NDC message
        /// parsing total parameters value and body value
        /// </summary>
        /// <param name="parameterValueMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValueMap) {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValueMap + ", NDC = " + ndcServerInfo + "]");

            long partitionId;
            long progressInterval = 0;
            String body;

            try {
                partitionId = -1;

                if (!parameterValueMap.ContainsKey(NDCRequestParameters.TERT_RUN_PARAMETER)) {
                    CmonLogger.errorLog(className, "parseMessage", "Test Run in not available in NDC response message parameter map = " + parameterValueMap + ", NDC [" + ndcServerInfo + "]");
                    return null;
                }

                if (!parameterValueMap.ContainsKey(NDCRequestParameters.PARTITION_PARAMETER)) {
                    CmonLogger.errorLog(className, "parseMessage", "Partition Id in not available in NDC response message parameter map = " + parameterValueMap + ", NDC [" + ndcServerInfo + "]");
                    return null;
                }

                String strPartitionId = parameterValueMap[NDCRequestParameters.PARTITION_PARAMETER];
                try {
                    partitionId = long.Parse(strPartitionId);
                }
                catch (Exception e) {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid partition id " + strPartitionId + ", Caught exception in converting into long", e);
                    return null;
                }


                if (!parameterValueMap.ContainsKey(NDCRequestParameters.BODY_PARAMETER)) {
                    CmonLogger.errorLog(className, "parseMessage", "Body should be exist in NDC [" + ndcServerInfo + "] Monitor Config Message =" + parameterValueMap);
                    return null;
                }

                String strProgressInterval = null;
                if (parameterValueMap.ContainsKey(NDCRequestParameters.PROGRESS_INTERVAL_PARAMETER)) {
                    strProgressInterval = parameterValueMap[NDCRequestParameters.PROGRESS_INTERVAL_PARAMETER];
                    try {
                        progressInterval = long.Parse(strProgressInterval);
                    }
                    catch (Exception e) {
                        CmonLogger.stackTraceLog(className, "parseMessage", "Invalid progress interva; " + strProgressInterval + ", Caught exception in converting into long", e);
                    }
                }
                body = parameterValueMap[NDCRequestParameters.BODY_PARAMETER];
                CmonLogger.infoLog(className, "parseMessage", "Message Body ==> " + body);

                /* Processing for the end_monitor*/
                if (body.Contains("end_monitor")) {
                    NDCEndMonitorMessage endMonMsg = new NDCEndMonitorMessage(ndcServerInfo);
                    endMonMsg.setMonitorID(parameterValueMap[NDCRequestParameters.END_MONITOR_ID]);
                    endMonMsg.setPartitionId(partitionId);
                    endMonMsg.setTestRun(parameterValueMap[NDCRequestParameters.TERT_RUN_PARAMETER]);
                    CmonLogger.infoLog(className, "parseMessage", "Monitor Config Message : " + endMonMsg);
                    return endMonMsg;
                }
                else {
                    NDCMonitorConfigMessage confmessage = new NDCMonitorConfigMessage(ndcServerInfo);
                    String[] Mparameters = body.Split('\n');
                    List<MonParameters> monitorList = new List<MonParameters>();
                    for (int i = 0; i < Mparameters.Length; i++) {
                        MonParameters monParam = new MonParameters(CydeVo.seqNum++, cmonUtils, cmonConfig);
                        monParam.parseMonParams(Mparameters[i]);
                        monitorList.Add(monParam);
                    }
                    confmessage.setMonitorList(monitorList);
                    confmessage.setPartitionId(partitionId);
                    confmessage.setProgressInterval(progressInterval);
                    confmessage.setTestRun(parameterValueMap[NDCRequestParameters.TERT_RUN_PARAMETER]);
                    CmonLogger.infoLog(className, "parseMessage", "Monitor Config Message : " + confmessage);
                    return confmessage;
                }
            }
            catch (Exception e) {
                CmonLogger.stackTraceLog(className, "parseMessage", "Caught exception in parsing monitor config message from NDC = [" + ndcServerInfo + "], Parameter Map =  " + parameterValueMap, e);
            }
            return null;
        }
    }
}
