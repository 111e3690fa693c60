/*
 * Shared constants for the MongoDB monitor: configuration keys, metric key markers, placeholders
 * in ${NAME} form, encoding names and integer status codes. The executor compares metric keys with
 * MAIN_RESULT, COMMAND and PLAN using case-sensitive Equals. It compares metric descriptions with
 * SERVERNAME and TS_SINCE_EPOCH_TIME_DIFF ignoring case.
 */
using System;

namespace CyreRa.mongodb
{
    public class MongoDBConstants
    {
        
        public static readonly String CMD_EXECUTION_ERROR = "Error: Command execution error\n";
		
        /// <summary>
        /// Matched ignoring case against a keyless metric's description, which then takes the
        /// server name from configProp.
        /// </summary>
        public static readonly String SERVERNAME = "ServerName";

        public static readonly String VERSION = "Version";

        public static readonly String DATASEPERATOR = "DataSep";

        public static readonly String TYPE = "Type";

        public static readonly String VECTORCOLUMNID = "VecIdx";

        public static readonly String QUERIES = "Queries";  // change 2.0

        public static readonly String QUERY = "Query";  // change 2.0

        public static readonly String METRICS = "Metrics";// change 2.0

        public static readonly String METRIC_SOURCE = "MetrcSrc"; // change 2.0

        public static readonly String QUERYEXECINDEX = "QueryExecIndex"; // change 2.0

        public static readonly String KEY = "Key"; // change 2.0

        /// <summary>
        /// Default value of the configuration's type setting.
        /// </summary>
        public static readonly String RUN_COMMAND = "run_command";

        public static readonly String COLLECTION = "collection";

        public static readonly String INTERVAL = "$Interval";

        public static readonly String FIND = "find"; 

        public static readonly String GET_STATS = "getStats";

        /// <summary>
        /// MainResult keeps the whole document as JSON text. command and execStats are read from
        /// the BSON document, not from the JSON copy.
        /// </summary>
        public static readonly String MAIN_RESULT = "MainResult";// change 2.0

        public static readonly String COMMAND = "command"; // change 2.0

        public static readonly String PLAN = "execStats"; // change 2.0

        public static readonly String UTF_8 = "utf-8"; // change 2.0

        public static readonly String BASE64 = "base64"; // change 2.0

        public static readonly String DATABASE = "database"; // change 2.0

        /* change 2.0 - start */

        public static readonly String TIER = "${TIER}";

        public static readonly String SERVER = "${SERVER}";

        public static readonly String PORT = "${PORT}";

        public static readonly String DOLLAR_COLLECTION = "${COLLECTION}";

        public static readonly String DOLLAR_DATABASE = "${DATABASE}";
        /* change 2.0 - end */

        public static readonly int KB_TO_BYTES = 1024;// change 2.0

        /// <summary>
        /// Status codes are SUCCESS 0, CONN_ERROR 1 and FAIL 2, so a non-zero value does not always
        /// mean a connection problem.
        /// </summary>
        public static readonly int FAIL = 2;

        public static readonly int SUCCESS = 0;

        public static readonly int CONN_ERROR = 1;

        /// <summary>
        /// Matched ignoring case against a keyless metric's description, which then takes
        /// configProp's epoch time difference as its value.
        /// </summary>
        public static readonly String TS_SINCE_EPOCH_TIME_DIFF = "TSEpochTimeDiff";
    }
}
