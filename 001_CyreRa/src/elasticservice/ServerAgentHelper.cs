/*
 * Resolves agent configuration keywords from several sources and turns them into controller
 * connection settings. updateAgentKeywords drives the whole process. It reloads cmon.env when its
 * timestamp is newer, then resolves every keyword listed in the default map through
 * getKeywordValue. The lookup order is user environment, process environment, file values, GCP
 * metadata and finally the defaults. Only when the resolved set differs from the previous snapshot
 * does it rebuild controllerAddressMap, the protocol list, the security flag and several static
 * settings. The getters read the resolved map afterwards, so most of them need at least one update
 * to have run first; the indexer-based ones throw if their key is absent.
 */
namespace CyreRa{
    using System;
   using System.Text;
using System.Threading;

using System.Collections.Concurrent;
using System.Collections.Generic;

using CyreRa.common;
using CyreRa.tags;
using CyreRa.constants;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
    /// <summary>
    /// Inherits the keyword constants that serve as keys in every keyword map below.
    /// </summary>
    public class ServerAgentHelper : AgentKeywordConstants
    {
        /// <summary>
        /// Passed as the source tag to every CmonLogger call in this class.
        /// </summary>
        public string  className = "ServerAgentHelper";
        
        private CmonConfig cmonConfig = null;
       
        private CmonUtils cmonUtils = null;
        /// <summary>
        /// Compared against the file's current timestamp in isCmonEnvModified. It starts at zero
        /// and is written only by getLastModifiedCmonEnvFile, so until that runs any converted
        /// timestamp above zero counts as modified.
        /// </summary>
        private long lastModifiedCmonEnvFile = 0;
        private string  cmonVersion = "";
        /// <summary>
        /// Keyed by "host:port" strings. It is cleared and refilled whenever updateAgentKeywords
        /// sees changed keywords, and the same keys are used to look up entries in the caller's
        /// serverAgentMap.
        /// </summary>
        public ConcurrentDictionary<string, NDCServerInfo> controllerAddressMap = new ConcurrentDictionary<string, NDCServerInfo>();
        /// <summary>
        /// Used with string.Format, so a date renders as two-digit month/day/year followed by
        /// 24-hour time.
        /// </summary>
        private String simpleDateFormat = "{0:MM/dd/yy HH:mm:ss}";
       
        /////Protocol Feature
        private List<String> protocolList = new List<string>();
        /// <summary>
        /// Holds the current connection type, not a fixed default. setConnectionType overwrites it
        /// with the SaaS protocol or with the first valid NDC_COMM_PROTOCOL entry.
        /// </summary>
        private string DEFAULT_PROTOCOL = "WSS";
        /// <summary>
        /// Protocol/port pairs parsed from NDC_COMM_PROTOCOL. It is emptied at the start of each
        /// rebuild and left empty in SaaS mode.
        /// </summary>
        private List<ConnectionProtocolDTO> commProtocolList = new List<ConnectionProtocolDTO>();
        /// <summary>
        /// Static, so one value is shared by every instance. updateAgentKeywords overwrites it
        /// whenever CERTIFICATE_MODE resolves to a value.
        /// </summary>
        public static int untrustedCertificateMode = 1;
        ///GC//////
        private const int HOUR_TO_MIN = 60;
        /// <summary>
        /// Milliseconds per minute. Combined with HOUR_TO_MIN it converts hours to milliseconds,
        /// for example 2 * 60 * 60000 = 7,200,000.
        /// </summary>
        private const int MINUTE = 60000;
        /// <summary>
        /// A GC interval in milliseconds. It stays 0 unless GC_TIMESTAMP_HOURS yields a positive
        /// product.
        /// </summary>
        private long gcTimeStamp = 0;

        /// <summary>
        /// Static, so all instances share one processor for both tags and attributes.
        /// </summary>
        private static TagProcessor tagProcessor = new TagProcessor();

        /// <summary>
        /// Key/value pairs read from cmon.env. This is the third source consulted by
        /// getKeywordValue.
        /// </summary>
        private Dictionary<string, string> cmonEnvFileKeywordMap = new Dictionary<string, string>();

        /// <summary>
        /// The resolved keywords. A key whose value resolves to null or empty is removed, so
        /// ContainsKey here means a non-blank value was found.
        /// </summary>
        private Dictionary<string, string> agentKeywordMap = new Dictionary<string, string>();

        /// <summary>
        /// Copy of agentKeywordMap from the last pass that changed it. The next pass compares
        /// against it to decide whether anything needs rebuilding.
        /// </summary>
        private Dictionary<string, string> prevAgentKeywordMap = new Dictionary<string, string>();

        /// <summary>
        /// The keys of this map define exactly which keywords are resolved on each update. A null
        /// default means the keyword stays absent unless another source supplies it.
        /// </summary>
        private Dictionary<string, string> agentKeywordDefaultMap = new Dictionary<string, string>();

        /// <summary>
        /// Metadata URLs, consulted only for the four keywords added in createKeywordsMap.
        /// </summary>
        private Dictionary<string, string> keywordGCPURLMap = new Dictionary<string, string>();

        /// <summary>
        /// Starts as WSS and is changed only to WS or TCP by SAAS_URL parsing; nothing in this
        /// class sets it back to WSS.
        /// </summary>
        private string DEFAULT_SAAS_PROTOCOL = "WSS";

        /// <summary>
        /// Stays "NA" until setAuthToken is called.
        /// </summary>
        private string authToken = "NA";

        private string protoVersion = "1";

        /// <summary>
        /// Written from several places: getSaasProtocol, SAAS_URL parsing and the per-controller
        /// step 8.c. Whichever runs last decides the value.
        /// </summary>
        private bool isSecuredConn = false;

        private String resolvedTag = "";

        private String resolvedAttr = "";

        /// <summary>
        /// Shared failure budget for GCP lookups: 4 URLs * 3 = 12 failed fetches in total, across
        /// all keywords.
        /// </summary>
        private int gcpUrlMaxRetryCount = 0;

