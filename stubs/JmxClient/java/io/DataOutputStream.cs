// Stand-in for IKVM's java.io.DataOutputStream: GenericJmxMonitor.cs only declares a field of this type and calls no member.
namespace java.io
{
    public class DataOutputStream
    {
    }
}
