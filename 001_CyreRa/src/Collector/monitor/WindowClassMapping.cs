/*
 * Loads a performance-counter XML configuration into static maps: monitor group name maps to
 * category name, which maps to a WindowCategoryProperty built from the attributes of the vbs,
 * Category, Counter, Filter, Command and Query elements. setClassMapping is the entry point and
 * skips loading once the outer map has entries. Separately, parseAndUpdateUrlGroupMap runs a
 * category's configured query through cmd.exe. It scans the output and records URL group IDs and
 * their vector keys in the shared httpUrlGroupMap under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace CyreRa.monitor
{
    class WindowClassMapping
    {
        /// <summary>
        /// Passed as the class name to every log call.
        /// </summary>
        private static readonly String className = "WindowClassMapping";
        /// <summary>
        /// Outer key is each vbs element's name attribute and inner key is each Category's name.
        /// Only readCatagoryGraphConfiguration fills it, and any entry in it makes setClassMapping
        /// skip reloading.
        /// </summary>
        public static Dictionary<String, Dictionary<String, WindowCategoryProperty>> perfClassGraphMap = new 
                                                        Dictionary<String, Dictionary<String, WindowCategoryProperty>>();
        
        /// <summary>
        /// Replaced with a new dictionary for each vbs element, and that same instance is stored in
        /// perfClassGraphMap, so after loading it refers to the last group's map.
        /// </summary>
        static Dictionary<String, WindowCategoryProperty> graphDict = null;
        /// <summary>
        /// Keyed by lower-cased URL group ID. parseAndUpdateUrlGroupMap reads and adds to it
        /// without creating it, so it must be assigned before that method runs.
        /// </summary>
        public static Dictionary<String, HttpURLGroupMon> httpUrlGroupMap = null;

        /// <summary>
        /// Separators exposed for formatting monitor data fields, report fields and vector key
        /// parts.
        /// </summary>
        public static String monDataseparator = " ";
        public static String monDataReportseparator = ",";
        public static String vectorSeparator="_";

        /// <summary>
        /// Serializes parseAndUpdateUrlGroupMap so concurrent calls do not interleave their changes
        /// to httpUrlGroupMap.
        /// </summary>
        static Object staticLock = new Object();

        /// <summary>
        /// Reads the query output line by line until a "Request queues:" line or end of stream.
        /// Each "URL group ID:" line looks up or creates the group entry and sets its vector key to
        /// the ID. A later line that contains any configured vector key token sets the key again on
        /// that same group: "Unnamed" for an unnamed queue, otherwise the text after the first ":
        /// ". Example: "URL group ID: FF00000040000001" yields key "ff00000040000001".
        /// </summary>
        public static void parseAndUpdateUrlGroupMap(WindowCategoryProperty winCatProp)
        {
           
            lock (staticLock)
            {
                Process process = null;
                try
                {                 
                    process = new System.Diagnostics.Process();
					process.StartInfo.FileName = "cmd.exe";
                    // The /c switch makes cmd.exe exit after the command, so the output stream
                    // ends and the read loop finishes.
                    process.StartInfo.Arguments = "/c " + winCatProp.getWmiQuery();
					process.StartInfo.UseShellExecute = false;
                    // StandardOutput can be read only when output is redirected and
                    // UseShellExecute is false.
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Verb = "runas";
                    process.Start();

                    //The output data string
                    System.IO.StreamReader outputReader = process.StandardOutput;

                    // Holds the group from the most recent "URL group ID:" line, and vector key
                    // lines update this group.
                    HttpURLGroupMon httpUrlGroupMon = null;
                    string line = "";
                    while ((line = outputReader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // When this text appears, the configured query is treated as
                        // misconfigured: the error is logged and the method stops without reading
                        // further output.
                        if (line.IndexOf("The following command was not found") > -1)
                        {
                            //Alert , Misconfiguration
                            CmonLogger.errorLog(className, "parseAndUpdateUrlGroupMap", "User have configured wrong command = " + winCatProp.getWmiQuery());
                            return;
                        }

                        // Output after the "Request queues:" heading is not parsed.
                        if (line.IndexOf("Request queues:") > -1)
                        {
                            break;
                        }

                        if (line.IndexOf("URL group ID:") > -1)
                        {
                            // Takes the text after the first ": " and lower-cases it, so IDs that
                            // differ only in case share one entry.
                            String urlGroupId = line.Substring(line.IndexOf(": ") + 2).ToLower();
                            if (!httpUrlGroupMap.TryGetValue(urlGroupId,out httpUrlGroupMon))
                            {
                                httpUrlGroupMon = new HttpURLGroupMon();
                                httpUrlGroupMap.Add(urlGroupId, httpUrlGroupMon);
                            }
                            httpUrlGroupMon.setVectorKey(urlGroupId);

                        }
                        // Tokens come from the Query element's comma-separated vectorKey
                        // attribute.
                        String[] tokens = winCatProp.getVectorKeyInQuery();
                        foreach (String vKey in tokens)
                        {
                            if (line.IndexOf(vKey) > -1)
                            {
                                if (line.IndexOf("Request queue is unnamed.") > -1)
                                {
                                    httpUrlGroupMon.setVectorKey("Unnamed");
                                }
                                else
                                {
                                    // For example, "Name: abc" gives the vector key "abc".
                                    httpUrlGroupMon.setVectorKey(line.Substring(line.IndexOf(": ") + 2));
                                }
                            }
                        }

                    }
                }
                catch(Exception exe)
                {
                    // Exceptions are logged and not rethrown, so the caller sees no failure.
                    CmonLogger.stackTraceLog(className, "parseAndUpdateUrlGroupMap", "Exception = ", exe);
                }
                finally
                {
                    if (process != null)
                    {
                        // Errors while releasing the process are ignored so the finally block
                        // itself never throws.
                        try
                        {
                            process.Close();
                            process.Dispose();
                            process.Kill();
                        }
                        catch(Exception)
                        {

                        }

                        process = null;
                    }
                }
            }
        }

        /// <summary>
        /// Loads only while perfClassGraphMap is empty, so calls after a load that added any group
        /// do nothing, and a load that added nothing is tried again on the next call.
        /// </summary>
        public static void setClassMapping()
        {
            if (perfClassGraphMap.Count > 0)
            {
                return;
            }
            readCatagoryGraphConfiguration();
        }
        public static void readCatagoryGraphConfiguration()
        {
            // Goes two directories up from the assembly file. For <root>\bin\app.dll, the first
            // call gives <root>\bin, the second gives <root>, and the result is
            // <root>\sys\PerfCounter.xml.
            String configFilePath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(WindowClassMapping).Assembly.Location)) + Path.DirectorySeparatorChar + "sys" + Path.DirectorySeparatorChar + "PerfCounter.xml";
            CmonLogger.infoLog(className, "readCatagoryGraphConfiguration", "Configuration File Path = " + configFilePath);
            try
            {

                XElement doc = XElement.Load(configFilePath);

                // Optional element whose non-empty value attribute overwrites TalvaRen.MAX_VALUE.
                // Non-numeric text makes Convert.ToInt64 throw, which ends the whole load in the
                // catch below.
                if (doc.Element("MAX_VALID_INT_VALUE") != null) {
                    string maxValueStr = doc.Element("MAX_VALID_INT_VALUE").Attribute("value").Value;
                    if(!maxValueStr.Equals("")){
                        TalvaRen.MAX_VALUE = Convert.ToInt64(maxValueStr);
                        CmonLogger.infoLog(className, "readCatagoryGraphConfiguration", "Setting MAX_VALID_INT_VALUE = " + TalvaRen.MAX_VALUE.ToString());
                    }
                }
                
                // Each vbs element is one monitor group, and its replace, type, monMode and prefix
                // attributes are copied into every category of that group.
                foreach (XElement perfMon in doc.Elements("vbs"))
                {

                    graphDict = new Dictionary<String, WindowCategoryProperty>();
                    foreach (XElement catagory in perfMon.Elements("Category"))
                    {
                        WindowCategoryProperty winCatProp = new WindowCategoryProperty();

                        if (perfMon.Attribute("replace") != null)
                        {
                            winCatProp.setReplaceToken(perfMon.Attribute("replace").Value);
                        }

                        if (perfMon.Attribute("type") != null)
                        {
                            winCatProp.setMonitorType(perfMon.Attribute("type").Value);
                        }

                        if (perfMon.Attribute("monMode") != null) {
                            winCatProp.setMonMode(perfMon.Attribute("monMode").Value);
                        }

                        if (perfMon.Attribute("prefix") != null)
                        {
                            winCatProp.setPrefix(perfMon.Attribute("prefix").Value);
                        }

                        if (catagory.Attribute("instance") != null)
                        {
                            winCatProp.setDefaultInstance(catagory.Attribute("instance").Value);
                        }
                        
                        //find counter name and Formula Part
                        winCatProp.setCategoryName(catagory.Attribute("name").Value);
                        foreach (XElement counter in catagory.Elements("Counter"))
                        {
                            // Counter names are lower-cased, mode defaults to "monitor" and
                            // reportStatus to "false" when those attributes are absent, and
                            // formula and code stay null.
                            String counterName = counter.Attribute("name").Value.ToLower();
                            String formula = null;
                            String[] partCodeList = null;
                            String mode = "monitor";
                            String reportStatus = "false";
                            if (counter.Attribute("formula") != null)
                            {
                                formula = counter.Attribute("formula").Value;
                            }

                            if (counter.Attribute("code") != null)
                            {
                                // For example, code="a,b" becomes ["a","b"].
                                partCodeList = counter.Attribute("code").Value.Split(',');
                            }

                            if (counter.Attribute("mode") != null)
                            {
                                mode = counter.Attribute("mode").Value;
                                // Every counter that has a mode sets the category mode again, so
                                // the last such counter decides it.
                                winCatProp.setCategoryMode(mode);
                            }

                            if (counter.Attribute("reportStatus") != null)
                            {
                                reportStatus = counter.Attribute("reportStatus").Value;
                            }

                            winCatProp.addGraph(counterName, formula, partCodeList, mode, reportStatus);
                        }

                        //filter for category
                        foreach (XElement cat in catagory.Elements("Filter"))
                        {
                            if (cat.Attribute("device") != null)
                            {
                                // With several Filter elements, each later device or matchKey
                                // overwrites the earlier one.
                                winCatProp.setDeviceFilter(cat.Attribute("device").Value);
                            }

                            if (cat.Attribute("matchKey") != null)
                            {
                                winCatProp.setMatchKey(cat.Attribute("matchKey").Value);
                            }
                        }

                        //Command
                        foreach (XElement cat in catagory.Elements("Command"))
                        {
                            if (cat.Attribute("name") != null)
                            {
                                // With several Command elements, the last one that has a name
                                // wins.
                                winCatProp.setWinCommand(cat.Attribute("name").Value);
                            }
                        }
                        
                        //Query
                        foreach (XElement cat in catagory.Elements("Query"))
                        {
                            if (cat.Attribute("name") != null)
                            {
                                winCatProp.setWmiQuery(cat.Attribute("name").Value);
                            }

                            if (cat.Attribute("vectorKey") != null)
                            {
                                // A value such as "x,y" becomes ["x","y"], and
                                // parseAndUpdateUrlGroupMap searches output lines for these
                                // tokens.
                                winCatProp.setVectorKeyInQuery(cat.Attribute("vectorKey").Value.Split(','));
                            }
                            
                        }


                        //add to the category class
                        graphDict.Add(catagory.Attribute("name").Value, winCatProp);
                    }

                    // A duplicate group name here, or a duplicate Category name in the earlier
                    // graphDict.Add, makes Dictionary.Add throw. The load then stops, while groups
                    // already added remain in the map.
                    perfClassGraphMap.Add(perfMon.Attribute("name").Value, graphDict);
                }

            }
            catch (Exception exe)
            {
                // A missing file, malformed XML or a missing required name attribute also ends the
                // load here and leaves any partial results in place.
                CmonLogger.stackTraceLog(className, "readCatagoryGraphConfiguration", "Due to incorrect XML format, Exception occurs : ", exe);
            }
        }
}
}
