/*
 * Holds a parsed query configuration. MongoDBQueryConfiguration gathers metric and query entries
 * in lists that only grow through their set methods, plus one metric source reference.
 * MongoDBQueryInfo carries one query's version bounds, execution flags, query text and a JSON
 * filter array. Neither type validates its values.
 */
namespace CyreRa.mongodb
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Pojo class to Queryconfiguration file
	/// </summary>

	public class MongoDBQueryConfiguration
	{


		/// <summary>
		/// Both lists are created here and never replaced, so their getters never return null; they
		/// return the live lists.
		/// </summary>
		private List<MongoDBMetricInfo> metricInfo = new List<MongoDBMetricInfo>();
		private List<MongoDBQueryInfo> queryInfo = new List<MongoDBQueryInfo>();


		/// <summary>
		/// Null until setMetricSrcInfo is called.
		/// </summary>
		private MongoDBMetricSourceInfo metricSrcInfo;

		public List<MongoDBMetricInfo> getMetricInfo()
		{
			return metricInfo;
		}

		/// <summary>
		/// Appends despite the name: each call adds one entry, and duplicates are kept.
		/// </summary>
		public void setMetricInfo(MongoDBMetricInfo metricInfo)
		{
			this.metricInfo.Add(metricInfo);
		}

		public List<MongoDBQueryInfo> getQueryInfo()
		{
			return queryInfo;
		}

		/// <summary>
		/// Appends in the same way as setMetricInfo.
		/// </summary>
		public void setQueryInfo(MongoDBQueryInfo queryInfo)
		{
			this.queryInfo.Add(queryInfo);
		}

		/// <returns>  the metricSrcInfo </returns>
		public MongoDBMetricSourceInfo getMetricSrcInfo()
		{
			return metricSrcInfo;
		}

		public void setMetricSrcInfo(MongoDBMetricSourceInfo metricSrcInfo)
		{
			this.metricSrcInfo = metricSrcInfo;
		}


		/// <summary>
		/// Method which returns the string value of the current object.
		/// 
		/// @return  has string value of current object.
		/// </summary>
		public override string ToString()
		{
			// The lists are concatenated directly, which yields their generic type name rather
			// than their entries; a null metricSrcInfo prints as an empty string through
			// Convert.ToString.
			return "MongoDBQueryConfiguration [metricInfo=" + metricInfo + ", queryInfo=" + queryInfo + ", metricSrcInfo=" + Convert.ToString(metricSrcInfo) + "]";
		}

	}

	/// <summary>
	/// Pojo class to hold query info
	/// </summary>
	public class MongoDBQueryInfo
	{
		/// <summary>
		/// Both bounds default to 0, and nothing here checks that minVer is not greater than
		/// maxVer.
		/// </summary>
		private long minVer;
		private long maxVer;
		/// <summary>
		/// Both flags default to false, and they are stored independently, so both can be true at
		/// once.
		/// </summary>
		private bool executeEveryTime;
		private bool executeOnce;
		private string predefinedQuery = "";
		private string query = "";
		private string execAt = "";
		/// <summary>
		/// Null until setFilter is called; in ToString, Convert.ToString prints a null filter as an
		/// empty string and otherwise prints the array's JSON text.
		/// </summary>
		private JArray filter;

		public long getMinVer()
		{
			return minVer;
		}

		public void setMinVer(long minVer)
		{
			this.minVer = minVer;
		}


		public long getMaxVer()
		{
			return maxVer;
		}

		public void setMaxVer(long maxVer)
		{
			this.maxVer = maxVer;
		}


		public bool isExecuteEveryTime()
		{
			return executeEveryTime;
		}

		public void setExecuteEveryTime(bool executeEveryTime)
		{
			this.executeEveryTime = executeEveryTime;
		}


		public bool isExecuteOnce()
		{
			return executeOnce;
		}

		public void setExecuteOnce(bool executeOnce)
		{
			this.executeOnce = executeOnce;
		}


		public string getPredefinedQuery()
		{
			return predefinedQuery;
		}

		public void setPredefinedQuery(string predefinedQuery)
		{
			this.predefinedQuery = predefinedQuery;
		}


		public string getQuery()
		{
			return query;
		}

		public void setQuery(string query)
		{
			this.query = query;
		}


		public string getExecAt()
		{
			return execAt;
		}

		public void setExecAt(string execAt)
		{
			this.execAt = execAt;
		}

		public JArray getFilter()
		{
			return filter;
		}

		public void setFilter(JArray filter)
		{
			this.filter = filter;
		}


		public override string ToString()
		{
			return "MongoDBQueryInfo [minVer=" + minVer + ", maxVer=" + maxVer + ", executeEveryTime=" + executeEveryTime + ", executeOnce=" + executeOnce + ", predefinedQuery=" + predefinedQuery + ", query=" + query + ", execAt=" + execAt + ", filter=" + Convert.ToString(filter) + "]";
		}
	}
}
