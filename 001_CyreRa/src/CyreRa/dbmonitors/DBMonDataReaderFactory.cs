/*
 * Picks the executor for a stats type: the QUERY type, matched case-insensitively, gets
 * DBRuntimeQuery; otherwise cumulative stats get DBExecutionStats and everything else gets
 * DBMonGenericExecutor.
 */
using System;

namespace CyreRa.dbmonitors
{
    class DBMonDataReaderFactory
    {
        public DBQueryExecutor getDataReader(String statstype, bool isCummulative)
        {

            if (statstype.Equals(DBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase))
            {
                return new DBRuntimeQuery();
            }
            else if (isCummulative)
            {
                return new DBExecutionStats();
            }
            else
            {
                return new DBMonGenericExecutor();
            }
        }
    }
}
