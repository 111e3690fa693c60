using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CyreRa.common;
using CyreRa.eventLogs;
using CyreRa.genericdb;
using CyreRa.monitor;
using CyreRa.networkUsage;
using CyreRa.postgreSQL;
using CyreRa.Redis;
using Xunit;

namespace CyreRa.Tests
{
    // Window monitors: WindowPerfMonExecutor, the perf counter monitor, ProcessExecutor, the ReadCategory replacement
    public class WindowMonitorTests
    {
        internal static readonly CmonConfig Config = new CmonConfig();
        internal static readonly CmonUtils Utils = new CmonUtils(Config, "tests");

        internal static string InitMonitor(string testRun, string args)
        {
            return Server.STR_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=5;MON_FREQUENCY=1000;MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS="
                + Uri.EscapeDataString(args) + ";MON_NAME=m";
        }

        // the monitor's parameters as the listen-mode Server makes them from an init_monitor line
        internal static MonParameters MonParams(string testRun, string args, TcpClient socket)
        {
            var monParameters = new MonParameters(0, socket, null, Utils, Config);
            monParameters.parseMonParams(InitMonitor(testRun, args));
            return monParameters;
        }

        // a connected loopback pair: the agent's end (the monitor writes to it) and NetStorm's end
        internal static TcpClient SocketPair(out TcpClient netstorm)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            netstorm = new TcpClient();
            netstorm.Connect((IPEndPoint)listener.LocalEndpoint);
            netstorm.ReceiveTimeout = 15000;
            TcpClient agent = listener.AcceptTcpClient();
            listener.Stop();
            return agent;
        }

        private static WindowPerfMonExecutor Executor(string testRun)
        {
            // PerfCounter.xml is read from <folder of the exe>/../sys, as in a HOME
            string sys = Config.getCmonWorkPath() + "sys";
            Directory.CreateDirectory(sys);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys", "PerfCounter.xml"), Path.Combine(sys, "PerfCounter.xml"), true);
            WindowClassMapping.setClassMapping();
            // a TestRunMgr that leaves the running tests of other test classes alone (its constructor clears them)
            var testRunMgr = (TestRunMgr)FormatterServices.GetUninitializedObject(typeof(TestRunMgr));
            return new WindowPerfMonExecutor(testRun, 0, Config, Utils, testRunMgr);
        }

        // takes a sample every 300 ms and returns what the monitor sent
        private static string[] Samples(Generic_monitor monitor, TcpClient netstorm, int count, Action beforeLast = null)
        {
            for (int i = 0; i < count; i++)
            {
                if (i == count - 1 && beforeLast != null) beforeLast();
                Assert.True(((WindowInstanceCounter)monitor).getPerfCounter());
                Thread.Sleep(300);
            }
            monitor.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            using (var reader = new StreamReader(netstorm.GetStream()))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string[] PerfSamples(string args, int count, Action beforeLast = null)
        {
            TcpClient netstorm;
            TcpClient agent = SocketPair(out netstorm);
            using (netstorm)
            {
                MonParameters monParameters = MonParams("9611", args, agent);
                Generic_monitor monitor = Executor("9611").newWinMon(new WindowMonArgs(monParameters.getCmdArgs(), monParameters.getMonitorId(), true), monParameters, agent, new StringBuilder());
                return Samples(monitor, netstorm, count, beforeLast);
            }
        }

        [Fact]
        public void CpuMonitorThroughListenModeSendsSamplesUntilTheTestEnds()
        {
            int port = ListenClient.FreePort();
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                home.Start();
                using (var control = new ListenClient(port, Server.STR_START_TEST_RUN + ":MON_TEST_RUN=9610;ProgressMsec=10000"))
                using (var mon = new ListenClient(port, InitMonitor("9610", "/nologo wmi_CPU_Load.vbs /interval:500 /args:_Total")))
                {
                    var sample = new Regex(@"^\d+:_Total\|(\S+) (\S+) (\S+) $");
                    for (int i = 0; i < 2; i++)
                    {
                        string line = mon.ReadLine();
                        Match m = sample.Match(line ?? "");
                        Assert.True(m.Success, "line: " + line + "\n" + home.ReadLog());
                        for (int v = 1; v <= 3; v++)
                            float.Parse(m.Groups[v].Value, CultureInfo.CurrentCulture);
                    }

                    control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=9610");
                    string rest = "";
                    for (int i = 0; i < 30 && rest != null; i++)
                        rest = mon.ReadLine();
                    Assert.Null(rest);
                    Assert.True(home.WaitForLog("Window executor thread ended. Test Run = 9610"), home.ReadLog());
                }
            }
        }

