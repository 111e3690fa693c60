// Stand-in for IKVM's javax.management.MBeanServerConnection: the calls CyreRa makes on a JMX server
// (the implementation, over Jolokia, is remote/JolokiaConnector.cs).
namespace javax.management
{
    public interface MBeanServerConnection
    {
        /// <summary>The names of the MBeans matching name (a pattern or a name; null = all) and, if not null, query.</summary>
        java.util.Set queryNames(ObjectName name, QueryExp query);

        /// <summary>The value of an attribute of an MBean: a long, double, bool, string, CompositeData, object[] or null.</summary>
        object getAttribute(ObjectName name, string attribute);

        MBeanInfo getMBeanInfo(ObjectName name);
    }
}
