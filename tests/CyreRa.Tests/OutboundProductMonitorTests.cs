using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CyreRa.Tests
{
    // A product (LPS) monitor the way a user runs it: the agent started by mono-service, connected out (TCP) to the
    // stand-in controller, which pushes the monitor with a type 2 line naming it in MON_PGM_ARGS; the monitor's lines
    // come on its own connection (first line cmon_post_lps_rep), kept by the stand-in in lps_<TR>_<MonitorId>.txt.
    public class OutboundProductMonitorTests
    {
        private static string[] Lines(string file)
        {
            if (!File.Exists(file)) return new string[0];
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                string[] lines = sr.ReadToEnd().Split('\n');
                return lines.Take(lines.Length - 1).ToArray(); // whole lines only
            }
        }

        private static string WaitForLine(string file, string pattern)
        {
            for (int waited = 0; waited < 30000; waited += 200)
            {
                string line = Lines(file).FirstOrDefault(l => Regex.IsMatch(l, pattern));
                if (line != null) return line;
                Thread.Sleep(200);
            }
            return null;
        }

        // The DB monitor against the local PostgreSQL: a line per database; a dropped database's vector is sent as NaN
        // values (-C 2: for one sample), then deleted; no empty line among them. One that ends by itself: the retry message.
        [Fact]
        public void DbMonitorPushedByTheControllerSendsItsLinesOnItsOwnConnection()
        {
            string dbA = TestDatabases.CreatePg("i13pa"), dbB = TestDatabases.CreatePg("i13pb");
            try
            {
                using (var ndc = new NdcStandIn(false))
                using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=0\nCONTROLLER=127.0.0.1:" + ndc.TcpPort + "\nNDC_COMM_PROTOCOL=TCP\n"
                    + "NDC_GET_CONFIG_INTERVAL=500\nNDC_ACK_TIMEOUT=500\n"))
                {
                    home.Start();
                    string args = Uri.EscapeDataString(TalvaRen.CM_DB_MONITOR_STATS + " -m postgres -s db_stats -h 127.0.0.1 -p 5432 -U postgres -P postgres -d " + dbA + " -i 1 -C 2");
                    ndc.AddScript("cmon_get_config_msg_resp:type=2;TR=1601;StartPartition=0;interval=1000;msg=" + Server.STR_INIT_MONITOR
                        + ":MON_TEST_RUN=1601;MON_ID=61;MON_FREQUENCY=1000;MON_PGM_NAME=" + TalvaRen.CM_DB_MONITOR_STATS + ";MON_PGM_ARGS=" + args + ";");
                    Assert.True(ndc.WaitForLog(@"tcp#\d+ lps < cmon_post_lps_rep:TR=1601;MonitorId=61;"), ndc.ReadLog() + home.ReadLog());

                    string file = Path.Combine(ndc.Dir, "lps_1601_61.txt");
                    Assert.NotNull(WaitForLine(file, "^\\d+:" + dbA + "\\|\\d+( \\d+){10} $"));
                    string lineB = WaitForLine(file, "^\\d+:" + dbB + "\\|\\d+( \\d+){10} $");
                    Assert.NotNull(lineB);
                    string vector = lineB.Substring(0, lineB.IndexOf('|'));

                    TestDatabases.DropPg(dbB);
                    // the databases of other tests come and go too: their vectors may share the line
                    Assert.NotNull(WaitForLine(file, "^DELETE_VECTOR\\|(\\d+:\\w+ )*" + vector + " (\\d+:\\w+ )*$"));
                    string[] lines = Lines(file);
                    Assert.Contains(vector + "|" + string.Concat(Enumerable.Repeat("NaN ", 11)), lines);
                    Assert.DoesNotContain("", lines);

                    // a monitor that ends by itself (login refused, retry limit) tells the controller to retry it
                    args = Uri.EscapeDataString(TalvaRen.CM_DB_MONITOR_STATS + " -m postgres -s db_stats -h 127.0.0.1 -p 5432 -U postgres -P wrong -i 1 -r 1");
                    ndc.AddScript("cmon_get_config_msg_resp:type=2;TR=1601;StartPartition=0;interval=1000;msg=" + Server.STR_INIT_MONITOR
                        + ":MON_TEST_RUN=1601;MON_ID=62;MON_FREQUENCY=1000;MON_PGM_NAME=" + TalvaRen.CM_DB_MONITOR_STATS + ";MON_PGM_ARGS=" + args + ";");
                    Assert.NotNull(WaitForLine(Path.Combine(ndc.Dir, "data_1601.txt"), "^ndc_gartarix_msg:retry=1;mon_id=62;$"));
                }
            }
            finally
            {
                TestDatabases.DropPg(dbA);
                TestDatabases.DropPg(dbB);
            }
        }
    }
}
