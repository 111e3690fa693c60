/*
 * Turns a monitor's command-line argument list into a GenricDBConfiguration object using
 * Gnu.Getopt, logging each value as it is applied. The constructor stores the logger, utilities,
 * monitor object and parameter holder, and parseArgument then uses them. parseArgument seeds the
 * monitor config from monParam, maps long option names to single-character codes, and walks the
 * options in order. Each switch case converts one option's argument and stores it on the
 * configuration, except the debug-level options, which write to the monitor object. Mapping,
 * vector-index and connection-parameter collections are built once per call, so repeated options
 * add to them.
 */
using Gnu.Getopt;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CyreRa.common;


namespace CyreRa.genericdb
{
    public class GenericDBMonitorArgumentParser
    {

        private CmonLogger cmonLogger;
        private CmonUtils cmonUtils;
        /// <summary>
        /// Only its debugLevel is written here, by the -D/--debugLevel and -l options; nothing else
        /// on the monitor object is touched.
        /// </summary>
        private GenericDB monitorOBJ;
        /// <summary>
        /// Supplies two fallbacks: the initial monitor config copied before parsing, and the
        /// test-run value used when the -n argument is not a number.
        /// </summary>
        private MonParameters monParam;
        /// <summary>
        /// Used both as the tag on every log line and as the program name given to Getopt.
        /// </summary>
        private String className = "GenericDBMonitorArgumentParser";

        /// <summary>
        /// Stores the collaborators as given, with no null checks; a null logger or utilities
        /// object would only fail later, at the first call inside parseArgument.
        /// </summary>
        public GenericDBMonitorArgumentParser(CmonLogger cmonLogger, GenericDB monitorOBJ, CmonUtils cmonUtils, MonParameters monParam)
        {
            this.cmonLogger = cmonLogger;
            this.monitorOBJ = monitorOBJ;
            this.cmonUtils = cmonUtils;
            this.monParam = monParam;
        }

