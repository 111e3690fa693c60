/*
 * Reads a JSON file from a fixed sys folder and turns the section named by the chosen stats type
 * into a PostgreSQLConfiguration. The constructor only stores its arguments. Each call to the
 * parse method rebuilds the whole configuration from the file, with one query configuration per
 * entry in the section's Queries array and one metric data object per entry in that query's
 * Metrics array. The connection URL comes from a shared Configuration section. A missing
 * stats-type section or any exception is logged and yields null.
 */
using System;
using IO = System.IO;
using CyreRa;
using Newtonsoft.Json.Linq;

/// <summary>
/// Class to parse the PostgreSQL json configuration file.  
/// This will build the set of query configurations and their PostgreSQLMetricData
/// </summary>

namespace CyreRa.postgreSQL
{
	public class PostgreSQLJsonParser
	{
		// ** variables
		private PostgreSQLConfiguration postgresconfig;
		/// <summary>
		/// Each step of the parse loop reuses these fields, and every new query or metric entry
		/// replaces the object they point to.
		/// </summary>
		private PostgreSQLQueryConfiguration postgresqueryconfig;
		private PostgreSQLMetricData postgresmetadata;
		private string statsType;
		private int total_count;
		private CmonLogger cmonLogger;
		private int debugLevel;

		private string classname = "PostgreSQLJsonParser";


		/// <summary>
		/// Constructor storing the stats type to read from the .json
		/// </summary>
		public PostgreSQLJsonParser(string statsType, CmonLogger cmonLogger, int debugLevel)
		{
			this.statsType = statsType;
			this.cmonLogger = cmonLogger;
			this.debugLevel = debugLevel;

			postgresconfig = new PostgreSQLConfiguration();
		}

