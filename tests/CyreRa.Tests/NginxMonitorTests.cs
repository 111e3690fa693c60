using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;
using CyreRa.monitor;
using Xunit;

namespace CyreRa.Tests
{
    public class NginxMonitorTests
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "NginxMonitorTests");

        [Fact]
        public void StubStatusOfARealNginxThroughListenModeShowsARequestBurst()
        {
            int port = ListenClient.FreePort();
            using (var nginx = new NginxServer())
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=1\nPORT=" + port + "\n"))
            {
                home.Start();
                using (var ns = new ListenClient(port, Server.STR_CM_INIT_MONITOR + ":MON_TEST_RUN=9101;MON_ID=1;MON_FREQUENCY=1000;"
                    + "MON_PGM_NAME=GartaRixCScript /nologo cm_nginx_monitor -U " + nginx.StatusUrl + " -t nginx -i 1000;"))
                {
                    string first = ns.ReadLine();
                    Assert.True(first != null, home.ReadLog());
                    Assert.Equal(10, first.Split(' ').Length);

                    for (int i = 0; i < 50; i++)
                        using (var web = new WebClient()) web.DownloadString(nginx.BaseUrl);

                    // the burst falls in the next samples, each of which also counts the monitor's own request
                    double requests = 0;
                    for (int i = 0; i < 8 && requests < 50; i++)
                    {
                        string[] values = ns.ReadLine().Split(' ');
                        Assert.Equal(10, values.Length);
                        requests += double.Parse(values[3]);
                    }
                    Assert.InRange(requests, 50, 60);
                }
            }
        }

        [Fact]
        public void RatesComeFromTwoStubStatusSamples()
        {
            var pages = new TcpListener(IPAddress.Loopback, 0);
            pages.Start();
            new Thread(() => ServePages(pages,
                "Active connections: 4 \nserver accepts handled requests\n 100 98 300 \nReading: 1 Writing: 1 Waiting: 2 \n",
                "Active connections: 5 \nserver accepts handled requests\n 110 106 330 \nReading: 1 Writing: 2 Waiting: 2 \n")) { IsBackground = true }.Start();
            try
            {
                string url = "http://127.0.0.1:" + ((IPEndPoint)pages.LocalEndpoint).Port + "/nginx_status";
                // active accepted handled req/s reading writing waiting req/conn idle dropped/s idle% dropped%
                Assert.Equal(new[] { "5 110 106 30 1 2 2 3 2 2 40 40" }, RunMonitor("-U " + url + " -t nginx -i 1000 -V", 1));
            }
            finally
            {
                pages.Stop();
            }
        }

        [Theory]
        [InlineData("serverzone", "0:zoneA|0 90 5 4 1 100 10 100 20 3 2",
            "{'zoneA':{'processing':2,'requests':100,'responses':{'1xx':0,'2xx':90,'3xx':5,'4xx':4,'5xx':1,'total':100},'discarded':3,'received':10240,'sent':20480}}", null)]
        [InlineData("upstream", "0:up1>10.0.0.1:80|1 50 2 4 2 1 2 1 0 45 0 3 2 50 10 1 1 1;1:up1>10.0.0.2:80|0 7 0 0 0 0 1 2 0 0 0 0 0 0 0 0 0 2;2:up2>10.0.0.3:80|0 9 0 0 0 0 0 5 0 0 0 0 0 0 0 0 0 0",
            "{'up1':{'peers':[{'id':0,'server':'10.0.0.1:80','backup':false,'state':'up','active':1,'requests':50,'responses':{'1xx':0,'2xx':45,'3xx':0,'4xx':3,'5xx':2,'total':50},"
            + "'sent':2048,'received':4096,'fails':2,'unavail':1,'health_checks':{'checks':10,'fails':1,'unhealthy':1,'last_passed':true}},"
            + "{'id':1,'server':'10.0.0.2:80','backup':true,'state':'draining','requests':7,'health_checks':{'last_passed':false}}],'keepalive':0,'zombies':0},"
            + "'up2':{'peers':[{'id':0,'server':'10.0.0.3:80','state':'unhealthy','requests':9}],'keepalive':0}}", null)]
        [InlineData("cache", "0:c1|2 10 40 40 1 1 2 2 3 3 10 10 8 8 4 4 4 4 5 5 0 0",
            "{'c1':{'size':2097152,'max_size':10485760,'cold':false,'hit':{'responses':40,'bytes':40960},'stale':{'responses':1,'bytes':1024},"
            + "'updating':{'responses':2,'bytes':2048},'revalidated':{'responses':3,'bytes':3072},'miss':{'responses':10,'bytes':10240,'responses_written':8,'bytes_written':8192},"
            + "'expired':{'responses':4,'bytes':4096,'responses_written':4,'bytes_written':4096},'bypass':{'responses':5,'bytes':5120,'responses_written':0,'bytes_written':0}}}", null)]
        [InlineData("serverPlus", "0:custom_monitor|200 4 6 2 600 200 25",
            "{'accepted':200,'dropped':4,'active':6,'idle':2}", "{'total':600,'current':3}")]
        public void PlusStatsTypesParseTheirApiAnswers(string statsType, string expected, string json, string json2)
        {
            string dir = Path.Combine(Path.GetTempPath(), "nginxplus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string url = "file://" + Path.Combine(dir, "1.json");
                File.WriteAllText(Path.Combine(dir, "1.json"), json.Replace('\'', '"'));
                if (json2 != null)
                {
                    url += ",file://" + Path.Combine(dir, "2.json");
                    File.WriteAllText(Path.Combine(dir, "2.json"), json2.Replace('\'', '"'));
                }
                string[] lines = expected.Split(';');
                Assert.Equal(lines, RunMonitor("-U " + url + " -t nginxPlus -S " + statsType + " -i 1000 -V", lines.Length));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData("-t nginx -i 1000", false)]
        [InlineData("-U http://127.0.0.1/nginx_status -i 1000", false)]
        [InlineData("-U http://127.0.0.1/nginx_status -t nginx -K user -P secret -T 127.0.0.1:3128", true)]
        [InlineData("-V -U http://127.0.0.1/nginx_status -t nginx", true)]
        [InlineData("-U http://127.0.0.1/a,http://127.0.0.1/b -t nginxPlus -S serverPlus -L 1", false)]
        [InlineData("-U http://127.0.0.1/a -t nginxPlus -S upstream -L 1", true)]
        public void OptionChecks(string args, bool valid)
        {
            var monitor = new NginixMonitor(new WindowMonArgs(args, "1", true), new MonParameters(0, cmonUtils, cmonConfig), cmonUtils, null);
            Assert.Equal(valid, monitor.parseOption(CmonUtils.getCommandTokensList(args)));
        }

        private static List<string> RunMonitor(string args, int count)
        {
            return InboundMonitor.Run("91", "cm_nginx_monitor " + args, count, (w, mp) => new NginixMonitor(w, mp, cmonUtils, null));
        }

        // Answers one page per request, the last one from then on, until the listener is stopped.
        private static void ServePages(TcpListener listener, params string[] pages)
        {
            try
            {
                for (int i = 0; ; i++)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] buf = new byte[4096];
                        string head = "";
                        while (!head.Contains("\r\n\r\n"))
                        {
                            int n = stream.Read(buf, 0, buf.Length);
                            if (n <= 0) break;
                            head += Encoding.ASCII.GetString(buf, 0, n);
                        }
                        byte[] body = Encoding.ASCII.GetBytes(pages[Math.Min(i, pages.Length - 1)]);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(reply, 0, reply.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        // The Debian nginx on a free loopback port, from a configuration written into its own temp dir (stub_status at
        // /nginx_status, "ok" everywhere else), in the foreground as one process; killed and removed on Dispose.
        private sealed class NginxServer : IDisposable
        {
            private readonly string dir = Path.Combine(Path.GetTempPath(), "nginx-" + Guid.NewGuid().ToString("N"));
            private readonly Process process;
            public readonly string BaseUrl;
            public string StatusUrl => BaseUrl + "nginx_status";

            public NginxServer()
            {
                int port = ListenClient.FreePort();
                BaseUrl = "http://127.0.0.1:" + port + "/";
                Directory.CreateDirectory(dir);
                string tmp = Path.Combine(dir, "tmp");
                File.WriteAllText(Path.Combine(dir, "nginx.conf"), "daemon off;\nmaster_process off;\npid " + dir + "/nginx.pid;\n"
                    + "error_log " + dir + "/error.log;\nevents { worker_connections 64; }\nhttp {\n access_log off;\n"
                    + " client_body_temp_path " + tmp + ";\n proxy_temp_path " + tmp + ";\n fastcgi_temp_path " + tmp + ";\n"
                    + " uwsgi_temp_path " + tmp + ";\n scgi_temp_path " + tmp + ";\n server {\n  listen 127.0.0.1:" + port + ";\n"
                    + "  location /nginx_status { stub_status; }\n  location / { return 200 \"ok\\n\"; }\n }\n}\n");
                string nginx = File.Exists("/usr/sbin/nginx") ? "/usr/sbin/nginx" : "nginx";
                process = Process.Start(new ProcessStartInfo(nginx, "-e " + dir + "/error.log -p " + dir + " -c " + dir + "/nginx.conf") { UseShellExecute = false });
                for (int waited = 0; ; waited += 100)
                {
                    try { using (var c = new TcpClient()) c.Connect(IPAddress.Loopback, port); break; }
                    catch (SocketException) when (waited < 10000 && !process.HasExited) { Thread.Sleep(100); }
                }
            }

            public void Dispose()
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit(5000);
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }
    }
}
