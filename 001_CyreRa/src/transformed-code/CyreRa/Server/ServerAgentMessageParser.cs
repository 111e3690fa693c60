/*
 * Turns one text line from an NDC into a response object, choosing the path by the line's prefix.
 * Control-info and status lines are read here field by field into NDCServerInfoMessage and
 * NDCServerStatusMessage. Config and SaaS-auth lines are split into a key/value map and handed
 * through NDCMessageParserContext to a strategy parser, with the config line's numeric type
 * choosing which one. All four paths take the text after the first ':' as a ';'-separated list of
 * key=value entries. Failures are logged and returned as null rather than thrown, except for a
 * null message.
 */
namespace CyreRa
{
	using System;
	using CmonUtils = CyreRa.common.CmonUtils;
	using CmonConfig = CyreRa.common.CmonConfig;

	/// <summary>
	/// Parse Messages received from the NDC into response message objects.
	/// </summary>
	public class ServerAgentMessageParser
	{

		private CmonUtils cmonUtils;
		private CmonLogger cmonLog;
		private CmonConfig cmonConfig;
		private NDCServerInfo ndcServerInfo;
		private readonly string className = "ServerAgentMessageParser";
		private ServerAgentHelper helper;
		/// <summary>
		/// Config type codes compared against the sbyte parsed from the type key; any value not
		/// listed here, such as 8 or 11, gets no parser and the message yields null.
		/// </summary>
		private static sbyte START_TEST_RUN = 1;
		private static sbyte EMPTY_RESPONSE = 0;
		private static sbyte MONITOR_CONFIG = 2;
		private static sbyte PARTITION_SWITCH = 3;
		private static sbyte RUNTIME_CONFIG = 4;
		private static sbyte END_TEST_RUN = 5;
		private static sbyte SERVER_COMMAND = 6;
		private static sbyte RUNNING_TEST_INFO = 7;
		private static sbyte REROUTE_CONNECTION = 9;
		private static sbyte BLACKLIST_MESSAGE = 10;
		/// <summary>
		/// The info and status prefixes differ only after 'cmon_ctrl_msg_re', so neither line
		/// matches the other's StartsWith test and their order does not matter.
		/// </summary>
		private static string NDC_SERVER_STATUS_RESP = "cmon_ctrl_msg_resp";
		private static string NDC_SERVER_INFO_RESP = "cmon_ctrl_msg_rep";
		private static string NDC_TEST_CONFIG_RESP = "cmon_get_config_msg_resp";
		private static string NDC_SAAS_AUTH_MSG_RESP = "qualatra_saas_auth_agent_msg_rep";

		public ServerAgentMessageParser(NDCServerInfo ndcServerInfo, CmonUtils cmonUtils, CmonConfig cmonConfig, ServerAgentHelper helper)
		{
			this.cmonUtils = cmonUtils;
			this.cmonConfig = cmonConfig;
			this.ndcServerInfo = ndcServerInfo;
			this.helper = helper;
			CmonLogger.infoLog(className, "Contructor", "Message Parser initialized. NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
		}

		/// <summary>
		/// Only the prefix selects the path; the chosen parser reads everything after it. An
		/// unmatched prefix logs and returns null, and a null message throws at the first
		/// StartsWith, since nothing here catches it.
		/// </summary>
		public NDCResponseMessage parseMessage(string message)
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "parseMessage", "Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
			}
			if (message.StartsWith(NDC_SERVER_INFO_RESP))
			{
				return parseNDControlMessage(message);
			}
			else if (message.StartsWith(NDC_SERVER_STATUS_RESP))
			{
				return parseNDCStatusMessage(message);
			}
			else if (message.StartsWith(NDC_TEST_CONFIG_RESP))
			{
				return parseNDCConfigMessage(message);
			}
			else if (message.StartsWith(NDC_SAAS_AUTH_MSG_RESP))
			{
				return parseNDCSaasMessage(message);
			}
			else
			{
				CmonLogger.infoLog(className, "parseMessage", "Invalid Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
				return null;
			}
		}


