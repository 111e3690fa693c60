// Stands in for the WMI provider behind System.Management: the rows of the Win32 classes CyreRa queries, read from
// this machine at each query. Win32_LocalTime (the clock), Win32_Process (/proc: Name from comm, CommandLine
// from cmdline, arguments with blanks in double quotes, "" for a kernel thread), Win32_LogicalDisk (DriveInfo: the
// mounted file systems, DeviceID and Name are the mount point, FreeSpace is the space free to users as df's
// "Avail"), Win32_NetworkAdapter (/sys/class/net: NetConnectionStatus 2 connected, 7 media disconnected, 0 down).
// An unknown class has no rows.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class WmiClasses
    {
        public static List<Dictionary<string, object>> getRows(string className)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            switch (className.ToLowerInvariant())
            {
                case "win32_localtime":
                    DateTime now = DateTime.Now;
                    rows.Add(row("Year", (uint)now.Year, "Month", (uint)now.Month, "Day", (uint)now.Day,
                        "Hour", (uint)now.Hour, "Minute", (uint)now.Minute, "Second", (uint)now.Second));
                    break;
                case "win32_process":
                    foreach (string dir in Directory.GetDirectories("/proc"))
                    {
                        uint pid;
                        if (!uint.TryParse(Path.GetFileName(dir), out pid))
                            continue;
                        try
                        {
                            string name = File.ReadAllText(dir + "/comm").TrimEnd('\n');
                            string[] args = File.ReadAllText(dir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                            string commandLine = string.Join(" ", args.Select(a => a.Any(char.IsWhiteSpace) ? "\"" + a + "\"" : a));
                            rows.Add(row("ProcessId", pid, "Name", name, "CommandLine", commandLine));
                        }
                        catch (IOException)
                        {
                            // the process ended while it was read
                        }
                    }
                    break;
                case "win32_logicaldisk":
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        bool ready = drive.IsReady;
                        rows.Add(row("DeviceID", drive.Name, "Name", drive.Name, "DriveType", (uint)drive.DriveType,
                            "Size", ready ? (object)(ulong)drive.TotalSize : null, "FreeSpace", ready ? (object)(ulong)drive.AvailableFreeSpace : null));
                    }
                    break;
                case "win32_networkadapter":
                    if (Directory.Exists("/sys/class/net"))
                    {
                        foreach (string dir in Directory.GetDirectories("/sys/class/net"))
                        {
                            ushort status;
                            try
                            {
                                status = File.ReadAllText(dir + "/carrier").Trim() == "1" ? (ushort)2 : (ushort)7;
                            }
                            catch (IOException)
                            {
                                status = 0; // carrier cannot be read while the interface is down
                            }
                            rows.Add(row("Name", Path.GetFileName(dir), "NetConnectionStatus", status));
                        }
                    }
                    break;
            }
            return rows;
        }

        private static Dictionary<string, object> row(params object[] namesAndValues)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return properties;
        }
    }
}
