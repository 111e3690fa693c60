/*
 * Holds one query string, an execute-once flag that stays false until setExecuteOnce is called,
 * and a growing list of metric metadata.
 */
namespace CyreRa.mssql {
	using System.Collections.Generic;
	using System;

	internal class QueryConfiguration {

		private String className = "QueryConfiguration";
		private String query;
		private bool executeOnce;

		/// <summary>
		/// Created with the object, so getMetricMetaDataList never returns null and hands out the
		/// same list that AddMetricMetaData fills.
		/// </summary>
		private List<MSSQLMetricMetaData> metricMetaDataList = new List<MSSQLMetricMetaData>();

		public QueryConfiguration(String query) {
			CmonLogger.debugLog(className, "QueryConfiguration", "Creating object.");

			this.query = query;
		}

		public void setExecuteOnce(bool executeOnce) {
			this.executeOnce = executeOnce;
		}

		public bool getExecuteOnce() {
			return executeOnce;
		}

		public List<MSSQLMetricMetaData> getMetricMetaDataList() {
			return metricMetaDataList;
		}

		public void AddMetricMetaData(MSSQLMetricMetaData metricMetaData) {
			this.metricMetaDataList.Add (metricMetaData);
		}

		public String getQuery() {
			return query;
		}
	}
}
