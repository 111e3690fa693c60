/*
 * Wraps five command entry points with the same begin/end reporting: the non-public four-argument
 * RunExecuteReader, ExecuteScalar, parameterless ExecuteReader, ExecuteReader with a
 * CommandBehavior, and ExecuteNonQuery. Each wrapper follows one order. It asks isCallOut whether
 * the function is traced, then sends a Begin record holding the truncated CommandText and a start
 * time in Unix-epoch milliseconds. Next it invokes the real member by reflection on the instance's
 * runtime type and sends an End record with the elapsed milliseconds. Last, it rethrows whatever
 * the target raised. Reporting failures are caught inside the wrapper, so they do not take the
 * place of the target's result. All state is local to one call, and the thread-local data handle
 * is fetched again before each record.
 */
using ILRewriteProfilerHelper;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Net.Http;
using System.Data;
using System.Diagnostics;

namespace Callouts
{
    public static class SqlCommandCallout
    {
        private const string CalloutName = "SqlCommand";

        /// <summary>
        /// cmdBehavior, runBehavior, returnStream and method are the target's own four arguments,
        /// forwarded in that order. functionInfo identifies the call in both records, while opCode
        /// and mdToken are not read.
        /// </summary>
        public static Object RunExecuteReader(Object __this, int cmdBehavior, int runBehavior, bool returnStream, String method, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Information, "Inside wrapper for RunExecuteReader.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            NativeHelperBase.Log(LogLevel.Information, "After initialization in Wrapper of RunExecuteReader.");

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                // A zero result, or an exception thrown here, leaves callout at 0. In that case
                // only the target call runs and no records are sent.
                callout = NativeMethods.isCallOut(myFunctionInfo);
                NativeHelperBase.Log(LogLevel.Information, "Callout is " + callout);
                IntPtr SqlCommandTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of RunExecuteReader.");

                if (callout != 0)
                {
                    // The property is looked up by name on the runtime type, so any command type
                    // exposing a string CommandText works.
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    // A 3000-character statement is cut to its first 2048 characters. Null or
                    // empty text is sent as is.
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    // Kept in an outer variable so the End step can subtract it. For example, 5000
                    // at start and 5040 at end gives 40 ms.
                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    // Sends the thread-local handle, the function id, the Begin marker, the text,
                    // the start time and the managed thread id. The remaining arguments are fixed
                    // values.
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
                }
            }
            catch (Exception exp)
            {
                // Failures while preparing the Begin record are logged only when the native log
                // level is at least Information.
                if (NativeMethods.getLogLevel() >= (int)LogLevel.Information)
                {
                    int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "-----line no=" + iLineNumber);
                }
            }

            NativeHelperBase.Log(LogLevel.Information, "Before target method call of RunExecuteReader");

            Object result = null;
            Exception invokeError = null;

