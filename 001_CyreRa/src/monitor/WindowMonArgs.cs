/*
 * Turns one space-separated argument string into monitor settings, filling in defaults for
 * anything not given, and exposes them through getters. The constructor stores the id and inbound
 * flag, then runs setParameters once. Each token is split at its first colon into a key and a
 * value. A recognized key overwrites the stored setting, and unrecognized tokens are ignored.
 * After the loop, the comma-separated texts become arrays, and three setters let callers replace
 * some values afterwards.
 */
using System;

namespace CyreRa.monitor
{
    public class WindowMonArgs
    {
        /// <summary>
        /// Keys are compared with the whole text before the first colon. Every comparison is exact
        /// and case-sensitive except BASE_PATH.
        /// </summary>
        private const String ARGS = "/args";
        private const String INTERVAL = "/interval";
        private const String PRINT_LEVEL = "/printLevel";
        private const String SEARCH_PATTERN = "/searchPattern";
        private const String SKIP_NON_SEARCH_PATTERN = "/skipPattern";
        private const String EXCLUDE_PATTERN = "/excludePattern";
        private const String NOLOGO = "/nologo";
        private const String MONITOR_TYPE = "/type";
        private const String MAX_VECTOR_PERSIST_COUNT = "/maxVecPersistCount";
        private const String DEVICE_REPORT_STATUS = "/reportType";
        private const String REPORT_LEVEL = "/reportLevel";
        private const String HTTP_URL_GROUP_VEC = "/vectorLevel";
        private const String DEBUG_LEVEL = "/debugLevel";
        private const String HOST = "/host";
        private const String COUNT = "/count";
        private const String SIZE = "/size";
        private const String FILE_PATH = "/filePath";
        /// <summary>
        /// Stays 0 unless /skipPattern carries a non-empty numeric value.
        /// </summary>
        private int skipNonSearchPattern = 0;
        private String hostName = null;
        /// <summary>
        /// ICMP count and size are kept as unparsed strings, so any text given is stored as it is.
        /// </summary>
        private String icmpRequestCount = "4";
        private String icmpRequestSize = "32";
        /// <summary>
        /// Default of 10000, which is also restored when /interval has non-numeric text.
        /// </summary>
        private int interval = 10000;
        /// <summary>
        /// Set to 0 only by /printLevel:data; any other value sets it to 1.
        /// </summary>
        private byte prinitLevel = 0;
        private String searchPattern = "";
        private String excludePattern = "";
        private String instanceName = "";
        private String filePath = "";
        private String programName = "";
        private bool deviceReportLevel = false;
        private int debugLevel = 0;

        private String monitorType = "";
        private int maxVectorPersistCount = 5;
        private String deviceReportType = "";
        private byte vectorLevel = 1;
        private String monID = "";

        /// <summary>
        /// These three arrays stay null until the post-loop split, and only when their source text
        /// is non-empty.
        /// </summary>
        private String[] arrInstance = null;

        private String[] arrSearchPattern = null;

        private String[] arrExcludeInstance = null;

        private bool isInBound = false;
        private string remoteServer = null;

        private string hierarchyPrefix = null;
        private string version = null;
        private const String REMOTE_SERVER = "/remote";
        private const String VEC_HIERARCHY = "/hierarchyPrefix";
        private const String VERSION = "/ver";
        private const String BASE_PATH = "/basePath";
        private string basePath = "C:\\Windows";

        /// <summary>
        /// monAgrs must not be null, because setParameters calls Split on it at once.
        /// </summary>
        public WindowMonArgs(String monAgrs, String monID, bool isInBound)
        {
            this.monID = monID;
            this.isInBound = isInBound;
            setParameters(monAgrs);
        }

