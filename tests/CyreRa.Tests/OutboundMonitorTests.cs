using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CyreRa.Tests
{
    // An agent connected out (TCP) to the stand-in controller, its PerfCounter.xml with one more WMI query category:
    // the processes whose command line holds Marker.
    public sealed class OutboundMonitorAgent : IDisposable
    {
        public readonly string Marker = "-Dmark=" + Guid.NewGuid().ToString("N");
        public readonly NdcStandIn Ndc = new NdcStandIn(false);
        public readonly AgentHome Home;

        public OutboundMonitorAgent()
        {
            Home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=0\nCONTROLLER=127.0.0.1:" + Ndc.TcpPort + "\nNDC_COMM_PROTOCOL=TCP\n"
                + "NDC_GET_CONFIG_INTERVAL=500\nNDC_ACK_TIMEOUT=500\n");
            string xml = Path.Combine(Home.Home, "sys", "PerfCounter.xml");
            string query = "<vbs name=\"" + TalvaRen.WIN_PERIPHERAL_MON + "\" type=\"query\">";
            File.WriteAllText(xml, File.ReadAllText(xml).Replace(query, query + "<Category name=\"Marked\"><Counter name=\"ProcessId\"/>"
                + "<Query name=\"select ProcessId,CommandLine from Win32_Process\" vectorKey=\"ProcessId\"/><Filter device=\"" + Marker + "\" matchKey=\"CommandLine\"/></Category>"));
            Home.Start();
            Assert.True(Ndc.WaitForLog(@"control < cmon_get_config_msg_req"), Ndc.ReadLog() + Home.ReadLog());
        }

        public void Dispose()
        {
            Home.Dispose();
            Ndc.Dispose();
        }
    }

    // Window monitors pushed by the controller (type 2): every line they send carries "<monId>:" first, DELETE_VECTOR lines too
    public class OutboundMonitorTests : IClassFixture<OutboundMonitorAgent>
    {
        private readonly OutboundMonitorAgent agent;

        public OutboundMonitorTests(OutboundMonitorAgent agent)
        {
            this.agent = agent;
        }

        // starts test run tr with a window monitor: program (GartaRixCScript / java), its arguments, more K=V; pairs
        private void Push(string tr, int id, string program, string args, string more = "")
        {
            agent.Ndc.AddScript("cmon_get_config_msg_resp:type=2;TR=" + tr + ";StartPartition=0;interval=1000;msg=" + Server.STR_INIT_MONITOR + ":MON_TEST_RUN=" + tr
                + ";MON_ID=" + id + ";MON_FREQUENCY=1000;MON_PGM_NAME=" + program + ";MON_PGM_ARGS=" + Uri.EscapeDataString("/nologo " + args) + ";" + more);
        }

        private void End(string tr) => agent.Ndc.AddScript("cmon_get_config_msg_resp:type=5;TR=" + tr + ";StartPartition=0;");

        // the data lines of test run tr, once one matches the pattern (or the time is up)
        private string WaitForData(string tr, string pattern, int timeoutMs = 30000)
        {
            string file = Path.Combine(agent.Ndc.Dir, "data_" + tr + ".txt"), data = "";
            for (int waited = 0; waited < timeoutMs; waited += 200)
            {
                if (File.Exists(file))
                {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs)) data = sr.ReadToEnd();
                    if (Regex.IsMatch(data, pattern, RegexOptions.Multiline)) return data;
                }
                Thread.Sleep(200);
            }
            throw new Xunit.Sdk.XunitException("no line matching " + pattern + " in:\n" + data);
        }

        // every line starts with one monId (ids: a regular expression of the monIds)
        private static void AllLinesMonIdFirst(string data, string ids)
        {
            foreach (string line in data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                Assert.Matches("^(" + ids + "):(?!(" + ids + "):)", line);
        }

        [Fact]
        public void WmiQueryMonitorDeletesAVanishedDeviceMonIdFirst()
        {
            Process marked = Process.Start(new ProcessStartInfo("sh", "-c \"read x\" " + agent.Marker) { UseShellExecute = false, RedirectStandardInput = true });
            try
            {
                Push("7201", 71, "GartaRixCScript", TalvaRen.WIN_PERIPHERAL_MON + " /interval:500 /maxVecPersistCount:0");
                string vector = Regex.Match(WaitForData("7201", @"^71:\d+:Marked>" + marked.Id + @"\|"), @"^71:(\d+:Marked>" + marked.Id + @")\|", RegexOptions.Multiline).Groups[1].Value;
                marked.Kill();
                marked.WaitForExit();
                string data = WaitForData("7201", @"DELETE_VECTOR");
                Assert.Matches(@"(?m)^71:DELETE_VECTOR\|" + vector + @" $", data);
                AllLinesMonIdFirst(data, "71");
            }
            finally
            {
                try { marked.Kill(); } catch (InvalidOperationException) { }
                End("7201");
            }
        }

        // ending the test run ends its window executor at once, not when the next sample of a long interval is due
        [Fact]
        public void EndingTheTestRunEndsItsWindowExecutor()
        {
            Push("7204", 75, "GartaRixCScript", "wmi_CPU_Load.vbs /interval:60000 /args:_Total");
            Assert.True(agent.Home.WaitForLog("Monitor started. Mon ID = 75, Monitor = WindowInstanceCounter"), agent.Home.ReadLog());
            End("7204");
            Assert.True(agent.Home.WaitForLog("Window executor thread ended. Test Run = 7204_0", 15000), agent.Home.ReadLog());
        }

        [Fact]
        public void JmxMonitorsOfFixedVectorsAndDeletedVectorsSendTheMonId()
        {
            using (var jvm = new JolokiaJvm())
            {
                string threads = "{\"objectNamePattern\": \"java.lang:type=Threading\", \"vectors\": {\"type\": \"fixed\", \"defString\": \"Threads\"}, "
                    + "\"attribute\": [{\"name\": \"ThreadCount\", \"type\": \"1\", \"index\": \"1\"}]}";
                // the collectors that have not run yet: a full GC takes the old generation's vector away
                string unused = "{\"objectNamePattern\": \"java.lang:type=GarbageCollector,*\", \"ObjFilters\": {\"Filter\": [{\"key\": \"CollectionCount\", \"value\": [\"0\"]}]}, "
                    + "\"vectors\": {\"type\": \"dynamic\", \"separator\": \"_\", \"property\": [{\"name\": \"name\", \"depth\": \"1\"}]}, "
                    + "\"attribute\": [{\"name\": \"CollectionCount\", \"type\": \"1\", \"index\": \"2\"}]}";
                string config = "{\"Monitor\": {\"monitorName\": \"Jvm\", \"isEnabled\": \"true\", \"vector\": {\"defString\": \"Jvm\", \"merge\": \"false\"}, \"mbeans\": {\"beans\": [{0}]}}}";
                string args = TalvaRen.CM_GENERIC_JMX_MONITOR + " -h 127.0.0.1 -p " + jvm.Port + " -i 1 -X JVM";
                Push("7202", 72, "java", args, "CONFIG=" + WebUtility.UrlEncode(config.Replace("{0}", threads)) + ";");
                Push("7202", 73, "java", args, "CONFIG=" + WebUtility.UrlEncode(config.Replace("{0}", threads + "," + unused)) + ";");
                WaitForData("7202", @"^72:\d+ $");
                string old = Regex.Match(WaitForData("7202", @"^73:\d+:JVM>G1 Old Generation\|"), @"^73:(\d+:JVM>G1 Old Generation)\|", RegexOptions.Multiline).Groups[1].Value;
                using (var web = new WebClient()) web.DownloadString("http://127.0.0.1:" + jvm.Port + "/jolokia/exec/java.lang:type=Memory/gc");
                string data = WaitForData("7202", @"DELETE_VECTOR");
                Assert.Matches(@"(?m)^73:DELETE_VECTOR\|.*\b" + old + " ", data);
                AllLinesMonIdFirst(data, "72|73");
            }
            End("7202");
        }

        [Fact]
        public void GenericDBDeleteVectorCarriesTheMonIdOnce()
        {
            string db = TestDatabases.CreatePg("sweep");
            try
            {
                TestDatabases.Pg(db, "CREATE TABLE t (name text, n int); INSERT INTO t VALUES ('a', 5), ('b', 7)");
                Push("7203", 74, "GartaRixCScript", TalvaRen.CM_GENERIC_DB_MONITOR + " -c org.postgresql.Driver --url jdbc:postgresql://127.0.0.1:5432/" + db
                    + " -h 127.0.0.1 --port 5432 -a " + db + " -U postgres -P postgres -T dynamic -I 1 -q 'SELECT name, n FROM t' -i 1 -s 0");
                WaitForData("7203", @"^74:\d+:b\|7$");
                TestDatabases.Pg(db, "DELETE FROM t WHERE name = 'b'");
                string data = WaitForData("7203", @"DELETE_VECTOR");
                Assert.Matches(@"(?m)^74:DELETE_VECTOR\|\d+:b $", data);
                AllLinesMonIdFirst(data, "74");
            }
            finally
            {
                End("7203");
                Thread.Sleep(1500);
                TestDatabases.DropPg(db);
            }
        }
    }
}
