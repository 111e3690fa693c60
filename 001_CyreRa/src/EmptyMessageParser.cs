using System;
using System.Collections.Generic;


namespace CyreRa
{
    /**
     * Empty message parser class
     * contain the message parameters for an empty NDC message
     * build these parameters into an empty message object and return it.
     */

    public class EmptyMessageParser : NDCMessageParserStrategy
    {
        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /** Class name **/
        private readonly String className = "StartTestMessageParser";

        /// <summary>
        /// Constructor
        /// </summary>
        public EmptyMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the empty message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.debugLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCEmptyMessage response = new NDCEmptyMessage(ndcServerInfo);
            if (parameterValuesMap.ContainsKey(NDCRequestParameters.RESULT_PARAMETER))
            {
                response.result = parameterValuesMap[NDCRequestParameters.RESULT_PARAMETER];
            }
            CmonLogger.debugLog(className, "parseMessage", "NDC Message : " + response + ", NDC [" + ndcServerInfo + "]");
            return response;
        }
    }
}
