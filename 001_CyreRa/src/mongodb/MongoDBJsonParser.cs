/*
 * Turns one stats type's JSON configuration into a MongoDBConfiguration tree. The JSON is either
 * passed in by the caller or read by the other constructor from that stats type's entry in a
 * shared configuration file. monConfigJsonParser reads the top-level vector column IDs, data
 * separator and type. For each entry of the queries array it then builds a
 * MongoDBQueryConfiguration from query infos, a metric source and metric infos. Key lookups ignore
 * case, except ExcKey. Any parse or cast failure is logged, and the method returns null.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreRa.mongodb
{
	public class MongoDBJsonParser
	{
		private readonly String className = "MongoDBJsonParser";
		/// <summary>
		/// Created once per parser by either constructor, filled by monConfigJsonParser and
		/// returned from it.
		/// </summary>
		private readonly MongoDBConfiguration config;
		private CmonLogger cmonLogger;
		/// <summary>
		/// Null when the file-based constructor could not find or read the stats type's entry.
		/// </summary>
		private String monConfigJson;
		private int debugLevel;

		/// <summary>
		/// Reads the configuration at construction time and does not throw if that fails, so a bad
		/// file only shows up later when parsing returns null.
		/// </summary>
		public MongoDBJsonParser (CmonLogger cmonLogger, int debugLevel, String statsType)
		{
			this.cmonLogger = cmonLogger;
			this.debugLevel = debugLevel;
			this.config = new MongoDBConfiguration ();
			this.monConfigJson = readConfigFile (statsType);
		}

		// configuration of the stats type in <HOME>/sys/MongoDBConfiguration.json, used when the monitor is given none
		private String readConfigFile (String statsType)
		{
			// Goes two directory levels up from the assembly file, so an assembly at
			// /app/bin/x.dll resolves to /app/sys/MongoDBConfiguration.json.
			String filePath = Path.GetDirectoryName (Path.GetDirectoryName (typeof (MongoDBJsonParser).Assembly.Location)) + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + "MongoDBConfiguration.json";
			try {
				// The stats type name is matched ignoring case, and the token is turned back into
				// JSON text because monConfigJsonParser parses a string.
				JToken statsConfig = JObject.Parse (File.ReadAllText (filePath)).GetValue (statsType, StringComparison.CurrentCultureIgnoreCase);
				if (statsConfig == null) {
					cmonLogger.monitorErrorLog (className, "readConfigFile", "Stats type [" + statsType + "] is not configured in " + filePath);
					return null;
				}
				return statsConfig.ToString ();
			} catch (Exception e) {
				cmonLogger.monitorErrorLog (className, "readConfigFile", "Unable to read configuration file " + filePath + " - " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Takes ready-made JSON text and does no file access.
		/// </summary>
		public MongoDBJsonParser (String monConfigJson, CmonLogger cmonLogger, int debugLevel)
		{
			this.monConfigJson = monConfigJson;
			this.cmonLogger = cmonLogger;
			this.debugLevel = debugLevel;
			this.config = new MongoDBConfiguration ();
		}

		/// <summary>
		/// Fills the parser's configuration object from monConfigJson and returns it, or returns
		/// null after logging. A null monConfigJson makes JObject.Parse throw, which ends in the
		/// catch.
		/// </summary>
		public MongoDBConfiguration monConfigJsonParser()
		{
			String MethodName = "monConfigJsonParser";
			cmonLogger.monitorDebugLog(className, MethodName, "Method Called. monConfigJson = " + monConfigJson);

			// Everything below sits in this one try, so a wrong JSON shape makes the casts throw
			// and a malformed number or boolean makes Parse throw, and either one fails the whole
			// configuration.
			try {
				JObject monInfoJson = JObject.Parse (monConfigJson);

				if (monInfoJson == null) {
					cmonLogger.monitorErrorLog (className, MethodName, "monConfigJson = " + monConfigJson + " is not in JSON format");
					return null;
				}

				if (monInfoJson.GetValue (MongoDBConstants.VECTORCOLUMNID, StringComparison.CurrentCultureIgnoreCase) != null) {
					// The value must be a JSON array, or the cast throws. Elements are passed one
					// at a time in array order.
					var vecColIDArray = (JArray)monInfoJson.GetValue (MongoDBConstants.VECTORCOLUMNID, StringComparison.CurrentCultureIgnoreCase);

					for (var j = 0; j < vecColIDArray.Count (); j++) {
						config.setVecColID (vecColIDArray [j].ToString ());
					}
				}
				if (monInfoJson.GetValue (MongoDBConstants.DATASEPERATOR, StringComparison.CurrentCultureIgnoreCase) != null) {
					// For a JSON string token, ToString yields the bare text without quotes.
					// Objects or arrays would yield their JSON text.
					config.setDataSeperator (monInfoJson.GetValue (MongoDBConstants.DATASEPERATOR, StringComparison.CurrentCultureIgnoreCase).ToString ());
				}

				if (monInfoJson.GetValue (MongoDBConstants.TYPE, StringComparison.CurrentCultureIgnoreCase) != null) {
					config.setType (monInfoJson.GetValue (MongoDBConstants.TYPE, StringComparison.CurrentCultureIgnoreCase).ToString ());
				}

				if (monInfoJson.GetValue (MongoDBConstants.QUERIES, StringComparison.CurrentCultureIgnoreCase) != null) {
					// Each element must be a JSON object. It becomes one MongoDBQueryConfiguration
					// holding its query infos, metric source and metrics.
					var queriesArray = (JArray)monInfoJson.GetValue (MongoDBConstants.QUERIES, StringComparison.CurrentCultureIgnoreCase);

					for (var i = 0; i < queriesArray.Count (); i++) {
						// A new query configuration per entry, so nothing carries over from one
						// entry to the next.
						MongoDBQueryConfiguration queryConfig = new MongoDBQueryConfiguration ();
						var queryinfoObj = (JObject)queriesArray [i];

						if (queryinfoObj.GetValue (MongoDBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase) != null) {
							var queryArray = (JArray)queryinfoObj.GetValue (MongoDBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase);

							for (var l = 0; l < queryArray.Count (); l++) {

								var qInfo = (JObject)queryArray [l];
								// One MongoDBQueryInfo per element of the entry's query array.
								// Keys that are absent leave that object's defaults in place.
								MongoDBQueryInfo qi = new MongoDBQueryInfo ();

								if (qInfo.GetValue ("Min", StringComparison.CurrentCultureIgnoreCase) != null) {
									// int.Parse works on the token's text, so both 3 and "3" give
									// 3, while 3.5 throws and fails the parse.
									qi.setMinVer (int.Parse (qInfo.GetValue ("Min", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (qInfo.GetValue ("Max", StringComparison.CurrentCultureIgnoreCase) != null) {
									qi.setMaxVer (int.Parse (qInfo.GetValue ("Max", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (qInfo.GetValue ("EveryTime", StringComparison.CurrentCultureIgnoreCase) != null) {
									// JSON true prints as "True", and bool.Parse accepts either
									// case. Any other text throws.
									qi.setExecuteEveryTime (bool.Parse (qInfo.GetValue ("EveryTime", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (qInfo.GetValue ("ExcOnce", StringComparison.CurrentCultureIgnoreCase) != null) {
									qi.setExecuteOnce (bool.Parse (qInfo.GetValue ("ExcOnce", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (qInfo.GetValue ("Fltr", StringComparison.CurrentCultureIgnoreCase) != null) {
									// The filter is stored as the raw JArray and is not converted.
									qi.setFilter ((JArray)qInfo.GetValue ("Fltr", StringComparison.CurrentCultureIgnoreCase));
								}
								if (qInfo.GetValue ("ExecAt", StringComparison.CurrentCultureIgnoreCase) != null) {
									qi.setExecAt (qInfo.GetValue ("ExecAt", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (qInfo.GetValue ("PQuery", StringComparison.CurrentCultureIgnoreCase) != null) {
									qi.setPredefinedQuery (qInfo.GetValue ("PQuery", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (qInfo.GetValue ("Query", StringComparison.CurrentCultureIgnoreCase) != null) {
									qi.setQuery (qInfo.GetValue ("Query", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								// Called once per query info, inside the loop.
								queryConfig.setQueryInfo (qi);

								if (debugLevel >= CmonLogger.DEBUG) {
									cmonLogger.monitorDebugLog(className, MethodName, "Query Configuration after parsing query= " + queryConfig.ToString());
								}
							}
						}

						if (queryinfoObj.GetValue (MongoDBConstants.METRIC_SOURCE, StringComparison.CurrentCultureIgnoreCase) != null) {

							// MetricSrc must be a single JSON object, not an array. At most one
							// metric source is set per query entry.
							var metarcSrcInfo = (JObject)queryinfoObj.GetValue (MongoDBConstants.METRIC_SOURCE, StringComparison.CurrentCultureIgnoreCase);
							MongoDBMetricSourceInfo metarcSrc = new MongoDBMetricSourceInfo ();

							if (metarcSrcInfo.GetValue ("Typ", StringComparison.CurrentCultureIgnoreCase) != null) {
								metarcSrc.setType (metarcSrcInfo.GetValue ("Typ", StringComparison.CurrentCultureIgnoreCase).ToString ());
							}
							if (metarcSrcInfo.GetValue ("Key", StringComparison.CurrentCultureIgnoreCase) != null) {
								metarcSrc.setKey (metarcSrcInfo.GetValue ("Key", StringComparison.CurrentCultureIgnoreCase).ToString ());
							}
							if (metarcSrcInfo.GetValue ("SubTyp", StringComparison.CurrentCultureIgnoreCase) != null) {
								metarcSrc.setSubType (metarcSrcInfo.GetValue ("SubTyp", StringComparison.CurrentCultureIgnoreCase).ToString ());
							}

							queryConfig.setMetricSrcInfo (metarcSrc);

							if (debugLevel >= CmonLogger.DEBUG) {
								cmonLogger.monitorDebugLog(className, MethodName, "Query Configuration after parsing  metric source= " + queryConfig.ToString());
							}
						}

						// Counts this entry's metrics whose publish flag ends up true. Publishing
						// defaults to true, so three metrics with one set to PubMetrc false give
						// 2.
						int nanValueCount = 0;

						if (queryinfoObj.GetValue (MongoDBConstants.METRICS, StringComparison.CurrentCultureIgnoreCase) != null) {
							var metaricsArray = (JArray)queryinfoObj.GetValue (MongoDBConstants.METRICS, StringComparison.CurrentCultureIgnoreCase);

							for (var j = 0; j < metaricsArray.Count (); j++) {

								var metricsInfoObj = (JObject)metaricsArray [j];
								MongoDBMetricInfo metricInfo = new MongoDBMetricInfo ();

								if (metricsInfoObj.GetValue ("Key", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setKey (metricsInfoObj.GetValue ("Key", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (metricsInfoObj.GetValue ("DId", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setDestinationId (int.Parse (metricsInfoObj.GetValue ("DId", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Enc", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setEncode (bool.Parse (metricsInfoObj.GetValue ("Enc", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Dec", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setDecode (bool.Parse (metricsInfoObj.GetValue ("Dec", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Agrthm", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setAlgorithm (metricsInfoObj.GetValue ("Agrthm", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (metricsInfoObj.GetValue ("MxSz", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setMaxSize (int.Parse (metricsInfoObj.GetValue ("MxSz", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("AltVal", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setAlternateValue (metricsInfoObj.GetValue ("AltVal", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (metricsInfoObj.GetValue ("Desc", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setDesc (metricsInfoObj.GetValue ("Desc", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								// Unlike the other keys, this lookup matches ExcKey by exact case
								// only.
								if (metricsInfoObj.GetValue ("ExcKey") != null) {
									var excludeKeys = (JArray)metricsInfoObj.GetValue ("ExcKey");
									for (var k = 0; k < excludeKeys.Count (); k++) {
										// The setter receives the array length and the position,
										// so the first call sizes the target array and later calls
										// fill their slots: ["a","b"] fills slot 0 with "a" and
										// slot 1 with "b".
										metricInfo.setExcludeKey (excludeKeys [k].ToString (), excludeKeys.Count (), k);
									}
								}

								if (metricsInfoObj.GetValue ("IsMD5", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setConvertToMD5 (bool.Parse (metricsInfoObj.GetValue ("IsMD5", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("MD5ID", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setConvertToMD5ID (int.Parse (metricsInfoObj.GetValue ("MD5ID", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("RepFiltr", StringComparison.CurrentCultureIgnoreCase) != null) {
									var replaceFilters = (JArray)metricsInfoObj.GetValue ("RepFiltr", StringComparison.CurrentCultureIgnoreCase);
									for (var k = 0; k < replaceFilters.Count (); k++) {
										metricInfo.setReplaceFilter(replaceFilters[k].ToString(), replaceFilters.Count (), k);
									}
								}
								if (metricsInfoObj.GetValue ("RepPttrn", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setReplacePattern (metricsInfoObj.GetValue ("RepPttrn", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (metricsInfoObj.GetValue ("PubMetrc", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setPublishMetric (bool.Parse (metricsInfoObj.GetValue ("PubMetrc", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Div", StringComparison.CurrentCultureIgnoreCase) != null) {
									// These parse the token text as a double, so both 1024 and
									// "1024" are accepted.
									metricInfo.setDivideBy (double.Parse (metricsInfoObj.GetValue ("Div", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Mul", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setMultiplyBy (double.Parse (metricsInfoObj.GetValue ("Mul", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Add", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setAddBy (double.Parse (metricsInfoObj.GetValue ("Add", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Diff", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setDiffBy (double.Parse (metricsInfoObj.GetValue ("Diff", StringComparison.CurrentCultureIgnoreCase).ToString ()));
								}
								if (metricsInfoObj.GetValue ("Append", StringComparison.CurrentCultureIgnoreCase) != null) {
									metricInfo.setAppend (metricsInfoObj.GetValue ("Append", StringComparison.CurrentCultureIgnoreCase).ToString ());
								}
								if (metricsInfoObj.GetValue ("RepBy", StringComparison.CurrentCultureIgnoreCase) != null) {
									var replaceBy = (JObject)metricsInfoObj.GetValue ("RepBy", StringComparison.CurrentCultureIgnoreCase);
									// Property names are collected first, then each value is
									// looked up by its exact name. A string value becomes its bare
									// text, and an object or array becomes its JSON text.
									foreach (var p in (replaceBy.Properties ().Select(p => p.Name)).ToList()) {
										metricInfo.setReplaceBy(p.ToString(), replaceBy.GetValue (p).ToString());
									}
								}
								if (metricsInfoObj.GetValue ("Mapping", StringComparison.CurrentCultureIgnoreCase) != null) {
									var mappingMap = (JObject)metricsInfoObj.GetValue ("Mapping", StringComparison.CurrentCultureIgnoreCase);
									foreach (var p in (mappingMap.Properties ().Select(p => p.Name)).ToList()) {
										metricInfo.setMappingMap(p.ToString(), mappingMap.GetValue (p).ToString());
									}
								}
								if (metricInfo.isPublishMetric ()) {
									nanValueCount = nanValueCount + 1;
								}
								queryConfig.setMetricInfo (metricInfo);
								if (debugLevel >= CmonLogger.DEBUG) {
									cmonLogger.monitorDebugLog(className, MethodName, "Query Configuration after parsing metrics = " + queryConfig.ToString());
								}
							}
						}
						// Set after the metrics loop, so the count covers every metric of this
						// entry.
						config.setNanValueCount (nanValueCount);
						config.setQueryConfig(queryConfig);
					}
				}
				// Reached only when every entry parsed without an exception.
				cmonLogger.monitorInfoLog(className, MethodName, "MongoDB Configuration after parsing = " + config.ToString());
				return config;

			} catch (Exception e) {
				// Any failure ends here with null, even though some of the config object may
				// already be filled in.
				cmonLogger.monitorErrorLog(className, MethodName, "Exception in parsing monConfigJson  - " + monConfigJson + " " + e);
				return null;
			}
		}
	}
}
