using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CyreRa.Tests
{
    // A throw-away agent HOME (bin/ with the built agent, sys/ with the shipped files, logs/) and the agent
    // started in it the way the README starts it: mono-service, stopped by kill.
    public sealed class AgentHome : IDisposable
    {
        public readonly string Home = Path.Combine(Path.GetTempPath(), "cyrera-" + Guid.NewGuid().ToString("N"));
        private string LockFile => Path.Combine(Home, "logs", "cyrera.lock");
        public string MainLog => Path.Combine(Home, "logs", "CyreRa.log");

        public AgentHome(string cmonEnv)
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Home, "bin"));
            Directory.CreateDirectory(Path.Combine(Home, "logs"));
            foreach (string f in Directory.GetFiles(built))
            {
                string name = Path.GetFileName(f);
                if (name.EndsWith(".dll") || name.StartsWith("CyreRa.exe"))
                    File.Copy(f, Path.Combine(Home, "bin", name));
            }
            Directory.CreateDirectory(Path.Combine(Home, "sys"));
            foreach (string f in Directory.GetFiles(Path.Combine(built, "sys")))
                File.Copy(f, Path.Combine(Home, "sys", Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(Home, "sys", "cmon.env"), cmonEnv);
        }

        public void Start()
        {
            var psi = new ProcessStartInfo("mono-service", "-l:" + LockFile + " -d:" + Path.Combine(Home, "bin") + " " + Path.Combine(Home, "bin", "CyreRa.exe"))
            { UseShellExecute = false };
            Process.Start(psi).WaitForExit();
        }

        public bool WaitForLog(string text, int timeoutMs = 30000)
        {
            for (int waited = 0; waited < timeoutMs; waited += 200)
            {
                if (ReadLog().Contains(text)) return true;
                Thread.Sleep(200);
            }
            return false;
        }

        public string ReadLog()
        {
            if (!File.Exists(MainLog)) return "";
            using (var fs = new FileStream(MainLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs)) return sr.ReadToEnd();
        }

        public int Pid => int.Parse(File.ReadAllText(LockFile).Trim());

        // kill the agent; true when its process is gone within the timeout
        public bool Stop(int timeoutMs = 15000)
        {
            if (!File.Exists(LockFile)) return true;
            int pid = Pid;
            Process.Start("kill", pid.ToString()).WaitForExit();
            for (int waited = 0; waited < timeoutMs; waited += 200)
            {
                if (!Directory.Exists("/proc/" + pid)) return true;
                Thread.Sleep(200);
            }
            Process.Start("kill", "-9 " + pid).WaitForExit();
            return false;
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(Home, true); } catch (Exception) { }
        }
    }
}