		/// <summary>
		/// loads the queries that are read from the .json. Will always read from the beginning and
		/// build the entire configuration.
		/// </summary>
		public PostgreSQLConfiguration parsepostgresConfigJson()
		{
			try
			{
				// The configuration and the counter are instance fields, so both are reset first;
				// otherwise they would keep queries and counts from an earlier call.
				postgresconfig = new PostgreSQLConfiguration();
				total_count = 0;
				// The file sits two levels above the assembly file. For an assembly at
				// /app/bin/Agent.dll the first GetDirectoryName gives /app/bin and the second
				// gives /app, so the path is /app/sys/PostgresSQLConfiguration.json.
				string path = IO.Path.GetDirectoryName(IO.Path.GetDirectoryName(typeof(PostgreSQLJsonParser).Assembly.Location)) + IO.Path.DirectorySeparatorChar + "sys" + IO.Path.DirectorySeparatorChar + "PostgresSQLConfiguration.json";

				// A missing file or malformed JSON throws here, and the catch below then returns
				// null.
				JObject jsonObject = JObject.Parse(IO.File.ReadAllText(path));

				//Configure connection URL for postgres
				if (jsonObject.GetValue("Configuration", StringComparison.CurrentCultureIgnoreCase) != null)
				{
					// Every key lookup in this method ignores case, so "configuration" or
					// "CONNECTIONURL" also match. If the value is not a JSON object, the cast
					// throws and the whole parse returns null.
					JObject configArray = (JObject)jsonObject.GetValue("Configuration", StringComparison.CurrentCultureIgnoreCase);
					if (configArray.GetValue("connectionURL", StringComparison.CurrentCultureIgnoreCase) != null)
					{
						// If this key is absent, the URL stays an empty string and parsing goes
						// on.
						postgresconfig.setConnectionURL(configArray.GetValue("connectionURL", StringComparison.CurrentCultureIgnoreCase).ToString());
					}
				}

				//Configure queries
				if (jsonObject.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase) != null)
				{
					// Only the section whose key matches statsType is read, and any other stats
					// sections are ignored.
					JObject statsJSON = (JObject)jsonObject.GetValue(statsType, StringComparison.CurrentCultureIgnoreCase);
					if (statsJSON.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase) != null)
					{
						// If the section has no Queries array, the result has no queries and a
						// total count of 0.
						JArray configQueries = (JArray)statsJSON.GetValue("Queries", StringComparison.CurrentCultureIgnoreCase);
						for (int i = 0; i < configQueries.Count; i++)
						{
							JObject innerjsonObject = (JObject)configQueries[i];

							if (innerjsonObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase) != null)
							{
								// Each entry is expected to have a Query key, because the vector
								// and metric steps below write into the object created here.
								postgresqueryconfig = new PostgreSQLQueryConfiguration(innerjsonObject.GetValue("Query", StringComparison.CurrentCultureIgnoreCase).ToString());
							}

							if (innerjsonObject.GetValue("VectorConfiguration", StringComparison.CurrentCultureIgnoreCase) != null)
							{
								JObject vectors = (JObject)innerjsonObject.GetValue("VectorConfiguration", StringComparison.CurrentCultureIgnoreCase);

								if (vectors.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
								{
									JArray vectorColumnID = (JArray)vectors.GetValue("VectorColumnID", StringComparison.CurrentCultureIgnoreCase);

									for (int k = 0; k < vectorColumnID.Count; k++)
									{
										postgresqueryconfig.addToVectorColumnId(vectorColumnID[k].ToString());
									}
								}
								if (vectors.GetValue("VectorName", StringComparison.CurrentCultureIgnoreCase) != null)
								{
									postgresqueryconfig.setVectorName(vectors.GetValue("VectorName", StringComparison.CurrentCultureIgnoreCase).ToString());
								}
							}

							if (innerjsonObject.GetValue("Metrics", StringComparison.CurrentCultureIgnoreCase) != null)
							{
								JArray metrics = (JArray)innerjsonObject.GetValue("metrics", StringComparison.CurrentCultureIgnoreCase);

								for (int j = 0; j < metrics.Count; j++)
								{
									// This counts every metric entry, enabled or not. Two queries
									// with 3 and 2 metrics give a total of 5.
									total_count++;
									JObject metricJSON = (JObject)metrics[j];
									postgresmetadata = new PostgreSQLMetricData();

									if (metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setColumnID(metricJSON.GetValue("ColumnID", StringComparison.CurrentCultureIgnoreCase).ToString());
									}
									if (metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setDestinationID(metricJSON.GetValue("DestinationID", StringComparison.CurrentCultureIgnoreCase).ToString());
									}
									if (metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setDescription(metricJSON.GetValue("Description", StringComparison.CurrentCultureIgnoreCase).ToString());
									}

									if (metricJSON.GetValue("EnableMetric", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										// The value is turned into text and then parsed. JSON true
										// becomes "True", which parses, but a value such as 1 or
										// "yes" throws FormatException and the parse returns null.
										postgresmetadata.setEnableMetric(Convert.ToBoolean(metricJSON.GetValue("EnableMetric", StringComparison.CurrentCultureIgnoreCase).ToString()));
									}

									if (metricJSON.GetValue("dataType", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setDataType(metricJSON.GetValue("dataType", StringComparison.CurrentCultureIgnoreCase).ToString());
									}

									if (metricJSON.GetValue("MultiplyBy", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setMultiplyBy(metricJSON.GetValue("MultiplyBy", StringComparison.CurrentCultureIgnoreCase).ToString());
									}
									if (metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase) != null)
									{
										postgresmetadata.setDivideBy(metricJSON.GetValue("DivideBy", StringComparison.CurrentCultureIgnoreCase).ToString());
									}
									// The metric is added only after all optional fields are set;
									// keys that are missing keep the defaults of
									// PostgreSQLMetricData.
									postgresqueryconfig.addPostgresSQLMetricData(postgresmetadata);
								}
							}
							postgresconfig.addPostgresSqlQueryConfig(postgresqueryconfig);
						}
					  }
				  }
				else
				{
					// Reached only when the stats-type section is absent, and null is returned
					// even if a connection URL was read.
					cmonLogger.monitorErrorLog(classname, "parsepostgresConfigJson", "Given stats type is not configured. Please configure it first");
					return null;
				}
				// The counter is copied into the result only on this success path.
				postgresconfig.setTotalCount(total_count);
				return postgresconfig;

			}
			catch (Exception e)
			{
				// Any exception, including a failed cast or file read, is logged with its stack
				// trace, so callers must handle a null result.
				cmonLogger.monitorStackTraceLog(classname, "parsepostgresConfigJson", "Exception in json parsing. Exception = ", e);
				return null;
			}
		}
	}
}