        private void setParameters(String monAgrs)
        {
            // Consecutive spaces produce empty tokens. Their key matches nothing, so they are
            // skipped.
            String[] args = monAgrs.Split(' ');
            for (int i = 0; i < args.Length; i++)
            {
                // The limit of 2 keeps later colons in the value. For example, "/filePath:C:\logs"
                // gives key "/filePath" and value "C:\logs".
                String[] value = args[i].Split(new char[] { ':' }, 2);
                // When a key appears more than once, the last occurrence wins, because each match
                // simply overwrites.
                if (value.Length > 1 && value[0].Equals(ARGS))
                {
                    instanceName = value[1];

                }
                else if (value.Length > 1 && value[0].Equals(FILE_PATH))
                {
                    filePath = value[1];
                }
                else if (value.Length > 1 && value[0].Equals(INTERVAL))
                {
                    // Only FormatException is caught. A number outside the Int32 range raises
                    // OverflowException out of the constructor.
                    try
                    {
                        interval = Int32.Parse(value[1]);
                    }
                    catch (FormatException e)
                    {
                        interval = 10000;
                    }
                }
                else if (value.Length > 1 && value[0].Equals(EXCLUDE_PATTERN))
                {
                    excludePattern = value[1];
                }
                else if (value.Length > 1 && value[0].Equals(SEARCH_PATTERN))
                {
                    searchPattern = value[1];
                }
                else if (value.Length > 1 && value[0].Equals(HTTP_URL_GROUP_VEC))
                {
                    // A non-numeric value gives 0 here, not the default of 1. A value above 255
                    // raises OverflowException, which is not caught.
                    try
                    {
                        vectorLevel = Convert.ToByte(value[1]);
                    }
                    catch (FormatException e)
                    {
                        vectorLevel = 0;
                    }
                }
                else if (value.Length > 1 && value[0].Equals(DEBUG_LEVEL))
                {
                    // There is no try here, so non-numeric text raises FormatException out of the
                    // constructor.
                    debugLevel = Convert.ToInt32(value[1]);
                }
                else if (value.Length > 1 && value[0].Equals(MONITOR_TYPE))
                {
                    monitorType = value[1];
                }
                else if (value.Length > 1 && value[0].Equals(MAX_VECTOR_PERSIST_COUNT))
                {
                    // Non-numeric text falls back to the default of 5.
                    try
                    {
                        maxVectorPersistCount = Convert.ToInt32(value[1]);
                    }
                    catch (FormatException e)
                    {
                        maxVectorPersistCount = 5;
                    }
                }
                else if (value.Length > 1 && value[0].Equals(DEVICE_REPORT_STATUS))
                {
                    deviceReportType = value[1];
                }
                else if (value.Length > 1 && value[0].Equals(REPORT_LEVEL))
                {
                    // Only a value of exactly 1 sets the flag. Any other number leaves it
                    // unchanged, so "/reportLevel:1 /reportLevel:2" stays true. Text that fails to
                    // parse resets it to false.
                    try
                    {
                        if (Convert.ToInt32(value[1]) == 1)
                        {
                            deviceReportLevel = true;
                        }

                    }
                    catch (Exception e)
                    {
                        deviceReportLevel = false;
                    }
                }
                else if (value.Length > 1 && value[0].Equals(PRINT_LEVEL))
                {
                    // The check for "data" is case-sensitive, so "Data" gives level 1.
                    if (!value[1].Equals("data"))
                    {
                        prinitLevel = 1;
                    }
                    else
                    {
                        prinitLevel = 0;
                    }
                }
                else if (value[0].Equals(NOLOGO))
                {
                    if (i + 1 < args.Length)
                    {
                        programName = args[i + 1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(SKIP_NON_SEARCH_PATTERN))
                {
                    // An empty value keeps the previous setting. A non-empty, non-numeric value
                    // raises FormatException.
                    if (value[1] != "")
                    {
                        skipNonSearchPattern = Convert.ToInt32(value[1]);
                    }
                }
                else if (value.Length > 1 && value[0].Equals(HOST))
                {
                    // This key and the ones below ignore an empty value, leaving the default or an
                    // earlier value in place.
                    if (value[1] != "")
                    {
                        hostName = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(COUNT))
                {
                    if (value[1] != "")
                    {
                        icmpRequestCount = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(SIZE))
                {
                    if (value[1] != "")
                    {
                        icmpRequestSize = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(REMOTE_SERVER))
                {
                    if (value[1] != "")
                    {
                        remoteServer = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(VEC_HIERARCHY))
                {
                    if (value[1] != "")
                    {
                        hierarchyPrefix = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(VERSION))
                {
                    if (value[1] != "")
                    {
                        version = value[1];
                    }
                }
                else if (value.Length > 1 && value[0].Equals(BASE_PATH, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (value[1] != "")
                    {
                        basePath = value[1];
                    }
                }
            }
            // The pieces are not trimmed, so "a,,b" yields three elements with an empty middle
            // one.
            if (!excludePattern.Equals(""))
            {
                arrExcludeInstance = excludePattern.Split(',');
            }

            if (!searchPattern.Equals(""))
            {
                arrSearchPattern = searchPattern.Split(',');
            }

            if (!instanceName.Equals(""))
            {
                arrInstance = instanceName.Split(',');
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes a caller makes to its elements are seen by
        /// later callers. It is null when no search pattern was given.
        /// </summary>
        public String[] getSearchPattern()
        {
            return arrSearchPattern;
        }

        /// <summary>
        /// Null when /args was absent or empty.
        /// </summary>
        public String[] getInstances()
        {
            return arrInstance;
        }

        public String[] getExcludeInstances()
        {
            return arrExcludeInstance;
        }

        public String getMonitorType()
        {
            return monitorType;
        }

        public int getMaxVectorPersistCount()
        {
            return maxVectorPersistCount;
        }

        public bool getDeviceReportLevel()
        {
            return deviceReportLevel;
        }

        public String getDeviceReportType()
        {
            return deviceReportType;
        }

        public String getMonID()
        {
            return monID;
        }

        /// <summary>
        /// Holds the numeric value given with /skipPattern, or 0.
        /// </summary>
        public int getSkipNonSearchPattern()
        {
            return skipNonSearchPattern;
        }

        public int getInterval()
        {
            return interval;
        }

        /// <summary>
        /// 0 for "data", 1 for any other /printLevel value, and 0 when the key is absent.
        /// </summary>
        public byte getPrinitLevel()
        {
            return prinitLevel;
        }

        /// <summary>
        /// Returns the raw comma-separated text, which is "" when absent, whereas the array form is
        /// null.
        /// </summary>
        public String getExcludePattern()
        {
            return excludePattern;
        }

        /// <summary>
        /// The unsplit /args text that arrInstance was built from.
        /// </summary>
        public String getInstanceName()
        {
            return instanceName;
        }

        public String getFilePath()
        {
            return filePath;
        }

        /// <summary>
        /// "" unless /nologo was followed by another token.
        /// </summary>
        public String getProgramName()
        {
            return programName;
        }

        /// <summary>
        /// Null when /host was absent or empty, unlike the string settings that default to "".
        /// </summary>
        public String getHostName()
        {
            return hostName;
        }

        public String getIcmpRequestCount()
        {
            return icmpRequestCount;
        }

        public String getIcmpRequestSize()
        {
            return icmpRequestSize;
        }

        /// <summary>
        /// Fixed by the constructor; no argument key changes it.
        /// </summary>
        public bool getIsInBound()
        {
            return isInBound;
        }

        /// <summary>
        /// 1 by default, and 0 when /vectorLevel had non-numeric text.
        /// </summary>
        public byte getVectorLevel()
        {
            return vectorLevel;
        }

        public int getDebugLevel()
        {
            return debugLevel;
        }

        public String getRemoteServer()
        {
            return remoteServer;
        }

        /// <summary>
        /// Replaces only the stored string; no other setting is recomputed.
        /// </summary>
        public void setRemoteServer(String remoteServer)
        {
            this.remoteServer = remoteServer;
        }

        public String getHierarchyPrefix()
        {
            return hierarchyPrefix;
        }

        /// <summary>
        /// Overrides any /hierarchyPrefix value parsed earlier.
        /// </summary>
        public void setHierarchyPrefix(String hierarchyPrefix)
        {
            this.hierarchyPrefix = hierarchyPrefix;
        }

        /// <summary>
        /// Null unless /ver had a non-empty value; there is no setter.
        /// </summary>
        public String getVersion()
        {
            return version;
        }

        public void setBasePath(String basePath)
        {
            this.basePath = basePath;
        }

        /// <summary>
        /// "C:\Windows" unless /basePath or setBasePath supplied another non-empty value;
        /// setBasePath itself accepts any string, including null.
        /// </summary>
        public String getBasePath()
        {
            return basePath;
        }

    }
}
