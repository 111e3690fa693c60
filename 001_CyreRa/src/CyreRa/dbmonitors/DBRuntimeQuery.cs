/*
 * Runs an ad hoc statement taken from the monitor properties and passes its full result to
 * setRealTimeQueryOutput as comma-separated text. Both statements arrive URL-encoded and are
 * decoded before running. An optional preliminary statement runs first, and its reader is closed
 * before the main one executes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data;
using static System.Net.Mime.MediaTypeNames;
using System.Web;
using WebSocketSharp;

namespace CyreRa.dbmonitors
{
    class DBRuntimeQuery : DBQueryExecutor
    {
        string className = "DBRuntimeQuery";
        
        public override bool setAndExecuteQuery()
        {
            String methodName = "setAndExecuteQuery";
            IDbCommand command = null;
            IDataReader dataReader = null;
            try
            {
                // The preliminary statement's result is never read; only its execution matters.
                if (!dbProperty.getQuery2().IsNullOrEmpty())
                {
                    string query1 = HttpUtility.UrlDecode(dbProperty.getQuery2());
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Going to execute use Query.");
                    }
                    dataReader = executeQuery(query1,false,null, dataReader, command);
                    closeReader(dataReader);
                    closeSqlCommand(command);
                    query1 = null;
                }
                
                string query = HttpUtility.UrlDecode(dbProperty.getQuery());
                StringBuilder getDataFromDB = new StringBuilder();

                dataReader = executeQuery(query,false,null, dataReader,command);

                    if (dataReader != null)
                    {
                    bool dataFound = false;

                    // Header line: each column name is followed by a comma and the line ends with
                    // a newline, so every line ends in a trailing comma, for example "id,name,\n".
                    for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            getDataFromDB = getDataFromDB.Append(dataReader.GetName(i)).Append(",");
                        }
                        getDataFromDB = getDataFromDB.Append("\n");

                        while (dataReader.Read())
                        {
                      
                        dataFound = true;
                        // Each value is trimmed and, when encoding is on, URL-encoded, which turns
                        // a space into "+" and a comma into "%2c"; a row of 1 and "a b" then gives
                        // "1,a+b,\n". Without encoding, a comma inside a value splits that field
                        // in the text. A SQL NULL comes back as DBNull, whose text is empty.
                        for (int i = 0; i < dataReader.FieldCount; i++)
                                {
                                    string value = dataReader.GetValue(i).ToString();
                                    if (value != null)
                                    {
                                        if (dbProperty.isEncodeDataStatus())
                                        {
                                            getDataFromDB = getDataFromDB.Append(HttpUtility.UrlEncode(value.Trim())).Append(",");
                                        }
                                        else
                                        {
                                            getDataFromDB = getDataFromDB.Append(value.Trim()).Append(",");
                                        }
                                    }
                                    else
                                    {
                                        getDataFromDB = getDataFromDB.Append(value.Trim()).Append(",");
                                    }
                                }
                                getDataFromDB = getDataFromDB.Append("\n");
                        }
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Total length from executed query - " + getDataFromDB.Length);
                            cmonLogger.monitorDebugLog(className, methodName, monType, statsName, "Output - " + getDataFromDB);
                        }
                        // The output is handed over even when no rows came back, in which case it
                        // holds only the header line; the method then logs an Info event and
                        // returns false.
                        setRealTimeQueryOutput(getDataFromDB.ToString());
                        getDataFromDB = null;
                        if (!dataFound)
                        {
                            dBMonitors.logEvent("Info", "Data not found for statsType -" + dbProperty.getStatsType() + "query - " + query);
                            return false;
                        }
                    
                }
                // Also reached when executeQuery returns no reader, in which case no output is
                // set.
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, monType, statsName, "Exception in executing query and parsing the result, Exception - " + e.Message);
                throw;
            }
            finally
            {
                // Closes the main statement's reader; the preliminary one was closed right after
                // it ran.
                closeReader(dataReader);
                closeSqlCommand(command);
            }
        }
    }
}
