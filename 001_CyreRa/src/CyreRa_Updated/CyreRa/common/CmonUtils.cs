using System;
using System.IO;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;

namespace CyreRa.common
{
    /// <summary>
    /// Common helpers of the agent: time, sockets, paths, command tokens and commands, the test run state kept in
    /// logs/running_tests, argument decoding and the small message texts sent to NetStorm / NDC.
    /// </summary>
    public class CmonUtils
    {
        private static string className = "CmonUtils";

        // interval used when a monitor gives none or an invalid one (10 seconds, as Generic_monitor)
        private static long DEFAULT_INTERVAL = 10000;

        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private CmonConfig cmonConfig;
        private string caller;

        public CmonUtils(CmonConfig cmonConfig, string caller)
        {
            this.cmonConfig = cmonConfig;
            this.caller = caller;
        }

        /********************************************* static utilities *********************************************/

        /// Milliseconds since 1970-01-01 UTC (what the time stamps exchanged with NetStorm / NDC are counted in)
        public static long getCurrentMilliSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// Remote address of a connected socket as "ip:port", "" when there is none
        public static string getSocketIPPort(TcpClient socket)
        {
            try
            {
                if (socket == null || socket.Client == null)
                {
                    return "";
                }
                IPEndPoint endPoint = socket.Client.RemoteEndPoint as IPEndPoint;
                if (endPoint == null)
                {
                    return "";
                }
                return endPoint.Address.ToString() + ":" + endPoint.Port;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getSocketIPPort", "Unable to get socket address - " + e.Message);
                return "";
            }
        }

        /// Agent HOME: the folder holding bin/ (the executable's folder), without a trailing separator
        public static string getCurrentMsiPath()
        {
            string binDir = Path.GetDirectoryName(typeof(CmonUtils).Assembly.Location);
            string home = Path.GetDirectoryName(binDir);
            return home ?? binDir;
        }

        public static string ConvertByteArrayToString(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            return Encoding.UTF8.GetString(data);
        }

        public static byte[] ConvertStringToByteArray(string data)
        {
            if (data == null)
            {
                return new byte[0];
            }
            return Encoding.UTF8.GetBytes(data);
        }

        /// Splits a message line on the separator, keeping empty fields so that positions stay fixed
        public static string[] strToArrayData(string data, string sep)
        {
            if (data == null)
            {
                return new string[0];
            }
            return data.Split(new string[] { sep }, StringSplitOptions.None);
        }

        /// Modification time (as given by File.GetLastWriteTime / FileInfo.LastWriteTime) in milliseconds since 1970 UTC
        public static long getModifyFile(DateTime lastWriteTime)
        {
            if (lastWriteTime.Kind == DateTimeKind.Utc)
            {
                return (long)(lastWriteTime - EPOCH).TotalMilliseconds;
            }
            return (long)(lastWriteTime.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }

        /// Local date of a time stamp given in milliseconds since 1970 UTC
        public static DateTime getDateFromMilliseconds(long milliSeconds)
        {
            return EPOCH.AddMilliseconds(milliSeconds).ToLocalTime();
        }

        /// Splits a command line on blanks; a part in double or single quotes stays one token (quotes removed)
        public static List<string> getCommandTokensList(string cmdLine)
        {
            return getCommandTokensList(cmdLine, " \t\r\n");
        }

        /// Splits a command line on any of the separator characters; a part in double or single quotes stays one
        /// token (quotes removed). Empty tokens are dropped.
        public static List<string> getCommandTokensList(string cmdLine, string separators)
        {
            List<string> tokens = new List<string>();
            if (cmdLine == null)
            {
                return tokens;
            }
            if (string.IsNullOrEmpty(separators))
            {
                separators = " ";
            }

            StringBuilder token = new StringBuilder();
            bool inToken = false;
            char quote = '\0';
            foreach (char ch in cmdLine)
            {
                if (quote != '\0')
                {
                    if (ch == quote)
                    {
                        quote = '\0';
                    }
                    else
                    {
                        token.Append(ch);
                    }
                }
                else if (ch == '"' || ch == '\'')
                {
                    quote = ch;
                    inToken = true;
                }
                else if (separators.IndexOf(ch) > -1)
                {
                    if (inToken)
                    {
                        tokens.Add(token.ToString());
                        token.Clear();
                        inToken = false;
                    }
                }
                else
                {
                    token.Append(ch);
                    inToken = true;
                }
            }
            if (inToken)
            {
                tokens.Add(token.ToString());
            }

            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(className, "getCommandTokensList", "Command = " + cmdLine + ", Tokens = [" + string.Join("] [", tokens) + "]");
            }
            return tokens;
        }

