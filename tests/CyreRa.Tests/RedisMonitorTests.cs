using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using CyreRa.Redis;
using Xunit;

namespace CyreRa.Tests
{
    // The Debian redis-server on a free loopback port, in the foreground, nothing saved; Stop / Start keep the port.
    public sealed class RedisServer : IDisposable
    {
        public readonly int Port = ListenClient.FreePort();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "redis-" + Guid.NewGuid().ToString("N"));
        private Process process;

        public RedisServer()
        {
            Directory.CreateDirectory(dir);
            Start();
        }

        public void Start()
        {
            process = Process.Start(new ProcessStartInfo("redis-server", "--port " + Port + " --bind 127.0.0.1 --save '' --appendonly no --daemonize no"
                + " --slowlog-log-slower-than 0 --dir " + dir) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadToEndAsync();
            for (int waited = 0; ; waited += 100)
            {
                try { using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, Port); break; }
                catch (SocketException) when (waited < 10000 && !process.HasExited) { Thread.Sleep(100); }
            }
        }

        public void Stop()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }

        // redis-cli's answer to one command
        public string Cli(string args)
        {
            var cli = Process.Start(new ProcessStartInfo("redis-cli", "-p " + Port + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = cli.StandardOutput.ReadToEnd();
            cli.WaitForExit();
            return output.Trim();
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }

    public class RedisMonitorTests
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "RedisMonitorTests");

        [Fact]
        public void DatabaseStatsThroughListenModeFollowRedisDownAndUp()
        {
            int port = ListenClient.FreePort();
            using (var own = new RedisServer())
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                for (int i = 0; i < 3; i++) own.Cli("-n 0 set k" + i + " v");
                for (int i = 0; i < 5; i++) own.Cli("-n 3 set k" + i + " v EX 1000");
                home.Start();
                using (var ns = new ListenClient(port, Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=1501;MON_ID=1;MON_FREQUENCY=1000;"
                    + "MON_PGM_NAME=GartaRixCScript /nologo cm_redis_stats -h 127.0.0.1 -p " + own.Port + " -s database -i 1000 -V;"))
                {
                    // keys expires avg_ttl dbsize, per database
                    string first = ns.ReadLine();
                    Assert.True(first != null, home.ReadLog());
                    Assert.Equal("0:db0|3 0 0 3", first);
                    Assert.Matches(@"^1:db3\|5 5 \d+(\.\d+)? 5$", ns.ReadLine());

                    own.Stop();
                    Assert.Contains("Major|Current Retry count = 1. Maximum limit = 60", ReadUntil(ns, l => l.StartsWith("Event:")));

                    own.Start();
                    own.Cli("-n 0 set again v");
                    Assert.Equal("0|1 0 0 1", ReadUntil(ns, l => l.StartsWith("0|")));
                }
                Assert.True(home.Stop(), "the agent did not stop after a Redis monitor ran");
            }
        }

        [Theory]
        [InlineData("performance", false, "total_commands_processed=1000,total_connections_received=10,total_net_input_bytes=10240,total_net_output_bytes=102400,"
            + "sync_full=1,sync_partial_ok=2,sync_partial_err=0,latest_fork_usec=300,migrate_cached_sockets=0,slowLogQuiers=0,TotalSlowLogQueryTime=0",
            "total_commands_processed=1500,total_connections_received=12,total_net_input_bytes=30720,total_net_output_bytes=204800,"
            + "sync_full=1,sync_partial_ok=2,sync_partial_err=0,latest_fork_usec=300,migrate_cached_sockets=0,slowLogQuiers=5,TotalSlowLogQueryTime=50",
            "50 12 1500 2 10 1 2 0 300 0 5 1 10")]
        [InlineData("system", false, "used_memory=1048576,mem_fragmentation_ratio=1.5,used_cpu_user=1.0,used_cpu_sys=0.5,used_memory_rss=2097152,used_memory_peak=3145728,"
            + "used_memory_lua=32768,uptime_in_seconds=100,uptime_in_days=0,used_cpu_sys_children=0,used_cpu_user_children=0",
            "used_memory=1048576,mem_fragmentation_ratio=1.5,used_cpu_user=1.25,used_cpu_sys=0.75,used_memory_rss=2097152,used_memory_peak=3145728,"
            + "used_memory_lua=32768,uptime_in_seconds=110,uptime_in_days=0,used_cpu_sys_children=0,used_cpu_user_children=0.5",
            "1 1.5 0.25 0.25 0 2 3 0.031 110 0 0 0.5")]
        [InlineData("activity", true, "evicted_keys=0,expired_keys=10,connected_clients=5,connected_slaves=1,blocked_clients=0,keys=100,role=master",
            "evicted_keys=20,expired_keys=30,connected_clients=6,connected_slaves=1,blocked_clients=0,keys=100,role=master",
            "2 6 2 1 0 0 0 20 50 1 75")]
        [InlineData("cache", true, "keyspace_hits=100,keyspace_misses=50,keys=20,rejected_connections=1,expires=4,total_connections_received=10,rdb_last_bgsave_time_sec=-1",
            "keyspace_hits=400,keyspace_misses=150,keys=25,rejected_connections=3,expires=5,total_connections_received=18,rdb_last_bgsave_time_sec=0",
            "10 30 25 75 3 5 25 20 0")]
        [InlineData("replication", false, "master_repl_offset=1000,slave_offset|127.0.0.1_6380=900", "master_repl_offset=2000,slave_offset|127.0.0.1_6380=1500",
            "0|0 45.455")]
        public void RatesComeFromTwoSamples(string statsType, bool isVersion, string sample1, string sample2, string expected)
        {
            // interval 10 s, 4 slaves expected (activity), slow log captured (performance)
            RedisDataReader reader = Reader(statsType, isVersion, new RedisProperty());
            Assert.True(reader.captureMetrics(Map(sample1)));
            reader.printResult(">", "");
            Assert.True(reader.captureMetrics(Map(sample2)));
            Assert.Equal(new[] { expected + "\n" }, reader.printResult(">", ""));
        }

        [Fact]
        public void DatabasesAreVectorsWithTheirOwnSizeAndGoneOnesAreDeleted()
        {
            var property = new RedisProperty();
            RedisDataReader reader = Reader(RedisDBMonitor.REDIS_DB_STATS, true, property);
            property.setDbSize("db0", 3);
            property.setDbSize("db3", 5);
            reader.captureMetrics(Map("db0|keys=3,db0|expires=0,db0|avg_ttl=0,db3|keys=5,db3|expires=5,db3|avg_ttl=20000"));
            Assert.Equal(new[] { "0:redis1>db0|3 0 0 3\n", "1:redis1>db3|5 5 2 5\n" }, reader.printResult(">", "redis1"));
            property.setDbSize("db5", 1);
            reader.captureMetrics(Map("db0|keys=3,db0|expires=0,db0|avg_ttl=0,db5|keys=1,db5|expires=0,db5|avg_ttl=0"));
            Assert.Equal(new[] { "0|3 0 0 3\n", "2:redis1>db5|1 0 0 1\n", "DELETE_VECTOR|1:redis1>db3 \n" }, reader.printResult(">", "redis1"));
        }

        [Theory]
        [InlineData("-h 127.0.0.1 -p 6379 -P secret -s cache -i 5000 -l -V -T 2 -X NOPREFIX -r 3 -D 1", true)]
        [InlineData("-h 127.0.0.1 -p 6379 -i 5000", false)]
        [InlineData("-s memory", false)]
        [InlineData("-s cache -i 0", false)]
        public void OptionChecks(string args, bool valid)
        {
            var monitor = new RedisDBMonitor(new WindowMonArgs(args, "1", true), new MonParameters(0, cmonUtils, cmonConfig), cmonUtils, null);
            Assert.Equal(valid, monitor.parseOption(CmonUtils.getCommandTokensList(args)));
        }

        private static RedisDataReader Reader(string statsType, bool isVersion, RedisProperty property)
        {
            property.setStatsType(statsType);
            return new RedisDataReader(new CmonLogger("RedisMonitorTests", "RedisMonitorTests"), statsType, 10000, new Dictionary<string, int>(), 4, cmonUtils,
                !statsType.Equals(RedisDBMonitor.REDIS_PERFORMANCE_STATS), null, isVersion, property, 0);
        }

        private static Dictionary<string, string> Map(string pairs)
        {
            return pairs.Split(',').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        }

        private static string ReadUntil(ListenClient ns, Func<string, bool> wanted)
        {
            for (int i = 0; i < 10; i++)
            {
                string line = ns.ReadLine();
                if (line == null || wanted(line)) return line;
            }
            return null;
        }
    }
}
