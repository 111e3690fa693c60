// Resolves, for the startup hook, the assemblies an application does not ship but the profiler's injected
// code names (ILRewriteProfilerHelper itself first of all): <name>.dll from the helper's own folder.
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace ILRewriteProfilerHelper
{
    public static class SharedAssemblyResolver
    {
        public static Assembly LoadAssemblyFromSharedLocation(AssemblyLoadContext context, AssemblyName assemblyName)
        {
            Assembly self = typeof(SharedAssemblyResolver).Assembly;
            if (assemblyName.Name == self.GetName().Name)
            {
                return self;
            }
            string path = Path.Combine(Path.GetDirectoryName(self.Location), assemblyName.Name + ".dll");
            return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
        }
    }
}
