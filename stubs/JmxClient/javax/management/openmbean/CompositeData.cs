// Stand-in for IKVM's javax.management.openmbean.CompositeData: a structured attribute value (e.g. a MemoryUsage), read
// item by item with get(key); built by the stand-in from the JSON object Jolokia returns for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace javax.management.openmbean
{
    public interface CompositeData
    {
        /// <summary>The value of the item named key.</summary>
        object get(string key);
    }

    internal class CompositeDataSupport : CompositeData
    {
        private readonly SortedDictionary<string, object> contents;

        internal CompositeDataSupport(IDictionary<string, object> items)
        {
            contents = new SortedDictionary<string, object>(items, StringComparer.Ordinal);
        }

        public object get(string key)
        {
            if (key == null || key.Trim().Length == 0)
            {
                throw new ArgumentException("Argument key cannot be null or empty.");
            }
            object value;
            if (!contents.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("Argument key=\"" + key + "\" is not an existing item name for this CompositeData instance.");
            }
            return value;
        }

        public override string ToString()
        {
            return "javax.management.openmbean.CompositeDataSupport(contents={"
                + String.Join(", ", contents.Select(e => e.Key + "=" + e.Value)) + "})";
        }
    }
}
