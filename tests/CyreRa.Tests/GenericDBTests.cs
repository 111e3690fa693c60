using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CyreRa.Tests
{
    // The generic DB monitor (cm_generic_db_monitor, init_monitor in listen mode) against the local PostgreSQL
    // and MariaDB.
    public class GenericDBTests : IClassFixture<ListenAgent>
    {
        private readonly ListenAgent agent;

        public GenericDBTests(ListenAgent agent)
        {
            this.agent = agent;
        }

        private ListenClient start(string testRun, string args)
        {
            return new ListenClient(agent.Port, Server.STR_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=6;MON_FREQUENCY=1000;MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS=/nologo "
                + TalvaRen.CM_GENERIC_DB_MONITOR + " " + args);
        }

        // A dynamic monitor: a row is a vector, its columns mapped to graphs (multiply / divide); removed rows are sent
        // as NaN, all in the same sample, then deleted (-s 1). -i is the interval in seconds.
        [Fact]
        public void DynamicMonitorAgainstPostgreSQLMapsColumnsAndDeletesRemovedRows()
        {
            string db = TestDatabases.CreatePg("i12g");
            try
            {
                TestDatabases.Pg(db, "CREATE TABLE t (name text, n int); INSERT INTO t VALUES ('a', 5), ('b', 7), ('c', 1)");
                using (var client = start("1401", "-c org.postgresql.Driver --url jdbc:postgresql://127.0.0.1:5432/" + db + " -h 127.0.0.1 --port 5432 -a " + db
                    + " -U postgres -P postgres -T dynamic -I 1 -m c:2,i:1,m:3|c:3,i:2,d:2 -q 'SELECT name, n, n FROM t ORDER BY name' -i 1 -s 1"))
                {
                    Assert.Equal("0:a|15 2.5", client.ReadLine(8000));
                    Assert.Equal("1:b|21 3.5", client.ReadLine());
                    Assert.Equal("2:c|3 0.5", client.ReadLine());
                    TestDatabases.Pg(db, "UPDATE t SET n = 9 WHERE name = 'a'; DELETE FROM t WHERE name <> 'a'");
                    Assert.NotNull(ListenAgent.ReadUntil(client, l => l == "0|27 4.5"));
                    string[] nan = { ListenAgent.ReadUntil(client, l => l.Contains("|NaN")), client.ReadLine() };
                    Assert.Equal(new[] { "1:b|NaN NaN", "2:c|NaN NaN" }, nan.OrderBy(l => l));
                    string[] deleted = ListenAgent.ReadUntil(client, l => !l.StartsWith("0|")).Split('|');
                    Assert.Equal("DELETE_VECTOR", deleted[0]);
                    Assert.Equal(new[] { "1:b", "2:c" }, deleted[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(v => v));
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }

        // -N: the vectors of the negative filter are not sent.
        [Fact]
        public void NegativeFilterDropsItsVectors()
        {
            string db = TestDatabases.CreatePg("i12n");
            try
            {
                TestDatabases.Pg(db, "CREATE TABLE t (name text, n int); INSERT INTO t VALUES ('a', 5), ('b', 7)");
                using (var client = start("1406", "-c org.postgresql.Driver --url jdbc:postgresql://127.0.0.1:5432/" + db + " -h 127.0.0.1 --port 5432 -a " + db
                    + " -U postgres -P postgres -T dynamic -I 1 -N b -q 'SELECT name, n FROM t ORDER BY name' -i 1"))
                {
                    Assert.Equal("0:a|5", client.ReadLine(8000));
                    Assert.Equal("0|5", client.ReadLine());
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }

        // PREV_TIMESTAMP and CURR_TIMESTAMP (the sample window, in ms) both become parameters of the query.
        [Fact]
        public void QueryWithPreviousAndCurrentTimestamp()
        {
            string db = TestDatabases.CreatePg("i12p");
            try
            {
                TestDatabases.Pg(db, "CREATE TABLE t (a int); INSERT INTO t VALUES (1), (2), (3)");
                using (var client = start("1407", "-c org.postgresql.Driver --url jdbc:postgresql://127.0.0.1:5432/" + db + " -h 127.0.0.1 --port 5432 -a " + db
                    + " -U postgres -P postgres -q 'SELECT COUNT(*) FROM t WHERE PREV_TIMESTAMP < CURR_TIMESTAMP' -i 1"))
                {
                    Assert.Equal("3", client.ReadLine(8000));
                }
            }
            finally
            {
                TestDatabases.DropPg(db);
            }
        }

        // The URL picks the driver: jdbc:mysql reaches MariaDB (a query without mapping sends every column); a URL of
        // no known driver gives the retry events until the retry count (-r), then the monitor ends.
        [Fact]
        public void UrlChoosesTheDriver()
        {
            string db = TestDatabases.NewName("i12m");
            TestDatabases.My("CREATE DATABASE " + db);
            try
            {
                TestDatabases.My("CREATE TABLE " + db + ".t (a int); INSERT INTO " + db + ".t VALUES (1), (2), (3)");
                using (var client = start("1402", "-c org.mariadb.jdbc.Driver --url jdbc:mysql://127.0.0.1:3306/" + db + " -h 127.0.0.1 --port 3306 -a " + db
                    + " -U cyrera -P cyrera -q 'SELECT COUNT(*), SUM(a) FROM t' -i 1"))
                {
                    Assert.Equal("3 6", client.ReadLine(8000));
                }
            }
            finally
            {
                TestDatabases.My("DROP DATABASE " + db);
            }

            using (var client = start("1403", "-c org.postgresql.Driver --url jdbc:oracle:thin:@127.0.0.1:1521 -h 127.0.0.1 --port 5432 -a postgres -U postgres -P postgres -q 'SELECT 1' -i 1 -r 2"))
            {
                Assert.Equal("Event:1.0:Critical|Connection is not establised for Server url (jdbc:oracle:thin:@127.0.0.1:1521) so monitor going to retry. Current Retry Count = 0, Max retry = 2", client.ReadLine());
                Assert.EndsWith("Current Retry Count = 1, Max retry = 2", client.ReadLine());
                Assert.Equal("Event:1.0:Critical|Current retry (2) exceed maximum retry limit = 2. So closing monitor.", client.ReadLine());
                Assert.Null(client.ReadLine());
            }
            // and it stops trying
            Thread.Sleep(2000);
            int connects = agent.CountInTestRunLog("1403", "Going to connect");
            Thread.Sleep(2500);
            Assert.Equal(connects, agent.CountInTestRunLog("1403", "Going to connect"));
        }

        // The configuration file (-f) must name the query, and its graph indexes must start at 1: else the error
        // event, the usage event, and the monitor ends.
        [Fact]
        public void ConfigurationFileChecks()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "{ \"driver-class\": \"org.postgresql.Driver\", \"url\": \"jdbc:postgresql://127.0.0.1:5432/postgres\" }");
                using (var client = start("1404", "-f " + file + " -h 127.0.0.1 --port 5432 -a postgres -U postgres -P postgres"))
                {
                    Assert.Equal("Event:1.0:Critical|Database query is not defined in configuration file - " + file, client.ReadLine());
                    Assert.StartsWith("Event:1.0:Critical|Usage - ", client.ReadLine());
                    Assert.Null(client.ReadLine());
                }

                File.WriteAllText(file, "{ \"driver-class\": \"org.postgresql.Driver\", \"url\": \"jdbc:postgresql://127.0.0.1:5432/postgres\", \"query\": \"SELECT 1\","
                    + " \"metric-mapping\": [ { \"column-index\": 1, \"graph-index\": 2 } ] }");
                using (var client = start("1405", "-f " + file + " -h 127.0.0.1 --port 5432 -a postgres -U postgres -P postgres"))
                {
                    Assert.Equal("Event:1.0:Critical|Mapping poperty list must have graph indexes in order starts like (1,2,3...n) ", client.ReadLine());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
