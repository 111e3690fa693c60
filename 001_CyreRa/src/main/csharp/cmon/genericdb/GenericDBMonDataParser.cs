/*
 * Turns result-set rows from an IDataReader into a map from vector name to a string of values
 * joined by spaces, driven by settings already loaded into a GenricDBConfiguration. The current
 * row's column values are held by 1-based index in currDataMap, which lives as long as the parser
 * instance and so keeps entries between rows and between calls. For a dynamic monitor the name is
 * built from the configured vector columns; otherwise it stays CUSTOM_MONITOR. Values come either
 * straight from the row, skipping vector columns, or through the metric mapping list, with
 * optional value mapping and a multiply or divide factor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using CyreRa.common;
using Newtonsoft.Json.Linq;

namespace CyreRa.genericdb
{
    class GenericDBMonDataParser
    {
        private CmonLogger cmonLogger = null;
        private GenricDBConfiguration configuration = null;
        private int debugLevel = 0;
        private string className = "GenericDBMonDataParser";
        /// <summary>
        /// Placed between the values within each output string.
        /// </summary>
        private string separator = " ";
        /// <summary>
        /// Default joiner for vector names built from several columns; the constructor always
        /// replaces it with the caller's value.
        /// </summary>
        private string vectorSeparator = ">";
        /// <summary>
        /// Maps a 1-based column index to that column's text in the current row. Entries are
        /// overwritten on each row and never removed.
        /// </summary>
        private Dictionary<int, string> currDataMap = new Dictionary<int, string>();

        public GenericDBMonDataParser(CmonLogger cmonLogger, GenricDBConfiguration configuration, String vectorSeparator,
            int debugLevel)
        {
            this.cmonLogger = cmonLogger;
            this.configuration = configuration;
            this.vectorSeparator = vectorSeparator;
            this.debugLevel = debugLevel;
        }

        /// <summary>
        /// Returns the vector-name map, which is empty when the reader has no rows. It returns null
        /// when a vector index exceeds the column count or when any exception escapes; errMsg is
        /// appended only in the first of these cases.
        /// </summary>
        public Dictionary<string, string> getMonitorDatabyType(IDataReader reader, StringBuilder errMsg)
        {
            String methodName = "getMonitorDatabyType";
            Dictionary<String, String> monitorData = new Dictionary<String, String>();
            try
            {
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Method Called.");
                }

                // Column names are collected only for the debug log line below.
                StringBuilder colName = new StringBuilder();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    colName = colName.Append(reader.GetName(i)).Append(",");
                }

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Resultset Metadata =" + colName.ToString());
                }

                while (reader.Read())
                {
                    string currData;
                    for (int k = 0; k < reader.FieldCount; k++)
                    {
                        // Column k is stored under key k+1, so map keys line up with the 1-based
                        // column indexes used in the configuration.
                        if (!currDataMap.TryGetValue(k + 1, out currData))
                        {
                            currDataMap.Add(k + 1, reader.GetValue(k).ToString());
                        }
                        else
                        {
                            currDataMap[k + 1] = reader.GetValue(k).ToString();
                        }
                    }

                    var output = new StringBuilder();
                    // Runs once per stored column. Each pass recomputes the vector name and
                    // rewrites that name's map entry, so the value kept for a row is the one from
                    // the last pass.
                    for (int i = 1; i <= currDataMap.Count; ++i)
                    {
                        // Stays CUSTOM_MONITOR unless the monitor type equals DYNAMIC_MONITOR,
                        // ignoring case.
                        string vectorName = GenricDBConfiguration.CUSTOM_MONITOR;
                        string value;
                        if (configuration.getMonitorType().Equals(GenricDBConfiguration.DYNAMIC_MONITOR,
                                StringComparison.CurrentCultureIgnoreCase))
                        {
                            /* This loop is used to generate VectorName from multiple coulmn vector index
                             */
                            List<int> vectorIndexList = configuration.getVectorIndexList();
                            for (int kk = 0; kk < vectorIndexList.Count; kk++)
                            {
                                int vectorIndex = vectorIndexList[kk];
                                // An index beyond the stored columns aborts the whole call with
                                // null, discarding rows already processed.
                                if (vectorIndex > currDataMap.Count)
                                {
                                    cmonLogger.monitorErrorLog(className, methodName,
                                        "vector index should not be greater than column count =" +
                                        reader.FieldCount);
                                    errMsg.Append("vector index should not be greater than column count =" +
                                                  reader.FieldCount);
                                    return null;
                                }

                                // The first vector column starts the name, and later ones are
                                // appended after vectorSeparator. For example, indexes [1,2] with
                                // row values "db1" and "", a default of "Other" and separator ">"
                                // give "db1>Other". A null, empty or "-" value takes the
                                // configured default.
                                if (kk == 0)
                                {
                                    currDataMap.TryGetValue(vectorIndex, out vectorName);

                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName,
                                            "VectorName for index - " + vectorIndex + " is - " + vectorName);
                                    }

                                    if (vectorName == null || vectorName.Equals("") || vectorName.Equals("-"))
                                    {
                                        if (debugLevel >= CmonLogger.DEBUG)
                                        {
                                            cmonLogger.monitorDebugLog(className, methodName,
                                                "VectorName is null or empty. Hence asigning the defaultValue - " +
                                                configuration.getDefaultValue());
                                        }

                                        vectorName = configuration.getDefaultValue();
                                    }
                                }
                                else
                                {
                                    string vectorName1;
                                    currDataMap.TryGetValue(vectorIndex, out vectorName1);
                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName,
                                            "VectorName for index - " + vectorIndex + " is -" + vectorName1);
                                    }

                                    if (vectorName1 == null || vectorName1.Equals("") || vectorName1.Equals("-"))
                                    {
                                        vectorName1 = configuration.getDefaultValue();
                                        if (debugLevel >= CmonLogger.DEBUG)
                                        {
                                            cmonLogger.monitorDebugLog(className, methodName,
                                                "VectorName is null or empty. Hence asigning the defaultValue - " +
                                                configuration.getDefaultValue());
                                        }
                                    }

                                    vectorName = vectorName + vectorSeparator + vectorName1;
                                }

                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, "",
                                        "Vector name found - " + vectorName +
                                        ", Respective column in result set is =- " + vectorIndex + ", Vector Index - " +
                                        kk);
                                }
                            }
                        }

                        // With no metric mapping list, every column value is appended in column
                        // order, skipping a dynamic monitor's vector-name columns along with their
                        // separators.
                        if (configuration.getMetricMappingList().Count == 0)
                        {
                            List<int> vectorIndexArray = configuration.getVectorIndexList();
                            if (configuration.getMonitorType().Equals(GenricDBConfiguration.DYNAMIC_MONITOR,
                                    StringComparison.CurrentCultureIgnoreCase)
                                && vectorIndexArray.Contains(i))
                            {
                                continue;
                            }

                            try
                            {
                                string val;
                                // A missing key leaves val null, and appending null adds nothing
                                // to the output.
                                currDataMap.TryGetValue(i, out val);
                                output.Append(val);
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorDebugLog(className, methodName,
                                    "Exception Occuered while parsing value for index = " + i +
                                    ". No Mapping is defined hence sending NaN.");
                                output.Append("NaN");
                            }

                            // No separator follows the column whose index equals the field count.
                            // For example, vector index [1] and row "db1","5","7" give name "db1"
                            // and output "5 7".
                            if (i != reader.FieldCount)
                            {
                                output.Append(separator);
                            }
                        }
                        else
                        {
                            // With a mapping list, the output is rebuilt from scratch on each pass
                            // in list order, so every pass produces the same string.
                            output.Clear();
                            if (debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, methodName,
                                    "Sorted mapped property list - " + configuration.getMetricMappingList()
                                        .ToString());
                            }

                            for (int index = 0; index < configuration.getMetricMappingList().Count; index++)
                            {
                                int valIndex = configuration.getMetricMappingList()[index].getColumnIndex();
                                Dictionary<string, double> formula =
                                    configuration.getMetricMappingList()[index].getFormulaMap();
                                double dataValue = Double.NaN;
                                string dataVal;
                                // A column index that is not in the map leaves dataVal null, which
                                // ends as NaN below.
                                currDataMap.TryGetValue(valIndex, out dataVal);
                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName,
                                        "Value - " + dataVal + " for columnIndex - " + valIndex);
                                }

                                /* here we are just filtering the dataValue like reading_value = 1,
                                 * and customer needs value on graph = 125 so in config file we look
                                 * for mapped-value.The dataValue comes as map key and mapped value as value
                                 * so this will convert 1 --> 125
                                 */
                                try
                                {
                                    // Translates the raw text through the mapping object, so raw
                                    // "1" with mapping {"1": "125"} becomes "125". A raw value
                                    // absent from the mapping makes GetValue return null, and the
                                    // ToString call then throws into the catch, giving NaN.
                                    if (configuration.getMetricMappingList()[index].getMappingObj() != null)
                                    {
                                        dataVal = configuration.getMetricMappingList()[index].getMappingObj()
                                            .GetValue(dataVal).ToString();
                                        if (debugLevel >= CmonLogger.DEBUG)
                                        {
                                            cmonLogger.monitorDebugLog(className, methodName,
                                                "Value - " + dataVal + " after applying mapping property. Mapping property is " +
                                                configuration.getMetricMappingList()[index].getMappingObj());
                                        }
                                    }

                                    if (dataVal != null && dataVal.Length > 0)
                                    {
                                        dataValue = Convert.ToDouble(dataVal);
                                    }
                                    else
                                    {
                                        dataValue = Double.NaN;
                                    }

                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName,
                                            "dataValue - " + dataValue + " after parsing the value");
                                    }
                                }
                                catch (Exception e)
                                {
                                    dataValue = Double.NaN;
                                    cmonLogger.monitorStackTraceLog(className, methodName,
                                        "Exception has been occured while parsing the dataValue. Hence asigning the value NaN to dataValue.",
                                        e);
                                }

                                string result = "NaN";
                                if (!Double.IsNaN(dataValue))
                                {
                                    result = CmonUtils.fmtDouble(dataValue);
                                }

                                if (debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, methodName,
                                        "ResultCompute = " + result + " after formatting the data into double. ");
                                }

                                double formulaNumberValue;
                                // Factors are looked up by the literal keys "multiplyby" and
                                // "divideby", and a zero factor is skipped, leaving the plain
                                // formatted value. For example, 125 with multiplyby 2 gives
                                // fmtDouble(250).
                                if (formula.TryGetValue("multiplyby",
                                        out formulaNumberValue) &&
                                    formulaNumberValue != 0)
                                {
                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName,
                                            "Data Value - " + dataValue + " formulla - Multiply" +
                                            ", And multiplier - " + formulaNumberValue);
                                    }

                                    result = CmonUtils.fmtDouble(dataValue * formulaNumberValue);
                                }

                                // Division uses the original dataValue, not the multiplied one, so
                                // when both keys are present its result replaces the multiplied
                                // result.
                                if (formula.TryGetValue("divideby",
                                        out formulaNumberValue) && formulaNumberValue != 0)
                                {
                                    if (debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, methodName,
                                            "Data Value - " + dataValue + " formula - divideby" +
                                            ", And divisor - " + formulaNumberValue);
                                    }

                                    result = CmonUtils.fmtDouble(dataValue / formulaNumberValue);
                                }

                                output.Append(result);
                                if (index != configuration.getMetricMappingList().Count - 1)
                                {
                                    output.Append(separator);
                                }
                            }
                        }

                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, methodName,
                                "Resultant output - " + output.ToString());
                        }

                        // A later row with the same vector name overwrites the earlier row's
                        // output, so the last such row wins.
                        if (!monitorData.TryGetValue(vectorName, out value))
                        {
                            monitorData.Add(vectorName, output.ToString());
                        }
                        else
                        {
                            monitorData[vectorName] = output.ToString();
                        }
                    }
                }

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName,
                        "Resultant data map size - " + monitorData.Count);
                }

                return monitorData;
            }
            catch (Exception e)
            {
                // Any exception that escapes the steps above discards all rows and returns null
                // without adding to errMsg.
                cmonLogger.monitorStackTraceLog(className, methodName,
                    "Exception in getting generic custom monitor data - ", e);
                return null;
            }
        }
    }
}
