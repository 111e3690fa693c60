/*
 * Chooses which monitor class to build from the monitor's command arguments. getMonitorObj checks
 * the arguments for each known monitor keyword, case-insensitively and in a fixed order, and
 * builds the first match with the same parameters, utilities and executor.
 */
using CyreRa.common;
using CyreRa.mongodb;
using CyreRa.monitor;
using CyreRa.postgreSQL.logs;
using System;
using System.Net.Sockets;

namespace CyreRa
{
    public class LPSMonFactory
    {
        string className = "LPSMonFactory";

        public MonitorModel getMonitorObj(MonParameters monParameters, CmonUtils cmonUtils, MonitorExecutor monExecutor)
        {
            try
            {
                // The first keyword found wins, so order matters. Arguments with no known keyword,
                // or whose constructor throws (the error is logged), yield null.
                if (monParameters.getCmdArgs().IndexOf(TalvaRen.MssqlMon, StringComparison.CurrentCultureIgnoreCase) != -1) //Mssql Monitor
                {
                    return new MSSqlDB(monParameters, cmonUtils, monExecutor);
                }
                else if (monParameters.getCmdArgs().IndexOf(TalvaRen.CM_POSTRESS_ACCESSLOG, StringComparison.CurrentCultureIgnoreCase) != -1) //PostgreSQL Monitor
                {
                    return new PostgreSQLAccessLog(monParameters, cmonUtils, monExecutor);
                }
                else if (monParameters.getCmdArgs().IndexOf(TalvaRen.CM_DB_MONITOR_STATS, StringComparison.CurrentCultureIgnoreCase) != -1) //DB Monitor
                {
                    return new DBMonitors(monParameters, cmonUtils, monExecutor);
                }
                else if (monParameters.getCmdArgs().IndexOf(TalvaRen.CM_GENERIC_MONGODB_MONITOR, StringComparison.CurrentCultureIgnoreCase) != -1) //Mongodb Monitor
                {
                    return new MongoDBMonitor(monParameters, cmonUtils, monExecutor);
                }
                //Add new monitors here
                else
                    return null;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getMonitorObj", "Error in creating object for monitor - " + monParameters.getCmdArgs() + " , ERROR - " + e);
            }
            return null;
        }

    }
}
