/*
 * Wraps HttpClient.GetAsync and both SendAsync overloads so that each call is timed and reported
 * to native code. Each public entry point takes object-typed arguments, calls an async Internal
 * method and returns that method's Task<HttpResponseMessage> as object. The Internal method asks
 * isCallOut whether the functionInfo value should be reported. If it should, the method sends an
 * entry record with a start time in milliseconds since 1970, awaits the real HttpClient call, then
 * sends an exit record with the elapsed milliseconds. Reporting failures are only logged, while an
 * exception from the real call is held until the exit record is sent and is then rethrown.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using ILRewriteProfilerHelper;

namespace Callouts
{
    public static class HttpClientCallout
    {
        private const string CalloutName = "HttpClient";
        /// <summary>
        /// Returns the task already started by GetAsyncInternal, typed as object, so the caller
        /// must cast it to Task&lt;HttpResponseMessage&gt; or await it to get the response.
        /// </summary>
        public static object GetAsync(object @this, object requestUri, int opCode, int mdToken, int functionInfo)
        {
            return GetAsyncInternal(@this, requestUri, opCode, mdToken, functionInfo);
        }

        #region Instrumentation wrapper for GetAsync

        /// <summary>
        /// The casts below run inside an async method, so a wrong argument type faults the returned
        /// task with InvalidCastException instead of throwing from GetAsync itself.
        /// </summary>
        public static async Task<HttpResponseMessage> GetAsyncInternal(Object @this, Object requestUri, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Inside wrapper for GetAsync.");
            var httpClient = (HttpClient)@this;
            // A null requestUri passes this cast as a null string and reaches HttpClient.GetAsync
            // unchanged.
            string requestUriObj = (string)requestUri;
            long callOut = 0;
            ulong finfoPtr = 0;
            long startTime = 0;
            // Epoch reference used for both timestamps: subtracting its ticks from UtcNow ticks
            // and dividing by TicksPerMillisecond gives whole milliseconds. For example, a
            // difference of 15,000,000 ticks gives 1,500.
            DateTime staticDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After initialization in Wrapper of GetAsync.");

            try
            {
                // The int is widened to ulong because isCallOut and both SendToNDC_BridgeCore
                // calls take the value as a ulong key.
                finfoPtr = (ulong)functionInfo;
                // A nonzero result turns on both the entry and exit reports. A zero result leaves
                // startTime at 0 and skips both reports, but the real HTTP call still runs.
                callOut = ILRewriteProfilerHelper.NativeMethods.isCallOut(finfoPtr);
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Callout is " + callOut.ToString());

                // Read on the calling thread, before any await, so it matches the thread id sent
                // in the entry report.
                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData(); NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of GetAsync.");
                if (callOut != 0)
                {
                    DateTime currentTime = DateTime.UtcNow;
                    startTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond);

                    // Entry report: the third argument is 0, the name is empty and the time is the
                    // absolute millisecond count, paired with the current managed thread id.
                    ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 0, "", -1, startTime, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0,0); NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of GetAsync.");
                }
            }
            catch (Exception ex)
            {
                // Only this catch checks getLogLevel before logging; the two later catches log
                // unconditionally. In each case the exception is swallowed, so a reporting failure
                // does not stop the real request.
                if (ILRewriteProfilerHelper.NativeMethods.getLogLevel() >= 0)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(0);
                    // GetFileLineNumber returns 0 when the frame has no line information, for
                    // example when no symbols are loaded.
                    int line = frame.GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "-----line no=" + line.ToString());
                }
            }

            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before target method call of GetAsync");

            HttpResponseMessage response = null;
            Exception targetException = null;
            try
            {
                // ConfigureAwait(false) lets the rest of the method resume on any thread-pool
                // thread. The exit report may therefore run on a different thread from the entry
                // report.
                response = await httpClient.GetAsync(requestUriObj).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in target method for GetAsync: " + ex.Message + "------line no=" + line.ToString());
                // The exception is kept instead of rethrown here, so the exit report below is
                // still sent for failed requests.
                targetException = ex;

                if (ex.InnerException != null)
                {
                    NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "InnerException in target method for GetAsync: " + ex.InnerException.Message);
                }

            }
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After target method call of GetAsync");

            try
            {
                DateTime currentTime = DateTime.UtcNow;
                // Gives the elapsed milliseconds. For example, a start of 1,000,000 and a current
                // value of 1,000,250 yield 250. If the entry step threw before startTime was
                // assigned, startTime is still 0 and this value is the full count since 1970.
                long endTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond) - startTime;

                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before getting tlsdata in Wrapper of GetAsync.");
                // Fetched again on whichever thread resumed after the await, as is the managed
                // thread id passed in the exit report.
                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of GetAsync.");
                if (callOut != 0)
                {

                    int isResponseAvailable = 0;
                    {

                        // Set to 1 for every exit report, whether the target call returned a
                        // response or threw.
                        isResponseAvailable = 1;
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before calling SendToNDC_BridgeCore in wrapper of GetAsync");
                        // Exit report: the third argument is 1, the label is "httpClient" and the
                        // time is the elapsed milliseconds, not an absolute value.
                        ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 1, "httpClient", -1, endTime, (ulong)Thread.CurrentThread.ManagedThreadId, isResponseAvailable, null, null, 0,0);
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of GetAsync");

                    }
                }
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "------line no=" + line.ToString());
            }

            // ExceptionDispatchInfo rethrows the target's exception with its original stack trace.
            // Inside this async method the rethrow faults the returned task, so the awaiting
            // caller sees the same exception HttpClient raised.
            if (targetException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetException).Throw();
            // Reached only when the target call completed without throwing.
            return response;
        }

        #endregion

        /// <summary>
        /// Overload that carries a completion option and a boxed cancellation token, which it
        /// forwards to the seven-argument SendAsyncInternal. The log line runs synchronously,
        /// before the task starts.
        /// </summary>
        public static object SendAsync(object @this, object request, Int32 completionOption, object cancellationToken, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Inside wrapper for SendAsyncWithParam.");
            return SendAsyncInternal(@this, request, completionOption, cancellationToken, opCode, mdToken, functionInfo);
        }

        /// <summary>
        /// Follows the same entry report, await, exit report and rethrow sequence as
        /// GetAsyncInternal, but calls the SendAsync overload that takes a completion option and a
        /// token.
        /// </summary>
        public static async Task<HttpResponseMessage> SendAsyncInternal(Object @this, Object request, Int32 completionOption, object cancellationToken, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Inside wrapper for SendAsyncInternal.");
            var httpClient = (HttpClient)@this;
            // An invalid request type faults the returned task rather than throwing synchronously,
            // for the same reason as in GetAsyncInternal.
            var httpRequest = (HttpRequestMessage)request;
            long callOut = 0;
            ulong finfoPtr = 0;
            long startTime = 0;
            DateTime staticDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After initialization in Wrapper of SendAsync.");

            try
            {
                finfoPtr = (ulong)functionInfo;
                callOut = ILRewriteProfilerHelper.NativeMethods.isCallOut(finfoPtr);
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Callout is " + callOut.ToString());

                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData(); NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of SendAsync.");
                if (callOut != 0)
                {
                    DateTime currentTime = DateTime.UtcNow;
                    // Same epoch-millisecond calculation as in GetAsyncInternal. This value is
                    // kept so that the exit step can subtract it.
                    startTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond);

                    ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 0, "", -1, startTime, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0,0); NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of SendAsync.");
                }
            }
            catch (Exception ex)
            {
                if (ILRewriteProfilerHelper.NativeMethods.getLogLevel() >= 0)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(0);
                    int line = frame.GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "-----line no=" + line.ToString());
                }
            }

            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before target method call of SendAsync");

            HttpResponseMessage response = null;
            Exception targetException = null;
            try
            {
                // The int is cast straight to HttpCompletionOption, and the object is unboxed to
                // CancellationToken. A null cancellationToken makes the unboxing throw
                // NullReferenceException, which the catch below holds and rethrows after the exit
                // report.
                response = await httpClient.SendAsync(httpRequest, (HttpCompletionOption)completionOption, (CancellationToken)cancellationToken).ConfigureAwait(false); 

            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in target method for SendAsync: " + ex.Message + "------line no=" + line.ToString());
                // Unlike GetAsync, this path does not log the inner exception.
                targetException = ex;
            }
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After target method call of SendAsync");

            try
            {
                DateTime currentTime = DateTime.UtcNow;
                // If callOut is zero, this value is computed but not sent, because the report
                // below is skipped.
                long endTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond) - startTime;

                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before getting tlsdata in Wrapper of SendAsync.");
                // Re-read after the await for the same thread-affinity reason as in
                // GetAsyncInternal.
                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of SendAsync.");
                if (callOut != 0)
                {

                    int isResponseAvailable = 0;
                    {

                        isResponseAvailable = 1;
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before calling SendToNDC_BridgeCore in wrapper of SendAsync");
                        // Sends the same exit record shape as the other wrappers, so the native
                        // side cannot tell which overload produced it.
                        ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 1, "httpClient", -1, endTime, (ulong)Thread.CurrentThread.ManagedThreadId, isResponseAvailable, null, null, 0,0);
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of SendAsync");

                    }
                }
            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "------line no=" + line.ToString());
            }

            // Rethrows only after the exit report has been attempted, so timing is recorded for
            // cancelled and failed sends too.
            if (targetException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetException).Throw();
            return response;
        }

        /// <summary>
        /// Overload without a completion option or token. The number of arguments decides which
        /// SendAsync wrapper is bound.
        /// </summary>
        public static object SendAsync(object @this, object request, int opCode, int mdToken, int functionInfo)
        {
            return SendAsyncInternal(@this, request, opCode, mdToken, functionInfo);
        }

        #region Instrumentation wrapper for SendAsync

        /// <summary>
        /// Same flow as the other Internal methods, but HttpClient's own default completion option
        /// and token apply to the request.
        /// </summary>
        public static async Task<HttpResponseMessage> SendAsyncInternal(Object @this, Object request, int opCode, int mdToken, int functionInfo)
        {
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Inside wrapper for SendAsync.");
            var httpClient = (HttpClient)@this;
            // No null check is made. A null request reaches HttpClient.SendAsync, and the
            // exception it raises is held and rethrown like any other target failure.
            var httpRequest = (HttpRequestMessage)request;

            long callOut = 0;
            ulong finfoPtr = 0;
            long startTime = 0;
            DateTime staticDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After initialization in Wrapper of SendAsync.");
            try
            {
                finfoPtr = (ulong)functionInfo;
                // The result is kept in callOut so that the exit step uses the same decision made
                // here, even if the native state changes during the await.
                callOut = ILRewriteProfilerHelper.NativeMethods.isCallOut(finfoPtr);
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Callout is " + callOut.ToString());

                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData(); NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of SendAsync.");
                if (callOut != 0)
                {
                    DateTime currentTime = DateTime.UtcNow;
                    startTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond);

                    // Entry report with the same arguments as the other wrappers: the third
                    // argument is 0, the name is empty and the time is absolute.
                    ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 0, "", -1, startTime, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0,0);NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of SendAsync.");
                }
            }
            catch (Exception ex)
            {
                if (ILRewriteProfilerHelper.NativeMethods.getLogLevel() >= 0)
                {
                    StackTrace st = new StackTrace(ex, true);
                    StackFrame frame = st.GetFrame(0);
                    int line = frame.GetFileLineNumber();
                    NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "-----line no=" + line.ToString());
                }

            }
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before target method call of SendAsync");

            HttpResponseMessage response = null;
            Exception targetException = null;
            try
            {
                // Calls the single-argument SendAsync, so any timeout comes from the HttpClient
                // instance's own settings.
                response = await httpClient.SendAsync(httpRequest).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in target method for SendAsync: " + ex.Message + "------line no=" + line.ToString());
                targetException = ex;
            }
            NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After target method call of SendAsync");
            try
            {
                DateTime currentTime = DateTime.UtcNow;
                // If this line and the report after it fail, the catch below only logs the
                // failure, and the target's result or exception still reaches the caller.
                long endTime = ((currentTime.Ticks - staticDateTime.Ticks) / TimeSpan.TicksPerMillisecond) - startTime;

                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before getting tlsdata in Wrapper of SendAsync.");
                IntPtr tlsData = ILRewriteProfilerHelper.HelperThreadLocal.getTlsData();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After getting tlsdata in Wrapper of SendAsync.");
                if (callOut != 0)
                {

                    int isResponseAvailable = 0;
                    {

                        isResponseAvailable = 1;
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Before calling SendToNDC_BridgeCore in wrapper of SendAsync");
                        // Exit report with the elapsed time; it runs after the await, possibly on
                        // another thread.
                        ILRewriteProfilerHelper.NativeMethods.SendToNDC_BridgeCore(tlsData, finfoPtr, 1, "httpClient", -1, endTime, (ulong)Thread.CurrentThread.ManagedThreadId, isResponseAvailable, null, null, 0,0);
                        NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "After calling SendToNDC_BridgeCore in wrapper of SendAsync");

                    }
                }

            }
            catch (Exception ex)
            {
                StackTrace st = new StackTrace(ex, true);
                StackFrame frame = st.GetFrame(0);
                int line = frame.GetFileLineNumber();
                NativeHelperBase.Log(NativeHelperBase.LogLevel.Critical, "Exception in : " + ex.Message + "------line no=" + line.ToString());
            }
            // Preserves the original stack trace of the SendAsync failure when it is rethrown into
            // the returned task.
            if (targetException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetException).Throw();
            return response;
        }

        #endregion
    }
}
