using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace ILRewriteProfilerHelper.Tests
{
    public class WebTransactionTests
    {
        // The probes the profiler injects, around Kestrel's ProcessRequestAsync ... DisposeContext of one request.
        [Fact]
        public void RequestThroughMgdEnteredAndExited64IsOneTransactionFromStartToFree()
        {
            long mark = Bridge.Mark();
            var context = new DefaultHttpContext();
            context.Request.Method = "POST";
            context.Request.Path = "/orders/7";
            context.Request.Headers["QualatraNDFPInstance"] = "up-1-1";
            Type contextType = Type.GetType("Microsoft.AspNetCore.Hosting.HostingApplication+Context, Microsoft.AspNetCore.Hosting", true);
            object hosting = Activator.CreateInstance(contextType, true);
            contextType.GetProperty("HttpContext").SetValue(hosting, context);

            IntPtr loop = Enter(Bridge.ProcessRequests, null);
            IntPtr request = Enter(Bridge.ProcessRequestAsync, hosting);
            Exit(Bridge.Plain, Enter(Bridge.Plain, null), null);
            context.Response.StatusCode = 201;
            context.Response.Headers["X-Order"] = "7";
            Exit(Bridge.ProcessRequestAsync, request, hosting);
            Exit(Bridge.DisposeContext, Enter(Bridge.DisposeContext, hosting), hosting);
            Exit(Bridge.ProcessRequests, loop, null);

            var lines = Bridge.LinesSince(mark);
            Bridge.InOrder(lines,
                new[] { "startFP_Bridge", "url=/orders/7", "cookie=up-1-1", "method=POST" },
                new[] { "SendToNDC_Bridge", "ENTRY Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync", "url=/orders/7" },
                new[] { "SendToNDC_Bridge", "ENTRY Tests.Work.Plain" },
                new[] { "SendToNDC_BridgeCore", "EXIT Tests.Work.Plain" },
                new[] { "SendToNDC_Bridge", "EXIT Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync", "status=201" },
                new[] { "CaptureHttpReqRespHeaders", "resp status=201", "X-Order=7" },
                new[] { "endFP_Bridge", "status=201" },
                new[] { "freeTLSData", "status=201" });
            string tx = Bridge.TxOf(lines.First(l => l.StartsWith("startFP_Bridge")));
            Assert.Contains(" " + tx + " ", lines.First(l => l.StartsWith("freeTLSData")) + " ");
        }

        private static IntPtr Enter(ulong id, object args1)
        {
            IntPtr local = Marshal.AllocHGlobal(sizeof(long));
            ProfilerHelper.MgdEnteredFunction64((uint)id, (long)id, (long)local, null, args1, null, null, null);
            return local;
        }

        private static void Exit(ulong id, IntPtr local, object args1)
        {
            ProfilerHelper.MgdExitedFunction64((uint)id, (long)id, (long)local, null, args1, null, null, null);
            Marshal.FreeHGlobal(local);
        }
    }
}
