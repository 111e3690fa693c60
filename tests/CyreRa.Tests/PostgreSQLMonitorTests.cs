using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CyreRa.Tests
{
    // The PostgreSQL stats monitor (cm_postgreSQL_db_stats, init_monitor in listen mode) and the access-log
    // monitor (cm_postgres_accesslog, a product monitor of an outbound test run) against the local PostgreSQL.
    public class PostgreSQLMonitorTests : IClassFixture<ListenAgent>
    {
        private readonly ListenAgent agent;

        public PostgreSQLMonitorTests(ListenAgent agent)
        {
            this.agent = agent;
        }

        private static string initMonitor(string testRun, string args)
        {
            return Server.STR_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=5;MON_FREQUENCY=500;MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS=/nologo " + args;
        }

        private static long field(string line, int index)
        {
            return long.Parse(line.Substring(line.IndexOf('|') + 1).Split(' ')[index]);
        }

        // -S keeps the two databases of the test (the cluster is shared)
        [Fact]
        public void StatsMonitorSendsALinePerDatabaseWhoseNumbersMoveAndDeletesADroppedOne()
        {
            string dbA = TestDatabases.CreatePg("i12sa"), dbB = TestDatabases.CreatePg("i12sb");
            try
            {
                using (var client = new ListenClient(agent.Port, initMonitor("1201", TalvaRen.PostgreSQLMonitor
                    + " -h 127.0.0.1 -p 5432 -U postgres -P postgres -s DatabaseStats -S " + dbA + "," + dbB + " -i 500")))
                {
                    string lineA = ListenAgent.ReadUntil(client, l => Regex.IsMatch(l, "^\\d+:" + dbA + "\\|"));
                    string lineB = ListenAgent.ReadUntil(client, l => Regex.IsMatch(l, "^\\d+:" + dbB + "\\|"));
                    Assert.NotNull(lineA);
                    Assert.NotNull(lineB);
                    Assert.Equal(11, lineA.Substring(lineA.IndexOf('|') + 1).Trim().Split(' ').Length);

                    long commits = field(lineA, 1);
                    for (int i = 0; i < 5; i++) TestDatabases.Pg(dbA, "SELECT 1");
                    Assert.NotNull(ListenAgent.ReadUntil(client, l => l.StartsWith(lineA.Substring(0, lineA.IndexOf('|') + 1)) && field(l, 1) >= commits + 5));

                    TestDatabases.DropPg(dbB);
                    string delete = ListenAgent.ReadUntil(client, l => l.Contains("DELETE_VECTOR"));
                    Assert.Equal("DELETE_VECTOR|" + lineB.Substring(0, lineB.IndexOf('|')) + " ", delete);
                }
            }
            finally
            {
                TestDatabases.DropPg(dbA);
                TestDatabases.DropPg(dbB);
            }
        }

        [Fact]
        public void StatsMonitorWithAWrongPasswordEndsAndStopsQuerying()
        {
            using (var client = new ListenClient(agent.Port, initMonitor("1202", TalvaRen.PostgreSQLMonitor
                + " -h 127.0.0.1 -p 5432 -U postgres -P wrong -s DatabaseStats -i 200")))
            {
                Assert.Null(client.ReadLine(15000));
            }
            Thread.Sleep(1000);
            int connects = agent.CountInTestRunLog("1202", "Going to connect");
            Thread.Sleep(1500);
            Assert.Equal(connects, agent.CountInTestRunLog("1202", "Going to connect"));
        }

        [Fact]
        public void AccessLogMonitorSendsALinePerStatementRunWithPsql()
        {
            string db = TestDatabases.CreatePg("i12l");
            try
            {
                TestDatabases.Pg("postgres", "ALTER DATABASE " + db + " SET log_min_duration_statement = 0");
                using (var run = new LpsMonitorRun("1203", "31", TalvaRen.CM_POSTRESS_ACCESSLOG + " -l /var/log/postgresql -f postgresql-*-main.log -i 1"))
                {
                    Assert.StartsWith("cmon_post_lps_rep:TR=1203;MonitorId=31;", run.ReadLine());
                    // the monitor tails from the end of the log: statements count once it has seen the first one
                    string first = null;
                    for (int i = 0; i < 20 && first == null; i++)
                    {
                        TestDatabases.Psql(db, "select 0 as " + db);
                        first = run.ReadUntil(l => l.EndsWith("+as+" + db), 1000);
                    }
                    Assert.NotNull(first);
                    for (int i = 1; i <= 3; i++) TestDatabases.Psql(db, "select " + i + " as " + db + "_n");
                    for (int i = 1; i <= 3; i++)
                    {
                        string line = run.ReadUntil(l => l.EndsWith("+as+" + db + "_n"));
                        Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\\.\\d+ \\S+,\\d+,\\d+\\.\\d+,select\\+" + i + "\\+as\\+" + db + "_n$", line);
                    }
                    Assert.Null(run.ReadUntil(l => l.Contains(db), 1500));
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }

        // Records of the log file are cut into fields by the patterns of sys/PostgreSQLAccessLogConfiguration.json
        // (continuation lines joined, records without a statement skipped); the monitor follows the newest file of the
        // name pattern and a file truncated in place (logrotate copytruncate).
        [Fact]
        public void AccessLogCutsFieldsByPatternAndFollowsRotation()
        {
            string dir = Path.Combine(Path.GetTempPath(), "i12log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string first = Path.Combine(dir, "pg-1.log"), second = Path.Combine(dir, "pg-2.log");
            Func<string, string> record = text => "2026-01-02 03:04:05.678 UTC [42] u@d LOG:  duration: 1.500 ms  statement: " + text + "\n";
            File.WriteAllText(first, record("before"));
            try
            {
                using (var run = new LpsMonitorRun("1204", "32", TalvaRen.CM_POSTRESS_ACCESSLOG + " -l " + dir + " -f pg-*.log -i 1 -r 1"))
                {
                    Assert.NotNull(run.ReadLine());
                    string seen = null;
                    for (int i = 0; i < 20 && seen == null; i++)
                    {
                        File.AppendAllText(first, record("ready"));
                        seen = run.ReadUntil(l => l.EndsWith(",ready"), 1000);
                    }
                    Assert.Equal("2026-01-02 03:04:05.678 UTC,42,1.500,ready", seen);

                    File.AppendAllText(first, "2026-01-02 03:04:06.000 UTC [43] LOG:  checkpoint starting: time\n" + record("select 1").TrimEnd('\n') + "\n\t+ 2\n");
                    Assert.Equal("2026-01-02 03:04:05.678 UTC,42,1.500,select+1+%2b+2", run.ReadUntil(l => !l.EndsWith(",ready")));

                    File.AppendAllText(first, record("last of first"));
                    File.WriteAllText(second, record("first of second"));
                    File.SetLastWriteTimeUtc(second, DateTime.UtcNow.AddMinutes(1));
                    Assert.Equal("2026-01-02 03:04:05.678 UTC,42,1.500,last+of+first", run.ReadUntil(l => !l.EndsWith(",ready")));
                    Assert.EndsWith(",first+of+second", run.ReadLine());

                    File.WriteAllText(second, record("cut"));
                    Assert.EndsWith(",cut", run.ReadLine());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
