#!/bin/bash
# Builds the stand-in profiler, the helper and this example, runs the example as a profiled app would run
# (startup hook + profiler library + method table), and prints the profiler's log without its lookups.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/../.." && pwd)"
gcc -shared -fPIC -O2 -Wall -o "$ROOT/stubs/profilerbridge/libILRewriteProfiler.so" "$ROOT/stubs/profilerbridge/profilerbridge.c" -lpthread
dotnet build -v q -nologo "$ROOT/002_agent/ILRewriteProfilerHelper.csproj" >/dev/null
dotnet build -v q -nologo "$ROOT/002_agent/example/Example.csproj" >/dev/null

export LD_LIBRARY_PATH="$ROOT/stubs/profilerbridge"
export DOTNET_STARTUP_HOOKS="$ROOT/002_agent/bin/Debug/net10.0/ILRewriteProfilerHelper.dll"
export PROFILER_BRIDGE_LOG="${PROFILER_BRIDGE_LOG:-/tmp/profilerbridge.log}"
export PROFILER_BRIDGE_METHODS="1=12:Microsoft.AspNetCore.Server.Kestrel.Core.Internal.Http.HttpProtocol.ProcessRequests;2=1:Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync;3=0:Example.OrderService.LoadOrder;4=4:System.Net.Http.HttpClient.SendAsync;5=3:Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext"
rm -f "$PROFILER_BRIDGE_LOG"
dotnet "$ROOT/002_agent/example/bin/Debug/net10.0/example.dll"
grep -vE '^(getTlsData_Bridge|getName|isCallOut|get_configBEName|getLogLevel) ' "$PROFILER_BRIDGE_LOG"
