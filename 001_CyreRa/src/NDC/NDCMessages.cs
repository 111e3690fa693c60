/*
 * Builds the text commands sent to the NDC server, each a command name and a colon followed by
 * semicolon-separated key=value fields. The auth token and protocol version are read from the
 * ServerAgentHelper on every call, and field values are inserted exactly as passed.
 */
using CyreRa.common;
using System;
namespace CyreRa
{
	public class NDCMessages
	{
	   public static string getLPSConnAckMessage(ServerAgentHelper agentHelper, string testRun, string mointorId, string server)
	   {
		  // Every message except getPrePostDataMessage ends in a newline, which closes the
		  // command.
		  return "cmon_post_lps_rep:TR=" + testRun + ";MonitorId=" + mointorId + ";Server=" + server + ";authtoken=" + agentHelper.getAuthToken() + ";protoVer=" + agentHelper.getProtoVersion() + ";\n";
	   }

	   public static string getConfigMessage()
	   {

		  return "cmon_get_config_msg_req\n";
	   }

	   public static string getRunCommandResponseMessage(ServerAgentHelper agentHelper, string requestId)
	   {
		  return "cmon_post_data_req:type=6;authtoken=" + agentHelper.getAuthToken() + ";protoVer=" + agentHelper.getProtoVersion() + ";id=" + requestId + ";body=SESSION_STARTED;\n";
	   }

	   public static string getDataConnectionMessage(ServerAgentHelper agentHelper, string tierName, string serverName, string instanceName, string testrun)
	   {
		  return "cmon_data_msg_req:Tier=" + tierName + ";Server=" + serverName + ";Instance=" + instanceName + ";testrun=" + testrun + ";authtoken=" + agentHelper.getAuthToken() + ";protoVer=" + agentHelper.getProtoVersion() + ";\n";
	   }

	   //Because user may switch partition so on user side partition id may be same so we use unique id i.e current TS
	   public static string getPrePostDataMessage(string testRun)
	   {
		  // Ends right after "Data=" with no newline, so the caller must append the payload and
		  // the terminator. For example, TR=5 at 1700 ms gives
		  // "cmon_post_data_req:TR=5;TS=1700;Data=".
		  return "cmon_post_data_req:TR=" + testRun + ";TS=" + Convert.ToString(CmonUtils.getCurrentMilliSeconds()) + ";Data=";
	   }

	   public static string getDataHeartBeatMessage()
	   {
		  // The heartbeat carries only the timestamp and a bare HB flag with no value.
		  return "cmon_post_data_req:TS=" + Convert.ToString(CmonUtils.getCurrentMilliSeconds()) + ";HB" + ";\n";
	   }
	}
}
