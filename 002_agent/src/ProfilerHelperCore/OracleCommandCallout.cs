/*
 * Wraps a database command's parameterless ExecuteReader so that begin and end records go to the
 * native side around the real call. NativeMethods.isCallOut decides whether this function is
 * traced. Only if it is does the wrapper read CommandText, send a Begin record with the start
 * time, and later send an End record with the elapsed milliseconds. The real method is reached by
 * reflection on the instance's runtime type. Any exception it raises is held until the End record
 * is sent, then rethrown.
 */
using ILRewriteProfilerHelper;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Net.Http;

namespace Callouts
{
    public static class OracleCommandCallout
    {
        private const string CalloutName = "OracleCommand";

        /// <summary>
        /// __this is the command instance, and functionInfo, widened to ulong, identifies the call
        /// in both records. opCode and mdToken are not read.
        /// </summary>
        public static Object ExecuteReader(Object __this, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(LogLevel.Information, "Inside wrapper for ExecuteReader.");

            Type type = __this.GetType();

            long callout = (long)0;
            ulong myFunctionInfo = 0;
            long jsonCallStartTime = 0;
            DateTime jsonEpochTime = new DateTime(1970, 1, 1, 0, 0, 0);

            NativeHelperBase.Log(LogLevel.Information, "After initialization in Wrapper of ExecuteReader.");

            try
            {
                myFunctionInfo = (ulong)functionInfo;

                // A nonzero value enables both records. If this call throws, callout stays 0 and
                // neither record is sent.
                callout = NativeMethods.isCallOut(myFunctionInfo);
                NativeHelperBase.Log(LogLevel.Information, "Callout is " + callout);
                IntPtr OracleCommandTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteReader.");

                if (callout != 0)
                {
                    String commandText = (string)type.GetProperty("CommandText").GetValue(__this, null);
                    // Caps the reported text at 2048 characters, so a 5000-character query is sent
                    // as its first 2048 characters. Null or empty text is passed on unchanged.
                    if ((!string.IsNullOrEmpty(commandText)) && (commandText.Length > 2048))
                    {
                        commandText = commandText.Substring(0, 2048);
                    }

                    // This is milliseconds since the Unix epoch in UTC. For example, a start of
                    // 1000 and an end of 1250 report 250 elapsed.
                    jsonCallStartTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                    NativeMethods.SendToNDC_BridgeCore(OracleCommandTlsData, myFunctionInfo, (int)CallType.Begin, commandText, -1, jsonCallStartTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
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


            NativeHelperBase.Log(LogLevel.Information, "Before target method call of ExecuteReader");

            Object result = null;
            Exception invokeError = null;

            // Only a public, parameterless instance overload matches. If none exists, no call is
            // made and null is returned.
            MethodInfo currMethod = type.GetMethod("ExecuteReader", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);

            if (currMethod != null)
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod not null.");
                try
                {
                    result = currMethod.Invoke(__this, new object[] { });
                }
                catch (TargetInvocationException tie)
                {
                    // Keeps the target's own exception rather than the reflection wrapper.
                    invokeError = tie.InnerException ?? tie;
                }
            }
            else
            {
                NativeHelperBase.Log(LogLevel.Information, "currMethod is definitely null.");
            }
            NativeHelperBase.Log(LogLevel.Information, "After target method call of ExecuteReader");
            try
            {
                long jsonCallEndTime = (DateTime.UtcNow - jsonEpochTime).Ticks / TimeSpan.TicksPerMillisecond;
                long jsonCallElapsedTime = (long)(jsonCallEndTime - jsonCallStartTime);
                IntPtr OracleCommandEndTlsData = HelperThreadLocal.getTlsData();

                NativeHelperBase.Log(LogLevel.Information, "After getting tlsdata in Wrapper of ExecuteReader.");

                if (callout != 0)
                    NativeMethods.SendToNDC_BridgeCore(OracleCommandEndTlsData, myFunctionInfo, (int)CallType.End, NativeHelperBase.ND_BE_NAME, -1, jsonCallElapsedTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, (int)myBackendType.JSON);
            }
            catch (Exception exp)
            {
                int iLineNumber = new System.Diagnostics.StackTrace(exp, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(LogLevel.Information, "Exception in : " + exp.Message + "------line no=" + iLineNumber);
            }

            if (invokeError != null)
            {
                // Rethrows only after the End record is sent, keeping the original stack trace.
                ExceptionDispatchInfo.Capture(invokeError).Throw();
            }

            return result;
        }
    }
}
