/*
 * Managed entry and exit callbacks for instrumented methods, with separate 64-bit and 32-bit
 * variants, plus a helper that trims one trailing newline from a string before passing it to
 * NativeHelperBase.getTopoFP. Each callback resolves a function id to a method name and a callout
 * category, caching both in NativeHelperBase maps after the first native lookup. It reads the
 * value stored at aLocalVar and fetches the per-thread transaction pointer from
 * HelperThreadLocal.getTlsData. It then sends the event to a category-specific DBCalls handler or
 * to the generic NativeHelperBase.NativeCallForMethods. Entry starts a PerfCounter keyed on
 * aLocalVar and exit reads Duration for the same address, so an exit is timed against the entry
 * that shared its aLocalVar.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace ILRewriteProfilerHelper
{
    /// <summary>
    /// Static callback surface called for every instrumented method; it holds no state of its own
    /// and keeps its caches in NativeHelperBase.
    /// </summary>
    public class ProfilerHelper
    {
        /// <summary>
        /// Removes one trailing "\n" and sets check to 1 when it did; otherwise it returns s
        /// unchanged and leaves check untouched, so the caller must preset it. Example: "abc\n"
        /// gives "abc" with check 1, and "abc" gives "abc" with check still 0. s must not be null;
        /// getapplicationtstring checks for that first.
        /// </summary>
        [SecuritySafeCritical]
        public static string stringvalidatorfortopofp(string s, ref int check)
        {
            if (s.EndsWith("\n"))
            {
                check = 1;
                return s.Substring(0, s.Length - 1);
            }
            else
                return s;
        }
        /// <summary>
        /// Returns null for a null or empty input; otherwise it strips one trailing newline and
        /// forwards the remaining text and a 0/1 flag to getTopoFP. Example: "x\n" becomes
        /// getTopoFP("x", 1), and "x" becomes getTopoFP("x", 0).
        /// </summary>
        public static string getapplicationtstring(string origstr)
        {
            //collect top of p for application string
            if (!String.IsNullOrEmpty(origstr))
            {
                // Stays 0 unless stringvalidatorfortopofp removed a newline, so the native side
                // learns whether the original string ended in one.
                int z = 0;
                origstr = stringvalidatorfortopofp(origstr, ref z);

                string tparam = NativeHelperBase.getTopoFP(origstr, z);
                return tparam;
            }
            else
                return null;
        }


        /// <summary>
        /// Entry callback for 64-bit processes. It resolves the method name and callout category,
        /// starts timing, reads the reference value, and then dispatches by category. A category of
        /// 0 takes the generic path. Any exception thrown along the way is logged at level 0 and
        /// not rethrown.
        /// </summary>
        [SecuritySafeCritical]
        public unsafe static void MgdEnteredFunction64(uint methodId, long functionInfo, long aLocalVar,
                      object args0, object args1, object args2, object args3, object args4)
        {
            // baseTime is a plain static, so the first entry on any thread sets it to 1970-01-01,
            // and every later call finds it already set.
            if (HelperThreadLocal.baseTime == DateTime.MinValue)
                HelperThreadLocal.baseTime = new DateTime(1970, 1, 1, 0, 0, 0);

            string methodName = null;
            int argsFlag = 0;
            // The long is reinterpreted as ulong with the same bits and used as the key for both
            // cache maps.
            ulong funcInfo = (ulong)functionInfo;

            // Cache hit avoids a native call; on a miss the ANSI string from getName is copied
            // into a managed string and stored, so each function id is resolved natively once.
            if (NativeHelperBase.methodNameMap.ContainsKey(funcInfo))
            {
                methodName = NativeHelperBase.methodNameMap[funcInfo];
            }
            else
            {
                methodName = Marshal.PtrToStringAnsi(NativeMethods.getName(funcInfo));
                NativeHelperBase.methodNameMap[funcInfo] = methodName;
            }

            try
            {
                // Starts timing keyed on the aLocalVar address; MgdExitedFunction64 reads Duration
                // for the same address, so this must run on every entry that will later be timed.
                global::ProfilerHelper.PerfCounter.Start(aLocalVar);

                long reference = 0;
                unsafe
                {
                    // Reads 8 bytes at the address held in aLocalVar, so aLocalVar must point to
                    // readable memory of at least that size. The value is passed to every handler
                    // below as reference.
                    reference = *(long*)(void*)aLocalVar;
                }
                IntPtr tlsData = HelperThreadLocal.getTlsData();
                int checkCouldoutflag = 0;
                // Zero results are cached too, so a plain method asks isCallOut only once and is
                // then sent to the generic path straight from the map.
                if (NativeHelperBase.calloutMap.ContainsKey(funcInfo))
                {
                    checkCouldoutflag = NativeHelperBase.calloutMap[funcInfo];
                }
                else
                {
                    checkCouldoutflag = NativeMethods.isCallOut(funcInfo);
                    NativeHelperBase.calloutMap[funcInfo] = checkCouldoutflag;
                }
                // Zero means no callout category; such methods go to the else branch and are
                // recorded generically only when a transaction pointer exists.
                if (checkCouldoutflag != 0)
                {
                    switch (checkCouldoutflag)
                    {

                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_ENTRY:
                            {
                                // Called even when tlsData is zero; tlsData is passed by ref, so
                                // the handler may replace the local pointer.
                                DBCalls.handleEntryCase_HTTP_ENTRY(methodName, args0, args1, args2, ref tlsData, funcInfo, reference, true);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_ASYNC_CALL:
                            {
                                DBCalls.handleEntryCase_ASYNC_CALL(methodName, args0, args1, args3, ref tlsData, funcInfo, reference);
                                break;
                            }
                        // With no transaction pointer this case only logs at level 1 and records
                        // nothing; otherwise args1 and args2 go to the handler.
                        case (int)common_config.AgentConstants.AGT_CT_FT_TX_EXIT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.Log(1, "Break as tlsData is null from Bridge, CallContext and NativeHelperBase.ND_TX_DATA for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                            }
                            else
                            {
                                DBCalls.handleEntryCase_TX_EXIT(methodName, args1, args2, ref tlsData, funcInfo, reference, true);
                            }
                            break;
                        // This and the Redis, SQL, Mongo and Oracle cases share one rule: without
                        // a transaction pointer they send a stack trace instead of recording the
                        // callout.
                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_HTTP_CALLOUT(methodName, args0, args1, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_REDIS_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_Redis(methodName, args1, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_SQL_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                // args0 and args1 are passed by ref here, so the handler can
                                // replace the arguments this callback holds.
                                DBCalls.handleEntryCase_SQL_CALLOUT(methodName, ref args0, ref args1, ref tlsData, funcInfo, reference,true);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_MONGO_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_Mongo(methodName, args0, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_ORACLE_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_ORACLE(methodName, args0, ref tlsData, funcInfo, reference);
                            }
                            break;
                        // Unlike the 32-bit variant, this case calls the handler without checking
                        // tlsData.
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_LOG:
                            DBCalls.handleEntryCase_CUSTOM_LOG(methodName, args0, args1, args2, args3, args4, ref tlsData, funcInfo, reference);
                            break;
                        // Starts a new transaction through startFP_Bridge, using methodName as
                        // both name fields and reference as the start value. It then re-reads the
                        // pointer from the bridge rather than HelperThreadLocal, and records the
                        // entry only if a pointer came back. checkMethod is shared by both calls.
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_START_RAW:
                            int checkMethod = 0;
                            NativeMethods.startFP_Bridge(null, methodName, "btStr", null, null, null, 0, reference, methodName, ref checkMethod);
                            tlsData = NativeMethods.getTlsData_Bridge();
                            if (tlsData != IntPtr.Zero)
                            {
                                // The third argument is 0 on entry and 1 on exit. On entry the
                                // slot that exit fills with duration carries reference instead.
                                NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, methodName, -1, reference, 0, null, null, reference, null, ref checkMethod);
                            }
                            break;
                        // Called without a tlsData check, like the HTTP entry and async cases.
                        case (int)common_config.AgentConstants.AGT_CT_FT_RABBITMQ_CALLOUT:
                            DBCalls.handleEntryCase_RABBITMQ_CALLOUT(methodName, args0, ref tlsData, funcInfo, reference);
                            break;
                        // MoveNext entries are recorded only inside an existing transaction; with
                        // no pointer nothing happens.
                        case (int)common_config.AgentConstants.AGT_CT_ASYNC_STATE_MACHINE_MOVENEXT:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                NativeHelperBase.handleMoveNextEntry(methodName, ref tlsData, funcInfo, reference);
                            }
                            break;
                        // Nonzero categories without a case of their own are recorded as a generic
                        // entry with an empty name, and only when a pointer exists.
                        default:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                int value = 0;
                                NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, "", -1, reference, 0,
                                     null, null, reference, null, ref value);
                            }
                            break;
                    }
                }
                else
                {

                    // Outside a transaction, a plain method is not recorded. The one exception is
                    // a name ending in Socket.InitializeSockets, which dumps the current managed
                    // stack to the log at level 1.
                    if (tlsData == IntPtr.Zero)
                    {
                        if (methodName.EndsWith("System.Net.Sockets.Socket.InitializeSockets"))
                        {
                            string stacktrace = Environment.StackTrace;
                            NativeHelperBase.Log(1, "StackTrace dumped:\n" + stacktrace);
                        }
                    }
                    else
                    {
                        // argsFlag starts at 0 and is passed by ref; its value is not read
                        // afterwards in this method.
                        NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, "", -1, reference, 0, null, null, reference, null, ref argsFlag);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, managed thread id, message and stack trace at level 0; the
                // exception is not rethrown.
                NativeHelperBase.Log(0, "Exception Occurred: For method: ["
                    + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId
                    + "] Exception: [" + ex.Message + "--StackTrace = " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Exit callback for 64-bit processes; mirrors MgdEnteredFunction64 but passes the elapsed
        /// duration to the handlers.
        /// </summary>
        [SecuritySafeCritical]
        unsafe public static void MgdExitedFunction64(uint methodId, long functionInfo, long aLocalVar,
                      object args0, object args1, object args2, object args3, object args4)
        {
            // The pointer is checked before the name lookup and timing. With no transaction the
            // method returns at once, and Duration is never read for this aLocalVar.
            IntPtr tlsData = HelperThreadLocal.getTlsData();
            string methodName = null;
            if (tlsData == IntPtr.Zero)
            {
                return;
            }
            ulong funcInfo = (ulong)functionInfo;

            if (NativeHelperBase.methodNameMap.ContainsKey(funcInfo))
            {
                methodName = NativeHelperBase.methodNameMap[funcInfo];
            }
            else
            {
                methodName = Marshal.PtrToStringAnsi(NativeMethods.getName(funcInfo));
                NativeHelperBase.methodNameMap[funcInfo] = methodName;
            }

            try
            {
                // Pairs with PerfCounter.Start in MgdEnteredFunction64 for the same aLocalVar
                // address.
                long duration = global::ProfilerHelper.PerfCounter.Duration(aLocalVar);
                long reference = 0;
                unsafe
                {
                    // Same 8-byte read as on entry, so entry and exit handlers receive the same
                    // reference for one call.
                    reference = *(long*)(void*)aLocalVar;
                }
                int checkCouldoutflag = 0;
                if (NativeHelperBase.calloutMap.ContainsKey(funcInfo))
                {
                    checkCouldoutflag = NativeHelperBase.calloutMap[funcInfo];
                }
                else
                {
                    checkCouldoutflag = NativeMethods.isCallOut(funcInfo);
                    NativeHelperBase.calloutMap[funcInfo] = checkCouldoutflag;
                }
                if (checkCouldoutflag != 0)
                {
                    switch (checkCouldoutflag)
                    {
                        // Exit handlers take a shorter argument list than their entry
                        // counterparts; HTTP entry exit gets args1 and args2 but not args0.
                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_ENTRY:
                            {
                                DBCalls.handleExitCase_HTTP_ENTRY(methodName, args1, args2, ref tlsData, funcInfo, reference, duration, true);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_ASYNC_CALL:
                            {
                                DBCalls.handleExitCase_ASYNC_CALL(methodName, ref tlsData, funcInfo, reference, duration);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_CALLOUT:
                            DBCalls.handleExitCase_HTTP_CALLOUT(methodName, args0, args1, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_REDIS_CALLOUT:
                            DBCalls.handleExitCaseRedis(methodName, args0, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_SQL_CALLOUT:
                            DBCalls.handleExitCase_SQL_CALLOUT(methodName, ref args0, ref args1, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_MONGO_CALLOUT:
                            DBCalls.handleExitCase_Mongo(methodName, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_ORACLE_CALLOUT:
                            DBCalls.handleExitCase_ORACLE(methodName, args0, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        // Custom log exits are not sent to a DBCalls handler; they are recorded as
                        // a generic exit (direction 1) carrying duration.
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_LOG:
                            int checkMethod = 0;
                            NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 1, "", -1, duration, 0, null, null, reference, null, ref checkMethod);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_START_RAW:
                            DBCalls.handleExitCase_CustomEntry(methodName, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_RABBITMQ_CALLOUT:
                            DBCalls.handleExitCase_RABBITMQ_CALLOUT(methodName, args0, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        // Releases the native per-thread data. Nothing after this case touches
                        // tlsData in this method, and later callers get whatever the bridge
                        // returns next.
                        case (int)common_config.AgentConstants.AGT_CT_FT_TLSDATA_FREE:
                            NativeMethods.freeTLSData(tlsData);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_ASYNC_STATE_MACHINE_MOVENEXT:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                NativeHelperBase.handleMoveNextExit(ref tlsData, funcInfo, reference, duration);
                            }
                            break;
                        // Unlisted nonzero categories are recorded as a generic exit with an empty
                        // name and the measured duration.
                        default:
                            int value = 0;
                            NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 1, "", -1, duration, 0,
                                 null, null, reference, null, ref value);
                            break;
                    }
                }
                else
                {
                    // Plain methods bypass NativeCallForMethods and call SendToNDC_BridgeCore
                    // directly with direction 1, duration and the managed thread id. The ANSI
                    // string it returns is copied into NativeHelperBase.strspan.
                    NativeHelperBase.strspan = Marshal.PtrToStringAnsi(NativeMethods.SendToNDC_BridgeCore(tlsData, funcInfo, 1, "",
                                          -1, duration,
                                          (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, reference, 0));
                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged at level 0 with method and thread and then swallowed.
                NativeHelperBase.Log(0, "Exception Occurred: For method: ["
                    + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "] Exception in : " + ex.Message + "--StackTrace = " + ex.StackTrace);
            }
        }
        #region for32Bitwindows
        /// <summary>
        /// Entry callback for 32-bit processes. Function ids are uint and use the separate
        /// methodNameMap32 and calloutMap32 caches. It calls the 32-suffixed DBCalls handlers but
        /// otherwise follows MgdEnteredFunction64, apart from the case differences noted below.
        /// </summary>
        [SecuritySafeCritical]
        unsafe public static void MgdEnteredFunction32(uint methodId, int functionInfo, int aLocalVar,
                      object args0, object args1, object args2, object args3, object args4)
        {
            // Same one-time initialisation of the shared baseTime as the 64-bit entry.
            if (HelperThreadLocal.baseTime == DateTime.MinValue)
                HelperThreadLocal.baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
            string methodName = null;
            // The int is reinterpreted as uint with the same bits; ids from the 32-bit path never
            // share cache entries with 64-bit ids.
            uint funcInfo = (uint)functionInfo;
            if (NativeHelperBase.methodNameMap32.ContainsKey(funcInfo))
            {
                methodName = NativeHelperBase.methodNameMap32[funcInfo];
            }
            else
            {
                methodName = Marshal.PtrToStringAnsi(NativeMethods.getName(funcInfo));
                NativeHelperBase.methodNameMap32[funcInfo] = methodName;
            }

            try
            {
                global::ProfilerHelper.PerfCounter.Start(aLocalVar);

                long reference = 0;
                unsafe
                {
                    // Reads 8 bytes at the address held in aLocalVar, the same width as the 64-bit
                    // path, so reference is a long here too.
                    reference = *(long*)(void*)aLocalVar;
                }
                IntPtr tlsData = HelperThreadLocal.getTlsData();
                int checkCouldoutflag = 0;
                // Like the 64-bit path, zero categories are cached so isCallOut runs once per id.
                if (NativeHelperBase.calloutMap32.ContainsKey(funcInfo))
                {
                    checkCouldoutflag = NativeHelperBase.calloutMap32[funcInfo];
                }
                else
                {
                    checkCouldoutflag = NativeMethods.isCallOut(funcInfo);
                    NativeHelperBase.calloutMap32[funcInfo] = checkCouldoutflag;
                }
                if (checkCouldoutflag != 0)
                {
                    switch (checkCouldoutflag)
                    {

                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_ENTRY:
                            {
                                DBCalls.handleEntryCase_HTTP_ENTRY32(methodName, args0, args1, args2, ref tlsData, funcInfo, reference, true);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_ASYNC_CALL:
                            {
                                DBCalls.handleEntryCase_ASYNC_CALL32(methodName, args0, args1, args3, ref tlsData, funcInfo, reference);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_TX_EXIT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.Log(1, "Break as tlsData is null from Bridge, CallContext and NativeHelperBase.ND_TX_DATA for method: [" + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId + "]");
                            }
                            else
                            {
                                // Unlike the 64-bit TX_EXIT case, which passes args1 and args2,
                                // this one passes args0 and args1.
                                DBCalls.handleEntryCase_TX_EXIT32(methodName, args0, args1, ref tlsData, funcInfo, reference, true);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_HTTP_CALLOUT32(methodName, args0, args1, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_REDIS_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_Redis32(methodName, args1, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_SQL_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_SQL_CALLOUT32(methodName, args0, args1, ref tlsData, funcInfo, reference,true);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_MONGO_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_Mongo32(methodName, args0, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_ORACLE_CALLOUT:
                            if (tlsData == IntPtr.Zero)
                            {
                                NativeHelperBase.SendStackTrace();
                            }
                            else
                            {
                                DBCalls.handleEntryCase_ORACLE32(methodName, args0, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_LOG:
                            // Here custom log entries are recorded only when a pointer exists;
                            // without one, nothing is sent.
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                DBCalls.handleEntryCase_CUSTOM_LOG32(methodName, args0, args1, args2, args3, args4, ref tlsData, funcInfo, reference);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_START_RAW:
                            int checkMethod = 0;
                            NativeMethods.startFP_Bridge(null, methodName, "btStr", null, null, null, 0, reference, methodName, ref checkMethod);
                            tlsData = NativeMethods.getTlsData_Bridge();
                            if (tlsData != IntPtr.Zero)
                            {
                                NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, methodName, -1, reference, 0, null, null, reference, null, ref checkMethod);
                            }
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_RABBITMQ_CALLOUT:
                            // The 32-bit RabbitMQ handler takes an extra trailing true that the
                            // 64-bit entry call does not pass.
                            DBCalls.handleEntryCase_RABBITMQ_CALLOUT32(methodName, args0, ref tlsData, funcInfo, reference, true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_ASYNC_STATE_MACHINE_MOVENEXT:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                NativeHelperBase.handleMoveNextEntry(methodName, ref tlsData, funcInfo, reference);
                            }
                            break;
                        default:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                int value = 0;
                                NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, "", -1, reference, 0,
                                     null, null, reference, null, ref value);
                            }
                            break;
                    }
                }
                else
                {
                    if (tlsData == IntPtr.Zero)
                    {
                        if (methodName.EndsWith("System.Net.Sockets.Socket.InitializeSockets"))
                        {
                            string stacktrace = Environment.StackTrace;
                            NativeHelperBase.Log(1, "StackTrace dumped:\n" + stacktrace);
                        }
                    }
                    else
                    {
                        // Before the generic entry is recorded, the pointer value is written to
                        // the log at level 1 on each plain-method entry inside a transaction.
                        NativeHelperBase.Log(1, "HERE tlsdata:" + tlsData.ToString());
                        int k = 0;
                        NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 0, "", -1, reference, 0, null, null, reference, null, ref k);
                    }
                }
            }
            catch (Exception ex)
            {
                // Level 0, the same level the other exception logs pass as a literal.
                int val = 0;
                NativeHelperBase.Log(val, "Exception Occurred: For method: ["
                    + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId
                    + "] Exception: [" + ex.Message + "--StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Exit callback for 32-bit processes. It returns early without a transaction pointer, uses
        /// the 32-bit caches and handlers, and sends both unlisted categories and plain methods to
        /// handleExitCase_default.
        /// </summary>
        [SecuritySafeCritical]
        unsafe public static void MgdExitedFunction32(uint methodId, int functionInfo, int aLocalVar,
                      object args0, object args1, object args2, object args3, object args4)
        {
            IntPtr tlsData = HelperThreadLocal.getTlsData();
            string methodName = null;
            if (tlsData == IntPtr.Zero)
            {
                return;
            }
            uint funcInfo = (uint)functionInfo;

            if (NativeHelperBase.methodNameMap32.ContainsKey(funcInfo))
            {
                methodName = NativeHelperBase.methodNameMap32[funcInfo];
            }
            else
            {
                methodName = Marshal.PtrToStringAnsi(NativeMethods.getName(funcInfo));
                NativeHelperBase.methodNameMap32[funcInfo] = methodName;
            }

            try
            {
                // Pairs with PerfCounter.Start in MgdEnteredFunction32 for the same aLocalVar.
                long duration = global::ProfilerHelper.PerfCounter.Duration(aLocalVar);
                long reference = 0;
                unsafe
                {
                    reference = *(long*)(void*)aLocalVar;
                }
                int checkCouldoutflag = 0;
                if (NativeHelperBase.calloutMap32.ContainsKey(funcInfo))
                {
                    checkCouldoutflag = NativeHelperBase.calloutMap32[funcInfo];
                }
                else
                {
                    checkCouldoutflag = NativeMethods.isCallOut(funcInfo);
                    NativeHelperBase.calloutMap32[funcInfo] = checkCouldoutflag;
                }
                if (checkCouldoutflag != 0)
                {
                    switch (checkCouldoutflag)
                    {

                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_ENTRY:
                            {
                                // Unlike the 64-bit exit, the 32-bit HTTP entry exit handler also
                                // receives args0.
                                DBCalls.handleExitCase_HTTP_ENTRY32(methodName, args0, args1, args2, ref tlsData, funcInfo, reference, duration, true);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_ASYNC_CALL:
                            {
                                DBCalls.handleExitCase_ASYNC_CALL32(methodName, ref tlsData, funcInfo, reference, duration);
                                break;
                            }
                        case (int)common_config.AgentConstants.AGT_CT_FT_HTTP_CALLOUT:
                            DBCalls.handleExitCase_HTTP_CALLOUT32(methodName, args0, args1, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_REDIS_CALLOUT:
                            DBCalls.handleExitCase_Redis32(methodName, args0, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_SQL_CALLOUT:
                            DBCalls.handleExitCase_SQL_CALLOUT32(methodName, args0, args1, ref tlsData, funcInfo, reference, duration,true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_MONGO_CALLOUT:
                            DBCalls.handleExitCase_Mongo32(methodName, ref tlsData, funcInfo, reference, duration);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_ORACLE_CALLOUT:
                            DBCalls.handleExitCase_ORACLE32(methodName, args0, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_LOG:
                            // Declared inside this case section, but C# scopes it to the whole
                            // switch block, which is why the next case assigns it without
                            // redeclaring it.
                            int checkMethod = 0;
                            NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 1, "", -1, duration, 0, null, null, reference, null, ref checkMethod);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_CUSTOM_START_RAW:
                            checkMethod = 0;
                            // The raw custom exit records its exit under methodName and then ends
                            // the transaction. NativeCallTransactionEnd must follow the exit
                            // record so the exit lands in the transaction being closed.
                            NativeHelperBase.NativeCallForMethods(ref tlsData, funcInfo, 1, methodName, -1, duration, 0, null, null, reference, null, ref checkMethod);
                            NativeHelperBase.NativeCallTransactionEnd(ref tlsData, funcInfo, 0, reference);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_RABBITMQ_CALLOUT:
                            DBCalls.handleExitCase_RABBITMQ_CALLOUT32(methodName, args0, ref tlsData, funcInfo, reference, duration, true);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_FT_TLSDATA_FREE:
                            NativeMethods.freeTLSData(tlsData);
                            break;
                        case (int)common_config.AgentConstants.AGT_CT_ASYNC_STATE_MACHINE_MOVENEXT:
                            if (tlsData == IntPtr.Zero)
                            {
                            }
                            else
                            {
                                NativeHelperBase.handleMoveNextExit(ref tlsData, funcInfo, reference, duration);
                            }
                            break;
                        default:
                            // Unlisted nonzero categories share the plain-method path below
                            // instead of calling NativeCallForMethods inline as the 64-bit exit
                            // does.
                            DBCalls.handleExitCase_default(ref tlsData, funcInfo, reference, duration);
                            break;
                    }
                }
                else
                {
                    // Plain methods go through handleExitCase_default rather than the direct
                    // SendToNDC_BridgeCore call the 64-bit exit makes.
                    DBCalls.handleExitCase_default(ref tlsData, funcInfo, reference, duration);
                }

            }
            catch (Exception ex)
            {
                NativeHelperBase.Log(0, "Exception Occurred: For method: ["
                    + methodName + "] for thread id: [" + Thread.CurrentThread.ManagedThreadId
                    + "] Exception in : " + ex.Message + "--StackTrace = " + ex.StackTrace);
            }
        }
        #endregion
    }
}
