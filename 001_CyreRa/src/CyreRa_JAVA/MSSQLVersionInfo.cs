/*
 * Holds one version-specific query: URL-encoded query text, min and max server versions as strings
 * ("default" when unset), an executeOnce flag and named sub-queries. The data readers walk a list
 * of these objects and decode getQuery() before running it. They run an executeOnce entry through
 * executeQueryOnce and clear its flag on success. Otherwise they pick the first entry whose
 * bounds, both set, contain the server version. A set bound must be an integer string, because the
 * readers pass it to Convert.ToInt32.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{

    public class MSSQLVersionInfo
    {
        private String className = "MSSQLVersionInfo";

        private String minVersion = "default";

        private String maxVersion = "default";

        private String query;

        bool executeOnce = false;

        Dictionary<String, String> subQueries = new Dictionary<String, String>();

        public void setMinVersion(String minVersion)
        {
            this.minVersion = minVersion;
        }

        public String getMinVersion()
        {
            return this.minVersion;
        }

        public void setMaxVersion(String maxVersion)
        {
            this.maxVersion = maxVersion;
        }

        public String getMaxVersion()
        {
            return this.maxVersion;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the key is already present, so each key can
        /// be set once.
        /// </summary>
        public void setSubQueries(String key, String subQueries)
        {
            this.subQueries.Add(key, subQueries);
        }

        /// <summary>
        /// Returns null when the key was never added, because TryGetValue resets ret to default.
        /// </summary>
        public String getSubQueries(String keyName)
        {

            String ret = null;

            this.subQueries.TryGetValue(keyName, out ret);

            return ret;
        }

        public void setQuery(String query)
        {
            this.query = query;
        }

        public String getQuery()
        {
            return this.query;
        }

        public void setExecuteOnce(Boolean executeOnce)
        {
            this.executeOnce = executeOnce;
        }

        public Boolean getExecuteOnce()
        {
            return this.executeOnce;
        }




        public String toString()
        {

            return (className + " : [query = " + query + ", minVersion = " + minVersion + ", maxVersion = " + maxVersion + ", subQueries Count = " + subQueries.Count + " ,executeOnce =  " + executeOnce + " ]");

        }


    }

}
