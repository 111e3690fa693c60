using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CyreRa.common;
using CyreRa.monitor;
using Xunit;

namespace CyreRa.Tests
{
    // One agent in listen mode for the WMI query monitor and the process vector renamed by its command line
    public sealed class WmiAgent : IDisposable
    {
        public readonly int Port = ListenClient.FreePort();
        public readonly AgentHome Home;

        public WmiAgent()
        {
            Home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + Port + "\n");
            Home.Start();
        }

        public void Dispose() => Home.Dispose();
    }

    public class WmiQueryMonitorTests : IClassFixture<WmiAgent>
    {
        private static readonly Regex TIMESTAMP = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$");
        private readonly WmiAgent agent;

        public WmiQueryMonitorTests(WmiAgent agent)
        {
            this.agent = agent;
        }

        private static string InitMonitor(string testRun, string args) => Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=" + testRun
            + ";MON_ID=1;MON_FREQUENCY=1000;MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS=/nologo " + args;

        // lines until one matches or the time is up
        private static List<string> ReadUntil(ListenClient client, Func<string, bool> match, int timeoutMs = 20000)
        {
            var lines = new List<string>();
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                string line = client.ReadLine((int)Math.Max(1, timeoutMs - watch.ElapsedMilliseconds));
                if (line == null) break;
                lines.Add(line);
                if (match(line)) return lines;
            }
            throw new Xunit.Sdk.XunitException("no matching line in:\n" + string.Join("\n", lines));
        }

        // the lines that come within the time
        private static List<string> ReadFor(ListenClient client, int ms)
        {
            var lines = new List<string>();
            var watch = Stopwatch.StartNew();
            string line;
            while (watch.ElapsedMilliseconds < ms && (line = client.ReadLine((int)Math.Max(1, ms - watch.ElapsedMilliseconds))) != null)
                lines.Add(line);
            return lines;
        }

        [Fact]
        public void QueryMonitorSendsADiskLineThatMatchesDf()
        {
            string[] df = Run("df", "-B1 --output=size,avail /").Split('\n')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            using (var client = new ListenClient(agent.Port, InitMonitor("7101", TalvaRen.WIN_PERIPHERAL_MON)))
            {
                string line = ReadUntil(client, l => l.Contains(":Logical_Disk>/|")).Last();
                Match m = Regex.Match(line, @"^\d+:Logical_Disk>/\|(\d+) (\d+) [01]$");
                Assert.True(m.Success, line);
                Assert.Equal(df[0], m.Groups[1].Value);
                Assert.InRange(long.Parse(m.Groups[2].Value), long.Parse(df[1]) - (1L << 30), long.Parse(df[1]) + (1L << 30));
            }
        }

        [Fact]
        public void ProcessVectorIsRenamedByItsCommandLineArgument()
        {
            string name = "demo" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (Process child = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" -Dname=" + name) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                try
                {
                    using (var client = new ListenClient(agent.Port, InitMonitor("7102", "wmi_process_stats.vbs /searchPattern:-Dname /skipPattern:1")))
                    {
                        List<string> lines = ReadUntil(client, l => l.Contains(":" + child.Id + "/"));
                        Assert.Matches(@"^\d+:" + child.Id + "/[^|]*_" + name + @"\|", lines.Last());
                        lines.AddRange(ReadFor(client, 2500));
                        // /skipPattern:1: the agent itself has no -Dname
                        Assert.DoesNotContain(lines, l => l.Contains(":" + agent.Home.Pid + "/"));
                    }
                }
                finally
                {
                    child.Kill();
                    child.WaitForExit();
                }
            }
        }

        // ---- the query monitor's rules, on a monitor writing to a loopback connection ----

        private static Process Sleeper() => Process.Start(new ProcessStartInfo("sleep", "300") { UseShellExecute = false });

        private static void End(params Process[] processes)
        {
            foreach (Process p in processes)
            {
                try { p.Kill(); p.WaitForExit(); } catch (Exception) { }
            }
        }

        // a category as WindowClassMapping reads it from PerfCounter.xml (counter names lower-cased)
        private static WindowCategoryProperty Category(string name, string filter, params string[] counters)
        {
            var category = new WindowCategoryProperty();
            category.setCategoryName(name);
            category.setWmiQuery("select ProcessId,Name from Win32_Process");
            category.setVectorKeyInQuery(new[] { "ProcessId" });
            category.setDeviceFilter(filter);
            category.setMatchKey("ProcessId");
            foreach (string counter in counters)
            {
                string[] parts = counter.Split('|'); // name|code|mode|reportStatus
                category.addGraph(parts[0].ToLower(), null, parts[1] == "" ? null : parts[1].Split(','), parts[2], parts[3]);
            }
            return category;
        }

        private static string Pattern(params Process[] processes) => string.Join(",", processes.Select(p => "^" + p.Id + "$"));

        private static void WithMonitor(string args, bool inBound, Action<ListenClient> check, params WindowCategoryProperty[] categories)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new ListenClient(((IPEndPoint)listener.LocalEndpoint).Port, null))
            {
                TcpClient agentSide = listener.AcceptTcpClient();
                listener.Stop();
                var monParameters = new MonParameters(0, agentSide, null, new CmonUtils(new CmonConfig(), "WmiQueryMonitorTests"), new CmonConfig());
                monParameters.setTestRun("7103");
                var monitor = new WindowQueryMonitor(monParameters, new WindowMonArgs("/nologo " + TalvaRen.WIN_PERIPHERAL_MON + " /interval:300 " + args, "9", inBound),
                    categories.ToDictionary(c => c.getCategoryName()), null);
                monitor.startMonitorThread();
                try
                {
                    check(client);
                }
                finally
                {
                    monitor.closeMonitor();
                }
            }
        }

        [Fact]
        public void DataAndReportLinesOfTheFilteredDevices()
        {
            Process ok = Sleeper(), other = Sleeper();
            try
            {
                WindowCategoryProperty sleepers = Category("Sleep Procs", Pattern(ok, other),
                    "ProcessId||monitor|false", "ProcessId|" + ok.Id + ":0,default:1|monitor|true", "Name,ProcessId||report|false");
                string[] expected =
                {
                    "Sleep_Procs>" + ok.Id + "|" + ok.Id + " 0",
                    "Sleep_Procs>" + other.Id + "|" + other.Id + " 1",
                };

                // data mode: a line per device the filter lets through, the status by its code
                WithMonitor("", true, client =>
                {
                    List<string> lines = ReadFor(client, 1500);
                    Assert.All(lines, l => Assert.Matches(@"^\d+:Sleep_Procs>", l));
                    Assert.All(expected, e => Assert.Contains(lines, l => l.EndsWith(":" + e)));
                    Assert.Equal(lines.Count, lines.Count(l => expected.Any(e => l.EndsWith(":" + e))));
                }, sleepers);

                // report mode, key:value, every device
                WithMonitor("/type:report /reportType:keyValue /reportLevel:1", true, client =>
                {
                    List<string> lines = ReadUntil(client, l => l.Contains(">" + other.Id + "|"));
                    lines.AddRange(ReadUntil(client, l => l.Contains(">" + ok.Id + "|")));
                    foreach (var (p, status) in new[] { (ok, "0"), (other, "1") })
                    {
                        string[] fields = lines.Last(l => l.Contains(">" + p.Id + "|")).Split('|');
                        Assert.Equal(new[] { "DeviceType:Sleep Procs", "DeviceName:Sleep_Procs>" + p.Id, fields[2], "Status:" + status, "name:sleep,processid:" + p.Id }, fields);
                        Assert.Matches(TIMESTAMP, fields[2].Substring("Timestamp:".Length));
                    }
                }, sleepers);

                // report mode, outbound (monId first, no sequence number), values only, only devices with status 0
                WithMonitor("/type:report", false, client =>
                {
                    List<string> lines = ReadFor(client, 1500);
                    Assert.NotEmpty(lines);
                    Assert.All(lines, l => Assert.Matches(@"^9:Sleep Procs\|Sleep_Procs>" + ok.Id + @"\|[-0-9: ]+\|0\|sleep," + ok.Id + "$", l));
                }, sleepers);
            }
            finally
            {
                End(ok, other);
            }
        }

        [Fact]
        public void AVanishedVectorGetsNaNThenIsDeletedAndLeavesOtherCategoriesAlone()
        {
            Process gone = Sleeper(), stays = Sleeper();
            try
            {
                WithMonitor("/maxVecPersistCount:1", true, client =>
                {
                    string goneVector = ReadUntil(client, l => l.Contains(":A>" + gone.Id + "|")).Last().Split('|')[0];
                    string staysLine = ReadUntil(client, l => l.Contains(":B>" + stays.Id + "|")).Last();
                    End(gone);

                    List<string> lines = ReadUntil(client, l => l.StartsWith("DELETE_VECTOR"));
                    lines.Add(client.ReadLine());
                    lines.AddRange(ReadUntil(client, l => l.Contains(":B>"))); // the next sample goes on
                    // NaN while the vector is missing, maxVecPersistCount + 1 samples, then deleted; B is untouched
                    Assert.Equal(2, lines.Count(l => l == goneVector + "|NaN"));
                    Assert.Equal("DELETE_VECTOR|" + goneVector + " ", lines.Single(l => l.StartsWith("DELETE_VECTOR")));
                    Assert.All(lines.Where(l => l.Contains(":B>")), l => Assert.Equal(staysLine, l));
                    Assert.DoesNotContain(lines.SkipWhile(l => !l.StartsWith("DELETE_VECTOR")).Skip(1), l => l.Contains(":A>"));
                }, Category("A", Pattern(gone), "ProcessId||monitor|false"), Category("B", Pattern(stays), "ProcessId||monitor|false"));
            }
            finally
            {
                End(gone, stays);
            }
        }

        private static string Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
