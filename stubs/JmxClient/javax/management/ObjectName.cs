// Stand-in for IKVM's javax.management.ObjectName: "domain:key=value,key=value[,*]", with getKeyProperty and ToString.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace javax.management
{
    public class ObjectName
    {
        private readonly string domain;
        // key properties in the order they were written
        private readonly List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
        // "*" in the key property list: any further key properties match
        private readonly bool propertyListPattern;

        public ObjectName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                // as in Java, the empty name is the pattern matching every MBean
                name = "*:*";
            }

            int colon = name.IndexOf(':');
            if (colon < 0)
            {
                throw new JMException("Domain part must be specified: " + name);
            }
            domain = name.Substring(0, colon);

            foreach (string property in splitKeyPropertyList(name.Substring(colon + 1)))
            {
                if (property.Equals("*"))
                {
                    if (propertyListPattern)
                    {
                        throw new JMException("Cannot have several '*' characters in pattern property list: " + name);
                    }
                    propertyListPattern = true;
                    continue;
                }
                int equals = property.IndexOf('=');
                if (equals <= 0)
                {
                    throw new JMException("Invalid key property '" + property + "' in " + name);
                }
                string key = property.Substring(0, equals);
                string value = property.Substring(equals + 1);
                if (value.Length == 0)
                {
                    throw new JMException("Invalid value for key '" + key + "' in " + name);
                }
                if (properties.Any(p => p.Key.Equals(key)))
                {
                    throw new JMException("Key '" + key + "' already defined in " + name);
                }
                properties.Add(new KeyValuePair<string, string>(key, value));
            }
            if (properties.Count == 0 && !propertyListPattern)
            {
                throw new JMException("Key properties cannot be empty: " + name);
            }
        }

        /// <summary>The value of the key property key (quotes kept, as Java does), or null.</summary>
        public string getKeyProperty(string property)
        {
            foreach (KeyValuePair<string, string> p in properties)
            {
                if (p.Key.Equals(property))
                {
                    return p.Value;
                }
            }
            return null;
        }

        /// <summary>The domain of the name ("java.lang").</summary>
        internal string getDomain()
        {
            return domain;
        }

        /// <summary>The key properties sorted by key ("name=G1 Old Generation,type=GarbageCollector").</summary>
        internal string getCanonicalKeyPropertyListString()
        {
            return String.Join(",", properties.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        private string patternSuffix()
        {
            if (!propertyListPattern)
            {
                return "";
            }
            return properties.Count == 0 ? "*" : ",*";
        }

        /// <summary>The name with its key properties in the order written, as Java's toString.</summary>
        public override string ToString()
        {
            return domain + ":" + String.Join(",", properties.Select(p => p.Key + "=" + p.Value)) + patternSuffix();
        }

        public override bool Equals(object obj)
        {
            ObjectName other = obj as ObjectName;
            return other != null && canonicalName().Equals(other.canonicalName());
        }

        public override int GetHashCode()
        {
            return canonicalName().GetHashCode();
        }

        private string canonicalName()
        {
            return domain + ":" + getCanonicalKeyPropertyListString() + patternSuffix();
        }

        // Splits "k1=v1,k2=\"a,b\",*" at the commas outside quoted values.
        private static List<string> splitKeyPropertyList(string list)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < list.Length; i++)
            {
                char c = list[i];
                if (inQuote && c == '\\' && i + 1 < list.Length)
                {
                    current.Append(c).Append(list[++i]);
                    continue;
                }
                if (c == '"')
                {
                    inQuote = !inQuote;
                }
                if (c == ',' && !inQuote)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (inQuote)
            {
                throw new JMException("Missing closing quote in " + list);
            }
            if (current.Length > 0 || parts.Count > 0)
            {
                parts.Add(current.ToString());
            }
            return parts;
        }
    }
}
