/*
 * Holds one parsed log record as text values keyed by position and turns it into an output line.
 * Callers fill the map with setData, or replace it with setDataMap, and then call printResult.
 * printResult walks positions 1 to Count and appends a value once for every published metric whose
 * destination ID equals that position. The metric list and the separator come in through the
 * constructor and are kept by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace CyreRa.postgreSQL.logs
{
	internal class PostgreSQLDataModel
	{
		private CmonLogger cmonLogger;

		/// <summary>
		/// Keys must run 1 to Count with no gaps, because printResult looks each position up
		/// directly.
		/// </summary>
		private Dictionary<int, string> dataMap = new Dictionary<int, string>();
		private List<PostgreSQLLogMetricInfo> metricInfoList;
		private int debugLevel;
		private string className = "PostgreSQLDataModel";
		private string seperator = ",";

		public PostgreSQLDataModel(CmonLogger cmonLogger, List<PostgreSQLLogMetricInfo> metricInfoList, int debugLevel, string seperator)
		{
			this.cmonLogger = cmonLogger;
			this.metricInfoList = metricInfoList;
			this.debugLevel = debugLevel;
			this.seperator = seperator;
		}

		public virtual Dictionary<int, string> getDataMap()
		{
			return dataMap;
		}

		public virtual void setDataMap(Dictionary<int, string> dataMap)
		{
			this.dataMap = dataMap;
		}

		/// <summary>
		/// A missing index throws inside the try, so the error is logged and null is returned.
		/// </summary>
		public virtual string getData(int index)
		{
			try
			{
				return dataMap[index];
			}
			catch (Exception e)
			{
				cmonLogger.monitorErrorLog(className, "getData", "Error in getting data - " + e);
				return null;
			}
		}

		/// <summary>
		/// Dictionary.Add rejects a duplicate index; the exception is logged and the first value
		/// stays in the map.
		/// </summary>
		public virtual void setData(int index, string data)
		{
			try
			{
				if (debugLevel >= 4)
				{
					cmonLogger.monitorDebugLog(className, "setData", "index - " + index + " ,Data - " + data);
				}
				dataMap.Add(index, data);
			}
			catch (Exception e)
			{
				cmonLogger.monitorStackTraceLog(className, "setData", "Error in setting data to hashmap - ", e);
			}
		}

		public virtual long getDataMapLen()
		{
			return dataMap.Count;
		}

		public virtual string printResult()
		{
			try
			{
				StringBuilder resultBuf = new StringBuilder();

				int mapSize = dataMap.Count();
				// Example: {1:" a ",2:"b"} with published metrics for destinations 1 and 2 and
				// separator "," builds "a,b," and returns "a,b". A gap in the keys throws
				// KeyNotFoundException, and the method returns null.
				for (int i = 1; i <= mapSize; i++)
				{
					string val = dataMap[i];
					if (val != null)
					{
						val = val.Trim();
					}
					foreach (PostgreSQLLogMetricInfo metric in metricInfoList)
					{
						if (metric.getDestID() == i)
						{
							if (metric.isPublishMetric())
							{
								resultBuf.Append(val).Append(seperator);
							}
						}
					}
				}

				string result = resultBuf.ToString();
				// Only a comma separator has its trailing copy removed. If nothing was appended,
				// Length - 1 is -1, Substring throws and null is returned.
				if (seperator.Equals(","))
				{
					result = result.Substring(0, result.Length - 1);
				}
				return result;
			}
			catch (Exception e)
			{
				cmonLogger.monitorErrorLog(className, "printResult", "Error in getting data to send to netstorm - " + e);
				return null;
			}
		}
	}

}
