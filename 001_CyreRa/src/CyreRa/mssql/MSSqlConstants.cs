/*
 * Central string keys and codes for the SQL Server monitor: stat-type names (several with a
 * separate _V2 key), script names, the configuration file name, numeric result codes and fixed
 * error text. MSSqlPerfStatsDataReader uses MSSQL_SERVER_NAME to decide which decoded queries it
 * skips; the other values are plain lookups with no behavior of their own.
 */
namespace CyreRa.mssql {
	using System;

	/// <summary>
	/// Members are static readonly rather than const, so their values are read at run time and
	/// cannot appear as switch case labels or attribute arguments.
	/// </summary>
	public class MSSqlConstants {

		public static readonly String MSSQL = "mssql";
		public static readonly String MSSQL_SERVER_STATS = "server_stats";
		public static readonly String MSSQL_IO_STATS = "io_stats";
		public static readonly String MSSQL_PERF_STATS = "perf_stats";
		public static readonly String MSSQL_REPORT = "report";
		public static readonly String MSSQL_REPORT_V2 = "report_v2";
		public static readonly String MSSQL_WAIT_STATS = "wait_stats";
		public static readonly String MSSQL_WAIT_STATS_V2 = "wait_stats_v2";
		public static readonly String MSSQL_LOG_SPACE_STATS = "log_space_stats";
		public static readonly String MSSQL_BLOCKING_STATS = "blocking_stats";
		public static readonly String MSSQL_BLOCKING_STATS_V2 = "blocking_stats_v2";
		public static readonly String MSSQL_SERVICE_STATS = "service_stats";
		public static readonly String MSSQL_SERVICE_STATS_V2 = "service_stats_v2";
		public static readonly String MSSQL_AGENT_JOB_STATS = "agent_job_stats";
		public static readonly String MSSQL_AGENT_JOB_STATS_V2 = "agent_job_stats_v2";
		public static readonly String MSSQL_SERVICE_UPTIME_STATS = "service_uptime_stats";
		public static readonly String MSSQL_TEMB_DB_STATS = "tempdb_stats";
		public static readonly String MSSQL_TEMB_DB_STATS_V2 = "tempdb_stats_v2";
		public static readonly String MSSQL_TEMB_DB_STATS_MON = "tempdb_stats_mon";
		public static readonly String MSSQL_LOCKS_STATS = "locks_stats";
		public static readonly String MSSQL_TABLE_SPACE_STATS = "table_space_stats";
		public static readonly String MSSQL_LOCKS_STATS_V2 = "locks_stats_v2";
		public static readonly String MSSQL_SESSION_STATS = "session_stats";
		public static readonly String MSSQL_SESSION_STATS_V2 = "session_stats_v2";
		public static readonly String MSSQL_SERVER_NAME = "servername";
		public static readonly String MSSQL_IO_BY_FILE = "io_by_file";
		public static readonly String MSSQL_IO_BY_FILE_V2 = "io_by_file_v2";
		/// <summary>
		/// Unlike the other stat keys this value is camelCase, so an exact comparison must use
		/// "serverStats" as written.
		/// </summary>
		public static readonly String MSSQL_SERVER_STATS_REAL_TIME = "serverStats";
		public static readonly String MSSQL_AGENT_JOB_HISTORY_STATS = "agent_job_history_stats";
		public static readonly String MSSQL_AGENT_JOB_HISTORY_STATS_V2 = "agent_job_history_stats_v2";
		public static readonly String MSSQL_MIRRORING_STATS = "mirroring_stats";
		public static readonly String MSSQL_DEADLOCK = "deadlock_stats";
		public static readonly String MSSQL_DEADLOCK_V2 = "deadlock_stats_v2";
		public static readonly String MSSQL_QUERY = "query";
		public static readonly String MSSQL_SESSION_WAIT_STATS = "session_wait_stats";
		public static readonly String MSSQL_SESSION_WAIT_STATS_V2 = "session_wait_stats_v2";
		public static readonly String MSSQL_DB_CONNECTION_STATS = "db_connection_stats";
		public static readonly String MSSQL_DB_CONNECTION_STATS_V2 = "db_connection_stats_v2";
		public static readonly String MSSQL_SERVER_CONFIGURATION_STATS = "server_configuration_stats";
		public static readonly String MSSQL_SQL_DB_CONNECTION_STATS = "sql_db_connection_stats";
		public static readonly String MSSQL_SQL_CONFIGURATION_STATS = "sql_configuration_stats";
		public static readonly String MSSQL_ACTUAL_EXECUTION_PLAN = "actual_plan";
		public static readonly String MSSQL_ACTUAL_EXECUTION_PLAN_V2 = "actual_plan_v2";

		public static readonly String MSSQL_RING_BUFFER_SCRIPT = "RingBuffer";
		public static readonly String MSSQL_QUERY_SCRIPT = "Default";

		public static readonly String MSSQL_CONFIGURATION_FILE = "MSSqlConfiguration.json";

		/// <summary>
		/// The result codes are not declared in numeric order: SUCCESS is 0, CONN_ERROR is 1 and
		/// FAIL is 2.
		/// </summary>
		public static readonly int FAIL = 2;
		public static readonly int SUCCESS = 0;
		public static readonly int CONN_ERROR = 1;

		/// <summary>
		/// Ends with a newline, so text built from it is already line-terminated.
		/// </summary>
		public static readonly String CMD_EXECUTION_ERROR = "Error: Command execution error\n";
		/// <summary>
		/// A phrase rather than a full message, suited to a substring test on error text.
		/// </summary>
		public static readonly String DB_ERR_OFFLINE_MSG = "cannot be opened because it is offline";
	}
}
