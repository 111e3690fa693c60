/*
 * Runs one query taken from the connection properties and turns its whole result set into CSV
 * text, which it passes to setRealTimeQueryOutput. setAndExecuteQuery decodes the stored query,
 * runs it through the inherited executeQuery, reads every row from the shared reader, and closes
 * reader and command in its finally block on both success and error.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using CyreRa;

namespace CyreRa
{ 
  public class MSSqlRuntimeQuery : MSSqlDataReader
  {
    private String className = "MSSqlRuntimeQuery";

    public override Boolean setAndExecuteQuery()
    {
      try
      {
        // The stored query is URL-decoded before execution, so an encoded character such as %20 or
        // a '+' becomes a space.
        String queryString = HttpUtility.UrlDecode(mssqlProperty.getQuery());
        if (debugLevel >= CmonLogger.DEEP_DEBUG)
          cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Query to be executed - " + queryString);
        StringBuilder csvString = new StringBuilder();

        executeQuery(queryString, null, null);
        // A null reader after executeQuery counts as failure, and no output is set.
        if (reader == null)
          return false;

        //Getting here the data read by the SqlDataReader
        for (int i = 0; i < reader.FieldCount; i++)
        {
          //Building the header while iterating over each column of the data reader
          csvString = csvString.Append(reader.GetName(i)).Append(",");
        }

        //Appending a new line after the header
        csvString = csvString.Append("\n");

        // Every column name and every value is followed by a comma, so each line ends with one;
        // columns a and b with one row 1, x give "a,b,\n1,x,\n".
        while (reader.Read())
        {
          for (int i = 0; i < reader.FieldCount; i++)
          {
            // For a database NULL, GetValue returns DBNull, whose ToString is empty, so the cell
            // is written as an empty field.
            String result = reader.GetValue(i).ToString();

            //Check For null criteria
            if (result != null)
            {
              if (mssqlProperty.isEncodeDataStatus())
              {
                // URL-encoding escapes commas and line breaks inside a value, so they cannot split
                // the CSV row.
                csvString = csvString.Append(HttpUtility.UrlEncode(result.Trim())).Append(",");
              }
              else
              {
                csvString = csvString.Append(result.Trim()).Append(",");
              }
            }
            else
            {
              csvString = csvString.Append(result.Trim()).Append(",");
            }
          }
          csvString = csvString.Append("\n");
        }
        if (debugLevel >= CmonLogger.DEEP_DEBUG)
          cmonLogger.monitorDebugLog(className, "setAndExecuteQuery", "Header from executed query - " + csvString.ToString());
        setRealTimeQueryOutput(csvString.ToString());
        return true;
      }
      catch (Exception ex)
      {
        cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in executing Query, Exception - " + ex);
        return false;
      }
      finally
      {
        if (reader != null)
          closeReader();
        if (command != null)
          closeSqlCommand();
      }
    }
  }
}
