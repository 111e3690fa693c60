using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using ILRewriteProfilerHelper;
using Microsoft.AspNetCore.Http;
using Xunit;

// Tests read the one log of the stand-in profiler: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ILRewriteProfilerHelper.Tests
{
    // The stand-in profiler (stubs/profilerbridge, built into the output folder) as these tests set it up:
    // its settings come from the environment, which must hold them before its first call.
    static class Bridge
    {
        public const ulong ProcessRequestAsync = 1, DisposeContext = 2, Plain = 3, ProcessRequests = 5,
            HttpClientSend = 4, HttpWebRequestGetResponse = 6, NpgsqlExecuteReader = 10, DbExecuteDbDataReader = 11,
            IDbExecuteReader = 12, SqlExecuteReader = 13, OracleExecuteReader = 14, SqlRunExecuteReader = 15, DbExecuteScalar = 16;

        public static readonly string LogPath = Path.Combine(AppContext.BaseDirectory, "profilerbridge-tests.log");

        [DllImport("libc", CharSet = CharSet.Ansi)]
        private static extern int setenv(string name, string value, int overwrite);

        [ModuleInitializer]
        internal static void Configure()
        {
            File.Delete(LogPath);
            setenv("PROFILER_BRIDGE_LOG", LogPath, 1);
            setenv("PROFILER_BRIDGE_METHODS", string.Join(";",
                "1=1:Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync",
                "2=3:Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext",
                "3=0:Tests.Work.Plain",
                "4=4:System.Net.Http.HttpClient.SendAsync",
                "5=12:Microsoft.AspNetCore.Server.Kestrel.Core.Internal.Http.HttpProtocol.ProcessRequests",
                "6=4:System.Net.HttpWebRequest.GetResponse",
                "10=6:Npgsql.NpgsqlCommand.ExecuteReader",
                "11=6:System.Data.Common.DbCommand.ExecuteDbDataReader",
                "12=6:System.Data.IDbCommand.ExecuteReader",
                "13=6:Microsoft.Data.SqlClient.SqlCommand.ExecuteReader",
                "14=8:Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader",
                "15=6:Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader",
                "16=6:System.Data.Common.DbCommand.ExecuteScalar"), 1);
        }

        public static long Mark()
        {
            return File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;
        }

        public static List<string> LinesSince(long mark)
        {
            using var stream = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            stream.Seek(mark, SeekOrigin.Begin);
            return new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // Each line must hold all its parts, and come after the line found for the one before.
        public static void InOrder(List<string> lines, params string[][] expected)
        {
            int at = 0;
            foreach (string[] parts in expected)
            {
                int found = lines.FindIndex(at, l => parts.All(l.Contains));
                Assert.True(found >= 0, "no line with [" + string.Join("] [", parts) + "] after line " + at + " of:\n" + string.Join("\n", lines));
                at = found + 1;
            }
        }

        // A web transaction started the way the HTTP entry handler starts it.
        public static IntPtr StartTransaction(string url)
        {
            var context = new DefaultHttpContext();
            context.Request.Path = url;
            int rfp = 0;
            return HelperThreadLocal.getTlsData(context, null, url, null, ref rfp);
        }

        public static string TxOf(string line)
        {
            return line.Split(' ').First(p => p.StartsWith("tx="));
        }
    }

    // A local HTTP server: /ok answers 200, /fail 500, anything else 404.
    sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public LocalServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string path = ctx.Request.Url.AbsolutePath;
                    ctx.Response.StatusCode = path == "/ok" ? 200 : path == "/fail" ? 500 : 404;
                    byte[] body = Encoding.UTF8.GetBytes(path);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