		private NDCResponseMessage parseNDCSaasMessage(string message)
		{
			CmonLogger.debugLog(className, "parseNDCSaasMessage", "Message = " + message + ", NDC : " + ndcServerInfo);
			try
			{
				// Splitting into at most two parts keeps any later ':' inside the values; a line
				// without ':' returns null.
				string[] arrayResponsePath = message.Split(new char[] {':'}, 2);
				if (arrayResponsePath.Length < 2)
				{
					CmonLogger.errorLog(className, "parseNDCSaasMessage", "NDC response does not contains any parameter to perform. Message = " + message + ", NDC : " + ndcServerInfo);
					return null;
				}
				string[] arrayResponse = arrayResponsePath[1].Split(new char[] {';'});
				System.Collections.Generic.Dictionary<string, string> hashMap = new System.Collections.Generic.Dictionary<string, string>();

				for(int indx = 0; indx < arrayResponse.Length; indx++)
				{
					string objParameter = arrayResponse[indx];
					// Entries without '=' are skipped, including the empty entry produced by a
					// trailing ';'.
					if (objParameter.IndexOf("=") < 0)
					{
						CmonLogger.errorLog(className, "parseNDCSaasMessage", "Parameter(" + objParameter + ")  does not conatins parameter value. Message = " + message + ", NDC : " + ndcServerInfo);
						continue;
					}
					// Unlike the config path, keys and values here are trimmed of surrounding
					// spaces.
					string parameter = objParameter.Substring(0, objParameter.IndexOf("=")).Trim();
					string value = objParameter.Substring(objParameter.IndexOf("=") + 1).Trim();
					CmonLogger.debugLog(className, "parseNDCSaasMessage", "key = " + parameter + ", value = " + value);
					// Add throws on a repeated key, and the outer catch turns that into null for
					// the whole message; e.g. 'a=1;a=2' yields null.
					hashMap.Add(parameter, value);
				}

				// The SaaS path has a single strategy, so no type key is consulted.
				NDCMessageParserContext context = new NDCMessageParserContext(new SaasMessageParser(ndcServerInfo));

				if (context == null)
				{
					CmonLogger.errorLog(className, "parseNDCSaasMessage", "Invalid type form NDC response message = " + message + ", NDC [" + ndcServerInfo + "]");
					return null;
				}

				return context.parseMessage(hashMap);
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "parseNDCSaasMessage", "Caught exception in parsing NDC[" + ndcServerInfo + "] config message :" + message, e);
				return null;
			}
		}


