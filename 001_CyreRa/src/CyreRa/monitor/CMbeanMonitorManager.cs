/*
 * Turns a monitor request string into a GenericJMXDTO and wraps it in a new CMbeanMonitor that the
 * manager keeps as its current monitor. parseStartMonitorMsg first tries XML deserialization with
 * its type argument. On any failure there it falls back to monJsonParser, which walks a JSON tree
 * key by key into the same DTO. The manager's shared state (the MBean server connection, the
 * logger and the set of Java wrapper type names) is handed to each new CMbeanMonitor, so
 * mbeanServer should be assigned before parsing, and closeConnection only clears that reference.
 * Every parse failure is logged and surfaces to the caller as a MonitorParseException, while
 * DataVO is a small value holder ordered by index.
 */
using javax.management;
using javax.management.remote;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using ObjectName = javax.management.ObjectName;

namespace CyreRa
{
    /// <summary>
    /// Holds one current monitor at a time: each successful parse replaces cMbeanMonitorObj with a
    /// freshly built CMbeanMonitor.
    /// </summary>
    public class CMbeanMonitorManager
    {
        /// <summary>
        /// The same logger instance is passed into every CMbeanMonitor this manager creates and is
        /// used for all error and debug output here.
        /// </summary>
        protected CmonLogger cmonLogger;
        /// <summary>
        /// Replaced on every parse call as soon as the DTO is built, even when the monitor name
        /// check that follows then throws.
        /// </summary>
        public CMbeanMonitor cMbeanMonitorObj { get; set; }
        /// <summary>
        /// Not opened in this class; whatever a caller assigns is passed into the next
        /// CMbeanMonitor, and closeConnection sets it back to null.
        /// </summary>
        public MBeanServerConnection mbeanServer { get; set; }
        /// <summary>
        /// Thread-safe map from string keys to integer IDs, created empty in the constructor.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, int> vectorToIDMap;

        /// <summary>
        /// Passed as the class name argument of every log call made from this class.
        /// </summary>
        public string className = "CMbeanMonitorManager";

        /// <summary>
        /// Java type names handed to each CMbeanMonitor; a HashSet of strings compares
        /// case-sensitively, so both capitalised and lowercase spellings are listed explicitly.
        /// </summary>
        public HashSet<string> wrapperClassSet = new HashSet<string>();

        /// <summary>
        /// Only the logger is injected; mbeanServer and cMbeanMonitorObj stay null until a caller
        /// sets the connection and parseStartMonitorMsg builds the monitor.
        /// </summary>
        public CMbeanMonitorManager(CmonLogger cmonLogger)
        {
            this.cmonLogger = cmonLogger;

            this.vectorToIDMap = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

            this.wrapperClassSet.Add("java.lang.Double");
            this.wrapperClassSet.Add("java.lang.double");
            this.wrapperClassSet.Add("java.lang.Integer");
            this.wrapperClassSet.Add("java.lang.integer");
            this.wrapperClassSet.Add("java.lang.Long");
            this.wrapperClassSet.Add("java.lang.long");
            this.wrapperClassSet.Add("java.lang.Object");
        }

        /// <summary>
        /// Only drops the reference to the MBean server connection and logs the resulting null
        /// value; its log entries carry the method name resetMonitoringData.
        /// </summary>
        public void closeConnection()
        {
            if (null != this.mbeanServer)
            {
                try
                {
                    this.mbeanServer = null;
                }
                catch (Exception e)
                {
                    this.cmonLogger.monitorErrorLog(this.className, "resetMonitoringData", "Exception in resetting mbeanServer to null :" + e);
                }
            }
            this.cmonLogger.monitorDebugLog(this.className, "resetMonitoringData", "mbeanServer is reset to null: mbeanServer = " + this.mbeanServer);
        }
        /// <summary>
        /// Keeps its own copy of the message so getMessage returns the text given to the
        /// constructor; with the parameterless constructor getMessage returns null.
        /// </summary>
        public class MonitorParseException : Exception
        {
            public long serialVersionUID = 1L;
            public MonitorParseException()
            {
            }

