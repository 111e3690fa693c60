// Stand-in for IKVM's javax.management.remote.JMXConnector and JMXConnectorFactory. Every protocol is served by a
// connector to a Jolokia agent (JSON over HTTP) at the service URL's host:port: http://host:port/jolokia/.
namespace javax.management.remote
{
    public interface JMXConnector
    {
        /// <summary>Connects to the agent; java.io.IOException when it cannot be reached.</summary>
        void connect();

        void close();

        string getConnectionId();

        MBeanServerConnection getMBeanServerConnection();
    }

    public static class JMXConnectorFactory
    {
        /// <summary>
        /// A connector, not yet connected, to the agent named by serviceURL. environment may hold
        /// "jmx.remote.credentials" = string[] { user, password } (sent as HTTP basic authentication).
        /// </summary>
        public static JMXConnector newJMXConnector(JMXServiceURL serviceURL, java.util.Map environment)
        {
            string[] credentials = null;
            if (environment != null)
            {
                credentials = environment.get("jmx.remote.credentials") as string[];
            }
            return new JolokiaConnector(serviceURL, "http://" + serviceURL.getAgentHostPort() + "/jolokia/", credentials);
        }
    }
}
