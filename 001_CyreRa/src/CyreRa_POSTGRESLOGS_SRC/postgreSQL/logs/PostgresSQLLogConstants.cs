/*
 * Lists the strings the configuration code depends on: the configuration file name and the JSON
 * keys that PostgreSQLLogParser looks up. The JSON must use these keys letter for letter. Most
 * lookups are exact-case, while DigestList, ConvertDigest, ReplacePattern, Decode and HtmlDecode
 * are matched ignoring case. Changing a value here changes which JSON key is read.
 */
namespace CyreRa.postgreSQL.logs
{
    public class PostgresSQLLogConstants
	{
		/// <summary>
		/// The parser reads this file from the sys folder under the parent of the assembly's
		/// directory when it gets an empty config string.
		/// </summary>
		public static readonly string POSTGRESS_CONFIGURATION_FILE = "PostgreSQLAccessLogConfiguration.json";

		/// <summary>
		/// Top-level object holding all log settings; without it the parser returns only defaults.
		/// </summary>
		public static readonly string POSTGRESS_LOGS = "POSTGRESS_LOGS";

		/// <summary>
		/// When the separator is a comma, printResult removes the trailing one from its output.
		/// </summary>
		public static readonly string DATA_SEPERATOR = "DataSeperator";

		public static readonly string VECTOR_COLUMN_ID = "VectorColumnID";

		public static readonly string METRICS = "Metrics";

		public static readonly string COLUMN_ID = "ColumnID";

		/// <summary>
		/// Its value is the data-model position that printResult matches against.
		/// </summary>
		public static readonly string DESTINATION_ID = "DestinationID";

		public static readonly string FETCH_DATA = "FetchData";

		public static readonly string ENCODE = "Encode";

		public static readonly string DESCRIPTION = "Description";

		public static readonly string ALTERNATE_VALUE = "AlternateValue";

		public static readonly string CONVERT_TO_MD5 = "ConvertToMD5";

		public static readonly string CONVERT_TO_MD5_ID = "ConvertToMD5ID";

		public static readonly string CONVERT_TO_HASHCODE = "ConvertTotHascode";

		public static readonly string HASHCODE_ID = "HasCodeID";

		/// <summary>
		/// Scaled by 1000 when stored.
		/// </summary>
		public static readonly string MAX_SIZE = "MaxSize";

		public static readonly string ADD_BY = "AddBy";

		public static readonly string SUBTRACT_BY = "SubtractBy";

		public static readonly string MULTIPLY_BY = "MultiplyBy";

		public static readonly string DIVIDE_BY = "DivideBy";

		public static readonly string DATATYPE = "DataTye";

		public static readonly string CONVERT_TO = "ConvertTo";

		public static readonly string PUBLISH_METRIC = "PublishMetric";

		public static readonly string GRAPH_TYPE = "GraphType";

		/// <summary>
		/// For this key and DerivedMetricID, the parser skips the first array element.
		/// </summary>
		public static readonly string REPLACE_BY = "ReplaceBy";

		public static readonly string FORMULA = "Formula";

		public static readonly string DERIVED_METRIC_ID = "DerivedMetricID";

		public static readonly string START_PATTERN = "StartPattern";
		public static readonly string END_PATTERN = "EndPattern";
		public static readonly string SKIP_START_PATTERN_LEN = "SkipStartPatternLen";
		public static readonly string CONVERT_DIGEST = "ConvertDigest";
		public static readonly string DIGEST_LIST = "DigestList";
		public static readonly string DIGEST_REPLACE_PATTERN = "ReplacePattern";
		public static readonly string DECODE_VAL = "Decode";

		public static readonly string SPACE = "space";
		public static readonly string NOSPACE = "nospace";
		public static readonly string HTML_DECODE = "HtmlDecode";
		public static readonly string MULTISPACE = "multispace";
		public static readonly string NEWLINE = "newline";
		public static readonly string CARRAIGE_RETURN = "carriagereturn";
		public static readonly string NEWLINE_CARRAIGE_RETURN = "newlinecarriagereturn";

		public static readonly string TIER = "${TIER}";
		public static readonly string SERVER = "${SERVER}";
	}
}
