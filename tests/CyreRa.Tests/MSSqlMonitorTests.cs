using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CyreRa.common;
using Xunit;

namespace CyreRa.Tests
{
    // The MSSQL monitor against the SQL Server stand-in stubs/TdsStub
    public class MSSqlMonitorTests
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "MSSqlMonitorTests");

        static MSSqlMonitorTests()
        {
            // the monitor reads sys/MSSqlConfiguration.json beside the folder of CyreRa.exe, as in a HOME
            string sys = cmonConfig.getCmonWorkPath() + "sys";
            Directory.CreateDirectory(sys);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys", "MSSqlConfiguration.json"), Path.Combine(sys, "MSSqlConfiguration.json"), true);
        }

        [Fact]
        public void OneShotsInListenSessionsAnswerEveryShippedStatsType()
        {
            int port = ListenClient.FreePort();
            using (var sql = new SqlServerStandIn("--db shop --job-interval 1"))
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                home.Start();
                var firstLines = new Dictionary<string, string>
                {
                    ["servername"] = @"SQLSTUB,15\.0\.2000\.5",
                    ["server_stats"] = @"0:SQLSTUB\|(\d+ ){7}",
                    ["serverStats -g User+Connections,Batch+Requests/sec"] = @"0:SQLSTUB\|\d+ \d+ ",
                    ["perf_stats"] = @"0:SQLSTUB\|0 0 0",
                    ["io_stats"] = @"0:SQLSTUB>master\|0 0 \d+ \d+ \d+ \d+ \d+( \S+){15}",
                    ["io_by_file"] = @"SQLSTUB,master,1,[\d.]+,[\d.]+,8192,\d+,\d+(,\d+){5},0,0,0",
                    ["wait_stats"] = @"SQLSTUB,ASYNC_NETWORK_IO,\d+,\d+,\d+,0,\d+,-123456789",
                    ["log_space_stats"] = @"0:SQLSTUB>master>Rows\|0 8\.00 1 [\d.]+ [\d.]+ [\d.]+ 3 ",
                    ["table_space_stats"] = @"0:SQLSTUB>msdb>sysjobs\|1 \d+ \d+ ",
                    ["session_stats"] = @"SQLSTUB,\d+,monitor,[^,]*,master,runnable,\d+,\d+,.+",
                    ["agent_job_history_stats"] = @"SQLSTUB,\d+,[0-9a-f-]{36},1,checkpoint,1,0,.+,Checkpoint\+of\+\d\+databases.+",
                    ["service_uptime_stats"] = @"0:SQLSTUB\|\d+ \d+ \d+ ",
                    ["report -I 60"] = @"SQLSTUB,0x[0-9A-F]{16},\d+,\d+,\d+,\d+,\d+,.+",
                    ["query -q SELECT+name+FROM+sys.databases+WHERE+database_id+>+4"] = "name,",
                    ["blocking_stats"] = null, // the stand-in never blocks
                };
                foreach (var type in firstLines)
                {
                    List<string> lines = SessionOneShot(port, sql.Args(type.Key));
                    if (type.Value == null)
                        Assert.Empty(lines);
                    else
                        Assert.True(lines.Count > 0 && Regex.IsMatch(lines[0], "^" + type.Value + "$"), type.Key + ": " + string.Join("\n", lines) + home.ReadLog());
                }
                // each one-shot gave its connection back: the server has one user connection, the one asking
                Assert.Equal(new List<string> { "0:SQLSTUB|1 " }, SessionOneShot(port, sql.Args("serverStats -g User+Connections")));
            }
        }

        [Fact]
        public void OutboundMonitorSendsExecutionRatesOfTheServer()
        {
            using (var sql = new SqlServerStandIn(""))
            {
                string ack;
                List<string> lines = RunOutbound(sql.Args("perf_stats -i 1"), 3, out ack);
                Assert.StartsWith("cmon_post_lps_rep:TR=4711;MonitorId=17;", ack);
                // executions a minute, cpu and elapsed ms an execution: nothing to compare the first sample with; then
                // the server ran the monitor's own query once a second
                Assert.Equal("0:SQLSTUB|0 0 0", lines[0]);
                Assert.Equal(2, lines.Skip(1).Count(l => l.StartsWith("0:SQLSTUB|60 ")));
            }
        }

        [Fact]
        public void AWrongPasswordEndsTheOutboundMonitorAndFailsTheOneShot()
        {
            using (var sql = new SqlServerStandIn(""))
            {
                string args = sql.Args("perf_stats -i 1").Replace("S3cret!", "wrong");
                string ack;
                Assert.Empty(RunOutbound(args, 1, out ack));
                Assert.Equal(TalvaRen.CMD_EXECUTION_ERROR, OneShot(args));
            }
        }

        [Theory]
        [InlineData("deadlock_stats", "15.0.2000.5", "15,16,15-16", "9,14,9-14", "15-16")] // the range holding the version
        [InlineData("deadlock_stats", "17.0.100.1", "15,16,15-16", "9,14,9-14", "9-14")] // none: the last
        [InlineData("custom_stats", "13.0.1601.5", "0,14,up to 14", "15,0,15 on", "up to 14")] // 0 leaves a bound open
        [InlineData("custom_stats", "15.0.2000.5", "0,14,up to 14", "15,0,15 on", "15 on")]
        public void TheQueryForTheServersVersionIsPicked(string statsType, string version, string first, string second, string picked)
        {
            Func<string, string> entry = e => "{'min':'" + e.Split(',')[0] + "','max':'" + e.Split(',')[1] + "','Query':'SELECT+N%27" + e.Split(',')[2] + "%27+AS+pick'}";
            string config = ("{'CYRERA_CONNECTION_URL':{'WinServerAuth':'Data Source=$(Host),$(Port);User ID=$(UserName);Password=$(Password)'},'VectorColumnID':['1'],'Queries':["
                + "{'Script':{'Default':{'Version':[{'Query':'SELECT+@@SERVERNAME+AS+servername,+SERVERPROPERTY(%27ProductVersion%27)+AS+version','ExecuteOnce':true}]}},"
                + "'Metrics':[{'ColumnID':1,'DestinationID':1,'DataType':'string','Description':'servername'},{'ColumnID':2,'DestinationID':-1,'DataType':'string','Description':'version'}]},"
                + "{'Script':{'Default':{'Version':[" + entry(first) + "," + entry(second) + "]}},'Metrics':[{'ColumnID':1,'DestinationID':2,'DataType':'string','Description':'pick'}]}]}").Replace('\'', '"');
            using (var sql = new SqlServerStandIn("--version " + version))
                Assert.Equal("SQLSTUB," + picked + "\n", OneShot(sql.Args(statsType) + " -Y " + HttpUtility.UrlEncode(config)));
        }

        [Fact]
        public void WaitRatesAreTheTaskCountDeltaOverTheInterval()
        {
            using (var sql = new SqlServerStandIn(""))
            {
                string ack;
                // a line a wait type: server,type,wait ms,tasks,max ms,signal ms,resource ms,tasks a ms since the last sample
                List<string[]> lines = RunOutbound(sql.Args("wait_stats -i 1"), 6, out ack).Select(l => l.Split(',')).ToList();
                Assert.Equal(new[] { "ASYNC_NETWORK_IO", "WRITELOG", "PREEMPTIVE_OS_AUTHENTICATIONOPS" }, lines.Take(3).Select(l => l[1]));
                Assert.All(lines.Take(3), l => Assert.Equal("-123456789", l[7]));
                for (int i = 3; i < 6; i++)
                {
                    Assert.Equal(lines[i - 3][1], lines[i][1]);
                    double delta = long.Parse(lines[i][3]) - long.Parse(lines[i - 3][3]);
                    Assert.Equal(delta / 1000, double.Parse(lines[i][7], CultureInfo.InvariantCulture), 9);
                }
                Assert.NotEqual(lines[0][3], lines[3][3]); // the replies sent in between
            }
        }

        [Fact]
        public void AnOfflineDatabaseGetsItsStateOnlyAndTempdbKeepsItsOwnLogFigures()
        {
            using (var sql = new SqlServerStandIn("--db old:OFFLINE --job-interval 3600"))
            {
                // a file: state, size MB, percent growth, used MB, free MB, used %, recovery model
                List<string> lines = OneShot(sql.Args("log_space_stats")).TrimEnd('\n').Split('\n').Select(l => l.Substring(l.IndexOf(':') + 1)).ToList();
                Assert.Contains("SQLSTUB>old>Rows|6 NaN NaN NaN NaN NaN NaN ", lines);
                Assert.Contains("SQLSTUB>old>Log|6 NaN NaN NaN NaN NaN NaN ", lines);
                // tempdb's log usage (only the monitor's own statements in tempdb wrote to it) goes to tempdb's log file
                string templog = lines.Single(l => l.StartsWith("SQLSTUB>tempdb>templog|"));
                Assert.True(double.Parse(templog.Split(' ')[5], CultureInfo.InvariantCulture) > 0, templog);
                Assert.Equal(0, double.Parse(lines.Single(l => l.StartsWith("SQLSTUB>model>Log|")).Split(' ')[5], CultureInfo.InvariantCulture));
            }
        }

        [Theory]
        [InlineData("SELECT+name,+state_desc+FROM+sys.databases+WHERE+database_id+>+4", "name,state_desc,\nold,OFFLINE,\n")]
        [InlineData("SELECT+nope+FROM+sys.databases", "Error: Invalid column name 'nope'.")]
        public void RealTimeQueryOutputIsCsvUnderAHeaderOrTheServersError(string query, string output)
        {
            using (var sql = new SqlServerStandIn("--db old:OFFLINE"))
            {
                string answer = OneShot(sql.Args("query -q " + query));
                Assert.StartsWith(output, answer);
                Assert.EndsWith("\n", answer); // whole lines, the end line of the session comes after them
            }
        }

        // mssql: in this process, as a listen-mode session runs it
        private static string OneShot(string args)
        {
            return new MSSqlDB(new MonParameters(0, cmonUtils, cmonConfig), cmonUtils).getDataOnce(args);
        }

        // mssql: in a session of the agent in listen mode: the lines of the answer before the end line
        private static List<string> SessionOneShot(int port, string args)
        {
            using (var ns = new ListenClient(port, Server.STR_START_SESSION + ":MON_ID=1;"))
            {
                Assert.Equal("SESSION_STARTED", ns.ReadLine());
                ns.Send(TalvaRen.MSSQL + ":" + args);
                var lines = new List<string>();
                for (string line; (line = ns.ReadLine()) != null && line != TalvaRen.CMD_EXECUTED_SUCCESSFULY.Trim();)
                    lines.Add(line);
                return lines;
            }
        }

        // The monitor of an outbound test run as the test run controller starts it, a MonitorExecutor on its own thread
        // (the product monitor joined through LPSMonExecutor), with this test as the NDC end of its data connection and
        // a work folder of its own. The first count lines after the acknowledgement, fewer if the agent closes.
        private static List<string> RunOutbound(string args, int count, out string ack)
        {
            var config = new WorkConfig(Path.Combine(Path.GetTempPath(), "mssql-lps-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar);
            config.addConfigParam("logsRetentionPeriod", "3");
            var utils = new CmonUtils(config, "MSSqlMonitorTests");
            var ndc = new TcpListener(IPAddress.Loopback, 0);
            ndc.Start();
            int ndcPort = ((IPEndPoint)ndc.LocalEndpoint).Port;
            Directory.CreateDirectory(config.getCmonWorkPath() + "sys");
            File.WriteAllText(config.getCmonWorkPath() + "sys/cmon.env", "CONTROLLER=127.0.0.1:" + ndcPort + "\nNDC_COMM_PROTOCOL=TCP\nTIER=T\n");
            var helper = new ServerAgentHelper(config, utils);
            helper.updateAgentKeywords(new Dictionary<string, ServerAgent>());
            var ndcInfo = new NDCServerInfo(new NDCServerAddress("127.0.0.1", ndcPort, NDCServerAddress.PRIMARY, false));
            var monParameters = new MonParameters(0, utils, config);
            monParameters.parseMonParams(Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=4711;MON_ID=17;MON_FREQUENCY=1000;MON_PGM_ARGS=" + TalvaRen.MssqlMon + " " + args + ";");
            var executor = new MonitorExecutor(monParameters, config, utils, null, new TestRunMgr(config, 60), ndcInfo,
                new HashSet<MonParameters>(), new TestRunObserver(ndcInfo, helper), helper);
            var thread = new Thread(executor.run) { IsBackground = true };
            thread.Start();
            try
            {
                Task<TcpClient> accepted = ndc.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(30000), "no connection to the NDC");
                using (TcpClient connection = accepted.Result)
                {
                    connection.ReceiveTimeout = 15000;
                    var reader = new StreamReader(connection.GetStream());
                    ack = reader.ReadLine();
                    var lines = new List<string>();
                    for (string line; lines.Count < count && (line = reader.ReadLine()) != null;)
                        lines.Add(line);
                    return lines;
                }
            }
            finally
            {
                executor.stopMonitor(true);
                thread.Join(10000);
                ndc.Stop();
                try { Directory.Delete(config.getCmonWorkPath(), true); } catch (IOException) { }
            }
        }

        private sealed class WorkConfig : CmonConfig
        {
            private readonly string path;
            public WorkConfig(string path) { this.path = path; }
            public override string getCmonWorkPath() { return path; }
        }

        // The SQL Server stand-in (stubs/TdsStub) run as the README runs it, on a free loopback port; killed on Dispose.
        private sealed class SqlServerStandIn : IDisposable
        {
            private readonly Process process;
            private readonly int port = ListenClient.FreePort();

            public SqlServerStandIn(string options)
            {
                process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TdsStub.exe") + "\" --port " + port
                    + " --name SQLSTUB --login monitor:S3cret! " + options) { UseShellExecute = false, RedirectStandardOutput = true });
                Task<string> started = process.StandardOutput.ReadLineAsync();
                if (!started.Wait(15000) || started.Result == null)
                {
                    Dispose();
                    throw new InvalidOperationException("TdsStub did not start");
                }
            }

            public string Args(string statsType)
            {
                return "-h 127.0.0.1 -p " + port + " -U monitor -P S3cret! -t " + statsType;
            }

            public void Dispose()
            {
                try { process.Kill(); process.WaitForExit(5000); } catch (Exception) { }
            }
        }
    }
}
