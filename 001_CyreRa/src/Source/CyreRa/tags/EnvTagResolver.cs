/*
 * Resolves a tag name by reading the environment variable of that name; initialize takes no
 * action.
 */
using System;

namespace CyreRa.tags
{
    public class EnvTagResolver : AbstractTagsResolver
    {
        private String className = "EnvTagResolver";

        public EnvTagResolver() { }

        public override void initialize(String filePath) { }

        /// <summary>
        /// Returns null when the variable is unset or set to an empty string, so TagProcessor
        /// treats both as unresolved. Exceptions from the lookup, such as one for a null key, are
        /// rethrown to the caller.
        /// </summary>
        public override String resolve(String key)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                CmonLogger.debugLog(className, "resolve", "Method Called.");

            try
            {
                String value = Environment.GetEnvironmentVariable(key);
            
                if (value != null && !value.Equals(""))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                        CmonLogger.debugLog(className, "resolve", "Found Value of " + key + " From Environment Variables - " + value);
                    return value;
                }

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "resolve", "No Value present in Environment Variables for key - " + key);

                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
