using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CyreRa.monitor;
using CyreRa.networkUsage;
using Xunit;

namespace CyreRa.Tests
{
    // Network usage: the events TraceEvent would deliver, fed to NetworkEventController
    public class NetworkUsageTests
    {
        private sealed class Monitor : IDisposable
        {
            public readonly WindowNetworkUsage Usage;
            private readonly TcpClient netstorm;
            private readonly StreamReader reader;
            public readonly List<string> Lines = new List<string>();
            private Task<string> next;

            public Monitor(string type, NetworkEventController controller)
            {
                TcpClient agent = WindowMonitorTests.SocketPair(out netstorm);
                reader = new StreamReader(netstorm.GetStream());
                MonParameters monParameters = WindowMonitorTests.MonParams("9620", "/nologo wmi_network_usage.vbs /interval:500 /type:" + type + " /maxVecPersistCount:2", agent);
                Usage = new WindowNetworkUsage(monParameters, new WindowMonArgs(monParameters.getCmdArgs(), "5", true), null, controller);
                Usage.startMonitorThread();
            }

            // the next line if one has come, else null
            public string Poll()
            {
                if (next == null) next = reader.ReadLineAsync();
                if (!next.IsCompleted) return null;
                string line = next.Result;
                next = null;
                Lines.Add(line);
                return line;
            }

            public void Dispose()
            {
                Usage.closeMonitor();
                netstorm.Close();
            }
        }

        private static double Value(string text) => double.Parse(text, CultureInfo.CurrentCulture);

        // the lines of one vector: its rates, then NaN lines, then its DELETE_VECTOR
        private static void AssertVector(Monitor monitor, string vector, double received, double sent)
        {
            string all = string.Join("\n", monitor.Lines);
            Assert.DoesNotContain("", monitor.Lines); // a quiet interval sends nothing
            Match first = Regex.Match(all, @"^(\d+):" + Regex.Escape(vector) + @"\|(\S+) (\S+)$", RegexOptions.Multiline);
            Assert.True(first.Success, all);
            string seq = first.Groups[1].Value;
            // rate = bytes / seconds of the interval (500 ms, maybe somewhat longer on a busy machine)
            double seconds = received / Value(first.Groups[2].Value);
            Assert.InRange(seconds, 0.45, 1.5);
            Assert.Equal(sent / seconds, Value(first.Groups[3].Value), 0.5);
            double nan = double.NaN;
            Assert.Equal(2, Regex.Matches(all, "^" + seq + @"\|" + nan + " " + nan + "$", RegexOptions.Multiline).Count);
            Assert.Matches(new Regex("^DELETE_VECTOR\\|.*\\b" + seq + ":" + Regex.Escape(vector) + " ", RegexOptions.Multiline), all);
        }

        [Fact]
        public void FedEventsGiveProcessAndDestinationRatesThenNaNAndDeleteVector()
        {
            var controller = new NetworkEventController();
            using (var byProcess = new Monitor("process", controller))
            using (var byDestination = new Monitor("destination", controller))
            {
                // the monitors join the controller on their own threads: feed a warm-up vector until both have sent a line
                var deadline = DateTime.Now.AddSeconds(20);
                bool processWarm = false, destinationWarm = false;
                while (!(processWarm && destinationWarm) && DateTime.Now < deadline)
                {
                    controller.setData(1, "warm", IPAddress.Parse("10.9.9.9"), 10, TalvaRen.RECEIVE);
                    Thread.Sleep(50);
                    processWarm |= byProcess.Poll() != null;
                    destinationWarm |= byDestination.Poll() != null;
                }
                Assert.True(processWarm && destinationWarm, "no line from the monitors");

                // under the monitors' own lock, so that all events fall in one interval
                lock (byProcess.Usage) lock (byDestination.Usage)
                {
                    controller.setData(11, "app", IPAddress.Parse("10.1.1.1"), 1000, TalvaRen.RECEIVE);
                    controller.setData(11, "app", IPAddress.Parse("10.1.1.1"), 400, TalvaRen.SEND);
                    controller.setData(22, "db", IPAddress.Parse("10.2.2.2"), 300, TalvaRen.RECEIVE);
                    controller.setData(11, "app", IPAddress.Parse("10.2.2.2"), 200, TalvaRen.SEND);
                }

                // quiet from now on: the vectors go NaN, then are deleted
                while (DateTime.Now < deadline && !(byProcess.Lines.Count(l => l.StartsWith("DELETE_VECTOR") && l.Contains("app_11")) > 0
                    && byDestination.Lines.Count(l => l.StartsWith("DELETE_VECTOR") && l.Contains("10.2.2.2")) > 0))
                {
                    while (byProcess.Poll() != null) { }
                    while (byDestination.Poll() != null) { }
                    Thread.Sleep(50);
                }

                AssertVector(byProcess, "app_11", 1000, 600);
                AssertVector(byProcess, "db_22", 300, 0);
                AssertVector(byDestination, "10.1.1.1", 1000, 400);
                AssertVector(byDestination, "10.2.2.2", 300, 200);
            }
        }
    }
}
