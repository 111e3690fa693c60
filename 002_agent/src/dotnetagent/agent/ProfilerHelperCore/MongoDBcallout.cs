/*
 * Wraps an Execute(connection, cancellationToken) method found by reflection on the receiver's
 * runtime type, and reports start and end events to the native side around it. Unlike the HTTP and
 * IDbCommand wrappers, it ignores the result of isCallOut, so both events are attempted on every
 * call. An exception from the target is unwrapped from TargetInvocationException and rethrown with
 * its original trace, which skips the end event.
 */
using System;
using static ILRewriteProfilerHelper.HelperThreadLocal;
using static ILRewriteProfilerHelper.NativeHelperBase;
using static ILRewriteProfilerHelper.NativeMethods;
using System.Diagnostics;
using ILRewriteProfilerHelper;
using System.Threading;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Callouts
{
    public static class MongoDBCallout
    {
        /// <summary>
        /// connection and cancellationToken are passed to the target as object values, in that
        /// order.
        /// </summary>
        public static object Execute(object @this,object connection, object cancellationToken, int opCode, int mdToken, int functionInfo)
        {
            Log(0, "Inside the wrapper Execute of class mongoDB");
            Type type = @this.GetType();
            object cancellation= cancellationToken; 
            ulong info = 0;
            long reqTimeStamp = 0;
            DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

            try
            {
                info = (ulong)functionInfo;
                isCallOut(info);
                IntPtr ptr = getTlsData();

                Log(2, "After getting TLSdata in Wrapper of Execute");

                // The start time is taken even though isCallOut's answer is ignored, since the end
                // event always needs it.
                reqTimeStamp = (DateTime.UtcNow - Start).Ticks / 10000;

                Log(2, "Before SendToNDC_BridgeCore");

                SendToNDC_BridgeCore(ptr, info, 0, "", -1, reqTimeStamp, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);

            }
            catch(Exception e)
            {
                if (NativeHelperBase.getLogLevel() >= 0)
                {
                    
                    int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                    Log(0, "Exception in : " + e.Message + "-----line no=" + nLines);
                }
            }

            Log(2, "Before target method call of Execute");

            object returnValue=null;
            // Only public instance methods of the runtime type are searched, by name alone; when
            // none is found the target is not run, null is returned, and the end event is still
            // sent.
            MethodInfo currMethod = type.GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public);
            if (currMethod != null)
            {
                Log(0, "currMethod not null.");
                try
                {
                    returnValue = currMethod.Invoke(@this, new object[] { connection,cancellation });
                }
                catch (TargetInvocationException tie) when (tie.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
                }
            }
            else
            {
                Log(0, "currMethod is definitely null.");
            }

            Log(2, "After target method call of Execute");

            try
            {
                // Elapsed ms since the start event; reqTimeStamp stays 0 if the first try failed
                // before setting it.
                long resquestResponseTime = (DateTime.UtcNow - Start).Ticks / 10000 - reqTimeStamp;
                    IntPtr  ptr = getTlsData();
                    SendToNDC_BridgeCore(ptr, info, 1, ND_BE_NAME, -1, resquestResponseTime, (ulong)Thread.CurrentThread.ManagedThreadId, 0, null, null, 0, 0);
                    Log(2, "After calling SendToNDC_BridgeCore in wrapper of Execute");


            }
            catch (Exception e)
            {

                int nLines = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Log(0, "Exception in : " + e.Message + "------line no=" + nLines);
            }

            return returnValue;
        }
    }
}
