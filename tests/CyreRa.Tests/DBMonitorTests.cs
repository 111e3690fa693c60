using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace CyreRa.Tests
{
    // The DB monitor, as a product monitor of an outbound test run (cm_db_monitor_stats) and as the db:
    // one-shot of a listen-mode session, against the local PostgreSQL and MariaDB.
    public class DBMonitorTests : IClassFixture<ListenAgent>
    {
        private readonly ListenAgent agent;

        public DBMonitorTests(ListenAgent agent)
        {
            this.agent = agent;
        }

        private static long field(string line, int index)
        {
            return long.Parse(line.Substring(line.IndexOf('|') + 1).Split(' ')[index]);
        }

        [Fact]
        public void LpsMonitorSendsLinesWhoseNumbersMoveForPostgreSQLAndMariaDB()
        {
            string db = TestDatabases.CreatePg("i12d");
            try
            {
                using (var run = new LpsMonitorRun("1301", "41", TalvaRen.CM_DB_MONITOR_STATS + " -m postgres -s db_stats -h 127.0.0.1 -p 5432 -U postgres -P postgres -d " + db + " -i 1"))
                {
                    Assert.StartsWith("cmon_post_lps_rep:TR=1301;MonitorId=41;", run.ReadLine());
                    string line = run.ReadUntil(l => Regex.IsMatch(l, "^\\d+:" + db + "\\|"));
                    Assert.Equal(11, line.Substring(line.IndexOf('|') + 1).Trim().Split(' ').Length);
                    for (int i = 0; i < 5; i++) TestDatabases.Pg(db, "SELECT 1");
                    Assert.NotNull(run.ReadUntil(l => l.StartsWith(line.Substring(0, line.IndexOf('|') + 1)) && field(l, 1) >= field(line, 1) + 5));
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }

            using (var run = new LpsMonitorRun("1302", "42", TalvaRen.CM_DB_MONITOR_STATS + " -m mysql -s global_status -h 127.0.0.1 -p 3306 -U cyrera -P cyrera -i 1"))
            {
                Assert.NotNull(run.ReadLine());
                string line = run.ReadUntil(l => l.StartsWith("0:127.0.0.1|"));
                Assert.Equal(10, line.Substring(line.IndexOf('|') + 1).Trim().Split(' ').Length);
                for (int i = 0; i < 3; i++) TestDatabases.My("SELECT 1");
                Assert.NotNull(run.ReadUntil(l => l.StartsWith("0:127.0.0.1|") && field(l, 2) >= field(line, 2) + 3));
            }
        }

        // A server that cannot be reached: an event per retry, then the retry limit (-r) error and the monitor ends.
        [Fact]
        public void LpsMonitorOfAServerThatIsDownRetriesToItsLimit()
        {
            using (var run = new LpsMonitorRun("1304", "44", TalvaRen.CM_DB_MONITOR_STATS + " -m postgres -s db_stats -h 127.0.0.1 -p 1 -U postgres -P postgres -i 1 -r 2"))
            {
                Assert.NotNull(run.ReadLine());
                Assert.StartsWith("Event:1.0:Major|Current Retry count = 1. Maximum limit = 2 Error: ", run.ReadLine());
                Assert.StartsWith("status=ERROR;Code=ERR_RETRY_LIMIT_REACHED;msg=Current Retry count = 2. Maximum limit = 2 Error: ", run.ReadLine());
                Assert.Null(run.ReadLine(5000));
            }
        }

        [Fact]
        public void DbOneShotInASessionAnswersAndGivesBackItsConnection()
        {
            string db = TestDatabases.CreatePg("i12o");
            try
            {
                using (var client = new ListenClient(agent.Port, Server.STR_START_SESSION + ":MON_TEST_RUN=NA"))
                {
                    Assert.Equal("SESSION_STARTED", client.ReadLine());
                    for (int call = 0; call < 2; call++)
                    {
                        client.Send(TalvaRen.DB + ":" + TalvaRen.CM_DB_MONITOR_STATS + ":-m postgres -s db_stats -h 127.0.0.1 -p 5432 -U postgres -P postgres -d " + db);
                        var lines = new List<string>();
                        Assert.NotNull(ListenAgent.ReadUntil(client, l => { lines.Add(l); return l == TalvaRen.CMD_EXECUTED_SUCCESSFULY.Trim(); }));
                        Assert.Contains(lines, l => Regex.IsMatch(l, "^\\d+:" + db + "\\|\\d+( \\d+){10} ?$"));
                    }
                }
                // both calls used one server connection: the first one was given back
                Assert.Equal(1L, TestDatabases.Pg("postgres", "SELECT count(*) FROM pg_stat_activity WHERE datname = '" + db + "'"));
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }

        // A monitor configuration (-Y): the query of the server's version is picked, a GraphType diff metric is the
        // change since the previous sample (the alternate value first), a vanished row is sent once as NaN, then deleted (-C 1), and a
        // database of -d that fails is reported in an event while the others are read.
        [Fact]
        public void ConfigurationRules()
        {
            string db = TestDatabases.CreatePg("i12r"), missing = TestDatabases.NewName("i12x");
            string config = "{ \"CONNECTION_URL\": [ { \"0\": \"Host=${Server};Port=${Port};Database=${dbName}\", \"Driver\": \"Npgsql\" } ],"
                + " \"DataSeperator\": \" \", \"PrevMap\": true, \"VectorColumnID\": [1], \"Queries\": [ { \"Query\": { \"Version\": ["
                + " { \"min\": \"99\", \"max\": \"0\", \"Query\": \"SELECT 'newer', 0, 0\" },"
                + " { \"min\": \"9.2\", \"max\": \"98.9\", \"Query\": \"SELECT name, n, n FROM t\" } ] },"
                + " \"Metrics\": [ { \"ColumnID\": 1, \"DestinationID\": 1, \"PublishMetric\": false }, { \"ColumnID\": 2, \"DestinationID\": 2 },"
                + " { \"ColumnID\": 3, \"DestinationID\": 3, \"GraphType\": \"diff\", \"AlternateValue\": \"NaN\" } ] } ] }";
            try
            {
                TestDatabases.Pg(db, "CREATE TABLE t (name text, n int); INSERT INTO t VALUES ('a', 5), ('b', 7)");
                using (var run = new LpsMonitorRun("1303", "43", TalvaRen.CM_DB_MONITOR_STATS + " -m postgres -s custom -h 127.0.0.1 -p 5432 -U postgres -P postgres -d "
                    + db + "," + missing + " -i 1 -C 1 -Y " + Uri.EscapeDataString(Uri.EscapeDataString(config))))
                {
                    Assert.NotNull(run.ReadLine());
                    Assert.NotNull(run.ReadUntil(l => Regex.IsMatch(l, "^\\d+:a\\|5 NaN $")));
                    Assert.Matches("Event:1.0:Critical\\|Exception while getting data for following databases, Exception - .*" + missing, run.ReadUntil(l => l.StartsWith("Event:")));
                    Assert.NotNull(run.ReadUntil(l => Regex.IsMatch(l, "^\\d+:a\\|5 0 $")));
                    TestDatabases.Pg(db, "UPDATE t SET n = 12 WHERE name = 'a'; DELETE FROM t WHERE name = 'b'");
                    var lines = new List<string>();
                    string delete = run.ReadUntil(l => { lines.Add(l); return l.StartsWith("DELETE_VECTOR"); });
                    Assert.Matches("^DELETE_VECTOR\\|\\d+:b $", delete);
                    Assert.Contains(lines, l => Regex.IsMatch(l, "^\\d+:a\\|12 7 $"));
                    Assert.Single(lines, l => Regex.IsMatch(l, "^\\d+:b\\|"));
                    Assert.Null(run.ReadUntil(l => l.Contains("newer"), 1500));
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }
    }
}
