using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for End test messages
    /// build these parameters into a message class and return a object of the message
    /// </summary>

    public class EndTestMessageParser : NDCMessageParserStrategy
    {
        private const string className = "EndTestMessageParser";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public EndTestMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the end test message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCEndTestMessage endTestMsg = new NDCEndTestMessage(ndcServerInfo);

            if (parameterValuesMap.ContainsKey(NDCRequestParameters.TERT_RUN_PARAMETER))
            {
                endTestMsg.setTestRun(parameterValuesMap[NDCRequestParameters.TERT_RUN_PARAMETER]);
            }
            else
            {
                CmonLogger.errorLog(className, "parseMessage", "Test Run in not available in NDC response message parameter map = " + parameterValuesMap + ", NDC [" + ndcServerInfo + "]");
                return null;
            }
            if (parameterValuesMap.ContainsKey(NDCRequestParameters.PARTITION_PARAMETER))
            {
                long partitionId = -1;
                String strPartitionId = parameterValuesMap[NDCRequestParameters.PARTITION_PARAMETER];
                try
                {
                    partitionId = long.Parse(strPartitionId);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid partition id " + strPartitionId + ", Caught exception in converting into long", e);
                    return null;
                }
                endTestMsg.setPartitionId(partitionId);
            }

            if (parameterValuesMap.ContainsKey(NDCRequestParameters.RESULT_PARAMETER))
            {
                endTestMsg.setResult(parameterValuesMap[NDCRequestParameters.RESULT_PARAMETER]);
            }
            CmonLogger.infoLog(className, "parseMessage", "NDC End Test Run Message : " + endTestMsg + ", NDC [" + ndcServerInfo + "]");
            return endTestMsg;
        }
    }
}
