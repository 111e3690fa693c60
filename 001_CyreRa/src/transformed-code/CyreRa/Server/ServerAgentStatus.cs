/*
 * Holds the shared status codes, timing limits and connection-type names that Server Agent code
 * compares against; it has no behaviour of its own.
 */
namespace CyreRa
{
	/// <summary>
	/// Status codes and connection type names used by the Server Agent. </summary>
	public class ServerAgentStatus
	{
		// AGENT CONNECTION STATUS
		public const sbyte BREAK_CONNECTION = -1;
		public const sbyte SUCCESS = 1;
		public const sbyte FAIL = -2;
		public const sbyte TIME_OUT = 0;
		/// <summary>
		/// Five minutes in milliseconds (300,000); retryInterval below is 10,000 ms.
		/// </summary>
		public const int maxDataConnectTime = 5 * 60 * 1000;
		public const int retryInterval = 10 * 1000;

		// RESULT OF HANDLING A CONTROLLER MESSAGE OR A CONNECTION STEP
		public const sbyte COMPLETED = 1;
		/// <summary>
		/// COMPLETED and CONNECTION_RETRY reuse the values of SUCCESS and BREAK_CONNECTION (1 and
		/// -1), so a raw value alone does not show which set it came from.
		/// </summary>
		public const sbyte CONNECTION_RETRY = -1;

		/// <summary>
		/// Unlike the const values above, which are fixed when callers compile, these static fields
		/// are read at run time and can be reassigned.
		/// </summary>
		public static sbyte REROUTE_CONNECTION = 4;
		public static sbyte CURRENT_NDC_VERSION_NOT_FOUND = -1;
		public static sbyte CURRENT_CMON_VERSION_NOT_FOUND = -2;
		public static sbyte INVALID_NDC_VERSION = -3;
		public static sbyte INVALID_CMON_VERSION = -4;
		public static sbyte SAME_VERSION = 0;
		public static sbyte NEED_TO_UPGRADE_CMON = 1;
		public static sbyte ERROR = 2;
		public static string SWITCH_NDC = "0";
		public static string ACTIVE_NDC = "1";
		public static int NDC_BACKUP_AVAILABLE = 0;
		public static sbyte NO_RUNNING_TEST = 0;
		public static sbyte ACKNOWLEGED_FOR_CLOSE = 1;
		public static sbyte ALREADY_CONNECTED = 2;
		public static sbyte NO_ACKNOWLEGDE = -1;
		public static string DATA_CONNECTION = "data";
		public static string CONTROL_CONNECTION = "control";
		public static string SERVER_SESSION_CONNECTION = "serverSession";
		public static string SERVER_SEND_FILE_CONNECTION = "Server_Send_File";
		public static string AUTO_CMON_BUILD_UPGRADE = "AUTO_CMON_BUILD_UOGRADE";
	}

}
