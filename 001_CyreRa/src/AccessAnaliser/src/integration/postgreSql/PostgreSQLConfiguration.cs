/*
 * Holds one parsed PostgreSQL setup: a connection string, query configurations kept in the order
 * they were added, and a total count set by the caller, which adding a query does not change.
 */
using System.Collections.Generic;

namespace CyreRa.postgreSQL
{
	public class PostgreSQLConfiguration
	{
		private string connectionURL = "";

		private List<PostgreSQLQueryConfiguration> configPostgres = new List<PostgreSQLQueryConfiguration>();
		private int totalCount;

		public void setTotalCount(int totalCount)
		{
			this.totalCount = totalCount;
		}

		public int getTotalCount()
		{
			return totalCount;
		}

		public void setConnectionURL(string connectionString)
		{
			connectionURL = connectionString;
		}

		public string getConnectionString()
		{
			return connectionURL;
		}

		public void addPostgresSqlQueryConfig(PostgreSQLQueryConfiguration queryConfig)
		{
			this.configPostgres.Add(queryConfig);
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so changes made by a caller show up here.
		/// </summary>
		public List<PostgreSQLQueryConfiguration> getPostgresSqlQueryConfig()
		{
			return configPostgres;
		}
	}
}
