/*
 * Wraps a call to a public instance method named "method2" on the given object so that the call is
 * timed and reported through the native bridge. method2 opens a flow with startFP_BridgeCore, then
 * takes the per-thread handle from getTlsData_Bridge. If that handle is empty, it only invokes the
 * target and returns. Otherwise it sends an entry record, invokes the target by reflection, sends
 * an exit record with the elapsed milliseconds and closes the flow with endFP_Bridge. The target's
 * return value is dropped. ProcessRequestAsync only logs and returns null.
 */
using System;
using System.Reflection;
using System.Net.WebSockets;
using System.Threading;
using Microsoft.AspNetCore.Http.Features; //already available in dll: Microsoft.AspNetCore.Http.Abstractions
using Microsoft.AspNetCore.Http; //already available in dll: Microsoft.AspNetCore.Http
using Microsoft.Extensions.Primitives;  // Available in file: Microsoft.Extensions.Primitives
using ILRewriteProfilerHelper; //already available in dll :ILRewriteProfilerHelper.dll

using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

using System.Net.Sockets;
using ProfilerHelper;

namespace Callouts
{
    public static class CoreCallout
    {
        public static void method2(Object sample,int a, int b, int opCode, int mdToken,long functionInfo)
        {
        NativeHelperBase.Log(NativeHelperBase.LL_Error, "Inside the wrapper of method2");
        Int64 waittime = 0;
        DateTime baseTime = new System.DateTime(1970,1,1,0,0,0);
        DateTime t1 = DateTime.UtcNow;    
        NativeHelperBase.Log(NativeHelperBase.LL_Error, "Inside the wrapper of method2");
        // A tick is 100 ns, so dividing by 10000 gives whole milliseconds since the Unix epoch.
        // This value is both the start timestamp for the flow and the baseline for the runtime
        // computed after the call.
        waittime = (t1-baseTime).Ticks /10000;
        IntPtr perThreadData = HelperThreadLocal.getTlsData();
        NativeMethods.startFP_BridgeCore(null,"method2","btStr",null,null,null,0,waittime);
        UInt64 functionInfoulong = (UInt64)functionInfo;
        // This handle, not the one read above, decides whether the call is reported.
        perThreadData = NativeMethods.getTlsData_Bridge();
        NativeHelperBase.Log(NativeHelperBase.LL_Error, "Inside the wrapper of method2");
        // Without a handle the target still runs with the same two arguments, but no entry, exit
        // or end record is sent.
        if(perThreadData == IntPtr.Zero) { sample.GetType().GetMethod("method2", BindingFlags.Instance | BindingFlags.Public).Invoke(sample, new Object[] {a, b}); return; }
        NativeHelperBase.Log(NativeHelperBase.LL_Error, "Inside the wrapper of method2");
        NativeMethods.SendToNDC_BridgeCore(perThreadData, functionInfoulong, NativeMethods.PD_CALLOUT_METHOD_ENTRY,"method2", -1, waittime,(UInt64)Thread.CurrentThread.ManagedThreadId,0, null, null, 0, 0);

        System.Type type = sample.GetType();
        System.Reflection.MethodInfo methodtoinvoke;
        methodtoinvoke = type.GetMethod("method2", BindingFlags.Instance | BindingFlags.Public);

        Object value1 = a;
        Object value2 = b;
        Object[] param = {value1, value2};

        // Exceptions from the target come back wrapped by reflection and leave before the exit and
        // end records are sent.
        Object result = methodtoinvoke.Invoke(sample, param);

        // This is the elapsed wall time in milliseconds. For example, a start at 1,000,000 ms and
        // a finish at 1,000,042 ms gives 42.
        Int64 runtime = (DateTime.UtcNow-baseTime).Ticks /10000 - waittime;
        NativeMethods.SendToNDC_BridgeCore(perThreadData,functionInfoulong,NativeMethods.PD_CALLOUT_METHOD_EXIT,"method2", -1, runtime,(UInt64)Thread.CurrentThread.ManagedThreadId,0, null, null, 0, 0);
               DateTime t = new System.DateTime(1970, 1, 1, 0, 0, 0);
                Int64 currentTimemin = (DateTime.UtcNow - t).Ticks / 10000;
        // The flow is closed with the current epoch-millisecond time as its end stamp.
        NativeMethods.endFP_Bridge(perThreadData, functionInfoulong, 0,currentTimemin);
        }

        public static object ProcessRequestAsync(object arg1, object arg2 , int opCode, int mdToken, long functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LL_Error, "Inside the wrapper of processRequestAsync");

            return null;
        }
    }
}
