using System;

/**
 * Constants of the DB monitors: for cm_db_monitor_stats / db: the stats types, JSON keys of sys/DBMon.json and of the
 * -Y monitor configuration, query place holders and compare operators.
 */
namespace CyreRa.dbmonitors
{
    public class DBConstants
    {
        public static readonly String CMD_EXECUTION_ERROR = TalvaRen.CMD_EXECUTION_ERROR;

        // Configuration file read when no -Y configuration is given (<HOME>/sys/)
        public static readonly String DB_CONFIGURATION_FILE = "DBMon.json";

        // Stats types handled apart
        public static readonly String QUERY = "query";
        public static readonly String SERVERNAME = "servername";

        // Monitor types (-m), they choose the driver
        public static readonly String POSTGRES = "postgres";
        public static readonly String MYSQL = "mysql";
        public static readonly String MARIADB = "mariadb";
        public static readonly String MSSQL = "mssql";
        public static readonly String SQLSERVER = "sqlserver";

        // Place holders of tier and server (replaced by the monitor vector name)
        public static readonly String TIER = "${TIER}";
        public static readonly String SERVER = "${SERVER}";

        // Place holders in queries
        public static readonly String TEST_RUN = "${TEST_RUN}";
        public static readonly String ROWS_LIMIT = "${ROWS_LIMIT}";

        // JSON keys
        public static readonly String CYRERA_CONNECTION_URL = "CONNECTION_URL";
        public static readonly String SERVERNAME_LIST = "SERVERNAME_LIST";
        public static readonly String CUMULATIVE = "Cumulative";
        public static readonly String FETCH_ROW_WISW_DATA = "FetchRowWiseData";
        public static readonly String KEYCOLUMN = "KeyColumn";
        public static readonly String VALIDATE_COLUMN = "ValidateColumn";
        public static readonly String COMPARE = "Compare";
        public static readonly String IS_FIRST_TIME = "IsFirstTime";
        public static readonly String EXECUTE_MULTIPLE_QUERY = "ExecuteMultipleQuery";
        public static readonly String FIRST_TIME_QUERY = "FirstTimeQuery";
        public static readonly String MULTIPLE_QUERIES = "MultipleQueries";
        public static readonly String DIGEST_LIST = "DigestList";
        public static readonly String CONVERT_DIGEST = "ConvertDigest";
        public static readonly String DIGEST_REPLACE_PATTERN = "ReplacePattern";
        public static readonly String DECODE_VAL = "Decode";
        public static readonly String HTML_DECODE = "HtmlDecode";
        public static readonly String MAPPING_LIST = "MappingList";

        // Values of "Compare" (cumulative stats: a row is reported when its validate column compares so with the previous one)
        public static readonly String LESS_THAN = "<";
        public static readonly String LESS_THAN_EQUAL_TO = "<=";
        public static readonly String GREATER_THAN = ">";
        public static readonly String GREATER_THAN_EQUAL_TO = ">=";
        public static readonly String EQUAL = "=";
        public static readonly String NOT_EQUAL_TO = "!=";

        // Values of a metric "GraphType" computed between two samples of the same vector
        public static readonly String GRAPH_TYPE_DIFF = "diff";
        public static readonly String GRAPH_TYPE_RATE = "rate";

        // Returned by queryToExecute when an execute-once query has already run
        public static readonly String SUCCESS = "SUCCESS";

        // Key of the per database error map when no database is given
        public static readonly String sampleDB = "SampleDB";

        public static readonly String NAN = "NaN";

        public static readonly String NA = "NA";
    }
}
