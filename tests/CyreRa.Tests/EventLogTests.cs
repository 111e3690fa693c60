using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CyreRa.common;
using Xunit;

namespace CyreRa.Tests
{
    // An agent in listen mode whose event log is Mono's local one in a throw-away folder; the test process writes
    // into the same folder (MONO_EVENTLOG_TYPE is inherited by the agent).
    public sealed class EventLogAgent : IDisposable
    {
        public readonly string EventDir = Path.Combine(Path.GetTempPath(), "cyrera-eventlog-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = ListenClient.FreePort();
        public readonly AgentHome Home;

        public EventLogAgent()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventDir);
            Home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + Port + "\n");
            Home.Start();
        }

        public void Dispose()
        {
            Home.Dispose();
            try { Directory.Delete(EventDir, true); } catch (Exception) { }
        }
    }

    public class EventLogTests : IClassFixture<EventLogAgent>
    {
        // the log of the TaskScheduler stats type in sys/EventLogsConfiguration.json, as Mono can name it
        private const string TASK_LOG = "Microsoft-Windows-TaskScheduler_Operational";
        private readonly EventLogAgent agent;

        public EventLogTests(EventLogAgent agent)
        {
            this.agent = agent;
        }

        private static void write(string log, string source, string message, int id, EventLogEntryType type)
        {
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, log);
            EventLog.WriteEntry(source, message, type, id);
        }

        // a task scheduler event of the task: its name is the replacement string starting with '\'
        private static void writeTask(string task, int id, EventLogEntryType type)
        {
            write(TASK_LOG, "TaskScheduler", "\\" + task, id, type);
        }

        private ListenClient startMonitor(string monId, string args)
        {
            var client = new ListenClient(agent.Port, Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=8080;MON_ID=" + monId
                + ";MON_FREQUENCY=1000;MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS=/nologo " + TalvaRen.WIN_EVENT_LOG_MON + " " + args + ";");
            Assert.True(agent.Home.WaitForLog("Monitor started. Mon ID = " + monId + ","), agent.Home.ReadLog());
            Thread.Sleep(50); // entries are read from the monitor's start on, to the millisecond
            return client;
        }

        // the lines sent until one matches (or the connection ends or the timeout passes)
        private static List<string> readUntil(ListenClient client, Func<string, bool> isLast, int timeoutMs = 10000)
        {
            var lines = new List<string>();
            var watch = Stopwatch.StartNew();
            for (string line; watch.ElapsedMilliseconds < timeoutMs && (line = client.ReadLine(timeoutMs)) != null;)
            {
                lines.Add(line);
                if (isLast(line)) break;
            }
            return lines;
        }

        [Fact]
        public void MonitorSendsOneVectorPerTaskWithItsLastEventThroughListenMode()
        {
            using (var client = startMonitor("81", "-s TaskScheduler -i 1"))
            {
                writeTask("Backup", 200, EventLogEntryType.Information);
                writeTask("Backup", 201, EventLogEntryType.Error);
                writeTask("Report", 102, EventLogEntryType.Warning);

                int resets = 0;
                List<string> lines = readUntil(client, l => l.EndsWith("Backup|0 0 ") && ++resets == 2);
                string all = string.Join("\n", lines);
                Match backup = Regex.Match(all, @"^(\d+):Backup\|201 2 $", RegexOptions.Multiline);
                Match report = Regex.Match(all, @"^(\d+):Report\|102 3 $", RegexOptions.Multiline);
                Assert.True(backup.Success && report.Success, all);
                Assert.NotEqual(backup.Groups[1].Value, report.Groups[1].Value);
                Assert.Equal(2, resets); // reported values are reset when no new event comes
                Assert.All(lines, l => Assert.Matches(@"^\d+:(Backup|Report)\|\d+ \d+ $", l)); // no delete before the rollover time (24 h)
            }
        }

        [Fact]
        public void TaskFiltersIncludeOrExcludeVectorsAndBothTogetherEndTheMonitor()
        {
            using (var include = startMonitor("82", "-s TaskScheduler -i 1 -p Nightly,Weekly"))
            using (var exclude = startMonitor("83", "-s TaskScheduler -i 1 -n Nightly"))
            using (var both = new ListenClient(agent.Port, Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=8080;MON_ID=84;MON_FREQUENCY=1000;"
                + "MON_PGM_NAME=GartaRixCScript;MON_PGM_ARGS=/nologo " + TalvaRen.WIN_EVENT_LOG_MON + " -s TaskScheduler -i 1 -p Nightly -n Cleanup;"))
            {
                writeTask("Nightly", 100, EventLogEntryType.Information);
                writeTask("Cleanup", 101, EventLogEntryType.Information);

                List<string> included = readUntil(include, l => l.Contains(":Cleanup|"), 3500);
                List<string> excluded = readUntil(exclude, l => l.Contains(":Nightly|"), 3500);
                Assert.Contains(included, l => l.EndsWith(":Nightly|100 4 "));
                Assert.DoesNotContain(included, l => l.Contains(":Cleanup|"));
                Assert.Contains(excluded, l => l.EndsWith(":Cleanup|101 4 "));
                Assert.DoesNotContain(excluded, l => l.Contains(":Nightly|"));
                Assert.Null(both.ReadLine(5000));
            }
        }

        [Fact]
        public void VectorIsDeletedWhenNoEventCameWithinTheRolloverTime()
        {
            using (var client = startMonitor("85", "-s TaskScheduler -i 1 -t 0"))
            {
                writeTask("Archive", 300, EventLogEntryType.Information);

                List<string> lines = readUntil(client, l => l.StartsWith("DELETE_VECTOR|"));
                Match data = Regex.Match(string.Join("\n", lines), @"^(\d+):Archive\|300 4 $", RegexOptions.Multiline);
                Assert.True(data.Success, string.Join("\n", lines));
                Assert.Equal("DELETE_VECTOR|" + data.Groups[1].Value + ":Archive ", lines.Last());
            }
        }

        [Fact]
        public void ViewerDumpsTheNewEntriesOfOneLogAllLogsOrATaskLog()
        {
            var monParameters = new MonParameters(0, new CmonUtils(new CmonConfig(), "EventLogTests"), new CmonConfig());
            monParameters.setVectorName("AppTier>AppServer");
            var oneLog = new EventViewerLogs("Application", null, monParameters, null, null);
            var allLogs = new EventViewerLogs("All", null, monParameters, null, null);
            var taskLog = new EventViewerLogs("Microsoft-Windows-TaskScheduler/Operational", null, monParameters, null, null);
            Thread.Sleep(50);
            write("Application", "ViewerTest", "disk is full", 7, EventLogEntryType.Error);
            writeTask("Viewer", 110, EventLogEntryType.Warning);

            string one = oneLog.getViewerLogs();
            string all = allLogs.getViewerLogs();
            string task = taskLog.getCustomEventLogs();
            Assert.Matches(@"^Error\|[^|]+\|ViewerTest\|7\|.*\|Application\|.*\|AppTier\|AppServer\n$", one);
            Assert.Contains("|ViewerTest|7|", all);
            Assert.Contains("|TaskScheduler|110|", all);
            Assert.Matches(@"^Warning\|[^|]+\|110\|Viewer\|", task); // the task's name, from the entry's '\'-string
            Assert.Equal("", oneLog.getViewerLogs()); // the next call reads from where the last one ended
        }
    }
}
