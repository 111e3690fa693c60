using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;

namespace CyreRa.Tests
{
    // A product (LPS) monitor of an outbound test run, started the way MonitorExecutor starts it: LPSMonExecutor
    // connects to the controller address (here a listener of the test), sends its acknowledgement and runs the
    // monitor, which sends its lines on that connection. The test run is "running" while its file in
    // logs/running_tests exists; Dispose removes it, which ends the monitor.
    public sealed class LpsMonitorRun : IDisposable
    {
        private static readonly object sysLock = new object();
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string runningFile;
        private readonly Thread thread;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private TcpClient conn;

        public LpsMonitorRun(string testRun, string monId, string monArgs, int frequencyMs = 1000)
        {
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            CmonConfig cmonConfig = new CmonConfig();
            CmonUtils cmonUtils = new CmonUtils(cmonConfig, "");
            lock (sysLock)
            {
                // the monitors read their configuration from sys/ beside the folder of the assembly (a shadow copy under xunit)
                Directory.CreateDirectory(cmonConfig.getCmonWorkPath() + "sys");
                foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sys")))
                    if (!f.EndsWith("cmon.env") && !File.Exists(cmonConfig.getCmonWorkPath() + "sys" + Path.DirectorySeparatorChar + Path.GetFileName(f)))
                        File.Copy(f, cmonConfig.getCmonWorkPath() + "sys" + Path.DirectorySeparatorChar + Path.GetFileName(f));
            }
            string runningDir = cmonConfig.getCmonWorkPath() + "logs" + Path.DirectorySeparatorChar + "running_tests";
            Directory.CreateDirectory(runningDir);
            runningFile = Path.Combine(runningDir, testRun);
            File.WriteAllText(runningFile, "");

            ServerAgentHelper helper = new Identity(cmonConfig, cmonUtils);
            helper.setConnectionType("TCP");
            NDCServerInfo ndc = new NDCServerInfo(new NDCServerAddress("127.0.0.1", port, NDCServerAddress.PRIMARY, false));
            MonParameters monParameters = new MonParameters(1, cmonUtils, cmonConfig);
            monParameters.parseMonParams(Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=" + monId + ";MON_FREQUENCY=" + frequencyMs
                + ";MON_PGM_NAME=" + monArgs.Split(' ')[0] + ";MON_PGM_ARGS=" + monArgs);
            TestRunObserver observer = new TestRunObserver(ndc, helper);
            MonitorExecutor executor = new MonitorExecutor(monParameters, cmonConfig, cmonUtils, null, null, ndc, new HashSet<MonParameters>(), observer, helper);
            thread = new Thread(() => new LPSMonExecutor(cmonUtils, monParameters, ndc, observer, executor, helper).startMonitor()) { IsBackground = true };
            thread.Start();
            new Thread(readLines) { IsBackground = true }.Start();
        }

        // the agent's identity and timeout that cmon.env would give
        private sealed class Identity : ServerAgentHelper
        {
            public Identity(CmonConfig cmonConfig, CmonUtils cmonUtils) : base(cmonConfig, cmonUtils) { }
            public override int getNdcAckTimeout() { return 10000; }
            public override string getTierName() { return "Default"; }
            public override string getServerName() { return "localhost"; }
        }

        // the next line the monitor sent (the first is its acknowledgement), or null when nothing came within the timeout
        // or the monitor closed the connection
        public string ReadLine(int timeoutMs = 15000)
        {
            string line;
            return lines.TryTake(out line, timeoutMs) ? line : null;
        }

        private void readLines()
        {
            try
            {
                conn = listener.AcceptTcpClient();
                StreamReader reader = new StreamReader(conn.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) lines.Add(line);
            }
            catch (Exception) { }
            finally { lines.CompleteAdding(); }
        }

        // lines until one matches, null when none came within the timeout
        public string ReadUntil(Predicate<string> match, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                string line = ReadLine((int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds));
                if (line == null) return null;
                if (match(line)) return line;
            }
            return null;
        }

        public void Dispose()
        {
            File.Delete(runningFile);
            if (!thread.Join(15000)) thread.Abort();
            listener.Stop();
            conn?.Close();
        }
    }
}
