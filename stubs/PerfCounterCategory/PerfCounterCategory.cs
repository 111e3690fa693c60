// Stands in for PerformanceCounterCategory.ReadCategory() where the runtime lacks it (Mono 6.8 throws
// NotImplementedException), and maps the local host's names to "." (Mono gives no instances for any other
// machine name). Mono's Process category has no "ID Process" counter: its instances are named "<pid>/<name>".
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Net;

namespace CyreRa.monitor
{
    public static class PerfCounterCategory
    {
        // the instance name .NET gives the data of a single-instance category
        private const string SINGLE_INSTANCE = "systemdiagnosticsperfcounterlibsingleinstance";

        // ReadCategory() or, where it is not implemented, the same collection rebuilt from the category's counters:
        // counter name (lower-cased) -> instance name (lower-cased) -> InstanceData
        public static InstanceDataCollectionCollection readCategory(PerformanceCounterCategory category)
        {
            try
            {
                return category.ReadCategory();
            }
            catch (NotImplementedException)
            {
            }
            InstanceDataCollectionCollection counters = new InstanceDataCollectionCollection();
            string[] instances = category.GetInstanceNames();
            if (instances.Length == 0)
                addSamples(counters, SINGLE_INSTANCE, category.GetCounters());
            bool isProcess = category.CategoryName.Equals("Process", StringComparison.OrdinalIgnoreCase);
            foreach (string instance in instances)
            {
                try
                {
                    addSamples(counters, instance, category.GetCounters(instance));
                    long pid;
                    if (isProcess && long.TryParse(instance.Split('/')[0], out pid))
                        add(counters, "ID Process", new InstanceData(instance, new CounterSample(pid, 0, 0, 0, 0, 0, PerformanceCounterType.NumberOfItems32)));
                }
                catch (Exception)
                {
                    // the instance (e.g. a process) went away while it was read
                }
            }
            return counters;
        }

        private static void addSamples(InstanceDataCollectionCollection counters, string instance, PerformanceCounter[] instanceCounters)
        {
            foreach (PerformanceCounter counter in instanceCounters)
                add(counters, counter.CounterName, new InstanceData(instance, counter.NextSample()));
        }

        private static void add(InstanceDataCollectionCollection counters, string counterName, InstanceData data)
        {
            string key = counterName.ToLower(CultureInfo.InvariantCulture);
            InstanceDataCollection instances = (InstanceDataCollection)((IDictionary)counters)[key];
            if (instances == null)
            {
                instances = new InstanceDataCollection(counterName);
                ((IDictionary)counters).Add(key, instances);
            }
            ((IDictionary)instances)[data.InstanceName.ToLower(CultureInfo.InvariantCulture)] = data;
        }

        // "." for a name of this host, else the name itself
        public static string getMachineName(string machineName)
        {
            if (machineName == null || machineName.Trim().Length == 0)
                return ".";
            string host = machineName.Trim();
            try
            {
                string hostName = Dns.GetHostName();
                IPAddress address;
                if (IPAddress.TryParse(host, out address))
                {
                    if (IPAddress.IsLoopback(address) || Array.IndexOf(Dns.GetHostAddresses(hostName), address) > -1)
                        return ".";
                }
                else if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(hostName, StringComparison.OrdinalIgnoreCase)
                    || host.Split('.')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    return ".";
                }
            }
            catch (Exception)
            {
                // name resolution failed: keep the name given
            }
            return machineName;
        }
    }
}
