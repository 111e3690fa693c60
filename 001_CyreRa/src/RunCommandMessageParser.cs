using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for run command messages (type 6)
    /// build these parameters into a run command message class and return a object of the message
    /// </summary>

    public class RunCommandMessageParser : NDCMessageParserStrategy
    {
        private const string className = "RunCommandMessageParser";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public RunCommandMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the run command message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCRunCommandMessage runCommandMsg = new NDCRunCommandMessage(ndcServerInfo);

            String requestId = null;
            if (parameterValuesMap.TryGetValue(RUN_COMMAND_REQUEST_ID_PARAMETER, out requestId) && requestId != null && !requestId.Trim().Equals(""))
            {
                runCommandMsg.RequestId = requestId.Trim();
            }
            else
            {
                CmonLogger.errorLog(className, "parseMessage", "Request Id in not available in NDC response message parameter map = " + parameterValuesMap + ", NDC [" + ndcServerInfo + "]");
                return null;
            }
            CmonLogger.infoLog(className, "parseMessage", "NDC Run Command Message : " + runCommandMsg);
            return runCommandMsg;
        }
    }
}
