using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CyreRa.common;
using CyreRa.mongodb;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyreRa.Tests
{
    // The MongoDB stand-in (stubs/MongoStub) on a port of its own, user admin/secret, holding
    // shop.orders (3 documents), shop.users (1) and blog.posts (2), put there through MongoDB.Driver.
    public sealed class MongoStubServer : IDisposable
    {
        public readonly int Port = ListenClient.FreePort();
        private readonly Process process;
        private readonly MongoClient client;

        public MongoStubServer()
        {
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MongoStub.exe") + " " + Port + " admin:secret")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Task<string> started = process.StandardOutput.ReadLineAsync();
            if (!started.Wait(30000) || started.Result == null || !started.Result.StartsWith("MongoStub listening"))
                throw new Exception("the MongoDB stand-in did not start on port " + Port);
            client = new MongoClient("mongodb://127.0.0.1:" + Port);
            Insert("shop", "orders", 3);
            Insert("shop", "users", 1);
            Insert("blog", "posts", 2);
        }

        public void Insert(string db, string collection, int count)
        {
            client.GetDatabase(db).GetCollection<BsonDocument>(collection).InsertMany(Enumerable.Range(1, count).Select(i => new BsonDocument("n", i)));
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(10000); } catch (InvalidOperationException) { }
        }
    }

    public class MongoDBMonitorTests : IClassFixture<MongoStubServer>
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "MongoDBMonitorTests");
        private static readonly string shippedConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys", "MongoDBConfiguration.json");
        private readonly MongoStubServer mongo;

        public MongoDBMonitorTests(MongoStubServer mongo)
        {
            this.mongo = mongo;
        }

        [Fact]
        public void OneShotInAListenModeSessionGivesALinePerCollection()
        {
            int port = ListenClient.FreePort();
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                home.Start();
                using (var ns = new ListenClient(port, Server.STR_START_SESSION + ":MON_ID=1;"))
                {
                    Assert.Equal("SESSION_STARTED", ns.ReadLine());
                    ns.Send(TalvaRen.MONGODB + ":-h 127.0.0.1 -p " + mongo.Port + " -a admin -S CollStats -Y " + ShippedConfig("CollStats"));
                    var lines = new List<string>();
                    for (string line = ns.ReadLine(); line != null && line + "\n" != TalvaRen.CMD_EXECUTED_SUCCESSFULY; line = ns.ReadLine())
                        lines.Add(line);
                    // documents, data size, average size, storage size, indexes, index size
                    Assert.Equal(new[] { "blog>posts|2", "shop>orders|3", "shop>users|1" }, lines.Select(l => l.Split(' ')[0]));
                }
            }
        }

        [Fact]
        public void LpsMonitorSendsServerStatusToTheControllerAtEveryPoll()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cyrera-" + Guid.NewGuid().ToString("N"));
            string testRun = "16" + Math.Abs(Guid.NewGuid().GetHashCode() % 100000);
            var controller = new TcpListener(IPAddress.Loopback, 0);
            controller.Start();
            MonitorExecutor executor = null;
            var own = new MongoStubServer();
            try
            {
                // the monitor's HOME: cmon.env naming the controller, the test run running; the stats types'
                // configuration in the HOME of this process, where the monitor looks when it is given none
                Directory.CreateDirectory(Path.Combine(dir, "sys"));
                Directory.CreateDirectory(Path.Combine(dir, "logs", "running_tests"));
                File.WriteAllText(Path.Combine(dir, "sys", "cmon.env"), "CONTROLLER=127.0.0.1:" + ((IPEndPoint)controller.LocalEndpoint).Port + "\nNDC_COMM_PROTOCOL=TCP\n");
                File.WriteAllText(Path.Combine(dir, "logs", "running_tests", testRun), "");
                Directory.CreateDirectory(cmonConfig.getCmonWorkPath() + "sys");
                File.Copy(shippedConfigFile, cmonConfig.getCmonWorkPath() + "sys" + Path.DirectorySeparatorChar + "MongoDBConfiguration.json", true);

                // as the test-run controller starts a monitor of the controller's configuration message
                var config = new HomeConfig(dir);
                config.addConfigParam("logsRetentionPeriod", "3");
                var utils = new CmonUtils(config, "MongoDBMonitorTests");
                var helper = new ServerAgentHelper(config, utils);
                helper.updateAgentKeywords(new Dictionary<string, ServerAgent>());
                NDCServerInfo ndc = helper.getControllerAddressMap().Values.Single();
                var monParameters = new MonParameters(1, utils, config);
                monParameters.parseMonParams(Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=7;MON_FREQUENCY=1000;MON_PGM_NAME="
                    + TalvaRen.CM_GENERIC_MONGODB_MONITOR + ";MON_PGM_ARGS=" + TalvaRen.CM_GENERIC_MONGODB_MONITOR + " -h 127.0.0.1 -p " + own.Port + " -a admin -S ServerStatus;");
                executor = new MonitorExecutor(monParameters, config, utils, null, new TestRunMgr(config, 600), ndc,
                    new HashSet<MonParameters> { monParameters }, new TestRunObserver(ndc, helper), helper);
                new Thread(executor.run) { IsBackground = true }.Start();

                Assert.True(controller.Server.Poll(30000000, SelectMode.SelectRead));
                using (TcpClient data = controller.AcceptTcpClient())
                {
                    data.ReceiveTimeout = 15000;
                    var reader = new StreamReader(data.GetStream());
                    Assert.StartsWith("cmon_post_lps_rep:TR=" + testRun + ";MonitorId=7;", reader.ReadLine());
                    // uptime, current and created connections, inserts, queries, updates, deletes, get mores, commands
                    long[] first = ServerStatus(reader.ReadLine());
                    own.Insert("shop", "orders", 5);
                    long[] previous = first, last = first;
                    for (int i = 0; i < 5 && last[3] < first[3] + 5; i++)
                    {
                        last = ServerStatus(reader.ReadLine());
                        Assert.True(last[8] > previous[8], "commands served rise with each poll");
                        previous = last;
                    }
                    Assert.Equal(first[3] + 5, last[3]);
                }
            }
            finally
            {
                if (executor != null) executor.stopMonitor(true);
                controller.Stop();
                own.Dispose();
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        [Theory]
        // per database: collections, objects ...
        [InlineData("DBStats", "", "blog|1 2", "shop|2 4")]
        // per collection of the databases asked for: documents ...
        [InlineData("CollStats", "-d shop", "shop>orders|3", "shop>users|1")]
        public void StatsOfEachDatabaseOrCollectionHaveTheirOwnVector(string statsType, string options, params string[] expected)
        {
            string[] lines = GetDataOnce("-h 127.0.0.1 -p " + mongo.Port + " -a admin " + options + " -S " + statsType + " -Y " + ShippedConfig(statsType)).TrimEnd('\n').Split('\n');
            Assert.Equal(expected.Length, lines.Length);
            for (int i = 0; i < lines.Length; i++)
                Assert.StartsWith(expected[i] + " ", lines[i]);
        }

        [Theory]
        // the stand-in is 7.0.0 (700): the query of the range that holds it runs; its process is mapped
        [InlineData(600, "7.0.0|1 \n")]
        [InlineData(800, "7.0.0|NaN \n")]
        public void QueryOfTheServersVersionRunsAndItsMetricsAreMapped(int serverStatusFrom, string expected)
        {
            string config = "{'Type':'run_command','DataSep':' ','VecIdx':['1'],'Queries':[{'Query':["
                + "{'ExcOnce':true,'Fltr':[{'serverStatus':1}]},"
                + "{'Min':0,'Max':" + (serverStatusFrom - 1) + ",'EveryTime':true,'Fltr':[{'buildInfo':1}]},"
                + "{'Min':" + serverStatusFrom + ",'EveryTime':true,'Fltr':[{'serverStatus':1}]}],"
                + "'Metrics':[{'DId':1,'Key':'version','Desc':'Version','PubMetrc':false},{'DId':2,'Key':'process','Desc':'Process','Mapping':{'mongos':'2','mongod':'1'}}]}]}";
            Assert.Equal(expected, GetDataOnce("-h 127.0.0.1 -p " + mongo.Port + " -a admin -S Process -Y " + Uri.EscapeDataString(config.Replace('\'', '"'))));
        }

        [Fact]
        public void ServerNameStatsTypeJoinsTheServersResultsAndNaNForOneItCannotLogInto()
        {
            string[] servers = GetDataOnce("-h 127.0.0.1,127.0.0.1 -p " + mongo.Port + "," + mongo.Port + " -U admin,admin -P secret,wrong -a admin,admin -y ,"
                + " -S ServerName -Y " + ShippedConfig("ServerStatus")).Split(',');
            Assert.Equal(2, servers.Length);
            Assert.Equal(9, servers[0].Trim().Split(' ').Select(long.Parse).Count());
            Assert.Equal("NaN NaN\n", servers[1]);
            // without a configuration no server can be read
            Assert.Equal("NaN NaN\n", GetDataOnce("-h 127.0.0.1 -p " + mongo.Port + " -U admin -P secret -a admin -S ServerName"));
        }

        // the stats type's part of the shipped sys/MongoDBConfiguration.json, as -Y takes it
        private static string ShippedConfig(string statsType)
        {
            return Uri.EscapeDataString(JObject.Parse(File.ReadAllText(shippedConfigFile))[statsType].ToString(Formatting.None));
        }

        // the mongodb: one-shot of a listen-mode session
        private static string GetDataOnce(string args)
        {
            var monParameters = new MonParameters(1, cmonUtils, cmonConfig);
            monParameters.parseMonParams(Server.STR_START_SESSION + ":MON_ID=1;");
            return new MongoDBMonitor(monParameters, cmonUtils).getDataOnce(args);
        }

        private static long[] ServerStatus(string line)
        {
            Assert.Matches("^[0-9]+:[^|]+_[0-9]+\\|", line);
            return line.Substring(line.IndexOf('|') + 1).Trim().Split(' ').Select(long.Parse).ToArray();
        }

        private sealed class HomeConfig : CmonConfig
        {
            private readonly string home;
            public HomeConfig(string home) { this.home = home + Path.DirectorySeparatorChar; }
            public override string getCmonWorkPath() { return home; }
        }
    }
}
