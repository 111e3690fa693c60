// Stands in for System.Runtime.Remoting.Messaging.CallContext of .NET Framework, which .NET does not
// have: named data that flows with the logical call (across awaits), kept in one AsyncLocal per name.
using System.Collections.Concurrent;
using System.Threading;

namespace ILRewriteProfilerHelper
{
    public static class CallContext
    {
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> slots = new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static object GetData(string name)
        {
            AsyncLocal<object> slot;
            return slots.TryGetValue(name, out slot) ? slot.Value : null;
        }

        public static void SetData(string name, object data)
        {
            slots.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;
        }
    }
}