        /// <summary>
        /// Counts failed GCP fetches across all keywords. Any successful fetch resets it to zero.
        /// </summary>
        private int gcpUrlRetryCount = 0;

        /// <summary>
        /// Fills the default and GCP maps straight away, which includes a DNS lookup for the SERVER
        /// default. agentKeywordMap stays empty until updateAgentKeywords runs.
        /// </summary>
        public ServerAgentHelper(CmonConfig cmonConfig, CmonUtils cmonUtils)
        {
            this.cmonConfig = cmonConfig;
            this.cmonUtils = cmonUtils;
            createKeywordsMap();
        }
        /// <summary>
        /// Called once from the constructor. Dictionary.Add throws on a duplicate key, so every
        /// keyword constant used here must be distinct.
        /// </summary>
        private void createKeywordsMap()
        {
            agentKeywordDefaultMap.Add(CONTROLLER, null);
            agentKeywordDefaultMap.Add(TIER, "Default");
            // Resolved by DNS once, at construction. If the lookup fails getHostName returns "",
            // which getKeywordValue treats as blank, so SERVER is then removed unless another
            // source sets it.
            agentKeywordDefaultMap.Add(SERVER, getHostName("HOST"));
            agentKeywordDefaultMap.Add(BACKUP_NDC_HOST, null);
            agentKeywordDefaultMap.Add(BACKUP_NDC_PORT, "7892");
            agentKeywordDefaultMap.Add(NDC_COMM_PROTOCOL, "WSS");
            agentKeywordDefaultMap.Add(INSTANCE, "CMON");
            agentKeywordDefaultMap.Add(ENVIRONMENT, null);
            agentKeywordDefaultMap.Add(ND_ENDPOINT_PREFIX, null);
            agentKeywordDefaultMap.Add(APP_NAME, null);
            agentKeywordDefaultMap.Add(ATTRIBUTES, null);
            agentKeywordDefaultMap.Add(TAGS, null);
            // Milliseconds, read by getNdcAckTimeout.
            agentKeywordDefaultMap.Add(NDC_ACK_TIMEOUT, "10000");//10 Sec.
            // Seconds, unlike its neighbours; getConnectionRetryInterval multiplies by 1000, so 60
            // becomes 60000 ms.
            agentKeywordDefaultMap.Add(NDC_CONNECTION_RETRY_INTERVAL, "60");
            agentKeywordDefaultMap.Add(NDC_DATA_SAMPLE_INTERVAL, "1000");
            agentKeywordDefaultMap.Add(AUTO_UPGRADE_MAXCON_RETRY, "5");
            agentKeywordDefaultMap.Add(AUTO_UPGRADE_TIMEOUT, "60000");
            agentKeywordDefaultMap.Add(MAX_RESPONSE_TIMEOUT, "300000");
            agentKeywordDefaultMap.Add(NDC_DATA_HB_INTERVAL, "300000");
            agentKeywordDefaultMap.Add(NDC_GET_CONFIG_INTERVAL, "10000");
            agentKeywordDefaultMap.Add(SAAS_URL, "app.saas.example");
            agentKeywordDefaultMap.Add(PROJECT_KEY, null);
            agentKeywordDefaultMap.Add(DEBUG_LEVEL, "0");
            agentKeywordDefaultMap.Add(CERTIFICATE_MODE, null);
            // With "0" hours the product is 0, so gcTimeStamp is not changed.
            agentKeywordDefaultMap.Add(GC_TIMESTAMP_HOURS, "0");
            // Applied without scaling, whereas SERVER_SESSION_TIMEOUT is multiplied by 1000 before
            // being stored.
            agentKeywordDefaultMap.Add(MAX_SERVER_SESSION_TIMEOUT, "20");
            agentKeywordDefaultMap.Add(SERVER_SESSION_TIMEOUT, null);
            agentKeywordDefaultMap.Add(MAX_WORKING_SET_MB, "0");
            agentKeywordDefaultMap.Add(SERVER_IP, null);

            // Compute Engine metadata server attributes, fetched over plain HTTP by
            // sendGCPRequestToServer.
            keywordGCPURLMap.Add(CONTROLLER, "http://metadata.google.internal/computeMetadata/v1/instance/attributes/qualatra_ndc_ip");
            keywordGCPURLMap.Add(TIER, "http://metadata.google.internal/computeMetadata/v1/instance/attributes/qualatra_tier");
            keywordGCPURLMap.Add(BACKUP_NDC_HOST, "http://metadata.google.internal/computeMetadata/v1/instance/attributes/qualatra_ndc_backup_ip");
            keywordGCPURLMap.Add(BACKUP_NDC_PORT, "http://metadata.google.internal/computeMetadata/v1/instance/attributes/qualatra_ndc_backup_port");

            // Four URLs allow three failed attempts each, so the budget is 12.
            gcpUrlMaxRetryCount = keywordGCPURLMap.Count * 3;
        }

        public String getResolvedTag()
        {
            return resolvedTag;
        }

        public String getResolvedAttr()
        {
            return resolvedAttr;
        }
        /// <summary>
        /// Returns null when the keyword did not resolve to a non-blank value.
        /// </summary>
        public string getNDEndpointPrefix()
        {
            if (agentKeywordMap.ContainsKey(ND_ENDPOINT_PREFIX))
                return agentKeywordMap[ND_ENDPOINT_PREFIX];
            else
                return null;
        }
        public string getAppName()
        {
            if (agentKeywordMap.ContainsKey(APP_NAME))
                return agentKeywordMap[APP_NAME];
            else
                return null;
        }

        public String getSaasProtocol()
        {
            if ("WSS".Equals(DEFAULT_SAAS_PROTOCOL, StringComparison.OrdinalIgnoreCase))
            {
                setSecuredConn(true);
            }else{
                setSecuredConn(false);
            }
            return DEFAULT_SAAS_PROTOCOL;
        }

