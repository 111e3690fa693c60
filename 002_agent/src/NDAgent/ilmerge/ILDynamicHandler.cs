using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Primitives;
using ILRewriteProfilerHelper;
using System.IO;

namespace ILRewriteProfilerHelper
{
    /// <summary>
    /// All members are static. Every field below is shared by every instrumented thread, except the
    /// ThreadLocal response data, which each thread holds separately.
    /// </summary>
    public static class DBCalls
    {

        /// <summary>
        /// Each read or write of NativeHelperBase.async_op_hashmap in this class takes this lock.
        /// That map is touched by whichever thread queues work and by whichever thread later runs
        /// it, so the Add, Remove and TryGetValue calls must not overlap.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Keys are zero-padded eight-character hex strings. Each key holds a single bit, so a
        /// caller must format a flag the same way to find it. For example, 0x40 must be formatted
        /// as "00000040" to get PreExecuteRequestHandler. A combined value such as "00000003" has
        /// no entry, and an indexer lookup for it would throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> RequestNotificationPhaseMap = new Dictionary<string, string>()
        {
            { "00000001", "BeginRequest" },
            { "00000002", "AuthenticateRequest" },
            { "00000004", "AuthorizeRequest" },
            { "00000008", "ResolveRequestCache" },
            { "00000010", "MapRequestHandler" },
            { "00000020", "AcquireRequestState" },
            { "00000040", "PreExecuteRequestHandler" },
            { "00000080", "ExecuteRequestHandler" },
            { "00000100", "ReleaseRequestState" },
            { "00000200", "UpdateRequestCache" },
            { "00000400", "LogRequest" },
            { "00000800", "EndRequest" },
            { "20000000", "SendResponse" }
        };

        /// <summary>
        /// The factory runs lazily the first time a thread reads Value, so each thread gets its own
        /// MyThreadLocalData. An object recorded by an entry handler is visible only to later code
        /// on the same thread. Nothing in this class clears it, so a value stays until the next
        /// tagging handler on that thread overwrites it.
        /// </summary>
        private static ThreadLocal<MyThreadLocalData> threadLocalData = new ThreadLocal<MyThreadLocalData>(() => { return new MyThreadLocalData(); });
        /// <summary>
        /// Pairs an intercepted object with an integer tag. The tag tells printExceptionMessage how
        /// to force a 503 status onto that object. Handlers in this class use tags 1 through 8.
        /// </summary>
        private class MyThreadLocalData
        {
            private object tempResponseObject;
            private int tempResponseType;


            /// <summary>
            /// Holds whichever argument the last tagging handler on this thread chose. Depending on
            /// the branch, that is an HttpContext holder, a request, a command, a string, a
            /// RabbitMQ model or an exception.
            /// </summary>
            public object responseObject
            {
                get { return tempResponseObject; }
                set { tempResponseObject = value; }
            }

            /// <summary>
            /// Selects the case in printExceptionMessage's switch. A fresh thread starts at 0,
            /// which matches no case, so no status is changed until some handler on that thread
            /// sets a tag.
            /// </summary>
            public int responseType
            {
                get { return tempResponseType; }
                set { tempResponseType = value; }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_RABBITMQ_CALLOUT--uint64,object,nint*,object,long

        public static void handleEntryCase_RABBITMQ_CALLOUT(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {
            // Passed by ref into NativeCallForMethods, so the native-helper call can write a value
            // back. The handler starts it at 0 and does not read it afterwards.
            int rfp_flag = 0;

            // The two RabbitMQ branches do the same work and differ only in the method they match.
            // A name ending in neither one falls through with no native call and no response
            // tracking.
            if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicConsume"))
            {
                // Selector 13 goes to getDBBackendNameGlobal together with args0 by ref. The
                // helper may therefore replace args0 before it is stored below. The name it
                // returns may be null, which skips the header call.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 13);
                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                if (backend_name != null)
                {
                    // The pointer that getCallOutInfoHeader returns is ignored here. The HTTP
                    // handlers, by contrast, copy that string into an outgoing request header.
                    NativeMethods.getCallOutInfoHeader(tlsData, backend_name);

                }

                // Tag 5 sends printExceptionMessage to its reflection case, which looks for a
                // public int StatusCode property on the stored RabbitMQ argument.
                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 5;

                // Entry event. The start time is passed both in the sixth position and in the
                // later start position. -1 sits where exit handlers put a status such as 200. The
                // backend name goes in the eleventh position so the native side can attribute the
                // call.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, backend_name, ref rfp_flag, 1, 0);


            }
            else if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicPublish"))
            {
                // Same selector 13 as BasicConsume, so both RabbitMQ operations resolve their
                // backend name the same way on entry.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 13);
                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                if (backend_name != null)
                {
                    NativeMethods.getCallOutInfoHeader(tlsData, backend_name);

                }

                // BasicPublish is tagged exactly like BasicConsume, so a later 503 override treats
                // both operations identically.
                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 5;

                // Same entry event shape as BasicConsume. The exit handler supplies the duration
                // and repeats the backend name.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, backend_name, ref rfp_flag, 1, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_CUSTOM_LOG--uint64,object,object,nint*,object,long

        public static void handleEntryCase_CUSTOM_LOG(String methodName, Object args0, Object args1, Object args2, Object args3, Object args4, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {
            // This flag is reused for both native calls below. It is reset between them because
            // the first call may have changed it through the ref parameter.
            int rfp_flag = 0;
            try
            {

                // Returns a 1-based position of the argument whose string value should be captured
                // for this method. For example, 1 picks args0 and 3 picks args2, up to 5 for
                // args4.
                int xPosOfMethod = NativeMethods.getArgsPosForCustomLog(methodName);
                String valueToLog = null;

                if (xPosOfMethod == 1)
                {
                    // Only an argument whose exact runtime type is string is captured, so any
                    // other type leaves valueToLog null. A null argument makes GetType throw
                    // NullReferenceException. The catch below logs that, and the second native
                    // call after it still runs.
                    if (args0.GetType() == typeof(String))
                    {
                        valueToLog = (String)args0;

                        threadLocalData.Value.responseObject = args0;
                        threadLocalData.Value.responseType = 5;
                    }
                }
                else if (xPosOfMethod == 2)
                {
                    if (args1.GetType() == typeof(String))
                    {
                        valueToLog = (String)args1;

                        threadLocalData.Value.responseObject = args1;
                        threadLocalData.Value.responseType = 5;
                        // Position 2 is the only one that also writes the captured text to the
                        // helper log, at level 0.
                        NativeHelperBase.Log(0, "argVaue:" + valueToLog);
                    }
                }
                else if (xPosOfMethod == 3)
                {
                    if (args2.GetType() == typeof(String))
                    {
                        valueToLog = (String)args2;

                        threadLocalData.Value.responseObject = args2;
                        threadLocalData.Value.responseType = 5;
                    }
                }
                else if (xPosOfMethod == 4)
                {
                    if (args3.GetType() == typeof(String))
                    {
                        valueToLog = (String)args3;

                        threadLocalData.Value.responseObject = args3;
                        threadLocalData.Value.responseType = 5;
                    }
                }
                else if (xPosOfMethod == 5)
                {
                    if (args4.GetType() == typeof(String))
                    {
                        valueToLog = (String)args4;

                        threadLocalData.Value.responseObject = args4;
                        threadLocalData.Value.responseType = 5;
                    }
                }
                else if (xPosOfMethod > 5 || xPosOfMethod <= 0)
                {
                    NativeHelperBase.Log(0, "Position of argument in method is greater than 4 or equal to 0 and currently we do not handle for these cases.");
                }

                // Empty strings are skipped along with null, so dumpLogMessage_Bridge only ever
                // receives a message with at least one character.
                if (!String.IsNullOrEmpty(valueToLog))
                {
                    NativeMethods.dumpLogMessage_Bridge(tlsData, valueToLog);
                }

                // First entry event, with an empty method string. If anything above throws, this
                // call is skipped, but the second call after the catch still runs.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }
            catch (Exception e)
            {
                // new StackTrace(e, true) loads file and line information, and frame 0 is the
                // frame that threw. GetFileLineNumber returns 0 when no debug symbols are
                // available, so a 0 in the log means unknown rather than the first line.
                int line_no = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + e.Message + "---line no=" + line_no);
            }
            // This runs whether or not the try block succeeded. A normal pass therefore sends two
            // entry events: the first with an empty method string, and this one carrying
            // methodName.
            rfp_flag = 0;
            NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, methodName, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_ASYNC_CALL--uint64,object,object,object,nint*,object,long

        public static void handleEntryCase_ASYNC_CALL(string methodName, Object args0, Object args1, Object args3, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {
            // Used by the OnBeginRequest, GetRequestStream, log4net, NLog and exception-manager
            // branches. The hand-off branches never pass it on.
            int rfp_flag = 0;

            // Queue side of the thread hand-off. It stores the current transaction's tlsData under
            // the work item's hash code, so that ExecuteWorkItem, which may later run on a
            // different pool thread, can adopt the same transaction.
            if (methodName.EndsWith("System.Threading.ThreadPool.QueueUserWorkItemHelper"))
            {
                // A queuing thread with no transaction has nothing to hand over. In that case no
                // entry is stored, and ExecuteWorkItem for this item will find none.
                if (tlsData == System.IntPtr.Zero)
                    return;

                Object x = args0; // QUWIHelper object

                if (x == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP QueueUserWorkItemHelper Enqueue- QueueUserWorkItemCallBack object passed null");
                    return;
                }

                // The key is the hash code, not the object, so the map does not hold a reference
                // to the work item. A second registration with the same hash replaces the tlsData
                // stored by the first.
                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    // Replacing with Remove and then Add means Add never sees a key that is
                    // already present. The newest tlsData for a given hash is the one that
                    // ExecuteWorkItem will adopt.
                    if (!NativeHelperBase.async_op_hashmap.ContainsKey(xh))
                    {
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);
                    }
                    else
                    {
                        NativeHelperBase.async_op_hashmap.Remove(xh);
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);

                    }
                }


            }
            else if (methodName.EndsWith("System.Threading.IThreadPoolWorkItem.ExecuteWorkItem"))
            {
                // The work item that QueueUserWorkItemHelper registered arrives here as the first
                // argument, so its hash code matches the stored key.
                Object o = args0; // QUWIHelper object

                if (o == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP ExecuteWorkItem- 0th argument passed null");
                    return;
                }

                long oh = o.GetHashCode();

                lock (lockObject)
                {
                    // TryGetValue always assigns its out parameter, so the tlsData that the caller
                    // passed in is discarded. On a miss it becomes IntPtr.Zero, and the method
                    // returns below.
                    NativeHelperBase.async_op_hashmap.TryGetValue(oh, out tlsData);
                }
                lock (lockObject)
                {
                    // Removing the entry means that one queued item hands over its tlsData once. A
                    // second execution that hashes the same way finds nothing and stays untracked.
                    NativeHelperBase.async_op_hashmap.Remove(oh);
                }

                if (tlsData == System.IntPtr.Zero)
                    return;

                //Function Call Stack Not maintained for this method
                // IF JUST ENTERED METHOD - INCREMENT DEPTH
                HelperThreadLocal.incrementHelperDepth(methodName);

                // Depth was raised just before the binding. handleExitCase_ASYNC_CALL lowers it
                // again for this method name, so the raise and the lower must stay paired or the
                // depth count drifts.
                HelperThreadLocal.setTlsData(tlsData);

                return;
            }
            else if (methodName.EndsWith("System.Runtime.IOThreadScheduler.ScheduleCallbackLowPriNoFlow"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                Object x = args1; //activity

                if (x == null)
                {
                    // A null second argument has no hash to key on. The method logs the name and
                    // stops without touching the map.
                    NativeHelperBase.Log(0, "AsyncOP [" + methodName + "] 1st argument passed null");
                    return;
                }

                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    if (!NativeHelperBase.async_op_hashmap.ContainsKey(xh))
                    {
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);
                    }
                    else
                    {
                        NativeHelperBase.async_op_hashmap.Remove(xh);
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);

                    }
                }

            }
            else if (methodName.EndsWith("System.ServiceModel.Activation.HostedHttpRequestAsyncResult.OnBeginRequest"))
            {

                Object x = args0; // HostedHttpRequestAsyncResult object

                if (x == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP [" + methodName + "] 0th argument passed null for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                    return;
                }

                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    // Like ExecuteWorkItem, this overwrites the incoming tlsData with the map's
                    // value, or with zero on a miss, before the fallback is tried.
                    NativeHelperBase.async_op_hashmap.TryGetValue(xh, out tlsData);
                }
                lock (lockObject)
                {
                    NativeHelperBase.async_op_hashmap.Remove(xh);
                }
                if (tlsData == System.IntPtr.Zero)
                {
                    // Fallback source for the transaction when no hand-off entry matched. Its
                    // result replaces the zero that TryGetValue left behind.
                    tlsData = NativeHelperBase.getTlsData_from_Bridge_Context_Items(methodName);
                    if (tlsData == System.IntPtr.Zero)
                    {
                        return;
                    }

                }
                // Unlike ExecuteWorkItem, this binds the tlsData before raising the depth, and it
                // also records an entry event. The matching exit handler lowers the depth and
                // records the exit with its duration.
                HelperThreadLocal.setTlsData(tlsData);
                //Function Call Stack Not maintained for this method
                // IF JUST ENTERED METHOD - INCREMENT DEPTH                
                HelperThreadLocal.incrementHelperDepth(methodName);

                threadLocalData.Value.responseObject = args0;
                // Tag 3 sends printExceptionMessage to its reflection case, which looks for a
                // public int StatusCode property on the stored object.
                threadLocalData.Value.responseType = 3;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 1, 0);
                return;
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetRequestStream") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetRequestStream"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                // This is a direct cast. A non-null args0 of any other type throws
                // InvalidCastException. A null args0 passes the cast and is caught by the check
                // below.
                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    NativeHelperBase.Log(0, "HttpWebRequest instance is passed null for tlsData: [" + tlsData.ToString("X") + "] for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                    return;
                }

                // get_configBackendName returns a mode that getBackendName combines with the
                // request to produce the backend name. The same name is then used for the header
                // and for the event.
                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);
                // Returns a pointer to a native ANSI string, or IntPtr.Zero when there is nothing
                // to add. A zero result is logged at level 2 and the request is left unchanged.
                IntPtr backendNameStringPtr = NativeMethods.getCallOutInfoHeader(tlsData, backendName);
                
                if (backendNameStringPtr == System.IntPtr.Zero )
                {
                    NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for tlsData: [" + tlsData.ToString("X") + "] for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                }
                else
                {
                    // PtrToStringAnsi copies the native bytes into a managed string, reading up to
                    // the first null byte. Nothing below refers to the native buffer again.
                    string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);

                    if (!String.IsNullOrEmpty(headerString))
                    {
                        // WebHeaderCollection.Remove does nothing when the header is absent, so
                        // removing and then adding replaces the header unconditionally. A request
                        // sent twice carries only the latest value.
                        request.Headers.Remove("QualatraNDFPInstance");
                        request.Headers.Add("QualatraNDFPInstance", headerString);
                    }
                }

