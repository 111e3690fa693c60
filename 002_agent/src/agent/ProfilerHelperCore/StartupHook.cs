using System;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

/// <summary>
/// The .NET runtime calls a static Initialize on a namespace-less StartupHook type before Main,
/// when the assembly is listed in DOTNET_STARTUP_HOOKS.
/// </summary>
internal class StartupHook
{
  public static void Initialize()
    {
        // The Resolving handler is consulted only after default probing fails to find an assembly.
        AssemblyLoadContext.Default.Resolving += ILRewriteProfilerHelper.SharedAssemblyResolver.LoadAssemblyFromSharedLocation;
    }
}
namespace System.Runtime.CompilerServices
{
    //
    // Summary:
    //     Allows you to obtain the method or property name of the caller to the method.
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerMemberNameAttribute : Attribute
    {
        /// <summary>
        /// The compiler recognises caller-info attributes by full name, so defining them here lets
        /// this code use them.
        /// </summary>
        public CallerMemberNameAttribute()
        {
        }
    }
    //
    // Summary:
    //     Allows you to obtain the full path of the source file that contains the caller.
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerFilePathAttribute : Attribute
    {
        public CallerFilePathAttribute()
        {
        }
    }
    //
    // Summary:
    //     Allows you to obtain the line number in the source file at which the method is called.

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class CallerLineNumberAttribute : Attribute
    {
        public CallerLineNumberAttribute()
        {
        }
    }
}