		private NDCResponseMessage parseNDCConfigMessage(string message)
		{
				CmonLogger.infoLog(className, "parseNDCConfigMessage", "Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
			try
			{
				string[] arrayResponsePath = message.Split(new char[] {':'}, 2);

				if (arrayResponsePath.Length < 2)
				{
					CmonLogger.errorLog(className, "parseNDCConfigMessage", "NDC response does not contains any parameter to perform. Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
					return null;
				}
				System.Collections.Generic.Dictionary<string, string> hashMap = new System.Collections.Generic.Dictionary<string, string>();
				string remainingMessage = arrayResponsePath[1];
				// Only text followed by ';' is read, so every entry must end with ';'; e.g. after
				// the prefix, 'type=2;a=b' stores type=2 and drops 'a=b'.
				while (remainingMessage.IndexOf(";") != -1)
				{
					int pos = remainingMessage.IndexOf(";");
					string objParameter = remainingMessage.Substring(0, pos);
					int eqIndex = objParameter.IndexOf("=");
					if (eqIndex == -1)
					{
						CmonLogger.errorLog(className, "parseNDCConfigMessage", "Parameter(" + objParameter + ")  does not conatins parameter value. Message = " + message + ", NDC : " + ndcServerInfo);
						// The loop still advances past the ';' of the skipped entry, so parsing
						// continues with the next one.
						remainingMessage = remainingMessage.Substring(pos + 1);
						continue;
					}
					string parameter = objParameter.Substring(0, eqIndex);
					string value;
					// A msg key, matched in any casing, takes everything after 'msg=' to the end
					// of the line, including later ';' and '=', and then ends the loop; e.g.
					// 'type=6;msg=ls;pwd;' stores type=6 and msg='ls;pwd;' with the trailing ';'
					// kept. Keys and values in this path are not trimmed.
					if (parameter.Equals("msg", StringComparison.CurrentCultureIgnoreCase))
					{
						value = remainingMessage.Substring(parameter.Length + 1);
					}
					else
					{
						value = objParameter.Substring(eqIndex + 1);
					}
					string existingValue;
					// A repeated key keeps its last value.
					if (!hashMap.TryGetValue(parameter, out existingValue))
					{
						hashMap.Add(parameter, value);
					}
					else
					{
						hashMap[parameter] = value;
					}
					if (parameter.Equals("msg", StringComparison.CurrentCultureIgnoreCase))
					{
						break;
					}
					remainingMessage = remainingMessage.Substring(pos + 1);
				}
				// The map uses the default case-sensitive comparer, so the key must be exactly
				// 'type', with no spaces or other casing.
				if (!hashMap.ContainsKey("type"))
				{
					CmonLogger.errorLog(className, "parseNDCConfigMessage", "Type should be in NDC response message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
					return null;
				}
				sbyte messageType = -1;
				try
				{
					string typeValue = "";
					hashMap.TryGetValue("type", out typeValue);
					// sbyte.Parse fails for non-numbers and for values outside -128..127, and
					// either case returns null.
					messageType = sbyte.Parse(typeValue);
				}
				catch (Exception e)
				{
					CmonLogger.stackTraceLog(className, "parseNDCConfigMessage", "Caught exception in converting message type(" + hashMap["type"] + ") into byte form message= " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]", e);
					return null;
				}
				NDCMessageParserContext context = null;
				// EMPTY_RESPONSE is tested apart from the chain below, but 0 matches none of the
				// later codes, so its parser is kept.
				if (messageType == EMPTY_RESPONSE)
				{
					context = new NDCMessageParserContext(new EmptyMessageParser(ndcServerInfo));
				}
				if (messageType == START_TEST_RUN)
				{
					context = new NDCMessageParserContext(new StartTestMessageParser(ndcServerInfo));
				}
				else if (messageType == END_TEST_RUN)
				{
					context = new NDCMessageParserContext(new EndTestMessageParser(ndcServerInfo));
				}
				else if (messageType == MONITOR_CONFIG)
				{
					context = new NDCMessageParserContext(new MonitorConfigMessageParser(cmonUtils, cmonConfig, ndcServerInfo));
				}
				else if (messageType == PARTITION_SWITCH)
				{
					context = new NDCMessageParserContext(new PatitionMessageParser(ndcServerInfo));
				}
				else if (messageType == RUNTIME_CONFIG)
				{
					context = new NDCMessageParserContext(new MonitorConfigMessageParser(cmonUtils, cmonConfig, ndcServerInfo));
				}
				else if (messageType == SERVER_COMMAND)
				{
					context = new NDCMessageParserContext(new RunCommandMessageParser(ndcServerInfo));
				}
				else if (messageType == RUNNING_TEST_INFO)
				{
					context = new NDCMessageParserContext(new RunningTestInfoMessageParser(ndcServerInfo));
				}
				else if (messageType == REROUTE_CONNECTION)
				{
					context = new NDCMessageParserContext(new RerouteConnMessageParser(cmonLog, ndcServerInfo));
				}
				else if(messageType == BLACKLIST_MESSAGE)
				{
					context = new NDCMessageParserContext(new BlackListMessageParser(cmonLog, ndcServerInfo));
				}
				if (context == null)
				{
					CmonLogger.errorLog(className, "parseNDCConfigMessage", "Invalid type form NDC response message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
					return null;
				}
				return context.parseMessage(hashMap);
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "parseNDCConfigMessage", "Caught exception in parsing NDC[" + ndcServerInfo.getActiveNDCAddress() + "] config message :" + message, e);
				return null;
			}
		}

		/// <summary>
		/// Get Server Name on receiving the NDC info </summary>
		/// <param name="message"> - server name message form NDC </param>
		/// <returns> NDCServerInfoMessage - tier, server, instance and cluster mode
		///  </returns>
		private NDCServerInfoMessage parseNDControlMessage(string message)
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "parseNDControlMessage", "method called. Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
			}
			string[] parameters = message.Split(new char[]{':'}, 2);
			if (parameters.Length < 2)
			{
				CmonLogger.errorLog(className, "parseNDControlMessage", "Message does not cantains any response values. Message = " + message);
				return null;
			}
			// Fields match by prefix, case-insensitively except clusterMode, so a key that begins
			// with a listed name is read as that field, e.g. 'instanceId=3' sets the instance;
			// unrecognised entries are ignored and absent fields are simply not set.
			string[] serverData = parameters[1].Split(new char[]{';'});
			NDCServerInfoMessage ndcServerInfoMessage = new NDCServerInfoMessage(ndcServerInfo);
			foreach (string data in serverData)
			{
				if (data.StartsWith("tierName", StringComparison.CurrentCultureIgnoreCase))
				{
					ndcServerInfoMessage.TierName = getValueFromArray(data);
				}
				else if (data.StartsWith("serverHost", StringComparison.CurrentCultureIgnoreCase))
				{
					ndcServerInfoMessage.ServerName = getValueFromArray(data);
				}
				else if (data.StartsWith("instance", StringComparison.CurrentCultureIgnoreCase))
				{
					ndcServerInfoMessage.IntanceName = getValueFromArray(data);
				}
				else if(data.StartsWith("clusterMode"))
				{
					try
					{
						// A clusterMode value that is not a number from 0 to 255 is logged and
						// skipped, and the other fields are still returned.
						byte clusterMode = Convert.ToByte(getValueFromArray(data));
						ndcServerInfoMessage.setClusterMode(clusterMode);
					}catch(Exception e)
					{
						CmonLogger.stackTraceLog(className, "parseNDCStatusMessage", "caught exception in parsing clusterMode kyeword from NDC, Message = " + message, e);
					}
				}
			}
			CmonLogger.infoLog(className, "parseNDControlMessage", "Response Recieved from NDC [" + ndcServerInfo.getActiveNDCAddress() + "] : " + ndcServerInfoMessage);
			return ndcServerInfoMessage;
		}

		/// <summary>
		/// Note:
		/// => Parameters are separated by ';', e.g. cmon_ctrl_msg_resp:result=1;status=0;state=1;retryPolicy=MaxRetry%Interval
		/// => Without a retry policy the default retry policy is used.
		/// </summary>
		/// <param name="message"> - status message form NDC </param>
		/// <returns> NDCServerStatusMessage - parsed status, or null on error </returns>
		private NDCServerStatusMessage parseNDCStatusMessage(string message)
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				CmonLogger.debugLog(className, "parseNDCStatusMessage", "method called. Message = " + message + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
			}
			try
			{
				string objResponse = message;
				// values can contain ':', so split only 2.
				string[] parameters = objResponse.Split(new char[]{':'}, 2);
				if (parameters.Length < 2)
				{
					CmonLogger.errorLog(className, "parseNDCStatusMessage", "Message does not cantains any response values. Message = " + message);
					return null;
				}
				NDCServerStatusMessage ndcServerStatusMessage = new NDCServerStatusMessage(ndcServerInfo);
				string[] statusList = parameters[1].Split(new char[]{';'});
				// Checks run top to bottom and the first matching prefix wins.
				foreach (string status in statusList)
				{
					if (status.StartsWith("result", StringComparison.CurrentCultureIgnoreCase))
					{
						ndcServerStatusMessage.setResult(getValueFromArray(status));
					}
					else if (status.StartsWith("status", StringComparison.CurrentCultureIgnoreCase))
					{
						ndcServerStatusMessage.setStatus(getValueFromArray(status));
					}
					else if (status.StartsWith("state", StringComparison.CurrentCultureIgnoreCase))
					{
						ndcServerStatusMessage.setState(getValueFromArray(status));
					}
					else if (status.StartsWith("clusterMode"))
					{
						try
						{
							sbyte clusterMode = Convert.ToSByte(getValueFromArray(status));
							ndcServerStatusMessage.setClusterMode(clusterMode);
						}
						catch (Exception e)
						{
							CmonLogger.stackTraceLog(className, "parseNDCStatusMessage", "caught exception in parsing clusterMode kyeword from NDC, Message = " + message, e);
						}
						continue;
					}
					else if (status.StartsWith("retryPolicy", StringComparison.CurrentCultureIgnoreCase))
					{
						string policyValue = getValueFromArray(status);
						int retryCount = 3;
						int retryInterval = 60000;
						// '%' separates the count from seconds: '5%30' gives 5 retries and 30,000
						// ms. Parsing stops at the first failure, so '5' alone keeps 5 retries
						// with the default 60,000 ms, and 'x%30' keeps both defaults of 3 and
						// 60,000.
						string[] retryPolicy = policyValue.Split(new char[]{'%'});
						try
						{
							retryCount = int.Parse(retryPolicy[0]);
							retryInterval = int.Parse(retryPolicy[1]) * 1000;
						}
						catch (Exception)
						{
							CmonLogger.errorLog(className, "parseNDControlMessage", "RetryPolicy have invalid data");
						}
						ndcServerStatusMessage.setMaxRetry(retryCount);
						ndcServerStatusMessage.setRetryInterval(retryInterval);
					}
					else if (status.StartsWith("Version", StringComparison.CurrentCultureIgnoreCase))
					{
						ndcServerStatusMessage.setVersion(getValueFromArray(status));
					}
					else if (status.StartsWith("supportedProtocols", StringComparison.CurrentCultureIgnoreCase))
					{
						CmonLogger.debugLog(className, "parseNDCStatusMessage", "NDC Supported Protocol param : " + status);
						// Only the text between the first and second '=' is used. Each
						// comma-separated item must be name:port, e.g. 'http:80,https:443' gives
						// two entries; an item without ':' throws into the outer catch, which
						// discards the whole status.
						string supportedList = status.Split(new char[] {'='})[1];
						CmonLogger.debugLog(className, "parseNDCStatusMessage", "NDC Supported Protocol Message List : " + supportedList);
						if (supportedList != null && !supportedList.Equals(""))
						{
							string[] arrSupportedList = supportedList.Split(new char[] {','});
							if (arrSupportedList.Length != 0) 
							{
								System.Collections.Generic.List<ConnectionProtocolDTO> proL = new System.Collections.Generic.List<ConnectionProtocolDTO>();
								foreach (string supportedActiveList in arrSupportedList)
								{
									string name = supportedActiveList.Split(new char[] {':'})[0];
									string port = supportedActiveList.Split(new char[] {':'})[1];
									ConnectionProtocolDTO proobj = new ConnectionProtocolDTO(name, port);
									proL.Add(proobj);
								}
								CmonLogger.debugLog(className, "parseNDCStatusMessage", "Supported Protocol list captured from NDC: " + ndcServerInfo.getNDCAddressByConnectingMode() + ", List :" + supportedList);
								ndcServerStatusMessage.setNdcProtocolList(proL);
							}
						}
					}
					else if (status.StartsWith(NDCServerStatusMessage.PROTO_VERSION))
					{
						string protoValue = getValueFromArray(status);
						if (protoValue != null)
						{
							ndcServerStatusMessage.setProtoVersion(protoValue);
						}
					}
					else if (status.StartsWith(NDCServerStatusMessage.ERROR_CODE))
					{
						string errorCode = getValueFromArray(status);
						if (errorCode != null)
						{
							// A non-numeric or out-of-range error code also reaches the outer
							// catch and returns null for the whole status.
							ndcServerStatusMessage.setErrorCode(sbyte.Parse(errorCode));
						}
					}
					else if (status.StartsWith(NDCServerStatusMessage.ERROR_MSG))
					{
						string errorMsg = getValueFromArray(status);
						if (errorMsg != null)
						{
							ndcServerStatusMessage.setErrorMsg(errorMsg);
						}
					}
				}
				CmonLogger.infoLog(className, "parseNDCStatusMessage", "Response Recieved from NDC [" + ndcServerInfo.getActiveNDCAddress() + "] : " + ndcServerStatusMessage);
				return ndcServerStatusMessage;
			}
			catch (Exception exp)
			{
				CmonLogger.stackTraceLog(className, "parseNDCStatusMessage", "Exception", exp);
				return null;
			}
		}

		private string getValueFromArray(string data)
		{
			string returnValue = null;

			// the value itself can contain '=' (ex msg, disconnect reason), so everything after the first '=' is kept
			string[] valuelist = data.Split(new char[]{'='});
			// E.g. 'msg= a=b ' returns 'a=b', 'key=' returns an empty string, and text without '='
			// returns null, which the protoVersion, error code and error message branches test
			// for.
			if (valuelist.Length > 1)
			{
				returnValue = valuelist[1];
				for (int i = 2; i < valuelist.Length; i++)
				{
					returnValue += "=" + valuelist[i];
				}
			}
			if (returnValue != null)
			{
				returnValue = returnValue.Trim();
			}
			return returnValue;
		}
	}

}
