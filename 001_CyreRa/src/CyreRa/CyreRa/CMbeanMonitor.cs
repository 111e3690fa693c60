/*
 * Reads attribute values from MBeans over a JMX server connection, following the configuration
 * held in monitorObj, and groups the results under vector names. processMonitor calls
 * fetchMbeanAttributeValue, which runs these steps for each configured bean entry: it builds an
 * optional numeric query, lists the matching ObjectNames, drops names the object filter rejects,
 * builds a vector name and passes it through the positive/negative filter, then reads each
 * configured attribute as a number or "NaN". Results collect in dataMap, keyed by vector name.
 * dataMap is cleared at the start of every fetch, so it reflects only the latest pass.
 * handleMergeVectors can then fold every list into one entry under the monitor's default vector
 * name and give that name a numeric id. monitorObj must be set before processMonitor runs, and
 * posNegfilter is state shared between the fetch loop and posNegVectorFilter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using javax.management;
using java.util.concurrent.atomic;

namespace CyreRa
{

    /// <summary>
    /// Mbean Monitor is generic monitor for capturing attributes of a Mbean.
    /// It captures attribute values using the information supplied by user
    /// via config xml files in mbean config folder.
    /// 
    /// Mbeans are bean implementing management interface, and that has getters for
    /// all the attributes it has. This class uses a server connection to query them.
    /// 
    /// After that it checks the patterns , object name provided using mbean monitor
    /// and ratterns name are searched first  , then the attributes are searched using
    /// the object name and attribute name has to be matched.Once , it matches it uses
    /// attribute object from that mbean to do forward and backward mapping from the
    /// actual value of attribute to key , It is generic because attribute value can
    /// be of any type such as float , double , integer , long , string ,wrapper classes
    /// or others.
    /// </summary>
    public class CMbeanMonitor
    {
        /// <summary>
        /// Connection that processMonitor hands to fetchMbeanAttributeValue; the other methods
        /// receive a server as a parameter instead of reading this field.
        /// </summary>
        private MBeanServerConnection server;

        public bool isEnabled;

        //keep in this family specific commom variable
        public Dictionary<String, int> vectorToIDMap;

        //This is added to handle dynamic vectors , as vector name will be different for every insatnce
        public bool isDynamic;

        // Atomic integer used to generate vector ids
        private AtomicInteger veAtomicInteger = new AtomicInteger(0);
        // ConcurrentHashMmap used in cross thread communication only , where key = vectorName and value = DataVO object list
        public ConcurrentDictionary<String, List<DataVO>> dataMap { get; set; }
        /// <summary>
        /// Label passed as the first argument to this class's log calls; processMonitor's exception
        /// log uses a different label.
        /// </summary>
        private String className = "CMbeanMonitor";
        //WrapperClass Set used for data type checks
        HashSet<String> wrapperClassSet;
        /// <summary>
        /// Instance logger for messages; the checks on whether to log debug output read the static
        /// CmonLogger.debugLevel, not this instance.
        /// </summary>
        CmonLogger cmonLogger;

        /// <summary>
        /// Holds the positive/negative filter of the bean entry being processed.
        /// fetchMbeanAttributeValue overwrites it once per entry before any call to
        /// posNegVectorFilter, and a null value turns that filter off.
        /// </summary>
        private GenericJMXDTO.Mbeans.Beans.Filters posNegfilter;

        /// <summary>
        /// The MbeanMonitor Object , in which all the attributes pertaining to mbean monitor
        /// in the mbeans.cfg folder is found.
        /// </summary>
        public GenericJMXDTO monitorObj
        {
            // Read by processMonitor as the whole configuration. generateVectorNameAndDataVO also
            // reads monitorObj.vector.vecReplaceSymbols, so it must be set even when that method
            // is called directly.
            get;
            set;
        }

        /// <summary>
        /// wrapperClassSet lists attribute type names, as reported by MBeanAttributeInfo.getType,
        /// whose values are read as double. dataMap and vectorToIDMap start empty, and the 100 is
        /// only an initial capacity.
        /// </summary>
        public CMbeanMonitor(MBeanServerConnection server, CmonLogger logger, HashSet<string> wrapperClassSet)
        {
            this.wrapperClassSet = wrapperClassSet;
            this.server = server;
            cmonLogger = logger;
            this.dataMap = new ConcurrentDictionary<String, List<DataVO>>();
            this.vectorToIDMap = new Dictionary<String, int>(100);
        }

        /// <summary>
        /// This is the core method of the class , It captuures serveral mbeans
        /// and its associate attributes.
        /// </summary>
        public bool processMonitor()
        {
            // Returns true only when fetchMbeanAttributeValue reports success. Any exception
            // escaping the fetch is logged and turned into false, so callers never see an
            // exception from here.
            try
            {
                if (this.fetchMbeanAttributeValue(monitorObj, this.server) == false)
                {
                    cmonLogger.monitorErrorLog(className, "processMonitor", "Error in capturing Mbeans.");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog("CMonitorManager", "processMonitor", "Exception in process Monitor", e);
                return false;
            }
        }

        /// <summary>
        /// This method checks for vector filters configured and apply filters accordingly
        /// there are total 6 filters to select 
        /// 1. equals
        /// 2. not equals
        /// 3. less than
        /// 4. greater than
        /// 5. less than equals to
        /// 6. greter than equals
        /// </summary>
        private QueryExp checkForVectorFilter(GenericJMXDTO.Mbeans.Beans beanObj,
            GenericJMXDTO.Mbeans.Beans.VecFilters vecFilter)
        {
            // Builds a JMX QueryExp that compares one MBean attribute with an integer constant, so
            // that queryNames returns only the MBeans passing the test. For example, key
            // "ActiveCount", value "5" and Opr "greaterThan" give Query.gt(attr("ActiveCount"),
            // value(5)), which keeps MBeans whose ActiveCount is above 5. The key and operator are
            // trimmed, and the operator is matched ignoring case.
            String vecKey = null;
            int vecValue = 0;
            String vecOpr = null;
            QueryExp expr = null;
            try
            {
                cmonLogger.monitorDebugLog(className, "checkForVectorFilter", "calling vector filters");
                if (vecFilter != null)
                {
                    vecKey = vecFilter.key.Trim();
                    // The value must be an integer string. Text like "5.5" throws FormatException,
                    // the catch below logs it, and the method returns null, so the bean is queried
                    // with no extra filter.
                    vecValue = int.Parse(vecFilter.value);
                    vecOpr = vecFilter.Opr.Trim();
                }
                cmonLogger.monitorDebugLog(className, "checkForVectorFilter", "vecKey =" + vecKey + "vecValue = " + vecValue + "vecOpr = " + vecOpr);
                if (vecOpr.Equals("equals", StringComparison.InvariantCultureIgnoreCase))
                {
                    expr = Query.eq(Query.attr(vecKey), Query.value(vecValue));
                    return expr;
                }
                else if (vecOpr.Equals("notEquals", StringComparison.InvariantCultureIgnoreCase))
                {
                    // There is no direct "not equal" query, so the equality test is negated.
                    expr = Query.not(Query.eq(Query.attr(vecKey), Query.value(vecValue)));
                    return expr;
                }
                else if (vecOpr.Equals("lessThan", StringComparison.InvariantCultureIgnoreCase))
                {
                    expr = Query.lt(Query.attr(vecKey), Query.value(vecValue));
                    return expr;
                }
                else if (vecOpr.Equals("greaterThan", StringComparison.InvariantCultureIgnoreCase))
                {
                    expr = Query.gt(Query.attr(vecKey), Query.value(vecValue));
                    return expr;
                }
                else if (vecOpr.Equals("lessThanEqualto", StringComparison.InvariantCultureIgnoreCase))
                {
                    expr = Query.leq(Query.attr(vecKey), Query.value(vecValue));
                    return expr;
                }
                else if (vecOpr.Equals("greaterThanEqualto", StringComparison.InvariantCultureIgnoreCase))
                {
                    expr = Query.geq(Query.attr(vecKey), Query.value(vecValue));
                    return expr;
                }
                else
                {
                    // An operator outside the six names lands here and the method falls through to
                    // return null.
                    cmonLogger.monitorErrorLog(className, "checkForVectorFilter", "Either vecOpr is null or type is wrong.");
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "checkForVectorFilter", "Exception in vecFilter", e);
            }
            // Null means "no query": queryNames with a null QueryExp returns every name that
            // matches the pattern.
            return null;
        }

        /// <summary>
        /// This is used to check for attribute filter is configured or not , First it gets the key 
        /// value from the object name of Mbean , it is very similar to what vector generation from dynamic 
        /// properties does.Actually getKeyProperty method helps in getting the property from object name.
        /// 
        /// If property is found , it is searched inside the set prop values returned by user in Mbeans.cfg.xml ,
        /// if found , then only this object is monitored otherways not.
        /// </summary>
        public bool checkForObjectFilter(MBeanServerConnection server, ObjectName on, GenericJMXDTO.Mbeans.Beans.ObjFilters objFilter)
        {
            // Decides whether one MBean should be monitored. The filters are tried in order, and
            // the first one whose value list holds the MBean's value returns true, so the filters
            // combine as OR. No match, a null ObjectName or filter object, or any exception gives
            // false.
            try
            {
                cmonLogger.monitorDebugLog(className, "checkForObjectFilter", "calling filters");
                // The caller only invokes this when objFilter is set, so the null check mainly
                // guards direct calls.
                if (on != null && objFilter != null)
                {
                    List<GenericJMXDTO.Mbeans.Beans.ObjFilters.Filter> filterList = objFilter.filter;
                    if (filterList == null || filterList.Count() < 0)
                    {
                        throw new MonitorExecutionException("Obj Filters are not configured correctly.");
                    }
                    foreach (GenericJMXDTO.Mbeans.Beans.ObjFilters.Filter filter in filterList)
                    {
                        // Entries with a null key are skipped; they neither match nor stop the
                        // search.
                        if (filter != null && filter.key != null)
                        {
                            String propKey = filter.key.Trim();
                            List<String> propValues = filter.value;
                            cmonLogger.monitorDebugLog(className, "checkForObjectFilter ", "Using Object Filter where key :  " + propKey + "  Values :  " + propValues);
                            String valFromMbean = null;
                            try
                            {
                                // The attribute's value is preferred to the ObjectName key
                                // property. If the MBean has no attribute by that name,
                                // getAttribute throws. If the attribute's value is null, ToString
                                // throws. Either case falls back to the key property below.
                                valFromMbean = server.getAttribute(on, propKey).ToString();
                            }
                            catch (Exception e)
                            {
                                cmonLogger.monitorStackTraceLog(className, "checkForObjectFilter", "Exception in (getAttribute api) for object filter", e);
                                valFromMbean = null;
                            }

                            if (valFromMbean == null)
                            {
                                // getKeyProperty returns null when the ObjectName has no such key.
                                // For "java.lang:type=MemoryPool,name=Eden Space" and key "name"
                                // it yields "Eden Space".
                                valFromMbean = on.getKeyProperty(propKey);
                            }

                            cmonLogger.monitorDebugLog(className, "checkForObjectFilter ", "Object propkey " + propKey + "  valfromMbean :" + valFromMbean);

                            // List.Contains uses exact, case-sensitive string equality, so the
                            // configured values must match the MBean's text exactly.
                            if (propValues.Contains(valFromMbean))
                            {
                                cmonLogger.monitorDebugLog(className, "checkForObjectFilter", " Returning true for property name :" + valFromMbean + " from set of prop values " + propValues);
                                return true;
                            }
                        }
                    }
                }
                // Reached when no filter matched, or when the ObjectName or filter object was
                // null.
                return false;

            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "checkForObjectFilter", "Exception in checkForObjectFilter block", e);
                return false;
            }
        }

        /// <summary>
        /// Do generate the vector from either dynamic properties or from static properties , 
        /// if static properties is configured for dynamic monitor , its vector name will always 
        /// remain constant , but if it is configured as dynamic , it will be get from the object name
        /// using mbean property names(but it has to be unique). 
        /// 
        /// for each property , its value first trimmed to delete any unwanted white spaces , and then 
        /// replace symbole if configured will be used to set vector names value keeping IN mind that 
        /// it should have the same semantics as base property name.
        /// </summary>
        public String generateVectorNameAndDataVO(ObjectName on, GenericJMXDTO.Mbeans.Beans.Vectors vectors)
        {
            // Returns the vector name for one MBean. For type "fixed" (trimmed, any case) it is
            // defString unchanged. For type "dynamic" (trimmed, exact case) it is built from
            // ObjectName key properties. Any other type prints "none" to the console and yields an
            // empty string. An exception is logged and gives null.
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, " generateVectorNameAndDataVO ", " calling generateVectorNameAndDataVO " + vectors.type);
                }
                StringBuilder sb = new StringBuilder();
                if (vectors.type.Trim().Equals("fixed", StringComparison.InvariantCultureIgnoreCase))
                {
                    sb.Append(vectors.defString);
                }
                else if (vectors.type.Trim().Equals("dynamic"))
                {
                    // Set once any dynamic vector is built, and never reset to false in this
                    // class.
                    this.isDynamic = true;
                    String propValue = null;
                    List<GenericJMXDTO.Mbeans.Beans.Vectors.Property> propertyList = vectors.property;

                    if (propertyList == null || propertyList.Count() < 0)
                    {
                        throw new MonitorExecutionException("Vectors properties for dynamic vectors is not configured properly ");
                    }
                    // List.Sort uses the Property type's default ordering, so the parts of the
                    // name follow that order rather than the order in the configuration.
                    propertyList.Sort();
                    // generating Vector name
                    String vecPrefix = vectors.prefix;

                    // A prefix of null, empty, or "NA" in any case is left out together with its
                    // separator. Any other prefix starts the name followed by the separator.
                    if (vecPrefix != null && !vecPrefix.Equals("") && !vecPrefix.Equals("NA", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "generateVectorNameAndDataVO", "VecPrefix is not null: Vector Prefix = " + vecPrefix);
                        }
                        sb.Append(vectors.prefix);
                        sb.Append(vectors.separator);
                    }
                    for (Int32 count = 0; count < propertyList.Count(); count++)
                    {
                        GenericJMXDTO.Mbeans.Beans.Vectors.Property propertyObj = propertyList[count];
                        if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "generateVectorNameAndDataVO", " Vector propertykey :"+propertyObj.name);
                        }
                        
                        // Each configured property name is looked up as a key of the ObjectName; a
                        // key the name lacks gives null, and that part is skipped below.
                        propValue = on.getKeyProperty(propertyObj.name.ToString());
                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "generateVectorNameAndDataVO",
                                                       "VecReplaceSymbol = " + monitorObj.vector.vecReplaceSymbols + ", Property name = " + propValue);
                        }
                        // When replace symbols are configured, the value is split on them and
                        // rejoined with '_'. For example, "Eden Space" with " " as the symbol
                        // becomes "Eden_Space". A value with no symbol splits into one piece and
                        // comes back unchanged.
                        if (propValue != null && !monitorObj.vector.vecReplaceSymbols.Equals(""))
                        {
                            String[] split = propValue.Split(monitorObj.vector.vecReplaceSymbols);
                            int len = split.Count();
                            if ( len > 0)
                            {
                                StringBuilder sbstr = new StringBuilder();
                                for (int i = 0; i < len; i++)
                                {
                                    if (i == 0)
                                    {
                                        sbstr.Append(split[i]);
                                    }
                                    else
                                    {
                                        sbstr.Append("_").Append(split[i]);
                                    }
                                }
                                propValue = sbstr.ToString();
                            }
                        }
                        if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "generateVectorNameAndDataVO", "Vector property value :" + propValue);
                        }
                        
                        // Only the first property is written without a leading separator. With
                        // prefix "JVM", separator "-" and property values "Heap" and "Eden_Space",
                        // the name becomes "JVM-Heap-Eden_Space".
                        if (propValue != null && !String.IsNullOrEmpty(propValue))
                        {
                            if (count == 0)
                            {
                                sb.Append(propValue);
                            }
                            else
                            {
                                sb.Append(vectors.separator).Append(propValue);
                            }
                        }
                    }

                }
                else
                {
                    Console.WriteLine("none");
                }
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "generateVectorNameAndDataVO", "VectorName generated :" + sb);
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "generateVectorNameAndDataVO", "Exception in generating vector Name for Mbean", e);
                return null;
            }
        }


        /// <summary>
        /// Applies the current bean entry's positive or negative filter to a vector name. It
        /// returns the name to keep the MBean and null to drop it. With no filter, a null filter
        /// type, or a type other than "positive" or "negative" (any case), the name passes
        /// unchanged.
        /// </summary>
        private String posNegVectorFilter(String vectorName)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, "posNegVectorFilter", "Method Called");
            }
            bool found = false;
            String fliterTyep = null;
            if(posNegfilter!=null && posNegfilter.filterType!=null)
            {
                fliterTyep = posNegfilter.filterType;
            }
            else
            {
                if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "posNegVectorFilter", " Filter or Filter type is null, hence returning vectorName");
                }
                return vectorName;
            }

            if (fliterTyep != null)
            {
                if(fliterTyep.Equals("positive",StringComparison.InvariantCultureIgnoreCase)
                   || fliterTyep.Equals("negative",StringComparison.InvariantCultureIgnoreCase))
                {
                    // The patterns are split on commas and not trimmed, so in "Eden, Old" the
                    // second pattern is " Old" with a leading space. An empty pattern, such as one
                    // left by a trailing comma, matches any name, because IndexOf of an empty
                    // string returns 0.
                    String[] patternsArr = posNegfilter.filterStr.Split(',');
                    for (int count = 0; count < patternsArr.Length; count++)
                    {
                        // This is a case-sensitive substring test, and the first pattern found
                        // ends the search.
                        if (vectorName.IndexOf(patternsArr[count]) != -1)
                        {
                            found = true;
                            break;
                        }
                    }

                    // For a positive filter the name is kept only when some pattern occurs in it.
                    // With filterStr "Eden,Old", "JVM-Heap-Eden_Space" is kept and
                    // "JVM-Heap-Survivor" is dropped.
                    if (found && fliterTyep.Equals("positive",StringComparison.InvariantCultureIgnoreCase))
                    {
                        return vectorName;
                    }

                    // For a negative filter the name is kept only when no pattern occurs in it;
                    // the same example keeps "JVM-Heap-Survivor" and drops the Eden name.
                    if (!found && fliterTyep.Equals("negative",StringComparison.InvariantCultureIgnoreCase))
                    {
                        return vectorName;
                    }
                    return null;
                }
            }
            return vectorName;
        }

        /// <summary>
        /// This method fetchs different values of attributes by calling server getMbeanInfo method
        /// </summary>
        public bool fetchMbeanAttributeValue(GenericJMXDTO mobj, MBeanServerConnection server)
        {
            // Runs one full capture pass into dataMap. Any MonitorExecutionException or other
            // exception that escapes the per-attribute handling stops the rest of the pass and
            // returns false. Entries already stored before the failure stay in dataMap.
            try
            {

                String vectorName = null;
                GenericJMXDTO.Mbeans.Beans.ObjFilters objFilter;
                GenericJMXDTO.Mbeans.Beans.VecFilters vecFilter;

                if (CmonLogger.debugLevel > CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", " for monitorName : " + mobj.monitorName);
                }

                List<GenericJMXDTO.Mbeans.Beans> mbeansList = mobj.mbeans.beans;
                GenericJMXDTO.Vector monitorVector = mobj.vector;
                // The map is cleared first so that each pass starts empty and values from an
                // earlier pass are not merged into this one.
                dataMap.Clear();
                if(CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                {
                    cmonLogger.monitorDebugLog(className,"fetchMbeanAttributeValue"," MbeanList from Monitor Object "+mbeansList.Count().ToString()+ "\n And DataMap Size after clearing : "+dataMap.Count().ToString());
                }
                // An empty bean list is treated as a configuration error and ends the pass with
                // false.
                if (mbeansList == null || mbeansList.Count() == 0)
                {
                    throw new MonitorExecutionException("Configured Mbean size is null for zero , hence stopping monitoring");
                }
                foreach (GenericJMXDTO.Mbeans.Beans beanObj in mbeansList)
                {
                    // A malformed pattern makes the ObjectName constructor throw. Only the outer
                    // catch handles this, so it ends the whole pass, not just this bean entry.
                    ObjectName objectName = new ObjectName(beanObj.objectNamePattern);
                    if(CmonLogger.debugLevel>= CmonLogger.DEV_LEVEL)
                    {
                       cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "ObjectName for Mbean " + objectName.ToString());
                    }
                    

                    objFilter = beanObj.objFilters;
                    vecFilter = beanObj.vecFilters;
                    // Stored in the field so that posNegVectorFilter, which takes only the name,
                    // sees this entry's filter.
                    posNegfilter = beanObj.filters;

                    GenericJMXDTO.Mbeans.Beans.Vectors vectors = beanObj.vectors;

                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "VecFilter is " + vecFilter);
                    }

                    QueryExp queryExpr = null;
                    if (vecFilter != null)
                    {
                        // A null query, whether from no vecFilter or a failed build, means the
                        // pattern alone selects the MBeans.
                        queryExpr = checkForVectorFilter(beanObj, vecFilter);
                    }
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "Query Expression is " + queryExpr);
                    }

                    // The pattern may match many MBeans; each matching name is processed
                    // separately below, and an empty result skips the entry.
                    java.util.Set setOfObj = server.queryNames(objectName, queryExpr);
                    if (setOfObj.size() == 0)
                    {
                        cmonLogger.monitorErrorLog(className, "fetchMbeanAttributeValue", "ObjectName =" + objectName.ToString() + " is not present, hence skipping this object name.");
                        continue;
                    }
                    if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        cmonLogger.monitorDebugLog(className,"fetchMbeanAttributeValue","Set of objects after query, Size :"+setOfObj.size().ToString()+setOfObj.ToString());
                    }
                    if (setOfObj == null || setOfObj.size() <= 0)
                    {
                        cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", " Set of objects after querying using objectNamePattern is zero");
                    }
                    else
                    {
                        java.util.Iterator iterator = setOfObj.iterator();
                        while (iterator.hasNext())
                        {
                            ObjectName on = (ObjectName)iterator.next();
                            //true , means it has to be monitored, false meaning do not capture this mbean
                            if ( objFilter != null && !checkForObjectFilter(server, on, objFilter))
                            {
                                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "Filtering current Mbean " + on.ToString());
                                }
                                continue;
                            }
                            if (vectors != null)
                            {
                                // The dynamic or fixed name is then passed through the
                                // positive/negative filter, and a null from either step skips the
                                // MBean.
                                vectorName = this.generateVectorNameAndDataVO(on, vectors);
                                vectorName = this.posNegVectorFilter(vectorName);
                                if(vectorName == null)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                {
                                    cmonLogger.monitorDebugLog(className, " fetchMbeanAttributeValue", "Using Monitor Specific Vector Name");
                                }
                                // Without per-bean vectors, every MBean of this entry shares the
                                // monitor's default name, so their lists are merged under one key
                                // below.
                                vectorName = monitorVector.defString;
                            }

                            // The MBean's attribute metadata is indexed by trimmed name.
                            // Dictionary.Add throws if two names are equal after trimming, and
                            // that ends the pass through the outer catch.
                            MBeanInfo mBeanInfo = server.getMBeanInfo(on);
                            if (mBeanInfo == null)
                            {
                              throw new MonitorExecutionException("MBeanInfo from Server is found null");
                            }
                            MBeanAttributeInfo[] mBeanAttrArr = mBeanInfo.getAttributes();
                            List<DataVO> dataVoList = new List<DataVO>();
                            Dictionary<String, MBeanAttributeInfo> attrInfoMap = new Dictionary<String, MBeanAttributeInfo>();
                            foreach (MBeanAttributeInfo attrInfoObj in mBeanAttrArr)
                            {
                                String attrInfoObjName = attrInfoObj.getName().Trim();
                                attrInfoMap.Add(attrInfoObjName, attrInfoObj);
                            }

                            List<GenericJMXDTO.Mbeans.Beans.Attribute> configAttrList = beanObj.attribute;
                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "configAttrList list size :  " + configAttrList.Count() + " values " + configAttrList);

                            }

                            if (configAttrList == null || configAttrList.Count() < 0)
                            {
                                throw new MonitorExecutionException("Configured Attribute List for Mbean is zero");
                            }
                            foreach (GenericJMXDTO.Mbeans.Beans.Attribute attributeObj in configAttrList)
                            {
                                // The trimmed name is used to look the attribute up, while the
                                // untrimmed name is stored in the DataVO. type and index must be
                                // integer strings; a parse failure here is outside the inner try
                                // and ends the whole pass.
                                String attrName_val = attributeObj.name.Trim();
                                int attrType_val = int.Parse(attributeObj.type);
                                String attrname_key = attributeObj.name;
                                int attrIndex_key = int.Parse(attributeObj.index);
                                DataVO dataVO = new DataVO(attrname_key, attrType_val, attrIndex_key);
                                // Attributes with type 2 start with the value "0" before the
                                // lookup below runs and assigns its own result.
                                if (int.Parse(attributeObj.type) == 2)
                                {
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "setting derived attribute" + attributeObj.name);
                                    }
                                    dataVO.value = "0";
                                }

                                try
                                {
                                    // A name the MBean does not expose makes the indexer throw
                                    // KeyNotFoundException, and the catch below turns that into
                                    // "NaN".
                                    MBeanAttributeInfo mBeanAttrInfo = attrInfoMap[attrName_val];
                                    if (mBeanAttrInfo != null)
                                    {
                                        
                                        // The declared type chooses how the value is parsed. The
                                        // primitive names long, int, float, double and boolean are
                                        // compared ignoring case. Each branch reads the value
                                        // through its string form, so a value that fails to parse
                                        // ends in the catch with "NaN".
                                        String type = mBeanAttrInfo.getType().Trim();
                                        Object result = null;

                                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                        {
                                            cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "  Datatype for Attribute  " + attrName_val + " is " + type);
                                        }
                                        
                                        if (type.Equals("LONG",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = Int64.Parse(server.getAttribute(on, attrName_val).ToString());
                                            if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                               cmonLogger.monitorDebugLog(className,"fetchMbeanAttributeValue ","Normal long attr :"+ attrName_val + ":"+ result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if (type.Equals("int",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = int.Parse(server.getAttribute(on, attrName_val).ToString());
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue ", "Normal integer attr :" + attrName_val + ":" + result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if (type.Equals("float",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = float.Parse(server.getAttribute(on, attrName_val).ToString());
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue ", "Normal float attr :" + attrName_val + ":" + result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if (type.Equals("DOUBLE",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = double.Parse(server.getAttribute(on, attrName_val).ToString());
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue ", "Normal Double attr :" + attrName_val + ":" + result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if(type.Equals("BOOLEAN",StringComparison.InvariantCultureIgnoreCase)){
                                            String valTocheck = server.getAttribute(on, attrName_val).ToString();
                                            // Booleans are stored as numbers: "true" in any case
                                            // becomes 1, and every other text becomes 0.
                                            if(valTocheck.Equals("true",StringComparison.InvariantCultureIgnoreCase)) {
                                                result = 1;
                                            }
                                            else {
                                                result = 0;
                                            }
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorDebugLog(className,"fetchMbeanAttributeValue ","Normal Boolean attr :"+ attrName_val + ":"+ result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if (wrapperClassSet.Contains(type))
                                        {
                                            result = Double.Parse(server.getAttribute(on, attrName_val).ToString());
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorDebugLog(className, "fetchMbeanAttributeValue", "Wrapper class Atrribute :" + attrName_val +":type"+ type + ":" + result.ToString());
                                            }
                                            dataVO.value = result;
                                        }
                                        else if (type.Equals("javax.management.openmbean.CompositeData",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // For composite data, the attribute's path names the
                                            // item to read from the CompositeData. A failure while
                                            // reading it is handled locally and stores "NaN".
                                            String path = attributeObj.path;
                                           try
                                           {
                                                result = ((javax.management.openmbean.CompositeData)(server.getAttribute(on, attrName_val))).get(path);
                                                if(CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                                {
                                                    cmonLogger.monitorDebugLog(className,"fetchMbeanAttributeValue "," Composite attr :"+ attrName_val + ":"+ result.ToString());
                                                }
                                                dataVO.value = result;
                                            }
                                           catch (Exception e)
                                           {
                                               cmonLogger.monitorStackTraceLog(className, "fetchMbeanAttributeValue", "Exception in capturing Composite Data", e);
                                               dataVO.value = "NaN";
                                           }  
                                        }
                                        else
                                        {
                                            // Any other declared type, such as a string or an
                                            // array, is stored as "NaN".
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                cmonLogger.monitorErrorLog(className, "fetchMbeanAttributeValue ", "Garbage Value found , Hence setting Attribute  :"+attrName_val + "value to NaN");
                                            }
                                            dataVO.value = "NaN";
                                        }
                                    }
                                    else
                                    {
                                        cmonLogger.monitorErrorLog(className, "fetchMbeanAttributeValue ", "Not found Attribute, name doesnot match , Hence setting Attribute  :" + attrName_val + "value to NaN");
                                        dataVO.value = "NaN";
                                    }
                                }
                                catch (Exception)
                                {
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        cmonLogger.monitorErrorLog(className, "fetchMbeanAttributeValue ", "Caught Exception while processing a attribute , Hence setting Attribute  :" + attrName_val + "value to NaN");
                                    }
                                    dataVO.value = "NaN";
                                }
                                // Normalises null results, for example a composite item that is
                                // null, to "NaN", so every DataVO leaves here with a non-null
                                // value.
                                if (dataVO.value == null || dataVO.value.ToString().Equals("NaN",StringComparison.InvariantCultureIgnoreCase))
                                {
                                    dataVO.value = "NaN";
                                }
                                dataVoList.Add(dataVO);
                            }

                            List<DataVO> responseList = new List<DataVO>();
                            // fetch previous vector value if any and merge now responselis to it.
                            if (dataMap.TryGetValue(vectorName, out responseList))
                            {
                              dataVoList.AddRange(responseList);
                            }
                            dataMap[vectorName] = dataVoList;
                            
                        }
                    }

                }
                
            }
            catch (MonitorExecutionException monitorExe)
            {
                cmonLogger.monitorStackTraceLog(className, "fetchMbeanAttributeValue", "Error in getting Mbeans.", monitorExe);
                return false;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "fetchMbeanAttributeValue", "Exception Occured.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is the method to merge vectors if configured by user , merge vector adds all the dataVOobjects
        /// in single list and sort them inside the filter.
        /// </summary>
        public ConcurrentDictionary<String, List<DataVO>> handleMergeVectors(GenericJMXDTO.Vector vecObj)
        {
            // Folds every list in dataMap into one list stored under vecObj.defString and returns
            // dataMap itself. For example, {A:[a1,a2], B:[b1]} becomes {def:[a1,a2,b1 in sorted
            // order]}. On an exception it logs and returns null, and dataMap may already be partly
            // cleared.
            try
            {
                List<DataVO> list = new List<DataVO>(100);
                foreach (KeyValuePair<String, List<DataVO>> entry in dataMap)
                {
                    // The items are copied into the new list before the source list is cleared.
                    // Any list a caller took from dataMap earlier is emptied as well.
                    List<DataVO> valueList = entry.Value;
                    foreach (DataVO dataVo in valueList)
                    {
                        list.Add(dataVo);
                    }
                    //clear the list btw
                    valueList.Clear();
                }
                dataMap.Clear();
                // List.Sort uses DataVO's default ordering, so items from different vectors end up
                // interleaved by that order.
                list.Sort();
                cmonLogger.monitorDebugLog(className, "handleMergeVectors", "DataVo object have been merged");
                // The id is assigned only the first time this name is seen and reused after that.
                // The counter starts at 0 and incrementAndGet runs first, so the first id is 1.
                if (!this.vectorToIDMap.ContainsKey(vecObj.defString))
                {
                    Int32 vecId = this.veAtomicInteger.incrementAndGet();
                    this.vectorToIDMap.Add(vecObj.defString, vecId);
                }
                dataMap[vecObj.defString] = list;
                return dataMap;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, "handleMergeVectors", "Exception in try block ", e);
                return null;
            }
        }

        /// <summary>
        /// Thrown for configuration or server-data problems within this class;
        /// fetchMbeanAttributeValue catches it, logs it and returns false. getMessage returns the
        /// stored text, which stays null when the parameterless constructor is used.
        /// </summary>
        public class MonitorExecutionException : Exception
        {
            private String message;
            private long serialVersionUID = 1L;

            public MonitorExecutionException()
                : base()
            {
            }

            public MonitorExecutionException(String msg)
                : base(msg)
            {
                this.message = msg;
            }

            public String getMessage()
            {
                return this.message;
            }
        }

    }
}
