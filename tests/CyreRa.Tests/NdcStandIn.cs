using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace CyreRa.Tests
{
    // The stand-in controller (stubs/FakeNdc) run the way the README runs it: mono FakeNdc.exe, on free loopback
    // ports, with its script, log and data files in a throw-away folder. Stopped (killed) on Dispose.
    public sealed class NdcStandIn : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fakendc-" + Guid.NewGuid().ToString("N"));
        public string ScriptFile => Path.Combine(Dir, "script");
        public string LogFile => Path.Combine(Dir, "ndc.log");
        public readonly int TcpPort, WsPort;
        private readonly Process process;

        // script: the lines of the script file (see the README); withWs: also listen for WebSocket connections
        public NdcStandIn(bool withWs, params string[] script)
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllLines(ScriptFile, script);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FakeNdc.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --tcp 0" + (withWs ? " --ws 0" : "")
                + " --script \"" + ScriptFile + "\" --log \"" + LogFile + "\" --data \"" + Dir + "\"") { UseShellExecute = false });
            if (!WaitForLog("listen tcp")) throw new InvalidOperationException("FakeNdc did not start: " + ReadLog());
            TcpPort = int.Parse(Regex.Match(ReadLog(), @"listen tcp 127\.0\.0\.1:(\d+)").Groups[1].Value);
            if (withWs) WsPort = int.Parse(Regex.Match(ReadLog(), @"listen ws 127\.0\.0\.1:(\d+)").Groups[1].Value);
        }

        public void AddScript(string line) => File.AppendAllText(ScriptFile, line + "\n");

        public string ReadLog()
        {
            if (!File.Exists(LogFile)) return "";
            using (var fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs)) return sr.ReadToEnd();
        }

        // true when the log has a line matching the pattern (a regular expression) count times within the timeout
        public bool WaitForLog(string pattern, int count = 1, int timeoutMs = 30000)
        {
            for (int waited = 0; waited < timeoutMs; waited += 200)
            {
                if (Regex.Matches(ReadLog(), pattern).Count >= count) return true;
                Thread.Sleep(200);
            }
            return false;
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (Exception) { }
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
