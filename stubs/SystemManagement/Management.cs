// Stands in for System.Management (WMI), which is Windows-only: Mono's throws NotImplementedException for every
// call. Only the members CyreRa calls: ManagementObjectSearcher(query) / (scope, query).Get(),
// ManagementClass(path).GetInstances(), a collection with Count and enumeration, and ManagementObject's
// GetPropertyValue and indexer. A query is "select <*|a,b> from <Class> [where <prop> <op> <value> [and ...]]";
// its rows are computed from this machine by WmiClasses. Property names match case-insensitively, as in WMI.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        // null for a property of the class that has no value; a name the row does not have throws, as in WMI
        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (propertyName == null || !properties.TryGetValue(propertyName.Trim(), out value))
                throw new ManagementException("Not found");
            return value;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementClass
    {
        private readonly string className;

        // "Win32_Process" or "\\host\root\cimv2:Win32_Process"
        public ManagementClass(string path)
        {
            className = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(WmiClasses.getRows(className).Select(row => new ManagementObject(row)).ToList());
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex QUERY = new Regex(@"^\s*select\s+(?<props>.+?)\s+from\s+(?<cls>\w+)(\s+where\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CONDITION = new Regex(@"^\s*(?<prop>\w+)\s*(?<op><=|>=|<>|!=|=|<|>|\s+like\s+)\s*('(?<val>[^']*)'|""(?<val>[^""]*)""|(?<val>\S+))\s*$",
            RegexOptions.IgnoreCase);

        private readonly string scope;
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString) : this(null, queryString)
        {
        }

        // scope: "\\<host>\root\cimv2"; only this machine answers
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            if (scope != null && scope.StartsWith("\\\\"))
            {
                string host = scope.Substring(2).Split('\\')[0];
                if (host != "." && CyreRa.monitor.PerfCounterCategory.getMachineName(host) != ".")
                    throw new ManagementException("The RPC server is unavailable: " + host);
            }
            Match query = QUERY.Match(queryString ?? "");
            if (!query.Success)
                throw new ManagementException("Invalid query");
            string[] selected = query.Groups["props"].Value.Trim() == "*" ? null
                : query.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToArray();
            List<Match> conditions = new List<Match>();
            if (query.Groups["where"].Success)
            {
                foreach (string condition in Regex.Split(query.Groups["where"].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match match = CONDITION.Match(condition);
                    if (!match.Success)
                        throw new ManagementException("Invalid query");
                    conditions.Add(match);
                }
            }

            List<ManagementObject> objects = new List<ManagementObject>();
            foreach (Dictionary<string, object> row in WmiClasses.getRows(query.Groups["cls"].Value))
            {
                if (selected != null && selected.Any(p => !row.ContainsKey(p)) || conditions.Any(c => !row.ContainsKey(c.Groups["prop"].Value)))
                    throw new ManagementException("Invalid query");
                if (!conditions.All(c => isTrue(row[c.Groups["prop"].Value], c.Groups["op"].Value.Trim().ToLowerInvariant(), c.Groups["val"].Value)))
                    continue;
                if (selected != null)
                {
                    Dictionary<string, object> picked = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (string p in selected)
                        picked[p] = row[p];
                    objects.Add(new ManagementObject(picked));
                }
                else
                {
                    objects.Add(new ManagementObject(row));
                }
            }
            return new ManagementObjectCollection(objects);
        }

        // numbers compare as numbers, the rest as strings ignoring case; a property without value matches nothing
        private static bool isTrue(object value, string op, string operand)
        {
            if (value == null)
                return false;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (op == "like")
                return Regex.IsMatch(text, "^" + Regex.Escape(operand).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            decimal left, right;
            int compared = decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out left) && decimal.TryParse(operand, NumberStyles.Any, CultureInfo.InvariantCulture, out right)
                ? left.CompareTo(right) : string.Compare(text, operand, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return compared == 0;
                case "<>":
                case "!=": return compared != 0;
                case "<": return compared < 0;
                case ">": return compared > 0;
                case "<=": return compared <= 0;
                default: return compared >= 0;
            }
        }
    }
}
