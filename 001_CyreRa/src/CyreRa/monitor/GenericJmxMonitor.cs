/*
 * Runs one JMX polling monitor. The command line is tokenised and read in three getopt passes:
 * generic monitor settings, then JMX connection settings, then logging and request options. A
 * worker thread then connects to an MBean server and samples it until the test ends. Each cycle
 * lets a CMbeanMonitor fill dataMap with attribute values and turns every dataMap entry into one
 * text line of space-separated numbers, one slot per graph index, written through sendData.
 * Connection failures are retried up to maxRetryConnection times with interval sleeps, and any
 * failed cycle closes the connection and the monitor. Fields filled during parsing are read later
 * on the worker thread, so parseOption must finish before runJmxThread starts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;

namespace CyreRa.monitor
{
    /// <summary>
    /// Specialises Generic_monitor for JMX. cmonLogger, interval, maxRetryConnection, vectorPrefix,
    /// jmxc, socket, stream, sendData, logEvent, closeMonitor and isTestOver are not declared in
    /// this class, so they come from Generic_monitor.
    /// </summary>
    public class GenericJmxMonitor : Generic_monitor 
    {

        /// <summary>
        /// Created anew by each initiateConnection call. It carries the MBean server connection,
        /// and runOnce uses it to parse monitorRequest into cMbeanMonitorObj.
        /// </summary>
        private CMbeanMonitorManager cMbeanMonitorManagerObj = null;

        /// <summary>
        /// Host and port stay strings and are put unchanged into the {0} and {1} slots of
        /// connectorURL by createRemoteConnection. Parsing only checks that they were given, not
        /// their format.
        /// </summary>
        public string hostName = null;
        public string port = null;
        public string userName = null;
        /// <summary>
        /// Raw -P value. Read it through getPassword, which decrypts it when -e set
        /// isPasswordEncrypted.
        /// </summary>
        public string password = null;
        /// <summary>
        /// Truststore and keystore settings are stored by parseJMXOption and checked in pairs by
        /// validateJMXArguments. Their passwords are read through the decrypting getters at the end
        /// of the class.
        /// </summary>
        public string trustStore
        { get; set; }
        public string trustStorePassword
        { get; set; }
        public string keyStore
        { get; set; }
        public string keyStorePassword
        { get; set; }
        public string trustStoreType
        { get; set; }
        /// <summary>
        /// Failed connection attempts in the current initiateConnection run. It is compared against
        /// maxRetryConnection and reset to 0 as soon as a connection succeeds.
        /// </summary>
        protected int currRetry = 0;

        /// <summary>
        /// Taken from the manager after parseStartMonitorMsg. The send path reads its monitorObj
        /// (the parsed request), dataMap (vector name to DataVO list) and vectorToIDMap.
        /// </summary>
        private CMbeanMonitor cMbeanMonitorObj;
        /// <summary>
        /// Highest attribute index over all configured beans, set once by setTotalGraphCount.
        /// printData pads every line with NaN up to this many slots so each vector has the same
        /// column count.
        /// </summary>
        private int graphCount = 0;

        /// <summary>
        /// Set by -e. This one flag governs the JMX, truststore and keystore passwords alike in the
        /// three getters.
        /// </summary>
        public bool isPasswordEncrypted = false;
        public bool isTwoWaySSLEnabled = false;

        /// <summary>
        /// A process ID, any search pattern or a process ID file path makes initConnection take the
        /// local-process path instead of host and port.
        /// </summary>
        public string processID = null;

        public string processIdFilePath = null;
        protected java.io.DataOutputStream outToClient;

        public static string JMX_RMI = "service:jmx:rmi:///jndi/rmi://{0}:{1}/jmxrmi";
        public static string JMX_CONNECTOR = "service:jmx:rmi:///jndi/rmi://{0}:{1}/jmxconnector";
        public static string JMX_HTTP = "service:jmx:remote+http://{0}:{1}";
        public static string JMX_REMOTING = "service:jmx:remoting-jmx://{0}:{1}";

        /// <summary>
        /// Short-option spec shared by all three getopt passes. A colon after a letter means it
        /// takes an argument, so each pass knows which tokens belong to options it does not handle
        /// itself and skips them correctly.
        /// </summary>
        protected String commandOptionsAsstring = "";

        /// <summary>
        /// Request text handed to parseStartMonitorMsg. It starts as getMonConfig() from the
        /// constructor and is replaced when -s/--monConfig is given.
        /// </summary>
        private string monitorRequest = "";
        /// <summary>
        /// Same object as monParameters. The send path checks it for null before asking
        /// getNumSamples whether sample framing is needed.
        /// </summary>
        private MonParameters monParam = null;
        /// <summary>
        /// Defaults to the RMI template. -u replaces it via mapURLStrToServiceURL.
        /// </summary>
        public string connectorURL = JMX_RMI;
        /// <summary>
        /// One decoded entry per -m option, so repeated -m options accumulate. A non-empty list
        /// selects the local connection path.
        /// </summary>
        protected List<String> searchPatternList = new List<String>(5);
        /// <summary>
        /// Set by -o. It keeps its current value, 1 unless changed, when -o is missing or not an
        /// integer.
        /// </summary>
        public int occurenceID = 1;
        /// <summary>
        /// Joins vectorPrefix and the dataMap key. For example, prefix App and key Heap give the
        /// vector name App&gt;Heap.
        /// </summary>
        public String strVectorSeparator = ">";
        /// <summary>
        /// Vector name to numeric ID for dynamic monitors. It lives for the whole monitor, so a
        /// vector keeps its ID across samples, and it is the reference set used to work out delete
        /// messages.
        /// </summary>
        public Dictionary<String, int> vectorSeqIDMap = new Dictionary<String, int>();
        /// <summary>
        /// Next ID to hand out. It starts at 0 and only increases, so a vector seen for the first
        /// time never gets an ID used earlier.
        /// </summary>
        private int vecSeqCount;

        /// <summary>
        /// Reports a configuration error three ways: an info log entry, a Critical event, and
        /// closing the monitor. Callers return false right after, which stops parsing.
        /// </summary>
        public void usage(string message)
        {
            cmonLogger.monitorInfoLog(ce, "usage", message);
            logEvent("Critical", message);
            closeMonitor();
        }

        /// <summary>
        /// Only copies shared settings from monParameters and windowMonArgs and sets up the logger.
        /// Parsing and connecting wait until startMonitorThread.
        /// </summary>
        public GenericJmxMonitor(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
        {

            this.ce = "GenericJmxMonitor";
            this.windowMonArgs = windowMonArgs;
            this.monParameters = monParameters;
            this.monParam = monParameters;
            this.cmonConfig = monParameters.cmonConfig;
            this.cmonUtils = cmonUtils;
            this.dataContainer = dataContainer;

            this.strTestRun = monParameters.getTestRun();
            this.partitionID = monParameters.getMonPartitionID();
            this.debugLevel = windowMonArgs.getDebugLevel();

            // The stream is taken from the client socket only when the parameters carry one;
            // otherwise socket and stream are left as the base class has them.
            if (monParameters.getClientSocket() != null)
            {
                this.socket = monParameters.getClientSocket();
                this.stream = socket.GetStream();
            }

            // Logger names come from test run and partition. For example, test run 1234 and
            // partition 5 give monitor name 1234_5 and run tag TR1234.
            String monitorName = strTestRun + "_" + partitionID.ToString();
            String testRun = "TR" + strTestRun;
            cmonLogger = new CmonLogger(monitorName, testRun);

            this.monitorRequest = monParameters.getMonConfig();
        }

        /// <summary>
        /// Entry point. It cuts the command arguments after the CM_GENERIC_JMX_MONITOR keyword,
        /// tokenises the rest, and starts the worker only when parsing succeeds. A parse failure
        /// closes the monitor with MONITOR_NOT_RETRY.
        /// </summary>
        public override void startMonitorThread()
        {
            string methodName = "startMonitorThread";

            cmonLogger.monitorInfoLog(ce, methodName, "METHOD CALLED START MONITOR THREAD");
            cmonLogger.monitorDebugLog(ce, methodName, " Argument to be parsed by monitor - " + monParameters.getCmdArgs());

            // Keeps only the text after the keyword. For example, with arguments "… KEYWORD -h srv
            // -p 9999", partialCmd becomes " -h srv -p 9999".
            String partialCmd = monParameters.getCmdArgs().Substring(monParameters.getCmdArgs().IndexOf(TalvaRen.CM_GENERIC_JMX_MONITOR) + TalvaRen.CM_GENERIC_JMX_MONITOR.Length);

            List<string> tokens = CmonUtils.getCommandTokensList(partialCmd);

            if (parseOption(tokens))
            {
                runJmxThread();
            }
            else
                this.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
        }

        /// <summary>
        /// Starts startMonitor on a new thread named ce_monitorSeqnID, so the caller only parses
        /// and the worker does all connecting and sampling. If the thread cannot be started, the
        /// monitor is closed.
        /// </summary>
        public void runJmxThread()
        {

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(ce, "runJmxThread", "Method Called.");
            }

            try
            {
                monitorThread = new Thread(startMonitor);
                monitorThread.Name = this.ce + "_" + monitorSeqnID.ToString();
                monitorThread.Start();

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "runNginxThread", "jmxThread started!");
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "runNginxThread", "Exception in running jmx Thread.", e);
                this.closeMonitor();
            }
        }

        /// <summary>
        /// Thread body. It runs runOnce to completion; the finally block closes the monitor however
        /// runOnce ends, including by an exception that escapes it.
        /// </summary>
        public void startMonitor()
        {
            if (debugLevel >= CmonLogger.DEBUG)
            { cmonLogger.monitorInfoLog(ce, "startMonitor", "Method Called."); }

            try
            {
                runOnce();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "startMonitor", "Caught Exception in start monitor [Monitor Sequence Id - " + monitorSeqnID + "] -" + e.Message);
            }
            finally
            {
                closeMonitor();
            }

        }

        /***************************************************************************************************************************************/
        /************************************************ Parsing Option Methods ***************************************************************/
        /***************************************************************************************************************************************/

        public bool parseOption(List<string> args)
        {
            // Three passes over the same token list: parseMonitorGenericParam, parseJMXOption,
            // then the loop below for -s, -z, -I and -d. Each pass builds its own Getopt, so the
            // order of options on the command line does not matter. Any pass returning false makes
            // parseOption return false.
            string methodName = "parseOption";

            try
            {

                cmonLogger.monitorDebugLog(ce, methodName, "Method Called.");
                // Must be set before the two helper passes, because they build their Getopt from
                // this same spec.
                this.commandOptionsAsstring = "X:i:r:h:p:U:P:t:T:y:Z:K:u:o:m:n:f:z:d:v:I:s:QReD";
                if (!parseMonitorGenericParam(args))
                    return false;

                if (!parseJMXOption(args))
                    return false;

                Gnu.Getopt.LongOpt[] argOption = new Gnu.Getopt.LongOpt[4];
                argOption[0] = new Gnu.Getopt.LongOpt("monConfig", Gnu.Getopt.Argument.Required, null, (int)'s');
                argOption[1] = new Gnu.Getopt.LongOpt("logsFileSize", Gnu.Getopt.Argument.Required, null, (int)'z');
                argOption[2] = new Gnu.Getopt.LongOpt("logsErrDumpTime", Gnu.Getopt.Argument.Required, null, (int)'I');
                argOption[3] = new Gnu.Getopt.LongOpt("debugLevel", Gnu.Getopt.Argument.Required, null, (int)'d');

                int c;
                Gnu.Getopt.Getopt g = new Gnu.Getopt.Getopt(ce, args.ToArray(), commandOptionsAsstring, argOption);
                // Turns off getopt's own error printing. Letters handled by other passes fall
                // through to the default case here.
                g.Opterr = false;
                while ((c = g.getopt()) != Gnu.Getopt.Getopt.EOF)
                {
                    switch (c)
                    {
                        case 's':
                            this.monitorRequest = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseOption", "Standalone Request = " + monitorRequest);
                            break;

                        case 'I':
                            // A non-numeric value makes long.Parse throw. That is not caught
                            // locally, so it reaches the outer catch and parseOption returns
                            // false.
                            cmonLogger.setErrorDumpTime(long.Parse(g.Optarg));
                            cmonLogger.monitorDebugLog(ce, "parseAllOptions", "error timer is hour is = " + cmonLogger.getErrorDumpTime().ToString());
                            break;


                        case 'z':
                            // Stored as text; it is not checked here.
                            cmonConfig.logFileSize = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseAllOptions", "log file size is  = " + cmonConfig.logFileSize);
                            break;

                        case 'd':
                            try
                            {
                                cmonLogger.monitorDebugLog(ce, "parseOption", "DEBUG LEVEL CALLED");
                                // Non-numeric text raises FormatException, which is logged, and
                                // the previous debugLevel stays. A value too large for an int
                                // raises OverflowException instead, which reaches the outer catch
                                // and fails parsing.
                                debugLevel = Convert.ToInt32(g.Optarg);
                                cmonLogger.monitorDebugLog(ce, "parseOption", "Setting Debug Level = " + debugLevel);

                            }
                            catch (FormatException e)
                            {
                                cmonLogger.monitorStackTraceLog(ce, "parseOption", "Invalid Debug level passed.", e);
                            }
                            break;
                        case '?':
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, methodName, "Error in parsing options." + e.Message);
                return false;
            }
            return true;
        }



        public bool parseMonitorGenericParam(List<String> commnadLineArgs)
        {
            // First pass: vector prefix, interval, vector persist count, retry limit and debug
            // flag. Bad numbers fall back to defaults or prior values instead of failing; only an
            // unexpected exception returns false.
            cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Method called.");

            try
            {
                Gnu.Getopt.LongOpt[] argument = new Gnu.Getopt.LongOpt[5];

                argument[0] = new Gnu.Getopt.LongOpt("vecPrefix", Gnu.Getopt.Argument.Required, null, (int)'X');
                argument[1] = new Gnu.Getopt.LongOpt("interval", Gnu.Getopt.Argument.Required, null, (int)'i');
                argument[2] = new Gnu.Getopt.LongOpt("maxRetryCount", Gnu.Getopt.Argument.Required, null, (int)'r');
                argument[3] = new Gnu.Getopt.LongOpt("vecPersistCount", Gnu.Getopt.Argument.Required, null, (int)'v');
                argument[4] = new Gnu.Getopt.LongOpt("isDebug", Gnu.Getopt.Argument.No_argument, null, (int)'D');

                Gnu.Getopt.Getopt g = new Gnu.Getopt.Getopt(ce, commnadLineArgs.ToArray(), commandOptionsAsstring, argument);
                g.Opterr = false;
                int c;

                while ((c = g.getopt()) != Gnu.Getopt.Getopt.EOF)
                {
                    switch (c)
                    {
                        case 'X':
                            vectorPrefix = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Setting Monitor Vector Prefix = " + vectorPrefix);
                            break;

                        case 'i':
                            String intervalStr = g.Optarg;
                            // cmonUtils.ValidateInterval turns the text into the interval. runOnce
                            // and initiateConnection pass it to Thread.Sleep, so it is used as
                            // milliseconds.
                            interval = cmonUtils.ValidateInterval(intervalStr);
                            cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Setting Monitor Interval = " + interval);
                            break;

                        case 'v':
                            String vecCount = g.Optarg;
                            try
                            {
                                // Negative counts become 5. Non-integer text throws
                                // FormatException, which is logged, and maxVecPersistCount keeps
                                // its earlier value; for example, -v -3 gives 5 and -v abc leaves
                                // it unchanged.
                                maxVecPersistCount = int.Parse(vecCount);
                                if (maxVecPersistCount < 0)
                                {
                                    maxVecPersistCount = 5;
                                }
                                cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Setting Max Vector Persist Count = " + maxVecPersistCount);
                            }
                            catch (FormatException)
                            {
                                cmonLogger.monitorErrorLog(ce, "parseMonitorGenericParam", "Configured invalid Max Vector Persist count. So setting default = " + maxVecPersistCount);
                            }
                            break;

                        case 'r':
                            String retryCount = g.Optarg;
                            try
                            {
                                // Negative counts become 60. 0 means the first failed connection
                                // attempt is final, because initiateConnection retries only while
                                // currRetry is less than this limit.
                                maxRetryConnection = int.Parse(retryCount);
                                if (maxRetryConnection < 0)
                                {
                                    maxRetryConnection = 60;
                                }
                                cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Setting Monitor Maximum Retry Count = " + maxRetryConnection);
                            }
                            catch (FormatException)
                            {
                                cmonLogger.monitorErrorLog(ce, "parseMonitorGenericParam", "Configured invalid Maximum Retry count. So setting default = " + maxRetryConnection);
                            }
                            break;

                        case 'D':
                            // -D takes no argument. It turns on the debugFlag entry in cmonConfig.
                            cmonConfig.addConfigParam("debugFlag", "on");
                            cmonLogger.monitorDebugLog(ce, "parseMonitorGenericParam", "Setting DEBUG ON.");
                            break;

                        case '?':
                            break;

                        default:
                            break;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, "parseMonitorGenericParam", "Error in parsing options." + e.Message);
                return false;
            }
        }

        public bool parseJMXOption(List<String> commnadLineArgs)
        {
            // Second pass: connection target, credentials, TLS stores and process selectors.
            // Presence flags record which options appeared so validateJMXArguments can check the
            // combination once all tokens are read.
            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Method called.");
            bool hostTokenPresent = false;
            bool pwdTokenPresent = false;
            bool portTokenPresent = false;
            bool userTokenPresent = false;
            bool trustStoreTokenPresent = false;
            bool trustStorePasswordTokenPresent = false;
            bool keyStoreTokenPresent = false;
            bool keyStorePasswordTokenPresent = false;
            bool searchPatternTokenPresent = false;
            bool pidTokenPresent = false;
            bool pidFileTokenPresent = false;

            // Long names map to the same letters as the short options, so --host srv and -h srv
            // set the same field.
            Gnu.Getopt.LongOpt[] argument = new Gnu.Getopt.LongOpt[16];

            argument[0] = new Gnu.Getopt.LongOpt("host", Gnu.Getopt.Argument.Required, null, (int)'h');
            argument[1] = new Gnu.Getopt.LongOpt("port", Gnu.Getopt.Argument.Required, null, (int)'p');
            argument[2] = new Gnu.Getopt.LongOpt("user", Gnu.Getopt.Argument.Required, null, (int)'U');
            argument[3] = new Gnu.Getopt.LongOpt("pwd", Gnu.Getopt.Argument.Required, null, (int)'P');
            argument[4] = new Gnu.Getopt.LongOpt("truststoreFile", Gnu.Getopt.Argument.Required, null, (int)'t');
            argument[5] = new Gnu.Getopt.LongOpt("truststorePwd", Gnu.Getopt.Argument.Required, null, (int)'T');

            argument[6] = new Gnu.Getopt.LongOpt("truststoreFileType", Gnu.Getopt.Argument.Required, null, (int)'y');
            argument[7] = new Gnu.Getopt.LongOpt("keystoreFile", Gnu.Getopt.Argument.Required, null, (int)'Z');
            argument[8] = new Gnu.Getopt.LongOpt("keystorePwd", Gnu.Getopt.Argument.Required, null, (int)'K');
            argument[9] = new Gnu.Getopt.LongOpt("url", Gnu.Getopt.Argument.Required, null, (int)'u');
            argument[10] = new Gnu.Getopt.LongOpt("searchPattern", Gnu.Getopt.Argument.Required, null, (int)'m');
            argument[11] = new Gnu.Getopt.LongOpt("index", Gnu.Getopt.Argument.Required, null, (int)'o');
            argument[12] = new Gnu.Getopt.LongOpt("pid", Gnu.Getopt.Argument.Required, null, (int)'n');
            argument[13] = new Gnu.Getopt.LongOpt("pidFile", Gnu.Getopt.Argument.Required, null, (int)'f');

            argument[14] = new Gnu.Getopt.LongOpt("isTwoWaySSL", Gnu.Getopt.Argument.No_argument, null, (int)'R');
            argument[15] = new Gnu.Getopt.LongOpt("isEncryptPwd", Gnu.Getopt.Argument.No_argument, null, (int)'e');

            try
            {
                Gnu.Getopt.Getopt g = new Gnu.Getopt.Getopt(ce, commnadLineArgs.ToArray(), commandOptionsAsstring, argument);
                g.Opterr = false;
                int c;

                while ((c = g.getopt()) != Gnu.Getopt.Getopt.EOF)
                {
                    switch (c)
                    {
                        case 'h':
                            hostName = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Argument JMX Server host = " + hostName);
                            hostTokenPresent = true;
                            break;

                        case 'p':
                            port = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Argument JMX Server port = " + port);
                            portTokenPresent = true;
                            break;

                        case 'U':
                            userName = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Argument JMX Server user name = " + userName);
                            userTokenPresent = true;
                            break;

                        case 'P':
                            password = g.Optarg;
                            // Secrets are logged masked. Only their presence is recorded.
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Argument JMX Server password = ******");
                            pwdTokenPresent = true;
                            break;

                        case 'u':
                            // A known name such as JMX_RMI is turned into its template; any other
                            // text becomes the template itself.
                            connectorURL = mapURLStrToServiceURL(g.Optarg);
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Argument JMX Server connectorURL = " + connectorURL);
                            break;

                        case 't':
                            trustStore = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Truststore file = " + trustStore);
                            trustStoreTokenPresent = true;
                            break;

                        case 'T':
                            trustStorePassword = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Truststore password = ******");
                            trustStorePasswordTokenPresent = true;
                            break;

                        case 'y':
                            trustStoreType = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Truststore type = " + trustStoreType);
                            break;

                        // -e takes no argument. It marks the -P, -T and -K values as encrypted.
                        case 'e':
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Encrypted password = ******");
                            isPasswordEncrypted = true;
                            break;
                        case 'R':
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Two way SSL is Enabled");
                            isTwoWaySSLEnabled = true;
                            break;

                        case 'Z':
                            keyStore = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "KeyStore path = " + keyStore);
                            keyStoreTokenPresent = true;
                            break;

                        case 'K':
                            keyStorePassword = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "KeyStore Password = ******");
                            keyStorePasswordTokenPresent = true;
                            break;

                        case 'n':
                            processID = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Setting JVM Process Id = " + processID);
                            pidTokenPresent = true;
                            break;

                        case 'm':
                            // The pattern is passed through cmonUtils.decode before it is stored,
                            // and each -m adds a further entry.
                            String searchPattern = cmonUtils.decode(g.Optarg);
                            searchPatternList.Add(searchPattern);
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Setting search pattern = " + searchPatternList);
                            searchPatternTokenPresent = true;
                            break;

                        case 'o':
                            String id = g.Optarg;
                            try
                            {
                                // A non-integer value is logged with its stack trace, and
                                // occurenceID keeps its current value.
                                occurenceID = int.Parse(id);
                                cmonLogger.monitorDebugLog(ce, "parseJMXOption", "Setting Occurence Id = " + occurenceID);
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorStackTraceLog(ce, "parseJMXOption", "Caught exception in parsing Occurence ID (" + id + "), Setting Default value as 1.", e);
                            }
                            break;

                        case 'f':
                            processIdFilePath = g.Optarg;
                            cmonLogger.monitorDebugLog(ce, "parseJMXOption", "process Id file path = " + processIdFilePath);
                            pidFileTokenPresent = true;
                            break;
                    }
                }

                // Runs after all tokens are read, because the rules depend on combinations of
                // options. A rule that fails has already called usage, which closed the monitor.
                if (!validateJMXArguments(hostTokenPresent, portTokenPresent, userTokenPresent
                                           , pwdTokenPresent, trustStoreTokenPresent, trustStorePasswordTokenPresent
                                           , keyStoreTokenPresent, keyStorePasswordTokenPresent, searchPatternTokenPresent
                                           , pidTokenPresent, pidFileTokenPresent)) {
                    return false;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "parseJMXOption", "Exception in parsing command line arguments :- ", e);
                return false;
            }
            return true;
        }





        /***************************************************************************************************************************************/
        /****************************************************** Starting Point of Monitor ******************************************************/
        /***************************************************************************************************************************************/

        public void runOnce()
        {
            // Worker loop. It connects with retries, parses the request into a CMbeanMonitor,
            // works out graphCount, then samples once per interval until the test is over. Every
            // exit path, normal or exceptional, calls closeResources.
            if (debugLevel > CmonLogger.INFO)
            { cmonLogger.monitorDebugLog(ce, "runOnce", "Method called."); }

            try
            {
                // initiateConnection already retried up to maxRetryConnection times; false here
                // means giving up.
                if (!initiateConnection())
                {
                    cmonLogger.monitorErrorLog(ce, "runOnce", "Error in making connection with Server [" + hostName + ":" + port + "].");
                    closeResources();
                    return;
                }

                try
                {
                    // The parse needs a live manager, so it runs after the connection. A request
                    // that cannot be parsed ends the monitor.
                    cMbeanMonitorManagerObj.parseStartMonitorMsg<GenericJMXDTO>(monitorRequest);
                }
                catch (CMbeanMonitorManager.MonitorParseException e)
                {
                    cmonLogger.monitorErrorLog(ce, "runOnce", "Exception in parseStartMonitorMsg(). Error = " + e.Message);
                    closeResources();
                    return;
                }

                cMbeanMonitorObj = cMbeanMonitorManagerObj.cMbeanMonitorObj;
                // Must run after the parse, because it reads the configured beans from
                // cMbeanMonitorObj.monitorObj.
                this.setTotalGraphCount();

                while (true)
                {
                    // Checked at the top of every cycle, so a cycle already underway finishes
                    // before the monitor stops.
                    if (this.isTestOver())
                    {
                        if (debugLevel > CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Test is over = " + strTestRun);
                        }
                        closeResources();
                        return;
                    }

                    long collectSampleStartTime = java.lang.System.currentTimeMillis();
                    // A failed sampling step, including a sample with no values, ends the monitor
                    // rather than skipping the cycle.
                    if (!executeMBeanMonitors())
                    {
                        if (debugLevel > CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Exception in executeMBeanMonitors() method.");
                        }
                        cmonLogger.monitorErrorLog(ce, "runOnce", "Exception in executeMBeanMonitors() method.");
                        closeResources();
                        return;
                    }

                    long collectSampleTimeTaken = java.lang.System.currentTimeMillis() - collectSampleStartTime;
                    // Keeps a fixed period by subtracting the work time. For example, interval
                    // 10000 and 2500 ms of work give a 7500 ms sleep; 12000 ms of work gives
                    // -2000, and the next cycle starts at once.
                    long sleepInterval = interval - collectSampleTimeTaken;
                    if (debugLevel > CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "runOnce", "Time taken in processing sample = " + collectSampleTimeTaken + ", sleep interval = " + sleepInterval);
                    }
                    if (sleepInterval <= 0)
                    {
                        if (debugLevel > CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Time Taken in processing sample = " + collectSampleTimeTaken + " is more then or equal inteval, so monitor continue to next sample.");
                        }
                        continue;
                    }
                    else
                    {
                        if (debugLevel > CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(ce, "runOnce", "Thread is sleeping for " + sleepInterval + " ms.");
                        }
                        Thread.Sleep((int) sleepInterval);
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "runOnce", "Caught Exception in runOnce", e);
                this.closeResources();
            }
        }

        public bool executeMBeanMonitors()
        {
            // One sampling step: fetch attribute values, then format and send them. It returns
            // true without sending anything when the parsed monitor is missing or its isEnabled
            // text is not "true", compared ignoring case.
            if (debugLevel > CmonLogger.INFO)
            { cmonLogger.monitorDebugLog(ce, "executeMBeanMonitors", "Method Called."); }

            // A null server means no connection was made; the step fails instead of trying to
            // reconnect.
            if (cMbeanMonitorManagerObj.mbeanServer == null)
            {
                cmonLogger.monitorErrorLog(ce, "executeMBeanMonitors", "Connection is not established.");
                return false;
            }

            try
            {
                
                GenericJMXDTO monitor = cMbeanMonitorObj.monitorObj;
                if (monitor != null && monitor.isEnabled.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                {
                    long processStartTime = java.lang.System.currentTimeMillis();
                    // processMonitor fills cMbeanMonitorObj.dataMap, which sendMonitor and
                    // printData then read. A false result means the attributes could not be
                    // fetched and the step fails.
                    bool processMonitorStatus = cMbeanMonitorObj.processMonitor();
                    int processMonitorTime = (int)(java.lang.System.currentTimeMillis() - processStartTime);
                    // Timing is logged only when it took more than 1 ms and the debug level is
                    // above DEBUG.
                    if (processMonitorTime > 1 && debugLevel > CmonLogger.DEBUG)
                    { cmonLogger.monitorDebugLog(ce, "executeMBeanMonitors", "Process Monitor processing Time (ms)- " + processMonitorTime); }

                    if (processMonitorStatus)
                    {

                        try
                        {
                            if (!sendMonitor())
                            {
                                if (debugLevel > CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(ce, "executeMBeanMonitors", "Error in sendMonitor() method.");
                                }
                                cmonLogger.monitorErrorLog(ce, "executeMBeanMonitors", "Error in sendMonitor() method.");
                                return false;
                            }
                        }
                        catch (CMbeanMonitor.MonitorExecutionException e)
                        {
                            cmonLogger.monitorStackTraceLog(ce, "executeMBeanMonitors", "Exception in send Monitor API for monitor " + cMbeanMonitorObj.monitorObj.monitorName, e);
                            return false;
                        }
                    }
                    else
                    {
                        cmonLogger.monitorErrorLog(ce, "executeMBeanMonitors", "Error in fetching attributes.");
                        return false;
                    }

                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "executeMBeanMonitors", "Exception in executeMBeanMonitors for monitor ", e);
                return false;
            }
            return true;
        }

        public bool sendMonitor()
        {
            // Sends one sample. Merged vectors are combined first, then printData writes the
            // lines. Any false return here makes executeMBeanMonitors fail and so ends the
            // monitor.
            try
            {
                if (debugLevel > CmonLogger.INFO)
                { cmonLogger.monitorDebugLog(ce, "sendMonitor", "Method Called."); }

                // An empty dataMap returns false. Through executeMBeanMonitors this ends the
                // monitor, so a sample that yields no values stops monitoring.
                if (cMbeanMonitorObj.dataMap.Values.Count() <= 0)
                {
                    if (debugLevel > CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "sendMonitor", "Values in DataMap is not present, size : " + cMbeanMonitorObj.dataMap.Values.Count() + " Hence Not sending vectors.");
                    }
                    return false;
                }

                GenericJMXDTO.Vector vector = cMbeanMonitorObj.monitorObj.vector;
                // Unlike isEnabled, merge must be exactly "true" in lower case. "True" does not
                // trigger handleMergeVectors.
                if (vector.merge.Equals("true"))
                {
                    if (debugLevel > CmonLogger.DEBUG) { cmonLogger.monitorDebugLog(ce, "sendMonitor", "Merging two attributes = " + vector); }
                    cMbeanMonitorObj.handleMergeVectors(vector);
                }

                if (!printData(cMbeanMonitorObj.monitorObj))
                {
                    if (debugLevel > CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "sendMonitor", "Error in sending data to NetStorm. Hence, closing monitor.");
                    }
                    cmonLogger.monitorErrorLog(ce, "sendMonitor", "Error in sending data to NetStorm. Hence, closing monitor.");
                    return false;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "sendMonitor", "Exception in sendMonitor", e);
                return false;
            }
            return true;
        }

        private bool printData(GenericJMXDTO monitor)
        {
            // Writes one line per dataMap entry: an optional "monitorId:" prefix, an optional
            // dynamic vector ID part ending in "|", then graphCount space-separated values with
            // NaN for missing indices. A delete message for vanished vectors may follow.
            if (debugLevel > CmonLogger.INFO)
            { cmonLogger.monitorDebugLog(ce, "printData", "Method Called"); }
            try
            {
                // With more than one sample per message, the lines are framed by SAMPLE_BEGIN and
                // SAMPLE_END.
                if (monParam != null && monParam.getNumSamples() > 1)
                {
                    sendData("SAMPLE_BEGIN" + "\n");
                }

                if (cMbeanMonitorObj.dataMap.Count() < 0)
                {
                    if (monParam != null && monParam.getNumSamples() > 1)
                    {
                        sendData("SAMPLE_END" + "\n");
                    }

                    if (debugLevel > CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "printData", "dataMap is empty");
                    }
                    return false;
                }

                if (debugLevel > CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "printData", "DataMap contents :" + cMbeanMonitorObj.dataMap.ToString());
                    cmonLogger.monitorDebugLog(ce, "printData", "VectorIdMap contents :" + cMbeanMonitorObj.vectorToIDMap.ToString());
                }

                // Names of vectors present in this sample; the values are unused. An Add of a name
                // already present would throw and make printData return false.
                Dictionary<string, string> currentVectorMap = new Dictionary<string, string>();
                foreach (KeyValuePair<string, List<DataVO>> entry in cMbeanMonitorObj.dataMap)
                {
                    StringBuilder sb = new StringBuilder();
                    string vector = entry.Key;
                    // A prefix set with -X goes in front of the key. An empty or null key leaves
                    // the prefix alone as the vector name; for example, prefix App with key ""
                    // gives App.
                    if (vectorPrefix != null && !vectorPrefix.Equals(""))
                    {
                        if (vector != null && !vector.Equals(""))
                        {
                            vector = vectorPrefix + strVectorSeparator + vector;
                        }
                        else
                        {
                            vector = vectorPrefix;
                        }
                    }
                    currentVectorMap.Add(vector, "");

                    int graphIndex;
                    try
                    {
                        // The monitor ID goes in front of each line only for single-sample output
                        // when windowMonArgs is not in inbound mode. The same rule applies to the
                        // delete message below.
                        if (monParameters != null && monParameters.getNumSamples() <= 1 && !windowMonArgs.getIsInBound())
                        {
                            sb.Append(monParameters.getMonitorId() + ":");
                        }
                        if (cMbeanMonitorObj.isDynamic)
                        {
                            int vectorSeqID = 0;
                            // A new vector gets the next ID and is announced with its name, for
                            // example "0:App>Heap|". In later samples only "0|" is written,
                            // relying on the receiver remembering the name.
                            if (!vectorSeqIDMap.TryGetValue(vector, out vectorSeqID))
                            {
                                vectorSeqIDMap.Add(vector, vecSeqCount++);
                                sb.Append(vectorSeqIDMap[vector] + ":" + vector + "|");
                            }
                            else
                            {
                                sb.Append(vectorSeqIDMap[vector] + "|");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (monParam != null && monParam.getNumSamples() > 1)
                        {
                            sendData("SAMPLE_END" + "\n");
                        }
                        cmonLogger.monitorErrorLog(ce, "printData", "Error in getting Vector or its type i.e. dynamic or fixed" + e);
                        return false;
                    }

                    List<DataVO> dataVOList = entry.Value;
                    // Sorted with DataVO's own ordering. The padding below relies on the list
                    // ending up in ascending index order.
                    dataVOList.Sort();
                    graphIndex = 1;
                    foreach (DataVO dataVO in dataVOList)
                    {
                        // Fills gaps with NaN. For example, with graphCount 4 and values 5 at
                        // index 1 and 7 at index 3, the loop writes "5 NaN 7 ", and the tail
                        // padding adds "NaN ".
                        if (dataVO.index != graphIndex)
                        {
                            while (graphIndex < dataVO.index)
                            {
                                sb.Append("NaN ");
                                graphIndex++;
                            }
                        }
                        // Only boxed long, int, short, float and double count as numbers. Any
                        // other type, such as a string or a decimal, is written as NaN.
                        if (dataVO.value is long || dataVO.value is int || dataVO.value is short || dataVO.value is float || dataVO.value is double)
                        {
                            // The value goes through ToString and double.Parse, then fmtDouble, so
                            // negatives print as 0.0.
                            sb.Append(fmtDouble(double.Parse(dataVO.value.ToString())));
                            if (debugLevel > CmonLogger.DEBUG) {
                                cmonLogger.monitorDebugLog(ce, "printData", " Checking for Instance of operator"+ dataVO.value);
                            }
                        }
                        else
                        {
                            if (debugLevel > CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorErrorLog(ce, "printData", "obj.getValue() is not an instance of Number so setting NaN as value.");
                            }
                            sb.Append("NaN");
                        }
                        graphIndex++;
                        sb.Append(" ");
                    }
                    // Pads the tail up to graphCount, so every line has as many value slots as the
                    // highest configured index.
                    if (graphIndex - 1 < graphCount)
                    {
                        while (graphIndex <= graphCount)
                        {
                            sb.Append("NaN ");
                            graphIndex++;
                        }
                    }
                    sb.Append('\n');

                    if (debugLevel > CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "printData", "Generated Data = " + sb.ToString() + ", for Vector = " + vector);
                    }
                    if (debugLevel > CmonLogger.DEV_LEVEL) {
                        cmonLogger.monitorDebugLog(ce, "printData", "Generated Data = " + sb.ToString() + ", for Vector = " + vector);
                    }
                    sendData(sb.ToString());
                }
                // cmonUtils compares every vector that ever got an ID with this sample's names to
                // build the message. An empty string means nothing is to be deleted.
                String vectDeleteMsg = CmonUtils.getDeleteVectorsFromSample(vectorSeqIDMap, currentVectorMap);
                if (!vectDeleteMsg.Equals(""))
                {
                    if (debugLevel > CmonLogger.DEBUG)
                    {
                        cmonLogger.monitorDebugLog(ce, "printData", "Sending delete vector messsage for " + vectDeleteMsg);
                    }
                    sendData((monParameters != null && monParameters.getNumSamples() <= 1 && !windowMonArgs.getIsInBound() ? monParameters.getMonitorId() + ":" : "") + vectDeleteMsg);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "printData", "Exception in printData", e);
                return false;
            }
            finally
            {
                // Closes the SAMPLE_BEGIN frame on every way out of the try block when sampling is
                // framed. A failure here is only logged, so it cannot change the return value.
                try
                {
                    if (monParam != null && monParam.getNumSamples() > 1)
                    {
                        sendData("SAMPLE_END" + "\n");
                    }
                }
                catch (Exception e)
                {
                    cmonLogger.monitorStackTraceLog(ce, "printData", "Exception in finally printData", e);
                }
            }

            return true;
        }

        public bool initiateConnection()
        {
            // Connects with retries. Each call makes a new manager, attempts a connection, and on
            // failure sleeps for interval and tries again while currRetry is below
            // maxRetryConnection. It gives up early if the test ends during a wait.
            if (debugLevel > CmonLogger.INFO)
            { cmonLogger.monitorDebugLog(ce, "initiateConnection", "Method Called."); }

            cMbeanMonitorManagerObj = new CMbeanMonitorManager(cmonLogger);

            while (true)
            {
                try
                {
                    // The server is null on the first pass, because the manager was just created.
                    // The check stops a reconnect after a connection has already been stored.
                    if (cMbeanMonitorManagerObj.mbeanServer == null)
                    {
                        this.createMBeanServerConnection();
                        cMbeanMonitorManagerObj.mbeanServer = this.mbServerConnection;

                        if (debugLevel > CmonLogger.INFO)
                        { cmonLogger.monitorDebugLog(ce, "initiateConnection", "Connection made with server [" + hostName + ":" + port + "]"); }
                    }
                    // Success clears the counter, so the retry limit applies to each run of
                    // failures rather than to the monitor's whole life.
                    currRetry = 0;
                    return true;
                }
                catch (Exception e)
                {

                    cmonLogger.monitorStackTraceLog(ce, "initiateConnection", "Caught exception in establishing connection with server [" + hostName + ":" + port + "] - ", e);
                    cmonLogger.monitorErrorLog(ce, "initiateConnection", "Caught exception in establishing connection with server [" + hostName + ":" + port + "] - " + e.Message);
                    
                        // Retry trace with maxRetryConnection 3: the attempt fails, currRetry goes
                        // 1, 2, 3 across three retries; the fourth failure finds 3 not less than 3
                        // and returns false. That makes four attempts in all.
                        if (currRetry < maxRetryConnection)
                        {
                            currRetry++;
                            cmonLogger.monitorErrorLog(ce, "initiateConnection", "Unable to connect to server " + hostName + ":" + port + ". Retry Count = " + currRetry);
                            logEvent("Critical", "Unable to connect to " + hostName + ":" + port + " Retry Count = " + currRetry);
                            try
                            {
                                // Waits one monitor interval between attempts. An exception from
                                // the sleep is logged and the retry goes ahead.
                                Thread.Sleep((int) interval);
                            }
                            catch (Exception ie)
                            {
                                cmonLogger.monitorErrorLog(ce, "initiateConnection", "Caught Exception in establishing connection with server [" + hostName + ":" + port + "] - " + ie.ToString());
                            }

                            // Checked after each wait, so a test that ends during retries stops
                            // the loop without using up the remaining attempts.
                            if (this.isTestOver())
                            {
                                cmonLogger.monitorErrorLog(ce, "initiateConnection", "Unable to connect with server [" + hostName + ":" + port + "]. Test is Over.");
                                return false;
                            }
                            continue;
                        }

                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(ce, "initiateConnection", "Unable to connect to server [" + hostName + ":" + port + "]. Current retry count " + currRetry + " is excceded max retry count " + maxRetryConnection);
                        }
                        logEvent("Critical", "Connection is not made with the server, Current retry count " + currRetry + " is excceded max retry count " + maxRetryConnection);
                        return false;
                }
            }
        }

        protected String mapURLStrToServiceURL(string url)
        {
            cmonLogger.monitorDebugLog(ce, "mapURLStrToServiceURL", "Before mapping url = " + url);
            String connectorURL = url;
            if (url.Equals("JMX_RMI", StringComparison.InvariantCultureIgnoreCase))
            {
                connectorURL = JMX_RMI;
            }
            else if (url.Equals("JMX_CONNECTOR", StringComparison.InvariantCultureIgnoreCase))
            {
                connectorURL = JMX_CONNECTOR;
            }
            else if (url.Equals("JMX_REMOTING", StringComparison.InvariantCultureIgnoreCase))
            {
                connectorURL = JMX_REMOTING;
            }
            else if ( url.Equals("JMX_HTTP", StringComparison.InvariantCultureIgnoreCase))
            {
                connectorURL = JMX_HTTP;
            }
            cmonLogger.monitorDebugLog(ce, "mapURLStrToServiceURL", "Before mapping url = " + connectorURL);
            return connectorURL;
        }

        protected bool validateJMXArguments(bool hFlag, bool pFlag, bool UFlag,
                                           bool PFlag, bool tFlag, bool TFlag, bool ZFlag, bool KFlag, bool mFlag, bool nFlag, bool fFlag)
        {


            // For example, -n 4321 -h srv fails here, while -n 4321 alone passes all checks.
            if ((mFlag || nFlag || fFlag) && (hFlag || pFlag))
            {
                usage("JMX host and port option should not be used with JVM process pid or jvm process serach pattern or process id file path option to create connection.");
                return false;
            }


            if (!mFlag && !nFlag && !fFlag)
            {
                if (!hFlag)
                {
                    usage("Mandatory option [-h/--host <host name>] is required.");
                    return false;
                }

                if (!pFlag)
                {
                    usage("Mandatory option [-p/--port <port>] is required.");
                    return false;
                }

                // True when exactly one of the pair is present. For example, -U admin without -P
                // fails; both or neither pass.
                if ((UFlag || PFlag) && (!UFlag || !PFlag))
                {
                    usage("Either both username and password should be specified or none of them should be specified.");
                    return false;
                }

                if ((tFlag || TFlag) && (!tFlag || !TFlag))
                {
                    usage("Either both truststore and truststore password should be specified or none of them should be specified.");
                    return false;
                }


                if ((ZFlag || KFlag) && (!ZFlag || !KFlag))
                {
                    usage("Either both key-store-path and keystore password should be specified or none of them should be specified.");
                    return false;
                }
            }
            return true;
        }


        public void createMBeanServerConnection()
        {
            // Builds a fresh JMX connection. Any old connector is closed first, then
            // initConnection picks remote or local, connect() opens it, and mbServerConnection is
            // taken from it. The branches before that only log which target is used.
            try
            {
                if (processID != null)
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "createMBeanServerConnection", "JVM Process ID " + processID);
                    }
                }
                else if (searchPatternList.Count() > 0)
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "createMBeanServerConnection", "JVM Process Search Pattern " + searchPatternList);
                    }
                }
                else if (processIdFilePath != null)
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "createMBeanServerConnection", "process ID file path  = " + processIdFilePath);
                    }
                }
                else
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "createMBeanServerConnection", "Method Started with Connection Parameters = " +
                                          "host :" + hostName + ", Port :" + port);
                    }
                }

                // A previous connector is closed and dropped before the new one is made. A close
                // error is only logged, because the other end may already have closed it.
                if (jmxc != null)
                {
                    try
                    {
                        jmxc.close();
                    }
                    catch (Exception)
                    {
                        cmonLogger.monitorErrorLog(ce, "createConnection", "unable to close connection , connection is already closed by other end.");
                    }
                    jmxc = null;
                }

                // initConnection returns an unconnected connector; connect() opens it here. Only
                // after that can getConnectionId and getMBeanServerConnection be called.
                jmxc = initConnection();
                jmxc.connect();

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "createMBeanServerConnection", "Connecton established with Connection Id : " + jmxc.getConnectionId());
                }

                mbServerConnection = jmxc.getMBeanServerConnection();
            }
            catch (java.io.IOException e)
            {
                cmonLogger.monitorStackTraceLog(ce, "createMBeanServerConnection", "Could not establish connection to JMX server at " + jmxc + " : ", e);
                throw e;
            }
            catch (Exception e)
            {
                // Every failure goes back to initiateConnection, whose catch counts the retry.
                throw e;
            }
        }

        private void closeResources()
        {
            // Shutdown order: the base connection first, then the manager's connection, then the
            // monitor itself. An exception in any step is logged, and the later steps in the try
            // block are skipped.
            if (debugLevel >= CmonLogger.INFO)
            { cmonLogger.monitorDebugLog(ce, "closeResources", "Method Called."); }
            try
            {
                this.closeConnection();
                if (cMbeanMonitorManagerObj != null)
                {
                    cMbeanMonitorManagerObj.closeConnection();
                }
                this.closeMonitor();
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "closeResources", "Caught Excepton in closing monitor.", e);
            }
        }

        private javax.management.remote.JMXConnector initConnection()
        {
            // Host and port are used only when no process ID, search pattern or process ID file
            // path was given.
            if (processID == null && this.searchPatternList.Count() == 0 && this.processIdFilePath == null)
            {
                return createRemoteConnection();
            }
            return createLocalConnectionUsingPid();
        }

        private javax.management.remote.JMXConnector createRemoteConnection()
        {
            // Fills the connector template with host and port and adds credentials when a user
            // name is set. It returns a connector that is not yet connected. Exceptions are logged
            // with the service URL and rethrown.
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(ce, "createRemoteConnection", "Method Started for URL : " + connectorURL);
            }

            javax.management.remote.JMXServiceURL url = null;

            try
            {
                string embeddedUrlStr = String.Format(connectorURL, hostName, port);

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(ce, "createRemoteConnection", "JMX Connection URL = " + embeddedUrlStr);
                }
                url = new javax.management.remote.JMXServiceURL(embeddedUrlStr);

                java.util.Map environment = new java.util.HashMap();
                // JMX reads the user name and password from the standard jmx.remote.credentials
                // key as a two-element string array. The password comes through getPassword so an
                // encrypted -P value is decrypted first.
                if (userName != null && !userName.Equals(""))
                {
                    environment.put("jmx.remote.credentials", new String[] { userName, getPassword() });
                }

                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorDebugLog(ce, "createRemoteConnection", "Service URL = " + url + ", Environment = " + environment);
                }

                if (connectorURL.Equals(JMX_RMI))
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(ce, "createRemoteConnection", "trust store is not null. hence setting RMI settings.");
                    }
                }
                
                // newJMXConnector only creates the connector; createMBeanServerConnection calls
                // connect on it afterwards. It is also stored in jmxc so the next reconnect can
                // close it.
                jmxc = javax.management.remote.JMXConnectorFactory.newJMXConnector(url, environment);
                return jmxc;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "createRemoteConnection", "Excepton in initializing connection for service URL " + url, e);
                throw e;
            }
        }

        private javax.management.remote.JMXConnector createLocalConnectionUsingPid()
        {
            return null;
        }

        public bool setTotalGraphCount()
        {
            // Sets graphCount to the largest attribute index. For example, indexes "1", "3" and
            // "2" give 3. It returns false if any index is not an integer or if no attribute
            // raises the count above 0.
            try
            {
                if (debugLevel >= CmonLogger.DEBUG)
                { cmonLogger.monitorDebugLog(ce, "setTotalGraphCount", "Method Called."); }
                foreach (GenericJMXDTO.Mbeans.Beans beans in cMbeanMonitorObj.monitorObj.mbeans.beans)
                {
                    foreach (GenericJMXDTO.Mbeans.Beans.Attribute beansAttribute in beans.attribute)
                    {
                        int index = int.Parse(beansAttribute.index);
                        if (graphCount < index)
                        { graphCount = index; }
                    }
                }

                if (graphCount == 0)
                {
                    cmonLogger.monitorErrorLog(ce, "setTotalGraphCount", "Total graph count is 0. So please configure graph first.");
                    return false;
                }

                if (debugLevel >= CmonLogger.DEBUG)
                { cmonLogger.monitorDebugLog(ce, "setTotalGraphCount", "Total graph count = " + graphCount); }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, "setTotalGraphCount", "Exception occured while getting total graph count. Exception = ", e);
                return false;
            }
            return true;
        }

        public static String fmtDouble(double val)
        {
            // Formats a value for the data line. Zero and negatives become "0.0"; others use
            // "###.###", which rounds to three decimals and drops trailing zeros. For example,
            // 12.3456 gives "12.346", 5.0 gives "5" and 0.25 gives ".25". The decimal separator
            // follows the current culture.
            try
            {
                if (val <= 0.0)
                {
                    return "0.0";
                }

                String mask = "###.###";

                return val.ToString(mask);
            }
            catch (Exception)
            {
                return val + "";
            }
        }



        /// <summary>
        /// These setters give another way to set connection fields without the command line. Values
        /// set through them do not pass through validateJMXArguments.
        /// </summary>
        public void setHostName(string hostName)
        {
            this.hostName = hostName;
        }

        public void setPort(string port)
        {
            this.port = port;
        }

        /// <summary>
        /// Set by createMBeanServerConnection and copied into the manager's mbeanServer by
        /// initiateConnection.
        /// </summary>
        public javax.management.MBeanServerConnection mbServerConnection
        {
            get; set;
        }



        public void setUserName(String userName)
        {
            this.userName = userName;
        }

        public void setPassword(string password)
        {
            this.password = password;
        }

        /// <summary>
        /// Returns the password to use. It is decrypted when -e was given and a password exists;
        /// otherwise it is returned as stored, null included.
        /// </summary>
        public String getPassword()
        {
            if (password != null && isPasswordEncrypted)
            {
                return CmonUtils.decrypt(password);
            }
            return password;
        }

        /// <summary>
        /// Same rule as getPassword, applied to the truststore password.
        /// </summary>
        public String getTrustStorePassword()
        {
            if (trustStorePassword != null && isPasswordEncrypted)
            {
                return CmonUtils.decrypt(trustStorePassword);
            }
            return trustStorePassword;
        }

        /// <summary>
        /// Same rule as getPassword, applied to the keystore password.
        /// </summary>
        public String getKeyStorePassword()
        {
            if (keyStorePassword != null && isPasswordEncrypted)
            {
                return CmonUtils.decrypt(keyStorePassword);
            }
            return keyStorePassword;
        }
    }
}
