/*
 * Keeps configuration values as strings in a per-instance dictionary, and resolves a working
 * directory from the location of the assembly that holds CmonConfig. That directory is cached in a
 * static field shared by every instance. Values come back trimmed and can be appended to that
 * directory, and a static helper looks up a host name for an IP address through DNS.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace CyreRa.common
{
    public class CmonConfig
    {
        public string logFileSize { get; set; }
        private Dictionary<string, string> configProp;
        public CmonConfig()
        {
            configProp = new Dictionary<string, string>();
        }

        private static string cmonPath = "NA";
        /// <summary>
        /// This function is to get the path strings for configure classes
        /// </summary>
        //This function is to get the path strings
        public virtual string getCmonWorkPath()
        {
            // "NA" means the path has not been computed yet. Example: an assembly at
            // C:\app\bin\x.dll gives C:\app, and a trailing separator is added, so the result is
            // C:\app\.
            if (!cmonPath.Equals("NA"))
            {
                return cmonPath;
            }

            string rootDirStrWithoutSlash = Path.GetDirectoryName(Path.GetDirectoryName(typeof(CmonConfig).Assembly.Location));

            return cmonPath = rootDirStrWithoutSlash + Path.DirectorySeparatorChar.ToString();
        }

        public virtual string getValue(string key)
        {
            // A key that is not present yields an empty string, not null.
            string value = "";
            string configValue;
            if (configProp.TryGetValue(key, out configValue))
            {
                value = configValue;
            }

            return value.Trim();
        }

        public virtual string getValueWithPath(string key)
        {
            return (getCmonWorkPath() + Path.DirectorySeparatorChar.ToString() + getValue(key)).Trim();
        }

        public virtual void addConfigParam(string key, string value)
        {
            // Indexer assignment overwrites an existing key instead of throwing on a duplicate.
            configProp[key] = value;
        }

        public static string GetHostNameByIP(string ipAddress)
        {
            try
            {
                IPHostEntry dnsEntry = Dns.GetHostEntry(ipAddress);
                if (dnsEntry != null)
                {
                    return dnsEntry.HostName;
                }
            }
            catch (SocketException) { }
            // When DNS raises SocketException, or returns no entry, the input address is returned
            // unchanged.
            return ipAddress;
        }
    }
}
