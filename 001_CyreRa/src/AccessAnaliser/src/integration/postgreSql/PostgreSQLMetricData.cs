/*
 * Holds the settings for one metric column: source and destination IDs, data type, description, an
 * enable flag and multiply and divide factors, all stored as given text except the boolean flag.
 */
namespace CyreRa.postgreSQL
{
	public class PostgreSQLMetricData
	{
		//	  columns ID 
		private string columnID = "-1";
		/// <summary>
		/// Both IDs default to "-1" and both factors to "1", so a metric whose JSON leaves them out
		/// keeps these values.
		/// </summary>
		private string destinationID = "-1";
		private string dataType = "";
		/// <summary>
		/// A metric is enabled unless it is set otherwise.
		/// </summary>
		private bool enableMetric = true;
		private string multiplyBy = "1";
		private string divideBy = "1";
		private string description = "";


		public void setDataType(string dataType)
		{
			this.dataType = dataType;
		}

		public string getDataType()
		{
			return dataType;
		}


		public void setColumnID(string columnID)
		{
			this.columnID = columnID;
		}

		public string getColumnID()
		{
			return columnID;
		}


		public void setDestinationID(string destinationID)
		{
			this.destinationID = destinationID;
		}

		public string getDestinationID()
		{
			return destinationID;
		}


		public void setEnableMetric(bool enableMetric)
		{
			this.enableMetric = enableMetric;
		}

		public bool getEnableMetric()
		{
			return enableMetric;
		}


		public void setMultiplyBy(string multiplyBy)
		{
			this.multiplyBy = multiplyBy;
		}

		public string getMultiplyBy()
		{
			return multiplyBy;
		}


		public void setDivideBy(string divideBy)
		{
			this.divideBy = divideBy;
		}

		public string getDivideBy()
		{
			return divideBy;
		}

		public void setDescription(string description)
		{
			this.description = description;
		}

		public string getDescription()
		{
			return description;
		}


	}
}
