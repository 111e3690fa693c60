// The host's part of the native profiler, done by hand: the calls its injected IL makes around one ASP.NET Core
// request (ProcessRequestAsync ... DisposeContext), a plain method and an HttpClient.SendAsync callout to a local
// HttpListener. Run it with the startup hook and the stand-in profiler (stubs/profilerbridge), whose method
// table must give these ids the names and callout types below:
//   PROFILER_BRIDGE_METHODS="1=12:Microsoft.AspNetCore.Server.Kestrel.Core.Internal.Http.HttpProtocol.ProcessRequests;2=1:Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync;3=0:Example.OrderService.LoadOrder;4=4:System.Net.Http.HttpClient.SendAsync;5=3:Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext"
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

static class Program
{
    const uint ProcessRequests = 1;      // AGT_CT_FT_TLSDATA_FREE: frees the transaction on exit
    const uint ProcessRequestAsync = 2;  // AGT_CT_FT_HTTP_ENTRY: starts it
    const uint LoadOrder = 3;            // a plain method
    const uint SendAsync = 4;            // AGT_CT_FT_HTTP_CALLOUT
    const uint DisposeContext = 5;       // AGT_CT_FT_TX_EXIT: ends it

    delegate void Probe(uint methodId, long functionInfo, long aLocalVar, object args0, object args1, object args2, object args3, object args4);
    static Probe entered, exited;

    static int Main()
    {
        // Injected IL names ILRewriteProfilerHelper; this app does not ship it, the startup hook resolves it.
        Type helper = Type.GetType("ILRewriteProfilerHelper.ProfilerHelper, ILRewriteProfilerHelper");
        if (helper == null)
        {
            Console.Error.WriteLine("ILRewriteProfilerHelper not found: run with DOTNET_STARTUP_HOOKS=<helper folder>/ILRewriteProfilerHelper.dll");
            return 1;
        }
        Console.WriteLine("resolved " + helper.AssemblyQualifiedName + " from " + helper.Assembly.Location);
        entered = helper.GetMethod("MgdEnteredFunction64").CreateDelegate<Probe>();
        exited = helper.GetMethod("MgdExitedFunction64").CreateDelegate<Probe>();

        using HttpListener backend = StartBackend(out string backendUrl);

        // Kestrel's request loop: ProcessRequestAsync, then DisposeContext, on one thread.
        IntPtr loop = Enter(ProcessRequests, null, null, null);

        var context = new DefaultHttpContext();
        context.Request.Method = "GET";
        context.Request.Scheme = "http";
        context.Request.Host = new HostString("127.0.0.1:8080");
        context.Request.Path = "/orders/42";
        context.Request.QueryString = new QueryString("?full=1");
        context.Request.Headers["QualatraNDFPInstance"] = "upstream-7-1";
        object hostingContext = NewHostingContext(context);

        IntPtr request = Enter(ProcessRequestAsync, null, hostingContext, null);
        string order = OrderService_LoadOrder(42);
        var client = new HttpClient();
        var outgoing = new HttpRequestMessage(HttpMethod.Get, backendUrl + "stock/42");
        IntPtr callout = Enter(SendAsync, client, outgoing, null);
        HttpResponseMessage stock = client.SendAsync(outgoing).GetAwaiter().GetResult();
        Exit(SendAsync, callout, client, outgoing, null);
        context.Response.StatusCode = (int)stock.StatusCode;
        context.Response.ContentType = "application/json";
        context.Response.Headers["X-Stock"] = stock.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        Exit(ProcessRequestAsync, request, null, hostingContext, null);

        IntPtr dispose = Enter(DisposeContext, null, hostingContext, null);
        Exit(DisposeContext, dispose, null, hostingContext, null);

        Exit(ProcessRequests, loop, null, null, null);

        Console.WriteLine("request " + context.Request.Path + " answered " + context.Response.StatusCode + " with " + order
            + "; the profiler's log: " + Environment.GetEnvironmentVariable("PROFILER_BRIDGE_LOG"));
        return 0;
    }

    static string OrderService_LoadOrder(int id)
    {
        IntPtr local = Enter(LoadOrder, null, id, null);
        string order = "{\"order\":" + id + "}";
        Exit(LoadOrder, local, null, id, null);
        return order;
    }

    // The prologue and epilogue the profiler injects: aLocalVar is the address of a local the helper keeps the start time in.
    static IntPtr Enter(uint id, object args0, object args1, object args2)
    {
        IntPtr local = Marshal.AllocHGlobal(sizeof(long));
        entered(id, id, (long)local, args0, args1, args2, null, null);
        return local;
    }

    static void Exit(uint id, IntPtr local, object args0, object args1, object args2)
    {
        exited(id, id, (long)local, args0, args1, args2, null, null);
        Marshal.FreeHGlobal(local);
    }

    // What ASP.NET Core passes to ProcessRequestAsync and DisposeContext: HostingApplication.Context, holding the HttpContext.
    static object NewHostingContext(HttpContext httpContext)
    {
        Type type = Type.GetType("Microsoft.AspNetCore.Hosting.HostingApplication+Context, Microsoft.AspNetCore.Hosting", true);
        object hostingContext = Activator.CreateInstance(type, true);
        type.GetProperty("HttpContext").SetValue(hostingContext, httpContext);
        return hostingContext;
    }

    static HttpListener StartBackend(out string url)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                byte[] body = Encoding.UTF8.GetBytes("7 in stock; fp " + ctx.Request.Headers["QualatraNDFPInstance"]);
                ctx.Response.StatusCode = 200;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        });
        return listener;
    }
}