                threadLocalData.Value.responseObject = args0;
                // Tag 4 sends printExceptionMessage to its HttpWebResponse case, which acts only
                // when the stored object has that runtime type.
                threadLocalData.Value.responseType = 4;

                // The backend name is sent again in the event, so the native side can attribute
                // this stream request to the same backend as the header.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, backendName, ref rfp_flag, 1, 0);
            }
            else if (methodName.EndsWith("log4net.ILog.Info") || methodName.EndsWith("log4net.ILog.Error"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;
                String message = (String)args3;
                threadLocalData.Value.responseObject = args3;
                threadLocalData.Value.responseType = 5;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 1, 0);
            }

            else if (methodName.EndsWith("NLog.Logger.Error"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                if (NativeMethods.enableStackTraceFromPH_Bridge() == 1)
                {

                    Object x = args1;
                    if (x == null)
                        return;

                    // The match is on the type name containing "Exception". For example,
                    // System.InvalidOperationException qualifies and is cast to Exception. A type
                    // named that way that does not derive from Exception throws
                    // InvalidCastException here.
                    if (x.GetType().ToString().Contains("Exception"))
                    {
                        Exception ex = (Exception)x;

                        // Each of these lines builds a fresh StackTrace with file information and
                        // reads frame 0, the throwing frame. fileName is null when no symbols are
                        // loaded, and that null decides which call below runs.
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        string fileName = new StackTrace(ex, true).GetFrame(0).GetFileName();
                        string methodNameInException = new StackTrace(ex, true).GetFrame(0).GetMethod().Name;
                        Type m_class_name = new StackTrace(ex, true).GetFrame(0).GetMethod().DeclaringType;
                        string methodName1 = m_class_name + "." + methodNameInException;

                        // The four branches cover the combinations of inner exception and file
                        // name. A null fileName is sent as the literal "FileName". A missing inner
                        // exception is sent as the literal "ExceptionCause:-". Otherwise the inner
                        // exception's ToString() is sent.
                        if (ex.InnerException == null && fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (ex.InnerException == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, ex.InnerException.ToString());
                        }
                        else
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodNameInException.ToString(), line_no, ex.InnerException.ToString());
                        }
                    }
                }

                threadLocalData.Value.responseObject = args1;
                // Tag 6 stores the exception argument. printExceptionMessage then looks for a
                // public int StatusCode property on it.
                threadLocalData.Value.responseType = 6;

                // The entry event uses 0 in the thirteenth argument, where the GetRequestStream
                // and log4net branches use 1.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }

            else if (methodName.EndsWith("Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager.HandleException"))
            {

                if (tlsData == System.IntPtr.Zero)
                    return;
                if (NativeMethods.enableStackTraceFromPH_Bridge() == 1)
                {
                    Object x = args1;
                    if (x == null)
                    {
                        NativeHelperBase.Log(0, "Enter:Exception instance is passed null");
                        return;
                    }
                    if (x.GetType().ToString().Contains("Exception"))
                    {

                        Exception ex = (Exception)x;
                        StackTrace stackTrace = new StackTrace(ex, true); //creates a new stack trace from the exception
                        StackFrame[] StackFrames = stackTrace.GetFrames();//get the callstack from the exception

                        int nFrames = stackTrace.FrameCount;
                        // Like the NLog branch, each value comes from its own StackTrace instance,
                        // and all of them read frame 0.
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        string fileName = new StackTrace(ex, true).GetFrame(0).GetFileName();
                        string methodNameInException = new StackTrace(ex, true).GetFrame(0).GetMethod().Name.ToString();
                        string m_class_name = new StackTrace(ex, true).GetFrame(0).GetMethod().DeclaringType.ToString();
                        string methodName1 = m_class_name + "." + methodNameInException;

                        // Chooses between the same four combinations of file name and inner
                        // exception as the NLog branch, with the same literal strings for the
                        // missing parts.
                        if (ex.InnerException == null && fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (ex.InnerException == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, ex.InnerException.ToString());
                        }
                        else
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodNameInException.ToString(), line_no, ex.InnerException.ToString());
                        }
                    }

                }

                threadLocalData.Value.responseObject = args1;
                // Tag 6, the same as for NLog, so both exception paths share
                // printExceptionMessage's reflection case.
                threadLocalData.Value.responseType = 6;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_HTTP_CALLOUT--uint64,object,object,nint*,object,long

        public static void handleEntryCase_HTTP_CALLOUT(string methodName, Object args0, Object args1, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {
            // args0's runtime type decides the branch. Only when its full type name ends with
            // HttpClient or HttpClientHandler is the SendAsync path considered, and then the
            // HttpWebRequest names are not checked at all. A derived handler with another type
            // name falls to the second branch and matches nothing.
            Type xType = args0.GetType();

            if ( xType == null )
            {
                NativeHelperBase.Log(0, "Type of args0 returned as null so breaking.");
                return;
            }

            bool isHTTPClient = false;

            if(xType.FullName.EndsWith("System.Net.Http.HttpClient") || xType.FullName.EndsWith("System.Net.Http.HttpClientHandler"))
            {
                isHTTPClient = true;
            }

            if (isHTTPClient)
            {
                if (methodName.EndsWith("System.Net.Http.HttpClient.SendAsync") || methodName.EndsWith("System.Net.Http.HttpClientHandler.SendAsync"))
                {
                    // SendAsync's second argument is the HttpRequestMessage. The header is stamped
                    // on it before it is sent, and the exit handler reads the same message back.
                    HttpRequestMessage request = (HttpRequestMessage)args1;

                    if (request == null)
                    {
                        NativeHelperBase.Log(0, "Enter:HttpRequestMessage passed null");
                        return;
                    }
                    int configBackendName = NativeHelperBase.get_configBackendName();
                    // getBackendNameForHttpClient works on the HttpRequestMessage rather than on
                    // an HttpWebRequest. It gets the same configuration mode as the HttpWebRequest
                    // path.
                    string backendName = NativeHelperBase.getBackendNameForHttpClient(request, configBackendName);

                    //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                    IntPtr backendNameStringPtr = NativeMethods.getCallOutInfoHeader(tlsData, backendName);
                    if (backendNameStringPtr == System.IntPtr.Zero)
                    {
                        NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for method: " + methodName);
                    }
                    else
                    {
                        string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);
                        if (!String.IsNullOrEmpty(headerString))
                        {
                            // HttpHeaders.Add appends to a header that already exists, so the old
                            // value is removed first. Without that, a resent message would carry
                            // two values in one header.
                            if (request.Headers.Contains("QualatraNDFPInstance"))
                            {
                                request.Headers.Remove("QualatraNDFPInstance");
                            }

                            request.Headers.Add("QualatraNDFPInstance", headerString);
                        }
                    }

                    int rfp_flag = 0;

                    rfp_flag = 0;
                    threadLocalData.Value.responseObject = args1;
                    // Tag 7 sends printExceptionMessage to its HttpResponseMessage case, which
                    // acts only when the stored object has that runtime type.
                    threadLocalData.Value.responseType = 7;

                    // The HTTP callout entry events in this 64-bit handler put 200 in the status
                    // position and 2 in the thirteenth argument. The other entry events in the
                    // 64-bit handlers use -1 or the real status there, and 0 or 1.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", 200, startTime, 0, null, null, startTime, backendName, ref rfp_flag, 2, 0);
                }
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetResponse") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetResponse"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    // A null request returns silently here. The other null checks in this method
                    // log before returning.
                    return;
                }

                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);

                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                IntPtr backendNameStringPtr = NativeMethods.getCallOutInfoHeader(tlsData, backendName);
                