        public String getProjectKey()
        {
            if (agentKeywordMap.ContainsKey(PROJECT_KEY))
                return agentKeywordMap[PROJECT_KEY];
            else
                return null;
        }

        public String getAuthToken()
        {
            return authToken;
        }

        public void setAuthToken(String authToken)
        {
            this.authToken = authToken;
        }

        public String getProtoVersion()
        {
            return protoVersion;
        }

        public void setProtoVersion(String protoVersion)
        {
            this.protoVersion = protoVersion;
        }

        public bool IsSecuredConn()
        {
            return isSecuredConn;
        }

        public void setSecuredConn(bool isSecuredConn)
        {
            this.isSecuredConn = isSecuredConn;
        }


        ////Protocol

        public List<string> getProtocolList()
        {
            return protocolList;
        }
        /// <summary>
        /// Throws KeyNotFoundException if the key is absent, and FormatException if an override is
        /// not numeric. The non-blank default keeps the key present after an update.
        /// </summary>
        public long getMaxResponseTimeOut()
        {
            return (long.Parse(agentKeywordMap[MAX_RESPONSE_TIMEOUT]));
        }

        public String getConnectionType()
        {
            return DEFAULT_PROTOCOL;
        }

        public void setConnectionType(String connectionType)
        {
            this.DEFAULT_PROTOCOL = connectionType;
        }

        public List<ConnectionProtocolDTO> getConnectionDTOList()
        {
            return commProtocolList;
        }

        /// <summary>
        /// Produces "type:port," for each entry, including a trailing comma. For example
        /// (WSS,"443") and (TCP,"NA") give "WSS:443,TCP:NA,", and an empty list gives "".
        /// </summary>
        public String getConnectionDTOListElements(List<ConnectionProtocolDTO> dtoList)
        {
            StringBuilder dtoListBuilder = new StringBuilder();
            foreach (ConnectionProtocolDTO dtoElement in dtoList)
            {
                dtoListBuilder.Append(dtoElement.getConnectionType())
                              .Append(":")
                              .Append(dtoElement.getPort())
                              .Append(",");
            }
            return dtoListBuilder.ToString();
        }

        /// <summary>
        /// The keyword holds seconds: 60 * 1000 = 60000.
        /// </summary>
        public long getConnectionRetryInterval()
        {
            // Int milliseconds
            return (long.Parse(agentKeywordMap[NDC_CONNECTION_RETRY_INTERVAL]) * 1000);
        }

        public long getDataSampleInterval()
        {
            // Int milliseconds
            return (long.Parse(agentKeywordMap[NDC_DATA_SAMPLE_INTERVAL]));
        }

        public long getDataConnHBInterval()
        {
            // Int milliseconds
            return (long.Parse(agentKeywordMap[NDC_DATA_HB_INTERVAL]));
        }

        //nd timeout
public virtual int getMaxResponseTimeout()
        {
            return int.Parse(agentKeywordMap[MAX_RESPONSE_TIMEOUT]);
        }

        public virtual String getServerName()
        {
            return agentKeywordMap[SERVER];
        }
        /// <summary>
        /// Remove then Add works whether or not the key exists. The value lasts only until the next
        /// updateAgentKeywords call, which rewrites every default key.
        /// </summary>
        public virtual void setServerName(String serverName)
        {
            agentKeywordMap.Remove(SERVER);
            agentKeywordMap.Add(SERVER, serverName);
        }

        public virtual String getInstanceName()
        {
            // Falls back to "CMON" when INSTANCE resolved to blank and was removed.
            return agentKeywordMap.ContainsKey(INSTANCE) ? agentKeywordMap[INSTANCE] : "CMON";
        }
        public virtual void setInstanceName(String instanceName)
        {
            agentKeywordMap.Remove(INSTANCE);
            agentKeywordMap.Add(INSTANCE, instanceName);
        }

        public virtual String getCmonEnvFilePath()
        {
            // No separator is inserted after the work path. A work path of "/opt/cmon/" gives
            // "/opt/cmon/sys/cmon.env", so the result is only well formed when getCmonWorkPath
            // ends with a separator.
            return (cmonConfig.getCmonWorkPath() + "sys" + Path.DirectorySeparatorChar + "cmon.env");
        }

        public virtual bool isCmonEnvFileExist()
        {
            String fileLocation = getCmonEnvFilePath();
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(className, "isCmonEnvFileExist", "Method called. File Path = " + fileLocation);
            }
            if (!File.Exists(fileLocation))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// A zero timestamp returns "NA". Any other value is added as a millisecond offset to the
        /// current local time, so 60000 formats the time one minute from now. On an exception it
        /// returns "NA" after logging.
        /// </summary>
        public string getDateAsString(long timestamp)
        {
            String dateStr = "NA";

            try
            {
                if (timestamp == 0)
                {
                    return dateStr;
                }

                DateTime dt = DateTime.Now;
                dt = dt.AddMilliseconds(timestamp);

                dateStr = string.Format(simpleDateFormat,dt);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "getDateAsString",
                    "Caught exception in converting timestamp (" + timestamp + ") into date string", e);
            }

            return dateStr;
        }
        /// <summary>
        /// This is the only writer of lastModifiedCmonEnvFile. When the file is missing it returns
        /// the last stored value unchanged.
        /// </summary>
        public long getLastModifiedCmonEnvFile()
        {
            if (new FileInfo(getCmonEnvFilePath()).Exists)
                lastModifiedCmonEnvFile = CmonUtils.getModifyFile(File.GetLastWriteTime(getCmonEnvFilePath()));

            return lastModifiedCmonEnvFile;
        }

        /// <summary>
        /// The lock serializes this check with other code locking this instance. It compares
        /// timestamps without storing the new one, so it keeps returning true until
        /// getLastModifiedCmonEnvFile records the newer time. File.GetLastWriteTime returns a fixed
        /// placeholder time instead of throwing when the file is missing.
        /// </summary>
        public virtual bool isCmonEnvModified()
        {
            lock (this)
            {
                bool fileModified = false;
                long fileModifiedTimeStamp = CmonUtils.getModifyFile(File.GetLastWriteTime(getCmonEnvFilePath()));
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "isCmonEnvModified", "Current Modified TimeStamp = " + fileModifiedTimeStamp + ", Last Modified TimeStamp = " + lastModifiedCmonEnvFile);
                }

