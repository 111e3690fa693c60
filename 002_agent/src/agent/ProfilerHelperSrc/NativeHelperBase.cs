/*
 * Static helpers that route log messages to native code, cache native settings, and pass method
 * entry, exit and transaction-end data to native bridge functions, keeping the latest string the
 * bridge returns in a shared field. They also build pipe-delimited backend names from HTTP request
 * URIs and from SQL, Oracle and MQ connection strings, format command parameters read by
 * reflection, and copy native-supplied header lines onto request objects. The log level and
 * backend-name setting are read from native code once and cached in static fields.
 * handleMoveNextEntry and handleMoveNextExit must be called in pairs so the thread-local helper
 * depth returns to where it started.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Security;
using System.Runtime.CompilerServices;

namespace ILRewriteProfilerHelper
{
    public static class NativeHelperBase
    {
        public const string ND_TX_DATA = "ND_TX_Data";
        public const string ND_ORIG_REQUEST = "ND_ORIG_REQUEST";
        /// <summary>
        /// Cached configured log level; -1 means it has not yet been read from native code by
        /// getLogLevel.
        /// </summary>
        public static int logLevel = -1;
        /// <summary>
        /// Lower values are more severe; Log emits a message only when the configured level is at
        /// least the message level, so Critical messages pass at every configured level of 0 or
        /// more.
        /// </summary>
        public enum LogLevel { Critical = 0, Severe = 1, Information = 2 }
        public const int LL_Error = (int)LogLevel.Severe;
        public const int LL_Info = (int)LogLevel.Information;

        /// <summary>
        /// Lookup tables keyed by 32-bit values; the unsuffixed pair below holds the same value
        /// types under 64-bit keys.
        /// </summary>
        public static Dictionary<UInt32, Int32> calloutMap32 = new Dictionary<UInt32, Int32>();
        public static Dictionary<UInt32, string> methodNameMap32 = new Dictionary<UInt32, string>();

        public static Dictionary<UInt64, Int32> calloutMap = new Dictionary<UInt64, Int32>();
        public static Dictionary<UInt64, string> methodNameMap = new Dictionary<UInt64, string>();

        public static Dictionary<long, IntPtr> async_op_hashmap = new Dictionary<long, IntPtr>();

        /// <summary>
        /// Holds the last name built by the SQL, Oracle or MQ parsers below; each parser overwrites
        /// it, and the string a parser returns can differ from it by the comma-to-underscore
        /// replacement.
        /// </summary>
        public static string ND_BE_NAME = "";
        /// <summary>
        /// Cache for get_configBackendName; -1 until the first read from native code.
        /// </summary>
        private static int configBackendName = -1;
        /// <summary>
        /// Queries native code only while the cache still holds -1; a native result of -1 leaves
        /// the cache unset, so the next call queries again.
        /// </summary>
        internal static int getLogLevel()
        {
            if (logLevel == -1)
            {
                logLevel = NativeMethods.getLogLevel();
            }
            return logLevel;
        }

        /// <summary>
        /// Same lazy caching as getLogLevel, with -1 as the unread marker.
        /// </summary>
        internal static int get_configBackendName()
        {
            if (configBackendName == -1)
            {
                configBackendName = NativeMethods.get_configBEName();
            }
            return configBackendName;

        }

       /// <summary>
       /// Sends the message to native logging only when the cached level is at least level: with a
       /// configured level of 1, a level-2 message is dropped while level-0 and level-1 messages
       /// are sent. File, line and member come from compiler-filled caller attributes, and the file
       /// path is cut to the text after its last backslash.
       /// </summary>
       [SecuritySafeCritical]
        internal static void Log(int level, string logStr, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string funcName = "")
        {
            if (getLogLevel() >= level)
            {
                NativeMethods.Log(level, logStr, file.Substring(file.LastIndexOf("\\") + 1), line, funcName);
            }
        }
        /// <summary>
        /// Casts to int so both overloads share one filter, and passes its own caller values on
        /// explicitly; otherwise the int overload would record this method's location instead of
        /// the real caller's.
        /// </summary>
        internal static void Log(LogLevel level, string logStr, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string funcName = "")
        {
            Log((int)level, logStr, file, line, funcName);
        }



        /// <summary>
        /// Reads a block of header lines from native code for the given thread-local data and
        /// writes each name/value pair onto args1. How it writes depends on the runtime type of
        /// args1: HttpRequestMessage, HttpWebRequest, WebRequest, or an object whose HttpContext
        /// property is read by reflection.
        /// </summary>
        internal static void
        getpropogationheader(object args1, IntPtr tlsData)
        {
            string[] lines;
            string[] LineParts;
            // Trim removes surrounding whitespace such as a trailing newline, so a native string
            // made only of whitespace takes the early return.
            string getpropogationheader = Marshal.PtrToStringAnsi(NativeMethods.getpropogationheader_Bridge(tlsData)).Trim();

            if (getpropogationheader.Length == 0)
            {
                return;
            }

            // Each line holds one header; with count 100, at most 100 pieces are produced, and the
            // last piece keeps the rest of the text unsplit.
            string[] seprators = { "\n", "" };
            int count = 100;
            lines = getpropogationheader.Split(seprators, count, System.StringSplitOptions.RemoveEmptyEntries);

            int j;
            string[] seprators1 = { ":", "" };
            foreach (string line in lines)
            {
                // Parts are taken as name/value pairs, so a line a:b:c:d yields a=b and c=d, and
                // an odd trailing part is skipped by the j + 1 check in every branch.
                LineParts = line.Split(seprators1, count, System.StringSplitOptions.RemoveEmptyEntries);
                for (j = 0; j < LineParts.Length; j = j + 2)
                {
                    // The branch is chosen by comparing the runtime type's full name. An existing
                    // header of the same name is removed first, so Add leaves a single value
                    // rather than appending a second one.
                    if ((args1.GetType().ToString() == "System.Net.Http.HttpRequestMessage") && ((j + 1) < LineParts.Length))
                    {
                        HttpRequestMessage httpreq = (HttpRequestMessage)args1;
                        if (httpreq.Headers.Contains(LineParts[j]))
                        {
                            httpreq.Headers.Remove(LineParts[j]);
                        }

                        httpreq.Headers.Add(LineParts[j], LineParts[j + 1]);
                    }
                    else if ((args1.GetType().ToString() == "System.Web.HttpContext") && ((j + 1) < LineParts.Length))
                    {
                        Type webRequestType = args1.GetType();
                        if (webRequestType == null)
                        {
                            Log(1, "The type object is null");
                            // break leaves only the pair loop for this line; the outer loop goes
                            // on with the next line.
                            break;
                        }
                        Microsoft.AspNetCore.Http.HttpContext context = (Microsoft.AspNetCore.Http.HttpContext)webRequestType.GetProperty("HttpContext").GetValue(args1, null);
                        if (context == null)
                        {
                            break;
                        }

                        if (context.Request.Headers.ContainsKey(LineParts[j]))
                        {
                            context.Request.Headers.Remove(LineParts[j]);
                        }

                        context.Request.Headers.Add(LineParts[j], LineParts[j + 1]);
                    }
                    else if ((args1.GetType().ToString() == "System.Net.HttpWebRequest") && ((j + 1) < LineParts.Length))
                    {
                        HttpWebRequest httpWebRequest = (HttpWebRequest)args1;
                        // WebHeaderCollection.Get returns null for a missing header, so removal
                        // happens only when a non-empty value is present.
                        if (!string.IsNullOrEmpty(httpWebRequest.Headers.Get(LineParts[j])))
                        {
                            httpWebRequest.Headers.Remove(LineParts[j]);
                        }

                        httpWebRequest.Headers.Add(LineParts[j], LineParts[j + 1]);
                    }
                    else if ((args1.GetType().ToString() == "System.Net.WebRequest") && ((j + 1) < LineParts.Length))
                    {
                        HttpWebRequest httpWebRequest = (HttpWebRequest)args1;
                        if (!string.IsNullOrEmpty(httpWebRequest.Headers.Get(LineParts[j])))
                        {
                            httpWebRequest.Headers.Remove(LineParts[j]);
                        }

                        httpWebRequest.Headers.Add(LineParts[j], LineParts[j + 1]);
                    }
                }
            }
        }

        public static IntPtr NDCookiePtr2 = IntPtr.Zero;
        public static IntPtr NVCookiePtr2 = IntPtr.Zero;

        /// <summary>
        /// Prefers the native bridge value and falls back to the value stored in CallContext under
        /// TLSDATA only when the bridge returns zero. An exception is logged with the throwing line
        /// and thread id, and whatever was read so far, possibly IntPtr.Zero, is still returned, so
        /// callers must handle zero.
        /// </summary>
        [SecuritySafeCritical]
        public static IntPtr getTlsData_from_Bridge_Context_Items(string p_MethodName)
        {
            IntPtr v_tlsData = IntPtr.Zero;
            try
            {
                v_tlsData = NativeMethods.getTlsData_Bridge();
                if (v_tlsData == IntPtr.Zero && CallContext.GetData("TLSDATA") != null)
                {
                    v_tlsData = (IntPtr)CallContext.GetData("TLSDATA");
                }
            }
            catch (Exception e)
            {
                // Frame 0 of an exception trace is where it was thrown; GetFileLineNumber gives 0
                // when no symbol information is available.
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();

                Log(0, "Exception Occurred: returning v_tlsData as: [" + v_tlsData.ToString("X") + "] for thread id: ["
                          + Thread.CurrentThread.ManagedThreadId + "] " + p_MethodName + " - " + e.Message + "---line no=" + line);

                return v_tlsData;
            }
            return v_tlsData;
        }




        internal static string getBackendNameForHttpClient(System.Net.Http.HttpRequestMessage hreq, int configure_backend_name)
        {
            string urlstring = hreq.RequestUri.OriginalString;
            string be_name = "UnknownBackEnd";
            if (urlstring == null)
            {
                Log(0, "urlstring is null");
                return be_name;
            }

            String name, path = "";
            string host = hreq.RequestUri.Authority;
            string proto = "NA";
            // proto holds everything after the first //, that is the authority plus path and
            // query, and becomes the last field of the pipe-delimited name.
            proto = urlstring.Substring(urlstring.IndexOf("//") + 2);

            if (host == null)
                return be_name;

            String port = null;
            // proto1 is the scheme, taken as the text before the first colon.
            String proto1 = urlstring.Substring(0, urlstring.IndexOf(":"));

            if (proto1 != null)
            {
                // name keeps the full authority including any port, because host is trimmed only
                // after this line.
                name = proto1 + "://" + host;
                port = StringFunctions.StrRChr(host, ':');
                // When a port is found, host is cut at its last colon, and the port text after its
                // first character is parsed as an integer for the third field.
                if (port != null)
                {
                    int l = host.LastIndexOf(':');
                    host = host.Substring(0, l);
                    be_name = string.Format("{0}|{1}|{2}|{3:D}", proto1, host, Convert.ToInt32(port.Substring(1)), proto);
                }
                else
                {
                    port = StringFunctions.StrChr(host, '/');
                    // With no port, the third field is the literal NA.
                    be_name = string.Format("{0}|{1}|NA|{2:D}", proto1, host, proto);
                }

                // A setting of 0 returns the pipe-delimited form; any other value returns the
                // URL-style name built from the path segments below.
                if (configure_backend_name == 0)
                {
                    return be_name;
                }
                string[] url = hreq.RequestUri.Segments;
                int count = url.Length;
                string bname = url[0];

                // A setting larger than the segment count joins all segments, giving the whole
                // path; a setting of 1, or a negative one, leaves only the root "/".
                if (configure_backend_name <= count)
                {
                    for (int i = 1; i < configure_backend_name; i++)
                    {
                        bname = bname + url[i];
                    }
                }
                else
                {
                    for (int i = 1; i < count; i++)
                    {
                        bname = bname + url[i];
                    }
                }
                name = name + bname;
                return name;
            }
            return be_name;
        }



        /// <summary>
        /// Same algorithm as getBackendNameForHttpClient, but the authority comes from
        /// HttpWebRequest.Address, while the original string and path segments come from
        /// RequestUri, so the two can differ once the request has been redirected.
        /// </summary>
        internal static string getBackendName(System.Net.HttpWebRequest hreq, int configure_backend_name)
        {
            string urlstring = hreq.RequestUri.OriginalString;
            string be_name = "UnknownBackEnd";

            if (urlstring == null)
                return be_name;

            String name = "", path;

            string host = hreq.Address.Authority;
            string proto = "NA";

            proto = urlstring.Substring(urlstring.IndexOf("//") + 2);

            if (host == null)
                return be_name;
            String port = null;
            String proto1 = urlstring.Substring(0, urlstring.IndexOf(":"));

            if (proto1 != null)
            {
                name = proto1 + "://" + host;
                port = StringFunctions.StrRChr(host, ':');
                if (port != null)
                {
                    int l = host.LastIndexOf(':');
                    host = host.Substring(0, l);
                    be_name = string.Format("{0}|{1}|{2}|{3:D}", proto1, host, Convert.ToInt32(port.Substring(1)), proto);
                }
                else
                {
                    port = StringFunctions.StrChr(host, '/');
                    be_name = string.Format("{0}|{1}|NA|{2:D}", proto1, host, proto);
                }

                if (configure_backend_name == 0)
                {
                    return be_name;
                }
                string[] url = hreq.RequestUri.Segments;
                int count = url.Length;
                string bname = url[0];

                if (configure_backend_name <= count)
                {
                    for (int i = 1; i < configure_backend_name; i++)
                    {
                        bname = bname + url[i];
                    }
                }
                else
                {
                    for (int i = 1; i < count; i++)
                    {
                        bname = bname + url[i];
                    }
                }
                name = name + bname;
                return name;
            }
            return be_name;
        }

        /// <summary>
        /// Parses a ;-separated connection string into an eleven-field pipe-delimited name. It
        /// stores the name in ND_BE_NAME and returns a copy with commas turned into underscores. A
        /// null input stores and returns UnknownBackEnd, and any exception returns UnknownBackEnd
        /// without updating ND_BE_NAME.
        /// </summary>
        internal static string getBackendNameForSql(string get_backend_name)
        {
            string backend_name;
            try
            {
                backend_name = "UnknownBackEnd";
                if (get_backend_name == null)
                {
                    ND_BE_NAME = backend_name;
                    return ND_BE_NAME;
                }

                string host = "NA";
                string port = "NA";
                string protocol = "NA";
                string instance_name = "NA";
                string username = "NA";
                string server = "NA";
                string database = "NA";
                string pool_min_size = "NA";
                string pool_max_size = "NA";
                string timeout = "NA";
                string connection_string = "NA";
                string proto_version = "NA";
                int br;
                // Each entry is matched by substring on its uppercased text, in the order below,
                // and its value is whatever follows the first '='. An entry with no '=' keeps the
                // whole entry as its value, because IndexOf gives -1 and Substring(0) is the full
                // string.
                string[] words = get_backend_name.Split(';');
                foreach (string word in words)
                {
                    string upperWord = word.ToUpper();
                    // Entries whose text mentions PASSWORD or PWD are logged as <hidden>; all
                    // others are logged in full at Information level.
                    Log(2, "values :" + ((upperWord.Contains("PASSWORD") || upperWord.Contains("PWD")) ? "<hidden>" : word));
                    // Order matters: PROTOCOL is tested before HOST, PORT and SERVER, so an entry
                    // whose text holds several of these keywords is handled by the first one that
                    // matches.
                    if (word.ToUpper().Contains("PROTOCOL"))
                    { protocol = word.Substring(word.IndexOf("=") + 1); }
                    else if (word.ToUpper().Contains("HOST"))
                    { host = word.Substring(word.IndexOf("=") + 1); }
                    else if (word.ToUpper().Contains("PORT"))
                    { port = word.Substring(word.IndexOf("=") + 1); }
                    else if (word.ToUpper().Contains("SERVICE_NAME"))
                    { instance_name = word.Substring(word.IndexOf("=") + 1); }
                    else if (word.ToUpper().Contains("SERVER"))
                    {
                        // Example: Server=tcp:db1,1433 gives port 1433, protocol tcp and host db1.
                        // Server=db1,1433 sets only the port; host stays NA until the check after
                        // the loop sets it to the whole server text, which is returned as
                        // db1_1433.
                        server = word.Substring(word.IndexOf("=") + 1);
                        int routerIndex;
                        string server_name = null;

                        if ((routerIndex = server.IndexOf(',')) > -1)
                        {
                            port = server.Substring(routerIndex + 1);
                            server_name = server.Substring(0, routerIndex);
                            if ((br = server_name.IndexOf(':')) > -1)
                            {
                                host = server_name.Substring(br + 1);
                                protocol = server_name.Substring(0, br);
                            }
                        }
                        else if ((routerIndex = server.IndexOf('\\')) > -1
                                    && routerIndex < server.Length - 1
                                    && server[routerIndex + 1] == '\\')
                        {
                            var substrErrorServer = server.Substring(routerIndex + 2, server.Length - routerIndex - 2);
                            if (substrErrorServer.Contains(@"\pipe\"))
                            {
                                var serverSegment = substrErrorServer.Split('\\');
                                if (string.CompareOrdinal(serverSegment[0], ".") == 0)
                                {
                                    host = Environment.MachineName;
                                }
                                else
                                {
                                    host = serverSegment[0];
                                }
                            }
                            else
                            {
                                server_name = server.Substring(0, routerIndex);

                                if ((br = server_name.IndexOf(':')) > -1)
                                {
                                    host = server_name.Substring(br + 1);
                                    protocol = server_name.Substring(0, br);
                                }
                                else if ((br = server_name.IndexOf('(')) > -1)
                                {
                                    host = server_name.Replace("(", "").Replace(")", "");
                                }
                                else
                                    host = server_name;
                            }
                        }
                        else if ((routerIndex = server.IndexOf('\\')) > -1)
                        {
                            server_name = server.Substring(0, routerIndex);
                            if ((br = server_name.IndexOf(':')) > -1)
                            {
                                host = server_name.Substring(br + 1);
                                protocol = server_name.Substring(0, br);
                            }
                            else
                                host = server_name;
                        }

                        // A host of "." names the local machine, so it is replaced by the machine
                        // name.
                        if (string.CompareOrdinal(host, ".") == 0)
                        {
                            host = Environment.MachineName;
                        }
                    }
                    else if (word.ToUpper().Contains("DATABASE") || word.ToUpper().Contains("DATA SOURCE") || word.ToUpper().Contains("INITIAL CATALOG"))
                    {
                        database = word.Substring(word.IndexOf("=") + 1);
                        if (word.ToUpper().Contains("DATA SOURCE"))
                        {
                            // Length is the distance from '=' to the first comma; it is not
                            // positive when there is no comma or the comma comes before '='.
                            int Length = word.IndexOf(",") - word.IndexOf("=") - 1;
                            if (Length > 0)
                            {
                                host = word.Substring(word.IndexOf("=") + 1, Length);
                                port = word.Substring(word.IndexOf(",") + 1);
                            }
                            else
                                host = word.Substring(word.IndexOf("=") + 1);
                        }
                        else if (word.ToUpper().Contains("INITIAL CATALOG"))
                        {
                            database = word.Substring(word.IndexOf("=") + 1);
                        }
                    }
                    else if (word.ToUpper().Contains("USER ID") || word.ToUpper().Contains("UID"))
                    { username = word.Substring(word.IndexOf("=") + 1); }

                }
                // If no entry set a host, the raw SERVER value is used, which is still NA when no
                // SERVER entry was seen.
                if (host == "NA")
                    host = server;
                // Field order: protocol, host, port, protocol version, database, pool min, pool
                // max, timeout, connection string, username, instance name; the five fields
                // between port and username other than database always stay NA. Example result:
                // tcp|db1|1433|NA|app|NA|NA|NA|NA|u|NA.
                backend_name = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10:D}", protocol, host, port, proto_version, database, pool_min_size, pool_max_size, timeout, connection_string, username, instance_name);
                ND_BE_NAME = backend_name;
                // ND_BE_NAME keeps any commas; only the returned copy has them replaced.
                return ND_BE_NAME.Replace(',', '_');
            }
            catch (Exception e)
            {
                Log(1, "Exception: " + e.Message);
                return "UnknownBackEnd";
            }
        }
        /// <summary>
        /// Builds the same eleven-field name from an Oracle-style descriptor string. It stores an
        /// escaped form in ND_BE_NAME and returns that form with commas turned into underscores. A
        /// null input stores and returns UnknownBackEnd.
        /// </summary>
        internal static string getBackendNameForOracle(string get_oracle_backendName)
        {
            string backend_name = "UnknownBackEnd";

            if (get_oracle_backendName == null)
            {
                ND_BE_NAME = backend_name;
                return ND_BE_NAME;
            }

            string host = "NA";
            string port = "NA";
            string protocol = "NA";
            string instance_name = "NA";
            string username = null;
            string database = "NA";
            string pool_min_size = "NA";
            string pool_max_size = "NA";
            string timeout = "NA";
            string connection_string = "NA";
            string proto_version = "NA";
            string[] description;
            string[] words = get_oracle_backendName.Split(';');


            foreach (string word in words)
            {
                // Splitting on ')' breaks a nested descriptor into pieces such as
                // (ADDRESS=(PROTOCOL=TCP, which is why protocol and service name take the text
                // after the last '=' while the other keys take the text after the first '='.
                description = word.Split(')');
                for (var count = 0; count < description.Length; count++)
                {
                    // Example: (PROTOCOL=TCP)(HOST=h)(PORT=1521) with (SERVICE_NAME=s) and User
                    // Id=u gives TCP|H|1521|NA|NA|NA|NA|NA|NA|u|s. The host is uppercased, and a
                    // piece that also contains DATA SOURCE is taken by the earlier PROTOCOL test.
                    if (description[count].ToUpper().Contains("PROTOCOL"))
                    { protocol = description[count].Substring(description[count].LastIndexOf("=") + 1); }
                    else if (description[count].ToUpper().Contains("HOST"))
                    { host = description[count].ToUpper().Substring(description[count].IndexOf("=") + 1); }
                    else if (description[count].ToUpper().Contains("PORT"))
                    { port = description[count].Substring(description[count].IndexOf("=") + 1); }
                    else if (description[count].ToUpper().Contains("SERVICE_NAME"))
                    { instance_name = description[count].Substring(description[count].LastIndexOf("=") + 1); }
                    else if (description[count].ToUpper().Contains("DATABASE") || description[count].ToUpper().Contains("DATA SOURCE"))
                    { database = description[count].Substring(description[count].IndexOf("=") + 1); }
                    else if (description[count].ToUpper().Contains("USER ID") || description[count].ToUpper().Contains("UID"))
                    { username = description[count].Substring(description[count].IndexOf("=") + 1); }
                }
            }
            // username starts as null, so with no USER ID or UID entry its field is empty rather
            // than NA.
            backend_name = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10:D}", protocol, host, port, proto_version, database, pool_min_size, pool_max_size, timeout, connection_string, username, instance_name);
            // Dots and underscores are escaped before the comma replacement, so every underscore
            // in the returned string comes from a comma.
            ND_BE_NAME = backend_name.Replace(".", "&#46;").Replace("_", "&#95;");
            return ND_BE_NAME.Replace(',', '_');
        }



        /// <summary>
        /// Builds a pipe-delimited name from host and port data found after the first comma of an
        /// MQ connection description. A null input stores and returns the literal
        /// connection_string.
        /// </summary>
        internal static string getConnectionStringForMQ(string get_connection_string)
        {
            string backend_name = "connection_string";

            if (get_connection_string == null)
            {
                ND_BE_NAME = backend_name;
                return ND_BE_NAME;
            }
            string bootstrap_port = "NA";
            string port = "NA";
            string bootstrap_host = "NA";
            string host = "NA";
            string topic = "NA";
            string instance_name = "NA";
            string username = "NA";
            string queue_name = "NA";
            string database = "NA";
            string timeout = "NA";
            string proto_version = "NA";


            // Takes the second comma-separated piece and splits it on colons, needing at least
            // three parts. Example: q,host1:9092/:9093) gives bootstrap host host1, bootstrap port
            // 9092 and port 9093, since Trim strips '/' and ')' only from the ends.
            string[] words = get_connection_string.Split(',')[1].Split(':');
            bootstrap_host = words[0];
            string first_bracket = words[1];
            string second_bracket = words[2];
            char[] trimer = new char[] { '/', ')' };
            bootstrap_port = first_bracket.Trim(trimer);
            port = second_bracket.Trim(trimer);

            // Output order is bootstrap host, bootstrap port, port, then eight NA fields.
            backend_name = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10:D}", bootstrap_host, bootstrap_port, port, proto_version, instance_name, username, queue_name, database, timeout, topic, host);
            ND_BE_NAME = backend_name;
            return ND_BE_NAME.Replace(',', '_');
        }
        /// <summary>
        /// Lists an OracleCommand's parameters as lines of name: value using reflection only, so no
        /// compile-time reference to the provider is needed. It returns null for a null or other
        /// command type, for an unexpected Parameters property type, or on any exception.
        /// </summary>
        public static string GetParameterValueForOracle(object obj0)
        {
            try
            {
                if (obj0 == null)
                {
                    return null;
                }

                Type type = obj0.GetType();

                // Only the simple type name is compared; the property type check below narrows the
                // match.
                if (type.Name != "OracleCommand")
                {
                    return null;
                }

                // First throws when no public property is named Parameters; the catch then logs it
                // and returns null.
                PropertyInfo pi = type.GetProperties().First((PropertyInfo p) => p.Name == "Parameters");

                if (pi == null)
                {
                    return null;
                }

                // When the first Parameters property is not the expected collection type, the last
                // property of that name is tried before giving up.
                if (pi.PropertyType.ToString() != "Oracle.ManagedDataAccess.Client.OracleParameterCollection")
                {
                    pi = type.GetProperties().Last((PropertyInfo p) => p.Name == "Parameters");
                    if (pi.PropertyType.ToString() != "Oracle.ManagedDataAccess.Client.OracleParameterCollection")
                    {
                        return null;
                    }
                }

                var parameters = (ICollection)pi.GetValue(obj0);

                StringBuilder sb = new StringBuilder();
                string value = null;

                // Each element with both ParameterName and Value becomes one line, and a null
                // value prints as NULL: parameters @id = 5 and @n = null give "@id: 5", a newline,
                // then "@n: NULL". Elements missing either property are skipped.
                foreach (var element in parameters)
                {
                    Type argType = element.GetType();
                    PropertyInfo pi1 = argType.GetProperty("ParameterName");
                    PropertyInfo pi2 = argType.GetProperty("Value");
                    if (pi1 != null && pi2 != null)
                    {
                        string paramName = (string)pi1.GetValue(element);
                        object paramValue = pi2.GetValue(element);

                        if (paramValue == null)
                        {
                            paramValue = "NULL";
                        }
                        else
                        {
                            paramValue = paramValue.ToString();
                        }

                        value = string.Format("{0}: {1}", paramName, paramValue);
                        if (sb.Length > 0)
                            sb.AppendFormat("\n{0}", value);
                        else
                            sb.AppendFormat("{0}", value);
                    }
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                // The line number comes from the frame where the exception was thrown, or 0
                // without symbols.
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();

                Log(0, "Exception Occurred: for thread id: ["
                             + Thread.CurrentThread.ManagedThreadId + "] Exception: ["
                             + e.Message + "---line no=" + line);
                return null;
            }
        }

        /// <summary>
        /// Same listing as GetParameterValueForOracle for a type named NpgsqlCommand, but with no
        /// property-type check, so the first property named Parameters is always used.
        /// </summary>
        public static string GetParameterValueForPGSql(object obj0)
        {
            try
            {
                if (obj0 == null)
                {
                    return null;
                }

                Type type = obj0.GetType();

                if (type.Name != "NpgsqlCommand")
                {
                    return null;
                }

                PropertyInfo pi = type.GetProperties().First((PropertyInfo p) => p.Name == "Parameters");

                if (pi == null)
                {
                    return null;
                }

                var parameters = (ICollection)pi.GetValue(obj0, null);

                StringBuilder sb = new StringBuilder();
                string value = null;

                foreach (var element in parameters)
                {
                    Type argType = element.GetType();
                    PropertyInfo pi1 = argType.GetProperty("ParameterName");
                    PropertyInfo pi2 = argType.GetProperty("Value");
                    if (pi1 != null && pi2 != null)
                    {
                        string paramName = (string)pi1.GetValue(element, null);
                        object paramValue = pi2.GetValue(element, null);

                        if (paramValue == null)
                        {
                            paramValue = "NULL";
                        }
                        else
                        {
                            paramValue = paramValue.ToString();
                        }

                        value = string.Format("{0}: {1}", paramName, paramValue);
                        if (sb.Length > 0)
                            sb.AppendFormat("\n{0}", value);
                        else
                            sb.AppendFormat("{0}", value);
                    }
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();

                Log(0, "Exception Occurred: for thread id: ["
                             + Thread.CurrentThread.ManagedThreadId + "] Exception: ["
                             + e.Message + "---line no=" + line);
                return null;
            }
        }

        /// <summary>
        /// Same listing for a type named SqlCommand, except that the expected Parameters property
        /// type name is given by the caller in str, so one method serves whichever parameter
        /// collection type the caller names.
        /// </summary>
        public static string GetParameterValueForSql(object obj0, string str)
        {
            try
            {
                if (obj0 == null)
                {
                    return null;
                }

                Type type = obj0.GetType();

                if (type.Name != "SqlCommand")
                {
                    return null;
                }

                PropertyInfo pi = type.GetProperties().First((PropertyInfo p) => p.Name == "Parameters");

                if (pi == null)
                {
                    return null;
                }

                if (pi.PropertyType.ToString() != str)
                {
                    pi = type.GetProperties().Last((PropertyInfo p) => p.Name == "Parameters");
                    if (pi.PropertyType.ToString() != str)
                    {
                        return null;
                    }
                }

                var parameters = (ICollection)pi.GetValue(obj0);

                StringBuilder sb = new StringBuilder();
                string value = null;
                foreach (var element in parameters)
                {
                    Type argType = element.GetType();
                    PropertyInfo pi1 = argType.GetProperty("ParameterName");
                    PropertyInfo pi2 = argType.GetProperty("Value");
                    if (pi1 != null && pi2 != null)
                    {
                        string paramName = (string)pi1.GetValue(element);
                        object paramValue = pi2.GetValue(element);

                        if (paramValue == null)
                        {
                            paramValue = "NULL";
                        }
                        else
                        {
                            paramValue = paramValue.ToString();
                        }

                        value = string.Format("{0}: {1}", paramName, paramValue);
                        if (sb.Length > 0)
                            sb.AppendFormat("\n{0}", value);
                        else
                            sb.AppendFormat("{0}", value);
                    }
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                var st = new StackTrace(e, true);
                var frame = st.GetFrame(0);
                var line = frame.GetFileLineNumber();

                Log(0, "Exception Occurred: for thread id: ["
                             + Thread.CurrentThread.ManagedThreadId + "] Exception: ["
                             + e.Message + "---line no=" + line);
                return null;
            }
        }
        /// <summary>
        /// Returns null unless native code reports the feature as enabled with exactly 1. Otherwise
        /// it reads the ConnectionString property of args0 by reflection and picks a parser by
        /// flag: 13 for MQ, 28 for Oracle, and the SQL parser for every other value. Any exception
        /// is logged and yields null.
        /// </summary>
        public static string getDBBackendNameGlobal(ref object args0, int flag)
        {
            try
            {
                //access enable db busines name value using helper API from native as done for other APIs
                int enableDBBackendName = NativeMethods.enableDBBackendName_Bidge();
                if (enableDBBackendName != 1)
                    return null;

                Type outTypeExecute = args0.GetType();
                if (outTypeExecute == null)
                {
                    return null;
                }

                String connectionString = null;
                // connectionString stays null when args0 has no ConnectionString property, which
                // makes the SQL and Oracle parsers return UnknownBackEnd.
                PropertyInfo connectionStringPropertyInfo = outTypeExecute.GetProperty("ConnectionString");
                if (connectionStringPropertyInfo != null)
                {
                    connectionString = (String)connectionStringPropertyInfo.GetValue(args0, null);
                }

                string be_name = null;
                switch (flag)//for SQL server
                {
                    case 13://MQ
                        // The MQ case parses args0.ToString(), not the connection string read
                        // above.
                        be_name = ILRewriteProfilerHelper.NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                        break;
                    case 28://Oracle
                        be_name = ILRewriteProfilerHelper.NativeHelperBase.getBackendNameForOracle(connectionString);
                        break;
                    default:
                        be_name = ILRewriteProfilerHelper.NativeHelperBase.getBackendNameForSql(connectionString);
                        break;
                }

                // The computed name is logged at level 1 on every call that reaches this point.
                Log(1, "Exception Occurred: For method:" + be_name);

                return be_name;
            }
            catch (Exception e)
            {
                Log(0, "Exception Occurred: For method:" + e.Message);

                return null;
            }
        }
        /// <summary>
        /// Appends a string fetched from native code for the current thread-local data to s1, or
        /// returns null when the bridge returns a zero pointer.
        /// </summary>
        [SecuritySafeCritical]
        public static string getTopoFP(string s1, Int32 check)
        {
            IntPtr ptr;
            ptr = IntPtr.Zero;
            IntPtr NDNFptr = NativeMethods.NDNF_Bridge(HelperThreadLocal.getTlsData());
            string NDNF_FP = "";
            if (NDNFptr == IntPtr.Zero)
            {
                Log(1, "getTopoFP NDNF_Bridge returned NDNF_FP as zero");
                return null;
            }
            NDNF_FP = Marshal.PtrToStringAnsi(NDNFptr);
            // The native buffer is copied into a managed string before it is freed, so NDNFptr
            // must not be read after this call.
            ILRewriteProfilerHelper.NativeMethods.freePtr_Bridge(NDNFptr);
            // A nonzero check adds a trailing newline: s1 abc and native text X give abcX followed
            // by a newline.
            if (check != 0)
                return s1 + NDNF_FP + "\n";
            else
                return s1 + NDNF_FP;
        }

        /// <summary>
        /// Static rather than per-thread: each NativeCallForMethods or NativeCallTransactionEnd
        /// call overwrites it with the latest native result, so all threads share one value.
        /// </summary>
        public static string strspan = null;
        /// <summary>
        /// Forwards every argument, plus the managed thread id, to the native bridge and keeps the
        /// returned ANSI string in strspan. inandout is passed by reference so native code can set
        /// it; a nonzero value after the call is logged and raised as an Exception with message
        /// 503, which propagates to the caller.
        /// </summary>
        [SecuritySafeCritical]
        public static void NativeCallForMethods(ref IntPtr tlsData, UInt64 finfoPtr, int type, string url,
            int statuscode, long methodWallTime, int isCallOutDone, string RequestNotificationPhase, string DBQueryParam,
            long methodStartTime, string backendname, ref int inandout, int callout = 0, int hashCode = 0)
        {
            strspan = Marshal.PtrToStringAnsi(NativeMethods.SendToNDC_Bridge(tlsData, finfoPtr, type, url,
            statuscode, methodWallTime, (ulong)Thread.CurrentThread.ManagedThreadId, isCallOutDone,
            RequestNotificationPhase, DBQueryParam, methodStartTime, backendname, ref inandout, callout, hashCode));

            if (inandout != 0)
            {
                Log(0, "throw new Exception(503)");
                throw new Exception("503");
            }
        }
        /// <summary>
        /// Reports the end of a transaction to native code and keeps the returned string in
        /// strspan.
        /// </summary>
        public static void NativeCallTransactionEnd(ref IntPtr tlsData, UInt64 finfoPtr, int statuscode, long methodWallTime)
        {
            strspan = Marshal.PtrToStringAnsi(NativeMethods.endFP_Bridge(tlsData, finfoPtr, statuscode, methodWallTime));
        }

        /// <summary>
        /// Reports the exit as type 1, with dur as wall time and starttime as start, then lowers
        /// the helper depth. If the report throws, the depth is not lowered.
        /// </summary>
        public static void handleMoveNextExit(ref IntPtr tlsData, UInt64 finfoPtr, long starttime, long dur)
        {
            int inOutVar = 0;
            ILRewriteProfilerHelper.NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "",
                                    -1, dur, 0, null, null, starttime, null, ref inOutVar, 0, 0);
            HelperThreadLocal.reduceHelperDepth();
        }

        /// <summary>
        /// The depth is checked before it is raised, so tlsData is handed to native code only at an
        /// outermost entry, when depth is zero or below. The entry is reported as type 0, with
        /// startTime as both wall time and start time, and depth is raised only afterwards, so an
        /// exception from the report leaves depth unchanged.
        /// </summary>
        public static void handleMoveNextEntry(string methodName, ref IntPtr tlsData, UInt64 finfoPtr, Int64 startTime)
        {
            if (HelperThreadLocal.getHelperDepth() <= 0)
            {
                NativeMethods.setTlsData_Bridge(tlsData);
            }

            int inOutVar = 0;
            ILRewriteProfilerHelper.NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "",
                                    -1, startTime, 0, null, null, startTime, null, ref inOutVar, 0, 0);

            HelperThreadLocal.incrementHelperDepth(methodName);
        }

        /// <summary>
        /// Captures the current thread's managed stack, including this method's own frame, and logs
        /// it at level 1 only when native code reports that it accepted the data.
        /// </summary>
        public static void SendStackTrace()
        {
            string stackTrace = System.Environment.StackTrace;

            if (NativeMethods.SendStackTraceData(stackTrace))
            {
                Log(1, "StackTrace dumped:\n" + stackTrace);
            }
        }


    }

}
