/*
 * Describes a monitor definition as nested classes that XmlSerializer fills from XML and that
 * monJsonParser fills key by key from JSON. The Monitor root carries identity and flags, one
 * optional vector block, and an mbeans block. Each of its beans holds an object-name pattern,
 * filters, vector naming rules, attributes and stats. Settings are mostly strings; mbeanServerType
 * is an int, vecReplaceSymbols a char and the attribute and stat values are typed object, and
 * interpretation is left to callers. Each class overrides ToString for logging.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyreRa
{
    /// <summary>
    /// Properties without an XmlElement name, such as mbeanServerType, includeMonitorName and
    /// includeVectorName, are still read by XmlSerializer as elements named after the property.
    /// </summary>
    [XmlRoot(ElementName = "Monitor")]
    public class GenericJMXDTO
    {

        [XmlElement(ElementName = "monitorName")]
        public string monitorName { get; set; }

        [XmlElement(ElementName = "monitorId")]
        public string monitorId { get; set; }

        [XmlElement(ElementName = "isEnabled")]
        public string isEnabled { get; set; }

        /// <summary>
        /// Defaults to 0 when the element or JSON key is absent.
        /// </summary>
        public int mbeanServerType { get; set; }

        public string includeMonitorName { get; set; }

        public string includeVectorName { get; set; }


        [XmlElement(ElementName = "vector")]
        public Vector vector { get; set; }

        [XmlElement(ElementName = "mbeans")]
        public Mbeans mbeans { get; set; }


        public override string ToString()
        {
            return "Monitor [monitorName=" + monitorName + ", monitorId=" + monitorId + ", isEnabled=" + isEnabled + ", isIncludeMonitorName=" + this.includeMonitorName + ", isIncludeVectorName=" + this.includeVectorName + ", vector=" + vector + ", mbeans=" + mbeans + ", mbeanServerType=" + mbeanServerType + "]";
        }

        /// <summary>
        /// XmlRoot on a nested class applies only when that class is serialized as the root; inside
        /// Monitor the element name comes from the property's XmlElement.
        /// </summary>
        [XmlRoot(ElementName = "mbeans")]
        public class Mbeans
        {
            /// <summary>
            /// XmlElement on a list means each bean is a repeated beans element directly under
            /// mbeans, with no extra wrapping element.
            /// </summary>
            [XmlElement(ElementName = "beans")]
            public List<Beans> beans { get; set; }

            public override string ToString()
            {
                // List.ToString prints the list's type name, not its items, so logged output does
                // not show individual beans.
                return "Mbeans [beans=" + beans + "]";
            }


            [XmlRoot(ElementName = "beans")]
            public class Beans
            {
                [XmlElement(ElementName = "objectNamePattern")]
                public string objectNamePattern { get; set; }

                /// <summary>
                /// Carries no attribute, so XML reads it from an element named vecFilters, while
                /// the JSON parser reads the key VecFilters.
                /// </summary>
                public VecFilters vecFilters { get; set; }

                [XmlElement(ElementName = "ObjFilters")]
                public ObjFilters objFilters { get; set; }

                /// <summary>
                /// The element name defaults to the property name, filters.
                /// </summary>
                [XmlElement]
                public Filters filters { get; set; }

                [XmlElement(ElementName = "vectors")]
                public Vectors vectors { get; set; }


                /// <summary>
                /// One repeated attribute element per list item.
                /// </summary>
                [XmlElement(ElementName = "attribute")]
                public List<Attribute> attribute { get; set; }

                [XmlElement]
                public List<Stats> stats { get; set; }


                public override string ToString()
                {
                    return "Beans [objectNamePattern=" + objectNamePattern + ", VecFilters=" + vecFilters + ", objFilters=" + objFilters + ", Filters=" + filters + ", vectors=" + vectors + ", attribute=" + attribute + ", stats" + stats + "]";
                }

                [XmlRoot(ElementName = "attribute")]
                public class Attribute
                {
                    [XmlElement(ElementName = "name")]
                    public string name { get; set; }

                    [XmlElement(ElementName = "type")]
                    public string type { get; set; }

                    [XmlElement(ElementName = "dataType")]
                    public string dataType { get; set; }

                    [XmlElement(ElementName = "index")]
                    public string index { get; set; }

                    [XmlElement]
                    public string path { get; set; }

                    /// <summary>
                    /// Typed object, so the JSON parser can store its JToken here unchanged.
                    /// </summary>
                    [XmlElement(ElementName = "value")]
                    public object value { get; set; }


                    public override string ToString()
                    {
                        return "Attribute [name=" + name + ", type=" + type + ", dataType=" + dataType + ", index=" + index + ", path=" + path + ", value=" + value + "]";
                    }


                }

                [XmlType("")]
                public class Stats
                {
                    [XmlElement]
                    public string name { get; set; }

                    /// <summary>
                    /// type and index carry no attribute but are still mapped as elements named
                    /// after the property.
                    /// </summary>
                    public string type { get; set; }

                    [XmlElement]
                    public string dataType { get; set; }

                    [XmlElement]
                    public string subType { get; set; }

                    public string index { get; set; }

                    [XmlElement]
                    public string path { get; set; }

                    [XmlElement]
                    public object value { get; set; }

                    public override string ToString()
                    {
                        return "Stats [name=" + name + ", type=" + type + ", dataType=" + dataType + ", subType=" + subType + ", index=" + index + ", path=" + path + ", value=" + value + "]";
                    }
                }

                [XmlRoot(ElementName = "ObjFilters")]
                public class ObjFilters
                {
                    /// <summary>
                    /// Repeated Filter elements, each with its own key, list of values and
                    /// operation.
                    /// </summary>
                    [XmlElement(ElementName = "Filter")]
                    public List<Filter> filter { get; set; }

                    public override string ToString()
                    {
                        return "ObjFilters [filter=" + filter + "]";
                    }

                    [XmlRoot(ElementName = "Filter")]
                    public class Filter
                    {
                        [XmlElement(ElementName = "key")]
                        public string key { get; set; }

                        /// <summary>
                        /// Repeated value elements inside one Filter; for example two value
                        /// children give a two-item list.
                        /// </summary>
                        [XmlElement(ElementName = "value")]
                        public List<string> value { get; set; }

                        [XmlElement(ElementName = "operation")]
                        public string operation { get; set; }
                    }
                }

                [XmlType("")]
                public class VecFilters
                {
                    [XmlElement]
                    public string key { get; set; }
                    [XmlElement]
                    public string value { get; set; }
                    [XmlElement]
                    public string Opr { get; set; }
                    public override string ToString()
                    {
                        return "VecFilters [key=" + key + ", value=" + value + ", Opr=" + Opr + "]";
                    }
                }

                [XmlType("")]
                public class Filters
                {
                    [XmlElement]
                    public string filterType { get; set; }
                    [XmlElement]
                    public string filterStr { get; set; }
                    public override string ToString()
                    {
                        return "Filters [filterType=" + filterType + ", filterStr=" + filterStr + "]";
                    }
                }

                [XmlRoot(ElementName = "vectors")]
                public class Vectors
                {
                    [XmlElement(ElementName = "type")]
                    public string type { get; set; }

                    [XmlElement(ElementName = "prefix")]
                    public string prefix { get; set; }

                    [XmlElement(ElementName = "defString")]
                    public string defString { get; set; }

                    [XmlElement(ElementName = "separator")]
                    public string separator { get; set; }

                    /// <summary>
                    /// Repeated property elements; their order can be changed by sorting with
                    /// Property.CompareTo.
                    /// </summary>
                    [XmlElement(ElementName = "property")]
                    public List<Property> property { get; set; }


                    public override string ToString()
                    {
                        return "Vectors [type=" + type + ", prefix=" + prefix + ", defString=" + defString + ", separator=" + separator + ", property=" + property + "]";
                    }

                    [XmlRoot(ElementName = "property")]
                    public class Property : IComparable<Property>
                    {
                        [XmlElement(ElementName = "name")]
                        public string name { get; set; }

                        [XmlElement(ElementName = "depth")]
                        public string depth { get; set; }

                        [XmlElement]
                        public string value { get; set; }

                        [XmlElement(ElementName = "operation")]
                        public string operation { get; set; }

                        public override string ToString()
                        {
                            return "Property [name=" + name + ", depth=" + depth + ", value=" + value + ", operation=" + operation + "]";
                        }

                        /// <summary>
                        /// A null other makes this compare as greater by returning 1; int.Parse
                        /// throws if either depth is null or not numeric; for example depth "1"
                        /// against "3" compares 1 with 3 and gives a negative result.
                        /// </summary>
                        public int CompareTo(Property obj)
                        {
                            if (obj == null)
                                return 1;
                            return Comparer<int>.Default.Compare(int.Parse(this.depth), int.Parse(obj.depth));
                        }
                    }
                   

}
            }
        }

        /// <summary>
        /// Monitor-wide vector settings, separate from the vectors block each bean carries.
        /// </summary>
        [XmlRoot(ElementName = "vector")]
        public class Vector
        {
            [XmlElement(ElementName = "defString")]
            public string defString { get; set; }

            [XmlElement(ElementName = "merge")]
            public string merge { get; set; }

            /// <summary>
            /// Holds the default char value when the element or key is absent.
            /// </summary>
            [XmlElement]
            public char vecReplaceSymbols { get; set; }


            public override string ToString()
            {
                return "Vector [defString=" + defString + ", merge=" + merge + ", vecReplaceSymbols=" + vecReplaceSymbols + "]";
            }
        }


    }
}
