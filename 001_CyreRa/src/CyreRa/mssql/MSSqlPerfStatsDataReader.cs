/*
 * Gathers server-wide query performance totals from SQL Server for one monitor cycle.
 * setAndExecuteQuery opens the connection, then for each query configuration runs any execute-once
 * query, picks the version-matched query, executes it and hands the shared reader to
 * parseAndSetData, which stores one MSSqlPerfStats per server name in a map rebuilt each cycle.
 * Any failure logs and returns false, and reader and command are closed after every query and
 * again on exit.
 */
namespace CyreRa.mssql {
	using System;
	using System.Data.SqlClient;
	using System.Collections.Generic;
	using System.Collections;
	using System.Web;

	internal class MSSqlPerfStatsDataReader : MSSqlDataReader {
		private String className = "MSSqlPerfStatsDataReader";

		public override bool setAndExecuteQuery() {
			if(debugLevel >= CmonLogger.DEEP_DEBUG) {
				cmonLogger.monitorDebugLog (className, "setAndExecuteQuery", "Method Called.");
			}

			try {
				if(! makeConnection()) {
					return false;
				}

				// A new map on each call, so entries from the previous cycle never carry over.
				currMSSqlMonitorPerfDataMap = new Dictionary<string, MSSqlPerfStats> ();
				foreach (MSSqlQueryConfiguration config in mssqlConfig.getQueryConfig()) {
					ArrayList queryInforList = config.getVerionWiseQueryInfo();
					List<MSSQLMetricMetaData> metricList = config.getMetricMetaDataList();
					String query = null;

					MSSQLVersionInfo versionInfo = null;
					for (int index = 0; index < queryInforList.Count; index ++) {
						versionInfo = (MSSQLVersionInfo)queryInforList[index];
						query = HttpUtility.UrlDecode(versionInfo.getQuery());

						// An execute-once entry that succeeds has its flag cleared, so later
						// cycles skip straight past it; a failure aborts the whole cycle.
						if (versionInfo.getExecuteOnce()) {
							bool queryExecutionFlag = executeQueryOnce (query, metricList);
							versionInfo.setExecuteOnce (!queryExecutionFlag);
							if (queryExecutionFlag) {
								continue;
							} else {
								cmonLogger.monitorErrorLog (className, "setAndExecuteQuery", "Error in getting server name.");
								return false;
							}
						}

						if (query.IndexOf (MSSqlConstants.MSSQL_SERVER_NAME, StringComparison.CurrentCultureIgnoreCase) > -1) {
							continue;
						}

						// Version choice: an entry with numeric bounds that contain the server
						// version is taken at once; otherwise the index is still recorded, so the
						// last entry examined becomes the fallback. Example: entries [11-12,
						// 13-15, default] with version 14 pick index 1; with version 16 the loop
						// runs on to index 2. Convert.ToInt32 throws on non-numeric bounds, which
						// the outer catch turns into false.
						if (mssqlProperty.getSqlServerVersion () != nan && !versionInfo.getMinVersion ().Equals ("default") && !versionInfo.getMaxVersion ().Equals ("default")) {
							if (mssqlProperty.getSqlServerVersion () >= Convert.ToInt32 (versionInfo.getMinVersion ()) && mssqlProperty.getSqlServerVersion () <= Convert.ToInt32 (versionInfo.getMaxVersion ())) {
								config.setQueryExecIndex (index);
								break;
							}
						}
						config.setQueryExecIndex (index);
					}

					// query still holds the last text examined in the loop; a server-name query
					// there, or no recorded index, means this configuration has nothing to run.
					if (query.IndexOf (MSSqlConstants.MSSQL_SERVER_NAME, StringComparison.CurrentCultureIgnoreCase) > -1 || config.getQueryExecIndex () == nan) {
						continue;
					}

					versionInfo = (MSSQLVersionInfo) queryInforList [config.getQueryExecIndex ()];
					query = HttpUtility.UrlDecode(versionInfo.getQuery());

					// Closing reader and command in this finally frees them before the next
					// configuration reuses the same fields.
					try {
						executeQuery(query, null, null);

						if(reader != null) {
							parseAndSetData(reader, metricList);
						} else {
							return false;
						}
					} catch(Exception exception) {
						cmonLogger.monitorErrorLog (className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + exception);
						return false;
					} finally {
						if(reader != null) {
							closeReader();
						}

						if(command != null) {
							closeSqlCommand();
						}
					}
				}
				return true;
			} catch(Exception exception) {
				cmonLogger.monitorErrorLog (className, "setAndExecuteQuery", "Error in executing Query, Exception - " + exception.Message );

				if(debugLevel >= CmonLogger.DEEP_DEBUG) {
					cmonLogger.monitorErrorLog (className, "setAndExecuteQuery", "Error in executing Query, Exception - " + exception);
				}
				return false;
			} finally {
				if(reader != null) {
					closeReader();
				}

				if(command != null) {
					closeSqlCommand();
				}
			}
		}

		/// <summary>
		/// Only the last row's values are kept, since each row overwrites the same object; columns
		/// 0, 1 and 2 are total executions, CPU time and elapsed time, with NULL stored as 0.
		/// </summary>
		private bool parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList) {
			try {
				if(debugLevel >= CmonLogger.DEEP_DEBUG) {
					cmonLogger.monitorDebugLog (className, "parseAndSetData", "Method Called.");
				}

				MSSqlPerfStats mSSqlPerfStatsTmp = new MSSqlPerfStats(mssqlProperty.getInterval());

				while(reader.Read()) {
					if (!reader.IsDBNull (0)) {
						// GetInt64 needs a bigint column; any other type throws
						// InvalidCastException, which the catch below reports as a parse failure.
						mSSqlPerfStatsTmp.setTotExec (reader.GetInt64 (0));
					} else {
						mSSqlPerfStatsTmp.setTotExec (0);
					}
					if (!reader.IsDBNull (1)) {
						mSSqlPerfStatsTmp.setTotCpuTime (reader.GetInt64 (1));
					} else {
						mSSqlPerfStatsTmp.setTotCpuTime (0);
					}
					if (!reader.IsDBNull (2)) {
						mSSqlPerfStatsTmp.setTotalElapsedTime (reader.GetInt64 (2));
					} else {
						mSSqlPerfStatsTmp.setTotalElapsedTime (0);
					}
				}

				MSSqlPerfStats mSSqlPerfStats = null;
				// Add on a missing key and indexer assignment on an existing one end the same way:
				// the map holds this cycle's object under the server name.
				if (!currMSSqlMonitorPerfDataMap.TryGetValue (mssqlProperty.getServerName (), out mSSqlPerfStats)) {
					currMSSqlMonitorPerfDataMap.Add(mssqlProperty.getServerName (), mSSqlPerfStatsTmp);
				} else {
					currMSSqlMonitorPerfDataMap[mssqlProperty.getServerName ()] = mSSqlPerfStatsTmp;
				}

				if(debugLevel >= CmonLogger.DEEP_DEBUG) {
					cmonLogger.monitorDebugLog (className, "parseAndSetData", "PerfStats Data = " + mSSqlPerfStatsTmp.tostring ());
				}

				return true;
			} catch(Exception exception) {
				cmonLogger.monitorErrorLog (className, "parseAndSetData", "Error in parsing perf stats - " + exception.Message);
				if(debugLevel >= CmonLogger.DEEP_DEBUG) {
					cmonLogger.monitorErrorLog (className, "parseAndSetData", "Error in parsing perf stats - " + exception);
				}
				return false;
			}
		}
	}
}
