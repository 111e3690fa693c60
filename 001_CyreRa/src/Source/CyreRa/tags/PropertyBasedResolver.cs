/*
 * Resolves a tag name to a value by scanning a key=value file. The first lookup always reads
 * cmon.env in the sys folder under the assembly folder's parent and caches that path. After that,
 * a path given to initialize is used for exactly one lookup and then cleared, with cmon.env as the
 * fallback. TagProcessor relies on this to try the default file first and then each user file.
 */
using System;
using System.Linq;
using System.IO;
using WebSocketSharp;

namespace CyreRa.tags
{
    class PropertyBasedResolver : AbstractTagsResolver
    {
        private String filePath;
        private String cmonEnvPath;
        private String className = "PropertyBasedResolver";

        public PropertyBasedResolver() { }
        public override void initialize(String filePath)
        {
            this.filePath = filePath;
        }
        /// <summary>
        /// Example: an assembly in .../app/bin gives .../app/sys/cmon.env, because the sys folder
        /// sits beside bin, not inside it.
        /// </summary>
        private String getCmonEnvPath()
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                CmonLogger.debugLog(className, "resolve", "Fetching cmon.env file Path");

            // Getting the cmon.env file path
            var rootDir = Path.GetDirectoryName(
                        typeof(PropertyBasedResolver).Assembly.Location);
            cmonEnvPath = Path.GetDirectoryName(rootDir) + Path.DirectorySeparatorChar + "sys"
                + Path.DirectorySeparatorChar + "cmon.env";

            return cmonEnvPath;
        }
        public override String resolve(String key)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                CmonLogger.debugLog(className, "resolve", "Method Called.");

            String filePathToResolve = null;

            // On the very first call, a path passed to initialize is not used; it stays pending
            // for the next call.
            if (cmonEnvPath.IsNullOrEmpty())
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                    CmonLogger.debugLog(className, "resolve", "File not provided, Hence Setting cmon.env file Path");

                filePathToResolve = getCmonEnvPath();
            }
            else
            {
                if (!filePath.IsNullOrEmpty())
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                        CmonLogger.debugLog(className, "resolve", "Going to resolved tag/attribute value from user specified file = "
                        + filePath);
                    filePathToResolve = filePath;
                    // Cleared so the user file applies to this lookup only.
                    filePath = null;
                }
                else
                {
                    filePathToResolve = cmonEnvPath;
                }
            }

            Boolean resolveStatus = false;
            String resolvedValue = "";

            // May be Value is present in cmon.evn file
            // Reading the cmon.env file and Resolving the Tag/Attribute Value
            try

            {
                using (FileStream fs = new FileStream(filePathToResolve, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        String read = "";
                        while ((read = reader.ReadLine()) != null)
                        {

                            // Comment lines and lines starting with TAGS or ATTRIBUTES are
                            // skipped. A line matches only when it starts with the key and its
                            // next non-blank character is '='. Example: key region matches "region
                            // = eu", giving " eu" with the leading space kept, but not
                            // "regionX=1".
                            if (!read.StartsWith("#") && !read.StartsWith("TAGS", StringComparison.CurrentCultureIgnoreCase)
                                && !read.StartsWith("ATTRIBUTES", StringComparison.CurrentCultureIgnoreCase)
                                                                    && read.Contains(key))
                            {
                                if (read.IndexOf(key) == 0 && read.Substring(key.Length).TrimStart().StartsWith("="))
                                {
                                    resolveStatus = !resolveStatus;
                                    // Everything after the first '=' is the value, untrimmed.
                                    // Substring never returns null, so the first matching line
                                    // ends the scan and the flag is set true once.
                                    resolvedValue = read.Substring(read.IndexOf("=") + 1);
                                    if (resolvedValue != null || !resolvedValue.Equals(""))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // File errors such as a missing file reach the caller; TagProcessor logs them and
                // moves on.
                throw e;
            }
            if (!resolveStatus)
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                    CmonLogger.errorLog(className, "resolve", "No Value present in cmon.env file for key - " + key);
                return null;

            }

            return resolvedValue;
        }
    }
}
