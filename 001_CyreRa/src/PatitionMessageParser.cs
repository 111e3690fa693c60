using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for partition switch messages (type 3)
    /// build these parameters into a partition switch message class and return a object of the message
    /// </summary>

    public class PatitionMessageParser : NDCMessageParserStrategy
    {
        private const string className = "PatitionMessageParser";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public PatitionMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the partition switch message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCPartitionSwitchMessage partitionSwitchMsg = new NDCPartitionSwitchMessage(ndcServerInfo);

            if (parameterValuesMap.ContainsKey(TERT_RUN_PARAMETER))
            {
                partitionSwitchMsg.setTestRun(parameterValuesMap[TERT_RUN_PARAMETER]);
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
                partitionSwitchMsg.setPartitionId(partitionId);
            }

            if (parameterValuesMap.ContainsKey(NEW_PARTITION_PARAMETER))
            {
                long newPartitionId = -1;
                String strNewPartitionId = parameterValuesMap[NEW_PARTITION_PARAMETER];
                try
                {
                    newPartitionId = long.Parse(strNewPartitionId);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid new partition id " + strNewPartitionId + ", Caught exception in converting into long", e);
                    return null;
                }
                partitionSwitchMsg.setNewPartitonId(newPartitionId);
            }
            else
            {
                CmonLogger.errorLog(className, "parseMessage", "New Partition in not available in NDC response message parameter map = " + parameterValuesMap + ", NDC [" + ndcServerInfo + "]");
                return null;
            }

            if (parameterValuesMap.ContainsKey(RESULT_PARAMETER))
            {
                partitionSwitchMsg.setResult(parameterValuesMap[RESULT_PARAMETER]);
            }
            CmonLogger.infoLog(className, "parseMessage", "NDC Partition Switch Message : " + partitionSwitchMsg + ", NDC [" + ndcServerInfo + "]");
            return partitionSwitchMsg;
        }
    }
}
