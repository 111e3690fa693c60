using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using javax.management;
using javax.management.remote;
using Xunit;

namespace CyreRa.Tests
{
    // A JVM with its MBeans served by Jolokia (stubs/JolokiaTarget, Java 17 + libjolokia-core-java) on a port of its own.
    public sealed class JolokiaJvm : IDisposable
    {
        public const long MaxHeap = 64L * 1024 * 1024;
        public readonly int Port = ListenClient.FreePort();
        private readonly Process java;

        public JolokiaJvm()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "JolokiaTarget", "JolokiaTarget.java")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            java = Process.Start(new ProcessStartInfo("java", "-XX:+UseG1GC -Xmx64m -cp /usr/share/java/jolokia-core.jar "
                + Path.Combine(dir, "stubs", "JolokiaTarget", "JolokiaTarget.java") + " " + Port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            Task<string> started = java.StandardOutput.ReadLineAsync();
            if (!started.Wait(60000) || started.Result == null || !started.Result.StartsWith("Jolokia target at"))
                throw new Exception("the Jolokia target did not start on port " + Port);
        }

        public MBeanServerConnection Connect()
        {
            JMXConnector c = JMXConnectorFactory.newJMXConnector(new JMXServiceURL(string.Format(monitor.GenericJmxMonitor.JMX_RMI, "127.0.0.1", Port)), new java.util.HashMap());
            c.connect();
            return c.getMBeanServerConnection();
        }

        public long Read(string mbean, string attribute)
        {
            return Convert.ToInt64(Connect().getAttribute(new ObjectName(mbean), attribute));
        }

        public void Dispose()
        {
            try { java.Kill(); java.WaitForExit(10000); } catch (InvalidOperationException) { }
        }
    }

    public class JmxMonitorTests : IClassFixture<JolokiaJvm>
    {
        private const string Young = "java.lang:name=G1 Young Generation,type=GarbageCollector";
        private readonly JolokiaJvm jvm;

        public JmxMonitorTests(JolokiaJvm jvm)
        {
            this.jvm = jvm;
        }