            public string getMessage()
            {
                return message;
            }
            string message;
            public MonitorParseException(string msg) : base(msg)
            {

                message = msg;
            }
        }
        /**
        * This method parses the monitor request sent from cmon client and creates
        * CMbeanMonitor object by settings parameters.
        *
        * @param clientmsg
        *            monitor request
        */
        public void parseStartMonitorMsg<Monitors>(string clientmsg) where Monitors : class
        {
            // Every exception inside, including the MonitorParseExceptions thrown below, lands in
            // the outer catch, which logs it and rethrows a new MonitorParseException with the
            // same message text.
            try
            {
                // The NA check ignores case, so "na" or "Na" are rejected the same way as an empty
                // or null request.
                if (clientmsg == null || clientmsg.Equals("") || clientmsg.Equals("NA", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new MonitorParseException("Got monitor request null/blank.");
                }

                String monitorName = null;

                var filereader = clientmsg;

                String monitorXMLData = filereader;
                if (null == monitorXMLData || "".Equals(monitorXMLData))
                {
                    throw new MonitorParseException("After decoding , xml data is found null");
                }

                // This middle catch turns any failure while deserializing or building the monitor
                // into the generic "Exception in Creating Monitor Obj from xml," message, so the
                // specific cause is only visible in the log.
                try
                {                    
                    GenericJMXDTO monitorJSObject = null;

                    try
                    {
                        // Xml Data Parse with Serialization
                        XmlSerializer serializer = new XmlSerializer(typeof(Monitors));
                        // The result is cast to GenericJMXDTO, so a type argument that
                        // deserializes to a different type fails the cast here and also takes the
                        // JSON path below.
                        using (System.IO.TextReader reader = new System.IO.StringReader(monitorXMLData))
                        {
                            monitorJSObject = (GenericJMXDTO)serializer.Deserialize(reader);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        // Any XML failure, whether malformed text, a different root element or the
                        // cast, switches to JSON parsing of the same string.
                        this.cmonLogger.monitorErrorLog(this.className, "parseStartMonitorMsg", "Exception occured while using JAXBContext,Now trying to use Gson library to parse file content." + e);
                        try
                        {
                            // Returns null when the JSON has no top-level Monitor key; the
                            // monitorName read below then throws on the null, which ends in the
                            // middle catch.
                            monitorJSObject = this.monJsonParser(monitorXMLData);
                        }
                        catch (Exception parseExcep)
                        {
                            this.cmonLogger.monitorErrorLog(this.className, "parseStartMonitorMsg", "Not able to parse file content due to some error." + parseExcep);
                            throw new MonitorParseException("Exception occured in Json parsing...");
                        }
                    }

                    monitorName = monitorJSObject.monitorName;

                    // Built with the current mbeanServer, logger and wrapperClassSet; if no
                    // connection has been assigned yet, null is what the monitor receives.
                    this.cMbeanMonitorObj = new CMbeanMonitor(this.mbeanServer, this.cmonLogger, this.wrapperClassSet);
                    this.cMbeanMonitorObj.monitorObj = monitorJSObject;
                }
                catch (Exception e)
                {
                    this.cmonLogger.monitorErrorLog(this.className, "parseStartMonitorMsg", "Exception in Creating Monitor Obj from xml" + e);
                    throw new MonitorParseException("Exception in Creating Monitor Obj from xml,");
                }

                // Checked only after cMbeanMonitorObj has already been replaced, so a monitor with
                // a blank name still becomes the current one before the exception propagates.
                if (monitorName == null || monitorName.Equals(""))
                {
                    throw new MonitorParseException("Got MON_NAME null/blank.");
                }
            }
            catch (Exception e)
            {
                this.cmonLogger.monitorErrorLog(this.className, "parseStartMonitorMsg", "Exception occur in parsing cm_init_monitor." + e);
                // Rewrapping keeps only the message text; the original exception type and stack
                // trace are not attached to the new exception.
                throw new MonitorParseException(e.Message);
            }
        }

        /// <summary>
        /// Builds a GenericJMXDTO from JSON shaped as {"Monitor": {...}}, copying each field only
        /// when its key is present, so absent keys leave null, or 0 for mbeanServerType. Key
        /// lookups are exact and case-sensitive. String fields take the token's ToString, so a
        /// nested object becomes its JSON text and JSON true for isEnabled becomes "True".
        /// Malformed JSON or a value of the wrong kind throws out to the caller.
        /// </summary>
        public GenericJMXDTO monJsonParser(String monConfig)
        {
            GenericJMXDTO monitorObj = null;

            
            // JObject.Parse throws on text that is not a JSON object, so an XML string reaching
            // this point ends in an exception rather than a null result.
            JObject monJson = Newtonsoft.Json.Linq.JObject.Parse(monConfig); ;

            if (monJson == null)
            {
                this.cmonLogger.monitorErrorLog(this.className, "monJsonParser", "Configuration file " + monConfig + " is not in JSON format");
                return null;
            }

            if (monJson.GetValue("Monitor") != null)
            {
                monitorObj = new GenericJMXDTO();

                // The cast requires Monitor to be a JSON object; an array or scalar there throws
                // InvalidCastException.
                JObject monJson2 = (JObject)monJson.GetValue("Monitor");

                if (monJson2.GetValue("monitorName") != null)
                    monitorObj.monitorName = monJson2.GetValue("monitorName").ToString();

                if (monJson2.GetValue("monitorId") != null)
                    monitorObj.monitorId = monJson2.GetValue("monitorId").ToString();

                if (monJson2.GetValue("isEnabled") != null)
                    monitorObj.isEnabled = monJson2.GetValue("isEnabled").ToString();

                if (monJson2.GetValue("includeMonitorName") != null)
                    monitorObj.includeMonitorName = monJson2.GetValue("includeMonitorName").ToString();

                if (monJson2.GetValue("includeVectorName") != null)
                    monitorObj.includeVectorName = monJson2.GetValue("includeVectorName").ToString();

                // Explicit JToken-to-int conversion; a value that cannot be converted throws and
                // aborts the whole parse.
                if (monJson2.GetValue("mbeanServerType") != null)
                    monitorObj.mbeanServerType = (int)(monJson2.GetValue("mbeanServerType"));

                //Vector Section Parsing
                if (monJson2.GetValue("vector") != null)
                {
                    // The monitor-level vector is a single object, not a list, and stays null when
                    // its key is absent.
                    GenericJMXDTO.Vector vector = new GenericJMXDTO.Vector();
                    JObject monJson3 = (JObject)monJson2.GetValue("vector");

                    if (monJson3.GetValue("defString") != null)
                        vector.defString = monJson3.GetValue("defString").ToString();

                    if (monJson3.GetValue("merge") != null)
                        vector.merge = monJson3.GetValue("merge").ToString();

                    // Explicit JToken-to-char conversion; when the key is absent the property
                    // keeps the default char value.
                    if (monJson3.GetValue("vecReplaceSymbols") != null)
                        vector.vecReplaceSymbols = (char)monJson3.GetValue("vecReplaceSymbols");
                    monitorObj.vector = vector;

                }

                // Beans are collected only when both mbeans and its beans key exist; with mbeans
                // but no beans, mbeans.beans stays null.
                if (monJson2.GetValue("mbeans") != null)
                {
                    monitorObj.mbeans = new GenericJMXDTO.Mbeans();
                    JObject monJson4 = (JObject)monJson2.GetValue("mbeans");
                    if (monJson4.GetValue("beans") != null)
                    {
                        monitorObj.mbeans.beans = new List<GenericJMXDTO.Mbeans.Beans>();
                        // Iterating a JToken walks its children, so beans is expected to be an
                        // array; each element is cast to JObject, and a non-object element throws.
                        foreach (JObject monJson5 in monJson4.GetValue("beans"))
                        {
                            GenericJMXDTO.Mbeans.Beans bean = new GenericJMXDTO.Mbeans.Beans();

                            if (monJson5.GetValue("objectNamePattern") != null)
                                bean.objectNamePattern = monJson5.GetValue("objectNamePattern").ToString();
                            
                            // The JSON key is VecFilters with a capital V and holds one filter
                            // object, whereas ObjFilters below holds a list under its Filter key.
                            if (monJson5.GetValue("VecFilters") != null)
                            {
                                GenericJMXDTO.Mbeans.Beans.VecFilters filter = new GenericJMXDTO.Mbeans.Beans.VecFilters();
                                JObject monJson6 = (JObject)monJson5.GetValue("VecFilters");
                                if (monJson6.GetValue("key") != null)
                                    filter.key = monJson6.GetValue("key").ToString();
                    
                                if (monJson6.GetValue("value") != null)
                                    filter.value = monJson6.GetValue("value").ToString();
                    
                                if (monJson6.GetValue("Opr") != null)
                                    filter.Opr = monJson6.GetValue("Opr").ToString();
                                
                                bean.vecFilters= filter;
                            }

                            if (monJson5.GetValue("ObjFilters") != null)
                            {
                                bean.objFilters = new GenericJMXDTO.Mbeans.Beans.ObjFilters();
                                JObject monJson6 = (JObject)monJson5.GetValue("ObjFilters");
                                if (monJson6.GetValue("Filter") != null)
                                {
                                    JToken FillterSubNode = monJson6.GetValue("Filter");
                                    bean.objFilters.filter = new List<GenericJMXDTO.Mbeans.Beans.ObjFilters.Filter>();
                                    // Each Filter entry is cast to JObject; a null entry is
                                    // skipped rather than added.
                                    foreach (JObject subJonNode in FillterSubNode)
                                    {
                                        if (subJonNode != null)
                                        {
                                            GenericJMXDTO.Mbeans.Beans.ObjFilters.Filter ObjFilter = new GenericJMXDTO.Mbeans.Beans.ObjFilters.Filter();

                                            if (subJonNode.GetValue("key") != null)
                                                ObjFilter.key = subJonNode.GetValue("key").ToString();
                            
                                            // value is walked as a list of child tokens and each
                                            // is stored in its string form; for example ["a","b"]
                                            // yields a two-item list.
                                            if (subJonNode.GetValue("value") != null)
                                            {
                                                JToken ObjValuesJsonNode = (JToken)subJonNode.GetValue("value");
                                                ObjFilter.value = new List<String>();
                                                foreach (JToken ObjValueJSonNode in ObjValuesJsonNode)
                                                {
                                                    ObjFilter.value.Add(ObjValueJSonNode.ToString());
                                                }

                                            }

                                            if (subJonNode.GetValue("operation") != null)
                                                ObjFilter.operation = subJonNode.GetValue("operation").ToString();

                                            bean.objFilters.filter.Add(ObjFilter);
                                        }
                                    }
                                }
                            }

                            if (monJson5.GetValue("filters") != null)
                            {
                                bean.filters = new GenericJMXDTO.Mbeans.Beans.Filters();
                                JObject monJson6 = (JObject)monJson5.GetValue("filters");
                                if (monJson6.GetValue("filterType") != null)
                                    bean.filters.filterType = monJson6.GetValue("filterType").ToString();
                                
                                if (monJson6.GetValue("filterStr") != null)
                                    bean.filters.filterStr = monJson6.GetValue("filterStr").ToString();
                            }
                    
                          // Property entries keep depth as text; Property.CompareTo parses it as
                          // an integer when the list is sorted.
                          if (monJson5.GetValue("vectors") != null)
                            {
                                bean.vectors = new GenericJMXDTO.Mbeans.Beans.Vectors();
                                JObject monJson6 = (JObject)monJson5.GetValue("vectors");
                                if (monJson6.GetValue("type") != null)
                                    bean.vectors.type = monJson6.GetValue("type").ToString();
                                
                                if (monJson6.GetValue("prefix") != null)
                                    bean.vectors.prefix = monJson6.GetValue("prefix").ToString();
                                
                                if (monJson6.GetValue("defString") != null)
                                    bean.vectors.defString = monJson6.GetValue("defString").ToString();
                                
                                if (monJson6.GetValue("separator") != null)
                                    bean.vectors.separator = monJson6.GetValue("separator").ToString();
                                
                                if (monJson6.GetValue("property") != null)
                                {
                                    JToken vectorpropertySubNode = (JToken)monJson6.GetValue("property");
                                    bean.vectors.property = new List<GenericJMXDTO.Mbeans.Beans.Vectors.Property>();
                                    foreach (JObject vectorProperty in vectorpropertySubNode)
                                    {
                                        GenericJMXDTO.Mbeans.Beans.Vectors.Property vectorprops = new GenericJMXDTO.Mbeans.Beans.Vectors.Property();
                                        if (vectorProperty.GetValue("name") != null)
                                            vectorprops.name = vectorProperty.GetValue("name").ToString();
                                
                                        if (vectorProperty.GetValue("value") != null)
                                            vectorprops.value = vectorProperty.GetValue("value").ToString();
                                
                                        if (vectorProperty.GetValue("depth") != null)
                                            vectorprops.depth = vectorProperty.GetValue("depth").ToString();
                                
                                        if (vectorProperty.GetValue("operation") != null)
                                            vectorprops.operation = vectorProperty.GetValue("operation").ToString();
                                
                                        bean.vectors.property.Add(vectorprops);
                                    }
                                }
                            }
                    
                          if (monJson5.GetValue("attribute") != null)
                            {
                                JToken attrSubNode = (JToken)monJson5.GetValue("attribute");
                                bean.attribute = new List<GenericJMXDTO.Mbeans.Beans.Attribute>();
                                // Each attribute entry must be a JSON object and is appended in
                                // the order it appears in the array.
                                foreach (JObject attrProperty in attrSubNode)
                                {
                                    GenericJMXDTO.Mbeans.Beans.Attribute attrProps = new GenericJMXDTO.Mbeans.Beans.Attribute();
                            
                          if (attrProperty.GetValue("name") != null)
                                        attrProps.name = attrProperty.GetValue("name").ToString();
                            
                          if (attrProperty.GetValue("type") != null)
                                        attrProps.type = attrProperty.GetValue("type").ToString();
                            
                          if (attrProperty.GetValue("dataType") != null)
                                        attrProps.dataType = attrProperty.GetValue("dataType").ToString();
                            
                          if (attrProperty.GetValue("index") != null)
                                        attrProps.index = attrProperty.GetValue("index").ToString();

                            
                          if (attrProperty.GetValue("path") != null)
                                        attrProps.path = attrProperty.GetValue("path").ToString();
                            
                          // Unlike the string fields, value keeps the JToken itself, so a number
                          // or nested object stays a JSON token rather than text.
                          if (attrProperty.GetValue("value") != null)
                                        attrProps.value = attrProperty.GetValue("value");
                            
                          bean.attribute.Add(attrProps);
                            
                          }
                            }
                    
                            //Parse Stats Data.
                            if (monJson5.GetValue("stats") != null)
                            {
                                // Stats mirror the attribute layout plus subType and are likewise
                                // kept in array order.
                                bean.stats = new List<GenericJMXDTO.Mbeans.Beans.Stats>();
                                foreach (JObject statProperty in monJson5.GetValue("stats"))
                                {
                                    GenericJMXDTO.Mbeans.Beans.Stats statProps = new GenericJMXDTO.Mbeans.Beans.Stats();

                                    if (statProperty.GetValue("name") != null)
                                        statProps.name = statProperty.GetValue("name").ToString();
                                    
                                    if (statProperty.GetValue("type") != null)
                                        statProps.type = statProperty.GetValue("type").ToString();
                                    
                                    if (statProperty.GetValue("dataType") != null)
                                        statProps.dataType = statProperty.GetValue("dataType").ToString();

                                    if (statProperty.GetValue("subType") != null)
                                        statProps.subType = statProperty.GetValue("subType").ToString();
                                    
                                    if (statProperty.GetValue("index") != null)
                                        statProps.index = statProperty.GetValue("index").ToString();
                                    
                                    if (statProperty.GetValue("path") != null)
                                        statProps.path = statProperty.GetValue("path").ToString();
                                    // As with attributes, the raw JToken is stored, not its string
                                    // form.
                                    if (statProperty.GetValue("value") != null)
                                        statProps.value = statProperty.GetValue("value");

                                    bean.stats.Add(statProps);
                                    
                                }
                            }
                            
                            // Appended only after all of its sections are read; an exception in
                            // any section aborts the whole parse instead.
                            monitorObj.mbeans.beans.Add(bean);
                        }
                    }
                }
            }
            // Null only when the top-level Monitor key is missing.
            return monitorObj;
        }
    }
    /// <summary>
    /// Holds one collected value with its attribute name, type code, position and previous value,
    /// and sorts by index.
    /// </summary>
    public class DataVO : IComparable<DataVO>
    {
        public string attrName { get; set; }
        public int type { get; set; }
        public object value { get; set; }
        public int index { get; set; }
        public object prevValue { get; set; }

        /// <summary>
        /// value and prevValue start null until a caller assigns them.
        /// </summary>
        public DataVO(string attrName, int type, int index)
        {
            this.attrName = attrName;
            this.index = index;
            this.type = type;
        }

        /// <summary>
        /// Format is attrName:index:type:value; for example name "count", index 2, type 1 and value
        /// 7 give "count:2:1:7".
        /// </summary>
        public override string ToString()
        {
            return attrName + ":" + index + ":" + type + ":" + value;
        }

        /// <summary>
        /// Orders ascending by index through subtraction: index 2 against index 5 gives -3, so the
        /// first sorts earlier.
        /// </summary>
        public int CompareTo(DataVO obj)
        {
            return this.index - obj.index;
        }
    }
}
