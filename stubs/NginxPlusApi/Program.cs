// Stand-in for the nginx Plus API (nginx Plus is a paid product): an HTTP server on 127.0.0.1:<port> in front of a
// real nginx. It answers the API paths the nginx monitor reads with numbers from the real nginx's stub_status
// counters and from the requests it has served and passed on itself; every other path is passed on to nginx.
//   /api/<v>/connections         accepted, dropped (accepted - handled), active (reading + writing), idle (waiting)
//   /api/<v>/http/requests       total, current (reading + writing)
//   /api/<v>/http/server_zones   zone "plus_api": the requests this server has served
//   /api/<v>/http/upstreams      upstream "nginx", one peer (the nginx): the requests passed on to it, stub_status
//                                reads included; the stub_status reads are its health checks
//   /api/<v>/http/caches         cache "stub_status": the stub_status page, kept for one second
// Run: dotnet run --project stubs/NginxPlusApi -- <port> <stub_status url, e.g. http://127.0.0.1:80/nginx_status>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

static class Program
{
    const long CacheMaxSize = 1 << 20;
    const int CacheValidMs = 1000;
    static readonly object Lock = new object();
    static Uri statusUrl;

    // server zone "plus_api"
    static long zoneRequests, zoneProcessing, zoneDiscarded, zoneReceived, zoneSent;
    static readonly long[] zoneResponses = new long[5];
    // upstream "nginx", its one peer and its health checks (the stub_status reads)
    static long peerRequests, peerActive, peerSent, peerReceived, peerFails, peerUnavail, checks, checkFails, unhealthy;
    static readonly long[] peerResponses = new long[5];
    static bool peerUp = true, lastPassed = true;
    // cache "stub_status"
    static string cachedBody;
    static DateTime cachedAt;
    static long hitResponses, hitBytes, missResponses, missBytes, missWritten, missBytesWritten,
        expiredResponses, expiredBytes, expiredWritten, expiredBytesWritten;

    static async Task Main(string[] args)
    {
        int port = int.Parse(args[0]);
        statusUrl = new Uri(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("nginx Plus API stand-in on 127.0.0.1:" + port + " in front of " + statusUrl);
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            byte[] head = ReadHead(stream);
            if (head == null)
            {
                lock (Lock) zoneDiscarded++;
                return;
            }
            lock (Lock) { zoneRequests++; zoneProcessing++; zoneReceived += head.Length; }
            byte[] response = null;
            try
            {
                string[] requestLine = Encoding.ASCII.GetString(head).Split("\r\n")[0].Split(' ');
                string path = requestLine.Length > 1 ? requestLine[1] : "/";
                response = path.StartsWith("/api/") ? Api(path) : Upstream(requestLine[0], path)
                    ?? Reply(502, "text/plain", Encoding.ASCII.GetBytes("nginx unreachable\n"));
                stream.Write(response);
            }
            catch (IOException) { }
            finally
            {
                lock (Lock)
                {
                    zoneProcessing--;
                    if (response != null) { zoneSent += response.Length; zoneResponses[Status(response) / 100 - 1]++; }
                }
            }
        }
    }

    // the request head up to its empty line, null when the connection ends before
    static byte[] ReadHead(NetworkStream stream)
    {
        var head = new MemoryStream();
        byte[] buf = new byte[4096];
        while (head.Length < 65536)
        {
            int n;
            try { n = stream.Read(buf, 0, buf.Length); } catch (IOException) { return null; }
            if (n <= 0) return null;
            head.Write(buf, 0, n);
            int end = Encoding.ASCII.GetString(head.ToArray()).IndexOf("\r\n\r\n");
            if (end >= 0) return head.ToArray().Take(end + 4).ToArray();
        }
        return null;
    }

    static int Status(byte[] response)
    {
        return int.Parse(Encoding.ASCII.GetString(response, 9, 3));
    }

    // passes a request on to the nginx; its whole response, null when it could not be had
    static byte[] Upstream(string method, string path)
    {
        byte[] request = Encoding.ASCII.GetBytes(method + " " + path + " HTTP/1.0\r\nHost: " + statusUrl.Authority + "\r\nConnection: close\r\n\r\n");
        lock (Lock) { peerRequests++; peerActive++; peerSent += request.Length; }
        try
        {
            using (var nginx = new TcpClient())
            {
                nginx.ReceiveTimeout = 5000;
                nginx.Connect(statusUrl.Host, statusUrl.Port);
                NetworkStream stream = nginx.GetStream();
                stream.Write(request);
                var response = new MemoryStream();
                stream.CopyTo(response);
                byte[] bytes = response.ToArray();
                int status = Status(bytes);
                lock (Lock) { peerReceived += bytes.Length; peerResponses[status / 100 - 1]++; peerUp = true; }
                return bytes;
            }
        }
        catch (Exception)
        {
            lock (Lock) { peerFails++; if (peerUp) peerUnavail++; peerUp = false; }
            return null;
        }
        finally
        {
            lock (Lock) peerActive--;
        }
    }

