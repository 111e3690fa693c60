using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for reroute connection messages (type 9),
    /// e.g. cmon_get_config_msg_resp:type=9;ndcHost=10.0.0.2;ndcPort=7891;protocolType=TCP;clusterMode=1;retryPolicy=3%60;
    /// build these parameters into a reroute connection message class and return a object of the message
    /// </summary>
    class RerouteConnMessageParser : NDCMessageParserStrategy
    {
        private static readonly string className = "RerouteConnMessageParser";
        private CmonLogger cmonLog;
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// RerouteConnMessage Parser constructor
        /// </summary>
        /// <param name="cmonLog">CmonLogger object</param>
        /// <param name="ndcServerInfo">NDCServer Information</param>
        public RerouteConnMessageParser(CmonLogger cmonLog, NDCServerInfo ndcServerInfo)
        {
            this.cmonLog = cmonLog;
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method parses the Parameter-Value pair received from NDC.
        /// </summary>
        /// <param name="parameterValueMap">Parameter-Value Pair detail</param>
        /// <returns>NDCRerouteConnMessage</returns>
        public override NDCResponseMessage parseMessage(Dictionary<string, string> parameterValueMap)
        {
            String ndcHost = null;
            String ndcPort = null;
            String protocolType = null;
            String clusterMode = null;
            String retryPolicy = null;

            parameterValueMap.TryGetValue(NDC_HOST, out ndcHost);
            parameterValueMap.TryGetValue(NDC_PORT, out ndcPort);
            parameterValueMap.TryGetValue(NDC_PROTOCOL_TYPE, out protocolType);
            parameterValueMap.TryGetValue(CLUSTER_MODE, out clusterMode);
            parameterValueMap.TryGetValue(RETRY_POLICY, out retryPolicy);

            if (ndcHost == null || ndcHost.Trim().Equals("") || ndcPort == null || protocolType == null)
            {
                CmonLogger.errorLog(className, "parseMessage", "Message does not contains NDC host, port or protocol type. Parameter Map = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                return null;
            }

            protocolType = protocolType.Trim().ToUpper();
            if (!protocolType.Equals("TCP") && !protocolType.Equals("WS") && !protocolType.Equals("WSS"))
            {
                CmonLogger.errorLog(className, "parseMessage", "Message does not contains a valid protocol type (TCP, WS, WSS) = " + protocolType + ". Parameter Map = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                return null;
            }

            int port = -1;
            try
            {
                port = Convert.ToInt32(ndcPort.Trim());
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "parseMessage", "caught exception in parsing NDC port. Message = " + parameterValueMap, e);
                return null;
            }
            if (port < 1 || port > 65535)
            {
                CmonLogger.errorLog(className, "parseMessage", "NDC port (" + port + ") is not valid. Parameter Map = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                return null;
            }

            NDCRerouteConnMessage rerouteConnMessage = new NDCRerouteConnMessage(ndcServerInfo, ndcHost.Trim(), port, protocolType);

            if (retryPolicy != null && !retryPolicy.Trim().Equals(""))
            {
                String[] retryPolicyTokens = retryPolicy.Split('%');
                if (retryPolicyTokens.Length < 2)
                {
                    CmonLogger.errorLog(className, "parseMessage", "Message does not contains proper retry policy = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                }
                else
                {
                    try
                    {
                        rerouteConnMessage.setMaxRetryCount(Convert.ToInt32(retryPolicyTokens[0]));
                        rerouteConnMessage.setRetryInterval(Convert.ToInt64(retryPolicyTokens[1]) * 1000);
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, "parseMessage", "caught exception in parsing retry policy. Message = " + parameterValueMap, e);
                    }
                }
            }

            if (clusterMode != null && !clusterMode.Trim().Equals(""))
            {
                try
                {
                    rerouteConnMessage.setClusterMode(Convert.ToSByte(clusterMode.Trim()));
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "caught exception in parsing cluster mode. Message = " + parameterValueMap, e);
                }
            }

            CmonLogger.debugLog(className, "parseMessage", "Reroute Connection Message from NDC = " + rerouteConnMessage);

            return rerouteConnMessage;
        }
    }
}
