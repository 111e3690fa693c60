/*
 * Collects the parsed configuration: the output separator, the vector column positions and the
 * per-metric settings. The parser fills it, and the getters hand out the live lists, so a change
 * made through them is seen by every holder.
 */
using System.Collections.Generic;


namespace CyreRa.postgreSQL.logs
{
	internal class PostgreSQLLogConfiguration
	{
		private string dataSepeartor = ",";
		private List<PostgreSQLLogMetricInfo> metricMetaDataList = new List<PostgreSQLLogMetricInfo>();
		private List<int> vectorNameIndex = new List<int>();

		public virtual List<int> getVectorNameIndex()
		{
			return vectorNameIndex;
		}

		/// <summary>
		/// Each call appends one index; the list is never replaced.
		/// </summary>
		public virtual void setVectorNameIndex(int vectorNameIndex)
		{
			this.vectorNameIndex.Add(vectorNameIndex);
		}

		public virtual List<PostgreSQLLogMetricInfo> getMetricMetaDataList()
		{
			return metricMetaDataList;
		}

		/// <summary>
		/// Appends one metric per call, keeping the order of the calls.
		/// </summary>
		public virtual void setMetricMetaDataList(PostgreSQLLogMetricInfo metricMetaDataList)
		{
			this.metricMetaDataList.Add(metricMetaDataList);
		}

		public virtual string getDataSepeartor()
		{
			return dataSepeartor;
		}

		public virtual void setDataSepeartor(string dataSepeartor)
		{
			this.dataSepeartor = dataSepeartor;
		}


		public virtual string toString()
		{
			return "PostgreSQLConfiguration [dataSepeartor=" + dataSepeartor + ", metricMetaDataList=" + metricMetaDataList + ", vectorNameIndex=" + vectorNameIndex + "]";
		}
	}

}
