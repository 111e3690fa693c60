using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using commonConnections.api;
using CyreRa.common;
using Xunit;

namespace CyreRa.Tests
{
    // One agent for the class, connected out (TCP) to the stand-in controller stubs/FakeNdc, whose script drives it.
    public sealed class OutboundAgent : IDisposable
    {
        public readonly NdcStandIn Ndc = new NdcStandIn(false);
        public readonly AgentHome Home;

        public OutboundAgent()
        {
            Home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=0\nCONTROLLER=127.0.0.1:" + Ndc.TcpPort + "\nNDC_COMM_PROTOCOL=TCP\n"
                + "NDC_GET_CONFIG_INTERVAL=500\nNDC_ACK_TIMEOUT=500\nNDC_DATA_HB_INTERVAL=1000\n");
            Home.Start();
            Assert.True(Ndc.WaitForLog(@"control < cmon_get_config_msg_req"), Ndc.ReadLog() + Home.ReadLog());
        }

        public void Dispose()
        {
            Home.Dispose();
            Ndc.Dispose();
        }
    }

    // Outbound test runs (TestRunController, data connection, MonitorExecutor, run-command session)
    public class OutboundTestRunTests : IClassFixture<OutboundAgent>
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "OutboundTestRunTests");
        private readonly OutboundAgent agent;

        public OutboundTestRunTests(OutboundAgent agent)
        {
            this.agent = agent;
        }

        private static string Config(string tr, string body)
        {
            return "cmon_get_config_msg_resp:" + body.Replace("TR;", "TR=" + tr + ";StartPartition=0;interval=1000;");
        }

        private static string EndMonitor(string tr, int id)
        {
            return Config(tr, "type=2;TR;Mon_idx=" + id + ";msg=" + Server.STR_END_MONITOR + ";");
        }

        // a program monitor: <dir>/tick.sh <frequency> <name> writes its pid to <dir>/pid.<name>, then "<name> tick <n>" every 0.2 s
        // (until stopped or its HOME is deleted)
        private string Monitor(string tr, int id, string name)
        {
            string dir = Path.Combine(agent.Home.Home, "work");
            string script = Path.Combine(dir, "tick.sh");
            if (!File.Exists(script))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(script, "#!/bin/sh\necho $$ > " + dir + "/pid.$2\ni=0\nwhile [ -e " + script + " ]; do sleep 0.2; i=$((i+1)); echo \"$2 tick $i\"; done\n");
                System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            }
            return Config(tr, "type=2;TR;msg=" + Server.STR_INIT_MONITOR + ":MON_TEST_RUN=" + tr + ";MON_ID=" + id + ";MON_FREQUENCY=1000;MON_PGM_NAME=" + script + ";MON_PGM_ARGS=" + name + ";");
        }

        private int Pid(string name)
        {
            string file = Path.Combine(agent.Home.Home, "work", "pid." + name);
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Trim().Length > 0), "no pid of " + name);
            return int.Parse(File.ReadAllText(file).Trim());
        }

        private static bool Running(int pid)
        {
            try { return !File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z"); }
            catch (IOException) { return false; }
        }

        private string RunningTest(string name)
        {
            return Path.Combine(agent.Home.Home, "logs", "running_tests", name);
        }

        private static bool WaitFor(Func<bool> done, int timeoutMs = 15000)
        {
            for (int waited = 0; !done(); waited += 100)
            {
                if (waited >= timeoutMs) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private int Count(string pattern)
        {
            return Regex.Matches(agent.Ndc.ReadLog(), pattern).Count;
        }

        [Fact]
        public void StartTestStreamsProgramMonitorsUntilEndTest()
        {
            var ndc = agent.Ndc;
            ndc.AddScript(Config("1001", "type=1;TR;"));
            Assert.True(ndc.WaitForLog(@"tcp#\d+ data < cmon_data_msg_req:Tier=[^;]+;Server=[^;]+;Instance=[^;]+;testrun=1001;"), ndc.ReadLog());
            Assert.True(ndc.WaitForLog(@"data hb testrun=1001 count=2"), ndc.ReadLog());
            Assert.True(File.Exists(RunningTest("1001")));

            // three monitors pushed at once, the third ended before it ever starts
            ndc.AddScript(Monitor("1001", 1, "A") + "\\n" + Monitor("1001", 2, "B") + "\\n" + Monitor("1001", 3, "C") + "\\n" + EndMonitor("1001", 3));
            Assert.True(ndc.WaitForLog(@"data < 1:A tick 2\b") && ndc.WaitForLog(@"data < 2:B tick 2\b"), ndc.ReadLog());

            ndc.AddScript(EndMonitor("1001", 1));
            int a = Pid("A"), b = Pid("B");
            Assert.True(WaitFor(() => !Running(a)), "monitor A still running after end_monitor");
            int ticksB = Count(@"data < 2:B tick");
            Assert.True(WaitFor(() => Count(@"data < 2:B tick") > ticksB + 3), "monitor B stopped with A");
            Assert.True(Running(b));

            int closed = Count(@"data closed");
            ndc.AddScript(Config("1001", "type=5;TR;"));
            Assert.True(WaitFor(() => Count(@"data closed") > closed), "data connection still open after end test");
            Assert.False(File.Exists(RunningTest("1001")));
            Assert.True(WaitFor(() => !Running(b)), "monitor B still running after end test");
            Assert.DoesNotMatch(@"data < 3:", ndc.ReadLog());
            Assert.False(File.Exists(Path.Combine(agent.Home.Home, "work", "pid.C")), "an ended monitor was started");
        }

        [Fact]
        public void RunningTestListStopsTheTestsItDoesNotName()
        {
            var ndc = agent.Ndc;
            ndc.AddScript(Config("1002", "type=1;TR;") + "\\n" + Config("1003", "type=1;TR;"));
            Assert.True(ndc.WaitForLog(@"data > cmon_data_msg_rep:result=OK;testrun=1002;") && ndc.WaitForLog(@"data > cmon_data_msg_rep:result=OK;testrun=1003;"), ndc.ReadLog());

            ndc.AddScript("cmon_get_config_msg_resp:type=7;msg=1003_0;");
            Assert.True(WaitFor(() => !File.Exists(RunningTest("1002"))), "test 1002 still running");
            Assert.True(File.Exists(RunningTest("1003")));

            ndc.AddScript(Config("1003", "type=5;TR;"));
            Assert.True(WaitFor(() => !File.Exists(RunningTest("1003"))));
        }

        [Fact]
        public void RunCommandOpensASessionThatRunsTheControllersCommands()
        {
            var ndc = agent.Ndc;
            ndc.AddScript("session " + TalvaRen.RUN_CMD + ":echo:hi");
            ndc.AddScript("session " + TalvaRen.CLOSE_SESSION);
            ndc.AddScript("cmon_get_config_msg_resp:type=6;req_id=42;");
            Assert.True(ndc.WaitForLog(@"tcp#\d+ session < cmon_post_data_req:type=6;.*;id=42;body=SESSION_STARTED;"), ndc.ReadLog());
            string session = Regex.Match(ndc.ReadLog(), @"tcp#\d+ session").Value;
            Assert.True(ndc.WaitForLog(session + " < hi\n"), ndc.ReadLog());
            Assert.True(ndc.WaitForLog(session + " < " + TalvaRen.CMD_EXECUTED_SUCCESSFULY), ndc.ReadLog());
            Assert.True(ndc.WaitForLog(session + " closed"), ndc.ReadLog());
        }

        // the test's end of a data connection: reads the agent's first line, answers it
        private static Task<NetworkStream> Controller(TcpListener listener, string reply)
        {
            return Task.Run(() =>
            {
                NetworkStream stream = listener.AcceptTcpClient().GetStream();
                stream.ReadTimeout = 10000;
                Assert.StartsWith("cmon_data_msg_req:Tier=", ReadLine(stream));
                byte[] b = Encoding.ASCII.GetBytes(reply + "\n");
                stream.Write(b, 0, b.Length);
                return stream;
            });
        }

        private static string ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            for (int c; (c = stream.ReadByte()) != '\n'; line.Append((char)c)) Assert.NotEqual(-1, c);
            return line.ToString();
        }

        private static string Read(NetworkStream stream, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, r; got < n; got += r) Assert.NotEqual(0, r = stream.Read(b, got, n - got));
            return Encoding.ASCII.GetString(b);
        }

        private static void Dump(MonitorDataContainer container, string data)
        {
            byte[] b = Encoding.ASCII.GetBytes(data);
            Assert.Equal(0, container.dumpData(b, b.Length));
        }

        // a ServerAgentHelper with the settings of a cmon.env of the test's own (every key the helper would look up elsewhere)
        private sealed class Helper : ServerAgentHelper
        {
            private readonly string env = Path.GetTempFileName();

            public Helper(int port) : base(cmonConfig, cmonUtils)
            {
                File.WriteAllText(env, "CONTROLLER=127.0.0.1:" + port + "\nNDC_COMM_PROTOCOL=TCP\nTIER=T\nBACKUP_NDC_HOST=127.0.0.1\nBACKUP_NDC_PORT=" + port + "\n");
                updateAgentKeywords(new System.Collections.Generic.Dictionary<string, ServerAgent>());
                File.Delete(env);
                setConnectionType("TCP");
            }

            public override string getCmonEnvFilePath() => env;
        }

        private static (NDCServerInfo, ServerAgentHelper, TestRunObserver) Ndc(TcpListener listener)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var info = new NDCServerInfo(new NDCServerAddress("127.0.0.1", port, NDCServerAddress.PRIMARY, false));
            var helper = new Helper(port);
            return (info, helper, new TestRunObserver(info, helper));
        }

        [Fact]
        public void DataContainerSendsDumpedBytesThenHeartbeatsAndFlushesOnStop()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var (info, helper, observer) = Ndc(listener);
                var container = new MonitorDataContainer(new DataConnectionManager(info, observer, helper, cmonUtils, "1001", 0), info, "1001", 0, 300);
                Task<NetworkStream> controller = Controller(listener, "cmon_data_msg_rep:result=OK;testrun=1001;");
                Dump(container, "1:a b\n");
                Dump(container, "2:c\n");
                Assert.Equal(0, container.sendDataToNDC());
                NetworkStream stream = controller.Result;
                Assert.Equal("1:a b\n2:c\n", Read(stream, 10));

                Thread.Sleep(400);
                Assert.Equal(0, container.sendDataToNDC());
                Assert.Matches(@"^cmon_post_data_req:TS=\d{13};HB;$", ReadLine(stream));

                Dump(container, "1:c\n");
                Assert.True(container.stopMonitorDataContainer());
                Assert.Equal("1:c\n", Read(stream, 4));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DataContainerNeverSendsPartOfARecordLargerThanItsBuffersCanTake()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var (info, helper, observer) = Ndc(listener);
                var container = new MonitorDataContainer(new DataConnectionManager(info, observer, helper, cmonUtils, "1001", 0), info, "1001", 0, 300);
                Task<NetworkStream> controller = Controller(listener, "cmon_data_msg_rep:result=OK;testrun=1001;");
                // the second record is larger than the rest of the first 256 KB buffer plus the next buffer
                Dump(container, "1:a\n");
                byte[] large = Encoding.ASCII.GetBytes("2:" + new string('x', 600000) + "\n");
                Assert.NotEqual(0, container.dumpData(large, large.Length));
                Dump(container, "3:c\n");
                Task<int> sent = Task.Run(() => container.sendDataToNDC());
                using (NetworkStream stream = controller.Result)
                {
                    Assert.Equal("1:a\n3:c\n", Read(stream, 8));
                }
                Assert.Equal(0, sent.Result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void NotRunningReplyEndsTheRun()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var (info, helper, observer) = Ndc(listener);
                TestRunController controller = new TestRunController.TestRunControllerBuilder("1001", 0, observer).setServerInfo(info)
                    .setProgressInterval(1000).setCmonUtils(cmonUtils).setCmonConfig(cmonConfig).setAgentHelper(helper).build();
                Task<NetworkStream> ndc = Controller(listener, "Error;Test 1001 is not running");
                Dump(controller.monitorDataContainer, "1:a\n");
                Assert.False(controller.printMetrics());
                Assert.Equal(-1, ndc.Result.ReadByte());
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ProductMonitorSamplesOverSampleCountGoOutOnItsConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var (info, helper, observer) = Ndc(listener);
                var monParameters = new MonParameters(0, cmonUtils, cmonConfig);
                monParameters.parseMonParams(Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=1001;MON_ID=7;MON_FREQUENCY=1000;SAMPLE_COUNT=2;MON_PGM_NAME="
                    + TalvaRen.CM_DB_MONITOR_STATS + ";MON_PGM_ARGS=" + TalvaRen.CM_DB_MONITOR_STATS + ";");
                var executor = new MonitorExecutor(monParameters, cmonConfig, cmonUtils, null, null, info, null, observer, helper);
                var connection = new ConnectionManager(info, helper, cmonUtils, observer, ConnectionSubType.STR_CM_GET_CSV_REQ);
                Task<TcpClient> ndc = listener.AcceptTcpClientAsync();
                Assert.Equal(Constants.SUCCESS, connection.createConnection());
                executor.setConnMngr(connection);

                // two samples of one vector make one line of over 32 KB
                var monitor = new DBMonitors(monParameters, cmonUtils, executor);
                string first = string.Concat(System.Linq.Enumerable.Repeat("12345 ", 3000)), second = string.Concat(System.Linq.Enumerable.Repeat("67890 ", 3000));
                foreach (string values in new[] { first, second })
                {
                    monitor.SendOutputByFrequency("SAMPLE_BEGIN\n");
                    monitor.SendOutputByFrequency("0:db|" + values + "\n");
                    monitor.SendOutputByFrequency("SAMPLE_END\n");
                }
                NetworkStream stream = ndc.Result.GetStream();
                stream.ReadTimeout = 10000;
                Assert.Equal("0:db|" + first + " " + second + " ", ReadLine(stream));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
