/*
 * Reads the JSON configuration and turns it into a PostgreSQLLogConfiguration. parseConfigFile
 * takes the JSON as text, or reads it from a file under the sys folder when it is given an empty
 * string. It then takes the POSTGRESS_LOGS object, copies the separator and the vector column
 * positions, and builds one PostgreSQLLogMetricInfo per entry in Metrics, calling a setter only
 * for keys that are present. The configuration object is created once in the constructor and
 * reused, so a second call appends its vector indices and metrics to those already stored. Any
 * exception while reading or parsing is logged, and the method returns null.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CyreRa.postgreSQL.logs
{
	internal class PostgreSQLLogParser
	{
		private CmonLogger cmonLogger;
		private string className = "PostgreSQLLogParser";
		/// <summary>
		/// Shared across calls to parseConfigFile; its lists are only ever appended to.
		/// </summary>
		private PostgreSQLLogConfiguration postgressConfig;
		private int debugLevel;

		public PostgreSQLLogParser(CmonLogger cmonLogger, int debugLevel)
		{
			this.cmonLogger = cmonLogger;
			this.debugLevel = debugLevel;
			postgressConfig = new PostgreSQLLogConfiguration();
		}

		public virtual PostgreSQLLogConfiguration parseConfigFile(string config)
		{
			string methodName = "parseConfigFile";
			// At debug level 1 or more, entry to the method and each parsed metric are logged.
			if (debugLevel >= 1)
			{
				cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
			}
			try
			{
				JObject jsonConfig = null;
				// Only an empty, non-null string selects the file; a null string takes the else
				// branch and is passed to JObject.Parse.
				if (config != null && config.Length <= 0)
				{
					// Taking the directory twice gives the parent of the assembly's folder. For
					// example, an assembly at /opt/app/bin/a.dll resolves to
					// /opt/app/sys/PostgreSQLAccessLogConfiguration.json.
					string mysqlConfigFilePath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(PostgreSQLLogParser).Assembly.Location));
                    mysqlConfigFilePath = mysqlConfigFilePath + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + PostgresSQLLogConstants.POSTGRESS_CONFIGURATION_FILE;
					cmonLogger.monitorInfoLog(className, methodName, "Method Called. configFilePath = " + mysqlConfigFilePath);
					jsonConfig = JObject.Parse(File.ReadAllText(mysqlConfigFilePath));
				}
				else
				{
					jsonConfig = JObject.Parse(config);
				}
				if (jsonConfig == null)
				{
					cmonLogger.monitorDebugLog(className, methodName, "Monitor Config Response is null.");
					return null;
				}
				// Without a POSTGRESS_LOGS object the method still returns the configuration, with
				// its defaults such as the comma separator.
				if (jsonConfig.GetValue(PostgresSQLLogConstants.POSTGRESS_LOGS) != null)
				{
					JObject PostgreSQLLogData = (JObject) jsonConfig.GetValue(PostgresSQLLogConstants.POSTGRESS_LOGS);
					if (PostgreSQLLogData.GetValue(PostgresSQLLogConstants.DATA_SEPERATOR) != null)
					{
						// ToString on a JSON string value gives the bare text without quotes, so
						// "|" is stored as |.
						postgressConfig.setDataSepeartor(PostgreSQLLogData.GetValue(PostgresSQLLogConstants.DATA_SEPERATOR).ToString());
					} //Get DataSeperator
					if (PostgreSQLLogData.GetValue(PostgresSQLLogConstants.VECTOR_COLUMN_ID) != null)
					{
						// The cast throws if the value is not a JSON array, and the catch turns
						// that into a null result. Each element must convert to int.
						JArray vectorTableIndex = (JArray) PostgreSQLLogData.GetValue(PostgresSQLLogConstants.VECTOR_COLUMN_ID);
						for (int vti = 0; vti < vectorTableIndex.Count; vti++)
						{
							// Example: VectorColumnID [2,5] appends 2 and then 5.
							postgressConfig.setVectorNameIndex(vectorTableIndex[vti].ToObject<int>());
						}
					} // Get Vector Eleemnt
					if (PostgreSQLLogData.GetValue(PostgresSQLLogConstants.METRICS) != null)
					{
						JArray MysqlMetrics = (JArray) PostgreSQLLogData.GetValue(PostgresSQLLogConstants.METRICS);
						for (int mm = 0; mm < MysqlMetrics.Count; mm++)
						{
							PostgreSQLLogMetricInfo metricMetaData = new PostgreSQLLogMetricInfo();
							// Every metric key is optional; an absent key leaves the default set
							// in PostgreSQLLogMetricInfo.
							JObject metric = (JObject) MysqlMetrics[mm];
							// DestinationID picks the data-model position whose value printResult
							// emits for this metric.
							if (metric.GetValue(PostgresSQLLogConstants.DESTINATION_ID) != null)
							{
								metricMetaData.setDestID(metric.GetValue(PostgresSQLLogConstants.DESTINATION_ID).ToObject<int>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.ADD_BY) != null)
							{
								metricMetaData.setAddBy(metric.GetValue(PostgresSQLLogConstants.ADD_BY).ToObject<double>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.SUBTRACT_BY) != null)
							{
								metricMetaData.setSubBy(metric.GetValue(PostgresSQLLogConstants.SUBTRACT_BY).ToObject<double>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.DIVIDE_BY) != null)
							{
								metricMetaData.setDivideBy(metric.GetValue(PostgresSQLLogConstants.DIVIDE_BY).ToObject<double>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.MULTIPLY_BY) != null)
							{
								metricMetaData.setMultiplyBy(metric.GetValue(PostgresSQLLogConstants.MULTIPLY_BY).ToObject<double>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.DESCRIPTION) != null)
							{
								metricMetaData.setDescription(metric.GetValue(PostgresSQLLogConstants.DESCRIPTION).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.DATATYPE) != null)
							{
								metricMetaData.setDatatype(metric.GetValue(PostgresSQLLogConstants.DATATYPE).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.MAX_SIZE) != null)
							{
								// setMaxSize scales the value, so MaxSize 5 is stored as 5000.
								metricMetaData.setMaxSize(metric.GetValue(PostgresSQLLogConstants.MAX_SIZE).ToObject<int>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.CONVERT_TO) != null)
							{
								metricMetaData.setConvertTo(metric.GetValue(PostgresSQLLogConstants.CONVERT_TO).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.PUBLISH_METRIC) != null)
							{
								// Leaving PublishMetric out keeps the metric published.
								metricMetaData.setPublishMetric(metric.GetValue(PostgresSQLLogConstants.PUBLISH_METRIC).ToObject<bool>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.ENCODE) != null)
							{
								metricMetaData.setEncodeStatus(metric.GetValue(PostgresSQLLogConstants.ENCODE).ToObject<bool>());
							}
							//hascode
							if (metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_HASHCODE) != null)
							{
								metricMetaData.setConvertToHashCode(metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_HASHCODE).ToObject<bool>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.HASHCODE_ID) != null)
							{
								metricMetaData.setHashcodeID(metric.GetValue(PostgresSQLLogConstants.HASHCODE_ID).ToObject<int>());
							}
							//Convert to md5
							if (metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_MD5) != null)
							{
								metricMetaData.setConvertToMD5(metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_MD5).ToObject<bool>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_MD5_ID) != null)
							{
								metricMetaData.setConvertToMD5ID(metric.GetValue(PostgresSQLLogConstants.CONVERT_TO_MD5_ID).ToObject<int>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.ALTERNATE_VALUE) != null)
							{
								metricMetaData.setAlternateVal(metric.GetValue(PostgresSQLLogConstants.ALTERNATE_VALUE).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.GRAPH_TYPE) != null)
							{
								metricMetaData.setGraphType(metric.GetValue(PostgresSQLLogConstants.GRAPH_TYPE).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.REPLACE_BY) != null)
							{
								JArray strArray = (JArray) metric.GetValue(PostgresSQLLogConstants.REPLACE_BY);
								// The loop starts at index 1, so the first array element is not
								// stored: ["a","b","c"] keeps "b" and "c".
								for (int i = 1; i < strArray.Count; i++)
								{
									metricMetaData.setReplaceBy(strArray[i].ToString());
								}
							}

							if (metric.GetValue(PostgresSQLLogConstants.FORMULA) != null)
							{
								metricMetaData.setFormula(metric.GetValue(PostgresSQLLogConstants.FORMULA).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.DERIVED_METRIC_ID) != null)
							{
								JArray DerivedArray = (JArray) metric.GetValue(PostgresSQLLogConstants.DERIVED_METRIC_ID);
								// Like ReplaceBy, this loop starts at index 1, so the first ID in
								// the array is not stored.
								for (int i = 1; i < DerivedArray.Count; i++)
								{
									metricMetaData.setDerivedMetricID(DerivedArray[i].ToObject<int>());
								}
							}
							if (metric.GetValue(PostgresSQLLogConstants.FETCH_DATA) != null)
							{
								metricMetaData.setFetchData(metric.GetValue(PostgresSQLLogConstants.FETCH_DATA).ToObject<bool>());
							}
							if (metric.GetValue(PostgresSQLLogConstants.START_PATTERN) != null)
							{
								metricMetaData.setStartPattern(metric.GetValue(PostgresSQLLogConstants.START_PATTERN).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.END_PATTERN) != null)
							{
								metricMetaData.setEndPattern(metric.GetValue(PostgresSQLLogConstants.END_PATTERN).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.SKIP_START_PATTERN_LEN) != null)
							{
								metricMetaData.setSkipStartPattern(metric.GetValue(PostgresSQLLogConstants.SKIP_START_PATTERN_LEN).ToObject<bool>());
							}

							// These five keys are matched ignoring case, so digestlist also
							// matches. The other keys use the GetValue overload that needs an
							// exact match. This loop starts at 0 and keeps every element.
							if (metric.GetValue(PostgresSQLLogConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase) != null)
							{
								JArray strArray = (JArray) metric.GetValue(PostgresSQLLogConstants.DIGEST_LIST, StringComparison.CurrentCultureIgnoreCase);
								for (int i = 0; i < strArray.Count; i++)
								{
									metricMetaData.setDigestArr(strArray[i].ToString());
								}
							}
							if (metric.GetValue(PostgresSQLLogConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase) != null)
							{
								// Convert.ToBoolean works on the token's text, which is True or
								// False for a JSON boolean. Any other text throws FormatException,
								// and the whole call returns null.
								metricMetaData.setConvertDigest(Convert.ToBoolean(metric.GetValue(PostgresSQLLogConstants.CONVERT_DIGEST, StringComparison.CurrentCultureIgnoreCase).ToString()));
							}
							if (metric.GetValue(PostgresSQLLogConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase) != null)
							{
								metricMetaData.setReplDigestChar(metric.GetValue(PostgresSQLLogConstants.DIGEST_REPLACE_PATTERN, StringComparison.CurrentCultureIgnoreCase).ToString());
							}
							if (metric.GetValue(PostgresSQLLogConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase) != null)
							{
								metricMetaData.setDecode(Convert.ToBoolean(metric.GetValue(PostgresSQLLogConstants.DECODE_VAL, StringComparison.CurrentCultureIgnoreCase).ToString()));
							}
							if (metric.GetValue(PostgresSQLLogConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase) != null)
							{
								metricMetaData.setHtmlDecode(Convert.ToBoolean(metric.GetValue(PostgresSQLLogConstants.HTML_DECODE, StringComparison.CurrentCultureIgnoreCase).ToString()));
							}
							// This key is written here as a literal rather than a constant, and it
							// must match exactly.
							if (metric.GetValue("PrefixAppend") != null)
							{
								metricMetaData.setPrefixAppend(metric.GetValue("PrefixAppend").ToString());
							}

							// Writes one info line per metric, built from
							// PostgreSQLLogMetricInfo.ToString.
							if (debugLevel >= 1)
							{
								cmonLogger.monitorInfoLog(className, methodName, "Metric Info - " + metricMetaData.ToString());
							}
							// Metrics are appended in the order they appear in the JSON array.
							postgressConfig.setMetricMetaDataList(metricMetaData);
						}
					}
				}
				return postgressConfig;
			}
			catch (Exception e)
			{
				// A failure partway through leaves the metrics already added in postgressConfig,
				// but the caller gets null.
				cmonLogger.monitorStackTraceLog(className, methodName, "Exception in parsing json file - ", e);
				return null;
			}

		}
	}
}
