/*
 * Turns a statistics-type string into a new reader object by matching it, ignoring letter case
 * under the current culture, against constants in mssql.MSSqlConstants. Several types, including
 * their V2 variants, share one reader class. Any string that matches nothing falls through to
 * MSSqlMultiStatsDataReader. A failure while matching or constructing is logged and turned into a
 * null result.
 */
namespace CyreRa
{
    /// <summary>
    /// Holds no per-call state beyond the fixed className, so one instance can serve repeated
    /// calls.
    /// </summary>
    public class MSSqlDataReaderFactory
    {
        /// <summary>
        /// Used only as the source label passed to CmonLogger.errorLog.
        /// </summary>
        private string className = "MSSqlDataReaderFactory";

        /// <summary>
        /// Each call builds a fresh instance of the chosen class, and every returned class must be
        /// assignable to MSSqlDataReader. The checks run top to bottom and the first match returns,
        /// so if two constants ever held the same text, the earlier branch would win.
        /// </summary>
        public MSSqlDataReader getDataReader(string statstype)
        {
            // Wraps both the comparisons and the constructors, so an exception from either ends up
            // in the catch below.
            try
            {
                // Because the comparison ignores case, an input such as the MSSQL_REPORT text
                // written all in lower case still selects MSSqlReportStatsDataReader.
                if (statstype.Equals(mssql.MSSqlConstants.MSSQL_REPORT, System.StringComparison.CurrentCultureIgnoreCase) || statstype.Equals(mssql.MSSqlConstants.MSSQL_REPORT_V2, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlReportStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_LOG_SPACE_STATS, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlLogSpaceStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_TABLE_SPACE_STATS, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlTableSpaceDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_AGENT_JOB_HISTORY_STATS, System.StringComparison.CurrentCultureIgnoreCase) 
                    || statstype.Equals(mssql.MSSqlConstants.MSSQL_AGENT_JOB_HISTORY_STATS_V2, System.StringComparison.CurrentCultureIgnoreCase) 
                    || statstype.Equals(mssql.MSSqlConstants.MSSQL_DEADLOCK, System.StringComparison.CurrentCultureIgnoreCase) 
                    || statstype.Equals(mssql.MSSqlConstants.MSSQL_DEADLOCK_V2, System.StringComparison.CurrentCultureIgnoreCase) 
                    || statstype.Equals(mssql.MSSqlConstants.MSSQL_ACTUAL_EXECUTION_PLAN, System.StringComparison.CurrentCultureIgnoreCase) 
                    || statstype.Equals(mssql.MSSqlConstants.MSSQL_ACTUAL_EXECUTION_PLAN_V2, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlJobHistoryDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_WAIT_STATS, System.StringComparison.CurrentCultureIgnoreCase) || statstype.Equals(mssql.MSSqlConstants.MSSQL_WAIT_STATS_V2, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlWaitStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_SERVER_NAME, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlServerNameDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_IO_BY_FILE, System.StringComparison.CurrentCultureIgnoreCase) || statstype.Equals(mssql.MSSqlConstants.MSSQL_IO_BY_FILE_V2, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlIOByFileStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_SERVER_STATS_REAL_TIME , System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlServerStatsUserGraphDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_PERF_STATS, System.StringComparison.CurrentCultureIgnoreCase))
                    return new mssql.MSSqlPerfStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_SERVER_STATS, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlServerStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_IO_STATS, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlIOStatsDataReader();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_QUERY, System.StringComparison.CurrentCultureIgnoreCase))
                    return new MSSqlRuntimeQuery();
                else if (statstype.Equals(mssql.MSSqlConstants.MSSQL_SESSION_STATS, System.StringComparison.CurrentCultureIgnoreCase) || statstype.Equals(mssql.MSSqlConstants.MSSQL_SESSION_STATS_V2, System.StringComparison.CurrentCultureIgnoreCase))
                    return new mssql.MSSqlSessionStatsDataReader();
                else
                    return new MSSqlMultiStatsDataReader();
            }
            catch(System.Exception e)
            {
                // A null statstype lands here too, since calling Equals on null throws before any
                // branch is chosen.
                CmonLogger.errorLog(className, "getDataReader", "Error in creating object for statstype - " + statstype + " , ERROR - " + e);
                // Callers must check for null; this is the only path that returns no reader.
                return null;
            }
        }
    }
}
