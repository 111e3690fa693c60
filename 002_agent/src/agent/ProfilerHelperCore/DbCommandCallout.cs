/*
 * Wraps DbCommand's reader, non-query and scalar execution so that each real database call is
 * bracketed by an entry record and an exit record, both sent through
 * NativeMethods.SendToNDC_BridgeCore. Each wrapper runs in three stages. First, an entry block
 * whose failures are at most logged. Second, the real call, with any exception it throws held in a
 * local. Third, an exit block, after which the held exception is rethrown through
 * ExceptionDispatchInfo so its original stack trace is kept. The entry record carries a timestamp
 * in milliseconds since 1970-01-01, and the exit record carries the elapsed milliseconds since
 * that timestamp.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Threading;
using Microsoft.AspNetCore.Http.Features; //already available in dll: Microsoft.AspNetCore.Http.Abstractions
using Microsoft.AspNetCore.Http; //already available in dll: Microsoft.AspNetCore.Http
using Microsoft.Extensions.Primitives;  // Available in file: Microsoft.Extensions.Primitives
using ILRewriteProfilerHelper; //already available in dll :ILRewriteProfilerHelper.dll

using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Net.Sockets;
using ProfilerHelper;

namespace Callouts
{
    public static class DbCommandCallout
    {
        private const string CalloutName = "DbCommandCallout";

        /// <summary>
        /// The behavior argument arrives as an Int32 and is cast to CommandBehavior before the
        /// call. Unlike the other two wrappers, this one sends its entry record without testing
        /// isCallOut, and the record's text is empty.
        /// </summary>
        public static object ExecuteDbDataReader(object @this, Int32 behavior, int opCode, int mdToken, Int32 functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LL_Info, "Inside the wrapper of ExecuteDbDataReader of class DBCommand");
            DbCommand cmd = (DbCommand)@this;
            UInt64 correlationId = 0;
            Int64 t0 = 0;
            // A tick is 100 ns, so dividing the ticks since this epoch by 10000 gives
            // milliseconds. For example, 1.5 s is 15,000,000 ticks, which becomes 1500.
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0);
            try
            {
                correlationId = (UInt64)functionInfo;
                Int64 callout = NativeMethods.isCallOut(correlationId);
                IntPtr perThreadData = HelperThreadLocal.getTlsData();

                t0 = (DateTime.UtcNow - beginTime).Ticks / 10000;
                NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_ENTRY, "", -1, t0, (UInt64)Thread.CurrentThread.ManagedThreadId, 0/* No CPU time */, null, null, 0, 0);
            }
            catch (Exception ex)
            {
                // The stack trace is built only when the log level admits errors.
                // GetFileLineNumber yields 0 when no symbol information is available.
                if (NativeMethods.getLogLevel() >= NativeHelperBase.LL_Error)
                {
                    var st = new StackTrace(ex, true);
                    var line = st.GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "-----line no=" + line);
                }
            }

            object r = null;
            Exception targetError = null;
            try
            {
                // ExecuteDbDataReader is a non-public instance method on DbCommand, so it is
                // reached through reflection, and Invoke dispatches to the provider's override.
                // DoNotWrapExceptions makes the provider's own exception surface instead of a
                // TargetInvocationException.
                r = typeof(DbCommand).GetMethod("ExecuteDbDataReader", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmd, BindingFlags.DoNotWrapExceptions, null, new object[] { (System.Data.CommandBehavior)behavior }, null);
            }
            catch (Exception e)
            {
                // The exception is held rather than thrown at once, so that the exit record is
                // still attempted.
                targetError = e;
            }

            // Call exit
            try
            {
                // Runtime for entry callout
                Int64 entryCPuTime = (DateTime.UtcNow - beginTime).Ticks / 10000 - t0;
                // When the per-thread pointer is zero, no exit record is sent and r is returned.
                // That return still passes through the finally block below.
                IntPtr perThreadData = HelperThreadLocal.getTlsData();
                if (perThreadData == IntPtr.Zero) /* Because of Run time Bypass */
                {
                    return r;
                }

                int cpuTimeFlag = 0;
                // The exit record carries an empty text, matching the entry record.
                NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_EXIT, "", -1, entryCPuTime, (UInt64)Thread.CurrentThread.ManagedThreadId, cpuTimeFlag, null, null, 0, 0);
            }
            catch (Exception ex)
            {
                var st = new StackTrace(ex, true);
                var line = st.GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "------line no=" + line);
            }
            finally
            {
                // also when the exit is skipped above
                if (targetError != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            }
            // This line is reached only when the real call did not throw.
            return r;
        }

        /// <summary>
        /// This wrapper reads CommandText by reflection on the instance's runtime type. It sends
        /// the entry record only when isCallOut returns nonzero, and it calls the public
        /// ExecuteNonQuery directly.
        /// </summary>
        public static int ExecuteNonQuery(object @this, int opCode, int mdToken, int functionInfo)
        {
            Type type = @this.GetType();
            UInt64 correlationId = 0;
            Int64 t = 0;
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0);

            try
            {
                correlationId = (UInt64)functionInfo;
                Int64 callout = NativeMethods.isCallOut(correlationId);
                IntPtr perThreadData = HelperThreadLocal.getTlsData();

                if (callout != 0)
                {
                    string commandText = (string)type.GetProperty("CommandText").GetValue(@this, null);
                    // A null or empty CommandText is sent unchanged. Longer text is cut to its
                    // first 2048 characters, so a 5000-character statement sends characters 0
                    // through 2047.
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        if (commandText.Length > 2048)
                        {
                            commandText = commandText.Substring(0, 2048);
                        }
                    }

                    // t also acts as a flag: it is nonzero only once this line has run. If the
                    // send that follows throws, t stays set and the exit record is still sent.
                    t = (DateTime.UtcNow - beginTime).Ticks / 10000;
                    NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_ENTRY,commandText, -1, t, (UInt64)Thread.CurrentThread.ManagedThreadId, 0/* No CPU time */, null, null, 0, 0);
                }
            }
            catch (Exception ex)
            {
                if (NativeMethods.getLogLevel() >= NativeHelperBase.LL_Error)
                {
                    var st = new StackTrace(ex, true);
                    var line = st.GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "-----line no=" + line);
                }
            }

            int r = default(int);
            Exception targetError = null;
            try
            {
                // The call is virtual, so it runs the provider's override.
                r = ((DbCommand)@this).ExecuteNonQuery();
            }
            catch (Exception e)
            {
                targetError = e;
            }

            try
            {
                // Runtime for entry callout
                Int64 entryCPuTime = (DateTime.UtcNow - beginTime).Ticks / 10000 - t;

                IntPtr perThreadData = HelperThreadLocal.getTlsData();
                // The exit record is sent only when the entry path set t, and it carries
                // ND_BE_NAME instead of the command text. Unlike the reader wrapper, this one does
                // not test the per-thread pointer for zero.
                if (t != 0)
                    NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_EXIT,NativeHelperBase.ND_BE_NAME, -1, entryCPuTime, (UInt64)Thread.CurrentThread.ManagedThreadId, 0/* No CPU time */, null, null, 0, 0);
            }
            catch (Exception ex)
            {
                var st = new StackTrace(ex, true);
                var line = st.GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "------line no=" + line);
            }
            // The rethrow sits after the exit block rather than in a finally. It is still reached,
            // because that block catches every exception.
            if (targetError != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            return r;
        }

        /// <summary>
        /// ExecuteScalar mirrors ExecuteNonQuery step for step: a guarded entry with truncated
        /// CommandText, then the direct call, then an exit record gated on t.
        /// </summary>
        public static Object ExecuteScalar(object @this, int opCode, int mdToken, int functionInfo)
        {
            Type type = @this.GetType();
            UInt64 correlationId = 0;
            Int64 t = 0;
            DateTime beginTime = new System.DateTime(1970, 1, 1, 0, 0, 0); 
            try
            {
                correlationId = (UInt64)functionInfo;
                Int64 callout = NativeMethods.isCallOut(correlationId);
                IntPtr perThreadData = HelperThreadLocal.getTlsData();

                if (callout != 0)
                {
                    // The property is looked up on the runtime type, so a provider's CommandText
                    // is read. Any failure in the lookup is caught and logged below.
                    string commandText = (string)type.GetProperty("CommandText").GetValue(@this, null);
                    if (!string.IsNullOrEmpty(commandText))
                    {
                        if (commandText.Length > 2048)
                        {
                            commandText = commandText.Substring(0, 2048);
                        }
                    }

                    // As in ExecuteNonQuery, a nonzero t marks that the entry record was
                    // attempted.
                    t = (DateTime.UtcNow - beginTime).Ticks / 10000;
                    NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_ENTRY, commandText, -1, t, (UInt64)Thread.CurrentThread.ManagedThreadId, 0/* No CPU time */, null, null, 0, 0);
                }
            }
            catch (Exception ex)
            {
                if (NativeMethods.getLogLevel() >= NativeHelperBase.LL_Error)
                {
                    var st = new StackTrace(ex, true);
                    var line = st.GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "-----line no=" + line);
                }
            }

            object r = default(object);
            Exception targetError = null;
            try
            {
                r = ((DbCommand)@this).ExecuteScalar();
            }
            catch (Exception e)
            {
                targetError = e;
            }

            try
            {
                // Runtime for entry callout
                Int64 entryCPuTime = (DateTime.UtcNow - beginTime).Ticks / 10000 - t;
                IntPtr perThreadData = HelperThreadLocal.getTlsData();
                // When isCallOut returned zero, t stays 0, and neither record is sent for this
                // call.
                if (t != 0)
                    NativeMethods.SendToNDC_BridgeCore(perThreadData, correlationId, NativeMethods.PD_CALLOUT_METHOD_EXIT, NativeHelperBase.ND_BE_NAME, -1, entryCPuTime, (UInt64)Thread.CurrentThread.ManagedThreadId, 0/* No CPU time */, null, null, 0, 0);
            }
            catch (Exception ex)
            {
                var st = new StackTrace(ex, true);
                var line = st.GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LL_Error, "Exception in : " + ex.Message + "------line no=" + line);
            }
            // A held database exception is rethrown here with its original stack trace. Otherwise
            // the scalar value, which may be null, is returned.
            if (targetError != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            return r;
        }
    }
}
