// Stand-in for the NDC controller, the server the CyreRa agent connects out to (CONTROLLER, BACKUP_NDC_HOST,
// SAAS_URL in cmon.env). It listens on 127.0.0.1 over TCP and WebSocket, tells connections apart by their first
// line, answers what the agent sends from its own state and a script file, and logs every line both ways.
// It contains no agent code: only the wire protocol (text lines ending in '\n', parameters "k=v;").
//
//   mono FakeNdc.exe [--tcp PORT] [--ws PORT] [--script FILE] [--log FILE] [--data DIR]
//                    [--app NAME] [--tier NAME] [--server NAME]
//
// PORT 0 picks a free port; the log names the ports taken ("listen tcp 127.0.0.1:PORT").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace FakeNdc
{
    // One agent connection (a TCP stream or a WebSocket session): lines in, lines out.
    class Conn
    {
        private static int count;
        public readonly string Name;
        public readonly string Transport;
        public string Kind = "new";
        public string TestRun;
        public string DataFile;
        public Action<string> Write;
        private readonly StringBuilder partial = new StringBuilder();

        public Conn(string transport, Action<string> write)
        {
            Transport = transport;
            Write = write;
            Name = transport.ToLower() + "#" + Interlocked.Increment(ref count);
        }

        public void Send(string line)
        {
            Ndc.Log(Name + " " + Kind + " > " + line);
            Write(line + "\n");
        }

        // WebSocket frames are joined and split on '\n' like the agent does
        public void Feed(string text)
        {
            partial.Append(text);
            string all = partial.ToString();
            int nl;
            while ((nl = all.IndexOf('\n')) >= 0)
            {
                Ndc.OnLine(this, all.Substring(0, nl).TrimEnd('\r'));
                all = all.Substring(nl + 1);
            }
            partial.Clear().Append(all);
        }
    }

    class WsSession : WebSocketBehavior
    {
        private Conn conn;

        protected override void OnOpen()
        {
            conn = new Conn("WS", Send);
            Ndc.Log(conn.Name + " open " + Context.RequestUri.AbsolutePath);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            conn.Feed(e.IsBinary ? Encoding.UTF8.GetString(e.RawData) : e.Data);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Ndc.Log(conn.Name + " " + conn.Kind + " closed");
        }
    }

    static class Ndc
    {
        private static readonly object sync = new object();
        private static TextWriter log = Console.Out;
        private static string scriptFile, dataDir = ".";
        private static string app = "Default", tier = "Default", server;
        private static int tcpPort = -1, wsPort = -1;
        private static WebSocketServer wsServer;
        private static readonly Dictionary<string, int> used = new Dictionary<string, int>();
        private static readonly HashSet<string> runningTests = new HashSet<string>();
        private static readonly Dictionary<string, int> heartBeats = new Dictionary<string, int>();

        static int Main(string[] args)
        {
            server = Dns.GetHostEntry(Dns.GetHostName()).HostName;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--tcp": tcpPort = int.Parse(v); break;
                    case "--ws": wsPort = int.Parse(v); break;
                    case "--script": scriptFile = v; break;
                    case "--log": log = TextWriter.Synchronized(new StreamWriter(v, true) { AutoFlush = true }); break;
                    case "--data": dataDir = v; break;
                    case "--app": app = v; break;
                    case "--tier": tier = v; break;
                    case "--server": server = v; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (tcpPort < 0 && wsPort < 0)
            {
                Console.Error.WriteLine("usage: FakeNdc.exe [--tcp PORT] [--ws PORT] [--script FILE] [--log FILE] [--data DIR] [--app A] [--tier T] [--server S]");
                return 2;
            }
            if (wsPort >= 0)
            {
                wsPort = wsPort == 0 ? FreePort() : wsPort;
                wsServer = new WebSocketServer(IPAddress.Loopback, wsPort);
                wsServer.Start();
                Log("listen ws 127.0.0.1:" + wsPort);
                AddWsPath(tier, server);
            }
            if (tcpPort >= 0)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, tcpPort);
                listener.Start();
                tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Log("listen tcp 127.0.0.1:" + tcpPort);
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // the path the agent's WebSocket URL has: /collector/cyrera/<app>/<tier>/<server>
        private static void AddWsPath(string toTier, string toServer)
        {
            string path = "/collector/cyrera/" + app + "/" + toTier + "/" + toServer;
            if (wsServer == null || wsServer.WebSocketServices[path] != null) return;
            wsServer.AddWebSocketService<WsSession>(path);
            Log("serve ws " + path);
        }

        private static void ServeTcp(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            Conn conn = new Conn("TCP", s => { byte[] b = Encoding.UTF8.GetBytes(s); lock (stream) stream.Write(b, 0, b.Length); });
            Log(conn.Name + " open " + client.Client.RemoteEndPoint);
            try
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) OnLine(conn, line);
            }
            catch (Exception e)
            {
                Log(conn.Name + " " + conn.Kind + " error " + e.Message);
            }
            Log(conn.Name + " " + conn.Kind + " closed");
            client.Close();
        }

        public static void Log(string text)
        {
            log.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
            log.Flush();
        }

        // k=v pairs of "prefix:k=v;k=v;..." (the value of msg= is the rest of the line)
        private static Dictionary<string, string> Params(string line)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            int colon = line.IndexOf(':');
            string rest = colon < 0 ? "" : line.Substring(colon + 1);
            while (rest.Length > 0)
            {
                if (rest.StartsWith("msg=")) { map["msg"] = rest.Substring(4); break; }
                int semi = rest.IndexOf(';');
                string pair = semi < 0 ? rest : rest.Substring(0, semi);
                int eq = pair.IndexOf('=');
                if (eq > 0) map[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                rest = semi < 0 ? "" : rest.Substring(semi + 1);
            }
            return map;
        }

        private static string Get(Dictionary<string, string> map, string key)
        {
            string v;
            return map.TryGetValue(key, out v) ? v : "";
        }

        // The next unused script line of a kind: "hello <line>", "session <line>", or a plain line (a poll answer).
        // The file is read again each time, so lines may be appended while the agent runs.
        private static string Next(string kind)
        {
            if (scriptFile == null || !File.Exists(scriptFile)) return null;
            int n;
            used.TryGetValue(kind, out n);
            foreach (string raw in File.ReadAllLines(scriptFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string lineKind = line.StartsWith("hello ") ? "hello" : line.StartsWith("session ") ? "session" : "poll";
                if (lineKind != kind) continue;
                if (n-- > 0) continue;
                used[kind] = used.ContainsKey(kind) ? used[kind] + 1 : 1;
                return kind == "poll" ? line : line.Substring(kind.Length + 1);
            }
            return null;
        }

        public static void OnLine(Conn c, string line)
        {
            lock (sync)
            {
                bool first = c.Kind == "new";
                if (first)
                {
                    c.Kind = line.StartsWith("cmon_ctrl_msg_req") ? "control" : line.StartsWith("qualatra_saas_auth_agent_msg_req") ? "saas"
                        : line.StartsWith("cmon_data_msg_req") ? "data" : line.StartsWith("cmon_post_data_req:type=6") ? "session"
                        : line.StartsWith("cmon_post_lps_rep") ? "lps" : "other";
                }
                Log(c.Name + " " + c.Kind + " < " + line);
                if (first) OnFirstLine(c, line);
                else if (c.Kind == "control") OnControl(c, line);
                else if (c.Kind == "data") OnData(c, line);
                else if (c.Kind == "session") OnSession(c, line);
                else if (c.Kind == "lps") File.AppendAllText(c.DataFile, line + "\n");
            }
        }

        private static void OnFirstLine(Conn c, string line)
        {
            Dictionary<string, string> p = Params(line);
            if (c.Kind == "control")
            {
                // the server-info reply names the agent as it named itself, unless the script says otherwise
                string reply = Next("hello") ?? "cmon_ctrl_msg_rep:tierName=" + Get(p, "tierName") + ";serverHost=" + Get(p, "Server") + ";instance=" + Get(p, "instance") + ";";
                SendReply(c, reply);
            }
            else if (c.Kind == "saas")
            {
                // the SaaS controller hands the agent on to this controller, over the protocol it came in on
                string reply = Next("hello") ?? "qualatra_saas_auth_agent_msg_rep:status=0;authtoken=" + Guid.NewGuid().ToString("N")
                    + ";projName=" + Get(p, "projectKey") + ";protocol=" + c.Transport + ";protoVer=1;host=127.0.0.1;port="
                    + (c.Transport == "TCP" ? tcpPort : wsPort) + ";";
                SendReply(c, reply);
            }
            else if (c.Kind == "data")
            {
                c.TestRun = Get(p, "testrun");
                c.Send(runningTests.Contains(c.TestRun) ? "cmon_data_msg_rep:result=OK;testrun=" + c.TestRun + ";"
                    : "Error;Test " + c.TestRun + " is not running");
            }
            else if (c.Kind == "session")
            {
                SendNext(c, "session");
            }
            else if (c.Kind == "lps")
            {
                // a product monitor's own connection: its lines are kept in <data>/lps_<TR>_<MonitorId>.txt
                c.DataFile = Path.Combine(dataDir, "lps_" + Get(p, "TR") + "_" + Get(p, "MonitorId") + ".txt");
            }
        }

        // reply lines may be several, separated by "\n" written as two characters in the script
        private static void SendReply(Conn c, string reply)
        {
            foreach (string line in reply.Split(new[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("cmon_ctrl_msg_rep"))
                {
                    Dictionary<string, string> p = Params(line);
                    AddWsPath(Get(p, "tierName"), Get(p, "serverHost"));
                }
                c.Send(line);
            }
        }

        private static void SendNext(Conn c, string kind)
        {
            string line = Next(kind);
            if (line != null) c.Send(line);
        }

        private static void OnControl(Conn c, string line)
        {
            if (!line.StartsWith("cmon_get_config_msg_req")) return;
            string answer = Next("poll") ?? "cmon_get_config_msg_resp:type=0;";
            foreach (string sent in answer.Split(new[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> p = Params(sent);
                string type = Get(p, "type"), tr = Get(p, "TR");
                if ((type == "1" || type == "2" || type == "4") && tr != "") runningTests.Add(tr);
                if (type == "5") runningTests.Remove(tr);
            }
            SendReply(c, answer);
        }

        // data connection: heartbeats are counted, everything else is kept in <data>/data_<testrun>.txt
        private static void OnData(Conn c, string line)
        {
            if (line.StartsWith("cmon_post_data_req:TS=") && line.EndsWith(";HB;"))
            {
                int n;
                heartBeats.TryGetValue(c.TestRun, out n);
                heartBeats[c.TestRun] = ++n;
                Log(c.Name + " data hb testrun=" + c.TestRun + " count=" + n);
                return;
            }
            File.AppendAllText(Path.Combine(dataDir, "data_" + c.TestRun + ".txt"), line + "\n");
        }

        // run-command session: the next "session" line goes when the session starts and after each command's end
        private static void OnSession(Conn c, string line)
        {
            if (line == "Command executed successfully" || line.StartsWith("Error:")) SendNext(c, "session");
        }
    }
}