        /// Metric value as sent to NetStorm / NDC: at most 3 decimals, '.' as decimal point, negative values as 0,
        /// a missing value (NaN) as "NaN"
        public static string fmtDouble(double val)
        {
            if (double.IsNaN(val))
            {
                return "NaN";
            }
            if (double.IsInfinity(val))
            {
                return "0";
            }
            if (val < 0)
            {
                val = 0;
            }
            return val.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// Difference of two samples of a counter; 0 when the counter went down (restart / reset)
        public static double getPositiveDifferenceValue(double currValue, double prevValue)
        {
            double diff = currValue - prevValue;
            if (diff < 0)
            {
                return 0;
            }
            return diff;
        }

        /// Message telling NetStorm / NDC that a monitor ended and whether it may be restarted
        public static string monitorRetryMessage(sbyte monitorRetryState, string monitorId)
        {
            return "ndc_gartarix_msg:retry=" + monitorRetryState + ";mon_id=" + monitorId + ";\n";
        }

        /// IPv4 address of this machine: the first one of an interface that is up and not loopback
        public static string GetLocalIP()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr.Address))
                        {
                            return addr.Address.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "GetLocalIP", "Unable to get address from network interfaces - " + e.Message);
            }

            try
            {
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "GetLocalIP", "Unable to get address from host name - " + e.Message);
            }
            return "127.0.0.1";
        }

        /// True when both maps hold the same keys with the same values
        public static bool EqualsStringMap(Dictionary<string, string> map1, Dictionary<string, string> map2)
        {
            if (map1 == map2)
            {
                return true;
            }
            if (map1 == null || map2 == null || map1.Count != map2.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> entry in map1)
            {
                string value;
                if (!map2.TryGetValue(entry.Key, out value) || !string.Equals(entry.Value, value))
                {
                    return false;
                }
            }
            return true;
        }

        /// Password given to a monitor in encrypted form (flag isEncryptPwd): the agent's encoding is Base64 of the
        /// UTF-8 text. Returns null when the text is not in that form.
        public static string decrypt(string encryptedText)
        {
            if (encryptedText == null)
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedText.Trim()));
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "decrypt", "Unable to decrypt the given text - " + e.Message);
                return null;
            }
        }

        /// Vectors that were sent before (vecSeqIDMap: vector -> sequence id) but are missing in the current sample
        /// (currVecMap) are removed from vecSeqIDMap and returned as one "DELETE_VECTOR|seq:vec seq:vec \n" line;
        /// "" when none is missing.
        public static string getDeleteVectorsFromSample(Dictionary<string, int> vecSeqIDMap, Dictionary<string, string> currVecMap)
        {
            try
            {
                if (vecSeqIDMap == null || vecSeqIDMap.Count == 0)
                {
                    return "";
                }
                List<string> deletedVectors = new List<string>();
                StringBuilder deleteVector = new StringBuilder();
                foreach (KeyValuePair<string, int> entry in vecSeqIDMap)
                {
                    if (currVecMap == null || !currVecMap.ContainsKey(entry.Key))
                    {
                        deleteVector.Append(entry.Value).Append(":").Append(entry.Key).Append(" ");
                        deletedVectors.Add(entry.Key);
                    }
                }
                if (deletedVectors.Count == 0)
                {
                    return "";
                }
                foreach (string vectorName in deletedVectors)
                {
                    vecSeqIDMap.Remove(vectorName);
                }
                string retValue = "DELETE_VECTOR|" + deleteVector.ToString() + "\n";
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "getDeleteVectorsFromSample", "Delete Vector Message = " + retValue);
                }
                return retValue;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getDeleteVectorsFromSample", "Exception in making delete vector message - " + e.Message);
                return "";
            }
        }

        /********************************************* instance utilities *********************************************/

        public long getPID()
        {
            return Process.GetCurrentProcess().Id;
        }

        private string getRunningTestsDir()
        {
            string workPath = (cmonConfig != null) ? cmonConfig.getCmonWorkPath() : getCurrentMsiPath() + Path.DirectorySeparatorChar;
            return workPath + "logs" + Path.DirectorySeparatorChar + "running_tests";
        }

        /// 1 when the test run is over, i.e. its file logs/running_tests/<testRun>[_<partition>] (kept by the test run
        /// managers while the test runs) is missing; 0 while it exists.
        public int isTestOver(string testRun, long partitionID)
        {
            try
            {
                string trName = testRun;
                if (partitionID > 0)
                {
                    trName = testRun + "_" + partitionID;
                }
                string runningTestFile = getRunningTestsDir() + Path.DirectorySeparatorChar + trName;
                if (!File.Exists(runningTestFile))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "isTestOver", "Running test file " + runningTestFile + " does not exist. Test Run " + trName + " is over. Caller = " + caller);
                    }
                    return 1;
                }
                return 0;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "isTestOver", "Error in checking running test file for Test Run = " + testRun + ", Partition = " + partitionID + " - " + e.Message);
                return 0;
            }
        }

        /// URL-decodes an argument. An empty value is returned as ""; if it is mandatory, the error is added to errMsg.
        public string decodeArgument(string argName, string argValue, bool isMandatory, StringBuilder errMsg)
        {
            if (argValue == null || argValue.Trim().Length == 0)
            {
                if (isMandatory)
                {
                    string msg = argName + " is mandatory and its value is empty";
                    if (errMsg != null)
                    {
                        if (errMsg.Length > 0)
                        {
                            errMsg.Append("; ");
                        }
                        errMsg.Append(msg);
                    }
                    CmonLogger.errorLog(className, "decodeArgument", msg + ". Caller = " + caller);
                }
                return "";
            }
            string decoded = decode(argValue);
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(className, "decodeArgument", argName + " = " + argValue + ", Decoded = " + decoded);
            }
            return decoded;
        }

        /// URL-decoding ('+' is a blank, %XX a byte of UTF-8)
        public string decode(string value)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                return HttpUtility.UrlDecode(value, Encoding.UTF8);
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "decode", "Unable to decode " + value + " - " + e.Message);
                return value;
            }
        }

        /// Monitor interval given in seconds -> milliseconds. Missing, invalid or not positive -> 10 seconds.
        public long ValidateInterval(string interval)
        {
            long seconds;
            if (interval == null || !long.TryParse(interval.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) || seconds <= 0)
            {
                CmonLogger.errorLog(className, "ValidateInterval", "Invalid interval (" + interval + "), using default interval " + DEFAULT_INTERVAL + " ms. Caller = " + caller);
                return DEFAULT_INTERVAL;
            }
            return seconds * 1000;
        }

        /// Starts a command through the shell (/bin/sh -c on Unix, cmd.exe /c on Windows) in the agent's bin folder,
        /// with standard input and output redirected for the caller; standard error is read into the debug log.
        /// Returns null if it cannot be started.
        public Process startCommand(string command, string callerName)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    startInfo.FileName = "/bin/sh";
                    // Mono splits the arguments the way a shell does: single quotes keep the command as one word
                    startInfo.Arguments = "-c '" + command.Replace("'", "'\\''") + "'";
                }
                else
                {
                    startInfo.FileName = "cmd.exe";
                    startInfo.Arguments = "/c " + command;
                }
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                string binDir = AppDomain.CurrentDomain.BaseDirectory;
                if (!string.IsNullOrEmpty(binDir) && Directory.Exists(binDir))
                {
                    startInfo.WorkingDirectory = binDir;
                }

                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "startCommand", "Starting command = " + command + ", Caller = " + callerName);
                }

                Process process = new Process();
                process.StartInfo = startInfo;
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null && CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "startCommand", "Command = " + command + ", Caller = " + callerName + ", stderr: " + e.Data);
                    }
                };
                process.Start();
                process.BeginErrorReadLine();
                return process;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "startCommand", "Error in starting command = " + command + ", Caller = " + callerName, e);
                return null;
            }
        }

        /// <summary>
        /// Ends a program started through the shell together with what the shell started (a Unix shell does not
        /// exec the command, so killing the shell alone leaves the program running).
        /// </summary>
        public static void stopProcess(Process process)
        {
            try
            {
                if (process == null || process.HasExited)
                {
                    return;
                }
                List<int> descendants = new List<int>();
                if (Directory.Exists("/proc"))
                {
                    getDescendants(process.Id, descendants);
                }
                process.Kill();
                foreach (int pid in descendants)
                {
                    try
                    {
                        Process.GetProcessById(pid).Kill();
                    }
                    catch (Exception)
                    {
                        // already over
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "stopProcess", "Error in stopping program - " + e.Message);
            }
        }

        private static void getDescendants(int parentPid, List<int> descendants)
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                try
                {
                    // /proc/<pid>/stat: pid (comm) state ppid ...
                    string stat = File.ReadAllText(dir + "/stat");
                    string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    if (int.Parse(fields[1]) == parentPid)
                    {
                        descendants.Add(pid);
                        getDescendants(pid, descendants);
                    }
                }
                catch (Exception)
                {
                    // process over meanwhile
                }
            }
        }

        /// Waits for the command's process to end and returns its exit value, -1 when it cannot be had
        public int getCmdExitValue(Process process, string command)
        {
            try
            {
                if (process == null)
                {
                    return -1;
                }
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getCmdExitValue", "Error in getting exit value of command = " + command + " - " + e.Message);
                return -1;
            }
        }

        /// Removes a folder with everything in it
        public bool removeDir(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    Directory.Delete(dirPath, true);
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "removeDir", "Error in removing folder " + dirPath + " - " + e.Message);
                return false;
            }
        }

        /// One event line for NetStorm / NDC: "Event:1.0:<severity>|<message>\n"
        public string get_ns_log_event(string severity, string msg)
        {
            return "Event:1.0:" + severity + "|" + msg + "\n";
        }
    }
}
