/*
 * Holds shared status codes, version-check results, connection role names and size and timing
 * limits as public static fields. The same number is reused across groups: -1 is BREAK_CONNECTION,
 * CURRENT_NDC_VERSION_NOT_FOUND and NO_ACKNOWLEGDE, and -2 is both FAIL and
 * CURRENT_CMON_VERSION_NOT_FOUND. A code should therefore only be compared against constants from
 * its own group.
 */
using System;

namespace commonConnections.api
{
    public class Constants
    {
        /// <summary>
        /// These fields are static but not readonly, so assigning one anywhere changes it for every
        /// reader.
        /// </summary>
        public static sbyte BREAK_CONNECTION = -1;
        public static sbyte SUCCESS = 1;
        public static sbyte FAIL = -2;
        public static sbyte TEST_NOT_RUNNING = -5;
        public static sbyte TIME_OUT = 0;
        public static int maxDataConnectTime = 300000;

        public static sbyte CURRENT_NDC_VERSION_NOT_FOUND = -1;
        public static sbyte CURRENT_CMON_VERSION_NOT_FOUND = -2;
        public static sbyte INVALID_NDC_VERSION = -3;
        public static sbyte INVALID_CMON_VERSION = -4;

        public static sbyte SAME_VERSION = 0;
        public static sbyte NEED_TO_UPGRADE_CMON = 1;
        public static sbyte ERROR = 2;

        public static String SWITCH_NDC = "0";
        public static String ACTIVE_NDC = "1";

        public static int NDC_BACKUP_AVAILABLE = 0;

        public static sbyte NO_RUNNING_TEST = 0;
        public static sbyte ACKNOWLEGED_FOR_CLOSE = 1;
        public static sbyte ALREADY_CONNECTED = 2;
        public static sbyte NO_ACKNOWLEGDE = -1;

        public static System.String DATA_CONNECTION = "data";
        public static System.String CONTROL_CONNECTION = "control";
        public static System.String SERVER_SESSION_CONNECTION = "serverSession";
        public static System.String SERVER_SEND_FILE_CONNECTION = "Server_Send_File";

        /// <summary>
        /// Despite the names, both capacities hold 1,048,576.
        /// </summary>
        public static int BUFFER_CAPACITY_IN_MB = 1024 * 1024;
        public static int BUILDER_CAPACITY_IN_MB = 1024 * 1024;
        public static long SLEEP_INTERVAL = 1000;
        public static int LOOP_COUNT = 60;
        /// <summary>
        /// 1024 * 1024 * 100 gives 104,857,600.
        /// </summary>
        public static int MAX_LENGTH = 1024 * 1024 * 100;


    }
}
