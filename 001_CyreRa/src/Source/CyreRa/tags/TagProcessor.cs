/*
 * Turns a tag specification string into a flat JSON object of resolved values. processTags splits
 * the string on commas, and each entry is parsed and resolved from the environment, from property
 * files, or inline. Each kept Tag is appended to a list that convertToJSON turns into JSON with
 * sanitized keys and values. The two resolvers are static, so every TagProcessor shares them and
 * the cached cmon.env path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using WebSocketSharp;

namespace CyreRa.tags 
{

public class TagProcessor
    {
    private static AbstractTagsResolver instanceOfEnvTagResolver = new EnvTagResolver();
    private static AbstractTagsResolver instanceOfPropTagResolver = new PropertyBasedResolver();
        /// <summary>
        /// Keeps counting across processTags calls on the same instance, so ids do not restart per
        /// call.
        /// </summary>
        private int tagIdCounter;
        private String filePath;
        private List<Tag> listOfResolvedTags;
        private Dictionary<String, String> mapOfResolvedTags;
        private String className = "TagProcessor";

    public TagProcessor(String filePath)
    {
        this.filePath = filePath;
    }

    public TagProcessor() { }

    public String processTags(String tags, int outputType)
        {
            String methodName = "processTags";

            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                CmonLogger.debugLog(className, methodName, "Method Called.");

            // Rebuilt per call so tags from an earlier call never reach this JSON.
            this.listOfResolvedTags = new List<Tag>();
            parseMessage(tags);

            return convertToJSON();
        }

        private void parseMessage(String tags)
        {
            // Entries are split on every comma, so a comma inside a name or file path has to be
            // URL-encoded as %2C; only file names are decoded later.
            String[] tagsArr = tags.Split(',');
            for(int i=0; i< tagsArr.Length; i++)
            {
                resolvedTags(tagsArr[i]);
            }
        }

        private void resolvedTags(String tag)
        {
            String methodName = "resolvedTags";

            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                CmonLogger.debugLog(className, methodName, "Method Called for tag/attribute = " + tag);

            try
            {
                String[] arrOfSpecificTag = tag.Split(':');
                // An entry is accepted only when it has at least two colon-separated parts,
                // exactly one '=' in the first part, and a non-blank second part. Example:
                // zone=nds:REGION:%2Fetc%2Fzone.env gives key zone, type nds, name REGION and one
                // file name, while a:b, x=y=z:v and x=env: are rejected and logged.
                if(arrOfSpecificTag.Length >= 2 && arrOfSpecificTag[0].Contains("=") 
                && arrOfSpecificTag[0].IndexOf("=") == arrOfSpecificTag[0].LastIndexOf("=")
                && !(arrOfSpecificTag[1].Trim().IsNullOrEmpty()))
                {
                    String key = arrOfSpecificTag[0].Substring(0, arrOfSpecificTag[0].IndexOf("="));
                    String resolverType = arrOfSpecificTag[0].Substring(arrOfSpecificTag[0].IndexOf("=") + 1);
                    String nameToResolve = arrOfSpecificTag[1];
                    // Parts after the second are user file names; the array is empty when there
                    // are none.
                    String[] fileNames = new String[arrOfSpecificTag.Length - 2];

                    if(arrOfSpecificTag.Length > 2)
                        Array.Copy(arrOfSpecificTag, 2, fileNames, 0, arrOfSpecificTag.Length - 2);
                    
                    String res = null;
        Tag t = new Tag();

    // Resolver types compare case-insensitively. An unknown type, or an env variable that is unset
    // or empty, still adds the tag but with a null value, which convertToJSON leaves out.
    if (resolverType.Equals("env", StringComparison.CurrentCultureIgnoreCase))
    {
        try
        {
            res = instanceOfEnvTagResolver.resolve(nameToResolve);
            t.setValue(res);
        }
        catch (Exception e)
        {
            CmonLogger.stackTraceLog(className, methodName, "Getting Exception while resolving Tags and Attributes in Env method. - ", e);
        }
    }
    else
        if (resolverType.Equals("nds", StringComparison.CurrentCultureIgnoreCase))
    {
        try
        {
            try
            {
                res = instanceOfPropTagResolver.resolve(nameToResolve);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, methodName, "Getting Exception while resolving Tags and Attributes in Property method with Default Source Files. - ", e);
            }
            if (res == null)
            {
                // When the default file yields nothing, user files are tried in order until one
                // gives a value.
                for (int i = 0; res == null && fileNames != null && i < fileNames.Length; i++)
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                        CmonLogger.debugLog(className, methodName, "No value present in cmon property file for key = " + key + ". hence, going to resolve from the file provided by user.");

                    // The default lookup has already cached the cmon.env path, even if that file
                    // was missing, so this initialize makes the next resolve read the decoded user
                    // file.
                    instanceOfPropTagResolver.initialize(HttpUtility.UrlDecode(fileNames[i]));
                    try
                    {
                        res = instanceOfPropTagResolver.resolve(nameToResolve);
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, methodName, "Getting Exception while resolving Tags and Attributes in Property method with Custom Source Files. - ", e);
                    }

                }
            }
            t.setValue(res);
        }
        catch (Exception e)
        {
            CmonLogger.stackTraceLog(className, methodName, "Getting Exception while resolving Tags and Attributes in Property method. - ", e);
        }
    }
    else
        if (resolverType.Equals("inline", StringComparison.CurrentCultureIgnoreCase))
    {
        // inline takes the name part itself as the value.
        t.setValue(nameToResolve);
    }
                    t.setKey(key);
                    t.setNameSpace(resolverType);
                    // Pre-increment makes the first id 1.
                    t.setId(++tagIdCounter);
                    this.listOfResolvedTags.Add(t);
                }else {
                    CmonLogger.errorLog(className, methodName, "Invalid tag syntax : basic conditions for tags not verified : ");
                }
            }

            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, methodName, "Getting Exception while resolving Tags and Attributes - ", ex);
            }
        }

        /// <summary>
        /// Builds the JSON text by hand. Keys and values pass through encode, so none contains a
        /// double quote, and backslashes are doubled. Tags with null values are skipped, and only
        /// the first tag for a given encoded key is kept. Example: app=inline:web,zone=env:ZONE
        /// with ZONE unset gives {"app":"web"}, and no tags give {}. Returns null if building
        /// fails.
        /// </summary>
        private String convertToJSON()
        {
            String methodName = "convertToJSON";
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                CmonLogger.debugLog(className, methodName, "Method Called.");

            String json = "{";
            try
            {
                this.mapOfResolvedTags = new Dictionary<String, String>();
                for (int i = 0; i < listOfResolvedTags.Count; i++)
                {
                    Tag currentTag = listOfResolvedTags.ElementAt(i);
                    String value = currentTag.getValue();
                    if (value != null)
                    {
                        // Duplicates are checked after encoding, so keys such as a;b and a|b
                        // collide as a_b.
                        String tagKey = encode(currentTag.getKey());
                        String tagValue = encode(value);

                        // Checking Duplicate key presence
                        if (!mapOfResolvedTags.ContainsKey(tagKey))
                        {
                            mapOfResolvedTags.Add(tagKey, tagValue);
                        }
                        else
                        {
                            CmonLogger.infoLog(className, methodName, "Duplicate key is present in Tags/Attributes = " + tagKey);
                        }
                    }
                }

                foreach (KeyValuePair<String, String> e in mapOfResolvedTags)
                {
                    json = json + "\"" + e.Key.Replace("\\", "\\\\") + "\":\"" + e.Value.Replace("\\", "\\\\") + "\",";
                }

                if (json.EndsWith(","))
                    json = json.Remove(json.Length - 1);

                json = json + "}";
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, methodName, "Getting Exception while Converting to JSON Format", ex);
                return null;
            }

            return json;
        }

        /// <summary>
        /// Maps each character through a 256-entry table that keeps it unchanged except the double
        /// quote, single quote, comma, colon, semicolon, braces and pipe, which become '_'. A
        /// character above 255 indexes past the table, and the resulting exception is caught so the
        /// character is kept as is. Example: a:b|c becomes a_b_c.
        /// </summary>
        private String encode(String value)
        {
            String methodName = "encode";
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                CmonLogger.debugLog(className, methodName, "Method Called.");

            StringBuilder cleanName = new StringBuilder();
            int[] illegalChars = new int[256];

            for (int i = 0; i < 256; i++)
            {
                illegalChars[i] = i;

                illegalChars[(int)'"'] = '_';
                illegalChars[(int)'\''] = '_';
                illegalChars[(int)','] = '_';
                illegalChars[(int)':'] = '_';
                illegalChars[(int)';'] = '_';
                illegalChars[(int)'{'] = '_';
                illegalChars[(int)'|'] = '_';
                illegalChars[(int)'}'] = '_';
            }

            for (int i = 0; i < value.Length; i++)
            {
                try
                {
                    cleanName.Append((char)illegalChars[value[i]]);
                }
                catch (Exception)
                {
                    cleanName.Append(value[i]);
                }
            }

            return cleanName.ToString();
        }
    }
}