                if (backendNameStringPtr == System.IntPtr.Zero)
                {
                    NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for method: " + methodName);
                }
                else
                {
                    string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);
                    if (!String.IsNullOrEmpty(headerString))
                    {
                        request.Headers.Remove("QualatraNDFPInstance");
                        request.Headers.Add("QualatraNDFPInstance", headerString);
                    }
                }

                int rfp_flag = 0;
                rfp_flag = 0;

                threadLocalData.Value.responseObject = args0;
                // Tag 4, the same as GetRequestStream, so a later 503 override goes through the
                // HttpWebResponse case.
                threadLocalData.Value.responseType = 4;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", 200, startTime, 0, null, null, startTime, backendName, ref rfp_flag, 2, 0);
                // Runs after the entry event and receives both the request and the transaction
                // pointer, so whatever it does sees the header stamped above.
                NativeHelperBase.getpropogationheader(args0, tlsData);
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_ORACLE--uint64,object,nint*,object,long

        public static void handleEntryCase_ORACLE(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Opening a connection only resolves the backend name, with selector 28. The returned
            // value is not used here, and no event is recorded for the open itself.
            if (methodName.EndsWith("System.Data.OracleClient.OracleConnection.Open") || methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleConnection.Open"))
            {
                // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'data source' is found.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 28);
                return;
            }

            // Handles System.Data.OracleClient commands. The query text is read by reflection, so
            // any command type with a public CommandText string works. No parameter values are
            // captured on this path.
            if (methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteReader") || methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteNonQueryInternal"))
            {

                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                string query = null;
                // GetProperty returns null when the type has no public CommandText. In that case
                // query stays null and the event carries a null query.
                PropertyInfo queryX = stringType.GetProperty("CommandText");

                if (queryX != null)
                {
                    query = (string)queryX.GetValue(args0, null);
                }

                // Caps the query at 2048 characters. For example, a 5000-character statement is
                // cut to its first 2048, while a null or empty query is passed on unchanged.
                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }

                int rfp_flag = 0;

                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 8;

                // ND_BE_NAME is static, so it holds whatever the most recent connection-open
                // handler on any thread left there.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

                return;
            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader") || methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteNonQuery"))
            {
                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                string query = null;
                PropertyInfo queryX = stringType.GetProperty("CommandText");

                if (queryX != null)
                {
                    query = (string)queryX.GetValue(args0, null);
                }

                string paramValue = null;
                try
                {
                    // A failure while extracting parameters is caught and logged. The query is
                    // then still recorded, with a null parameter string.
                    paramValue = NativeHelperBase.GetParameterValueForOracle(args0);
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                }

                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }


                int rfp_flag = 0;

                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 8;

                // Same shape as the OracleClient event, plus the parameter string in the ninth
                // position.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_PG--uint64,object,nint*,object,long

        public static void handleEntryCase_PG(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Selector 20 resolves the PostgreSQL backend name at open time. No event is recorded
            // for the open.
            if (methodName.EndsWith("Npgsql.NpgsqlConnection.Open"))
            {
                // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'server' is found.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 20);
                return;
            }

            if (methodName.EndsWith("Npgsql.NpgsqlCommand.ExecuteReader"))
            {
                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                // The query text is read by reflection from CommandText. The cast requires the
                // property to hold a string or null.
                string query = (string)stringType.GetProperty("CommandText").GetValue(args0, null);

                string paramValue = null;
                try
                {
                    paramValue = NativeHelperBase.GetParameterValueForPGSql(args0);
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                }

                // Same 2048-character cap as the other database handlers, applied after parameter
                // extraction.
                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }

                int rfp_flag = 0;

                // The command's hash code is boxed here and unboxed as an int in the call.
                // handleExitCase_PG hashes the same object, so the native side can pair this entry
                // with its exit.
                Object x = args0.GetHashCode();

                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 8;

                // The PostgreSQL entries pass 1 in the seventh position, where the other entry
                // calls pass 0. The command hash goes last.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 1, null, paramValue, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_Redis--uint64,object,nint*,object,long

        public static void handleEntryCase_Redis(String methodName, Object args1, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Connect clears ND_BE_NAME and records an entry event. handleExitCaseRedis then sets
            // the name from the multiplexer once Connect has returned.
            if (methodName.EndsWith("StackExchange.Redis.ConnectionMultiplexer.Connect"))
            {
                NativeHelperBase.ND_BE_NAME = "";
                int rfpFlag = 0;
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfpFlag, 1, 0);
                return;
            }
            if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
            {
                Type stringType = args1.GetType();
                // args1 is cast to String, so a non-string key throws InvalidCastException. The
                // value is then replaced below by an operation label, so the key itself is never
                // sent.
                String query = (String)args1;
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                    return;
                }

                // The labels are GET for GetString, SET for SetString and GET_ASYNC for
                // GetStringAsync. A name ending in "GetStringAsync" does not end in "GetString",
                // so the async method reaches its own branch.
                if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString"))
                {
                    query = "GET";
                }
                else if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString"))
                {
                    query = "SET";
                }
                else if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    query = "GET_ASYNC";
                }
                int rfp_flag = 0;

                // No backend is passed on entry. The exit handler passes ND_BE_NAME as the method
                // string instead.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 1, 0);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_Mongo--uint64,object,nint*,object,long
        public static void handleEntryCase_Mongo(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Six collection write methods are matched by suffix. `1 is how the generic
            // MongoCollectionBase<T> type appears in a reflected method name.
            if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
            {

                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(1, "instance is passed null for [" + methodName + "]");
                    return;
                }

                // CollectionNamespace and then its FullName are read by reflection. GetProperty
                // returning null for either one makes the chained GetValue call throw
                // NullReferenceException.
                Object collectionNamespace = stringType.GetProperty("CollectionNamespace").GetValue(args0, null);

                if (collectionNamespace == null)
                {
                    NativeHelperBase.Log(1, "collectionNamespace is passed null for [" + methodName + "]");
                    return;
                }

                string collection = (string)collectionNamespace.GetType().GetProperty("FullName").GetValue(collectionNamespace, null);
                NativeHelperBase.Log(1, "inside mgdentered: collection: " + collection);
                // The recorded string starts from the namespace's full name. For example, a
                // FullName of "shop.orders" on InsertOneAsync becomes "shop.orders_INSERT".
                String methodNameToAppend = collection;

                if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_INSERT";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_REPLACE";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") || methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_UPDATE";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") || methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_DELETE";
                }

                int rfp_flag = 0;

                // The label travels in the method-string position, where the other database
                // handlers put the query. No backend name is passed.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, methodNameToAppend, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_SQL_CALLOUT--uint64,object@,object@,nint*,object,long,bool
 
        public static void handleEntryCase_SQL_CALLOUT(String methodName, ref Object args0, ref Object args1, ref IntPtr tlsData, ulong finfoPtr, long startTime, bool isNetCore)
        {

            // isNetCore chooses between two families of matched methods. One is
            // Microsoft.Data.SqlClient, Redis cache and RabbitMQ; the other is
            // System.Data.SqlClient, OleDb and DataAdapter.
            // System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery appears in both.
            if (isNetCore)
            {
                if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    Type stringType = args1.GetType();
                    String query = null;
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                        return;
                    }
                    // Calls a public parameterless GetString method on args0 by reflection. If the
                    // type has no such method, the null-conditional operator makes query null
                    // instead of throwing.
                    query = (String)args0.GetType().GetMethod("GetString")?.Invoke(args0, null);

                    int rfp_flag = 0;

                    //Capture response object for session preservation.
                    threadLocalData.Value.responseObject = args0;
                    threadLocalData.Value.responseType = 8;

                    // ND_BE_NAME fills both the method-string position and the backend position of
                    // this entry event.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, NativeHelperBase.ND_BE_NAME, -1, startTime, 0, null, null, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

                }

                else if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.ExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery"))
                {
                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(1, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    // The command's boxed hash code is passed last. handleExitCase_SQL_CALLOUT
                    // hashes the same args0 to pair the exit with this entry.
                    Object x = args0.GetHashCode(); // sqlcommand object

                    string query = (string)stringType.GetProperty("CommandText").GetValue(args0, null);

                    string paramValue = null;
                    try
                    {
                        // The parameter collection's full type name tells GetParameterValueForSql
                        // which provider's collection to read. A failure there only costs the
                        // parameter string.
                        paramValue = NativeHelperBase.GetParameterValueForSql(args0, "Microsoft.Data.SqlClient.SqlParameterCollection");
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                    }

                    // Same 2048-character cap as the other command handlers.
                    if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                    {
                        query = query.Substring(0, 2048);
                    }

                    int rfp_flag = 0;

                    //Capture response object for session preservation.
                    threadLocalData.Value.responseObject = args0;
                    // Tag 8 sends printExceptionMessage to its reflection case, which looks for a
                    // public int StatusCode property on the stored command.
                    threadLocalData.Value.responseType = 8;

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);


                }
                else if  (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.QueueDeclare") || methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicGet"))
                {

                    Type objectType = args0.GetType();

                    if ( objectType == null )
                    {
                        NativeHelperBase.Log(1, "Enter:BasicGet instance is passed null ");
                        return;
                    }

                    int rfp_flag = 0;

                    threadLocalData.Value.responseObject = args0;
                    threadLocalData.Value.responseType = 8;

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

                }
            }
            else
            {

                // On .NET Framework an open resolves the backend name with selector 10 and records
                // nothing. On .NET Core the name is resolved at open exit instead.
                if (methodName.EndsWith("System.Data.SqlClient.SqlConnection.Open") || methodName.EndsWith("System.Data.Common.DbConnection.Open"))
                {
                    // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'data source' is found.
                    String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 10);
                    return;
                }

                else if (methodName.EndsWith("System.Data.SqlClient.SqlDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DbDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Update"))
                {
                    Type DataAdapter = args0.GetType();
                    if (DataAdapter == null)
                    {
                        NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    string query = "";
                    if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                    {
                        query = query.Substring(0, 2048);
                    }

                    int rfp_flag = 0;

                    threadLocalData.Value.responseObject = args0;
                    threadLocalData.Value.responseType = 8;

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);
                    return;
                }

                else if (methodName.EndsWith("System.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery") || methodName.EndsWith("System.Data.OleDb.OleDbCommand.ExecuteReader"))
                {

                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    // Like the .NET Core path, the hash of args0 is passed last so that the exit
                    // handler's hash of the same command pairs with it.
                    Object x = args0.GetHashCode(); // sqlcommand object


                    string query = null;
                    // GetProperty returns null for a type without a public CommandText, which
                    // leaves query null rather than throwing.
                    PropertyInfo queryX = stringType.GetProperty("CommandText");

                    if (queryX != null)
                    {
                        query = (string)queryX.GetValue(args0, null);
                    }

                    string paramValue = null;
                    try
                    {
                        paramValue = NativeHelperBase.GetParameterValueForSql(args0, "System.Data.SqlClient.SqlParameterCollection");

                        if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                        {
                            query = query.Substring(0, 2048);
                        }
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                    }

                    int rfp_flag = 0;

                    //Capture response object for session preservation.
                    threadLocalData.Value.responseObject = args0;
                    threadLocalData.Value.responseType = 8;

                    // Tag 8 was set just above, so a 503 override on this thread targets the
                    // command object.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
                }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_HTTP_ENTRY--uint64,object,object,object,nint*,object,long,bool

        public static void handleEntryCase_HTTP_ENTRY(String methodName, Object args0, Object args1, Object args2, ref IntPtr tlsData, ulong finfoPtr, long startTime, bool isNetCore)
        {
            // UnknownUrl is what the ProcessRequestNoDemand branch records, because that branch
            // never reads a path.
            string query = "UnknownUrl"; // set UnknownUrl if url is not available
            string userSessionCookie = null;
            int rfp_flag = 0;
            string methodToEntryCheck;

            // One handler serves both ASP.NET Core and System.Web. isNetCore only changes which
            // method name counts as the start of a request.
            if (isNetCore)
            {
                methodToEntryCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync";
            }
            else
            {
                methodToEntryCheck = "System.Web.HttpRuntime.ProcessRequestNotificationPrivate";
            }

            if (methodName.EndsWith(methodToEntryCheck))
            {

                //Function Call Stack Not maintained for this method

                Type stringType = args1.GetType();

                if (stringType == null)
                {
                    NativeHelperBase.Log(1, "The type object is null");
                    return;
                }

                // args1's public HttpContext property is read by reflection and cast to the
                // ASP.NET Core HttpContext. That context supplies the path and headers used below.
                Microsoft.AspNetCore.Http.HttpContext context = (Microsoft.AspNetCore.Http.HttpContext)stringType.GetProperty("HttpContext").GetValue(args1, null);

                if (context == null)
                {
                    NativeHelperBase.Log(1, "HttpContext is passed null for ProcessRequestNotificationPrivate");
                    return;
                }
                                
                String urlString = (String)context.Request.Path.ToString();

                // Reads the incoming correlation header, the same header name that the callout
                // handlers stamp on outgoing requests. Converting StringValues to string gives
                // null when the header is absent and joins several values with commas.
                userSessionCookie = (string)context.Request.Headers["QualatraNDFPInstance"];

                // getTlsData returns the transaction pointer for this context, header and path. It
                // also takes rfp_flag by ref, and whatever it leaves there is forwarded to the
                // entry event below.
                tlsData = HelperThreadLocal.getTlsData(context, userSessionCookie, urlString, args1, ref rfp_flag);

                // A zero pointer means there is no transaction to track, so neither the event nor
                // the depth increase happens.
                if (tlsData == System.IntPtr.Zero)
                    return;

                threadLocalData.Value.responseObject = args2;
                // Tag 1 sends printExceptionMessage to its HttpContext case, which casts the
                // stored object directly to HttpContext.
                threadLocalData.Value.responseType = 1;

                // The path goes in the method-string position. It is recorded before the depth
                // increase, and the exit handler sends the status code.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, urlString, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                // IF JUST ENTERED METHOD - INCREMENT DEPTH
                HelperThreadLocal.incrementHelperDepth(methodName);

                return;
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.ProcessRequestNoDemand"))
            {
                //Function Call Stack Not maintained for this method
                threadLocalData.Value.responseObject = args0;
                // Tag 2 matches an empty case in printExceptionMessage, so a 503 message leaves
                // this request's status alone.
                threadLocalData.Value.responseType = 2;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
                // IF JUST ENTERED METHOD - INCREMENT DEPTH
                HelperThreadLocal.incrementHelperDepth(methodName);

                return;
            }
            else if (methodName.EndsWith("Logger.logfile"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                NativeMethods.SetenableNDNFDataTransferForPH();
                return;
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_SQL_CALLOUT32--uint32,object,object,nint*,uint,long,bool

        public static void handleEntryCase_SQL_CALLOUT32(String methodName, Object args0, Object args1, ref IntPtr tlsData, uint finfoPtr, long startTime, bool isNetCore)
        {

            // The 32-bit counterpart of handleEntryCase_SQL_CALLOUT. It records no response tag,
            // and it passes null for the backend and 0 in the thirteenth argument.
            if (isNetCore)
            {
                if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    Type stringType = args1.GetType();
                    // Unlike the 64-bit cache branch, this one hashes args1 and passes that hash
                    // as the last argument of the entry event.
                    Object x = args1.GetHashCode(); // sqlcommand object
                    String query = null;
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                        return;
                    }
                    query = (String)args0.GetType().GetMethod("GetString")?.Invoke(args0, null);

                    int rfp_flag = 0;
                    // ND_BE_NAME goes in the method-string position. The GetString result computed
                    // above is not part of the call.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, NativeHelperBase.ND_BE_NAME, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, (int)x);

                }

                else if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.ExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery"))
                {
                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(1, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    // CommandText is read without checking the PropertyInfo, unlike the .NET
                    // Framework branch below, which tests for null first.
                    string query = (string)stringType.GetProperty("CommandText").GetValue(args0, null);

                    string paramValue = null;
                    try
                    {
                        paramValue = NativeHelperBase.GetParameterValueForSql(args0, "Microsoft.Data.SqlClient.SqlParameterCollection");
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                    }

                    if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                    {
                        query = query.Substring(0, 2048);
                    }

                    int rfp_flag = 0;

                    // Sends the query and parameters with no hash key, so the last argument is 0
                    // on this entry.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, null, ref rfp_flag, 0, 0);

                }

            }
            else
            {

                if (methodName.EndsWith("System.Data.SqlClient.SqlConnection.Open") || methodName.EndsWith("System.Data.Common.DbConnection.Open"))
                {
                    // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'data source' is found.
                    String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 10);
                    return;
                }

                else if (methodName.EndsWith("System.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery") || methodName.EndsWith("System.Data.OleDb.OleDbCommand.ExecuteReader"))
                {
                    Type stringType = args0.GetType();
                    // The hash is taken before the type check and passed last, so the 32-bit exit
                    // handler can pair with it by hashing the same args0.
                    Object x = args0.GetHashCode();

                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    string paramValue = null;
                    string query = null;
                    PropertyInfo queryX = stringType.GetProperty("CommandText");

                    if (queryX != null)
                    {
                        query = (string)queryX.GetValue(args0, null);
                    }

                    // Logs the full command text at level 0, before the 2048-character cap is
                    // applied.
                    NativeHelperBase.Log(0, "SQLCALLOUT-CommandText:" + query);

                    try
                    {
                        paramValue = NativeHelperBase.GetParameterValueForSql(args0, "System.Data.SqlClient.SqlParameterCollection");
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                    }

                    if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                    {
                        query = query.Substring(0, 2048);
                    }

                    int rfp_flag = 0;

                    // Same shape as the 64-bit framework branch, but with null for the backend and
                    // 0 in the thirteenth argument.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, null, ref rfp_flag, 0, (int)x);

                }

                else if (methodName.EndsWith("System.Data.SqlClient.SqlDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DbDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Update"))
                {
                    Type DataAdapter = args0.GetType();
                    if (DataAdapter == null)
                    {
                        NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                        return;
                    }

                    // As in the 64-bit version, adapters send an empty query because no command
                    // text is read.
                    string query = "";

                    if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                    {
                        query = query.Substring(0, 2048);
                    }

                    int rfp_flag = 0;

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_ASYNC_CALL--uint64,nint*,uint64,long,long

        public static void handleExitCase_ASYNC_CALL(string methodName, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {
            int rfp_flag = 0;

            // The exit for the request-stream methods records the duration with -1 as the status
            // and no backend name.
            if (methodName.EndsWith("System.Net.HttpWebRequest.GetRequestStream") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetRequestStream"))
            {
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 1, 0);

            }
            else if (methodName.EndsWith("System.Threading.IThreadPoolWorkItem.ExecuteWorkItem"))
            {
                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();

                return;
            }
            else if (methodName.EndsWith("System.ServiceModel.Activation.HostedHttpRequestAsyncResult.OnBeginRequest"))
            {
                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 1, 0);
                return;
            }
            else if (methodName.EndsWith("NLog.Logger.Error") )
            {

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 1, 0);

            }
            else if (methodName.EndsWith("Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager.HandleException") )
            {
               
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 1, 0);

            }
                
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_HTTP_CALLOUT--uint64,object,object,nint*,uint64,long,long

        public static void handleExitCase_HTTP_CALLOUT(string methodName, Object args0, Object args1, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {
            Type xType = args0.GetType();

            if ( xType == null )
            {
                NativeHelperBase.Log(0, "Type of args0 returned as null so breaking.");
                return;
            }

            bool isHTTPClient = false;

            // Uses the same type test as the entry handler, so one request takes the same branch
            // on entry and on exit.
            if(xType.FullName.EndsWith("System.Net.Http.HttpClient") || xType.FullName.EndsWith("System.Net.Http.HttpClientHandler"))
            {
                isHTTPClient = true;
            }

            if (isHTTPClient)
            {
                if (methodName.EndsWith("System.Net.Http.HttpClient.SendAsync") || methodName.EndsWith("System.Net.Http.HttpClientHandler.SendAsync"))
                {
                    HttpRequestMessage request = (HttpRequestMessage)args1;

                    if (request == null)
                    {
                        NativeHelperBase.Log(0, "Enter:HttpClient instance is passed null");
                        return;
                    }
                    int configBackendName = NativeHelperBase.get_configBackendName();
                    // The backend name is recomputed at exit from the same message and
                    // configuration mode instead of being carried over from entry.
                    string backendName = NativeHelperBase.getBackendNameForHttpClient(request, configBackendName);

                    int sent_call_out_fg = 0;

                    // The CallOutDone header marks a request as already reported. When one request
                    // passes through both HttpClient.SendAsync and HttpClientHandler.SendAsync,
                    // whichever exit runs first gets flag 1 and the later one gets 0.
                    if (!request.Headers.Contains("CallOutDone"))
                    {
                        sent_call_out_fg = 1;
                        request.Headers.Add("CallOutDone", "1");
                    }

                    int rfp_flag = 0;

                    // The exit reports backendName in the method-string position, a fixed 200 as
                    // the status, the CallOutDone flag, and RequestUri.OriginalString, the URI
                    // exactly as it was given, in the URL position.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backendName, 200, dur, sent_call_out_fg, request.RequestUri.OriginalString, null, starttime, backendName, ref rfp_flag, 1, 0);

                }
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetResponse") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetResponse"))
            {
                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    NativeHelperBase.Log(0, "Leave:HttpWebRequest instance is passed null for System.Net.HttpWebRequest.GetResponse");
                    return;
                }

                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);

                int sent_call_out_fg = 0;

                // WebHeaderCollection.Get returns null for an absent header, and IsNullOrEmpty
                // treats null and empty alike. The header is added only the first time, so only
                // the first exit for a request sends flag 1.
                if (String.IsNullOrEmpty((string)request.Headers.Get("CallOutDone")))
                {
                    sent_call_out_fg = 1;
                    request.Headers.Add("CallOutDone", "1");
                }

                int rfp_flag = 0;

                // Same event shape as the HttpClient exit, so both client kinds appear alike on
                // the native side.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backendName, 200, dur, sent_call_out_fg, request.RequestUri.OriginalString, null, starttime, backendName, ref rfp_flag, 1, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_ORACLE--uint64,object,nint*,uint64,long,long,bool

        public static void handleExitCase_ORACLE(string methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur, bool isNetCore)
        {
            if (methodName.EndsWith("System.Data.OracleClient.OracleConnection.Open"))
            {

                // Only .NET Core re-reads the backend name when the open exits. On .NET Framework
                // this branch does nothing and leaves in place the name the entry handler
                // resolved.
                if (isNetCore)
                {
                    // When enableDBBackendName_Bidge returns 1, the name is captured. Otherwise
                    // ND_BE_NAME is cleared, so later commands on any thread report an empty
                    // backend until the next open.
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(0, "Enter:OracleConnection instance is passed null for [" + methodName + "]");
                            return;
                        }

                        // The connection string is read by reflection. The log line after it
                        // records only the method name, not the connection string, and the return
                        // value of getBackendNameForOracle is not used here.
                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        NativeHelperBase.getBackendNameForOracle(connectionString);

                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
            }
            else if (methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteReader") || methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteNonQueryInternal"))
            {
                int rfp_flag = 0;

                // The exit sends ND_BE_NAME as both the method string and the backend, with -1 as
                // the status and the measured duration.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleConnection.Open"))
            {

                if (isNetCore)
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(0, "Enter:OracleConnection instance is passed null for [" + methodName + "]");
                            return;
                        }

                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        // The managed driver's open follows the same .NET Core-only path as
                        // System.Data.OracleClient.
                        NativeHelperBase.getBackendNameForOracle(connectionString);

                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader") || methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteNonQuery"))
            {
                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_PG--uint64,object,nint*,uint64,long,long

        public static void handleExitCase_PG(string methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {
            if (methodName.EndsWith("Npgsql.NpgsqlCommand.ExecuteReader"))
            {
                // Hashing the same command object reproduces the key sent at entry, so the native
                // side can match this exit to its entry.
                Object x = args0.GetHashCode(); // NpgsqlCommand object

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_Mongo--uint64,nint*,uint64,long,long

        public static void handleExitCase_Mongo(string methodName, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {

            if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
            {

                int rfp_flag = 0;

                // Reports ND_BE_NAME with the duration. The collection label was already sent at
                // entry.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_CustomEntry--uint64,nint*,uint64,long,long
 
        public static void handleExitCase_CustomEntry(string methodName, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {

            int rfp_flag = 0;

            // Records the exit with methodName and then ends the transaction.
            // NativeCallTransactionEnd gets 0 in the status position, so these custom entry points
            // close their transaction on every exit.
            NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, methodName, -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
            NativeHelperBase.NativeCallTransactionEnd(ref tlsData, finfoPtr, 0, starttime   );


        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_RABBITMQ_CALLOUT - uint64,object,nint*,uint64,long,long,bool

        public static void handleExitCase_RABBITMQ_CALLOUT(string methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur, bool isNetCore)
        {

            int rfp_flag = 0;

            if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicConsume"))
            {
                
                    // On .NET Core the name comes from args0.ToString() through
                    // getConnectionStringForMQ at exit. On .NET Framework ND_BE_NAME is reused.
                    if (isNetCore)
                    {
                        string backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());

                        // 1 in the seventh position, as in the other RabbitMQ exit, with the name
                        // in both the method-string and backend positions.
                        NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backend_name, -1, dur, 1, null, null, starttime, backend_name, ref rfp_flag, 1, 0);
                    }
                    else
                    { 
                        NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 1, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);
                    }

            }
            else if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicPublish"))
            {
                // Same choice of name source as BasicConsume, so both RabbitMQ operations report
                // backends the same way.
                if (isNetCore)
                {
                    string backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backend_name, -1, dur, 1, null, null, starttime, backend_name, ref rfp_flag, 1, 0);
                }
                else
                {
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 1, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);
                }
            }

        }
        
        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_TX_EXIT--uint64,object,object,nint*,uint64,long,bool

        public static void handleEntryCase_TX_EXIT(String methodName, Object args0, Object args2, ref IntPtr tlsData, ulong finfoPtr, long startTime, bool isNetCore)
        {
            // Despite the name, this runs on method entry. It records the response status and
            // headers, and it ends the transaction for the context that is being disposed or
            // finished.
            string methodToCheck = "";
            if (isNetCore)
            {
                methodToCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext";
            }
            else
            {
                methodToCheck = "System.Web.HttpRuntime.FinishPipelineRequest";
            }
            // -1 means no status was found. It also suppresses the header capture below.
            int statusCode = -1;
            if (methodName.EndsWith(methodToCheck))
            {
                string headersString = "";

                // args0's HttpContext property is read by reflection and cast to the ASP.NET Core
                // HttpContext.
                Object x = args0.GetType().GetProperty("HttpContext").GetValue(args0, null);
                Microsoft.AspNetCore.Http.HttpContext httpContext = (Microsoft.AspNetCore.Http.HttpContext)x;

                if(httpContext == null)
                {

                    NativeHelperBase.Log(1, "FinishPipeline: context null for method:" + methodName);
                    return;
                }

                // statusCode changes only when a Response exists, so a context without one keeps
                // -1.
                if (((Microsoft.AspNetCore.Http.HttpContext)httpContext).Response != null)
                {
                    statusCode = ((Microsoft.AspNetCore.Http.HttpContext)httpContext).Response.StatusCode;
                }

                Microsoft.AspNetCore.Http.HttpResponse response = ((Microsoft.AspNetCore.Http.HttpContext)x).Response;

                var headers = new StringBuilder();

                // Builds key=value pairs joined by &, escaping = inside values as %3d.
                // StringValues.ToString joins several values with commas. For example,
                // Content-Type: text/html and X-A: a=b give "Content-Type=text/html&X-A=a%3db&".
                foreach (var val in response.Headers)
                {
                    string value = ((StringValues)val.Value).ToString();
                    var builder = new StringBuilder(value).Replace("=", "%3d");
                    string builderString = builder.ToString();
                    headers.Append(val.Key + "=" + builderString + "&");
                }

                // TrimEnd removes the trailing ampersand and any spaces. In the example, the final
                // & is dropped.
                string responseHeaders = headers.ToString().TrimEnd('&', ' ');

                // The cap applies before the second escaping pass. The sent string can therefore
                // be longer than 2048, because each escaped character grows from one character to
                // three.
                if (responseHeaders.Length > 2048)
                    responseHeaders = responseHeaders.Substring(0, 2048);

                // Percent-encodes ten characters. % itself is not escaped, so the %3d from the
                // first pass passes through unchanged. Continuing the example, the result is
                // "Content-Type=text%2Fhtml&X-A=a%3db".
                headersString = new StringBuilder(responseHeaders).Replace(",", "%2C").Replace("\n", "%0A").Replace("\r", "%0D").Replace("\'", "%27").Replace("\"", "%22").Replace("\\", "%5C").Replace("|", "%7C").Replace(":", "%3A").Replace("^", "%5E").Replace("/", "%2F").ToString();

                try
                {
                    // Headers are sent only when some remain after encoding and a status was read.
                    // A request with no response headers sends nothing.
                    if (!String.IsNullOrEmpty(headersString))
                    {
                        if(statusCode != -1)
                        {
                            NativeMethods.CaptureHttpReqRespHeaders(tlsData, headersString, "resp", statusCode);
                        }
                    }

                    //after sending request header data, make httpReqRespFlag as 0
                    Thread.SetData(HelperThreadLocal.httpReqRespFlagSlot, 0);
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in httpReqRespFlagSlot: " + ex.Message + "---line no=" + line_no);
                }

                int rfp_flag = 0;

                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 1;

                // The entry event carries the status read above, or -1 when there was no response.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", statusCode, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                Microsoft.AspNetCore.Http.HttpContext finishPipelineHttpContext = httpContext;

                if (finishPipelineHttpContext != null)
                {
                    // The ND_ORIG_REQUEST item gates the end of the transaction. It is removed
                    // before the end is sent, so a second pass through this handler for the same
                    // context does not end the transaction again.
                    if (finishPipelineHttpContext.Items != null && finishPipelineHttpContext.Items.ContainsKey("ND_ORIG_REQUEST"))
                    {
                        finishPipelineHttpContext.Items.Remove("ND_ORIG_REQUEST");

                        NativeHelperBase.NativeCallTransactionEnd(ref tlsData, finfoPtr, statusCode, startTime);
                    }
                }
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.FinishRequest"))
            {

                try
                {
                    
                    if (HelperThreadLocal.httpReqRespFlagSlot != null)
                    {
                        // Reads the slot named "httpReqRespFlag". If the slot was never set on
                        // this thread, GetData returns null and the int unboxing throws. The catch
                        // below logs that along with the current stack.
                        int checkReqRespFlag = (int)Thread.GetData(Thread.GetNamedDataSlot("httpReqRespFlag"));
                        if (1 == checkReqRespFlag)
                        {
                            Thread.SetData(HelperThreadLocal.httpReqRespFlagSlot, 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception in httpReqRespFlagSlot: " + ex.Message + "-----line no" + line_no);
                    string stack = Environment.StackTrace;
                    NativeHelperBase.Log(0, "MgdEnteredFunction64-StackTrace:\n" + stack);
                }

                int rfp_flag = 0;

                threadLocalData.Value.responseObject = args2;
                threadLocalData.Value.responseType = 1;

                // 0 goes in the time position here, unlike the other entry events, which send
                // startTime.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", statusCode, 0, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                // Ends the transaction unconditionally. FinishPipelineRequest, by contrast, ends
                // it only when ND_ORIG_REQUEST is present.
                NativeHelperBase.NativeCallTransactionEnd(ref tlsData, finfoPtr, statusCode, startTime);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCaseRedis--uint64,object,nint*,uint64,long,long

        public static void handleExitCaseRedis(string methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {

            if (methodName.EndsWith("StackExchange.Redis.ConnectionMultiplexer.Connect"))
            {

                // The backend name is captured only when enableDBBackendName_Bidge returns 1.
                // Otherwise it is cleared, matching the clearing done at Connect entry.
                if (NativeMethods.enableDBBackendName_Bidge() == 1)
                {
                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(1, "Enter:RedisCache  instance is passed null ");
                        return;
                    }
                    // Keeps the text before the first colon of args0.ToString(). For example,
                    // "cache1:6379" gives "cache1", and a text with no colon is used whole.
                    NativeHelperBase.ND_BE_NAME = args0.ToString().Split(':')[0];
                }
                else
                {
                    NativeHelperBase.ND_BE_NAME = "";
                }
                int rfpFlag = 0;
                // The exit event reports the name just set, so the Connect exit already carries
                // the resolved backend.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, null, ref rfpFlag, 0, 0);
                return;
            }
            //Added to handle distributed cache GetSet methods
            if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
            {
                int rfpFlag = 0;
                // Cache operation exits report ND_BE_NAME as set by the last Connect.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, null, ref rfpFlag, 0, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_SQL_CALLOUT--uint64,object@,object@,nint*,uint64,long,long,bool

        public static void handleExitCase_SQL_CALLOUT(string methodName, ref Object args0, ref Object args1, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur, bool isNetCore)
        {

            int rfp_flag = 0;

            if (isNetCore)
            {
                // Sync and async opens from both Microsoft.Data.SqlClient and Entity Framework
                // resolve the backend name here. The event carries nothing, and the method returns
                // after the name is set or cleared.
                if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.Open") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.OpenAsync") || methodName.EndsWith("Microsoft.EntityFrameworkCore.Storage.RelationalConnection.OpenAsync"))
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(1, "Enter:SqlConnection instance is passed null for [" + methodName + "]");
                            return;
                        }

                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        // The return value of getBackendNameForSql is not used here. Only the
                        // method name is logged, not the connection string.
                        NativeHelperBase.getBackendNameForSql(connectionString);

                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
                else if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.OpenAsync"))
                {
                    NativeHelperBase.Log(1, "OpenAsync Enter:SqlConnection instance is passed  for [" + methodName + "]");
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        NativeHelperBase.Log(1, "OpenAsync Get enableDBBackendName_Bidge = 1 : ");
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(1, "OpenAsync Get Enter:SqlConnection instance is passed null for [" + methodName + "]");
                            return;
                        }
                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        string BackendName = NativeHelperBase.getBackendNameForSql(connectionString);
                        NativeHelperBase.Log(1, "OpenAsync Get: MgdExited64 BackendName after tokenize " + BackendName);
                    }
                    else
                    {
                        NativeHelperBase.Log(1, " OpenAsync Get ND_BE_NAME  ");
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
                else if (methodName.EndsWith("System.Data.SqlClient.SqlConnection.OpenAsync"))
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            return;
                        }
                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        string BackendName = NativeHelperBase.getBackendNameForSql(connectionString);
                        NativeHelperBase.Log(1, "OpenAsync Get: MgdExited64 BackendName after tokenize " + BackendName);
                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
                else if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.ExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery"))
                {


                    // Hashing the same args0 reproduces the key that the entry handler sent, so
                    // the native side can match this exit to its entry.
                    Object x = args0.GetHashCode(); // sqlcommand object

                    // Command exits report a fixed 200 with ND_BE_NAME as both the method string
                    // and the backend.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
                }
                else if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    Type stringType = args1.GetType();

                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                        return;
                    }

                    String query = (String)args0.GetType().GetMethod("GetString")?.Invoke(args0, null);

                    // The cache exit uses the same event shape as the SqlClient command exit, but
                    // with 0 as the key.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);


                }

            }
            else
            {

                // .NET Framework commands also send the hash of args0, which pairs with the hash
                // sent by the framework entry branch.
                if (methodName.EndsWith("System.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery") || methodName.EndsWith("System.Data.OleDb.OleDbCommand.ExecuteReader"))
                {
                    Object x = args0.GetHashCode(); // sqlcommand object

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);

                }
                else if (methodName.EndsWith("System.Data.SqlClient.SqlDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DbDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Update"))
                {


                    // Adapter exits send no hash, matching their entry, which passed 0.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, 0);

                }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_HTTP_ENTRY--uint64,object,object,nint*,uint64,long,long,bool


        public static void handleExitCase_HTTP_ENTRY(String methodName, Object args0, Object args2, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur, bool isNetCore)
        {
            string methodToCheck = "";
            // Matches the same request-start method as the entry handler, so one request enters
            // and exits through paired branches.
            if (isNetCore)
            {
                methodToCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync";
            }
            else
            {
                methodToCheck = "System.Web.HttpRuntime.ProcessRequestNotificationPrivate";
            }
            if (methodName.EndsWith(methodToCheck))
            {
                try
                {
                    int statusCode = 0;
                    Type stringType = args0.GetType();
                    // HttpContext is read from args0 and cast to the concrete DefaultHttpContext
                    // type.
                    Microsoft.AspNetCore.Http.DefaultHttpContext context = (Microsoft.AspNetCore.Http.DefaultHttpContext)stringType.GetProperty("HttpContext").GetValue(args0, null);

                    if (context == null)
                    {
                        NativeHelperBase.Log(1, "Leave:HttpContext is passed null for method: [" + methodName + "]");
                        return;
                    }
                    // Response.StatusCode is the status set by the time ProcessRequestAsync
                    // returns.
                    statusCode = context.Response.StatusCode;

                    //64BIT: passed null explicitly for 'finalUrl' variable
                    String finalUrl = null;
                    try
                    {
                        int rfp_flag = 0;

                        // The event carries the status and the duration. The URL position is null
                        // because the path was sent at entry.
                        NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", statusCode, dur, 0, finalUrl, null, starttime, null, ref rfp_flag, 0, 0);
                    }
                    catch (Exception e)
                    {
                        int line_no1 = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                        int line_no = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Leave:currentNotification for method: [" + methodName + "]");
                    }

                    // IF JUST EXITED METHOD - REDUCE DEPTH
                    try
                    {
                        // Lowers the depth first, then frees the native tlsData only when the
                        // depth is at or below 0 and getEndfpFlag returns 1. For example, depth 1
                        // becoming 0 with flag 1 frees it, while depth 2 becoming 1 keeps it.
                        HelperThreadLocal.reduceHelperDepth();
                        int helperDepth = (int)HelperThreadLocal.getHelperDepth();
                        int endfpFlag = NativeMethods.getEndfpFlag(tlsData);
                        if (helperDepth <= 0 && endfpFlag == 1)
                        {
                            NativeMethods.freeTLSData(tlsData);
                        }
                    }
                    catch (Exception e)
                    {
                        int line_no = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                        int line_no1 = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(0, "Exception Occurred: tlsData: [" + tlsData.ToString("X") + "] For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in : " + e.Message + "---line no=" + line_no1 + "-" + line_no);
                    }
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    int line_no1 = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: tlsData: [" + tlsData.ToString("X") + "] For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in : " + ex.Message + "---line no=" + line_no1 + "-" + line_no);
                }
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.ProcessRequestNoDemand"))
            {
                //Sending actual response code from here
                int rfp_flag = 0;
                // The exit sends status 0, then applies the same depth and free rule as the
                // ProcessRequestAsync branch.
                int statusCode = 0;
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", statusCode, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();
                int tempHelperDepth1 = (int)HelperThreadLocal.getHelperDepth();
                int endfpFlag1 = NativeMethods.getEndfpFlag(tlsData);
                // Depth at or below 0 together with end flag 1 is the only case where the native
                // tlsData is freed. Any other combination keeps it alive.
                if (tempHelperDepth1 <= 0 && endfpFlag1 == 1)
                {
                    NativeMethods.freeTLSData(tlsData);
                }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_default--nint*,uint64,long,long

        public static void handleExitCase_default(ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {
            int rfp_flag = 0;

            // Generic exit for methods with no special branch: an empty method string, -1 as the
            // status, and the duration.
            NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_ASYNC_CALL32--uint32,object,object,object,nint*,uint,long

        public static void handleEntryCase_ASYNC_CALL32(string methodName, Object args0, Object args1, Object args3, ref IntPtr tlsData, uint finfoPtr, long startTime)
        {
            // The 32-bit counterpart of handleEntryCase_ASYNC_CALL. It uses the same hand-off
            // through async_op_hashmap, but sets no response tags and passes 0 in the thirteenth
            // argument.
            int rfp_flag = 0;
            if (methodName.EndsWith("System.Threading.ThreadPool.QueueUserWorkItemHelper"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                Object x = args0; // QUWIHelper object

                if (x == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP QueueUserWorkItemHelper Enqueue- QueueUserWorkItemCallBack object passed null");
                    return;
                }

                // Same hash key as the 64-bit path, so work items queued here and executed through
                // either variant share one map.
                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    if (!NativeHelperBase.async_op_hashmap.ContainsKey(xh))
                    {
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);
                    }
                    else
                    {
                        NativeHelperBase.async_op_hashmap.Remove(xh);
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);

                    }
                }


            }
            else if (methodName.EndsWith("System.Threading.IThreadPoolWorkItem.ExecuteWorkItem"))
            {
                Object o = args0; // QUWIHelper object

                if (o == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP ExecuteWorkItem- 0th argument passed null");
                    return;
                }

                long oh = o.GetHashCode();

                lock (lockObject)
                {
                    // As in the 64-bit version, TryGetValue overwrites the incoming tlsData, with
                    // zero on a miss.
                    NativeHelperBase.async_op_hashmap.TryGetValue(oh, out tlsData);
                }
                lock (lockObject)
                {
                    NativeHelperBase.async_op_hashmap.Remove(oh);
                }

                if (tlsData == System.IntPtr.Zero)
                    return;

                //Function Call Stack Not maintained for this method
                // IF JUST ENTERED METHOD - INCREMENT DEPTH
                HelperThreadLocal.incrementHelperDepth(methodName);

                HelperThreadLocal.setTlsData(tlsData);

                return;
            }
            else if (methodName.EndsWith("System.Runtime.IOThreadScheduler.ScheduleCallbackLowPriNoFlow"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                Object x = args1; //activity

                if (x == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP [" + methodName + "] 1st argument passed null");
                    return;
                }

                // Keyed on args1's hash, the same as the 64-bit ScheduleCallbackLowPriNoFlow
                // branch.
                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    if (!NativeHelperBase.async_op_hashmap.ContainsKey(xh))
                    {
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);
                    }
                    else
                    {
                        NativeHelperBase.async_op_hashmap.Remove(xh);
                        NativeHelperBase.async_op_hashmap.Add(xh, tlsData);

                    }
                }

            }
            else if (methodName.EndsWith("System.ServiceModel.Activation.HostedHttpRequestAsyncResult.OnBeginRequest"))
            {

                Object x = args0; // HostedHttpRequestAsyncResult object

                if (x == null)
                {
                    NativeHelperBase.Log(0, "AsyncOP [" + methodName + "] 0th argument passed null for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                    return;
                }

                long xh = x.GetHashCode();

                lock (lockObject)
                {
                    NativeHelperBase.async_op_hashmap.TryGetValue(xh, out tlsData);
                }
                lock (lockObject)
                {
                    NativeHelperBase.async_op_hashmap.Remove(xh);
                }
                if (tlsData == System.IntPtr.Zero)
                {
                    // Same fallback as the 64-bit version when the hand-off map has no entry.
                    tlsData = NativeHelperBase.getTlsData_from_Bridge_Context_Items(methodName);
                    if (tlsData == System.IntPtr.Zero)
                    {
                        return;
                    }
                }
                HelperThreadLocal.setTlsData(tlsData);
                //Function Call Stack Not maintained for this method
                // IF JUST ENTERED METHOD - INCREMENT DEPTH                
                HelperThreadLocal.incrementHelperDepth(methodName);

                // Records an entry after binding and raising the depth. The 32-bit exit lowers the
                // depth and records the exit.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                return;
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetRequestStream") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetRequestStream"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    NativeHelperBase.Log(0, "HttpWebRequest instance is passed null for tlsData: [" + tlsData.ToString("X") + "] for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                    return;
                }

                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);
                // Same header stamping as the 64-bit GetRequestStream branch. A zero pointer is
                // logged at level 2, and the request is left unchanged.
                IntPtr backendNameStringPtr =NativeMethods.getCallOutInfoHeader(tlsData, backendName);

                if (backendNameStringPtr == System.IntPtr.Zero)
                {
                    NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for tlsData: [" + tlsData.ToString("X") + "] for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                }
                else
                {
                    string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);

                    if (!String.IsNullOrEmpty(headerString))
                    {
                        // Remove does nothing when the header is absent, so these two calls
                        // replace any earlier value.
                        request.Headers.Remove("QualatraNDFPInstance");
                        request.Headers.Add("QualatraNDFPInstance", headerString);
                    }
                }

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

            }
            else if (methodName.EndsWith("log4net.ILog.Info") || methodName.EndsWith("log4net.ILog.Error"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;
                String message = (String)args3;
                // No response tag and no message is passed. Only the entry event is sent.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }

            else if (methodName.EndsWith("NLog.Logger.Error"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                // Exception details are gated by the same native switch as the 64-bit NLog branch.
                if (NativeMethods.enableStackTraceFromPH_Bridge() == 1)
                {

                    Object x = args1;
                    if (x == null)
                        return;

                    if (x.GetType().ToString().Contains("Exception"))
                    {
                        Exception ex = (Exception)x;
                      

                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        string fileName = new StackTrace(ex, true).GetFrame(0).GetFileName();
                        string methodNameInException = new StackTrace(ex, true).GetFrame(0).GetMethod().Name;
                        Type m_class_name = new StackTrace(ex, true).GetFrame(0).GetMethod().DeclaringType;
                        string methodName1 = m_class_name + "." + methodNameInException;

                        // Same four combinations of file name and inner exception as the 64-bit
                        // NLog branch, with the same literals for the missing parts.
                        if (ex.InnerException == null && fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (ex.InnerException == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, ex.InnerException.ToString());
                        }
                        else
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodNameInException.ToString(), line_no, ex.InnerException.ToString());
                        }
                    }
                }

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }

            else if (methodName.EndsWith("Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager.HandleException"))
            {

                if (tlsData == System.IntPtr.Zero)
                    return;
                // Same as the 64-bit HandleException branch, including the logged null-exception
                // return.
                if (NativeMethods.enableStackTraceFromPH_Bridge() == 1)
                {
                    Object x = args1;
                    if (x == null)
                    {
                        NativeHelperBase.Log(0, "Enter:Exception instance is passed null");
                        return;
                    }
                    if (x.GetType().ToString().Contains("Exception"))
                    {

                        Exception ex = (Exception)x;
                        StackTrace stackTrace = new StackTrace(ex, true); //creates a new stack trace from the exception
                        StackFrame[] StackFrames = stackTrace.GetFrames();//get the callstack from the exception

                        int nFrames = stackTrace.FrameCount;
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        string fileName = new StackTrace(ex, true).GetFrame(0).GetFileName();
                        string methodNameInException = new StackTrace(ex, true).GetFrame(0).GetMethod().Name.ToString();
                        string m_class_name = new StackTrace(ex, true).GetFrame(0).GetMethod().DeclaringType.ToString();
                        string methodName1 = m_class_name + "." + methodNameInException;

                        // Same four-way choice as the other exception branches.
                        if (ex.InnerException == null && fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (ex.InnerException == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, "ExceptionCause:-");
                        }
                        else if (fileName == null)
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, "FileName", ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodName1, line_no, ex.InnerException.ToString());
                        }
                        else
                        {
                            NativeMethods.sendStackTraceDetails(tlsData, ex.StackTrace, fileName, ex.GetType().ToString(), m_class_name.ToString(), ex.Message, methodNameInException.ToString(), line_no, ex.InnerException.ToString());
                        }
                    }

                }

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }

        }


        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_HTTP_CALLOUT32--uint32,object,object,nint*,uint,long

        public static void handleEntryCase_HTTP_CALLOUT32(string methodName, Object args0, Object args1, ref IntPtr tlsData, uint finfoPtr, long startTime)
        {
            // The 32-bit counterpart of handleEntryCase_HTTP_CALLOUT. It stamps headers the same
            // way but sends null for the backend and 0 for the other flags.
            Type xType = args0.GetType();

            if ( xType == null )
            {
                NativeHelperBase.Log(0, "Type of args0 returned as null so breaking.");
                return;
            }

            bool isHTTPClient = false;

            if(xType.FullName.EndsWith("System.Net.Http.HttpClient") || xType.FullName.EndsWith("System.Net.Http.HttpClientHandler"))
            {
                isHTTPClient = true;
            }

            if (isHTTPClient)
            {
                if (methodName.EndsWith("System.Net.Http.HttpClient.SendAsync") || methodName.EndsWith("System.Net.Http.HttpClientHandler.SendAsync"))
                {
                    HttpRequestMessage request = (HttpRequestMessage)args1;

                    if (request == null)
                    {
                        NativeHelperBase.Log(0, "Enter:HttpRequestMessage passed null");
                        return;
                    }

                    int configBackendName = NativeHelperBase.get_configBackendName();
                    string backendName = NativeHelperBase.getBackendNameForHttpClient(request, configBackendName);

                    //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                    IntPtr backendNameStringPtr = NativeMethods.getCallOutInfoHeader(tlsData, backendName);
                    if (backendNameStringPtr == System.IntPtr.Zero)
                    {
                        NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for method: " + methodName);
                    }
                    else
                    {
                        string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);
                        if (!String.IsNullOrEmpty(headerString))
                        {
                            // As in the 64-bit path, the old value is removed first, so Add does
                            // not append a second one.
                            if (request.Headers.Contains("QualatraNDFPInstance"))
                            {
                                request.Headers.Remove("QualatraNDFPInstance");
                            }

                            request.Headers.Add("QualatraNDFPInstance", headerString);
                        }
                    }

                    int rfp_flag = 0;

                    // Entry event with 200 in the status position, like the 64-bit HttpClient
                    // path, but without a backend name.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", 200, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                }
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetResponse") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetResponse"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    return;
                }

                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);

                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                IntPtr backendNameStringPtr = NativeMethods.getCallOutInfoHeader(tlsData, backendName);
                
                if (backendNameStringPtr == System.IntPtr.Zero)
                {
                    NativeHelperBase.Log(2, "getCallOutInfoHeader returned null for method: " + methodName);
                }
                else
                {
                    string headerString = Marshal.PtrToStringAnsi(backendNameStringPtr);
                    if (!String.IsNullOrEmpty(headerString))
                    {
                        request.Headers.Remove("QualatraNDFPInstance");
                        request.Headers.Add("QualatraNDFPInstance", headerString);
                    }
                }

                int rfp_flag = 0;


                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", 200, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
                // As in the 64-bit version, runs after the entry event with the request and the
                // transaction pointer.
                NativeHelperBase.getpropogationheader(args0, tlsData);
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_PG32--uint32,object,nint*,uint64,long

        public static void handleEntryCase_PG32(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Takes finfoPtr as ulong like the 64-bit handler. Otherwise it matches
            // handleEntryCase_PG, including the response tag and the command hash.
            if (methodName.EndsWith("Npgsql.NpgsqlConnection.Open"))
            {
                // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'server' is found.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 20);
                return;
            }

            if (methodName.EndsWith("Npgsql.NpgsqlCommand.ExecuteReader"))
            {
                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                string query = (string)stringType.GetProperty("CommandText").GetValue(args0, null);

                string paramValue = null;
                try
                {
                    paramValue = NativeHelperBase.GetParameterValueForPGSql(args0);
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "---line no=" + line_no);
                }

                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }

                int rfp_flag = 0;

                // The boxed hash is passed last. handleExitCase_PG32 hashes the same command, so
                // the native side can pair the two events.
                Object x = args0.GetHashCode();

                threadLocalData.Value.responseObject = args0;
                threadLocalData.Value.responseType = 8;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 1, null, paramValue, startTime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_Mongo32--uint32,object,nint*,uint64,long

        public static void handleEntryCase_Mongo32(String methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Same six MongoDB write methods and the same labels as handleEntryCase_Mongo.
            if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
            {

                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(1, "instance is passed null for [" + methodName + "]");
                    return;
                }

                Object collectionNamespace = stringType.GetProperty("CollectionNamespace").GetValue(args0, null);

                if (collectionNamespace == null)
                {
                    NativeHelperBase.Log(1, "collectionNamespace is passed null for [" + methodName + "]");
                    return;
                }

                // As in the 64-bit version, the full namespace name becomes the start of the
                // recorded label, for example "shop.orders_DELETE".
                string collection = (string)collectionNamespace.GetType().GetProperty("FullName").GetValue(collectionNamespace, null);
                NativeHelperBase.Log(1, "inside mgdentered: collection: " + collection);

                String methodNameToAppend = collection;

                if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_INSERT";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_REPLACE";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") || methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_UPDATE";
                }
                else if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") || methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync"))
                {
                    methodNameToAppend = methodNameToAppend + "_DELETE";
                }

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, methodNameToAppend, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_ORACLE32--uint32,object,nint*,uint32,long

        public static void handleEntryCase_ORACLE32(String methodName, Object args0, ref IntPtr tlsData, uint finfoPtr, long startTime)
        {

            // Only System.Data.OracleClient opens resolve the name here, with selector 28. The
            // managed driver's open is not matched on entry in this variant.
            if (methodName.EndsWith("System.Data.OracleClient.OracleConnection.Open"))
            {
                // Extracting BackendName from ConnectionString and storing it in ND_BE_NAME string, when word 'data source' is found.
                String backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 28);
                return;
            }

            if (methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteReader") || methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteNonQueryInternal"))
            {

                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                string query = null;
                PropertyInfo queryX = stringType.GetProperty("CommandText");

                if (queryX != null)
                {
                    query = (string)queryX.GetValue(args0, null);
                }

                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }

                int rfp_flag = 0;

                // Sends the query with null for the backend, unlike the 64-bit OracleClient
                // branch, which passes ND_BE_NAME.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
                return;
            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader") || methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteNonQuery"))
            {
                Type stringType = args0.GetType();
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:ExecuteQuery instance is passed null for System.Data.SqlClient");
                    return;
                }

                string query = null;
                PropertyInfo queryX = stringType.GetProperty("CommandText");

                if (queryX != null)
                {
                    query = (string)queryX.GetValue(args0, null);
                }

                String paramValue = null;
                try
                {
                    // Failures are logged with the full stack trace instead of a line number. The
                    // query is still recorded.
                    paramValue = NativeHelperBase.GetParameterValueForOracle(args0);
                }
                catch (Exception ex)
                {
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + ex.Message + "--StackTrace = " + ex.StackTrace);
                }

                if (!String.IsNullOrEmpty(query) && query.Length > 2048)
                {
                    query = query.Substring(0, 2048);
                }

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, paramValue, startTime, null, ref rfp_flag, 0, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_CUSTOM_LOG32 | void | string | object | object | object | object | object | nint* | uint32 | long

        public static void handleEntryCase_CUSTOM_LOG32(String methodName, Object args0, Object args1, Object args2, Object args3, Object args4, ref IntPtr tlsData, uint finfoPtr, long startTime)
        {
            // Declared without a value. The compiler accepts it because both ref uses below come
            // after assignments on every path.
            int rfp_flag;

            try
            {

                // Same 1-based argument selection as handleEntryCase_CUSTOM_LOG, but without
                // response tagging and without the extra log for position 2.
                int xPosOfMethod = NativeMethods.getArgsPosForCustomLog(methodName);
                String valueToLog = null;

                if (xPosOfMethod == 1)
                {
                    if (args0.GetType() == typeof(String))
                    {
                        valueToLog = (String)args0;
                    }
                }
                else if (xPosOfMethod == 2)
                {
                    if (args1.GetType() == typeof(String))
                    {
                        valueToLog = (String)args1;
                    }
                }
                else if (xPosOfMethod == 3)
                {
                    if (args2.GetType() == typeof(String))
                    {
                        valueToLog = (String)args2;
                    }
                }
                else if (xPosOfMethod == 4)
                {
                    if (args3.GetType() == typeof(String))
                    {
                        valueToLog = (String)args3;
                    }
                }
                else if (xPosOfMethod == 5)
                {
                    if (args4.GetType() == typeof(String))
                    {
                        valueToLog = (String)args4;
                    }
                }
                else if (xPosOfMethod > 5 || xPosOfMethod <= 0)
                {
                    NativeHelperBase.Log(0, "Position of argument in method is greater than 4 or equal to 0 and currently we do not handle for these cases.");
                }

                if (!String.IsNullOrEmpty(valueToLog))
                {
                    NativeMethods.dumpLogMessage_Bridge(tlsData, valueToLog);
                }

                // Reset just before the first native call. If the try block throws before this
                // point, only the second call below runs.
                rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }
            catch (Exception e)
            {
                int line_no = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + e.Message + "---line no=" + line_no);
            }

            // As in the 64-bit version, this second event runs in every case. A normal pass sends
            // one event with an empty method string and one with methodName.
            rfp_flag = 0;

            NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, methodName, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_RABBITMQ_CALLOUT32 | void | string | object | nint* | uint32 | long | bool

        public static void handleEntryCase_RABBITMQ_CALLOUT32(String methodName, Object args0, ref IntPtr tlsData, uint finfoPtr, long startTime, bool isNetCore)
        {

            // In this variant the source of the name depends on isNetCore. .NET Core parses
            // args0.ToString() through getConnectionStringForMQ, while .NET Framework uses
            // selector 13 with args0 by ref.
            if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicConsume"))
            {
                string backend_name;

                if (isNetCore)
                {
                    backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                }
                else
                {
                    backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 13);
                }

                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                if (backend_name != null)
                {
                    NativeMethods.getCallOutInfoHeader(tlsData, backend_name);
                }
                int rfp_flag = 0;

                // The entry event omits the backend name even though it was resolved above. The
                // name only feeds the header call.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

            }
            else if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicPublish"))
            {
                string backend_name;
                if (isNetCore)
                {
                    backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                }
                else
                {
                    backend_name = NativeHelperBase.getDBBackendNameGlobal(ref args0, 13);
                }
                //Calling this method here to propogate header to common backend as CustomBackend does not extend HttpWebRequest  
                if (backend_name != null)
                {
                    NativeMethods.getCallOutInfoHeader(tlsData, backend_name);

                }
                int rfp_flag = 0;

                // Same event shape as BasicConsume in this variant.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_Redis32--uint32,object,nint*,uint64,long
        public static void handleEntryCase_Redis32(String methodName, Object args1, ref IntPtr tlsData, ulong finfoPtr, long startTime)
        {

            // Connect entry only clears ND_BE_NAME. No event is recorded, unlike the 64-bit
            // handler, which records one.
            if (methodName.EndsWith("StackExchange.Redis.ConnectionMultiplexer.Connect"))
            {
                NativeHelperBase.ND_BE_NAME = "";
                return;
            }
            if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
            {
                Type stringType = args1.GetType();
                String query = (String)args1;
                if (stringType == null)
                {
                    NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                    return;
                }
                // Same labels as the 64-bit handler. The GetStringAsync suffix does not match the
                // GetString test, so each method gets its own label.
                if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString"))
                {
                    query = "GET";
                }
                else if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString"))
                {
                    query = "SET";
                }
                else if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    query = "GET_ASYNC";
                }
                int rfp_flag = 0;
                // Unlike most 32-bit events, this one passes 1 in the thirteenth argument, the
                // same as the 64-bit Redis entry.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 1, 0);

            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_TX_EXIT32--uint32,object,object,nint*,uint32,long,bool
        public static void handleEntryCase_TX_EXIT32(String methodName, Object args0, Object args2, ref IntPtr tlsData, uint finfoPtr, long startTime, bool isNetCore)
        {
            // The 32-bit counterpart of handleEntryCase_TX_EXIT. It reads HttpContext from args2,
            // and it collects headers only when the native capture flag is on.
            int statusCode = -1;
            string methodToCheck = "";
            if (isNetCore)
            {
                methodToCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.DisposeContext";
            }
            else
            {
                methodToCheck = "System.Web.HttpRuntime.FinishPipelineRequest";
            }

            if (methodName.EndsWith(methodToCheck))
            {
                string headersString = "";

                // args2's HttpContext property is read by reflection and cast to the ASP.NET Core
                // HttpContext.
                Object x = args2.GetType().GetProperty("HttpContext").GetValue(args2, null);
                Microsoft.AspNetCore.Http.HttpContext httpContext = (Microsoft.AspNetCore.Http.HttpContext)x;

                if (httpContext == null)
                {
                    NativeHelperBase.Log(1, "FinishPipeline: context null for method:" + methodName);
                    return;
                }

                if (((Microsoft.AspNetCore.Http.HttpContext)httpContext).Response != null)
                {
                    statusCode = ((Microsoft.AspNetCore.Http.HttpContext)httpContext).Response.StatusCode;
                }

                // Headers are built only when getHttpRespCaptureFlag returns 1. Otherwise
                // headersString stays empty and the capture call below is skipped.
                int httpRespCaptureFlag = NativeMethods.getHttpRespCaptureFlag();
                if (1 == httpRespCaptureFlag)
                {
                    Microsoft.AspNetCore.Http.HttpResponse response = ((Microsoft.AspNetCore.Http.HttpContext)x).Response;

                    var headers = new StringBuilder();

                    // Same key=value&... encoding, 2048 cap and percent escaping as the 64-bit
                    // version, so both variants produce identical header strings.
                    foreach (var val in response.Headers)
                    {
                        string value = ((StringValues)val.Value).ToString();
                        var builder = new StringBuilder(value).Replace("=", "%3d");
                        string builderString = builder.ToString();
                        headers.Append(val.Key + "=" + builderString + "&");
                    }

                    string responseHeaders = headers.ToString().TrimEnd('&', ' ');

                    if (responseHeaders.Length > 2048)
                        responseHeaders = responseHeaders.Substring(0, 2048);

                    headersString = new StringBuilder(responseHeaders).Replace(",", "%2C").Replace("\n", "%0A").Replace("\r", "%0D").Replace("\'", "%27").Replace("\"", "%22").Replace("\\", "%5C").Replace("|", "%7C").Replace(":", "%3A").Replace("^", "%5E").Replace("/", "%2F").ToString();
                }

                try
                {
                    if (!String.IsNullOrEmpty(headersString))
                    {
                        if(statusCode != -1)
                        {
                            NativeMethods.CaptureHttpReqRespHeaders(tlsData, headersString, "resp", statusCode);
                        }
                    }
                    Thread.SetData(HelperThreadLocal.httpReqRespFlagSlot, 0);
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: " + "For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in httpReqRespFlagSlot: " + ex.Message + "---line no=" + line_no);
                }

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", statusCode, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                Microsoft.AspNetCore.Http.HttpContext finishPipelineHttpContext = httpContext;

                // Same ND_ORIG_REQUEST gate, so the transaction ends at most once per context.
                if (finishPipelineHttpContext != null && finishPipelineHttpContext.Items != null && finishPipelineHttpContext.Items.ContainsKey("ND_ORIG_REQUEST"))
                {
                    finishPipelineHttpContext.Items.Remove("ND_ORIG_REQUEST");
                    NativeHelperBase.NativeCallTransactionEnd(ref tlsData, finfoPtr, statusCode, startTime);
                }
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.FinishRequest"))
            {
                try
                {
                    if (HelperThreadLocal.httpReqRespFlagSlot != null)
                    {
                        int checkReqRespFlag = (int)Thread.GetData(Thread.GetNamedDataSlot("httpReqRespFlag"));
                        if (1 == checkReqRespFlag)
                        {
                            Thread.SetData(HelperThreadLocal.httpReqRespFlagSlot, 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception in httpReqRespFlagSlot: " + ex.Message + "-----line no" + line_no);
                    string stack = Environment.StackTrace;
                    NativeHelperBase.Log(0, "MgdEnteredFunction64-StackTrace:\n" + stack);
                }

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, "", statusCode, 0, 0, null, null, startTime, null, ref rfp_flag, 0, 0);

                // Here FinishRequest ends the transaction only when isNetCore is true. The 64-bit
                // version ends it unconditionally.
                if (isNetCore)
                {
                    NativeHelperBase.NativeCallTransactionEnd(ref tlsData, finfoPtr, statusCode, startTime);
                }
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleEntryCase_HTTP_ENTRY32--uint32,object,object,object,nint*,uint32,long,bool

        public static void handleEntryCase_HTTP_ENTRY32(String methodName, Object args0, Object args1, Object args2, ref IntPtr tlsData, uint finfoPtr, long startTime, bool isNetCore)
        {
            // UnknownUrl stays as the query on the ProcessRequestNoDemand path.
            string query = "UnknownUrl"; // set UnknownUrl if url is not available
            string userSessionCookie = null;
            int rfp_flag = 0;
            string methodToCheck = "";
            if (isNetCore)
            {
                methodToCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync";
            }
            else
            {
                methodToCheck = "System.Web.HttpRuntime.ProcessRequestNotificationPrivate";
            }

            if (methodName.EndsWith(methodToCheck))
            {
                // This variant logs every request-start hit at level 0, with the tlsData value in
                // hexadecimal.
                NativeHelperBase.Log(0, "For method: [" + methodName + "] tlsData: [" + tlsData.ToString("X") + "]");

                Type stringType = args1.GetType();

                if (stringType == null)
                {
                    NativeHelperBase.Log(1, "The type object is null");
                    return;
                }

                Microsoft.AspNetCore.Http.HttpContext context = (Microsoft.AspNetCore.Http.HttpContext)stringType.GetProperty("HttpContext").GetValue(args1, null);

                if (context == null)
                {
                    NativeHelperBase.Log(1, "HttpContext is passed null for ProcessRequestNotificationPrivate");
                    return;
                }

                query = (String)context.Request.Path.ToString();

                userSessionCookie = (string)context.Request.Headers["QualatraNDFPInstance"];

                // The path doubles as the query sent in the entry event, through the same
                // getTlsData lookup as the 64-bit version.
                tlsData = HelperThreadLocal.getTlsData(context, userSessionCookie, query, args1, ref rfp_flag);

                if (tlsData == System.IntPtr.Zero)
                    return;

                // No response tag is set before this event, so printExceptionMessage keeps
                // whatever tag this thread had before.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
                
                // IF JUST ENTERED METHOD - INCREMENT DEPTH
                HelperThreadLocal.incrementHelperDepth(methodName);

                return;
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.ProcessRequestNoDemand"))
            {
                //Function Call Stack Not maintained for this method

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 0, query, -1, startTime, 0, null, null, startTime, null, ref rfp_flag, 0, 0);
                // IF JUST ENTERED METHOD - INCREMENT DEPTH

                HelperThreadLocal.incrementHelperDepth(methodName);

                return;
            }
            else if (methodName.EndsWith("Logger.logfile"))
            {
                if (tlsData == System.IntPtr.Zero)
                    return;

                NativeMethods.SetenableNDNFDataTransferForPH();
                return;
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_ORACLE32--uint32,object,nint*,uint32,long,long,bool

        public static void handleExitCase_ORACLE32(string methodName, Object args0, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur, bool isNetCore)
        {
            // The 32-bit counterpart of handleExitCase_ORACLE, sending null as the backend in the
            // events.
            if (methodName.EndsWith("System.Data.OracleClient.OracleConnection.Open"))
            {
                if (isNetCore)
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(0, "Enter:OracleConnection instance is passed null for [" + methodName + "]");
                            return;
                        }

                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        NativeHelperBase.getBackendNameForOracle(connectionString);

                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }
            }
            else if (methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteReader") || methodName.EndsWith("System.Data.OracleClient.OracleCommand.ExecuteNonQueryInternal"))
            {
                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME , -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleConnection.Open"))
            {

                // Unlike the 64-bit version, the managed driver's open resolves the name on both
                // runtimes, because there is no isNetCore check here.
                if (NativeMethods.enableDBBackendName_Bidge() == 1)
                {
                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:OracleConnection instance is passed null for [" + methodName + "]");
                        return;
                    }

                    string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                    NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                    NativeHelperBase.getBackendNameForOracle(connectionString);

                }
                else
                {
                    NativeHelperBase.ND_BE_NAME = "";
                }

                return;
            }

            else if (methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader") || methodName.EndsWith("Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteNonQuery"))
            {
                int rfp_flag = 0;

                // Sends ND_BE_NAME as the method string with null as the backend and 0 in the
                // thirteenth argument.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME , -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_ASYNC_CALL32--uint32,nint*,uint32,long,long

        public static void handleExitCase_ASYNC_CALL32(string methodName, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur)
        {
            // The 32-bit counterpart of handleExitCase_ASYNC_CALL. It lowers the depth on the same
            // branches and passes 0 in the thirteenth argument.
            int rfp_flag = 0;

            if (methodName.EndsWith("System.Net.HttpWebRequest.GetRequestStream") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetRequestStream"))
            {
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

            }
            else if (methodName.EndsWith("System.Threading.IThreadPoolWorkItem.ExecuteWorkItem"))
            {
                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();

                return;
            }
            else if (methodName.EndsWith("System.ServiceModel.Activation.HostedHttpRequestAsyncResult.OnBeginRequest"))
            {
                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();

                // The depth is lowered before the exit event, matching the 32-bit entry, which
                // bound and raised it.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
                return;
            }
            else if (methodName.EndsWith("NLog.Logger.Error"))
            {

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

            }
            else if (methodName.EndsWith("Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionManager.HandleException"))
            {

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_HTTP_CALLOUT32--uint32,object,object,nint*,uint32,long,long

        public static void handleExitCase_HTTP_CALLOUT32(string methodName, Object args0, Object args1, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur)
        {
            // Same type test as the 32-bit entry, so the same branch runs on entry and on exit.
            Type xType = args0.GetType();

            if ( xType == null )
            {
                NativeHelperBase.Log(0, "Type of args0 returned as null so breaking.");
                return;
            }

            bool isHTTPClient = false;

            if(xType.FullName.EndsWith("System.Net.Http.HttpClient") || xType.FullName.EndsWith("System.Net.Http.HttpClientHandler"))
            {
                isHTTPClient = true;
            }

            if (isHTTPClient)
            {
                if (methodName.EndsWith("System.Net.Http.HttpClient.SendAsync") || methodName.EndsWith("System.Net.Http.HttpClientHandler.SendAsync"))
                {
                    HttpRequestMessage request = (HttpRequestMessage)args1;

                    if (request == null)
                    {
                        NativeHelperBase.Log(0, "Enter:HttpClient instance is passed null");
                        return;
                    }

                    int configBackendName = NativeHelperBase.get_configBackendName();
                    string backendName = NativeHelperBase.getBackendNameForHttpClient(request, configBackendName);

                    int sent_call_out_fg = 0;

                    // The CallOutDone marker works as in the 64-bit exit. Only the first exit seen
                    // for a message sends flag 1.
                    if (!request.Headers.Contains("CallOutDone"))
                    {
                        sent_call_out_fg = 1;
                        request.Headers.Add("CallOutDone", "1");
                    }

                    int rfp_flag = 0;

                    // Same values as the 64-bit exit, except null for the backend and 0 in the
                    // thirteenth argument.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backendName, 200, dur, sent_call_out_fg, request.RequestUri.OriginalString, null, starttime, null, ref rfp_flag, 0, 0);

                }
            }
            else if (methodName.EndsWith("System.Net.HttpWebRequest.GetResponse") || methodName.EndsWith("System.Net.HttpWebRequest.BeginGetResponse"))
            {
                HttpWebRequest request = (HttpWebRequest)args0;

                if (request == null)
                {
                    NativeHelperBase.Log(0, "Leave:HttpWebRequest instance is passed null for System.Net.HttpWebRequest.GetResponse");
                    return;
                }

                int configBackendName = NativeHelperBase.get_configBackendName();
                string backendName = NativeHelperBase.getBackendName(request, configBackendName);

                int sent_call_out_fg = 0;

                // An absent or empty CallOutDone header sets flag 1 and adds the header, so a
                // repeated exit for the same request sends 0.
                if (String.IsNullOrEmpty((string)request.Headers.Get("CallOutDone")))
                {
                    sent_call_out_fg = 1;
                    request.Headers.Add("CallOutDone", "1");
                }

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backendName, 200, dur, sent_call_out_fg, request.RequestUri.OriginalString, null, starttime, null, ref rfp_flag, 0, 0);

            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_Mongo32--uint32,nint*,uint32,long,long
        public static void handleExitCase_Mongo32(string methodName, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur)
        {
            if (methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.InsertOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.ReplaceOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteOneAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.DeleteManyAsync") ||
                methodName.EndsWith("MongoDB.Driver.MongoCollectionBase`1.UpdateManyAsync"))
            {

                int rfp_flag = 0;


                // Reports ND_BE_NAME with the duration, without a backend position, like the other
                // 32-bit exits.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_RABBITMQ_CALLOUT32 | void | string | object | nint* | uint32 | long | long | bool

        public static void handleExitCase_RABBITMQ_CALLOUT32(string methodName, Object args0, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur, bool isNetCore)
        {

            int rfp_flag = 0;

            if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicConsume"))
            {
                string backend_name;

                // .NET Core parses args0.ToString() again at exit. .NET Framework reuses
                // ND_BE_NAME.
                if (isNetCore)
                {
                    backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                }
                else
                {
                    backend_name = NativeHelperBase.ND_BE_NAME;
                }

                // 1 in the seventh position as in the 64-bit exit, but with null for the backend.
                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backend_name, -1, dur, 1, null, null, starttime, null, ref rfp_flag, 0, 0);
            }
            else if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicPublish"))
            {
                string backend_name;

                if (isNetCore)
                {
                    backend_name = NativeHelperBase.getConnectionStringForMQ(args0.ToString());
                }
                else
                {
                    backend_name = NativeHelperBase.ND_BE_NAME;
                }

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, backend_name, -1, dur, 1, null, null, starttime, null, ref rfp_flag, 0, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_Redis32--uint32,object,nint*,uint64,long,long
        public static void handleExitCase_Redis32(string methodName, Object args0, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur, bool isNetCore)
        {

            if (methodName.EndsWith("StackExchange.Redis.ConnectionMultiplexer.Connect"))
            {
                // On .NET Core the Connect exit sets or clears ND_BE_NAME from the multiplexer's
                // text. On .NET Framework it does nothing. No event is recorded for Connect on
                // either runtime.
                if (isNetCore)
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(1, "Enter:RedisCache  instance is passed null ");
                            return;
                        }
                        // Keeps the text before the first colon, for example "cache1" from
                        // "cache1:6379".
                        NativeHelperBase.ND_BE_NAME = args0.ToString().Split(':')[0];
                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                }
                return;
            }
            //Added to handle distributed cache GetSet methods
            if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
            {
                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, -1, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_PG32--uint32,object,nint*,uint64,long,long
        public static void handleExitCase_PG32(string methodName, Object args0, ref IntPtr tlsData, ulong finfoPtr, long starttime, long dur)
        {
            if (methodName.EndsWith("Npgsql.NpgsqlCommand.ExecuteReader"))
            {
                // Same command hash as the 32-bit PostgreSQL entry, so the two events pair up.
                Object x = args0.GetHashCode(); // NpgsqlCommand object

                int rfp_flag = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME , -1, dur, 0, null, null, starttime, NativeHelperBase.ND_BE_NAME, ref rfp_flag, 1, (int)x);
            }

        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_SQL_CALLOUT32--uint32,object,object,nint*,uint32,long,long,bool
        public static void handleExitCase_SQL_CALLOUT32(string methodName, Object args0, Object args1, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur, bool isNetCore)
        {
            int rfp_flag = 0;

            if (isNetCore)
            {

                // Opens resolve the backend name and return, as in the 64-bit exit, with the same
                // capture switch.
                if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.Open") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.OpenAsync") || methodName.EndsWith("Microsoft.EntityFrameworkCore.Storage.RelationalConnection.OpenAsync"))
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(1, "Enter:SqlConnection instance is passed null for [" + methodName + "]");
                            return;
                        }

                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        NativeHelperBase.getBackendNameForSql(connectionString);

                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }

                // The RabbitMQ methods that the SQL entry matched on .NET Core get their exit
                // here, with a fixed 200 and the duration.
                if (methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.QueueDeclare") || methodName.EndsWith("RabbitMQ.Client.Impl.ModelBase.BasicGet"))
                {

                    Type stringType = args0.GetType();
                    if (stringType == null)
                    {
                        NativeHelperBase.Log(1, "Exit :BasicGet instance is passed null ");
                        return;
                    }

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", 200, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
                    return;
                }

                if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlConnection.OpenAsync"))
                {
                    NativeHelperBase.Log(1, "OpenAsync Enter:SqlConnection instance is passed  for [" + methodName + "]");
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        NativeHelperBase.Log(1, "OpenAsync Get enableDBBackendName_Bidge = 1 : ");
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            NativeHelperBase.Log(1, "OpenAsync Get Enter:SqlConnection instance is passed null for [" + methodName + "]");
                            return;
                        }
                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        string BackendName = NativeHelperBase.getBackendNameForSql(connectionString);
                        NativeHelperBase.Log(1, "OpenAsync Get: MgdExited64 BackendName after tokenize " + BackendName);
                    }
                    else
                    {
                        NativeHelperBase.Log(1, " OpenAsync Get ND_BE_NAME  ");
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }

                if (methodName.EndsWith("System.Data.SqlClient.SqlConnection.OpenAsync"))
                {
                    if (NativeMethods.enableDBBackendName_Bidge() == 1)
                    {
                        Type stringType = args0.GetType();
                        if (stringType == null)
                        {
                            return;
                        }
                        string connectionString = (string)stringType.GetProperty("ConnectionString").GetValue(args0, null);
                        NativeHelperBase.Log(1, "ConnectionString: " + methodName);

                        string BackendName = NativeHelperBase.getBackendNameForSql(connectionString);
                        NativeHelperBase.Log(1, "OpenAsync Get: MgdExited64 BackendName after tokenize " + BackendName);
                    }
                    else
                    {
                        NativeHelperBase.ND_BE_NAME = "";
                    }
                    return;
                }

                if (methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("Microsoft.Data.SqlClient.SqlCommand.ExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery"))
                {
                    // The hash comes from args1, while the 64-bit exit hashes args0. The key sent
                    // therefore depends on what the instrumented method's second argument is.
                    Object x = args1.GetHashCode();

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, null, ref rfp_flag, 0, (int)x);
                    return;
                }

                if (methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.SetString") || methodName.EndsWith("Microsoft.Extensions.Caching.Distributed.DistributedCacheExtensions.GetStringAsync"))
                {
                    Type stringType = args1.GetType();
                    String query = (String)args1;

                    // Invokes a public parameterless GetString on args0 by reflection. The result
                    // goes into query, but the call below sends ND_BE_NAME instead.
                    query = (String)args0.GetType().GetMethod("GetString")?.Invoke(args0, null);

                    if (stringType == null)
                    {
                        NativeHelperBase.Log(0, "Enter:RedisCache object is passed null ");
                        return;
                    }

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME, 200, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);
                    return;
                }
            }
            else
            {

                // .NET Framework command exits hash args0, the same object the 32-bit framework
                // entry hashed, so the events pair.
                if (methodName.EndsWith("System.Data.SqlClient.SqlCommand.RunExecuteReader") || methodName.EndsWith("System.Data.SqlClient.SqlCommand.InternalExecuteNonQuery") || methodName.EndsWith("System.Data.OleDb.OleDbCommand.ExecuteReader"))
                {
                    Object x = args0.GetHashCode(); // sqlcommand object

                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME , 200, dur, 0, null, null, starttime, null, ref rfp_flag, 0, (int)x);

                }
                else if (methodName.EndsWith("System.Data.SqlClient.SqlDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DbDataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Fill") || methodName.EndsWith("System.Data.Common.DataAdapter.Update"))
                {
                    // Adapter exits send 0 as the key, matching their entry.
                    NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, NativeHelperBase.ND_BE_NAME , 200, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

                }
            }
        }

        //@@@IL_REWRITE_FUNCTION-name: ILRewriteProfilerHelper.DBCalls.handleExitCase_HTTP_ENTRY32--uint32,object,object,object,nint*,uint32,long,long,bool

        public static void handleExitCase_HTTP_ENTRY32(String methodName, Object args0, Object args1, Object args2, ref IntPtr tlsData, uint finfoPtr, long starttime, long dur, bool isNetCore)
        {
            string methodToCheck = "";
            if (isNetCore)
            {
                methodToCheck = "Microsoft.AspNetCore.Hosting.HostingApplication.ProcessRequestAsync";
            }
            else
            {
                methodToCheck = "System.Web.HttpRuntime.ProcessRequestNotificationPrivate";
            }
            if (methodName.EndsWith(methodToCheck))
            {
                try
                {
                    int statusCode = 0;

                    // This variant reads HttpContext from args1 and casts it to
                    // DefaultHttpContext.
                    Type stringType = args1.GetType();
                    Microsoft.AspNetCore.Http.DefaultHttpContext context = (Microsoft.AspNetCore.Http.DefaultHttpContext)stringType.GetProperty("HttpContext").GetValue(args1, null);

                    if (context == null)
                    {
                        NativeHelperBase.Log(1, "Leave:HttpContext is passed null for method: [" + methodName + "]");
                        return;
                    }

                    statusCode = context.Response.StatusCode;

                    try
                    {
                        String finalUrl = "";

                        int rfp_flag = 0;

                        // Passes an empty string as the URL, where the 64-bit exit passes null.
                        NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", statusCode, dur, 0, finalUrl, null, starttime, null, ref rfp_flag, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        int line_no1 = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Leave:currentNotification for method: [" + methodName + "]");
                    }

                    // IF JUST EXITED METHOD - REDUCE DEPTH
                    try
                    {
                        HelperThreadLocal.reduceHelperDepth();
                        // getHelperDepth returns an nint here. ToInt32 narrows it before the same
                        // rule applies: free when the depth is at or below 0 and the end flag is
                        // 1.
                        nint intHelperDepth = HelperThreadLocal.getHelperDepth();
                        int helperDepth = intHelperDepth.ToInt32();
                        int endfpFlag = NativeMethods.getEndfpFlag(tlsData);
                        if (helperDepth <= 0 && endfpFlag == 1)
                        {
                            NativeMethods.freeTLSData(tlsData);
                        }
                    }
                    catch (Exception ex)
                    {
                        int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        int line_no1 = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(1, "Leave:currentNotification for method: [" + methodName + "]");
                    }

                }
                catch (Exception ex)
                {
                    int line_no = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    int line_no1 = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                    NativeHelperBase.Log(0, "Exception Occurred: tlsData: [" + tlsData.ToString("X") + "] For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in : " + ex.Message + "---line no=" + line_no1 + "-" + line_no);
                }

                return;
            }
            else if (methodName.EndsWith("System.Web.HttpRuntime.ProcessRequestNoDemand"))
            {
                //Sending actual response code from here
                int rfp_flag = 0;
                int statusCode = 0;

                NativeHelperBase.NativeCallForMethods(ref tlsData, finfoPtr, 1, "", statusCode, dur, 0, null, null, starttime, null, ref rfp_flag, 0, 0);

                // IF JUST EXITED METHOD - REDUCE DEPTH
                HelperThreadLocal.reduceHelperDepth();
                // Same depth and free rule after the exit event with status 0.
                nint intHelperDepth1 = HelperThreadLocal.getHelperDepth();
                int tempHelperDepth1 = intHelperDepth1.ToInt32();
                int endfpFlag1 = NativeMethods.getEndfpFlag(tlsData);
                if (tempHelperDepth1 <= 0 && endfpFlag1 == 1)
                {
                    NativeMethods.freeTLSData(tlsData);
                }

                return;
            }
        }

        /// <summary>
        /// Logs the exception with its stack trace. When the message contains "503", it forces a
        /// 503 status onto the object that the last tagging handler stored for this thread. The
        /// tag, from 1 to 8, decides how the status is written: a direct HttpContext cast,
        /// reflection on a public int StatusCode property, a private field of an HttpWebResponse,
        /// or HttpResponseMessage.StatusCode.
        /// </summary>
        public static void printExceptionMessage(ref System.Exception e, string methodName)
        {
            NativeHelperBase.Log(0, "Exception Occurred: For method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception: [" + e.Message + "--StackTrace = " + e.StackTrace);
            // The match is a plain substring test. For example, "(503) Server Unavailable"
            // triggers it, and so would any message that happens to contain those three digits.
            if (e.Message.Contains("503"))
            {
                // The tag read here is the one the last tagging handler on this thread left. It
                // can come from an earlier, unrelated call if none has run since.
                var responseType = DBCalls.threadLocalData.Value.responseType;
                switch (responseType)
                {
                    case 1:
                        Microsoft.AspNetCore.Http.HttpContext context64 = (Microsoft.AspNetCore.Http.HttpContext)DBCalls.threadLocalData.Value.responseObject;
                        // Sets the ASP.NET Core response status directly on the context stored
                        // with tag 1.
                        context64.Response.StatusCode = 503;
                        break;
                    case 2:
                        // Tag 2, the ProcessRequestNoDemand entry, is deliberately left without a
                        // status change.
                        break;
                    case 3:
                        // Reflection case for tag 3. The status is set only when the stored type
                        // has a public StatusCode property of type int. An HttpStatusCode enum
                        // property fails the int check and is left unchanged.
                        PropertyInfo pInfo2 = DBCalls.threadLocalData.Value.responseObject.GetType().GetProperty("StatusCode");
                        if (pInfo2 != null && pInfo2.PropertyType == typeof(int))
                            pInfo2.SetValue(DBCalls.threadLocalData.Value.responseObject, 503);
                        break;
                    case 4:
                        if (DBCalls.threadLocalData.Value.responseObject is HttpWebResponse resp)
                            resp.GetType().GetField("m_statuscode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(resp, (int)503);
                        break;
                    case 5:
                        // Tag 5 uses the same int-only reflection rule, applied to RabbitMQ
                        // arguments and captured log strings. A string has no StatusCode property,
                        // so nothing changes for it.
                        PropertyInfo pInfo = DBCalls.threadLocalData.Value.responseObject.GetType().GetProperty("StatusCode");
                        if (pInfo != null && pInfo.PropertyType == typeof(int))
                            pInfo.SetValue(DBCalls.threadLocalData.Value.responseObject, 503);
                        break;
                    case 6:
                        // Tag 6 applies the int-only StatusCode rule to the stored exception
                        // object.
                        PropertyInfo pInfo1 = DBCalls.threadLocalData.Value.responseObject.GetType().GetProperty("StatusCode");
                        if (pInfo1 != null && pInfo1.PropertyType == typeof(int))
                            pInfo1.SetValue(DBCalls.threadLocalData.Value.responseObject, 503);
                        break;
                    case 7:
                        if (DBCalls.threadLocalData.Value.responseObject is HttpResponseMessage respMsg)
                            respMsg.StatusCode = System.Net.HttpStatusCode.ServiceUnavailable;
                        break;
                    case 8:
                        // Tag 8, used by the database, cache and RabbitMQ command handlers,
                        // applies the same int-only StatusCode rule to the stored command or
                        // argument.
                        PropertyInfo pInfo64 = DBCalls.threadLocalData.Value.responseObject.GetType().GetProperty("StatusCode");
                        if (pInfo64 != null && pInfo64.PropertyType == typeof(int))
                            pInfo64.SetValue(DBCalls.threadLocalData.Value.responseObject, 503);
                        break;
                }
            }
        }


    } // class DBCalls
} // namespace
