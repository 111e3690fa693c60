using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ILRewriteProfilerHelper.Tests
{
    public class StartupHookTests
    {
        private static readonly string HelperDll = typeof(ProfilerHelper).Assembly.Location;

        // 002_agent/example, an app that does not ship the helper, run as a profiled app is run.
        [Fact]
        public void AppStartedWithTheHookResolvesTheHelperFromItsFolderAndRecordsTheRequest()
        {
            string log = Path.Combine(Path.GetTempPath(), "profilerbridge-example-" + Guid.NewGuid() + ".log");
            try
            {
                var (code, output) = RunExample(HelperDll, log);
                Assert.True(code == 0, output);
                Assert.Contains("resolved ILRewriteProfilerHelper.ProfilerHelper", output);
                Assert.Contains("from " + HelperDll, output);
                Bridge.InOrder(File.ReadAllLines(log).ToList(),
                    new[] { "startFP_Bridge", "url=/orders/42", "cookie=upstream-7-1" },
                    new[] { "SendToNDC_Bridge", "ENTRY Example.OrderService.LoadOrder" },
                    new[] { "SendToNDC_BridgeCore", "EXIT Example.OrderService.LoadOrder" },
                    new[] { "SendToNDC_Bridge", "ENTRY System.Net.Http.HttpClient.SendAsync", "backend=http|127.0.0.1|" },
                    new[] { "SendToNDC_Bridge", "EXIT System.Net.Http.HttpClient.SendAsync", "status=200", "backend=http|127.0.0.1|" },
                    new[] { "CaptureHttpReqRespHeaders", "resp status=200", "X-Stock=7 in stock; fp " },
                    new[] { "endFP_Bridge", "status=200" },
                    new[] { "freeTLSData", "status=200" });
            }
            finally
            {
                File.Delete(log);
            }
            Assert.Equal(1, RunExample(null, log).code);
        }

        private static (int code, string output) RunExample(string hook, string log)
        {
            string exampleDll = typeof(StartupHookTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ExampleDll").Value;
            var start = new ProcessStartInfo("dotnet", "\"" + exampleDll + "\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment.Remove("DOTNET_STARTUP_HOOKS");
            if (hook != null)
                start.Environment["DOTNET_STARTUP_HOOKS"] = hook;
            start.Environment["PROFILER_BRIDGE_LOG"] = log;
            start.Environment["PROFILER_BRIDGE_METHODS"] = "1=12:Microsoft.AspNetCore.Server.Kestrel.Core.Internal.Http.HttpProtocol.ProcessRequests;2=1:Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync;3=0:Example.OrderService.LoadOrder;4=4:System.Net.Http.HttpClient.SendAsync;5=3:Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext";
            using var process = Process.Start(start);
            var stderr = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "example did not end");
            return (process.ExitCode, output + stderr.Result);
        }
    }
}