                if (fileModifiedTimeStamp > lastModifiedCmonEnvFile)
                {
                    fileModified = true;
                }

                CmonLogger.infoLog(className, "isCmonEnvModified", "Modified Status = " + fileModified);

                return fileModified;
            }
        }

        /// <summary>
        /// Each stage runs only while the value is still null or "". For example, TIER with no
        /// environment variable, no file entry and an empty metadata reply ends at "Default". Once
        /// 12 GCP fetches have failed the counter can no longer reset, so GCP is skipped for the
        /// rest of the instance's life. On an exception it returns whatever value had been reached
        /// so far.
        /// </summary>
        private string getKeywordValue(string key)
        {
            string value = "";

            try
            {
                ////1- Check Environment
                value = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.User);
                if (value == null || "".Equals(value))
                {
                    value = Environment.GetEnvironmentVariable(key);
                }

                ////2- Check cmon.env file
                if (value == null || "".Equals(value))
                {
                    // TryGetValue sets value to null on a miss, so the later checks still see it
                    // as unresolved.
                    cmonEnvFileKeywordMap.TryGetValue(key, out value);
                }
                //3- AutoScaling for GCP VMs
                if (value == null || "".Equals(value))
                {
                    if (keywordGCPURLMap.ContainsKey(key) && gcpUrlRetryCount < gcpUrlMaxRetryCount)
                    {
                        // A null or empty reply counts as a failure, and a non-empty one resets
                        // the shared counter.
                        value = sendGCPRequestToServer(keywordGCPURLMap[key]);

                        if (value == null || "".Equals(value))
                        {
                            gcpUrlRetryCount++;
                            CmonLogger.infoLog(className, "getKeywordValue", "GCP Url retry Count (" + gcpUrlRetryCount + ") Max retry (" + gcpUrlMaxRetryCount + ") for keyword = " + key);
                        }
                        else
                        {
                            gcpUrlRetryCount = 0;
                        }
                    }
                }

                //4- If not found, get value from DefaultMap
                if (value == null || "".Equals(value))
                {
                    // Keys with a null default come back null here and are removed from
                    // agentKeywordMap by the caller.
                    agentKeywordDefaultMap.TryGetValue(key, out value);
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getKeywordValue", "Error in keyword value - " + e.Message);
            }

            return value;
        }

        /// <summary>
        /// Makes up to two attempts with a fresh WebClient each time. It returns null when both
        /// fail, and only the second failure is logged.
        /// </summary>
        private string sendGCPRequestToServer(string strUrl)
        {
            string responseMessage = null;
            WebClient client = null;
            try
            {
                client = new WebClient();

                responseMessage = client.DownloadString(strUrl);
            }
            catch (Exception)
            {
                try
                {
                    client = new WebClient();

                    responseMessage = client.DownloadString(strUrl);
                }
                catch (Exception ex2)
                {
                    CmonLogger.errorLog(className, "sendGCPRequestToServer", "Error in getting Response - " + ex2.Message);
                }
            }

            return responseMessage;
        }

        /// <summary>
        /// Inserts or overwrites every source entry. Destination keys that are missing from the
        /// source are left in place, which is why the caller clears the destination first.
        /// </summary>
        public void AddAll(Dictionary<string, string> source, Dictionary<string, string> destination)
        {
            string value;
            foreach (String key in source.Keys)
            {
                if (!destination.TryGetValue(key, out value))
                {
                    destination.Add(key, source[key]);
                }
                else
                {
                    destination[key] = source[key];
                }

            }
        }

        /// <summary>
        /// Returns false only when the freshly resolved keywords equal the previous snapshot, in
        /// which case nothing else is rebuilt. Otherwise it returns true, even if an exception cut
        /// the rebuild short. serverAgentMap must use the same "host:port" keys as
        /// controllerAddressMap so that existing agents receive updated backup lists.
        /// </summary>
        public bool updateAgentKeywords(Dictionary<String, ServerAgent> serverAgentMap)
        {
            String value;
            try
            {
            // Here we'll check if cmon.env file exists or not. But even if it exists, it is also
            // possible that cmon.env file does not have the keyword. In that case, we may need to
            // get the values from the system variables.
            if (isCmonEnvFileExist())
            {
                // The file is re-read only when its timestamp is newer than the stored one;
                // otherwise the map from the previous read is kept.
                if (isCmonEnvModified())
                {
                    // Remove all the keys from the map
                    cmonEnvFileKeywordMap.Clear();

                    // Open the file and read all the keyword variables into a map
                    FileStream fs = new FileStream(getCmonEnvFilePath(), FileMode.Open, FileAccess.Read);

                    StreamReader br = new StreamReader(fs);
                    string text;
                    while ((text = br.ReadLine()) != null)
                    {
                        // Blank lines and lines beginning with '#' are skipped. The comment test
                        // runs on the untrimmed text, so an indented "#" line is parsed like any
                        // other line.
                        if (!text.StartsWith("#") && text.Trim().Length != 0)
                        {
                            var arrElement = text.Split(new Char[] { '=' }, 2);

                            CmonLogger.infoLog(className, "updateAgentKeywords", "arrElement = " + arrElement.Length + "| arrElement[0].Trim() = " + arrElement[0].Trim());
                            // Split is guaranteed to create at least 1 string. Check if we got 2. If not,
                            // ignore the line.
                            if (arrElement.Length > 1)
                            {
                                String key = arrElement[0].Trim();
                                String val = arrElement[1].Trim();
                                // A key that repeats in the file takes the value from its last
                                // line.
                                if (!cmonEnvFileKeywordMap.TryGetValue(key, out value))
                                {
                                    cmonEnvFileKeywordMap.Add(key, val);
                                }
                                else
                                {
                                    cmonEnvFileKeywordMap[key] = val;
                                }
                            }
                        }
                    }
                    CmonLogger.infoLog(className, "updateAgentKeywords", "cmon.env modified map = " + cmonEnvFileKeywordMap.ToString());
                    br.Close();
                    fs.Close();
                }
            }
            else
            {
                // Clearing the map stops values from a deleted file from leaking into resolution.
                cmonEnvFileKeywordMap.Clear();
                //We do not have cmon.env file. We'll get the values from the System variables.
                // Do nothing here. Later, we'll find the environment variable and the special GCP
                // variables and override with those.
            }

            //Adding the Values
            foreach (string key in agentKeywordDefaultMap.Keys)
            {
                CmonLogger.infoLog(className, "updateAgentKeywords", "attributeKey = " + key);
                String keyValue = getKeywordValue(key);
                if (keyValue == null || "".Equals(keyValue))
                {
                    CmonLogger.infoLog(className, "updateAgentKeywords", "Key [" + key + "] has null/blank value");
                    agentKeywordMap.Remove(key);
                }
                else if (!agentKeywordMap.TryGetValue(key, out value))
                {
                    agentKeywordMap.Add(key, keyValue);
                }
                else
                {
                    agentKeywordMap[key] = keyValue;
                }
            }

            //Step 6  - check if map are same then no need to print 
            if (CmonUtils.EqualsStringMap(agentKeywordMap, prevAgentKeywordMap))
            {
                return false;
            }
            // The snapshot is refreshed before the rebuild. If a later step throws, the next call
            // sees no change and does not retry the rebuild.
            prevAgentKeywordMap.Clear();
            AddAll(agentKeywordMap, prevAgentKeywordMap);
            CmonLogger.infoLog(className, "updateAgentKeywords", "Updated Agent Keywords = " + agentKeywordMap + ", Timestamp = " + DateTime.Now);

            // Both collections are rebuilt from empty, so removed controllers and protocols
            // disappear. Readers on other threads may briefly see them empty.
            controllerAddressMap.Clear();
            commProtocolList.Clear();

            bool isSaasUrlSet = false;
            // SAAS_URL always has a non-blank default, so in practice SaaS mode is switched on by
            // PROJECT_KEY resolving.
            if (agentKeywordMap.ContainsKey(SAAS_URL) && agentKeywordMap.ContainsKey(PROJECT_KEY))
            {
                setSecuredConn(false);
                String saasUrl = agentKeywordMap[SAAS_URL];
                String[] parsedUrlArr = saasUrl.Split(new String[] { "://" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parsedUrlArr.Length > 1)
                {
                    if ("WS".Equals(parsedUrlArr[0], StringComparison.OrdinalIgnoreCase) || "http".Equals(parsedUrlArr[0], StringComparison.OrdinalIgnoreCase))
                    {
                        DEFAULT_SAAS_PROTOCOL = "WS";
                    }
                    else if ("TCP".Equals(parsedUrlArr[0], StringComparison.OrdinalIgnoreCase))
                    {
                        DEFAULT_SAAS_PROTOCOL = "TCP";
                    }
                    else
                    {
                        setSecuredConn(true);
                    }
                    // The value stored is the part after the scheme, so the controller parsing
                    // below sees "host:port" lists.
                    agentKeywordMap.Remove(SAAS_URL);
                    if (!agentKeywordMap.TryGetValue(SAAS_URL, out value))
                    {
                        agentKeywordMap.Add(SAAS_URL, parsedUrlArr[1]);
                    }
                    else
                    {
                        agentKeywordMap[SAAS_URL] = parsedUrlArr[1];
                    }
                }
                else
                {
                    setSecuredConn(true);
                }

                setConnectionType(DEFAULT_SAAS_PROTOCOL);

                isSaasUrlSet = true;
            }
            //Step 7 - controller key set by user or default
            if (agentKeywordMap.ContainsKey(CONTROLLER) || isSaasUrlSet)
            {
                String ndcIp = null;
                if (isSaasUrlSet)
                {
                    agentKeywordMap.TryGetValue(SAAS_URL, out ndcIp);
                }
                else
                {
                    agentKeywordMap.TryGetValue(CONTROLLER, out ndcIp);
                }
                //Multiple csv list supported    ip:port,ip:port 
                foreach (String ndcHostElement in ndcIp.Split(','))
                {
                    CmonLogger.infoLog(className, "updateAgentKeywords", "NS/NDE Controller Address : " + ndcHostElement);
                    // Splits only on the first ':'. With RemoveEmptyEntries, an entry such as
                    // ":80" yields the single element "80", which is then used as the host.
                    String[] splitAddress = ndcHostElement.Split(new Char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    String ndcHost = splitAddress[0].Trim();
                    int port = 443;
                    if (isSaasUrlSet)
                    {
                        port = 443;
                    }
                    if (splitAddress.Length < 2)
                    {
                        CmonLogger.infoLog(className, "updateAgentKeywords", "NS/NDE Controller Port is not specified for respective Host = " + ndcHost + " , so taking Default port as = " + port);
                    }

                    try
                    {
                        if (splitAddress.Length > 1)
                        {
                            // A non-numeric port makes Convert.ToInt32 throw, and the catch below
                            // skips that entry.
                            port = Convert.ToInt32(splitAddress[1].Trim());
                        }
                        // Ports outside 1-65535 are logged and the entry is skipped, so no
                        // controller is created for it.
                        if (port < 1 || port > 65535)
                        {
                            CmonLogger.errorLog(className, "updateAgentKeywords", "NS/NDE Controller Port (" + port + ") is not valid for host = " + ndcHost);
                            CmonLogger.infoLog(className, "updateAgentKeywords", "NS/NDE Controller Port (" + port + ") is not valid for host = " + ndcHost);
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, "updateAgentKeywords", "NS/NDE Controller Port (" + port + ") is not valid for host = " + ndcHost, e);
                        continue;
                    }

                    CmonLogger.infoLog(className, "updateAgentKeywords", "Added NS/NDE Controller Address = " + ndcHost + ":" + port);
                    sbyte mainNS = NDCServerAddress.PRIMARY;
                    if (isSaasUrlSet)
                    {
                        mainNS = NDCServerAddress.SAAS;
                    }
                    // In non-SaaS mode nothing in this pass has set isSecuredConn yet, so it still
                    // holds the value left by the previous pass. Step 8.c below corrects the main
                    // server's secure flag when the connection type is WSS.
                    NDCServerInfo ndcServerInfo = new NDCServerInfo(new NDCServerAddress(ndcHost, port, mainNS, isSecuredConn));
                    //set ND retry between two NS/NDE
                    ndcServerInfo.getNDCRetryPolicy().setTimeInterval(getConnectionRetryInterval());
                    // TryAdd keeps the first entry when the same host:port appears twice in the
                    // list.
                    controllerAddressMap.TryAdd(ndcHost + ":" + port, ndcServerInfo);   //As no need to check old set in Key value pair on Controller value set
                }
            }
            //Step 7.e optional feature - certificate mode
            if (agentKeywordMap.ContainsKey(CERTIFICATE_MODE))
            {
                // A non-numeric value throws here, and the outer catch then ends the whole update
                // with every later step skipped.
                untrustedCertificateMode = Convert.ToInt32(agentKeywordMap[CERTIFICATE_MODE]);
                CmonLogger.infoLog(className, "updateAgentKeywords", "Certificate Mode (WSS) = " + untrustedCertificateMode);
            }
            //Step 7.f optional feature - set all cmon.env values to decide for debuglevel
            if (agentKeywordMap.ContainsKey(DEBUG_LEVEL))
            {
                CmonLogger.debugLevel = Convert.ToInt32(agentKeywordMap[DEBUG_LEVEL]);
                CmonLogger.infoLog(className, "updateAgentKeywords", "Debug Level = " + CmonLogger.debugLevel);
            }

            //Step 7.g optional feature - get Server session timeout and overwrite it.
            if (agentKeywordMap.ContainsKey(SERVER_SESSION_TIMEOUT))
            {
                string sessionTimeout = agentKeywordMap[SERVER_SESSION_TIMEOUT];
                try
                {
                    // Seconds are converted to milliseconds, so 30 is stored as 30000. Zero or
                    // negative values leave the field unchanged. Only FormatException is caught
                    // here; an overflow reaches the outer catch.
                    int timeout = Convert.ToInt32(sessionTimeout);
                    if (timeout > 0)
                    {
                        CydeVo.serverSessionTimeout = timeout * 1000;
                    }

                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.debugLog(className, "updateAgentKeywords", "User Option: Server Session Timeout = " + (CydeVo.serverSessionTimeout / 1000) + " secs.");
                    }
                }
                catch (FormatException e)
                {
                    // Nothing is assigned here, so CydeVo.serverSessionTimeout keeps its current
                    // value.
                    CmonLogger.errorLog(className, "updateAgentKeywords", ("Invalid format of Server Session Timeout value = " + sessionTimeout + ". Setting default value 60 secs."));
                }
            }

            //Step 7.h optional feature - get Max Server session timeout and overwrite it.
            if (agentKeywordMap.ContainsKey(MAX_SERVER_SESSION_TIMEOUT))
            {
                string maxServerSessionTimeout = agentKeywordMap[MAX_SERVER_SESSION_TIMEOUT];
                try
                {
                    int maxTimeout = Convert.ToInt32(agentKeywordMap[MAX_SERVER_SESSION_TIMEOUT]);
                    if (maxTimeout > 0)
                    {
                        // Stored as given, with no unit conversion, when it is positive.
                        CydeVo.maxServerSessionTimeout = maxTimeout;
                    }

                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.debugLog(className, "updateAgentKeywords", "User Option: Max Server Session Timeout = " + CydeVo.maxServerSessionTimeout);
                    }
                }
                catch (FormatException e)
                {
                    CmonLogger.errorLog(className, "updateAgentKeywords", ("Invalid format of Max Server Session Timeout value = " + maxServerSessionTimeout + ". Setting default value 20"));
                }
            }

            //Step 7.i optional feature - get GC TimeStamp
            if (agentKeywordMap.ContainsKey(GC_TIMESTAMP_HOURS))
            {
                string gcTimeStamp = agentKeywordMap[GC_TIMESTAMP_HOURS];

                if (gcTimeStamp != null)
                {

                    CmonLogger.infoLog(className, "updateAgentKeywords", "GC TimeStamp value = " + gcTimeStamp + " Hour.");
                    try
                    {
                        // The keyword holds hours. For example, 2 * 60 * 60000 = 7,200,000 ms. A
                        // result of zero or below leaves the previous gcTimeStamp in place.
                        long timeout = (Convert.ToInt32(gcTimeStamp) * HOUR_TO_MIN * MINUTE);
                        if (timeout > 0)
                        {
                            this.gcTimeStamp = timeout;
                            if (CmonLogger.debugLevel > CmonLogger.DEEP_DEBUG)
                            {

                                CmonLogger.debugLog(className, "updateAgentKeywords", "Actual GC TimeStamp value = " + this.gcTimeStamp + " Seconds.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, "updateAgentKeywords", "Error in getting GC Timestamp value - ", e);
                    }
                }
            }

            //Step 7.j optional feature - protocol feature
            if (agentKeywordMap.ContainsKey(NDC_COMM_PROTOCOL) && !isSaasUrlSet)
            {
                string commProtocol = null;
                agentKeywordMap.TryGetValue(NDC_COMM_PROTOCOL, out commProtocol);
                CmonLogger.infoLog(className, "updateAgentKeywords", "NDC COMM-PROTOCOL = " + commProtocol);
                // For example, "TCP:7892,WSS" gives (TCP,"7892") and (WSS,"NA"), and the
                // connection type becomes TCP. Matching is case-insensitive but nothing is
                // trimmed, so " WSS" is rejected as invalid.
                foreach (String commProtocolStr in commProtocol.Split(','))
                {
                    String[] protocolArr = commProtocolStr.Split(new Char[] { ':' }, 2);
                    String commProtocolValue = protocolArr[0];
                    String ndcSpecificPort = "NA";
                    if (protocolArr.Length > 1)
                    {
                        ndcSpecificPort = protocolArr[1];
                    }

                    CmonLogger.infoLog(className, "updateAgentKeywords", "COMM Protocol = " + commProtocolValue + ", specific assigned port = " + ndcSpecificPort);
                    if ("TCP".Equals(commProtocolValue, StringComparison.OrdinalIgnoreCase) || "WS".Equals(commProtocolValue, StringComparison.OrdinalIgnoreCase) || "WSS".Equals(commProtocolValue, StringComparison.OrdinalIgnoreCase))
                    {
                        ConnectionProtocolDTO protocolDto = new ConnectionProtocolDTO(commProtocolValue, ndcSpecificPort);
                        commProtocolList.Add(protocolDto);
                    }
                    else
                    {
                        CmonLogger.errorLog(className, "updateAgentKeywords", "Invalid Connection Protocol =" + commProtocolValue);
                    }
                }

                // When no entry is valid, the connection type keeps its earlier value.
                if (commProtocolList.Count > 0)
                {
                    setConnectionType(commProtocolList[0].getConnectionType());
                    CmonLogger.infoLog(className, "updateAgentKeywords", "Setting Connection type = " + getConnectionType());
                }
            }

            int backupNDCPort;
            //step 8: setting new NDC list in earlier created list
            if (controllerAddressMap.Count > 0)
            {
                foreach (KeyValuePair<string, NDCServerInfo> entry in controllerAddressMap)
                {
                    String mapKey = entry.Key;//(key is ip:port)
                    //Step 8.a: add Backup NDC address by user if set
                    if (agentKeywordMap.ContainsKey(BACKUP_NDC_HOST) && !isSaasUrlSet)
                    {
                        String backupNdcPortStr = null;
                        agentKeywordMap.TryGetValue(BACKUP_NDC_PORT, out backupNdcPortStr);     //Getting user port, else Default port

                        backupNDCPort = Convert.ToInt32(backupNdcPortStr); ;

                        NDCServerAddress backUpNdcServerAdd = new NDCServerAddress(agentKeywordMap[BACKUP_NDC_HOST], backupNDCPort, NDCServerAddress.BACKUP, isSecuredConn);

                        // The backup's secure flag follows the connection type and replaces the
                        // isSecuredConn value passed to its constructor.
                        if (getConnectionType().Equals("WSS", StringComparison.OrdinalIgnoreCase))
                        {
                            backUpNdcServerAdd.getConnectionInfo().setSecure(true);
                            CmonLogger.infoLog(className, "updateAgentKeywords", "Connection Protocol set as secure (WSS) for BackUp NDC [" + backUpNdcServerAdd.getConnectionInfo() + "].");
                        }
                        else
                        {
                            backUpNdcServerAdd.getConnectionInfo().setSecure(false);
                        }
                        controllerAddressMap[mapKey].addBackupNDCAddress(backUpNdcServerAdd);
                        CmonLogger.infoLog(className, "updateAgentKeywords", "Adding Backup NDC =" + backUpNdcServerAdd + ", DR State = " + controllerAddressMap[mapKey].isDREnabled());
                    }

                    //Step 8.b: Adding the controller IP:Port in Each ndcServerInfo of Agent.
                    ServerAgent serverAgent = null;
                    // Controllers without a matching agent only get their entry in
                    // controllerAddressMap. Agents that already exist have their server info
                    // updated with the new backup list.
                    serverAgentMap.TryGetValue(mapKey, out serverAgent);
                    if (serverAgent != null)
                    {
                        CmonLogger.infoLog(className, "updateAgentKeywords", "Updating NDC Backup list = " + controllerAddressMap[mapKey].getBackupNDCServerList());

                        if (controllerAddressMap[mapKey].getBackupNDCServerList() != null)
                        {
                            serverAgent.getNdcServerInfo().updateNDCServerInfo(controllerAddressMap[mapKey].getBackupNDCServerList());
                        }
                    }

                    //Step 8.c optional feature - protocol feature: for WSS at most place isSecure flag is true
                    if (getConnectionType().Equals("WSS", StringComparison.OrdinalIgnoreCase))
                    {
                        setSecuredConn(true);
                        if (!isSaasUrlSet)
                        {
                            // SaaS entries keep the security chosen from the URL scheme.
                            controllerAddressMap[mapKey].getMainNDCServer().getConnectionInfo().setSecure(true);
                        }
                        CmonLogger.infoLog(className, "updateAgentKeywords", "Connection Protocol set as secure (WSS) for Controller = " + mapKey);
                    }
                    else
                    {
                        setSecuredConn(false);
                    }
                }
            }
            // When TAGS is absent, resolvedTag keeps its value from an earlier pass.
            if (agentKeywordMap.TryGetValue(TAGS, out value))
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "updateAgentKeywords", "Calling processTags for Tags = " + value);
                resolvedTag = tagProcessor.processTags(value, 1);
                if (resolvedTag == null)
                {
                    CmonLogger.infoLog(className, "updateAgentKeywords", "Getting null values for tags from processTags method.");
                }
            }

            // Attributes go through the same processor and argument as tags; when absent,
            // resolvedAttr keeps its earlier value.
            if (agentKeywordMap.TryGetValue(ATTRIBUTES, out value))
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "updateAgentKeywords", "Calling processTags for Attributes = " + value);
                resolvedAttr = tagProcessor.processTags(value, 1);
                if (resolvedAttr == null)
                {
                    CmonLogger.infoLog(className, "updateAgentKeywords", "Getting null values for Attributes from processTags method.");
                }
            }
            }
            catch (Exception ex)
            {
                // Whatever was rebuilt before the exception stays in place, including a possibly
                // empty controllerAddressMap, and the method still returns true.
                CmonLogger.stackTraceLog(className, "updateAgentKeywords", "Exception occured.", ex);
            }
            return true;
        }
        /// <summary>
        /// Returns the live map, so callers see later rebuilds and can also modify it.
        /// </summary>
        public virtual ConcurrentDictionary<string, NDCServerInfo> getControllerAddressMap()
        {
            return (controllerAddressMap);
        }

        /// <summary>
        /// Throws if TIER is absent. Its non-blank default keeps it present after an update.
        /// </summary>
        public virtual String getTierName()
        {
            return (agentKeywordMap[TIER]);
        }

        public virtual void setTierName(String tierName)
        {
            agentKeywordMap.Remove(TIER);
            agentKeywordMap.Add(TIER, tierName);
        }

        public virtual String getEnvName()
        {
            if (agentKeywordMap.ContainsKey(ENVIRONMENT))
                return (agentKeywordMap[ENVIRONMENT]);
            else
                return null;
        }

        public void setEnvName(String envName)
        {
            agentKeywordMap.Remove(ENVIRONMENT);
            agentKeywordMap.Add(ENVIRONMENT, envName);
        }

        /// <summary>
        /// Reads "VERSION x" and "BUILD y" lines from the etc/version file, and a later matching
        /// line overrides an earlier one. "VERSION 4.1" with "BUILD 7" gives "4.1#7", "VERSION 4.1"
        /// alone gives "4.1#", and no version gives "NA". A missing file returns "NA" while the
        /// field is left at "", and an exception yields "".
        /// </summary>
        public string getCmonVersion()
        {
            string versionFile = cmonConfig.getCmonWorkPath() + Path.DirectorySeparatorChar + "etc" + Path.DirectorySeparatorChar + "version";
    
            try
            {
                cmonVersion = "";
                //read version file
                string gartaRixVersion = "";
                string gartaRixBuild = "";

                if (!File.Exists(versionFile))
                    return "NA";

                // The existence check above means OpenOrCreate only opens an existing file here.
                StreamReader br = new StreamReader(new FileStream(versionFile, FileMode.OpenOrCreate, FileAccess.Read));
                string text = "";

                while ((text = br.ReadLine()) != null)
                {

                    if (text.StartsWith("VERSION", StringComparison.Ordinal))
                    {
                        // Splits on single spaces and takes the second token, so anything after a
                        // further space is ignored.
                        string[] splitVer = text.Split(new Char[] { ' ' });
                        if (splitVer.Length > 1)
                            gartaRixVersion = splitVer[1];
                    }

                    if (text.StartsWith("BUILD", StringComparison.Ordinal))
                    {
                        string[] splitBuild = text.Split(new Char[] { ' ' });
                        if (splitBuild.Length > 1)
                            gartaRixBuild = splitBuild[1];
                    }
                }

                // first send version
                if (!gartaRixVersion.Equals(""))
                    cmonVersion = gartaRixVersion;

                if (!gartaRixVersion.Equals(""))
                    cmonVersion = cmonVersion + "#" + gartaRixBuild;
                if (cmonVersion.Equals(""))
                    cmonVersion = "NA";
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "getCmonVersion", "caught exception in getting cmon verion from file = " + versionFile, e);
                    cmonVersion = "";
                }

                return cmonVersion;
            }

            /// <summary>
            /// Overwritten again by the next getCmonVersion call, which resets the field before
            /// reading the file.
            /// </summary>
            public virtual void setCmonVersion(String cmonVersion)
            {
            this.cmonVersion = cmonVersion;
            }


            /// <summary>
            /// Milliseconds; same parsing rules as the other int getters.
            /// </summary>
            public virtual int getNdcAckTimeout()
            {
                return int.Parse(agentKeywordMap[NDC_ACK_TIMEOUT]);
            }
            public virtual int getNDCGetConfigInterval()
            {
                return int.Parse(agentKeywordMap[NDC_GET_CONFIG_INTERVAL]);
            }
            //To get the HostName
            public String GetHostName(String ipAddress)
            {
                string computerName = "";
                try
                {
                    computerName = System.Net.Dns.GetHostName();

                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "GetHostName", "Caught exception ", e);
                }
                return computerName;
            }

            /// <summary>
            /// Blank values are removed during resolution, so the DNS fallback only triggers for a
            /// whitespace-only SERVER value. An absent SERVER key makes getServerName throw before
            /// this point.
            /// </summary>
            public String getCmonHost()
            {
                string serverName = getServerName();
                if (getServerName().Trim().Equals(""))
                {
                    serverName = getHostName("HOST");
                }
                return serverName;
            }

            /// <summary>
            /// "HOST" returns the DNS entry's host name. Any other type returns the second entry of
            /// AddressList; with fewer than two addresses the index throws, and after logging the
            /// result is "".
            /// </summary>
            public String getHostName(String type)
            {

                CmonLogger.debugLog(className, "getHostName", "method called, Type = " + type);
                String hostip = "";
                try
                {
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    if (type.Equals("HOST"))
                    {
                        hostip = host.HostName;
                    }
                    else
                    {
                        hostip = host.AddressList[1].ToString();
                    }
                    CmonLogger.debugLog(className, "getHostName", "Host/IP = " + hostip);

                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "getHostName", "Caught exception ", e);
                }
                return hostip;
            }

            public long getGCTimestamp()
            {
                return gcTimeStamp;
            }

            /// <summary>
            /// Parsed as configured with no conversion. The default "0" keeps the key present after
            /// an update.
            /// </summary>
            public long getMaxWorkingSetSize()
            {
                return (long.Parse(agentKeywordMap[MAX_WORKING_SET_MB]));
            }

            /// <summary>
            /// Returns "" rather than null when SERVER_IP did not resolve.
            /// </summary>
            public String getServerIP()
            {
                if (agentKeywordMap.ContainsKey(SERVER_IP))
                    return agentKeywordMap[SERVER_IP];
                else
                    return "";
            }
        }
    }
