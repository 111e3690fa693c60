/*
 * Provides C-style substring search, percent-decoding of URL text, and per-thread agent state.
 * HelperThreadLocal.getTlsData fetches the native transaction pointer; on each thread's first call
 * it also creates the named data slots and seeds depth 0 and both flags to 1. incrementHelperDepth
 * and reduceHelperDepth later adjust that depth. The request overload starts a transaction through
 * the native bridge and stores the pointer where later lookups can find it. The slot and bridge
 * methods log failures through NativeHelperBase.Log instead of rethrowing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Security;

namespace ILRewriteProfilerHelper
{
    /// <summary>
    /// Each search returns the suffix starting at the match, or null when there is no match.
    /// Example: StrRChr("a/b/c", '/') gives "/c".
    /// </summary>
    public static class StringFunctions
    {
        internal static string StrChr(string stringToSearch, char charToFind)
        {
            int index = stringToSearch.IndexOf(charToFind);
            if (index > -1)
                return stringToSearch.Substring(index);
            return null;
        }

        internal static string StrRChr(string stringToSearch, char charToFind)
        {
            int index = stringToSearch.LastIndexOf(charToFind);
            if (index > -1)
                return stringToSearch.Substring(index);
            return null;
        }

        internal static string StrStr(string stringToSearch, string stringToFind)
        {
            int index = stringToSearch.IndexOf(stringToFind);
            if (index > -1)
                return stringToSearch.Substring(index);
            return null;
        }
    }
    public static class HelperThreadLocal
    {
        /// <summary>
        /// ThreadStatic makes this field null on each new thread, and getTlsData uses that as its
        /// cue to set up the slots for the thread; the two fields below are plain statics shared by
        /// all threads.
        /// </summary>
        [ThreadStatic]
        public static LocalDataStoreSlot helperDepthSlot = null;
        private static LocalDataStoreSlot stackTraceFlagSlot = null;
        public static LocalDataStoreSlot httpReqRespFlagSlot = null;

        /// <summary>
        /// Stays MinValue until the first entry callback sets it to the Unix epoch.
        /// </summary>
        public static DateTime baseTime = DateTime.MinValue;

        /// <summary>
        /// Returns -1 for any non-hex character, which makes the decoder keep the '%' as literal
        /// text. Example: 'c' gives 12.
        /// </summary>
        private static int HexToInt(char h)
        {
            if (h >= '0' && h <= '9') return h - '0';
            if (h >= 'a' && h <= 'f') return h - 'a' + 10;
            if (h >= 'A' && h <= 'F') return h - 'A' + 10;
            return -1;
        }
        /// <summary>
        /// Decodes all buffered bytes together, so a multi-byte character split over several
        /// escapes comes out whole, then empties the buffer for the next run.
        /// </summary>
        private static void FlushBytes(StringBuilder sb, List<byte> bytes, Encoding encoding)
        {
            if (bytes.Count > 0)
            {
                sb.Append(encoding.GetString(bytes.ToArray()));
                bytes.Clear();
            }
        }
        /// <summary>
        /// Consecutive %XX escapes are gathered into a byte buffer, and other characters are
        /// appended as they are after the buffer is flushed. '+' is not changed. Example: "%41%42c"
        /// buffers 0x41 and 0x42, flushes "AB" when it reaches 'c', and returns "ABc".
        /// </summary>
        private static string UrlDecodeInternal(string value, Encoding encoding)
        {
            if (value == null)
            {
                return null;
            }

            int count = value.Length;

            StringBuilder stringBuilder = new StringBuilder(count);
            List<byte> pendingBytes = new List<byte>();
            for (int i = 0; i < count; i++)
            {
                char myChar = value[i];
                // Needs two more characters after '%'; a '%' in the last two positions is copied
                // literally.
                if (myChar == '%' && i < count - 2)
                {
                    int num = HexToInt(value[i + 1]);
                    int num2 = HexToInt(value[i + 2]);
                    if (num >= 0 && num2 >= 0)
                    {
                        // High digit shifted four bits and OR'd with the low digit: "%4F" gives
                        // 4<<4 | 15 = 0x4F. Skipping 2 here and the loop's ++ moves past all three
                        // characters.
                        byte b = (byte)((uint)(num << 4) | (uint)num2);
                        i += 2;
                        pendingBytes.Add(b);
                        continue;
                    }
                }
                FlushBytes(stringBuilder, pendingBytes, encoding);
                if ((myChar & 0xFF80) == 0)
                {
                    stringBuilder.Append(myChar);
                }
                else
                {
                    stringBuilder.Append(myChar);
                }
            }
            // Flushes bytes from escapes that end the string.
            FlushBytes(stringBuilder, pendingBytes, encoding);
            return stringBuilder.ToString();
        }
        public static string UrlDecoder(string encodedValue)
        {
            if (!(encodedValue == null))
            {
                return UrlDecodeInternal(encodedValue, Encoding.UTF8);
            }
            return null;
        }
        #region helper_Depth_Calls
        /// <summary>
        /// Unboxes the slot value, so getTlsData must already have run on this thread to create and
        /// seed the slot.
        /// </summary>
        public static IntPtr getHelperDepth()
        {
            IntPtr value = (IntPtr)Thread.GetData(helperDepthSlot);
            return value;
        }

        [SecuritySafeCritical]
        public static void incrementHelperDepth(string p_MethodName)
        {
            try
            {
                // Relies on the slot having been seeded with IntPtr 0 by getTlsData; any failure
                // is logged with the line of the throwing frame and the depth is left unchanged.
                IntPtr depth = (IntPtr)Thread.GetData(helperDepthSlot);
                depth = new IntPtr(depth.ToInt32() + 1);
                Thread.SetData(helperDepthSlot, depth);
            }
            catch (Exception ex)
            {
                // Line number of the frame where the exception was thrown; it is 0 when no symbol
                // file is available.
                int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: for thread id: [" + Thread.CurrentThread.ManagedThreadId
                    + "] " + p_MethodName + " " + ex.Message + "---line no=" + rethrow.ToString());
            }
        }
        [SecuritySafeCritical]
        public static void reduceHelperDepth()
        {
            try
            {
                // Mirrors incrementHelperDepth with no lower bound, so an unmatched call takes the
                // depth below zero.
                IntPtr depth = (IntPtr)Thread.GetData(helperDepthSlot);
                depth = new IntPtr(depth.ToInt32() - 1);
                Thread.SetData(helperDepthSlot, depth);
            }
            catch (Exception ex)
            {
                int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: for thread id: [" + Thread.CurrentThread.ManagedThreadId
                    + "] " + ex.Message + "---line no=" + rethrow.ToString());
            }
        }
        [SecuritySafeCritical]
        public static IntPtr getTlsData()
        {
            IntPtr v_tlsData = IntPtr.Zero;
            try
            {
                // The pointer is fetched before slot setup, so it is returned even if the setup
                // below throws.
                v_tlsData = NativeHelperBase.getTlsData_from_Bridge_Context_Items("getTlsData");

                // Runs once per thread. GetNamedDataSlot hands back the same slot for the same
                // name, so reassigning the shared static slot fields from another thread keeps the
                // same slots.
                if (HelperThreadLocal.helperDepthSlot == null)
                {
                    HelperThreadLocal.helperDepthSlot = Thread.GetNamedDataSlot("helperDepth");
                    stackTraceFlagSlot = Thread.GetNamedDataSlot("stackTraceFlag");
                    httpReqRespFlagSlot = Thread.GetNamedDataSlot("httpReqRespFlag");
                    Object depthData = null;
                    try
                    {
                        depthData = Thread.GetData(HelperThreadLocal.helperDepthSlot);
                    }
                    catch (Exception ex)
                    {
                        int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        NativeHelperBase.Log(0, "Exception Occurred: in getting helperDepthSlot: v_tlsData is: [" + v_tlsData.ToString("X") + "] for thread id: ["
                            + Thread.CurrentThread.ManagedThreadId
                            + "] " + ex.Message + "---line no=" + rethrow.ToString());
                    }
                    // Seeds values only when the thread has none yet, so a thread whose slot
                    // already has data keeps it.
                    if (depthData == null)
                    {
                        Thread.SetData(HelperThreadLocal.helperDepthSlot, new IntPtr(0));
                        Thread.SetData(stackTraceFlagSlot, 1);
                        Thread.SetData(httpReqRespFlagSlot, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: returning v_tlsData as: [" + v_tlsData.ToString("X") + "] for thread id: ["
                    + Thread.CurrentThread.ManagedThreadId
                    + "] " + ex.Message + "---line no=" + rethrow.ToString());
                return v_tlsData;
            }
            return v_tlsData;
        }
        // Starts the web transaction of a request and keeps it where the exit handlers look for it.
        [SecuritySafeCritical]
        public static IntPtr getTlsData(Microsoft.AspNetCore.Http.HttpContext context, string cookie, string url, object hostingContext, ref int rfpFlag)
        {
            IntPtr v_tlsData = IntPtr.Zero;
            try
            {
                // Ticks are 100 ns, so dividing by 10 gives microseconds since the Unix epoch in
                // UTC; one second is 10,000,000 ticks, or 1,000,000 µs.
                long startTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).Ticks / 10; // Microseconds
                NativeMethods.startFP_Bridge(cookie, url, "btStr", context.Request.QueryString.Value, context.Request.Method,
                    context.Request.Host.Value, 0, startTime, null, ref rfpFlag);
                // The pointer comes back through the same lookup as other callbacks, which
                // confirms that startFP_Bridge left a transaction for this thread.
                v_tlsData = getTlsData();
                if (v_tlsData != IntPtr.Zero)
                {
                    // Only a nonzero pointer is published. It goes under ND_TX_DATA and into
                    // CallContext "TLSDATA", with hostingContext under ND_ORIG_REQUEST, so later
                    // lookups on other threads can find them.
                    context.Items[NativeHelperBase.ND_ORIG_REQUEST] = hostingContext;
                    context.Items[NativeHelperBase.ND_TX_DATA] = v_tlsData;
                    CallContext.SetData("TLSDATA", v_tlsData);
                }
            }
            catch (Exception ex)
            {
                int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: returning v_tlsData as: [" + v_tlsData.ToString("X") + "] for thread id: ["
                    + Thread.CurrentThread.ManagedThreadId
                    + "] " + url + " " + ex.Message + "---line no=" + rethrow.ToString());
            }
            return v_tlsData;
        }
        public static void setTlsData(IntPtr tlsData)
        {
            try
            {
                // Hands the pointer to the native bridge; a failure is logged at level 0 and
                // swallowed.
                NativeMethods.setTlsData_Bridge(tlsData);
            }
            catch (Exception ex)
            {
                int rethrow = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                NativeHelperBase.Log(0, "Exception Occurred: for thread id: ["
                    + Thread.CurrentThread.ManagedThreadId
                    + "] Exception: [" + ex.Message + "---line no=" + rethrow.ToString());
            }
        }

        #endregion

    }
}
