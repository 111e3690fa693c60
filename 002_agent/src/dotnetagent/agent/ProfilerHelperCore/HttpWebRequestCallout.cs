/*
 * Wraps HttpWebRequest.GetResponse and GetRequestStream so native profiler code is told about each
 * outbound HTTP call before and after it runs. Each wrapper has three phases. First it asks
 * isCallOut whether this function is an instrumented callout and, if it is, sends a start event
 * stamped in milliseconds since the Unix epoch. Then it runs the real call and holds on to any
 * exception. Last it sends an end event that carries the elapsed milliseconds. Monitoring failures
 * in either phase are logged and swallowed, so only the target's own exception reaches the caller.
 */
using System;
using static ILRewriteProfilerHelper.HelperThreadLocal;
using static ILRewriteProfilerHelper.NativeHelperBase;
using static ILRewriteProfilerHelper.NativeMethods;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Diagnostics;


namespace Callouts
{

    public static class HttpWebRequestCallout
    {

        private const string CalloutName = "HttpWebRequest";
        /// <summary>
        /// The receiver arrives as object and is cast to HttpWebRequest before any try block, so a
        /// receiver of another type throws InvalidCastException before any monitoring starts.
        /// </summary>
        public static object GetResponse(object HttpWebRequest, int opCode, int mdToken, int functionInfo)
        {
            Log(2, "Inside wrapper for GetResponse.");

            HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest;

            // isCallbackReq stays 0 unless isCallOut returns nonzero, and both phases check it, so
            // a zero result turns the wrapper into a plain pass-through.
            long isCallbackReq = 0;
            ulong info = 0;

            long reqTimeStamp = 0;

            // This is the base for the millisecond timestamps: UtcNow minus this epoch gives Ticks
            // of 100 ns, and dividing by 10000 gives ms, e.g. 1.5 s after the epoch is 15,000,000
            // ticks, or 1500 ms.
            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

            System.Net.WebResponse response;

            try
            {
                info = (ulong)functionInfo;

                isCallbackReq = isCallOut(info);
                IntPtr ptr = getTlsData();

                if (isCallbackReq != 0)
                {

                    int configBackendName = get_configBackendName();
                    string name = getBackendName(httpReq, configBackendName);

                    reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;
                    // The third argument 0 marks the start event, which carries an empty name and
                    // the absolute start time; the end event passes 1, a name and the elapsed
                    // time.
                    SendToNDC_BridgeCore(ptr, info, 0, "", -1, reqTimeStamp, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
                }
            }
            catch (Exception e)
            {
                // Unlike the later catch blocks, this one logs only when the log level is
                // nonnegative.
                if (ILRewriteProfilerHelper.NativeHelperBase.getLogLevel() >= 0)
                {

                    // GetFileLineNumber returns 0 when no symbol information is available, so the
                    // logged line number can be 0.
                    int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    Log(0, "Exception in : " + e.Message + "-----line no=" + nLines);
                }
            }
            response = null;
            Exception targetException = null;
            try
            {
                // The real call sits in its own try, and its exception is kept in targetException
                // rather than rethrown at once, so the end event below is still attempted.
                response = httpReq.GetResponse();
            }
            catch (Exception e)
            {
                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in target method for getResponse: " + e.Message + "------line no=" + nLines);
                targetException = e;
            }

            try
            {
                // Elapsed ms since the start event; if the first phase failed before reqTimeStamp
                // was set, it is still 0 and this value is the full ms since the epoch.
                long reqResponseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;
                IntPtr ptr = getTlsData();
                // With no thread-local data the end event is skipped, even if a start event was
                // sent.
                if (ptr == IntPtr.Zero)
                {
                    isCallbackReq = 0;
                }
                if (isCallbackReq != 0)
                {
                    int configBackendName = get_configBackendName();
                    string name = getBackendName(httpReq, configBackendName);

                    int flag = 0;
                    // flag becomes 1 only when the marker header is absent, and the header is
                    // added at once, so a later completion on the same request object sees it and
                    // reports 0.
                    if (string.IsNullOrEmpty(httpReq.Headers.Get("CallOutDone")))
                    {
                        flag = 1;
                        httpReq.Headers.Add("CallOutDone", "1");
                    }
                    SendToNDC_BridgeCore(ptr, info, 1, name, -1, reqResponseTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, flag, null, null, 0, 0);

                }

            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }

            // ExceptionDispatchInfo rethrows the target's exception with its original stack trace;
            // the return below is reached only when the target did not throw.
            if (targetException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetException).Throw();
            return response;

        }

        /// <summary>
        /// Same three-phase shape as GetResponse, but before the start event it may add a header
        /// whose value comes from native code, and its end event sends an empty name and a flag of
        /// 0 without checking for a zero thread-local pointer.
        /// </summary>
        public static object GetRequestStream(object httpWebRequest, int opCode, int mdToken, int functionInfo)
        {

            HttpWebRequest httpReq = (HttpWebRequest)httpWebRequest;

            long isCallbackReq = 0;
            ulong info = 0;


            long reqTimeStamp = 0;


            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

            Stream stream;


            try
            {
                info = (ulong)functionInfo;

                isCallbackReq = isCallOut(info);
                IntPtr ptr = getTlsData();


                if (isCallbackReq != 0)
                {

                    int configBackendName = get_configBackendName();
                    Log(0, "After getting config_backendName in Wrapper of GetResponseAsync.");

                    string name = getBackendName(httpReq, configBackendName);

                    Log(0, "After getting backendName in Wrapper of GetResponseAsync.");

                    // The header is set only when absent, so a request that already carries a
                    // value keeps it; getCallOutInfoHeader returns a pointer to an ANSI string,
                    // and a zero pointer or empty string leaves the request unchanged.
                    if (string.IsNullOrEmpty(httpReq.Headers.Get("QualatraNDFPInstance")))
                    {
                        IntPtr io = getCallOutInfoHeader(ptr, name);

                        if (io != IntPtr.Zero)
                        {
                            String erf = Marshal.PtrToStringAnsi(io);
                            if (!string.IsNullOrEmpty(erf))
                            {
                                // Removing before adding leaves a single value under this header
                                // name instead of appending a second one.
                                httpReq.Headers.Remove("QualatraNDFPInstance");
                                httpReq.Headers.Add("QualatraNDFPInstance", erf);
                            }
                        }
                    }

                    // The timestamp is taken after the header work, so time spent there is not
                    // part of the elapsed time.
                    reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;
                    SendToNDC_BridgeCore(ptr, info, 0, "", -1, reqTimeStamp, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);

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
            stream = null;
            Exception targetException = null;
            try
            {
                stream = httpReq.GetRequestStream();
            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in target method for GetRequestStream: " + e.Message + "------line no=" + nLines);
                targetException = e;
            }

            try
            {
                long resquestResponseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;

                IntPtr ptr = getTlsData();


                if (isCallbackReq != 0)
                {

                    int configBackendName = get_configBackendName();
                    string name = getBackendName(httpReq, configBackendName);
                    Log(0, "After getting backendName in Wrapper of GetRequestStream.");


                    // The marker header is added here too, so a later GetResponse on the same
                    // request finds it and reports flag 0.
                    if (string.IsNullOrEmpty(httpReq.Headers.Get("CallOutDone")))
                    {
                        httpReq.Headers.Add("CallOutDone", "1");
                    }

                    SendToNDC_BridgeCore(ptr, info, 1, "", -1, resquestResponseTime, (ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);

                }
            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }

            if (targetException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(targetException).Throw();
            return stream;

        }
    }
}
