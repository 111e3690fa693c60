using System;

namespace CyreRa
{
    public class TalvaRen
    {
        public static readonly int HEADER = 1;
        public static readonly int DATA = 0;

        public static readonly String RUN_CMD = "RUN_CMD";

        public static readonly String GET_CMON_INFO = "GET_CMON_INFO";

        public static readonly String GetNewFilesStart = "GetNewFilesStart";

        public static readonly String GetNewFiles = "GetNewFiles";

        public static readonly String GetFileSize = "GetFileSize";

        public static readonly String FTPFile = "FTPFile";

        public static readonly String CLOSE_SESSION = "CLOSE_SESSION";
        public static readonly String DownloadFile = "DownloadFile";
        public static readonly String UploadFile = "UploadFile";
        public static readonly String THREAD = "thread";

        public static readonly String HEAP = "heap";


        public static readonly String CHECK_PORT = "CHECK_PORT";

        public static readonly String RUN_CMD_EX = "RUN_CMD_EX";

        public static readonly String RUN_BATCH_JOB = "RUN_BATCH_JOB";
        public static readonly String DUMP_FILE = "DUMP_FILE";
        public static readonly String SKIP_SEARCH_ARGS = "SKIP_SEARCH_PATTERN";
        public bool isInbound = true;

        //Commands

        public static readonly String NSI_GET_JAVA_HEAP_DUMP = "nsi_get_java_heap_dump";
        public static readonly String NSI_GET_JAVA_INSTANCES = "nsi_get_java_instances";
        public static readonly String NSI_GET_JAVA_THREAD_DUMP = "nsi_get_java_thread_dump";

        public static readonly String EXECUTE_ONCE = "executeOnce";
        public static readonly String EXECUTE_EVERY_TIME = "executeEverytime";

        public static readonly String MssqlMon = "cm_mssql_db_stats";
        public static readonly String NginxMon = "cm_nginx_monitor";
        public static readonly String WIN_PERIPHERAL_MON = "wmi_peripheral_device_status.vbs";
        public static readonly String HTTP_URL_GROUP = "wmi_http_service_url.vbs";

        public static readonly String CPU_LOAD_MONITOR = "wmi_CPU_Load.vbs";

        public static readonly String PostgreSQLMonitor = "cm_postgreSQL_db_stats";
        public static readonly String WIN_NETWORK_USAGE_MON = "wmi_network_usage.vbs";
        public static readonly String WIN_EVENT_LOG_MON = "wmi_event_log.vbs";
        public static readonly String WIN_APP_POOL_WAS = "wmi_APP_POOL_WAS.vbs";

        public static readonly String LDAP_DISK_UTILIZATION = "wmi_ldap_disk_utilization.vbs";
        //DBBaseProducts
        public static readonly String CM_DB_MONITOR_STATS = "cm_db_monitor_stats";

        public static readonly String CM_POSTRESS_ACCESSLOG = "cm_postgres_accesslog";

        public static readonly String CM_GENERIC_DB_MONITOR = "cm_generic_db_monitor";

        public static readonly String WMI_CHECK_PATTERN_MONITOR = "wmi_check_pattern_monitor.vbs";

        public static readonly String CM_GENERIC_MONGODB_MONITOR = "cm_generic_mongodb_monitor";

        public static readonly String CM_REDIS_STATS = "cm_redis_stats";
        public static readonly String CM_GENERIC_JMX_MONITOR = "cm_generic_jmx_monitor";

        public static readonly int FAIL = 2;
        public static readonly int SUCCESS = 0;
        public static readonly int CONN_ERROR = 1;

        public static readonly sbyte MONITOR_NOT_RETRY = 0;
        public static readonly sbyte MONITOR_RETRY = 1;

        public static readonly String DB = "db";
        public static readonly String MSSQL = "mssql";
        public static readonly String MONGODB = "mongodb";

        public static readonly String MSSQL_SERVER_STATS = "server_stats";
        public static readonly String MSSQL_IO_STATS = "io_stats";
        public static readonly String MSSQL_PERF_STATS = "perf_stats";
        public static readonly String MSSQL_REPORT = "report";
        public static readonly String MSSQL_WAIT_STATS = "wait_stats";
        public static readonly String MSSQL_QUERY = "query";
        public static readonly String MSSQL_LOG_SPACE_STATS = "log_space_stats";
        public static readonly String MSSQL_BLOCKING_STATS = "blocking_stats";
        public static readonly String MSSQL_SERVICE_STATS = "service_stats";
        public static readonly String MSSQL_AGENT_JOB_STATS = "agent_job_stats";
        public static readonly String MSSQL_SERVICE_UPTIME_STATS = "service_uptime_stats";
        public static readonly String MSSQL_TEMB_DB_STATS = "tempdb_stats";
        public static readonly String MSSQL_TEMB_DB_STATS_MON = "tempdb_stats_mon";
        public static readonly String MSSQL_LOCKS_STATS = "locks_stats";
        public static readonly String MSSQL_SESSION_STATS = "session_stats";
        public static readonly String MSSQL_SERVER_NAME = "servername";
        public static readonly String MSSQL_IO_BY_FILE = "io_by_file";
        public static readonly String MSSQL_SERVER_STATS_REAL_TIME = "serverStats";
        public static readonly String MSSQL_AGENT_JOB_HISTORY_STATS = "agent_job_history_stats";
        public static readonly String MSSQL_MIRRORING_STATS = "mirroring_stats";
        public static readonly String MSSQL_DEADLOCK = "deadlock_stats";
        public static readonly String MSSQL_TABLE_SPACE_STATS = "table_space_stats";
        public static readonly String MSSQL_SESSION_WAIT_STATS = "session_wait_stats";
        public static readonly String MSSQL_DB_CONNECTION_STATS = "db_connection_stats";
        public static readonly String MSSQL_SERVER_CONFIGURATION_STATS = "server_configuration_stats";
        public static readonly String MSSQL_SQL_DB_CONNECTION_STATS = "sql_db_connection_stats";
        public static readonly String MSSQL_SQL_CONFIGURATION_STATS = "sql_configuration_stats";
        public static readonly String MSSQL_ACTUAL_EXECUTION_PLAN = "actual_plan";
        public static readonly String MSSQL_RING_BUFFER_SCRIPT = "RingBuffer";
        public static readonly String MSSQL_QUERY_SCRIPT = "Default";

        public static readonly String CMD_EXECUTED_SUCCESSFULY = "Command executed successfully" + "\n";
        public static readonly String CMD_EXECUTION_ERROR = "Error: Command execution error" + "\n";
        public static readonly String CMD_SECURE_EXECUTION_ERROR = "Error: Secure Cmon" + "\n";
        public static readonly String CONNECTON_STATUS_SUCCESSFULLY = "Host is reachable" + "\n";
        public static readonly String ACESS_PRIVILAGES = "User is not allowed to run this command as per the security rules" + "\n";
        public static readonly String UPGRADE_PRIVILAGES = "User is not allowed to upgrade non secure cmon as secure cmon is installed" + "\n";

        /* bug 55300 - if invalid port is given for connection ststus then logs shows: Error: command execution error */
        public static readonly String OUTOFRANGE_PORT = "Port is invalid" + "\n";

        /* bug 55753 - Error: Hmir module is not running if db is offline */
        public static readonly String DB_ERR_OFFLINE_MSG="cannot be opened because it is offline";
        public static float MAX_VALUE = -1;

        public static byte SEND = 1;
        public static byte RECEIVE = 2;
    }
}
