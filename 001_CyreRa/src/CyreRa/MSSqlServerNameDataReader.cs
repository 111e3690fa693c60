/*
 * Runs every configured query against SQL Server and turns each result row into an MSSqlDataModel
 * stored in currVecMap under a vector name built from chosen columns. setAndExecuteQuery rebuilds
 * currVecMap from empty, walks each query configuration and each of its version-wise queries,
 * executes the decoded query and hands the shared reader to parseAndSetData with that
 * configuration's metric list. The first failure in execution or parsing ends the run with false,
 * keeping rows already stored in currVecMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Linq;

namespace CyreRa
{
  class MSSqlServerNameDataReader : MSSqlDataReader
  {
    private String className = "MSSqlServerNameDataReader";

    public override Boolean setAndExecuteQuery()
    {
      if (debugLevel >= CmonLogger.DEEP_DEBUG)
        cmonLogger.monitorInfoLog(className, "setAndExecuteQuery", "Method Called.");
      
      try
      {
        // Rows from all queries in this run share this one map, so equal vector names from
        // different queries overwrite each other.
        currVecMap = new Dictionary<String, MSSqlDataModel>();
        foreach (MSSqlQueryConfiguration queryConfig in mssqlConfig.getQueryConfig())
        {
          ArrayList version_wise_query_info = queryConfig.getVerionWiseQueryInfo();
          List<MSSQLMetricMetaData> metricMetaDataList = queryConfig.getMetricMetaDataList();
          String exceute_query = null;

          for (int i = 0; i < version_wise_query_info.Count; i++)
          {
            MSSQLVersionInfo verInfo = (MSSQLVersionInfo)version_wise_query_info[i];
            exceute_query = HttpUtility.UrlDecode(verInfo.getQuery());
            Boolean executeOnceStatus = verInfo.getExecuteOnce();

            try
            {
              executeQuery(exceute_query, null, null);

              // A null reader ends the whole run with false, skipping the remaining queries.
              if (reader != null)
                parseAndSetData(reader, metricMetaDataList);
              else
                return false;
            }
            catch (Exception ex)
            {
              cmonLogger.monitorErrorLog(className, "setAndExecuteQuery", "Error in parsing query data for statstype -" + mssqlProperty.getStatsType() + "], Exception - " + ex);
              return false;
            }
            finally
            {
              // Closing here frees the shared reader and command fields before the next query
              // reuses them.
              if (reader != null)
                closeReader();
              if (command != null)
                closeSqlCommand();
            }
          }
        }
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

    /// <summary>
    /// Reads rows until the reader is exhausted; each row fills a fresh data model from metricList,
    /// then gets a vector name and is stored. Any exception returns false, with earlier rows
    /// already kept in currVecMap.
    /// </summary>
    public Boolean parseAndSetData(SqlDataReader reader, List<MSSQLMetricMetaData> metricList)
    {
      if (debugLevel >= CmonLogger.DEEP_DEBUG)
        cmonLogger.monitorInfoLog(className, "parseAndSetData", "Method Called.");
      
      try
      {
        if (reader == null)
          return false;

        while (reader.Read())
        {
          MSSqlDataModel mssqlDataModel = new MSSqlDataModel(mssqlProperty.getStatsType(), metricList, serverMetricList, cmonLogger, debugLevel);
          foreach (MSSQLMetricMetaData metric in metricList)
          {
            try
            {
              // A column id of -1 or a NULL value stores the metric's alternate value. Only
              // metrics typed "string" in any case are read; other types with a real value leave
              // that destination unset.
              if (metric.getColumnID() != -1 && (reader.IsDBNull(metric.getColumnID()) == false))
              {
                // Working for string type
                if (metric.getDataType().Equals("string", StringComparison.CurrentCultureIgnoreCase))
                {
                  String queryResult = reader.GetString(metric.getColumnID());
                  if (queryResult != null && queryResult.Length > 0)
                  {
                    //Replace the data if set true
                    if (metric.getReplaceBy().Count > 0)
                    {
                      String[] replaceBy;
                      foreach (String s in metric.getReplaceBy().ToArray())
                      {
                        // Each entry is URL-decoded and split at ':', and every occurrence of the
                        // first part is replaced by the second, so "-:_" turns "a-b" into "a_b";
                        // an entry without ':' throws and makes the method return false.
                        replaceBy = HttpUtility.UrlDecode(s).Split(':');
                        queryResult = queryResult.Replace(replaceBy[0], replaceBy[1]);
                      }
                    }

                    if (metric.getEncodeStatus())
                    {
                      // Encoding runs after the replacements, so the replacement rules see the raw
                      // text.
                      queryResult = HttpUtility.UrlEncode(queryResult);
                    }
                    mssqlDataModel.setDataMap(metric.getDesinationID(), queryResult);
                  }
                  else
                  {
                    // An empty string is treated like a missing value.
                    mssqlDataModel.setDataMap(metric.getDesinationID(), metric.getAlternateVal());
                  }
                }
              }
              else
              {
                mssqlDataModel.setDataMap(metric.getDesinationID(), metric.getAlternateVal());
              }
            }
            catch (Exception e)
            {
              cmonLogger.monitorErrorLog(className, "parseQueryOutput", "Error in forming vector  = " + e.ToString());
              return false;
            }
          }// Column For each ends here   

          List<String> vectorNameMetricList = mssqlConfig.getVectorNameList();
          try
          {
            String vectorName = null;
            // Values of the listed metrics are joined in list order with spaces turned into
            // underscores; concatenating onto the initial null acts like an empty string. With
            // values "My DB" and "x" and separator "|", this builds "My_DB|x|", and the Substring
            // below drops the last separator to give "My_DB|x".
            foreach (String metricID in vectorNameMetricList)
            {
              // A metric id that is not a number makes Convert.ToInt32 throw, which the catch
              // below turns into false.
              String data = mssqlDataModel.getDataByIndex(Convert.ToInt32(metricID));
              if (data != null)
              {
                data = data.Replace(" ", "_");
                vectorName = vectorName + data + monParam.getMonVectorSeperator();
              }
            }
            // If none of the listed values were set, the row is not stored.
            if (vectorName != null)
            {
              vectorName = vectorName.Substring(0, vectorName.LastIndexOf(monParam.getMonVectorSeperator()));
              MSSqlDataModel vectorData = null;
              // A later row with the same vector name replaces the earlier one.
              if (currVecMap.TryGetValue(vectorName, out vectorData))
                currVecMap[vectorName] = mssqlDataModel;
              else
                currVecMap.Add(vectorName, mssqlDataModel);
            }
          }
          catch (Exception ex)
          {
            cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing and setting data - " + ex);
            return false;
          }
        }

        return true;
      }
      catch (Exception ee)
      {
        cmonLogger.monitorErrorLog(className, "parseAndSetData", "Error in parsing Query Data - " + ee);
        return false;
      }
    }
  }
}