    // the stub_status counters (active, accepted, handled, requests, reading, writing, waiting) through the cache,
    // null when nginx does not answer
    static long[] StubStatus()
    {
        string body = null;
        lock (Lock)
        {
            if (cachedBody != null && (DateTime.UtcNow - cachedAt).TotalMilliseconds < CacheValidMs)
            {
                body = cachedBody;
                hitResponses++;
                hitBytes += body.Length;
            }
        }
        if (body == null)
        {
            byte[] response = Upstream("GET", statusUrl.PathAndQuery);
            bool passed = response != null && Status(response) == 200;
            lock (Lock)
            {
                checks++;
                if (!passed) { checkFails++; if (lastPassed) unhealthy++; }
                lastPassed = passed;
            }
            if (!passed) return null;
            string text = Encoding.ASCII.GetString(response);
            body = text.Substring(text.IndexOf("\r\n\r\n") + 4);
            lock (Lock)
            {
                bool written = body.Length <= CacheMaxSize;
                if (cachedBody == null)
                {
                    missResponses++; missBytes += body.Length;
                    if (written) { missWritten++; missBytesWritten += body.Length; }
                }
                else
                {
                    expiredResponses++; expiredBytes += body.Length;
                    if (written) { expiredWritten++; expiredBytesWritten += body.Length; }
                }
                if (written) { cachedBody = body; cachedAt = DateTime.UtcNow; }
            }
        }
        return Regex.Matches(body, "\\d+").Select(m => long.Parse(m.Value)).ToArray();
    }

    static Dictionary<string, long> Responses(long[] byClass)
    {
        var responses = new Dictionary<string, long>();
        for (int i = 0; i < byClass.Length; i++) responses[(i + 1) + "xx"] = byClass[i];
        responses["total"] = byClass.Sum();
        return responses;
    }

    static byte[] Api(string path)
    {
        string[] parts = path.Split('?')[0].Trim('/').Split('/', 3);
        string what = parts.Length == 3 ? parts[2] : "";
        object answer = null;
        if (what == "connections" || what == "http/requests")
        {
            long[] s = StubStatus();
            if (s == null) return Json(502, new { error = new { status = 502, text = "nginx stub_status unreachable" } });
            answer = what == "connections"
                ? new { accepted = s[1], dropped = s[1] - s[2], active = s[4] + s[5], idle = s[6] }
                : new { total = s[3], current = s[4] + s[5] };
        }
        else lock (Lock)
        {
            var none = new { responses = 0L, bytes = 0L };
            if (what == "http/server_zones")
                answer = new Dictionary<string, object> { ["plus_api"] = new { processing = zoneProcessing, requests = zoneRequests,
                    responses = Responses(zoneResponses), discarded = zoneDiscarded, received = zoneReceived, sent = zoneSent } };
            else if (what == "http/upstreams")
                answer = new Dictionary<string, object> { ["nginx"] = new { peers = new[] { new { id = 0, server = statusUrl.Authority,
                    name = statusUrl.Authority, backup = false, weight = 1, state = peerUp ? "up" : "unavail", active = peerActive,
                    requests = peerRequests, responses = Responses(peerResponses), sent = peerSent, received = peerReceived,
                    fails = peerFails, unavail = peerUnavail, health_checks = new { checks, fails = checkFails, unhealthy,
                    last_passed = lastPassed } } }, keepalive = 0, zombies = 0, zone = "nginx" } };
            else if (what == "http/caches")
                answer = new Dictionary<string, object> { ["stub_status"] = new { size = (long)(cachedBody?.Length ?? 0),
                    max_size = CacheMaxSize, cold = false, hit = new { responses = hitResponses, bytes = hitBytes }, stale = none,
                    updating = none, revalidated = none,
                    miss = new { responses = missResponses, bytes = missBytes, responses_written = missWritten, bytes_written = missBytesWritten },
                    expired = new { responses = expiredResponses, bytes = expiredBytes, responses_written = expiredWritten, bytes_written = expiredBytesWritten },
                    bypass = new { responses = 0L, bytes = 0L, responses_written = 0L, bytes_written = 0L } } };
        }
        if (answer == null) return Json(404, new { error = new { status = 404, text = "path not found", code = "PathNotFound" } });
        return Json(200, answer);
    }

    static byte[] Json(int status, object answer)
    {
        return Reply(status, "application/json", JsonSerializer.SerializeToUtf8Bytes(answer));
    }

    static byte[] Reply(int status, string contentType, byte[] body)
    {
        string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Gateway";
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + contentType
            + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        return head.Concat(body).ToArray();
    }
}
