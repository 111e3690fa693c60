// Small types the Callouts use. The log level is one enum, NativeHelperBase.LogLevel: the Callouts also
// name it plain LogLevel (through the alias below) and NativeHelperBase.LL_Error / LL_Info.
global using LogLevel = ILRewriteProfilerHelper.NativeHelperBase.LogLevel;

namespace ILRewriteProfilerHelper
{
    // The type argument of SendToNDC_BridgeCore, the same numbers as NativeMethods.PD_CALLOUT_METHOD_*.
    public enum CallType
    {
        Begin = 0,
        End = 1
    }

    // The last argument of SendToNDC_BridgeCore (0 where a caller names no backend type).
    public enum myBackendType
    {
        JSON = 1
    }
}
