using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for Start test messages (type 1)
    /// build these parameters into a test run message class and return a object of the message
    /// </summary>

    public class StartTestMessageParser : NDCMessageParserStrategy
    {
        private const string className = "StartTestMessageParser";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public StartTestMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the start test message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCTestRunMessage testRunMsg = new NDCTestRunMessage(ndcServerInfo);

            if (parameterValuesMap.ContainsKey(TERT_RUN_PARAMETER))
            {
                testRunMsg.setTestRun(parameterValuesMap[TERT_RUN_PARAMETER]);
            }
            else
            {
                CmonLogger.errorLog(className, "parseMessage", "Test Run in not available in NDC response message parameter map = " + parameterValuesMap + ", NDC [" + ndcServerInfo + "]");
                return null;
            }

            if (parameterValuesMap.ContainsKey(PARTITION_PARAMETER))
            {
                long partitionId = -1;
                String strPartitionId = parameterValuesMap[PARTITION_PARAMETER];
                try
                {
                    partitionId = long.Parse(strPartitionId);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid partition id " + strPartitionId + ", Caught exception in converting into long", e);
                    return null;
                }
                testRunMsg.setPartitionId(partitionId);
            }

            if (parameterValuesMap.ContainsKey(PROGRESS_INTERVAL_PARAMETER))
            {
                String strProgressInterval = parameterValuesMap[PROGRESS_INTERVAL_PARAMETER];
                try
                {
                    testRunMsg.setProgressInterval(long.Parse(strProgressInterval));
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid progress interval " + strProgressInterval + ", Caught exception in converting into long", e);
                }
            }

            if (parameterValuesMap.ContainsKey(RESULT_PARAMETER))
            {
                testRunMsg.setResult(parameterValuesMap[RESULT_PARAMETER]);
            }
            CmonLogger.infoLog(className, "parseMessage", "NDC Start Test Run Message : " + testRunMsg + ", NDC [" + ndcServerInfo + "]");
            return testRunMsg;
        }
    }
}
