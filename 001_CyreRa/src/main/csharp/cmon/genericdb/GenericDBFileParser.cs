/*
 * Loads a generic database monitor's settings from JSON into an existing GenricDBConfiguration
 * object. The JSON comes either from an inline string already held by that configuration or from
 * the file at its config path. The one static method checks the required keys (driver class, url,
 * query) and the paired optional ones (username and password), converts typed values, and builds
 * the metric mapping list that GenericDBMonDataParser later uses to format rows. Every key lookup
 * ignores case. On failure it logs, usually appends a reason to the caller's errMsg, and returns
 * false; exceptions are caught and reported the same way, and values set before the failing step
 * stay in the configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyreRa.common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreRa.genericdb
{
    /// <summary>
    /// Holds no state other than the class name used in log entries; all of the work happens in the
    /// single static method below.
    /// </summary>
    class GenericDBFileParser
    {
        private static String className = "GenericDBFileParser";

        /// <summary>
        /// Fills configuration in place and returns true only when every check passes. errMsg is
        /// appended to and never cleared, so it may already hold earlier text. monitorOBJ supplies
        /// the debug level and the fallback test-run value.
        /// </summary>
        public static bool parseAndLoadMonitorConfigFile(CmonLogger cmonLogger, GenricDBConfiguration configuration,
            StringBuilder errMsg, GenericDB monitorOBJ)
        {
            String methodName = "parseAndLoadMonitorConfigFile";
            cmonLogger.monitorInfoLog(className, methodName, "Method called.");
            try
            {
                JObject monConfigObj = null;
                // The inline JSON wins when present. Null, empty, or a string of exactly one space
                // counts as absent, and then the file at getConfigFilePath is read instead.
                if (configuration.getMonConfig() != null && configuration.getMonConfig().Length > 0 &&
                    !configuration.getMonConfig().Equals(" "))
                {
                    monConfigObj = JObject.Parse(configuration.getMonConfig());
                }
                else
                {
                    // Checked before File.Exists because File.Exists returns false for a
                    // directory, so this case gets its own, more specific message.
                    if (Directory.Exists(configuration.getConfigFilePath()))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Configuration file (" + configuration.getConfigFilePath() + ") is a directory.");
                        errMsg.Append("Configuration file(" + configuration.getConfigFilePath() + ") is a directory.");
                        return false;
                    }

                    if (!File.Exists(configuration.getConfigFilePath()))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Configuration file (" + configuration.getConfigFilePath() + ") does not exist.");
                        errMsg.Append("Configuration file(" + configuration.getConfigFilePath() + ") does not exist.");
                        return false;
                    }

                    cmonLogger.monitorInfoLog(className, methodName,
                        "Going to parse file on path = " + configuration.getConfigFilePath());
                    // A read failure or malformed JSON throws here and ends in the outer catch,
                    // which reports the path and returns false.
                    String jsontext = File.ReadAllText(configuration.getConfigFilePath());
                    monConfigObj = JObject.Parse(jsontext);
                }

                // This failure only writes a log entry and adds nothing to errMsg.
                if (monConfigObj == null || monConfigObj.Equals(""))
                {
                    cmonLogger.monitorErrorLog(className, methodName, "Error in getting monitor configuration json.");
                    return false;
                }

                // The whole configuration is logged only at DEBUG level or above.
                if (monitorOBJ.debugLevel >= CmonLogger.DEBUG)
                {
                    // The password is masked on a deep copy, so the object read below still holds
                    // the real password.
                    JObject monConfigLogObj = (JObject)monConfigObj.DeepClone();
                    JToken pwdToken = monConfigLogObj.GetValue(GerericDBConstants.PASSWORD,
                        StringComparison.CurrentCultureIgnoreCase);
                    if (pwdToken != null)
                    {
                        ((JProperty)pwdToken.Parent).Value = "******";
                    }
                    cmonLogger.monitorDebugLog(className, methodName,
                        "Monitor Configuration Details - " + monConfigLogObj);
                }

                // Driver class is required, and its absence fails the load. Lookups here and below
                // ignore case, so a key matches whatever casing the JSON uses.
                if (monConfigObj.GetValue(GerericDBConstants.DRIVER_CLASS,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // ToString on the token gives the plain text of a JSON string and the JSON
                    // text of any other token kind, so a number is stored as its digits.
                    configuration.setDriverClassName(monConfigObj
                        .GetValue(GerericDBConstants.DRIVER_CLASS, StringComparison.CurrentCultureIgnoreCase)
                        .ToString());
                }
                else
                {
                    cmonLogger.monitorErrorLog(className, methodName,
                        "Driver-Class property is not defined in configuration file - " + configuration
                            .getConfigFilePath());
                    errMsg.Append("Driver-Class property is not defined in configuration file( " + configuration
                        .getConfigFilePath() + ").");
                    return false;
                }

                if (monConfigObj.GetValue(GerericDBConstants.URL, StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // The same url text is stored both as the database URL and as the old URL.
                    configuration.setDatabaseURL(monConfigObj
                        .GetValue(GerericDBConstants.URL, StringComparison.CurrentCultureIgnoreCase).ToString());
                    configuration.setOldURL(monConfigObj
                        .GetValue(GerericDBConstants.URL, StringComparison.CurrentCultureIgnoreCase).ToString());
                    // A url that is present but empty fails just as a missing one does.
                    if (configuration.getDatabaseURL().Equals(""))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Database url property should not be empty in configuration file - " +
                            configuration.getConfigFilePath());
                        errMsg.Append("'url' property should not be empty in configuration file( " + configuration
                            .getConfigFilePath() + ").");
                        return false;
                    }
                }
                else
                {
                    cmonLogger.monitorErrorLog(className, methodName,
                        "Database url property is not defined in configuration file - " + configuration
                            .getConfigFilePath());
                    errMsg.Append("'url' property is not defined in configuration file( " + configuration
                        .getConfigFilePath() + ").");
                    return false;
                }

                // Username is optional, but when given it must not be empty; the password below
                // follows the same rule.
                if (monConfigObj.GetValue(GerericDBConstants.USERNAME, StringComparison.CurrentCultureIgnoreCase) !=
                    null)
                {
                    configuration.setUserName(monConfigObj
                        .GetValue(GerericDBConstants.USERNAME, StringComparison.CurrentCultureIgnoreCase).ToString());
                    if (configuration.getUserName().Equals(""))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Database username should not be empty in configuration file - " +
                            configuration.getConfigFilePath());
                        errMsg.Append("Database username should not be empty in configuration file( " + configuration
                            .getConfigFilePath());
                        return false;
                    }
                }

                if (monConfigObj.GetValue(GerericDBConstants.PASSWORD, StringComparison.CurrentCultureIgnoreCase) !=
                    null)
                {
                    configuration.setPassword(monConfigObj
                        .GetValue(GerericDBConstants.PASSWORD, StringComparison.CurrentCultureIgnoreCase).ToString());
                    if (configuration.getPassword().Equals(""))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Database password should not be empty in configuration file - " +
                            configuration.getConfigFilePath());
                        errMsg.Append("Database password should not be empty in configuration file - " +
                                      configuration.getConfigFilePath());
                        return false;
                    }
                }

                // Username and password must come as a pair. If one is set and the other is still
                // null, the load fails; leaving both absent is allowed.
                if (configuration.getUserName() != null && configuration.getPassword() == null)
                {
                    cmonLogger.monitorErrorLog(className, methodName,
                        "Database-password is must while database user name is defined in configuration file - " +
                        configuration.getConfigFilePath());
                    errMsg.Append("database-password is must while database user name is defined in configuration file - " +
                                  configuration.getConfigFilePath());
                    return false;
                }

                if (configuration.getUserName() == null && configuration.getPassword() != null)
                {
                    cmonLogger.monitorErrorLog(className, methodName,
                        "Database-username is must while database password is defined in configuration file - " +
                        configuration.getConfigFilePath());
                    errMsg.Append("database-username is must while database password is defined in configuration file - " +
                                  configuration.getConfigFilePath());
                    return false;
                }

                // Query is required and must not be empty; this is the last check that can fail
                // without an exception.
                if (monConfigObj.GetValue(GerericDBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase) !=
                    null)
                {
                    configuration.setQuery(monConfigObj
                        .GetValue(GerericDBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase).ToString());
                    if (configuration.getQuery().Equals(""))
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Database query should not be empty in configuration file - " +
                            configuration.getConfigFilePath());
                        errMsg.Append("Database query should not be empty in configuration file - " +
                                      configuration.getConfigFilePath());
                        return false;
                    }
                }
                else
                {
                    cmonLogger.monitorErrorLog(className, methodName,
                        "Database query is not defined in configuration file - " + configuration
                            .getConfigFilePath());
                    errMsg.Append("Database query is not defined in configuration file - " + configuration
                        .getConfigFilePath());
                    return false;
                }

                // Monitor type is optional, and the configuration keeps its existing value when
                // the key is absent.
                if (monConfigObj.GetValue(GerericDBConstants.MONITOR_TYPE,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    configuration.setMonitorType(monConfigObj
                        .GetValue(GerericDBConstants.MONITOR_TYPE, StringComparison.CurrentCultureIgnoreCase)
                        .ToString());
                }

                // Vector column indexes arrive as text. For example "2,3" gives [2,3] and a single
                // "2" gives [2]. Any piece that is not an integer throws and fails the whole load
                // through the outer catch; this includes the empty piece left by a trailing comma.
                if (monConfigObj.GetValue(GerericDBConstants.VECTOR_COL_IDX, StringComparison.CurrentCultureIgnoreCase) !=
                    null)
                {
                    String vecIndex = monConfigObj.GetValue(GerericDBConstants.VECTOR_COL_IDX,
                        StringComparison.CurrentCultureIgnoreCase).ToString();
                    List<int> vecIndexList = new List<int>();
                    if (vecIndex.IndexOf(",") > -1)
                    {
                        String[] columnsIdx = vecIndex.Split(new char[] { ',' });
                        for (int i = 0; i < columnsIdx.Length; i++)
                        {
                            vecIndexList.Add(Convert.ToInt32(columnsIdx[i]));
                        }
                    }
                    else
                    {
                        vecIndexList.Add(Convert.ToInt32(vecIndex));
                    }

                    configuration.setVectorIndexList(vecIndexList);
                    cmonLogger.monitorInfoLog(className, methodName,
                        "Vector Indexes size = " + vecIndexList.Count);
                }

                if (monConfigObj.GetValue(GerericDBConstants.QUALATRA_EPOC_DIFF,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    try
                    {
                        // Unlike most conversions here, a bad epoch difference is not fatal: it is
                        // logged and 0 is used instead.
                        configuration.setQualatraEpocDiff(
                            Convert.ToInt64(monConfigObj.GetValue(GerericDBConstants.QUALATRA_EPOC_DIFF,
                                StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorStackTraceLog(className, methodName,
                            "Exception in parsing qualatra-epoch-diff timestamp so setting default value 0", e);
                        configuration.setQualatraEpocDiff(0);
                    }
                }

                if (monConfigObj.GetValue(GerericDBConstants.DISABLE_DELETE_VECTOR,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    String disDelVec = monConfigObj.GetValue(GerericDBConstants.DISABLE_DELETE_VECTOR,
                        StringComparison.CurrentCultureIgnoreCase).ToString();
                    cmonLogger.monitorDebugLog(className, methodName,
                        "Disable delete vector = " + disDelVec);
                    // The flag is switched on only by a value equal to GerericDBConstants.TRUE,
                    // ignoring case. Any other value leaves the configuration's existing setting.
                    if (disDelVec.Equals(GerericDBConstants.TRUE, StringComparison.CurrentCultureIgnoreCase))
                    {
                        cmonLogger.monitorDebugLog(className, methodName, "Given disable delete vector true");
                        configuration.setDisableDeleteVector(true);
                    }
                }

                if (monConfigObj.GetValue(GerericDBConstants.TESTRUN, StringComparison.CurrentCultureIgnoreCase) !=
                    null)
                {
                    try
                    {
                        configuration.setTestRunParamValue(
                            Convert.ToInt32(monConfigObj.GetValue(GerericDBConstants.TESTRUN,
                                StringComparison.CurrentCultureIgnoreCase).ToString()));
                    }
                    catch (Exception ex)
                    {
                        cmonLogger.monitorErrorLog(className, methodName,
                            "Exception in parsing test-run-number so setting default test run number. Error = " +
                            ex.Message);
                        // When the configured test-run value cannot be parsed, the monitor's own
                        // strTestRun decides. It gives 0 when strTestRun equals NA; otherwise
                        // strTestRun is parsed as an integer, and if that parse fails the outer
                        // catch ends the load.
                        if (monitorOBJ.strTestRun.Equals(GerericDBConstants.NA,
                                StringComparison.CurrentCultureIgnoreCase))
                        {
                            cmonLogger.monitorDebugLog(className, methodName,
                                "Monitor is running stand alone so setting test run number is 0");
                            configuration.setTestRunParamValue(0);
                        }
                        else
                        {
                            cmonLogger.monitorDebugLog(className, methodName,
                                "Monitor is running through test so setting  default test run number is = " +
                                monitorOBJ.strTestRun);
                            configuration.setTestRunParamValue(Convert.ToInt32(monitorOBJ.strTestRun));
                        }
                    }
                }

                if (monConfigObj.GetValue(GerericDBConstants.DEFAULT_VAL,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    String defaultVal = monConfigObj.GetValue(GerericDBConstants.DEFAULT_VAL,
                        StringComparison.CurrentCultureIgnoreCase).ToString();
                    configuration.setDefaultValue(defaultVal);
                    cmonLogger.monitorDebugLog(className, methodName,
                        "Vector name default value =" + defaultVal);
                }

                if (monConfigObj.GetValue(GerericDBConstants.METRIC_MAPPING,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // Each array element becomes one MappedProperty. If the value is not an array,
                    // or an element is not an object, the cast throws and the outer catch handles
                    // it. Errors in an element's own fields are caught by the inner try and get
                    // their own message.
                    List<MappedProperty> mappedProp = new List<MappedProperty>();
                    JArray mappedPropJson =
                        (JArray)monConfigObj.GetValue(GerericDBConstants.METRIC_MAPPING,
                            StringComparison.CurrentCultureIgnoreCase);
                    cmonLogger.monitorDebugLog(className, methodName,
                        "Metric mapping json array - " + mappedPropJson);
                    for (int i = 0; i < mappedPropJson.Count; i++)
                    {
                        JObject mappedProp1 = (JObject)mappedPropJson[i];
                        MappedProperty propMappingObj = new MappedProperty();
                        try
                        {
                            if (mappedProp1.GetValue(GerericDBConstants.COL_INDEX,
                                    StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                // Column and graph indexes are each optional per element and are
                                // converted from their text; an absent key leaves that index unset
                                // on the MappedProperty.
                                propMappingObj.setColumnIndex(Convert.ToInt32(mappedProp1
                                    .GetValue(GerericDBConstants.COL_INDEX, StringComparison.CurrentCultureIgnoreCase)
                                    .ToString()));
                            }

                            if (mappedProp1.GetValue(GerericDBConstants.GRAPH_IDX,
                                    StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                propMappingObj.setGraphIndex(
                                    Convert.ToInt32(mappedProp1.GetValue(GerericDBConstants.GRAPH_IDX,
                                        StringComparison.CurrentCultureIgnoreCase).ToString()));
                            }

                            // Only one formula operation is kept. Multiply-by wins when both keys
                            // exist, and the stored map holds just that single key with its
                            // factor.
                            if (mappedProp1.GetValue(GerericDBConstants.FORMULA,
                                    StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JObject formula = (JObject)mappedProp1.GetValue(GerericDBConstants.FORMULA,
                                    StringComparison.CurrentCultureIgnoreCase);
                                if (formula.GetValue(GerericDBConstants.MULTIPLY_BY,
                                        StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    Dictionary<String, double> formulaMap = new Dictionary<string, double>(1);
                                    formulaMap.Add(GerericDBConstants.MULTIPLY_BY,
                                        Convert.ToDouble(formula.GetValue(GerericDBConstants.MULTIPLY_BY,
                                            StringComparison.CurrentCultureIgnoreCase).ToString()));
                                    propMappingObj.setFormulaMap(formulaMap);
                                }
                                else if (formula.GetValue(GerericDBConstants.DIVIDE_BY,
                                    StringComparison.CurrentCultureIgnoreCase) != null)
                                {
                                    Dictionary<String, double> formulaMap = new Dictionary<string, double>(1);
                                    formulaMap.Add(GerericDBConstants.DIVIDE_BY,
                                        Convert.ToDouble(formula.GetValue(GerericDBConstants.DIVIDE_BY,
                                            StringComparison.CurrentCultureIgnoreCase).ToString()));
                                    propMappingObj.setFormulaMap(formulaMap);
                                }
                            }

                            // The optional value-mapping object is stored as is. The data parser
                            // uses it to translate a raw column value into another value before
                            // numeric conversion.
                            if (mappedProp1.GetValue(GerericDBConstants.MAPPING,
                                    StringComparison.CurrentCultureIgnoreCase) != null)
                            {
                                JObject mappingObj = (JObject)mappedProp1.GetValue(GerericDBConstants.MAPPING,
                                    StringComparison.CurrentCultureIgnoreCase);
                                propMappingObj.setMappingObj(mappingObj);
                            }
                        }
                        catch (Exception e)
                        {
                            cmonLogger.monitorStackTraceLog(className, methodName,
                                "Exception in parsing monitor mapping = ", e);
                            errMsg.Append("Exception in parsing monitor mapping = " + e.Message);
                            return false;
                        }

                        mappedProp.Add(propMappingObj);
                        cmonLogger.monitorInfoLog(className, methodName,
                            "Adding metric list mapping propMappingObj - " + propMappingObj.ToString());
                    }

                    // An empty array passes this check, so the configuration's metric mapping list
                    // is left unchanged.
                    if (mappedProp.Count > 0)
                    {
                        // The list is sorted with GraphIndexMappedProperty, and the entry that
                        // comes first must have graph index 1, otherwise the load fails. Only that
                        // first entry is checked.
                        mappedProp.Sort(new GraphIndexMappedProperty());
                        if (mappedProp[0].getGraphIndex() != 1)
                        {
                            cmonLogger.monitorErrorLog(className, methodName,
                                "Mapping poperty list must have graph indexes in order starts like (1,2,3...n) ");
                            errMsg.Append(
                                "Mapping poperty list must have graph indexes in order starts like (1,2,3...n) ");
                            return false;
                        }

                        configuration.setMetricMappingList(mappedProp);
                    }
                }

                if (monConfigObj.GetValue(GerericDBConstants.IS_PASSWORD_ENCRYPTED,
                        StringComparison.CurrentCultureIgnoreCase) != null)
                {
                    // Password encryption is flagged only when the value equals
                    // GerericDBConstants.TRUE, ignoring case.
                    if (monConfigObj.GetValue(GerericDBConstants.IS_PASSWORD_ENCRYPTED,
                            StringComparison.CurrentCultureIgnoreCase).ToString()
                        .Equals(GerericDBConstants.TRUE, StringComparison.CurrentCultureIgnoreCase))
                    {
                        configuration.setEncryptedPassWord(true);
                        cmonLogger.monitorDebugLog(className, methodName, "Given Password is encrypted.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception not handled above lands here, including parse, cast and conversion
                // failures. It is logged with its stack trace, reported in errMsg with the config
                // path, and the load returns false.
                cmonLogger.monitorStackTraceLog(className, methodName,
                    " Exception in parsing and loading configuration file - ", e);
                errMsg.Append("Exception in parsing and loading configuration file (" +
                              configuration.getConfigFilePath() + "). Message:  " + e.Message);
                return false;
            }

            // Reached only when every check has passed.
            cmonLogger.monitorDebugLog(className, methodName,
                "After parsing config file configuration object =" + configuration.ToString());

            return true;
        }
    }
}
