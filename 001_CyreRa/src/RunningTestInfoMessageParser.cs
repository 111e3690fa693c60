using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for running test information messages (type 7).
    /// The body (msg) holds the test runs still running at the NDC, as "TestRun_PartitionId" separated by ',' (or ';'),
    /// e.g. cmon_get_config_msg_resp:type=7;msg=1234_1,1235_3;
    /// build them into a running test info message class and return a object of the message
    /// </summary>

    public class RunningTestInfoMessageParser : NDCMessageParserStrategy
    {
        private const string className = "RunningTestInfoMessageParser";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public RunningTestInfoMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the running test info message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            RunningTestInfoMessage runningTestInfoMsg = new RunningTestInfoMessage(ndcServerInfo);

            String body = null;
            if (!parameterValuesMap.TryGetValue(BODY_PARAMETER, out body) || body == null)
            {
                CmonLogger.errorLog(className, "parseMessage", "Body should be exist in NDC [" + ndcServerInfo + "] Running Test Info Message =" + parameterValuesMap);
                return null;
            }

            List<String> runningTestList = new List<String>();
            foreach (String testRunKey in body.Split(new char[] { ',', ';', '\n' }))
            {
                String key = testRunKey.Trim();
                if (key.Equals(""))
                {
                    continue;
                }
                if (key.IndexOf('_') < 1)
                {
                    CmonLogger.errorLog(className, "parseMessage", "Running test (" + key + ") is not in TestRun_PartitionId form, ignoring it. NDC [" + ndcServerInfo + "]");
                    continue;
                }
                if (!runningTestList.Contains(key))
                {
                    runningTestList.Add(key);
                }
            }
            runningTestInfoMsg.setRunningTestList(runningTestList);
            CmonLogger.infoLog(className, "parseMessage", "NDC Running Test Info Message : " + runningTestInfoMsg);
            return runningTestInfoMsg;
        }
    }
}
