using System;
using System.Collections.Generic;

namespace CyreRa
{
    /// <summary>
    /// Message parser class containing the message parameters for the SaaS controller reply to the agent authentication,
    /// e.g. qualatra_saas_auth_agent_msg_rep:status=0;authtoken=T;projName=P;protocol=WSS;protoVer=1;host=ndc.example;port=443;
    /// or on error qualatra_saas_auth_agent_msg_rep:status=1;errorcode=3;errormsg=invalid project key;
    /// build these parameters into a SaaS message class and return a object of the message
    /// </summary>

    class SaasMessageParser : NDCMessageParserStrategy
    {
        private const string className = "SaasMessageParser";

        public const string STATUS_PARAMETER = "status";
        public const string ERROR_CODE_PARAMETER = "errorcode";
        public const string ERROR_MSG_PARAMETER = "errormsg";
        public const string AUTH_TOKEN_PARAMETER = "authtoken";
        public const string PROJECT_NAME_PARAMETER = "projName";
        public const string PROTOCOL_PARAMETER = "protocol";
        public const string PROTO_VERSION_PARAMETER = "protoVer";
        public const string HOST_PARAMETER = "host";
        public const string PORT_PARAMETER = "port";

        /** NDC Server Information **/
        private NDCServerInfo ndcServerInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public SaasMessageParser(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        /// <summary>
        /// This method returns the SaaS message of NDC message parsing parameters value
        /// </summary>
        /// <param name="parameterValuesMap"> total parameter values</param>
        public override NDCResponseMessage parseMessage(Dictionary<String, String> parameterValuesMap)
        {
            CmonLogger.infoLog(className, "parseMessage", "method called. Message Parameter Values map = " + parameterValuesMap + ", NDC = " + ndcServerInfo + "]");
            NDCSaasMessage saasMsg = new NDCSaasMessage(ndcServerInfo);
            String value = null;

            try
            {
                if (parameterValuesMap.TryGetValue(STATUS_PARAMETER, out value) && value != null && !value.Equals(""))
                {
                    saasMsg.setStatusCode(sbyte.Parse(value));
                }
                if (parameterValuesMap.TryGetValue(ERROR_CODE_PARAMETER, out value) && value != null && !value.Equals(""))
                {
                    saasMsg.setErrorCode(sbyte.Parse(value));
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "parseMessage", "Invalid status or error code, Caught exception in converting into number. Parameter map = " + parameterValuesMap, e);
                return null;
            }
            if (parameterValuesMap.TryGetValue(ERROR_MSG_PARAMETER, out value))
            {
                saasMsg.setErrorMsg(value);
            }

            if (saasMsg.getStatusCode() > 0)
            {
                // Error reply: nothing more to read, the handler logs the error and retries the SaaS controller.
                CmonLogger.infoLog(className, "parseMessage", "NDC SaaS Message (error) : " + saasMsg.toString());
                return saasMsg;
            }

            if (parameterValuesMap.TryGetValue(HOST_PARAMETER, out value) && value != null && !value.Trim().Equals(""))
            {
                saasMsg.setHost(value.Trim());
            }
            else
            {
                CmonLogger.errorLog(className, "parseMessage", "Host in not available in SaaS response message parameter map = " + parameterValuesMap + ", NDC [" + ndcServerInfo + "]");
                return null;
            }

            if (parameterValuesMap.TryGetValue(PORT_PARAMETER, out value) && value != null && !value.Trim().Equals(""))
            {
                try
                {
                    int port = int.Parse(value.Trim());
                    if (port < 1 || port > 65535)
                    {
                        CmonLogger.errorLog(className, "parseMessage", "Port (" + port + ") is not valid in SaaS response message parameter map = " + parameterValuesMap);
                        return null;
                    }
                    saasMsg.setPort(port);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "parseMessage", "Invalid port " + value + ", Caught exception in converting into int", e);
                    return null;
                }
            }

            if (parameterValuesMap.TryGetValue(PROTOCOL_PARAMETER, out value) && value != null && !value.Trim().Equals(""))
            {
                saasMsg.setProtocol(value.Trim().ToUpper());
                saasMsg.setSecure("WSS".Equals(saasMsg.getProtocol()));
            }
            if (parameterValuesMap.TryGetValue(AUTH_TOKEN_PARAMETER, out value) && value != null && !value.Equals(""))
            {
                saasMsg.setAuthtoken(value);
            }
            else
            {
                // no token given: the agent keeps sending the default one
                saasMsg.setAuthtoken("NA");
            }
            if (parameterValuesMap.TryGetValue(PROJECT_NAME_PARAMETER, out value))
            {
                saasMsg.setProjName(value);
            }
            if (parameterValuesMap.TryGetValue(PROTO_VERSION_PARAMETER, out value) && value != null && !value.Equals(""))
            {
                saasMsg.setProtoVer(value);
            }

            CmonLogger.infoLog(className, "parseMessage", "NDC SaaS Message : " + saasMsg.toString());
            return saasMsg;
        }
    }
}
