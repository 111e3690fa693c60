/*
 * Wraps IDbCommand.ExecuteReader and ExecuteNonQuery so that, when the native side reports a
 * callout for the given function info, the command text is sent before the real call and an
 * elapsed time after it. Each wrapper runs three stages: a guarded pre-call report, the real call
 * with any exception held back, and a guarded post-call report. The values isCallbackReq, info and
 * reqTimeStamp are set in the first stage and read in the last. Reporting failures are logged
 * rather than rethrown.
 */
using System;
using System.Data;
using static ILRewriteProfilerHelper.HelperThreadLocal;
using static ILRewriteProfilerHelper.NativeHelperBase;
using static ILRewriteProfilerHelper.NativeMethods;

using static System.Runtime.InteropServices.Marshal;
using System.Diagnostics;

namespace Callouts
{
    public class IDbCommandCallout
    {

        private const string CalloutName = "IDbCommandCallout";

        public static object ExecuteReader(object @this, int opCode, int mdToken, int functionInfo)
        {
            Log(0, "Inside wrapper for ExecuteReader.");
            Type type = @this.GetType();

            long isCallbackReq = 0;
            ulong info = 0;
            long reqTimeStamp = 0;
            // Start is the Unix epoch, so (UtcNow - Start).Ticks / 10000 gives milliseconds since
            // the epoch: 100-ns ticks divided by 10000, e.g. 15,000,000 ticks become 1500 ms.
            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

            Log(0, "After initialization in Wrapper of ExecuteReader.");


            try
            {

                info = (ulong)functionInfo;

                // A zero result skips both sends. If anything throws before this assignment,
                // isCallbackReq stays 0, so the post-call send is skipped too.
                isCallbackReq = isCallOut(info);

                Log(0, "Callout is " + isCallbackReq.ToString());

                IntPtr ptr = getTlsData();

                Log(0, "After getting tlsdata in Wrapper of ExecuteReader.");

                if (isCallbackReq != 0)
                {
                    string actStr = (string)type.GetProperty("CommandText").GetValue(@this, null);

                    if (!string.IsNullOrEmpty(actStr))
                    {
                        // Long command text is cut to its first 2048 characters, so a
                        // 5000-character query sends only 2048. Null or empty text is passed on
                        // unchanged.
                        if (actStr.Length > 2048)
                        {
                            actStr = actStr.Substring(0, 2048);
                        }
                    }

                    reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;

                    // The third argument is 0 for this entry report and 1 for the exit report
                    // after the call.
                    SendToNDC_BridgeCore(ptr, info, 0, actStr, -1, reqTimeStamp, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
                }

            }
            catch (Exception e)
            {
                // The log level is checked before building a StackTrace with file info, which is
                // only worth doing when logging is on.
                if (ILRewriteProfilerHelper.NativeHelperBase.getLogLevel() >= 0)
                {
                    int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    Log(0, "Exception in : " + e.Message + "-----line no=" + nLines);
                }
            }

            Log(0, "Before target method call of ExecuteReader");
            object rs = default(Object);
            Exception targetError = null;

            // The exception is caught and stored so the post-call report still runs for a failing
            // command.
            try
            {
                rs = ((System.Data.IDbCommand)@this).ExecuteReader();
            }
            catch (Exception e)
            {
                targetError = e;
            }

            Log(0, "After target method call of ExecuteReader");

            try
            {
                // The elapsed time is now minus the pre-call timestamp, e.g. 1250 ms minus 1000 ms
                // gives 250. With no callout, reqTimeStamp is 0 and the value is not sent.
                long responseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;
                IntPtr ptr = getTlsData();

                Log(0, "After getting tlsdata in Wrapper of ExecuteReader.");
                if (isCallbackReq != 0)
                    SendToNDC_BridgeCore(ptr, info, 1, ND_BE_NAME, -1, responseTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);

            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }

            // ExceptionDispatchInfo rethrows the command's own exception with its original stack
            // trace, so callers see the provider's failure rather than this wrapper.
            if (targetError != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            return rs;


        }

        /// <summary>
        /// Follows the same three stages as ExecuteReader and returns the affected-row count from
        /// the real call.
        /// </summary>
        public static int ExecuteNonQuery(object @this, int opCode, int mdToken, int functionInfo)
        {
            Log(0, "Inside wrapper for ExecuteNonQuery.");
            Type type = @this.GetType();

            long isCallbackReq = 0;
            ulong info = 0;
            long reqTimeStamp = 0;
            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

            Log(0, "After initialization in Wrapper of ExecuteNonQuery.");


            try
            {

                info = (ulong)functionInfo;

                isCallbackReq = isCallOut(info);

                Log(0, "Callout is " + isCallbackReq.ToString());

                IntPtr ptr = getTlsData();

                Log(0, "After getting tlsdata in Wrapper of ExecuteNonQuery.");


                if (isCallbackReq != 0)
                {
                    string actStr = (string)type.GetProperty("CommandText").GetValue(@this, null);

                    if (!string.IsNullOrEmpty(actStr))
                    {
                        if (actStr.Length > 2048)
                        {
                            actStr = actStr.Substring(0, 2048);
                        }
                    }

                    reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;

                    SendToNDC_BridgeCore(ptr, info, 0, actStr, -1, reqTimeStamp, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
                }

            }
            catch (Exception e)
            {
                if (ILRewriteProfilerHelper.NativeHelperBase.getLogLevel() >= 0)
                {
                    int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    Log(0, "Exception in : " + e.Message + "-----line no=" + nLines);
                }
            }

            Log(0, "Before target method call of ExecuteNonQuery");

            // count stays 0 only when the call threw, and in that case the stored exception is
            // rethrown instead of returning it.
            int count = 0;
            Exception targetError = null;

            try
            {
                count = ((System.Data.IDbCommand)@this).ExecuteNonQuery();
            }
            catch (Exception e)
            {
                targetError = e;
            }


            try
            {
                // Uses the same millisecond arithmetic as the pre-call stage. The value is
                // reported only when the callout flag was set.
                long responseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;
                IntPtr ptr = getTlsData();

                Log(0, "After getting tlsdata in Wrapper of ExecuteNonQuery.");
                if (isCallbackReq != 0)
                    SendToNDC_BridgeCore(ptr, info, 1, ND_BE_NAME, -1, responseTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);


            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }

            if (targetError != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetError).Throw();
            return count;


        }

    }
}