        [Fact]
        public void MonitorInListenModeSendsTheJvmsValuesAndEndsWithItsTarget()
        {
            string config = "<Monitor><monitorName>Jvm</monitorName><isEnabled>true</isEnabled><vector><defString>Jvm</defString><merge>false</merge></vector><mbeans>"
                + "<beans><objectNamePattern>java.lang:type=Memory</objectNamePattern><vectors><type>fixed</type><defString>Heap</defString></vectors>"
                + "<attribute><name>HeapMemoryUsage</name><type>1</type><index>1</index><path>used</path></attribute></beans>"
                + "<beans><objectNamePattern>java.lang:type=Threading</objectNamePattern><vectors><type>fixed</type><defString>Threads</defString></vectors>"
                + "<attribute><name>ThreadCount</name><type>1</type><index>2</index></attribute></beans>"
                + "<beans><objectNamePattern>java.lang:type=GarbageCollector,*</objectNamePattern><vectors><type>dynamic</type><separator>_</separator>"
                + "<property><name>name</name><depth>1</depth></property></vectors><attribute><name>CollectionCount</name><type>1</type><index>3</index></attribute>"
                + "<attribute><name>Valid</name><type>1</type><index>4</index></attribute></beans></mbeans></Monitor>";
            int port = ListenClient.FreePort();
            using (var target = new JolokiaJvm())
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                home.Start();
                using (var control = new ListenClient(port, Server.STR_START_TEST_RUN + ":MON_TEST_RUN=611;ProgressMsec=10000;"))
                {
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(home.Home, "logs", "running_tests", "611"))), home.ReadLog());
                    long gcBefore = target.Read(Young, "CollectionCount");
                    string start = Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=611;MON_ID=5;MON_PGM_NAME=java;MON_FREQUENCY=1000;MON_PGM_ARGS=/nologo "
                        + TalvaRen.CM_GENERIC_JMX_MONITOR + " -h 127.0.0.1 -p {0} -i 1 -X JVM -r 1;CONFIG=" + WebUtility.UrlEncode(config);
                    using (var mon = new ListenClient(port, string.Format(start, target.Port)))
                    {
                        // the first sample names each vector: <seq>:JVM><vector>|<values>
                        var sample = new Dictionary<string, string[]>();
                        for (int i = 0; i < 4; i++)
                        {
                            string line = mon.ReadLine();
                            Assert.NotNull(line);
                            string[] nameValues = line.Split('|');
                            sample[nameValues[0].Substring(nameValues[0].IndexOf(':') + 1)] = nameValues[1].Trim().Split(' ');
                        }
                        long gcAfter = target.Read(Young, "CollectionCount");
                        Assert.Equal(new[] { "JVM>G1 Old Generation", "JVM>G1 Young Generation", "JVM>Heap", "JVM>Threads" }, sample.Keys.OrderBy(k => k));
                        Assert.InRange(double.Parse(sample["JVM>Heap"][0], CultureInfo.InvariantCulture), 1, JolokiaJvm.MaxHeap);
                        Assert.InRange(int.Parse(sample["JVM>Threads"][1]), 1, 1000);
                        Assert.InRange(double.Parse(sample["JVM>G1 Young Generation"][2], CultureInfo.InvariantCulture), gcBefore, gcAfter);
                        Assert.Equal("1", sample["JVM>G1 Young Generation"][3]);

                        // the target gone, the monitor ends its connection
                        target.Dispose();
                        var clock = Stopwatch.StartNew();
                        for (int i = 0; i < 20 && mon.ReadLine(15000) != null; i++) { }
                        Assert.True(clock.ElapsedMilliseconds < 14000, "the monitor went on without its target");
                    }
                    // a target that cannot be reached: one retry event per try (-r 1), then the end
                    using (var mon = new ListenClient(port, string.Format(start, target.Port)))
                    {
                        Assert.Equal("Event:1.0:Critical|Unable to connect to 127.0.0.1:" + target.Port + " Retry Count = 1", mon.ReadLine());
                        Assert.StartsWith("Event:1.0:Critical|Connection is not made", mon.ReadLine());
                        Assert.Null(mon.ReadLine());
                    }
                    control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=611;");
                }
            }
        }

        [Fact]
        public void DynamicVectorsAreNamedByKeyPropertiesAndFixedOnesByTheirDefString()
        {
            CMbeanMonitor m = Run(Config(Fixed("java.lang:type=Threading", "Threads", Attr("ThreadCount", 1))
                + "," + Dynamic("java.lang:type=GarbageCollector,*", "\"prefix\": \"GC\", \"separator\": \"_\"", Attr("CollectionCount", 2))));
            Assert.True(m.isDynamic);
            Assert.Equal(new[] { "GC_G1 Old Generation", "GC_G1 Young Generation", "Threads" }, m.dataMap.Keys.OrderBy(k => k));
            Assert.Equal(2, m.dataMap["GC_G1 Young Generation"].Single().index);

            Assert.False(Run(Config(Fixed("java.lang:type=Threading", "Threads", Attr("ThreadCount", 1)))).isDynamic);
        }

        [Fact]
        public void PositiveAndNegativeFiltersMatchTheFilterText()
        {
            string gc = "java.lang:type=GarbageCollector,*";
            string positive = Dynamic(gc, "\"separator\": \"_\"", Attr("CollectionCount", 1)).Replace("\"vectors\"", "\"filters\": {\"filterType\": \"positive\", \"filterStr\": \"Eden,Young\"}, \"vectors\"");
            Assert.Equal(new[] { "G1 Young Generation" }, Run(Config(positive)).dataMap.Keys);
            Assert.Equal(new[] { "G1 Old Generation" }, Run(Config(positive.Replace("positive", "negative"))).dataMap.Keys);
        }

        [Fact]
        public void CompositeDataPathReadsOneItemAndAnUnknownItemIsNaN()
        {
            CMbeanMonitor m = Run(Config(Fixed("java.lang:type=Memory", "Heap", Attr("HeapMemoryUsage", 1, "max") + "," + Attr("HeapMemoryUsage", 2, "nosuch"))));
            List<DataVO> values = m.dataMap["Heap"].OrderBy(v => v.index).ToList();
            Assert.Equal(JolokiaJvm.MaxHeap, values[0].value);
            Assert.Equal("NaN", values[1].value);
        }

        [Fact]
        public void OneVectorKeepsTheValuesOfEveryMBeanAndMergeLeavesOnlyTheMergedVector()
        {
            string heap = Attr("HeapMemoryUsage", 1, "max"), threads = Attr("ThreadCount", 2);
            CMbeanMonitor one = Run(Config(Fixed("java.lang:type=Memory", "Jvm", heap) + "," + Fixed("java.lang:type=Threading", "Jvm", threads)));
            Assert.Equal(new[] { 1, 2 }, one.dataMap["Jvm"].Select(v => v.index).OrderBy(i => i));

            CMbeanMonitor merged = Run(Config(Fixed("java.lang:type=Memory", "Heap", heap) + "," + Fixed("java.lang:type=Threading", "Threads", threads), "true"));
            Assert.Equal(new[] { "Heap", "Threads" }, merged.dataMap.Keys.OrderBy(k => k));
            merged.handleMergeVectors(merged.monitorObj.vector);
            Assert.Equal(new[] { "Merged" }, merged.dataMap.Keys);
            Assert.Equal(new[] { 1, 2 }, merged.dataMap["Merged"].Select(v => v.index));
        }

        // The monitor configuration in its JSON form, read and sampled once as GenericJmxMonitor does it
        private CMbeanMonitor Run(string config)
        {
            var manager = new CMbeanMonitorManager(new CmonLogger("JmxMonitorTests", "TRJmxMonitorTests"));
            manager.mbeanServer = jvm.Connect();
            manager.parseStartMonitorMsg<GenericJMXDTO>(config);
            Assert.True(manager.cMbeanMonitorObj.processMonitor());
            return manager.cMbeanMonitorObj;
        }

        private static string Config(string beans, string merge = "false")
        {
            return "{\"Monitor\": {\"monitorName\": \"Jvm\", \"isEnabled\": \"true\", \"vector\": {\"defString\": \"Merged\", \"merge\": \"" + merge + "\"}, "
                + "\"mbeans\": {\"beans\": [" + beans + "]}}}";
        }

        private static string Fixed(string pattern, string vector, string attrs)
        {
            return "{\"objectNamePattern\": \"" + pattern + "\", \"vectors\": {\"type\": \"fixed\", \"defString\": \"" + vector + "\"}, \"attribute\": [" + attrs + "]}";
        }

        private static string Dynamic(string pattern, string naming, string attrs)
        {
            return "{\"objectNamePattern\": \"" + pattern + "\", \"vectors\": {\"type\": \"dynamic\", " + naming
                + ", \"property\": [{\"name\": \"name\", \"depth\": \"1\"}]}, \"attribute\": [" + attrs + "]}";
        }

        private static string Attr(string name, int index, string path = null)
        {
            return "{\"name\": \"" + name + "\", \"type\": \"1\", \"index\": \"" + index + "\"" + (path == null ? "" : ", \"path\": \"" + path + "\"") + "}";
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }
    }
}