        [Fact]
        public void EachProgramNameGetsItsFamilysMonitor()
        {
            WindowPerfMonExecutor executor = Executor("9612");
            var families = new Dictionary<string, Type>
            {
                { TalvaRen.WIN_EVENT_LOG_MON, typeof(WindowEventLogsMon) },
                { TalvaRen.WIN_NETWORK_USAGE_MON, typeof(WindowNetworkUsage) },
                { TalvaRen.NginxMon, typeof(NginixMonitor) },
                { TalvaRen.CM_GENERIC_JMX_MONITOR, typeof(GenericJmxMonitor) },
                { TalvaRen.PostgreSQLMonitor, typeof(PostgreSQLMonitor) },
                { TalvaRen.CM_GENERIC_DB_MONITOR, typeof(GenericDB) },
                { TalvaRen.CM_REDIS_STATS, typeof(RedisDBMonitor) },
                { "wmi_CPU_Load.vbs", typeof(WindowInstanceCounter) },      // PerfCounter.xml: a category without type
                { "wmi_ping_stats.vbs", typeof(ProcessExecutor) },          // type="cmd"
                { TalvaRen.WIN_PERIPHERAL_MON, typeof(WindowQueryMonitor) }, // type="query"
            };
            foreach (var family in families)
            {
                MonParameters monParameters = MonParams("9612", "/nologo " + family.Key + " /interval:1000", null);
                Generic_monitor monitor = executor.newWinMon(new WindowMonArgs(monParameters.getCmdArgs(), "5", false), monParameters, null, new StringBuilder());
                Assert.True(monitor != null && monitor.GetType() == family.Value, family.Key + " -> " + monitor);
            }

            // a program PerfCounter.xml does not know: no monitor, and NDC is told not to retry it
            MonParameters unknown = MonParams("9612", "/nologo wmi_no_such.vbs", null);
            var retry = new StringBuilder();
            Assert.Null(executor.newWinMon(new WindowMonArgs(unknown.getCmdArgs(), "5", false), unknown, null, retry));
            Assert.Equal(CmonUtils.monitorRetryMessage(TalvaRen.MONITOR_NOT_RETRY, "5"), retry.ToString());
        }

        [Fact]
        public void IncludeAndExcludePatternsChooseTheVectors()
        {
            string[] included = PerfSamples("/nologo wmi_CPU_Load.vbs /args:_Total", 2);
            Assert.Single(included);
            Assert.Matches(@"^0:_Total\|(\S+ ){3}$", included[0]);

            string[] excluded = PerfSamples("/nologo wmi_CPU_Load.vbs /excludePattern:_Total", 2);
            Assert.NotEmpty(excluded);
            Assert.All(excluded, line => Assert.Matches(@"^\d+:\d+\|(\S+ ){3}$", line));
        }

        [Fact]
        public void VanishedInstanceGivesDeleteVector()
        {
            Process gone = Process.Start("sleep", "30"), stays = Process.Start("sleep", "30");
            try
            {
                // a child is named after its parent until it has exec'd sleep
                foreach (Process p in new[] { gone, stays })
                    for (int i = 0; i < 50 && File.ReadAllText("/proc/" + p.Id + "/comm").Trim() != "sleep"; i++)
                        Thread.Sleep(100);
                string[] lines = PerfSamples("/nologo wmi_process_stats.vbs /args:" + gone.Id + "/sleep," + stays.Id + "/sleep", 3, () =>
                {
                    gone.Kill();
                    gone.WaitForExit();
                });
                string[] goneLines = lines.Where(line => line.Contains(":" + gone.Id + "/sleep|")).ToArray();
                Assert.True(goneLines.Length == 1, string.Join("\n", lines));
                string goneSeq = goneLines[0].Split(':')[0];
                Assert.Contains("DELETE_VECTOR|" + goneSeq + ":" + gone.Id + "/sleep", lines);
                Assert.Equal(2, lines.Count(line => line.Contains(":" + stays.Id + "/sleep|")));
            }
            finally
            {
                stays.Kill();
                if (!gone.HasExited) gone.Kill();
            }
        }

        [Fact]
        public void ProcessExecutorSendsWhatMonitorUtilityReadsFromAWindowsPing()
        {
            string ping = Path.GetTempFileName();
            string running = Config.getCmonWorkPath() + "logs/running_tests/9613";
            File.WriteAllText(ping, "\r\nPinging 10.0.0.5 with 32 bytes of data:\r\nReply from 10.0.0.5: bytes=32 time=1ms TTL=128\r\n"
                + "Reply from 10.0.0.5: bytes=32 time=7ms TTL=128\r\nReply from 10.0.0.5: bytes=32 time=4ms TTL=128\r\nRequest timed out.\r\n\r\n"
                + "Ping statistics for 10.0.0.5:\r\n    Packets: Sent = 4, Received = 3, Lost = 1 (25% loss),\r\n"
                + "Approximate round trip times in milli-seconds:\r\n    Minimum = 1ms, Maximum = 7ms, Average = 4ms\r\n");
            Directory.CreateDirectory(Path.GetDirectoryName(running));
            File.WriteAllText(running, "");
            TcpClient netstorm;
            TcpClient agent = SocketPair(out netstorm);
            ProcessExecutor monitor = null;
            try
            {
                MonParameters monParameters = MonParams("9613", "/nologo wmi_ping_stats.vbs /interval:60000 /host:10.0.0.5", agent);
                var category = new WindowCategoryProperty();
                category.setCategoryName("Ping");
                category.setMonitorType("cmd");
                category.setWinCommand("cat '" + ping + "' # $HOST$ $COUNT$ $SIZE$");
                var windowMonArgs = new WindowMonArgs(monParameters.getCmdArgs(), "5", true);
                monitor = new ProcessExecutor(monParameters, null, 0, windowMonArgs, category, Utils);
                monitor.startMonitorThread();
                using (var reader = new StreamReader(netstorm.GetStream()))
                    Assert.Equal("0:10.0.0.5|4 1 7 3 25", reader.ReadLine());
            }
            finally
            {
                monitor?.closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                netstorm.Close();
                File.Delete(ping);
                File.Delete(running);
            }
        }
    }
}
