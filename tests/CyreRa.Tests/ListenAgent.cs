using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CyreRa.Tests
{
    // An agent in listen mode in its own HOME, shared by the tests of a class (IClassFixture).
    public sealed class ListenAgent : IDisposable
    {
        public readonly int Port = ListenClient.FreePort();
        public readonly AgentHome Home;

        public ListenAgent()
        {
            Home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + Port + "\n");
            Home.Start();
            Assert.True(Home.WaitForLog("CydeVo Agent has been started on = " + Port), Home.ReadLog());
        }

        // lines of the client until one matches; null when the connection closed or the time is up
        public static string ReadUntil(ListenClient client, Predicate<string> match, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                string line = client.ReadLine((int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds));
                if (line == null) return null;
                if (match(line)) return line;
            }
            return null;
        }

        // how many times the pattern is in the monitor log of a test run (logs/TR<testRun>.log)
        public int CountInTestRunLog(string testRun, string pattern)
        {
            using (var fs = new FileStream(Path.Combine(Home.Home, "logs", "TR" + testRun + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs)) return Regex.Matches(sr.ReadToEnd(), pattern).Count;
        }

        public void Dispose()
        {
            Home.Dispose();
        }
    }
}
