using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyreRa;
using Xunit;

namespace CyreRa.Tests
{
    public class ListenModeTests : IClassFixture<ListenAgent>
    {
        private static readonly string OK = TalvaRen.CMD_EXECUTED_SUCCESSFULY.TrimEnd('\n');
        private readonly ListenAgent agent;

        public ListenModeTests(ListenAgent agent)
        {
            this.agent = agent;
        }

        private ListenClient Connect(string firstLine)
        {
            return new ListenClient(agent.Port, firstLine);
        }

        private string Work(string name)
        {
            string dir = Path.Combine(agent.Home.Home, "work", name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static bool WaitFor(Func<bool> done, int timeoutMs = 10000)
        {
            for (int waited = 0; !done(); waited += 100)
            {
                if (waited >= timeoutMs) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        // gone, or a zombie waiting to be reaped
        private static bool ProgramEnded(int pid, int timeoutMs = 10000)
        {
            return WaitFor(() =>
            {
                try { return File.ReadAllText("/proc/" + pid + "/stat").Contains(") Z"); }
                catch (IOException) { return true; }
            }, timeoutMs);
        }

        // a monitor program that writes its pid to <dir>/pid and prints "tick <n> <MON_TEST_RUN>" until stopped
        // (or its HOME is deleted)
        private string TickProgram(string dir)
        {
            string script = Path.Combine(dir, "tick.sh");
            File.WriteAllText(script, "#!/bin/sh\necho $$ > " + dir + "/pid\ni=0\nwhile [ -e " + script + " ]; do i=$((i+1)); echo \"tick $i $MON_TEST_RUN\"; sleep 0.2; done\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

        // the agent closed the connection (not just a read timeout)
        private static bool Closed(ListenClient client)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            return client.ReadLine(8000) == null && watch.ElapsedMilliseconds < 7000;
        }

        private static int ReadPid(string dir)
        {
            string file = Path.Combine(dir, "pid");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Trim().Length > 0));
            return int.Parse(File.ReadAllText(file).Trim());
        }

        [Fact]
        public void TestRunControlKeepsTheRunningTestFile()
        {
            string running = Path.Combine(agent.Home.Home, "logs", "running_tests", "3101");
            using (var control = Connect(Server.STR_START_TEST_RUN + ":MON_TEST_RUN=3101;ProgressMsec=10000;"))
            {
                Assert.True(WaitFor(() => File.Exists(running)), "no running test file");
                control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=3101;");
                Assert.True(WaitFor(() => !File.Exists(running)), "running test file kept after end_test_run");
                Assert.True(Closed(control));
            }
        }

        [Fact]
        public void SessionRunsCommands()
        {
            using (var session = Connect(Server.STR_START_SESSION + ":"))
            {
                Assert.Equal("SESSION_STARTED", session.ReadLine());

                session.Send(TalvaRen.GET_CMON_INFO);
                Assert.Equal("CMON_HOME=" + agent.Home.Home, session.ReadLine());
                string line;
                while ((line = session.ReadLine()) != OK) Assert.Contains("=", line);

                // longer than the 1 s connection check of a running command
                session.Send(TalvaRen.RUN_CMD + ":sleep:1.5");
                Assert.Equal(OK, session.ReadLine());
                session.Send(TalvaRen.RUN_CMD + ":echo:hello");
                Assert.Equal("hello", session.ReadLine());
                Assert.Equal(OK, session.ReadLine());

                session.Send(TalvaRen.CHECK_PORT + ":127.0.0.1:" + agent.Port);
                Assert.Equal(TalvaRen.CONNECTON_STATUS_SUCCESSFULLY.TrimEnd('\n'), session.ReadLine());
                Assert.Equal(OK, session.ReadLine());
                session.Send(TalvaRen.CHECK_PORT + ":127.0.0.1:70000");
                Assert.Equal(TalvaRen.OUTOFRANGE_PORT.TrimEnd('\n'), session.ReadLine());

                session.Send(TalvaRen.CLOSE_SESSION);
                while ((line = session.ReadLine()) != null) Assert.NotEqual("SESSION_STARTED", line);
            }
        }

        [Fact]
        public void SessionUploadsAndDownloadsFiles()
        {
            string file = Path.Combine(Work("files"), "sub", "up.txt");
            using (var session = Connect(Server.STR_START_SESSION + ":"))
            {
                Assert.Equal("SESSION_STARTED", session.ReadLine());

                session.Send(TalvaRen.FTPFile + ":" + file + ":5");
                Assert.Equal("FTP_FILE_CREATED", session.ReadLine());
                session.Stream.Write(new byte[] { (byte)'H', (byte)'E', (byte)'L' }, 0, 3);
                session.Stream.Flush();
                Thread.Sleep(200);
                session.Stream.Write(new byte[] { (byte)'L', (byte)'O' }, 0, 2);
                Assert.Equal(OK, session.ReadLine());
                Assert.Equal("HELLO", File.ReadAllText(file));

                session.Send(TalvaRen.GetFileSize + ":" + file);
                Assert.Equal("GetFileSizeResp:" + file + ";0;5", session.ReadLine());

                session.Send(TalvaRen.DownloadFile + ":" + file);
                Assert.Equal("File_Found:5", session.ReadLine());
                Assert.Equal("HELLO", session.ReadLine());
                Assert.Equal(OK, session.ReadLine());

                session.Send(TalvaRen.GetFileSize + ":" + file + ".missing");
                Assert.Equal("GetFileSizeResp:" + file + ".missing;-2;File does not exist.", session.ReadLine());
            }
        }

        [Fact]
        public void SessionPushesNewFilesMatchingTheGlob()
        {
            string dir = Work("newfiles");
            File.WriteAllText(Path.Combine(dir, "old.log"), "old\n");
            using (var session = Connect(Server.STR_START_SESSION + ":"))
            {
                Assert.Equal("SESSION_STARTED", session.ReadLine());
                session.Send(TalvaRen.GetNewFilesStart + ":" + dir + ":*.log");
                Assert.StartsWith("GetNewFilesStartRep:0;", session.ReadLine());

                File.WriteAllText(Path.Combine(dir, "new.log"), "line1\n");
                File.WriteAllText(Path.Combine(dir, "xlog.txt"), "not a log\n");
                File.WriteAllText(Path.Combine(dir, "new.log.bak"), "not a log\n");
                session.Send(TalvaRen.GetNewFiles);
                Assert.Equal("GetNewFileResp:0;1;new.log;", session.ReadLine());
                Assert.Equal("NewFile:6;" + Path.Combine(dir, "new.log"), session.ReadLine());
                Assert.Equal("line1", session.ReadLine());

                session.Send(TalvaRen.GetNewFiles);
                string line;
                while ((line = session.ReadLine()) == "") { }
                Assert.Equal("GetNewFileResp:0;0", line);
            }
        }

        [Fact]
        public void CheckMonitorRunsItsCommandCheckCountTimes()
        {
            using (var control = Connect(Server.STR_START_TEST_RUN + ":MON_TEST_RUN=3102;ProgressMsec=10000;"))
            using (var check = Connect(Server.STR_INIT_CHECK_MONITOR + ":MON_TEST_RUN=3102;MON_PGM_NAME=echo;MON_PGM_ARGS=hi;MON_FREQUENCY=500;MON_CHECK_COUNT=2;"))
            {
                Assert.Equal("hi", check.ReadLine());
                Assert.Equal("hi", check.ReadLine());
                Assert.True(Closed(check));
                control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=3102;");
            }
        }

        [Fact]
        public void MonitorStreamsProgramOutputUntilTheTestEnds()
        {
            string dir = Work("monitor");
            using (var control = Connect(Server.STR_START_TEST_RUN + ":MON_TEST_RUN=3103;ProgressMsec=10000;"))
            using (var monitor = Connect(Server.STR_INIT_MONITOR + ":MON_TEST_RUN=3103;MON_PGM_NAME=" + TickProgram(dir) + ";MON_FREQUENCY=1000;"))
            {
                Assert.Equal("tick 1 3103", monitor.ReadLine());
                Assert.Equal("tick 2 3103", monitor.ReadLine());
                control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=3103;");
                string line;
                while ((line = monitor.ReadLine(5000)) != null) Assert.StartsWith("tick ", line);
                Assert.True(ProgramEnded(ReadPid(dir)), "monitor program still running after the test ended");
            }
        }

        [Fact]
        public void MonitorStopsOnEndMonitorOrPeerCloseNotOnHeartbeat()
        {
            string dirEnd = Work("monitor-end"), dirClose = Work("monitor-close");
            using (var control = Connect(Server.STR_START_TEST_RUN + ":MON_TEST_RUN=3104;ProgressMsec=10000;"))
            {
                using (var monitor = Connect(Server.STR_INIT_MONITOR + ":MON_TEST_RUN=3104;MON_PGM_NAME=" + TickProgram(dirEnd) + ";"))
                {
                    Assert.StartsWith("tick 1", monitor.ReadLine());
                    monitor.Send("heartbeat");
                    Thread.Sleep(1500);
                    Assert.False(ProgramEnded(ReadPid(dirEnd), 0), "monitor program stopped on a heartbeat");
                    monitor.Send(Server.STR_END_MONITOR);
                    Assert.True(ProgramEnded(ReadPid(dirEnd)), "monitor program still running after end_monitor");
                }

                var closing = Connect(Server.STR_INIT_MONITOR + ":MON_TEST_RUN=3104;MON_PGM_NAME=" + TickProgram(dirClose) + ";");
                Assert.StartsWith("tick 1", closing.ReadLine());
                closing.Dispose();
                Assert.True(ProgramEnded(ReadPid(dirClose)), "monitor program still running after NetStorm closed");
                control.Send(Server.STR_END_TEST_RUN + ":MON_TEST_RUN=3104;");
            }
        }

        [Fact]
        public void SessionLimitRefusesButForcedStarts()
        {
            var sessions = new List<ListenClient>();
            try
            {
                for (int i = 0; i < CydeVo.maxServerSessionLimit; i++)
                {
                    sessions.Add(Connect(Server.STR_START_SESSION + ":"));
                    Assert.Equal("SESSION_STARTED", sessions[i].ReadLine());
                }
                using (var refused = Connect(Server.STR_START_SESSION + ":"))
                {
                    Assert.StartsWith("Error: Maximum number of sessions", refused.ReadLine());
                    Assert.True(Closed(refused));
                }
                using (var forced = Connect(Server.STR_START_SESSION_FORCED + ":"))
                    Assert.Equal("SESSION_STARTED", forced.ReadLine());
            }
            finally
            {
                foreach (var session in sessions) session.Dispose();
            }
            // closed sessions are counted out again
            Assert.True(WaitFor(() =>
            {
                using (var again = Connect(Server.STR_START_SESSION + ":")) return again.ReadLine() == "SESSION_STARTED";
            }), "sessions not counted out after they closed");
        }

        [Fact]
        public void TypesWithoutAHandlerAreClosed()
        {
            foreach (string type in new[] { Server.STR_CM_GET_FILE_REQ, "no_such_type" })
                using (var client = Connect(type + ":MON_TEST_RUN=3105;"))
                    Assert.True(Closed(client), type);
            Assert.Contains("No handler for message type '" + Server.STR_CM_GET_FILE_REQ + "'", agent.Home.ReadLog());
        }
    }
}