            // The target is not public, so the non-public instance methods are scanned for this
            // name with exactly four parameters. Array.Find keeps the first match. If it finds
            // none, the call is skipped and null is returned.
            MethodInfo currMethod = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic), m => m.Name == "RunExecuteReader" && m.GetParameters().Length == 4);

            if (currMethod != null)
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod not null.");
                try
                {
                    // Arguments are passed in the order the wrapper received them.
                    result = currMethod.Invoke(__this, new object[] { cmdBehavior, runBehavior, returnStream, method });
                }
                catch (TargetInvocationException tie)
                {
                    // Unwraps the reflection wrapper so the caller later sees the target's own
                    // exception type.
                    invokeError = tie.InnerException ?? tie;
                }
            }
            else
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod is definitely null.");
            }
            NativeHelperBase.Log(LogLevel.Information, "After target method call of RunExecuteReader");
            try
            {
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                // When callout is 0, the start time is still 0 here, but the End record below is
                // not sent in that case.
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                IntPtr SqlCommandEndTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of RunExecuteReader.");

                // The End record carries ND_BE_NAME where Begin carried the command text, and
                // elapsed milliseconds where Begin carried the start time.
                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }
            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }

            if (invokeError != null)
            {
                // The stack trace is preserved, and a failed call has already been timed and
                // reported by this point.
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            return result;


        }



        /// <summary>
        /// Returns the object produced by the public parameterless ExecuteScalar, or null when no
        /// such method is found.
        /// </summary>
        public static Object ExecuteScalar(Object __this, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Information, "Inside wrapper for ExecuteScalar.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            NativeHelperBase.Log(LogLevel.Information, "After initialization in Wrapper of ExecuteScalar.");

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                callout = NativeMethods.isCallOut(myFunctionInfo);
                NativeHelperBase.Log(LogLevel.Information, "Callout is " + callout);
                IntPtr SqlCommandTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteScalar.");

                if (callout != 0)
                {
                    // Read only when tracing is on, so untraced calls skip the reflection lookup.
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
                }
            }
            catch (Exception exp)
            {
                if (NativeMethods.getLogLevel() >= (int)LogLevel.Information)
                {
                    int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "-----line no=" + iLineNumber);
                }
            }


            NativeHelperBase.Log(LogLevel.Information, "Before target method call of ExecuteScalar");

            Object result = null;
            Exception invokeError = null;

            // Type.EmptyTypes restricts the match to the overload with no parameters.
            MethodInfo currMethod = type.GetMethod("ExecuteScalar", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);

            if (currMethod != null)
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod not null.");
                try
                {
                    result = currMethod.Invoke(__this, new object[] { });
                }
                catch (TargetInvocationException tie)
                {
                    // The exception is held, not thrown, so the End record below still goes out.
                    invokeError = tie.InnerException ?? tie;
                }
            }
            else
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod is definitely null.");
            }
            NativeHelperBase.Log(LogLevel.Information, "After target method call of ExecuteScalar");
            try
            {
                // Measured after the target returns or fails, so the elapsed time covers the whole
                // target call.
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                IntPtr SqlCommandEndTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteScalar.");

                // The End record is sent only for traced functions, matching the Begin record sent
                // earlier.
                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }
            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }

            if (invokeError != null)
            {
                // Rethrowing here keeps the caller's view of the exception the same as without the
                // wrapper.
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            return result;
        }

        /// <summary>
        /// Follows the same begin/invoke/end order for the parameterless public ExecuteReader, with
        /// fewer progress log lines. The entry message is logged at Severe level.
        /// </summary>
        public static Object ExecuteReader(Object __this, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Severe, "Inside wrapper for ExecuteReader.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                callout = NativeMethods.isCallOut(myFunctionInfo);

                IntPtr SqlCommandTlsData = HelperThreadLocal.getTlsData();

                if (callout != 0)
                {
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    // The Begin record is skipped entirely when isCallOut returned 0.
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
                }
            }
            catch (Exception exp)
            {
                if (NativeMethods.getLogLevel() >= (int)LogLevel.Information)
                {
                    int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "-----line no=" + iLineNumber);
                }
            }

            Object result = null;
            Exception invokeError = null;

            // If no parameterless public ExecuteReader exists, result stays null and only a log
            // line is written.
            MethodInfo currMethod = type.GetMethod("ExecuteReader", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);

            if (currMethod != null)
            {
                try
                {
                    result = currMethod.Invoke(__this, new object[] { });
                }
                catch (TargetInvocationException tie)
                {
                    invokeError = tie.InnerException ?? tie;
                }
            }
            else
            {
                NativeHelperBase.Log(LogLevel.Information, "Invoked method for ExecuteReader is null.");
            }
            try
            {
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                // The thread-local handle is fetched again rather than reusing the one from the
                // Begin step.
                IntPtr SqlCommandEndTlsData = HelperThreadLocal.getTlsData();
                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }
            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }

            if (invokeError != null)
            {
                // The target's exception is raised only after both reporting steps have run.
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            return result;
        }


        /// <summary>
        /// cmdBehavior arrives as an int and is converted to CommandBehavior before it is forwarded
        /// to the one-argument ExecuteReader.
        /// </summary>
        public static Object ExecuteReaderWithBehavior(Object __this, int cmdBehavior, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Severe, "Inside wrapper for ExecuteReaderWithBehavior.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                callout = NativeMethods.isCallOut(myFunctionInfo);

                IntPtr SqlCommandTlsData = HelperThreadLocal.getTlsData();

                if (callout != 0)
                {
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
                }
            }
            catch (Exception exp)
            {
                if (NativeMethods.getLogLevel() >= (int)LogLevel.Information)
                {
                    int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "-----line no=" + iLineNumber);
                }
            }

            Object result = null;
            Exception invokeError = null;
            // Matches only the public overload taking exactly one CommandBehavior.
            MethodInfo currMethod = type.GetMethod("ExecuteReader", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(CommandBehavior) }, null);
            try
            {
                // The cast turns the int into the enum value, so 0 is passed as
                // CommandBehavior.Default.
                result = currMethod.Invoke(__this, new object[] { (CommandBehavior)cmdBehavior });
            }
            catch (TargetInvocationException tie)
            {
                // The exception is held so the End record is sent before it is rethrown.
                invokeError = tie.InnerException ?? tie;
            }

            try
            {
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                IntPtr SqlCommandEndTlsData = HelperThreadLocal.getTlsData();
                // Records are paired: End is sent only under the same callout check as Begin.
                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }
            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }

            if (invokeError != null)
            {
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            return result;
        }


        /// <summary>
        /// Returns the int produced by the public parameterless ExecuteNonQuery, or 0 when no
        /// matching method exists.
        /// </summary>
        public static int ExecuteNonQuery(Object __this, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Information, "Inside wrapper for ExecuteNonQuery.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            NativeHelperBase.Log(LogLevel.Information, "After initialization in Wrapper of ExecuteNonQuery.");

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                callout = NativeMethods.isCallOut(myFunctionInfo);
                NativeHelperBase.Log(LogLevel.Information, "Callout is " + callout);
                IntPtr SqlCommandTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteNonQuery.");

                if (callout != 0)
                {
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    // The start time is stored before the Begin record is sent, so a failure while
                    // sending still leaves a start time for the End record.
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
                }
            }
            catch (Exception exp)
            {
                if (NativeMethods.getLogLevel() >= (int)LogLevel.Information)
                {
                    int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "-----line no=" + iLineNumber);
                }
            }

            NativeHelperBase.Log(LogLevel.Information, "Before target method call of ExecuteNonQuery");

            // 0 is returned unchanged when the target method is not found.
            int result = 0;
            Exception invokeError = null;
            MethodInfo currMethod = type.GetMethod("ExecuteNonQuery", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (currMethod != null)
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod not null.");
                try
                {
                    // An unboxing cast, so the target must return a boxed int.
                    result = (int)currMethod.Invoke(__this, new object[] { });
                }
                catch (TargetInvocationException tie)
                {
                    invokeError = tie.InnerException ?? tie;
                }
            }
            else
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod is definitely null.");
            }
            NativeHelperBase.Log(LogLevel.Information, "After target method call of ExecuteNonQuery");
            try
            {
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                IntPtr SqlCommandEndTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteNonQuery.");

                // The End record is sent whether the target succeeded or threw, as long as the
                // function is traced.
                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(SqlCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }

            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }
            if (invokeError != null)
            {
                // Rethrown with its original stack trace after reporting is finished.
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            // On success, this is the target's own value, passed back unchanged.
            return result;
        }
    }

}
