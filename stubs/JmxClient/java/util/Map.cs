// Stand-in for IKVM's java.util.Map and java.util.HashMap, over System.Collections.Generic.Dictionary.
using System.Collections.Generic;
using System.Text;

namespace java.util
{
    public interface Map
    {
        /// <summary>Associates value with key; returns the previous value or null.</summary>
        object put(object key, object value);

        /// <summary>The value of key, or null.</summary>
        object get(object key);
    }

    public class HashMap : Map
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();

        public object put(object key, object value)
        {
            object previous;
            entries.TryGetValue(key, out previous);
            entries[key] = value;
            return previous;
        }

        public object get(object key)
        {
            object value;
            return entries.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>"{key=value, ...}" as Java prints a map.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<object, object> entry in entries)
            {
                if (sb.Length > 1)
                {
                    sb.Append(", ");
                }
                sb.Append(entry.Key).Append('=').Append(entry.Value);
            }
            return sb.Append('}').ToString();
        }
    }
}
