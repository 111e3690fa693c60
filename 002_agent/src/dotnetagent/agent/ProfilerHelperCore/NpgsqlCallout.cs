/*
 * Wraps a command's ExecuteReader(CommandBehavior) overload, calling it by reflection with
 * CommandBehavior.Default, and reports start and end events to the native side around it. The
 * result of isCallOut is ignored, so both events are attempted on every call. Any exception from
 * finding or invoking the method is held until the end event has been sent, then rethrown with its
 * original stack trace. A TargetInvocationException that has an inner exception is unwrapped
 * first.
 */
using System;
using static ILRewriteProfilerHelper.HelperThreadLocal;
using static ILRewriteProfilerHelper.NativeHelperBase;
using static ILRewriteProfilerHelper.NativeMethods;
using System.Diagnostics;
using ILRewriteProfilerHelper;
using System.Threading;
using System.Reflection;

namespace Callouts
{
    public static class NpgsqlCallout
    {
        public static object ExecuteReader(object @this, int opCode, int mdToken, int functionInfo)
        {
            Log(0, "Inside the wrapper ExecuteReader of class NpgsqlCommand");
            Type type = @this.GetType();
            ulong info = 0;
            long reqTimeStamp = 0;
            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);


            Log(2, "After Initialisation of ExecuteReader of class NpgsqlCommand");
            try
            {
                info = (ulong)functionInfo;
                isCallOut(info);
                IntPtr ptr = getTlsData();

                Log(2, "After getting TLSdata in Wrapper of ExecuteReader");

                // Stamped in ms since the Unix epoch; if an earlier step throws, it stays 0.
                reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;

                Log(2, "Before SendToNDC_BridgeCore");

                SendToNDC_BridgeCore(ptr, info, 0, "", -1, reqTimeStamp, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
            }
            catch (Exception e)
            {
                if (NativeHelperBase.getLogLevel() >= 0)
                {

                    int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    Log(0, "Exception in Npgsql : " + e.Message + "-----line no=" + nLines);
                }
            }


            Log(2, "Before target method call of ExecuteReader");

            object returnValue = null;
            Exception targetError = null;
            MethodInfo currMethod=null;
            try
            {
                // DeclaredOnly limits the search to methods declared on the runtime type itself,
                // not inherited ones, and the type array matches only an overload with exactly one
                // CommandBehavior parameter.
                currMethod = type.GetMethod("ExecuteReader", BindingFlags.Instance | BindingFlags.Public| BindingFlags.DeclaredOnly, null,
                                           new Type[] { typeof(System.Data.CommandBehavior) }, null);
                if (currMethod != null)
                {
                    // The wrapper receives no behavior argument, so Default is always passed.
                    returnValue = currMethod.Invoke(@this, new object[] { System.Data.CommandBehavior.Default });
                }
                else
                {
                    // When no such overload is declared, nothing runs, null is returned, and both
                    // events are still sent.
                    Log(0, "currMethod is definitely null.");
                }
                Log(2, "After target method call of ExecuteReader");
            }
            catch (Exception e) {
                Log(0, "Exception in Npgsql : " + e.Message);
                // Reflection wraps the target's exceptions in TargetInvocationException; taking
                // the inner one lets callers see the command's own exception type, while errors
                // from GetMethod are kept as they are.
                targetError = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
            }
            try
            {
                // Elapsed ms since the start event, taken after the target finished or failed.
                long resquestResponseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;
                IntPtr ptr = getTlsData();
                SendToNDC_BridgeCore(ptr, info, 1, ND_BE_NAME, -1, resquestResponseTime, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
                Log(2, "After calling SendToNDC_BridgeCore in wrapper of ExecuteReader");

            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }
            // Rethrowing after the end event keeps a failed call measured and lets the caller
            // still see the failure.
            if (targetError != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            return returnValue;
        }
    }
}