        /// <summary>
        /// Returns null only when the list is null or empty. In every other case it returns a
        /// configuration object, even when an exception ends parsing early; fields set before the
        /// failing option keep their values and the rest keep the defaults of
        /// GenricDBConfiguration.
        /// </summary>
        public GenricDBConfiguration parseArgument(List<String> args)
        {
            string methodName = "parseArgument";
            GenricDBConfiguration configOBJ = new GenricDBConfiguration();

            try
            {
                // An empty list is rejected here, before Getopt is built, so callers can tell "no
                // arguments" (null) apart from "arguments with errors" (a partly filled object).
                if (args == null || args.Count <= 0)
                {
                    cmonLogger.monitorErrorLog(className, methodName, "Arguments is null.");
                    return null;
                }

                // Stays 0 unless an -n/--trNum option is seen; it is only copied onto the
                // configuration inside that case.
                int testRun = 0;
                // Declared outside the option loop, so each repeated -m or -I option adds to the
                // same list instead of replacing it; the same holds for otherParamsMap with -O.
                List<MappedProperty> mappingList = new List<MappedProperty>();
                // These start as null and get a fresh list each time -S or -N carries a non-empty
                // value, so the last such option wins.
                List<string> posNegFilterListArg = null;
                List<string> negNegFilterListArg = null;
                List<int> vecIndexList = new List<int>();
                Dictionary<string, string> otherParamsMap = new Dictionary<string, string>();

                // The monitor config from monParam is applied before any option is read, so a
                // later -Y/--monConfig option replaces it; an empty value from monParam leaves the
                // configuration's own default in place.
                if (monParam.getMonConfig() != null && monParam.getMonConfig().Length > 0)
                {
                    configOBJ.setMonConfig(monParam.getMonConfig());
                }

                // The declared size of 40 must equal the number of initializers, or the code does
                // not compile; adding an option means changing both. Each long name returns the
                // code in its last argument, so --url returns 117, --port 112 and
                // --truststoreFileType 106.
                LongOpt[] longOpts = new LongOpt[40] {
              new LongOpt("configFile", Argument.Required, null, 'f'),
              new LongOpt("driver", Argument.Required, null, 'c'),
              new LongOpt("url", Argument.Required, null, 117),
              new LongOpt("user", Argument.Required, null, 'U'),
              new LongOpt("pwd", Argument.Required, null, 'P'),
              new LongOpt("dbQuery", Argument.Required, null, 'q'),
              new LongOpt("debugLevel", Argument.Required, null, 'D'),
              new LongOpt("vecPrefix", Argument.Required, null, 'X'),
              new LongOpt("interval", Argument.Required, null, 'i'),
              new LongOpt("metricConfig", Argument.Required, null, 'm'),
              new LongOpt("monType", Argument.Required, null, 'T'),
              new LongOpt("vecIndex", Argument.Required, null, 'I'),
              new LongOpt("maxRetryCount", Argument.Required, null, 'r'),
              new LongOpt("isEncryptPwd", Argument.No, null, 'e'),
              new LongOpt("qualatraEpochDiff", Argument.Required, null, 'E'),
              new LongOpt("isVecDelete", Argument.No, null, 'd'),
              new LongOpt("trNum", Argument.Required, null, 'n'),
              new LongOpt("defVal", Argument.Required, null, 'V'),
              new LongOpt("isRefresh", Argument.No, null, 'C'),
              new LongOpt("vecPersistCount", Argument.Required, null, 's'),
              new LongOpt("host", Argument.Required, null, 'h'),
              new LongOpt("port", Argument.Required, null, 112),
              new LongOpt("dbName", Argument.Required, null, 'a'),
              new LongOpt("posFilter", Argument.Required, null, 'S'),
              new LongOpt("negFilter", Argument.Required, null, 'N'),
              new LongOpt("timeZone", Argument.Required, null, 'z'),
              new LongOpt("truststoreFileType", Argument.Required, null, 106),
              new LongOpt("truststoreFile", Argument.Required, null, 't'),
              new LongOpt("truststorePwd", Argument.Required, null, 'y'),
              new LongOpt("keystoreFile", Argument.Required, null, 'k'),
              new LongOpt("keystorePwd", Argument.Required, null, 'K'),
              new LongOpt("delayTime", Argument.Required, null, 'o'),
              new LongOpt("logsFileSize", Argument.Required, null, 'Z'),
              new LongOpt("logsErrDumpTime", Argument.Required, null, 'g'),
              new LongOpt("serviceAccFile", Argument.Required, null, 'A'),
              new LongOpt("connParams", Argument.Required, null, 'O'),
              new LongOpt("tokenFile", Argument.Required, null, 'F'),
              new LongOpt("monConfig", Argument.Required, null, 'Y'),
              new LongOpt("tier", Argument.Required, null, 'R'),
              new LongOpt("server", Argument.Required, null, 'H'),
            };

                // A letter followed by a colon takes a value; e, C and d are bare flags. The
                // string also lists u, p and j, whose character codes are 117, 112 and 106, so -u,
                // -p and -j reach the same cases as their long forms. l, g and Z are accepted as
                // well, though g and Z have no case below.
                Getopt g = new Getopt(className, args.ToArray(), "f:c:u:U:P:q:X:i:T:m:I:r:E:n:V:s:h:p:a:S:N:z:j:t:y:k:K:o:l:A:F:O:g:Z:Y:R:H:D:eCd", longOpts);
                int c;
                // Getopt returns -1 once the options run out. A code with no matching case,
                // including '?' for an unrecognized option and the codes for g and Z, is skipped
                // and its value is dropped. An exception thrown by an unguarded conversion leaves
                // the loop for the outer catch, so later options are never read.
                while ((c = g.getopt()) != -1)
                {
                    switch (c)
                    {
                        case 'f':
                            configOBJ.setConfigFilePath(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Configuration file path = " + configOBJ.getConfigFilePath());
                            break;
                        case 'c':
                            configOBJ.setDriverClassName(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Driver class name = " + configOBJ.getDriverClassName());
                            break;
                        // Handles both --url and -u; the short option's character code equals 117.
                        case 117:
                            configOBJ.setDatabaseURL(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Database URL name = " + configOBJ.getDatabaseURL());
                            break;
                        case 'U':
                            configOBJ.setUserName(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "User Name = " + configOBJ.getUserName());
                            break;
                        case 'P':
                            configOBJ.setPassword(g.Optarg);
                            // The password value is never written to the log, only a fixed mask;
                            // the truststore and keystore password cases below do the same.
                            cmonLogger.monitorInfoLog(className, methodName, "Password = ********");
                            break;
                        case 'q':
                            configOBJ.setQuery(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "query =" + configOBJ.getQuery());
                            break;
                        case 'X':
                            configOBJ.setVectorPrefix(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Vector prefix = " + configOBJ.getVectorPrefix());
                            break;
                        case 'i':
                            String interval = g.Optarg;
                            // Only a positive result from ValidateInterval is applied; zero or a
                            // negative result keeps the configuration's existing interval, and the
                            // log line shows both the raw argument and the value actually kept.
                            long verifiedMonitorInterval = cmonUtils.ValidateInterval(interval);
                            if (verifiedMonitorInterval > 0)
                            {
                                configOBJ.setInterval(Convert.ToInt32(verifiedMonitorInterval));
                            }
                            cmonLogger.monitorInfoLog(className, methodName, "Argument Interval = " + interval + ", After validation Interval = " + configOBJ.getInterval());
                            break;
                        case 'r':
                            String retryConn = g.Optarg;
                            try
                            {
                                // A count of zero or less is ignored and the earlier value kept; a
                                // non-numeric value such as "abc" throws here and is caught below,
                                // so parsing goes on.
                                int count = Convert.ToInt32(retryConn);
                                if (count > 0)
                                {
                                    configOBJ.setMonitorRetryConnection(count);
                                }
                                cmonLogger.monitorInfoLog(className, methodName, "Retry Count = " + configOBJ.getMonitorRetryConnection());
                            }
                            catch (Exception)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Incorrect Argument Retry = " + retryConn + ", Setting default value = " + configOBJ.getMonitorRetryConnection());
                            }
                            break;
                        case 'm':
                            {
                                String argStr = g.Optarg;
                                try
                                {
                                    // Expected form is items separated by '|', each a comma list
                                    // of key:value pairs, e.g. "c:2,i:1,d:1000|c:3,i:2,m:8". That
                                    // gives two properties: column 2 for graph 1 divided by 1000,
                                    // and column 3 for graph 2 multiplied by 8.
                                    string[] mappedArgs = argStr.Split('|');
                                    foreach (string mappedArgsItem in mappedArgs)
                                    {
                                        string[] mappedItmList = mappedArgsItem.Trim().Split(',');
                                        // An item with a single part, such as "c:2", is logged and
                                        // skipped; the other items in the same argument are still
                                        // processed.
                                        if (mappedItmList.Length < 2)
                                        {
                                            cmonLogger.monitorErrorLog(className, methodName, "mappedArgsItem is not in proper format of [c:<columnIndex>,i:<graphindex>,m:<multiplyby> or d:<divideby>]");
                                        }
                                        else
                                        {
                                            MappedProperty mappedColProperty = new MappedProperty();
                                            for (int itemIndx = 0; itemIndx < mappedItmList.Length; itemIndx++)
                                            {
                                                // A part without a colon, such as "c2", makes
                                                // itemKeyValue[1] throw. For c, i, d and m that is
                                                // caught by the catch around the whole -m value,
                                                // which drops every later item in it, and the list
                                                // is not stored for that option. Unknown keys are
                                                // ignored.
                                                string[] itemKeyValue = mappedItmList[itemIndx].Trim().Split(':');
                                                if (itemKeyValue[0].Equals("c"))
                                                {
                                                    mappedColProperty.setColumnIndex(Convert.ToInt32(itemKeyValue[1]));
                                                }
                                                else if (itemKeyValue[0].Equals("i"))
                                                {
                                                    mappedColProperty.setGraphIndex(Convert.ToInt32(itemKeyValue[1]));
                                                }
                                                else if (itemKeyValue[0].Equals("d"))
                                                {
                                                    // The dictionary is new for every d part, so
                                                    // TryGetValue always misses and Add always runs.
                                                    // Each d or m part hands setFormulaMap its own
                                                    // one-entry map, so an item holding both d and m
                                                    // calls the setter twice, with the later part's map
                                                    // last.
                                                    Dictionary<string, double> formulaMap = new Dictionary<string, double>();
                                                    double val;
                                                    if (!formulaMap.TryGetValue("divideby", out val))
                                                    {
                                                        formulaMap.Add("divideby", Convert.ToDouble(itemKeyValue[1]));
                                                    }
                                                    else
                                                    {
                                                        formulaMap["divideby"] = Convert.ToDouble(itemKeyValue[1]);
                                                    }
                                                    mappedColProperty.setFormulaMap(formulaMap);
                                                }
                                                else if (itemKeyValue[0].Equals("m"))
                                                {
                                                    Dictionary<string, double> formulaMap = new Dictionary<string, double>();
                                                    double val;
                                                    if (!formulaMap.TryGetValue("multiplyby", out val))
                                                    {
                                                        formulaMap.Add("multiplyby", Convert.ToDouble(itemKeyValue[1]));
                                                    }
                                                    else
                                                    {
                                                        formulaMap["multiplyby"] = Convert.ToDouble(itemKeyValue[1]);
                                                    }
                                                    mappedColProperty.setFormulaMap(formulaMap);
                                                }
                                                else if (itemKeyValue[0].Equals("p"))
                                                {
                                                    try
                                                    {
                                                        // The p value holds '#'-separated key=value pairs,
                                                        // e.g. "p:0=Down#1=Up" gives {"0":"Down","1":"Up"}.
                                                        // It has its own catch, so a bad pair only skips the
                                                        // mapping object and the property is still added.
                                                        JObject pairs = new JObject();
                                                        string[] mappingPairs = itemKeyValue[1].Split('#');
                                                        foreach (string mappingPair in mappingPairs)
                                                        {
                                                            string[] pair = mappingPair.Split('=');
                                                            // JObject.Add throws on a repeated key and pair[1]
                                                            // throws when a pair has no '='. Either case lands
                                                            // in the catch below, so setMappingObj is not called
                                                            // for that part.
                                                            pairs.Add(pair[0], pair[1]);
                                                        }
                                                        mappedColProperty.setMappingObj(pairs);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        cmonLogger.monitorErrorLog(className, methodName, "Exception in parsing mapping argument = " + e);
                                                    }
                                                }
                                            }

                                            // The property is added even if it set no c or i key;
                                            // it then carries whatever defaults MappedProperty
                                            // gives.
                                            mappingList.Add(mappedColProperty);

                                        }
                                    }

                                    if (mappingList.Count > 0)
                                    {
                                        // After sorting with the GraphIndexMappedProperty
                                        // comparer, only the first entry is checked for graph
                                        // index 1. A wrong start is logged, but the list is still
                                        // stored, and gaps later in the sequence are not checked.
                                        mappingList.Sort(new GraphIndexMappedProperty());
                                        if (mappingList[0].getGraphIndex() != 1)
                                        {
                                            cmonLogger.monitorErrorLog(className, methodName, "Mapping poperty list must have graph indexes in order starts like (1,2,3...n) ");
                                        }

                                        // Because mappingList spans the whole call, a second -m
                                        // stores the combined, re-sorted list of both options.
                                        configOBJ.setMetricMappingList(mappingList);
                                    }
                                }
                                catch (Exception e)
                                {
                                    cmonLogger.monitorStackTraceLog(className, methodName, "Exception in parsing mapped args list =", e);
                                }

                                // This runs after both success and a caught exception, so it
                                // reports whatever list the configuration holds at that moment.
                                cmonLogger.monitorInfoLog(className, methodName, "Argument  mapping list size = " + configOBJ.getMetricMappingList().Count);
                            }
                            break;
                        case 'T':
                            configOBJ.setMonitorType(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Monitor  type = " + configOBJ.getMonitorType());
                            break;
                        case 'I':
                            {
                                String vecIndice = g.Optarg;
                                // Both branches give the same result for a single number, because
                                // Split on a string with no comma returns one element; "1,3" adds
                                // 1 and 3. An empty or non-numeric part such as "1,,3" throws with
                                // no local catch and ends parsing through the outer catch.
                                if (vecIndice.IndexOf(",") > -1)
                                {
                                    string[] vecIndiceArr = vecIndice.Split(',');
                                    for (int i = 0; i < vecIndiceArr.Length; i++)
                                    {
                                        vecIndexList.Add(Convert.ToInt32(vecIndiceArr[i]));
                                    }
                                }
                                else
                                {
                                    vecIndexList.Add(Convert.ToInt32(vecIndice));
                                }
                                configOBJ.setVectorIndexList(vecIndexList);
                                cmonLogger.monitorInfoLog(className, methodName, "Vector index count = " + configOBJ.getVectorIndexList().Count);
                            }
                            break;
                        case 'D':
                            // Unlike the 'l' case, this conversion has no local catch, so a
                            // non-numeric debug level stops all further parsing.
                            monitorOBJ.debugLevel = Convert.ToInt32(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "DebugLevel - " + monitorOBJ.debugLevel);
                            break;
                        case 'e':
                            configOBJ.setEncryptedPassWord(true);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting isEncrpyted password on.");
                            break;
                        case 'E':
                            // This is an unguarded Int64 conversion, so a bad value ends parsing
                            // through the outer catch.
                            configOBJ.setQualatraEpocDiff(Convert.ToInt64(g.Optarg));
                            cmonLogger.monitorInfoLog(className, methodName, "Epoch Diff = " + configOBJ.getQualatraEpocDiff());
                            break;
                        case 'd':
                            configOBJ.setDisableDeleteVector(true);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting disable delete vector.");
                            break;
                        case 'n':
                            {
                                string arg = g.Optarg;
                                try
                                {
                                    // On a parse failure the fallback comes from monParam: "NA" in
                                    // any letter case means the monitor runs on its own and gives
                                    // 0; any other value is converted as the test-run number.
                                    testRun = Convert.ToInt32(arg);
                                    cmonLogger.monitorInfoLog(className, methodName, "Test Run number = " + testRun);
                                }
                                catch (Exception e)
                                {
                                    cmonLogger.monitorErrorLog(className, methodName, "Exception in parsing test-run-number so setting default test run number. Error = " + e.Message);
                                    arg = monParam.getTestRun();
                                    if (arg.Equals("NA", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        cmonLogger.monitorInfoLog(className, methodName, "Monitor is running stand alone so setting test run number is 0");
                                        testRun = 0;
                                    }
                                    else
                                    {
                                        cmonLogger.monitorInfoLog(className, methodName, "Monitor is running through test so setting default test run number is = " + monParam.getTestRun());
                                        // This conversion runs inside the catch block, so a
                                        // non-numeric value from monParam is not caught here and
                                        // ends parsing through the outer catch.
                                        testRun = Convert.ToInt32(monParam.getTestRun());
                                    }
                                }
                                configOBJ.setTestRunParamValue(testRun);
                            }
                            break;
                        case 'V':
                            configOBJ.setDefaultValue(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Default Vector Name = " + configOBJ.getDefaultValue());
                            break;
                        case 'C':
                            configOBJ.setDbConnEverySample(true);
                            cmonLogger.monitorInfoLog(className, methodName, "Enable connection to db in every sample");
                            break;
                        case 's':
                            // A non-numeric count has no local catch and stops parsing of the
                            // remaining options.
                            configOBJ.setVecPersistCount(Convert.ToInt32(g.Optarg));
                            cmonLogger.monitorInfoLog(className, methodName, "Setting vector persist count = " + configOBJ.getVecPersistCount());
                            break;
                        case 'h':
                            configOBJ.setHost(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting host name = " + configOBJ.getHost());
                            break;
                        // Handles both --port and -p; the port stays a string and is not checked
                        // as a number here.
                        case 112:
                            configOBJ.setPort(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting port number = " + configOBJ.getPort());
                            break;
                        case 'a':
                            configOBJ.setDbName(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting database name = " + configOBJ.getDbName());
                            break;
                        case 'S':
                            {
                                string positiveFilter = g.Optarg;
                                // An empty value builds no new list, so the setter receives the
                                // list from an earlier -S, or null if there was none. "a, b" is
                                // split on commas and trimmed to "a" and "b".
                                if (positiveFilter != null && !positiveFilter.Equals(""))
                                {
                                    posNegFilterListArg = new List<String>();
                                    string[] posFilterArr = positiveFilter.Split(',');
                                    for (int i = 0; i < posFilterArr.Length; i++)
                                    {
                                        posNegFilterListArg.Add(posFilterArr[i].Trim());
                                    }
                                }
                                configOBJ.setPositiveFilterList(posNegFilterListArg);
                                cmonLogger.monitorInfoLog(className, methodName, "Setting positive filter list count = " + configOBJ.getPositiveFilterList().Count);
                            }
                            break;
                        case 'N':
                            {
                                string negativeFilter = g.Optarg;
                                // Same rules as the positive filter: an empty value re-applies the
                                // earlier list or null, and each comma-separated entry is trimmed.
                                if (negativeFilter != null && !negativeFilter.Equals(""))
                                {
                                    negNegFilterListArg = new List<String>();
                                    string[] negFilterArr = negativeFilter.Split(',');
                                    for (int i = 0; i < negFilterArr.Length; i++)
                                    {
                                        negNegFilterListArg.Add(negFilterArr[i].Trim());
                                    }
                                }
                                configOBJ.setNegativeFilterList(negNegFilterListArg);
                                cmonLogger.monitorInfoLog(className, methodName, "Setting negative filter list = " + configOBJ.getNegativeFilterList().Count);
                            }
                            break;
                        case 'z':
                            configOBJ.setTimezone(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting timezone = " + configOBJ.getTimezone());
                            break;
                        // Handles both --truststoreFileType and -j.
                        case 106:
                            configOBJ.setSslType(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting SSL type = " + configOBJ.getSslType());
                            break;
                        case 't':
                            configOBJ.setTruststore(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting truststore path = " + configOBJ.getTruststore());
                            break;
                        case 'y':
                            configOBJ.setTruststorePassword(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting truststore password = ********");
                            break;
                        case 'k':
                            configOBJ.setKeystore(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting keystore path = " + configOBJ.getKeystore());
                            break;
                        case 'K':
                            configOBJ.setKeystorePassword(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "Setting keystore password = ********");
                            break;
                        case 'o':
                            {
                                String delayInterval = g.Optarg;
                                long delay;
                                try
                                {
                                    // The argument is read as whole seconds and stored in
                                    // milliseconds, so "5" becomes 5000. A non-numeric value falls
                                    // back to 0 ms and is logged with its stack trace.
                                    delay = Convert.ToInt64(delayInterval);
                                    delay = delay * 1000;

                                }
                                catch (Exception e)
                                {
                                    delay = 0;
                                    cmonLogger.monitorErrorLog(className, methodName, "Previous Interval set by default as: - " + delay);
                                    cmonLogger.monitorStackTraceLog(className, methodName, "Exception in parsing delay interval so setting default delay interavl 0, Exception = ", e);
                                }
                                configOBJ.setDelayInterval(delay);
                                cmonLogger.monitorInfoLog(className, methodName, "Setting the delay interval(ms) = " + configOBJ.getDelayInterval());
                            }
                            break;
                        // Sets the same debugLevel as -D, but a bad value is caught here and only
                        // logged, so parsing continues and the previous level is kept.
                        case 'l':
                            try
                            {
                                monitorOBJ.debugLevel = Convert.ToInt32(g.Optarg);
                                cmonLogger.monitorInfoLog(className, methodName, "Setting Debug Level = " + monitorOBJ.debugLevel);
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorErrorLog(className, methodName, "Invalid Debug level passed." + e.Message);
                            }
                            break;
                        case 'A':
                            configOBJ.setSAJsonFilePath(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "SAJson file path = " + configOBJ.getSAJsonFilePath());
                            break;
                        case 'O':
                            {
                                String otherParams = g.Optarg;

                                cmonLogger.monitorInfoLog(className, methodName, "Other Params are = " + otherParams);
                                // The whole argument is URL-decoded before splitting, so an
                                // encoded separator counts: "a%3D1%3Bb%3D2" decodes to "a=1;b=2".
                                // A '+' in the raw text also decodes to a space.
                                string[] otherParamArr = HttpUtility.UrlDecode(otherParams).Split(';');
                                for (int i = 0; i < otherParamArr.Length; i++)
                                {
                                    // Split breaks on every '=', so "k=x=y" stores key k with
                                    // value x. A part with no '=' is skipped.
                                    string[] keyValuePair = otherParamArr[i].Split('=');
                                    if (keyValuePair.Length > 1)
                                    {

                                        string val;
                                        // A key seen again, within one argument or in a later -O,
                                        // overwrites the earlier value, so the last occurrence
                                        // wins.
                                        if (!otherParamsMap.TryGetValue(keyValuePair[0], out val))
                                        {
                                            otherParamsMap.Add(keyValuePair[0], keyValuePair[1]);
                                        }
                                        else
                                        {
                                            otherParamsMap[keyValuePair[0]] = keyValuePair[1];
                                        }

                                    }
                                }

                                configOBJ.setOtherParamsMap(otherParamsMap);
                                cmonLogger.monitorInfoLog(className, methodName, "Other Params size = " + configOBJ.getOtherParamsMap().Count);
                            }
                            break;
                        case 'F':
                            configOBJ.setSATokenFilePath(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "SAToken file path = " + configOBJ.getSATokenFilePath());
                            break;
                        case 'Y':
                            // The value is URL-decoded and replaces any monitor config seeded from
                            // monParam before the loop. The log only shows whether a value is
                            // present, never its content.
                            configOBJ.setMonConfig(HttpUtility.UrlDecode(g.Optarg));
                            cmonLogger.monitorInfoLog(className, methodName, "Monitor Config = " + (string.IsNullOrEmpty(configOBJ.getMonConfig()) ? "" : "****"));
                            break;
                        case 'R':
                            configOBJ.setTier(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "TierName = " + configOBJ.getTier());
                            break;
                        case 'H':
                            configOBJ.setServer(g.Optarg);
                            cmonLogger.monitorInfoLog(className, methodName, "ServerName = " + configOBJ.getServer());
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception not caught inside a case lands here; the loop stops and the partly
                // filled configuration is still returned below.
                cmonLogger.monitorStackTraceLog(className, methodName, "Unable to parse monitor arguments. Exception - ", e);
            }
            // The caller receives this object on every path except the null-or-empty check at the
            // top, so a non-null result does not mean all options were parsed.
            return configOBJ;
        }
    }
}
