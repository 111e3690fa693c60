// The helper's calls back into the native profiler that hosts it (written from the call sites in
// ProfilerHelper.cs, NativeHelperBase.cs, ILDynamicHandler.cs and the Callouts). Strings cross as ANSI;
// the string results are pointers the profiler owns, except NDNF_Bridge's, which freePtr_Bridge releases.
using System;
using System.Runtime.InteropServices;

namespace ILRewriteProfilerHelper
{
    public static class NativeMethods
    {
        private const string Profiler = "ILRewriteProfiler";

        public const int PD_CALLOUT_METHOD_ENTRY = 0;
        public const int PD_CALLOUT_METHOD_EXIT = 1;

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr getName(ulong functionInfo);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int isCallOut(ulong functionInfo);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int getLogLevel();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int get_configBEName();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void Log(int level, string logStr, string file, int line, string funcName);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr getTlsData_Bridge();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void setTlsData_Bridge(IntPtr tlsData);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void freeTLSData(IntPtr tlsData);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int getEndfpFlag(IntPtr tlsData);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr getpropogationheader_Bridge(IntPtr tlsData);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr getCallOutInfoHeader(IntPtr tlsData, string backendName);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int enableDBBackendName_Bidge();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int enableStackTraceFromPH_Bridge();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int getHttpRespCaptureFlag();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void SetenableNDNFDataTransferForPH();

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr NDNF_Bridge(IntPtr tlsData);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void freePtr_Bridge(IntPtr ptr);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern int getArgsPosForCustomLog(string methodName);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void dumpLogMessage_Bridge(IntPtr tlsData, string message);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern bool SendStackTraceData(string stackTrace);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void sendStackTraceDetails(IntPtr tlsData, string stackTrace, string fileName, string exceptionType,
            string className, string message, string methodName, int lineNumber, string cause);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void CaptureHttpReqRespHeaders(IntPtr tlsData, string headers, string kind, int statusCode);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void startFP_Bridge(string cookie, string url, string btName, string queryString, string httpMethod,
            string host, int flags, long startTime, string methodName, ref int rfpFlag);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern void startFP_BridgeCore(string cookie, string url, string btName, string queryString, string httpMethod,
            string host, int flags, long startTime);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr endFP_Bridge(IntPtr tlsData, ulong functionInfo, int statusCode, long time);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr SendToNDC_Bridge(IntPtr tlsData, ulong functionInfo, int type, string url, int statusCode,
            long methodWallTime, ulong threadId, int isCallOutDone, string requestNotificationPhase, string dbQueryParam,
            long methodStartTime, string backendName, ref int inandout, int callout, int hashCode);

        [DllImport(Profiler, CharSet = CharSet.Ansi)]
        public static extern IntPtr SendToNDC_BridgeCore(IntPtr tlsData, ulong functionInfo, int type, string url, int statusCode,
            long methodWallTime, ulong threadId, int isCallOutDone, string requestNotificationPhase, string dbQueryParam,
            long methodStartTime, int backendType);
    }
}
