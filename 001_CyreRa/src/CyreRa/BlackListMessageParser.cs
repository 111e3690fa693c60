/*
 * Turns a blacklist reply from the NDC, given as a parameter-value map, into an
 * NDCBlackListMessage. It reads the cluster mode and retry policy, splits the policy into a count
 * and an interval, and converts the interval to milliseconds. It returns null and logs the reason
 * if a key is missing, the policy is malformed, or any value fails to parse.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{
    class BlackListMessageParser : NDCMessageParserStrategy
    {
        private static readonly string className = "BlackListMessageParser";
        private CmonLogger cmonLog;
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// BlackListMessage Parser constructor  
        /// </summary>
        /// <param name="cmonLog">CmonLogger object</param>
        /// <param name="ndcServerInfo">NDCServer Information</param>
        public BlackListMessageParser(CmonLogger cmonLog, NDCServerInfo ndcServerInfo)
        {
            this.cmonLog = cmonLog;
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method parses the Parameter-Value pair received from NDC. 
        /// </summary>
        /// <param name="parameterValueMap">Parameter-Value Pair detail</param>
        /// <returns>NDCBacklistMessage</returns>
        public override NDCResponseMessage parseMessage(Dictionary<string, string> parameterValueMap)
        {
            String retryPolicy = "";
            String clusterMode = "";

            // TryGetValue sets its out value to null when the key is absent, so the null check
            // below catches both missing keys.
            parameterValueMap.TryGetValue(CLUSTER_MODE, out clusterMode);
            parameterValueMap.TryGetValue(RETRY_POLICY, out retryPolicy);

            if (retryPolicy == null || clusterMode == null)
            {
                CmonLogger.errorLog(className, "parseMessage", "Message does not contains retry policy or cluster mode . Parameter Map = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                return null;
            }

            // The policy is split on '%', so "3%10" gives a count of 3 and an interval of 10; any
            // tokens after the second are ignored.
            String[] retryPolicyTokens = retryPolicy.Split('%');
            if (retryPolicyTokens.Length < 2)
            {
                CmonLogger.errorLog(className, "parseMessage", "Message does not contains proper retry policy = " + parameterValueMap + ", NDC: " + ndcServerInfo?.ToString());
                return null;
            }

            // These defaults are never returned, because any parse failure returns null instead.
            sbyte clusterModeInt = -1;
            int retryPolicyCount = 5;
            int retryPolicyIntervalInMillis = 5 * 1000;

            try
            {
                retryPolicyCount = Convert.ToInt32(retryPolicyTokens[0]);
                // The interval is given in seconds, so 10 becomes 10000 milliseconds.
                retryPolicyIntervalInMillis = Convert.ToInt32(retryPolicyTokens[1]) * 1000;
                // The cluster mode must fit in a signed byte (-128 to 127); a value outside that
                // range throws an exception, which is caught below and returns null.
                clusterModeInt = Convert.ToSByte(clusterMode);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "parseMessage", "caught exception in parsing blacklist policy or cluster mode. Message = " + parameterValueMap, e);
                return null;
            }

            NDCBlackListMessage blackListMessage = new NDCBlackListMessage(ndcServerInfo, retryPolicyCount, retryPolicyIntervalInMillis, clusterModeInt);
            CmonLogger.debugLog(className, "parseMessage", "BlackList Message from NDC = " + blackListMessage);

            return blackListMessage;
        }
    }
}
