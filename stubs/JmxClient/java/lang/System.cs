// Stand-in for IKVM's java.lang.System (Java's JMX client classes are not served for .NET): only currentTimeMillis().
using DateTimeOffset = global::System.DateTimeOffset;

namespace java.lang
{
    public static class System
    {
        /// <summary>Milliseconds since 1970-01-01T00:00:00Z, as Java's System.currentTimeMillis().</summary>
        public static long currentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
