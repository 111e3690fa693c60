using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CyreRa.common;
using CyreRa.monitor;

namespace CyreRa.Tests
{
    internal static class InboundMonitor
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "InboundMonitor");

        // Runs a monitor for an inbound (listen-mode) connection in this process, as the window executor starts it
        // (program = "<name> <args>"), and returns the first lines it writes on that connection.
        public static List<string> Run(string testRunPrefix, string program, int count, Func<WindowMonArgs, MonParameters, Generic_monitor> make)
        {
            string runningTests = cmonConfig.getCmonWorkPath() + "logs" + Path.DirectorySeparatorChar + "running_tests";
            string testRun = testRunPrefix + Guid.NewGuid().GetHashCode().ToString("x");
            Directory.CreateDirectory(runningTests);
            File.WriteAllText(Path.Combine(runningTests, testRun), "");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ns = new TcpClient();
            ns.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient agentSide = listener.AcceptTcpClient();
            listener.Stop();
            Generic_monitor monitor = null;
            try
            {
                var monParameters = new MonParameters(0, agentSide, null, cmonUtils, cmonConfig);
                monParameters.parseMonParams(Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=" + testRun + ";MON_ID=1;MON_FREQUENCY=1000;"
                    + "MON_PGM_NAME=GartaRixCScript /nologo " + program + ";");
                monitor = make(new WindowMonArgs(monParameters.getCmdArgs(), "1", true), monParameters);
                monitor.startMonitorThread();
                ns.ReceiveTimeout = 10000;
                var reader = new StreamReader(ns.GetStream());
                var lines = new List<string>();
                while (lines.Count < count)
                    lines.Add(reader.ReadLine());
                return lines;
            }
            finally
            {
                if (monitor != null) monitor.closeMonitor();
                ns.Close();
                File.Delete(Path.Combine(runningTests, testRun));
            }
        }
    }
}
