/*
 * Polls one or more HTTP status URLs on a fixed interval, turns each response into metric models,
 * and writes one formatted line per vector to the output stream held by the base monitor.
 * startMonitorThread validates the command tokens with parseOption, and runNginxThread then starts
 * a worker thread whose startMonitor runs runOnce until the monitor closes. Each pass of runOnce
 * downloads urlPath[0]. It uses the plain-text parser for type nginx, or the JSON parser chosen by
 * the -S stats type, and then sendDataToNS formats every entry of vectorModelMap. vectorModelMap,
 * vecSeqIDMap and previousNginxServerModel carry state from one pass to the next, so in each pass
 * parsing has to finish before sending starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using log4net;
using Newtonsoft.Json.Linq;
using Gnu.Getopt;
using System.Net.Security;

namespace CyreRa
{
    /// <summary>
    /// parseOption writes the settings fields before the worker thread starts, and that thread only
    /// reads them afterwards. The two maps and the previous-sample field are read and written from
    /// runOnce and the methods it calls.
    /// </summary>
    public class NginixMonitor : Generic_monitor
    {
        private WindowMonArgs wMonArgs;
        /// <summary>
        /// Poll period in milliseconds. It is handed to Thread.Sleep and is also the divisor for
        /// every per-second rate, so the default of 10000 means a 10 s poll and a 10 s rate window;
        /// -i overrides it. With 0, the double divisions in sendDataToNS and getKBPSValueFromBytes
        /// give Infinity or NaN instead of throwing.
        /// </summary>
        private int interval = 10000;
        /// <summary>
        /// Stays empty until -S is given. It is only validated for type nginxPlus, where it must be
        /// serverzone, upstream, cache or serverPlus, and it picks the JSON parser in
        /// parseResponseJsonAndSetData.
        /// </summary>
        private string statsType = "";
        private string hostHeader;
        /// <summary>
        /// Filled only after the -T value passes the IP:Port split. applyProxy treats a non-null
        /// proxyHost as the sign that a proxy is configured, and proxyPort is read only in that
        /// case.
        /// </summary>
        private String proxyHost;
        private int proxyPort;
        /// <summary>
        /// Scratch value rewritten for each map entry in sendDataToNS, with the prefix joined on
        /// when one applies. It carries nothing from one entry or pass to the next.
        /// </summary>
        private string vectorName;
        private string printLevel = "";
        /// <summary>
        /// Set by -V, which takes no value token. It is passed to the server model constructors
        /// and, for type nginx, also gates the idle and dropped percentages in sendDataToNS.
        /// </summary>
        private bool version;
        /// <summary>
        /// Taken from -X. NOPREFIX in any letter case is stored as an empty string, and a null or
        /// empty prefix means vector names are sent without a prefix.
        /// </summary>
        private string vectorPrefix;
        /// <summary>
        /// The -U value split on commas. urlPath[0] is fetched on every pass, and the serverPlus
        /// stats type also fetches the remaining entries in order within the same pass.
        /// </summary>
        private string[] urlPath;
        private string proxyURL;
        /// <summary>
        /// Required -t value, accepted as nginx or nginxPlus in any letter case. It decides between
        /// plain-text and JSON parsing and whether models are cleared after each send.
        /// </summary>
        private string nginxType;
        /// <summary>
        /// Both credential fields start empty. applyProxy attaches them only when a proxy host
        /// exists and the user name is non-empty.
        /// </summary>
        private string proxyUserName = "";
        private string proxyPassword = "";
        /// <summary>
        /// Key of the peer being filled in parseUpstreamResponse, built from the zone name, the
        /// separator and the server string. A peer's server field must set it before that peer's
        /// model is stored under it.
        /// </summary>
        private string upstreamVectorName;

        //This map is used to maintain the data for vectors means, passed URL may have multiple entries like upstream zone,
        //requires to create multimap which store vector name and its data. Then we need to parse this map to create a String to send to the NS
        private Dictionary<string, NginxModel> vectorModelMap = new Dictionary<string, NginxModel>();

        //to maitain vector name and their sequence id
        private Dictionary<string, int> vecSeqIDMap = new Dictionary<string, int>();

        /// <summary>
        /// Last plain-text sample, kept so sendDataToNS can turn cumulative counters into
        /// per-interval figures. It stays null until the first sample arrives; that first sample is
        /// stored here and nothing is sent for it.
        /// </summary>
        private NginxServerModel previousNginxServerModel;


        /// <summary>
        /// Copies run settings from the arguments and takes the stream only when monParameters
        /// supplies a client socket. It then creates a logger keyed on test run and partition, so
        /// test run 12 with partition 3 logs under instance 12_3 into a file named TR12. A -D
        /// option handled later in parseOption can replace the debug level read here.
        /// </summary>
        public NginixMonitor(WindowMonArgs wMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {
            this.ce = "NginixMonitor";
            this.wMonArgs = wMonArgs;
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            this.dataContainer = dataContainer;
            debugLevel = wMonArgs.getDebugLevel();
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();
            }
            String logInstance = strTestRun + "_" + partitionID;
            String logFileName = "TR" + strTestRun;
            cmonLogger = new CmonLogger(logInstance, logFileName);
          }


        /// <summary>
        /// Returns true only for a prefix that is non-null, non-empty and not NOPREFIX in any case;
        /// sendDataToNS applies the same rule inline. parseOption already turns NOPREFIX into an
        /// empty string, so after parsing the empty-string check is the one that normally decides.
        /// </summary>
        public bool isPrefixRequired()
        {

            if(vectorPrefix != null && !vectorPrefix.Equals("")&& !vectorPrefix.Equals("NOPREFIX",StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// This method is responsible to call once to start nginx monitor
        /// </summary>
        public override void startMonitorThread()
        {

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce,"startMonitorThread","Method Called.");
            }

            // Tokens come from the raw command string. If any check in parseOption fails, the
            // monitor is closed with TalvaRen.MONITOR_NOT_RETRY and no worker thread is created.
            // When the failure was an exception, parseOption has already called closeMonitor, and
            // this call comes after that one.
            List<String> nginxCommandArgsList = CmonUtils.getCommandTokensList(monParameters.getCmdArgs());
            if (parseOption(nginxCommandArgsList))
            {
                runNginxThread();
            }
            else
            {
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
        }

        public void runNginxThread()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "runNginxThread", "Method Called.");
            }
            try
            {
                // The worker runs startMonitor, and its name combines ce with monitorSeqnID. If
                // creating or starting the thread throws, the error is logged and the monitor is
                // closed instead.
                monitorThread = new Thread(new ThreadStart(startMonitor));
                monitorThread.Name = ce + "_" + monitorSeqnID;
                monitorThread.Start();
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "runNginxThread", "nginxThread started!");
                }
            }
            catch (Exception e)
            {
            cmonLogger.monitorStackTraceLog(ce, "runNginxThread", "Exception in running Nginx Thread.", e);
                closeMonitor();
            }
        }

        /// <summary>
        /// This method is responsible to start nginx monitor.
        /// </summary>
        public void startMonitor()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce,"startMonitor","Method Called.");
            }
            try
            {
                // runOnce loops until the monitor is closed or an exception leaves its loop. The
                // finally block calls closeMonitor whether runOnce returns or throws, so it can
                // run after runOnce has already closed the monitor itself.
                runOnce();
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor [Monitor Sequence Id - " + monitorSeqnID + "] -" + ex.Message);

            }
            finally
            {
                closeMonitor();
            }
        }

        /// <summary>
        /// Parse the command arguments received from nfmon.conf
        /// for example 
        /// MonNginixAgg  -manual  true  -S  200 -D  4 -F 
        /// -U http://localhost:80/nginx.conf,http://localhost:10080/nginx.conf 
        /// -v /@/Channels_AgentApp3/AgentApp3/AgentApp3/1413187528097L2/1413187528097L2/Reporting/NetCloud/Monitors/Nginx.conf_Monitor_String
        /// </summary>
        /// <param name="nginxCommandArgsList"></param>
        /// <returns></returns>
        public bool parseOption(List<String> nginxCommandArgsList)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseOption", "Method Called.");
            }
            try
            {
                bool isUrlFound = false;
                bool isStatsTypeConfigured = false;
                bool isPrintLevelFound = false;
                bool isProxyFlagPresent = false;
                bool isNginxTypePresent = false;
                // Each flag that takes a value reads the next token and advances i past it. A
                // value flag given as the last token makes nginxCommandArgsList[i + 1] throw
                // ArgumentOutOfRangeException, and the outer catch turns that into closeMonitor
                // and false. Tokens that match no branch, such as -manual, true and -F in the
                // example above, are skipped without error.
                for (int i = 0; i < nginxCommandArgsList.Count; i++)
                {
                    string argument = nginxCommandArgsList[i];

                    if (argument.Equals("-S"))
                    {
                        statsType = nginxCommandArgsList[i + 1];
                        cmonLogger.monitorDebugLog(ce,"parseOption","Argument StatsType = " + statsType);
                        isStatsTypeConfigured = true;
                        i++;
                    }
                    else if (argument.Equals("-D"))
                    {
                        // -D does not advance i, so its value token is visited next as if it were
                        // an argument; a number matches no flag and is skipped. The new level
                        // already applies to the debug checks of the options parsed after it, and
                        // a non-numeric value throws FormatException into the outer catch.
                        debugLevel = Convert.ToInt32(nginxCommandArgsList[i + 1]);
                        cmonLogger.monitorDebugLog(ce, "parseOption", "Setting the debug level - " + debugLevel);
                    }
                    else if (argument.Equals("-U") || argument.Equals("--url"))
                    {
                        urlPath = nginxCommandArgsList[i + 1].Split(',');
                        cmonLogger.monitorDebugLog(ce,"parseOption","Argument URL = " + urlPath);
                        isUrlFound = true;
                        i++;
                    }
                     else if (argument.Equals("-i"))
                    {
                        // Read as milliseconds. A non-numeric value throws FormatException, which
                        // the outer catch reports as a parse failure.
                        interval = Convert.ToInt32(nginxCommandArgsList[i + 1]);
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument interval = " + interval);
                        }
                        i++;
                    }
                    else if (argument.Equals("-X") || argument.Equals("--vecPrefix"))
                    {
                        vectorPrefix = nginxCommandArgsList[i + 1];
                        // Mapping NOPREFIX to an empty string makes every later prefix check treat
                        // it the same as no prefix at all.
                        if(vectorPrefix.Equals("NOPREFIX",StringComparison.CurrentCultureIgnoreCase)){
                            vectorPrefix = "";
                        }
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument vectorPrefix = " + vectorPrefix);
                        }
                        i++;
                    }
                    else if (argument.Equals("-L"))
                    {
                        printLevel = nginxCommandArgsList[i + 1];
                         if (debugLevel >= CmonLogger.DEBUG)
                        {
                             cmonLogger.monitorDebugLog(ce, "parseOption", "Argument printLevel = " + printLevel);
                        }
                        isPrintLevelFound = true;
                        i++;
                    }

                    else if (argument.Equals("-K") || argument.Equals("--proxyUser"))
                    {
                        proxyUserName = nginxCommandArgsList[i + 1];
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                             cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Proxy Username = " + proxyUserName);
                        }
                        i++;
                    }

                    else if (argument.Equals("-P") || argument.Equals("--proxyPwd"))
                    {
                        proxyPassword = nginxCommandArgsList[i + 1];
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                             // Only a mask is logged for this option, never the password value.
                             cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Proxy Password = ******");
                        }

                        i++;
                    }

                    else if (argument.Equals("-T") || argument.Equals("--proxyUrl"))
                    {
                        proxyURL = nginxCommandArgsList[i + 1];
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument Proxy URL = " + proxyURL);
                        }
                        isProxyFlagPresent = true;
                        i++;
                    }

                    else if (argument.Equals("-t"))
                    {
                        nginxType = nginxCommandArgsList[i + 1];
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument NginxType = " + nginxType);
                        }
                        isNginxTypePresent = true;
                        i++;
                    }
                     else if (argument.Equals("-H") || argument.Equals("--urlHeader"))
                    {
                        hostHeader = nginxCommandArgsList[i + 1];
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument hostHeader = " + hostHeader);
                        }
                        i++;
                    }

                    else if (argument.Equals("-V"))
                    {
                        version = true;
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Argument version = " + version);
                        }
                    }

                }
                // The checks run in a fixed order and stop at the first failure: URL present, type
                // present, type is nginx or nginxPlus, then for nginxPlus a stats type is present
                // and is one of the four allowed names. Each failure is logged and returns false,
                // which makes startMonitorThread close the monitor without retry.
                if (!isUrlFound)
                {
                    cmonLogger.monitorErrorLog(ce,"parseOption","Mandatory option [-U] is missing.");
                    return false;
                }
                if (!isNginxTypePresent)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-t ] is missing.");
                    return false;
                }
                // nginxType cannot be null here, because the presence check above has already
                // returned for a missing -t.
                if (!nginxType.Equals("nginx", StringComparison.CurrentCultureIgnoreCase)
                    && !nginxType.Equals("nginxPlus", StringComparison.CurrentCultureIgnoreCase))
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-t] should be nginx or nginxPlus.");
                    return false;
                }

                if (nginxType.Equals("nginxPlus", StringComparison.CurrentCultureIgnoreCase) && !isStatsTypeConfigured)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-S] is missing.");
                    return false;
                }

                // For example, -t nginxPlus -S upstream passes and -t nginxPlus -S zones fails.
                // For type nginx the stats type is not checked at all.
                if (nginxType.Equals("nginxPlus", StringComparison.CurrentCultureIgnoreCase) && !statsType.Equals("serverzone", StringComparison.CurrentCultureIgnoreCase)
                    && !statsType.Equals("upstream", StringComparison.CurrentCultureIgnoreCase)
                    && !statsType.Equals("cache", StringComparison.CurrentCultureIgnoreCase)
                    && !statsType.Equals("serverPlus", StringComparison.CurrentCultureIgnoreCase))
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory option [-S] should be one of them <serverPlus, serverzone, upstream, cache>.");
                    return false;
                }

                // -L is refused for type nginx and for the serverplus stats type, both compared
                // ignoring case, even though the value has already been stored.
                if (isPrintLevelFound)
                {
                    if (nginxType.Equals("nginx", StringComparison.CurrentCultureIgnoreCase) || statsType.Equals("serverplus", StringComparison.CurrentCultureIgnoreCase))
                    {
                        cmonLogger.monitorErrorLog(ce, "parseOption", "printLevel can not be used while nginx type is = " + nginxType + " or stats type = " + statsType);
                        return false;
                    }
                }

                // This comparison uses exact case, so it applies only to the spelling serverPlus.
                // With that spelling, -U a,b passes and -U a is refused.
                if(statsType.Equals("serverPlus") && urlPath.Length < 2)
                {
                    cmonLogger.monitorErrorLog(ce, "parseOption", "Mandatory 2 url's requiered to fetch data for nginxPlus statstype = " + statsType);
                    return false;
                }

                if (isProxyFlagPresent)
                {
                    string[] proxyData = proxyURL.Split(':');

                    if (proxyData.Count() < 2)
                    {
                        cmonLogger.monitorErrorLog(ce, "parseOption", "Proxy Url should contain Proxy IP and Port as = IP:Port");
                        return false;
                    }

                    proxyHost = proxyData[0];

                    try
                    {
                        // Non-numeric text throws FormatException and a value beyond Int32 throws
                        // OverflowException. Both are logged and make parsing fail, while a number
                        // such as 70000 is accepted as it stands.
                        proxyPort = Convert.ToInt32(proxyData[1]);
                    }
                    catch (Exception ex)
                    {
                        cmonLogger.monitorErrorLog(ce, "parseOption", "proxy Port " + proxyData[1] + " should be numeric and value should be less then 65535. - " + ex.Message);
                        return false;
                    }

                }

            }
            catch (Exception e)
            {
                // Catches a missing value after a flag and non-numeric -D or -i values. The
                // monitor is closed here, and the caller closes it again when it sees false.
                cmonLogger.monitorStackTraceLog(ce, "parseOption", "Error in parsing arguments - ", e);
                closeMonitor();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method is responsible to execute the actual steps to connect to 
        /// nginx and to re
        /// </summary>
        public void runOnce()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "runOnce", "Method Called.");
            }
            try
            {
                 cmonLogger.monitorInfoLog(ce, "runOnce", "Given URL is \"" + urlPath[0] + "\"");
                // Each pass checks whether the test is over, fetches urlPath[0], parses the body
                // into vectorModelMap, sends, clears the models where that applies, and sleeps for
                // interval ms. isMonClosed is tested only here, so a closeMonitor call inside a
                // pass does not by itself skip the remaining code of that pass in this method.
                while (!isMonClosed)
                {
                    // When the test is reported over, the monitor is closed without retry. The
                    // rest of this pass still runs in this method before the loop condition is
                    // checked again.
                    if (cmonUtils.isTestOver(strTestRun, partitionID) == 1)
                    {
                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Test is over = " + strTestRun);
                        }
                        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    }
                    string responseStr = null;
                    // A fresh WebClient is built for each pass, and the proxy settings are applied
                    // before the first download attempt.
                    WebClient webClient = new WebClient();
                    applyProxy(webClient);
                    try
                    {
                        responseStr = webClient.DownloadString(urlPath[0]);
                    }
                    catch (Exception)
                    {
                        // After any failure the download is tried once more, this time after
                        // setting ServicePointManager.SecurityProtocol to TLS 1.2 and
                        // DefaultConnectionLimit to 9999. These are process-wide static settings,
                        // so they stay in force for every later request in the process, including
                        // later passes and the extra serverPlus fetches. If the second attempt
                        // also fails, responseStr stays null.
                        try
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Connection Make with TLS1.2 for .NET4.5 onwards");
                            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12; 
                            System.Net.ServicePointManager.DefaultConnectionLimit = 9999; 
                            webClient = new WebClient();
                            applyProxy(webClient);
                            responseStr = webClient.DownloadString(urlPath[0]);

                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(ce, "runOnce", "Error in getting Response - " + ex.Message);
                        }
                    }

                    // A null or empty body is logged and closes the monitor, and the pass still
                    // continues into parsing. For type nginx the text parser then returns false.
                    // For nginxPlus, JObject.Parse throws into the outer catch, which ends the
                    // loop.
                    if (responseStr == null || responseStr.Equals(""))
                    {
                        cmonLogger.monitorErrorLog(ce, "runOnce", "Response not found from url = " + urlPath + " hence going to close monitor.");
                        closeMonitor();
                    }
                    else if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce,"runOnce","Received response -\n" + responseStr);
                    }

                    bool parseStatus = false;
                    if (nginxType.Equals("nginxPlus", StringComparison.CurrentCultureIgnoreCase))
                    {
                       // Malformed or non-object JSON makes JObject.Parse throw. That leaves the
                       // loop through the outer catch, which closes the monitor.
                       JObject respJsonObj = JObject.Parse(responseStr);
                        if (respJsonObj == null)
                        {
                            cmonLogger.monitorErrorLog(ce, "runOnce", "Response is not in JSON format, from url = " + urlPath);
                        }
                        parseStatus = parseResponseJsonAndSetData(respJsonObj);
                    }
                    else
                    {
                        parseStatus = parseResponseStrAndSetData(responseStr);
                    }

                    // A parse failure or a false result from sendDataToNS closes the monitor.
                    // sendDataToNS returns false only when the monitor was already closed on
                    // entry, not when writing fails.
                    if (parseStatus)
                    {
                        if (!sendDataToNS())
                        {
                            closeMonitor();
                        }
                    }
                    else
                    {
                        cmonLogger.monitorErrorLog(ce, "runOnce", "error in parsing response = " + responseStr);
                        closeMonitor();
                    }
                    
                    // Type nginx skips clearing. There the model in the map is the same object
                    // that sendDataToNS keeps as previousNginxServerModel, and clearing it would
                    // zero the counters the next pass subtracts from. The JSON types reuse their
                    // models from pass to pass, so they are cleared here after each send.
                    if (!nginxType.Equals("nginx", StringComparison.CurrentCultureIgnoreCase))
                    {
                        initModel();
                    }
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                       cmonLogger.monitorInfoLog(ce, "runOnce","Thread sleeping for = " + interval);
                    }

                    // Waiting happens after the send, so the first request goes out as soon as the
                    // thread starts, and each later one comes about interval ms after the previous
                    // pass finished.
                    Thread.Sleep(interval);
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a pass, including JSON parse errors, ends the loop.
                // The monitor is then closed here and once more by startMonitor's finally block.
                cmonLogger.monitorErrorLog(ce, "runOnce", "Caught Exception in runOnce for monitor [Sequence Id - " + monitorSeqnID + "] - " + ex.Message);
                closeMonitor();
            }
        }

        /// <summary>
        /// Builds one output line per map entry and then writes the lines in the map's enumeration
        /// order through sendData. The lines are wrapped in SAMPLE_BEGIN and SAMPLE_END when more
        /// than one sample is configured. A write failure is logged and closes the monitor, yet the
        /// method still returns true; false means only that the monitor was closed before the call.
        /// </summary>
        private bool sendDataToNS()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "sendDataToNS", "Method Called.");
            }
            if (!isMonClosed)
            {
                List<string> dataList = new List<string>();

                try
                {
                    if (vectorModelMap.Count() > 0)
                    {
                        foreach (KeyValuePair<string, NginxModel> entry in vectorModelMap)
                        {
                            NginxModel nginxVectorModel = entry.Value;

                            vectorName = entry.Key;
                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                cmonLogger.monitorInfoLog(ce, "sendDataToNS", "VectorName : " + vectorName + " value : " + entry.Value);
                            }

                            // Type nginx always has a single entry, custom_monitor. Its values are
                            // cumulative counters, so the first sample is only stored as the
                            // baseline, dataList stays empty, and nothing is sent on that pass.
                            if (nginxType.Equals("nginx"))
                            {
                                if (previousNginxServerModel == null)
                                {
                                    previousNginxServerModel = (NginxServerModel)nginxVectorModel;
                                }
                                else
                                {
                                    NginxServerModel nginxServerModel = (NginxServerModel)nginxVectorModel;
                                    double acceptedConnection = nginxServerModel.getAcceptedConnection();
                                    double handledConnection = nginxServerModel.getHandledConnection();
                                    double prevAcceptedConn = previousNginxServerModel.getAcceptedConnection();
                                    double prevHandledConn = previousNginxServerModel.getHandledConnection();

                                    // Worked example with interval 10000: accepted going from 100
                                    // to 160 and handled going from 100 to 150 give diffAccepted
                                    // 60 and diffHandled 50. That makes 10 dropped connections
                                    // over 10 s, so 1 per second is stored.
                                    double diffAccepted = acceptedConnection - prevAcceptedConn;
                                    double diffHandled = handledConnection - prevHandledConn;
                                    double droppedConn = diffAccepted - diffHandled;
                                    double timeIntervalInSec = interval / 1000d;
                                    nginxServerModel.setDroppedConnections(droppedConn / timeIntervalInSec);
                                    // Requests per second is the difference between the current
                                    // and previous request counts, as returned by the helper,
                                    // divided by the interval in seconds; for example, 300 more
                                    // requests over 10 s gives 30.
                                    nginxServerModel.setRequestPerSec(CmonUtils.getPositiveDifferenceValue(nginxServerModel.getRequestCount(), previousNginxServerModel.getRequestCount()) / timeIntervalInSec);
                                    // Only with -V and more than 0 active connections. For
                                    // example, active 50, idle 20 and 10 dropped give 40 %
                                    // waiting-idle and 20 % dropped. The dropped percentage uses
                                    // the raw count for the interval, not the per-second value.
                                    if (version && Convert.ToDouble(nginxServerModel.getActiveConnections()) > 0)
                                    {
                                        nginxServerModel.setWaitingIdleConnPct(Convert.ToDouble(nginxServerModel.getIdleConnection()) / Convert.ToDouble(nginxServerModel.getActiveConnections()) * 100);
                                        nginxServerModel.setDroppedConnPct((droppedConn / Convert.ToDouble(nginxServerModel.getActiveConnections())) * 100);
                                    }
                                    // The current sample becomes the baseline for the next pass.
                                    // parseResponseStrAndSetData builds a new model each time, so
                                    // this reference is not overwritten by the next parse.
                                    previousNginxServerModel = nginxServerModel;
                                    // With at most one sample and not inbound, the line starts
                                    // with the monitor id and a colon; otherwise printResult is
                                    // sent as it is.
                                    if (monParameters != null && monParameters.getNumSamples() <= 1 && !wMonArgs.getIsInBound() )
                                    {
                                        dataList.Add(wMonArgs.getMonID() + ":" + nginxServerModel.printResult());
                                    }
                                    else
                                    {
                                        dataList.Add(nginxServerModel.printResult());
                                    }
                                }

                            }
                            else
                            {
                                //if vector prefix is null or it has NOPREFIX value then dont append
                                if (vectorPrefix != null && !vectorPrefix.Equals("") && !vectorPrefix.Equals("NOPREFIX", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // For example, prefix Site and zone api give Site, then the
                                    // separator from monParameters, then api. The sequence id is
                                    // then keyed on this prefixed name.
                                    vectorName = vectorPrefix + this.monParameters.getMonVectorSeperator() + vectorName;
                                }
                                                           

                                // Ids are handed out in the order names are first seen, starting
                                // at 0, and are never removed. A vector therefore keeps its id for
                                // the life of the monitor even if it is missing from later
                                // responses.
                                if (!vecSeqIDMap.ContainsKey(vectorName))
                                {
                                    vecSeqIDMap.Add(vectorName, vecSeqIDMap.Count());
                                }

                                if (monParameters != null && monParameters.getNumSamples() <= 1  && !wMonArgs.getIsInBound())
                                {
                                    // With monitor id 7, no prefix and a first vector named api,
                                    // the line is 7:0:api| followed by the model's printResult
                                    // text. The other branch drops the 7: part.
                                    dataList.Add(wMonArgs.getMonID() + ":" + vecSeqIDMap[vectorName] + ":" + vectorName + "|" + nginxVectorModel.printResult());
                                }
                                else
                                {
                                    dataList.Add(vecSeqIDMap[vectorName] + ":" + vectorName + "|" + nginxVectorModel.printResult());
                                }
                            }
                        }
                    }
                    if (dataList.Count() > 0)
                    {
                        // SAMPLE_BEGIN and SAMPLE_END are written only when the sample count is
                        // above 1 and at least one line was built. A pass with no lines writes
                        // nothing at all.
                        if (monParameters != null && monParameters.getNumSamples() > 1 )
                        {
                            sendData("SAMPLE_BEGIN" + "\n");
                        }
                        foreach (string dataStr in dataList)
                        {
                            sendData(dataStr);

                        }
                        if (monParameters != null && monParameters.getNumSamples() > 1 )
                        {
                            sendData("SAMPLE_END" + "\n");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed write is logged and closes the monitor. The method still returns
                    // true, so runOnce does not close the monitor a second time for this.
                    cmonLogger.monitorStackTraceLog(ce, "sendDataToNS", "Connection closed by Netstorm -", ex);
                    closeMonitor();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the plain-text status body by splitting it on single spaces and reading fixed
        /// token positions, so it depends on that exact spacing. Given "Active connections: 2
        /// \nserver accepts handled requests\n 10 10 30 \nReading: 0 Writing: 1 Waiting: 1 \n",
        /// token 2 is 2, tokens 7 to 9 are 10, 10 and 30, and tokens 11, 13 and 15 are 0, 1 and 1.
        /// A body that lacks any of the three marker strings is refused, and a conversion or index
        /// error returns false through the catch.
        /// </summary>
        private bool parseResponseStrAndSetData(String responseLine)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseResponseStrAndSetData", "Method Called.");
            }
            try
            {
                if (responseLine.IndexOf("Active connections:") > -1 && responseLine.IndexOf("server") > -1 && responseLine.IndexOf("Reading") > -1)
                {
                    string[] tokens = responseLine.Split(' ');
                    NginxServerModel nginxServerModel = new NginxServerModel(version);
                    nginxServerModel.setActiveConnections(Convert.ToInt64(tokens[2]));
                    nginxServerModel.setAcceptedConnection(Convert.ToDouble(tokens[7]));
                    nginxServerModel.setHandledConnection(Convert.ToDouble(tokens[8]));
                    nginxServerModel.setRequestCount(Convert.ToDouble(tokens[9]));
                    nginxServerModel.setRequestReading(Convert.ToInt64(tokens[11]));
                    nginxServerModel.setRequestWritting(Convert.ToInt64(tokens[13]));
                    nginxServerModel.setRequestWaiting(Convert.ToInt64(tokens[15]));
                    // Worked example: 30 requests over 10 accepted connections gives 3. This is
                    // double division, so an accepted count of 0 yields Infinity or NaN rather
                    // than an exception.
                    double reqPerConn = nginxServerModel.getRequestCount() / nginxServerModel.getAcceptedConnection();
                    nginxServerModel.setRequestPerConnection(reqPerConn);
                    // Idle connections are the active ones that are neither reading nor writing:
                    // with the numbers above, 2 - (0 + 1) = 1.
                    long idleConn = nginxServerModel.getActiveConnections() - (nginxServerModel.getRequestReading() + nginxServerModel.getRequestWritting());
                    nginxServerModel.setIdleConnection(idleConn);

                    NginxModel nModel = null;
                    // This type always uses the fixed key custom_monitor, so the map holds one
                    // entry that each pass replaces with a newly built model.
                    if (!vectorModelMap.TryGetValue("custom_monitor", out nModel))
                    {
                        vectorModelMap.Add("custom_monitor", nginxServerModel);
                    }
                    else
                    {
                        vectorModelMap["custom_monitor"] = nginxServerModel;
                    }
                }
                else
                {
                    cmonLogger.monitorErrorLog(ce, "parseResponseStrAndSetData", "Response = " + responseLine + " from url =" + urlPath + " is not a valid response.");
                    return false;
                }

            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseResponseStrAndSetData", "Error in parsing response for url = " + urlPath + " - " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls clear on every model but keeps all entries and their keys. Vectors stay
        /// registered, their sequence ids stay valid, and parsers that reuse the objects start each
        /// pass from cleared values.
        /// </summary>
        private void initModel()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "initModel", "Method Called.");
            }
            foreach (KeyValuePair<string, NginxModel> entry in vectorModelMap)
            {
                entry.Value.clear();
            }
        }

        /// <summary>
        /// Picks the parser by stats type, ignoring case; parseOption limits the value to these
        /// four names. An unmatched name or an exception returns false, which runOnce treats as a
        /// parse error and closes the monitor.
        /// </summary>
        private bool parseResponseJsonAndSetData(JObject respJson)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
               cmonLogger.monitorInfoLog(ce, "parseResponseJsonAndSetData", "Method Called. StatsType = " + statsType);
            }

            try
            {
                if (statsType.Equals("serverzone", StringComparison.CurrentCultureIgnoreCase))
                {
                   return parseServerZoneResponse(respJson);

                }
                else if (statsType.Equals("upstream", StringComparison.CurrentCultureIgnoreCase))
                {
                    return parseUpstreamResponse(respJson);
                }
                else if (statsType.Equals("cache", StringComparison.CurrentCultureIgnoreCase))
                {
                    return parseCacheResponse(respJson);
                }
                else if (statsType.Equals("serverplus", StringComparison.CurrentCultureIgnoreCase))
                {
                    return parseAndSetServerPlusResponse(respJson);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseResponseJsonAndSetData", "Error in parsing response = " + e.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Merges several JSON responses into one NginxPlusServerModel stored under custom_monitor.
        /// The first response is the one runOnce already fetched from urlPath[0], and each later
        /// URL is fetched here within the same pass. Only top-level keys are read, so a key
        /// repeated in a later response overwrites the earlier value.
        /// </summary>
        private bool parseAndSetServerPlusResponse(JObject serverPlusJsonResp)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseAndSetServerPlusResponse", "Method Called.");
            }

            try
            {
                NginxPlusServerModel nginxServerModel = new NginxPlusServerModel(version);

                // long.MinValue marks a value as not yet seen. Both stay set across URLs, so total
                // from one response can be combined with current from another.
                long tmpTotalReqToProccessVal = long.MinValue;
                long tmpCurrentReqToProccessVal = long.MinValue;
                double reqPerConnection = 0;

                // urlIndex runs from 1 to urlPath.Length while the array is 0-based. Each pass
                // first reads the JSON in hand and then fetches urlPath[urlIndex], which is the
                // next URL. With two URLs: pass 1 reads the response of urlPath[0] and fetches
                // urlPath[1], and pass 2 reads that response and stops at the length check.
                for (int urlIndex = 1; urlIndex <= urlPath.Length; urlIndex++)
                {
                    if (serverPlusJsonResp != null)
                    {
                        foreach (KeyValuePair<string, JToken> attributeEntryObj in serverPlusJsonResp)
                        {
                            if (attributeEntryObj.Key.Equals("accepted", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The accepted, dropped and total values are stored exactly as the
                                // JSON gives them; no difference against an earlier pass is taken
                                // in this method.
                                nginxServerModel.setAcceptedConnPerSec(Convert.ToDouble(attributeEntryObj.Value));
                            }

                            if (attributeEntryObj.Key.Equals("dropped", StringComparison.CurrentCultureIgnoreCase))
                            {
                                nginxServerModel.setDroppedConnPerSec(Convert.ToDouble(attributeEntryObj.Value));
                            }

                            if (attributeEntryObj.Key.Equals("active", StringComparison.CurrentCultureIgnoreCase))
                            {
                                nginxServerModel.setActiveConnection(Convert.ToInt64(attributeEntryObj.Value));
                            }

                            if (attributeEntryObj.Key.Equals("idle", StringComparison.CurrentCultureIgnoreCase))
                            {
                                nginxServerModel.setIdleConnection(Convert.ToInt64(attributeEntryObj.Value));
                            }

                            if (attributeEntryObj.Key.Equals("total", StringComparison.CurrentCultureIgnoreCase))
                            {
                                tmpTotalReqToProccessVal = Convert.ToInt64(attributeEntryObj.Value);
                                nginxServerModel.setRequestPerSec(Convert.ToDouble(attributeEntryObj.Value));
                            }

                            if (attributeEntryObj.Key.Equals("current", StringComparison.CurrentCultureIgnoreCase))
                            {
                                tmpCurrentReqToProccessVal = Convert.ToInt64(attributeEntryObj.Value);
                            }

                            try
                            {
                                // This is integer division of two longs, so total 105 and current
                                // 10 give 10, not 10.5. The ratio is recomputed after every key
                                // and stays 0 until current is seen with a non-zero value.
                                if (tmpCurrentReqToProccessVal != 0 && tmpCurrentReqToProccessVal != long.MinValue)
                                {
                                    reqPerConnection = tmpTotalReqToProccessVal / tmpCurrentReqToProccessVal;
                                }
                            }
                            catch (Exception)
                            {
                                reqPerConnection = 0;
                            }

                            // This is called for every key, so the model ends up holding the ratio
                            // as computed after the last key of the last response.
                            nginxServerModel.setReqPerConn(reqPerConnection);
                        }
                    }

                    //no need to fetch response for last url
                    if (urlIndex == urlPath.Length)
                    {
                        break;
                    }

                    //fetch next url to get the response
                    string responseStr = null;
                    WebClient webClient = new WebClient();
                    applyProxy(webClient);
                    try
                    {
                        responseStr = webClient.DownloadString(urlPath[urlIndex]);
                    }
                    catch (Exception)
                    {
                        // The retry uses a fresh client and the same proxy but does not change
                        // ServicePointManager here. Settings made earlier in runOnce still apply
                        // because they are process-wide.
                        try
                        {
                            webClient = new WebClient();
                            applyProxy(webClient);
                            responseStr = webClient.DownloadString(urlPath[urlIndex]);
                        }
                        catch (Exception ex)
                        {
                             cmonLogger.monitorErrorLog(ce, "parseAndSetServerPlusResponse", "Error in getting Response - " + ex.Message);
                        }
                    }
                    // If both attempts failed, responseStr is null and JObject.Parse throws. The
                    // catch below then logs the error and returns false, and runOnce closes the
                    // monitor.
                    serverPlusJsonResp = JObject.Parse(responseStr);
                    if (debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "parseAndSetServerPlusResponse", "URL - " + urlPath[urlIndex] + " ,Response - " + serverPlusJsonResp);
                    }

                    if (serverPlusJsonResp == null)
                    {
                        cmonLogger.monitorErrorLog(ce, "parseAndSetServerPlusResponse", "Response is not in JSON format, found from url = " + urlPath[urlIndex]);
                    }
                }
                //calculate new connection percentage
                if (nginxServerModel.getActiveConnection() != 0)
                {
                    long activeConn = nginxServerModel.getActiveConnection();
                    long idleConn = nginxServerModel.getIdleConnection();
                    nginxServerModel.setWaitingIdleConnPct(((double)idleConn / (activeConn + idleConn)) * 100);
                }

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce,"parseAndSetServerPlusResponse","ServerPlus Data - " + nginxServerModel.ToString());
                }

                NginxModel nModel = null;
                if (!vectorModelMap.TryGetValue("custom_monitor", out nModel))
                {
                    vectorModelMap.Add("custom_monitor", nginxServerModel);
                }
                else
                {
                    vectorModelMap["custom_monitor"] = nginxServerModel;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseAndSetServerPlusResponse", "Error in parsing response = " + e.Message);
                return false;
            }
           return true;
        }

        /// <summary>
        /// Each top-level key is treated as a cache name whose value is an object holding size,
        /// max_size and grouped counters such as hit, miss and expired. The name itself becomes the
        /// vector name, and the model object is reused across passes. If a value is not an object
        /// where one is expected, the cast throws and the method returns false.
        /// </summary>
        private bool parseCacheResponse(JObject respJson)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
               cmonLogger.monitorInfoLog(ce, "parseCacheResponse", "Method Called.");
            }
            try
            {

                NginxCacheModel nginxCacheModel = null;
                    foreach (KeyValuePair<string, JToken> cacheNameObj in respJson)
                    {
                        // An existing model is reused under the same key, so its sequence id and
                        // map entry persist. initModel clears its values after each send.
                        if (vectorModelMap.ContainsKey(cacheNameObj.Key))
                        {
                           nginxCacheModel = (NginxCacheModel)vectorModelMap[cacheNameObj.Key];
                        }
                        else
                        {
                            nginxCacheModel = new NginxCacheModel();
                        }

                        foreach (KeyValuePair<string, JToken> attributeObj in (JObject)cacheNameObj.Value)
                    {
                        if (attributeObj.Key.Equals("size", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Bytes are converted to megabytes by dividing by 1024 twice, so
                            // 5242880 becomes 5.
                            nginxCacheModel.setCacheSize(Convert.ToDouble(attributeObj.Value.ToString()) / 1024 / 1024);
                        }
                        else if (attributeObj.Key.Equals("max_size", StringComparison.CurrentCultureIgnoreCase))
                        {
                            nginxCacheModel.setMaxCacheSize(Convert.ToDouble(attributeObj.Value.ToString()) / 1024 / 1024);
                        }
                        else if (attributeObj.Key.Equals("hit", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setHitsPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Byte counts in the nested groups are divided by 1024 once,
                                    // so 2048 is stored as 2 (KB). Response counts are stored as
                                    // read.
                                    nginxCacheModel.setAvgHitResponse(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }
                        else if (attributeObj.Key.Equals("stale", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setStaleResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgStaleResponse(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }

                        }
                        else if (attributeObj.Key.Equals("updating", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setUpdatingResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgUpdatingResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }
                        else if (attributeObj.Key.Equals("revalidated", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setRevalidatedResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgRevalidatedDataRead(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }
                        else if (attributeObj.Key.Equals("miss", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {

                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setMissesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgMissResponse(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                                else if (fieldObj.Key.Equals("responses_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setMissResponsesWrittenPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgMissResponseWrite(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }
                        else if (attributeObj.Key.Equals("expired", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setExpiredResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgExpiredResponse(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                                else if (fieldObj.Key.Equals("responses_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setExpiredResponsesWrittenPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgExpiredResponseWrite(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }
                        else if (attributeObj.Key.Equals("bypass", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setBypassResponsesPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgBypassResponse(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                                else if (fieldObj.Key.Equals("responses_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setBypassResponsesWrittenPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                }
                                else if (fieldObj.Key.Equals("bytes_written", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nginxCacheModel.setAvgBypassResponseWrite(Convert.ToDouble(fieldObj.Value.ToString()) / 1024);
                                }
                            }
                        }

                    }
                    if(debugLevel >= CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorInfoLog(ce, "parseCacheResponse", "Cache Data - " + nginxCacheModel.ToString());
                    }
                    // The lookup only decides between adding and replacing. For a reused model
                    // both paths leave the same object under the key.
                    NginxModel nModel = null;
                    if (!vectorModelMap.TryGetValue(cacheNameObj.Key, out nModel))
                    {
                        vectorModelMap.Add(cacheNameObj.Key, nginxCacheModel);
                    }
                    else
                    {
                        vectorModelMap[cacheNameObj.Key] = nginxCacheModel;
                    }
                  }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseCacheResponse", "Error in parsing the response - " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks every zone, then every peer in the zone's peers array, and gives each peer its own
        /// vector keyed as zone, separator, server. Fields are applied to whichever model the most
        /// recent server field selected, so each peer object must list server before its other
        /// fields. A zone without peers adds nothing, and any cast or conversion error returns
        /// false.
        /// </summary>
        private bool parseUpstreamResponse(JObject respJson)
        {
            if (debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "parseUpstreamResponse", "Method Called.");
            }
            try
            {
                NginxUpstreamModel nginxUpstreamModel = null;
                foreach (KeyValuePair<string, JToken> zoneObj in respJson)
                {
                    KeyValuePair<string, JToken> upstreamZoneObj = zoneObj;
                    {
                        foreach (KeyValuePair<string, JToken> attributeObj in (JObject)upstreamZoneObj.Value)
                        {
                            if (attributeObj.Key.Equals("peers", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // peers must be a JSON array of objects; other keys of the zone
                                // object are skipped.
                                foreach (JToken peerObj in (JArray)attributeObj.Value)
                                {
                                    foreach (KeyValuePair<string, JToken> fieldObj in (JObject)peerObj)
                                    {
                                        if (fieldObj.Key.Equals("server", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // Selecting the model here also fixes
                                            // upstreamVectorName, which the store step after this
                                            // peer's fields uses as its key.
                                            string serverStr = fieldObj.Value.ToString();
                                            upstreamVectorName = upstreamZoneObj.Key + this.monParameters.getMonVectorSeperator() + serverStr;
                                            if (vectorModelMap.ContainsKey(upstreamVectorName))
                                            {
                                                nginxUpstreamModel = (NginxUpstreamModel)vectorModelMap[upstreamVectorName];
                                            }
                                            else
                                            {
                                                nginxUpstreamModel = new NginxUpstreamModel();
                                            }
                                        }
                                        else if (fieldObj.Key.Equals("active", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            nginxUpstreamModel.setActiveConn(Convert.ToInt64(fieldObj.Value.ToString()));
                                        }

                                        else if (fieldObj.Key.Equals("requests", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            nginxUpstreamModel.setRequestsPerSec(Convert.ToInt64(fieldObj.Value.ToString()));
                                        }

                                        else if (fieldObj.Key.Equals("sent", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // Byte counters are turned into KB/s by
                                            // getKBPSValueFromBytes over the poll interval.
                                            // Conversion errors there give 0 instead of failing
                                            // the parse.
                                            nginxUpstreamModel.setTransmittedThroughput(getKBPSValueFromBytes(fieldObj.Value.ToString()));
                                        }
                                        else if (fieldObj.Key.Equals("received", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            nginxUpstreamModel.setReceivedThroughput(getKBPSValueFromBytes(fieldObj.Value.ToString()));
                                        }

                                        else if (fieldObj.Key.Equals("fails", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            nginxUpstreamModel.setFailedReqPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                        }

                                        else if (fieldObj.Key.Equals("unavail", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            nginxUpstreamModel.setServerUnavailPerSec(Convert.ToDouble(fieldObj.Value.ToString()));
                                        }

                                        else if (fieldObj.Key.Equals("backup", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // Only the text false, in any case, maps to 2; every
                                            // other value, including true, maps to 1.
                                            if (fieldObj.Value.ToString().Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                nginxUpstreamModel.setBackUpStatus(2); //backUp not an option
                                            }
                                            else
                                            {
                                                nginxUpstreamModel.setBackUpStatus(1); //server can be used for backUp
                                            }
                                        }

                                        else if (fieldObj.Key.Equals("state", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            string stateString = fieldObj.Value.ToString();
                                            // These comparisons use exact case, giving up 1,
                                            // draining 2, down 3, unavail 4 and unhealthy 5. Any
                                            // other state leaves the previous status in the model
                                            // unchanged.
                                            if (stateString.Equals("up"))
                                            {
                                                nginxUpstreamModel.setServerStatus(1);
                                            }
                                            else if (stateString.Equals("draining"))
                                            {
                                                nginxUpstreamModel.setServerStatus(2);
                                            }
                                            else if (stateString.Equals("down"))
                                            {
                                                nginxUpstreamModel.setServerStatus(3);
                                            }
                                            else if (stateString.Equals("unavail"))
                                            {
                                                nginxUpstreamModel.setServerStatus(4);
                                            }
                                            else if (stateString.Equals("unhealthy"))
                                            {
                                                nginxUpstreamModel.setServerStatus(5);
                                            }
                                        }

                                        else if (fieldObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // Status-class counters are stored one to one. A key
                                            // outside 1xx through 5xx and total is ignored.
                                            foreach (KeyValuePair<string, JToken> technicalObj in (JObject)fieldObj.Value)
                                            {
                                                if (technicalObj.Key.Equals("1xx", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponse1XXPerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                                else if (technicalObj.Key.Equals("2xx", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponse2XXPerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                                else if (technicalObj.Key.Equals("3xx", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponse3XXPerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                                else if (technicalObj.Key.Equals("4xx", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponse4XXPerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                                else if (technicalObj.Key.Equals("5xx", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponse5XXPerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                                else if (technicalObj.Key.Equals("total", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setResponsePerSec(Convert.ToDouble(technicalObj.Value));
                                                }
                                            }
                                        }

                                        else if (fieldObj.Key.Equals("health_checks", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            foreach (KeyValuePair<string, JToken> checkObj in (JObject)fieldObj.Value)
                                            {
                                                if (checkObj.Key.Equals("checks", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setHealthCheckReqPerSec(Convert.ToDouble(checkObj.Value));
                                                }
                                                else if (checkObj.Key.Equals("fails", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setFailedHealthCheckReqPerSec(Convert.ToDouble(checkObj.Value));
                                                }
                                                else if (checkObj.Key.Equals("unhealthy", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    nginxUpstreamModel.setUnhealhtyServerOccurancePerSec(Convert.ToDouble(checkObj.Value));
                                                }
                                                else if (checkObj.Key.Equals("last_passed", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    // Same mapping as backup: false in any case gives 2
                                                    // and anything else gives 1.
                                                    if (checkObj.Value.ToString().Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        nginxUpstreamModel.setLastCheckServerStatus(2); //serverCheckFail
                                                    }
                                                    else
                                                    {
                                                        nginxUpstreamModel.setLastCheckServerStatus(1); //serverCheckPass
                                                    }
                                                }

                                            }
                                        }

                                    }

                                    if(debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorInfoLog(ce,"parseServerZoneResponse"," serverZoneModel = " + nginxUpstreamModel.ToString());
                                    }
                                    NginxModel nModel = null;
                                    // Stored once per peer, after all of that peer's fields have
                                    // been applied.
                                    if (!vectorModelMap.TryGetValue(upstreamVectorName, out nModel))
                                    {
                                        vectorModelMap.Add(upstreamVectorName, nginxUpstreamModel);
                                    }
                                    else
                                    {
                                        vectorModelMap[upstreamVectorName] = nginxUpstreamModel;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cmonLogger.monitorErrorLog(ce, "parseUpstreamResponse", "Error in parsing upstream response = " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each top-level key is a server zone name whose object supplies response classes, bytes
        /// received and sent, requests, discarded and processing. The zone name is used directly as
        /// the vector name, with one reused model per zone. A non-object zone value makes the cast
        /// throw, and the method then returns false.
        /// </summary>
        private bool parseServerZoneResponse(JObject respJson)
        {
            if (debugLevel >= CmonLogger.DEBUG)
            {
               cmonLogger.monitorInfoLog(ce, "parseServerZoneResponse", "Method Called.");
            }
            try
            {
                NginxServerZoneModel nginxServerZoneModel = null;
               
                foreach (KeyValuePair<string, JToken> serverZoneNameObj in respJson)
                {

                    if (vectorModelMap.ContainsKey(serverZoneNameObj.Key))
                    {
                        nginxServerZoneModel = (NginxServerZoneModel)vectorModelMap[serverZoneNameObj.Key];
                    }
                    else
                    {
                        nginxServerZoneModel = new NginxServerZoneModel();
                    }

                    // The cast fails for a zone value that is not an object, which sends control
                    // to the catch and returns false.
                    JObject serverZoneNameObjJtoken = (JObject)serverZoneNameObj.Value;

                    if (debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        cmonLogger.monitorInfoLog(ce, "parseServerZoneResponse", "Data = " + serverZoneNameObjJtoken);
                    }
                    foreach (KeyValuePair<string, JToken> attributeObj in serverZoneNameObjJtoken)
                    {

                        if (attributeObj.Key.Equals("responses", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (KeyValuePair<string, JToken> fieldObj in (JObject)attributeObj.Value)
                            {
                                // These are separate if statements rather than an else chain, so
                                // every key is tested against all six names; at most one matches.
                                if (fieldObj.Key.Equals("1xx", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponse1XXPerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                                    if (fieldObj.Key.Equals("2xx", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponse2XXPerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                                    if (fieldObj.Key.Equals("3xx", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponse3XXPerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                                    if (fieldObj.Key.Equals("4xx", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponse4XXPerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                                    if (fieldObj.Key.Equals("5xx", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponse5XXPerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                                    if (fieldObj.Key.Equals("total", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        nginxServerZoneModel.setResponsePerSec(Convert.ToDouble(fieldObj.Value.ToString().Trim()));
                                    }
                             }
                        }
                        else if (attributeObj.Key.Equals("received", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Received and sent byte counters become KB/s over the poll interval;
                            // values are trimmed before conversion.
                            nginxServerZoneModel.setRecievedThroughput(getKBPSValueFromBytes(attributeObj.Value.ToString().Trim()));
                        }
                        else if (attributeObj.Key.Equals("requests", StringComparison.CurrentCultureIgnoreCase))
                        {
                            nginxServerZoneModel.setRequestPerSec(Convert.ToDouble(attributeObj.Value.ToString().Trim()));
                        }
                        else if (attributeObj.Key.Equals("sent", StringComparison.CurrentCultureIgnoreCase))
                        {
                            nginxServerZoneModel.setTransmittedThroughput(getKBPSValueFromBytes(attributeObj.Value.ToString().Trim()));
                        }
                        else if (attributeObj.Key.Equals("discarded", StringComparison.CurrentCultureIgnoreCase))
                        {
                            nginxServerZoneModel.setDiscardedRequestPerSec(Convert.ToDouble(attributeObj.Value.ToString().Trim()));
                        }
                        else if (attributeObj.Key.Equals("processing", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // processing is stored as the current request count, as a whole
                            // number.
                            nginxServerZoneModel.setCurrentRequest(Convert.ToInt64(attributeObj.Value.ToString().Trim()));
                        }
                     }
                    if(debugLevel >= CmonLogger.DEBUG)
                 {
                    cmonLogger.monitorInfoLog(ce,"parseServerZoneResponse"," serverZoneModel = " + nginxServerZoneModel.ToString());
                 }
                    NginxModel nModel = null;
                    // The replace branch indexes with the trimmed key. That is the same key
                    // whenever zone names have no leading or trailing spaces.
                    if (!vectorModelMap.TryGetValue(serverZoneNameObj.Key, out nModel))
                    {
                        vectorModelMap.Add(serverZoneNameObj.Key, nginxServerZoneModel);
                    }
                    else
                    {
                        vectorModelMap[serverZoneNameObj.Key.Trim()] = nginxServerZoneModel;
                    }

                 }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseServerZoneResponse", "Error in parsing server zone response = " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets a proxy only when proxyHost was parsed from -T. Credentials are attached only for a
        /// non-empty user name, with the password used as given, which may be empty.
        /// </summary>
        private void applyProxy(WebClient webClient)
        {
            if (proxyHost != null)
            {
                WebProxy proxy = new WebProxy(proxyHost, proxyPort);
                if (proxyUserName != null && !proxyUserName.Equals(""))
                {
                    proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                }
                webClient.Proxy = proxy;
            }
        }

        /// <summary>
        /// Converts a byte count to KB per second over the poll interval: (bytes / 1024) / interval
        /// × 1000. With interval 10000, 2048000 bytes give 2000 KB over 10 s, so 200 is returned.
        /// Text that cannot be converted returns 0 instead of throwing.
        /// </summary>
        private double getKBPSValueFromBytes(String valueStr)
        {
            try
            {
                return (Convert.ToDouble(valueStr) / 1024) / interval * 1000;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
