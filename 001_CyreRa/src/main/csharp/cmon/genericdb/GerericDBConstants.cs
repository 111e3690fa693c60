using System;

/**
 * Constants of the generic DB monitor (cm_generic_db_monitor): keys of its monitor configuration (-f file or -Y) and
 * of sys/GenericDBConfiguration.json, and the tier and server place holders (replaced by the monitor vector name).
 */
namespace CyreRa.genericdb
{
    public class GerericDBConstants
    {
        public static readonly String GENERIC_DB_CONFIGURATION_FILE = "GenericDBConfiguration.json";
        public static readonly String CONNECTION_URL = "CONNECTION_URL";

        public static readonly String TIER = "${TIER}";
        public static readonly String SERVER = "${SERVER}";

        public static readonly String DRIVER_CLASS = "driver-class";
        public static readonly String URL = "url";
        public static readonly String USERNAME = "database-username";
        public static readonly String PASSWORD = "database-password";
        public static readonly String IS_PASSWORD_ENCRYPTED = "is-password-encrypted";
        public static readonly String QUERY = "query";
        public static readonly String MONITOR_TYPE = "monitor-type";
        public static readonly String VECTOR_COL_IDX = "vector-index";
        public static readonly String QUALATRA_EPOC_DIFF = "qualatra-epoch-diff";
        public static readonly String DISABLE_DELETE_VECTOR = "disable-delete-vector";
        public static readonly String TESTRUN = "test-run-number";
        public static readonly String DEFAULT_VAL = "default-value";
        public static readonly String METRIC_MAPPING = "metric-mapping";
        public static readonly String COL_INDEX = "column-index";
        public static readonly String GRAPH_IDX = "graph-index";
        public static readonly String FORMULA = "formula";
        public static readonly String MAPPING = "mapping";
        // keys of the formula object, also the keys of MappedProperty's formula map read by GenericDBMonDataParser
        public static readonly String MULTIPLY_BY = "multiplyby";
        public static readonly String DIVIDE_BY = "divideby";
        public static readonly String TRUE = "true";
        public static readonly String NA = "NA";
    }
}
