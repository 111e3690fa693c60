// Stand-in for IKVM's javax.management.remote.JMXServiceURL: "service:jmx:<protocol>://[host[:port]][urlPath]".
// The stand-in connector talks to a Jolokia agent at the host and port this URL names.
using System;

namespace javax.management.remote
{
    public class JMXServiceURL
    {
        private const string PREFIX = "service:jmx:";

        private readonly string serviceURL;
        private readonly string protocol;
        private readonly string host;
        private readonly int port;
        private readonly string urlPath;

        public JMXServiceURL(string serviceURL)
        {
            if (serviceURL == null)
            {
                throw new ArgumentNullException("serviceURL");
            }
            this.serviceURL = serviceURL.Trim();
            if (!this.serviceURL.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                throw new java.io.IOException("Service URL must start with " + PREFIX + ": " + serviceURL);
            }
            string rest = this.serviceURL.Substring(PREFIX.Length);
            int slashes = rest.IndexOf("://", StringComparison.Ordinal);
            if (slashes <= 0)
            {
                throw new java.io.IOException("Missing \"://\" after protocol name: " + serviceURL);
            }
            protocol = rest.Substring(0, slashes).ToLowerInvariant();

            string hostPortPath = rest.Substring(slashes + 3);
            int pathStart = hostPortPath.IndexOfAny(new char[] { '/', ';' });
            string hostPort = pathStart < 0 ? hostPortPath : hostPortPath.Substring(0, pathStart);
            urlPath = pathStart < 0 ? "" : hostPortPath.Substring(pathStart);
            parseHostPort(hostPort, serviceURL, out host, out port);
        }

        // "host", "host:port", "[v6addr]:port"
        private static void parseHostPort(string hostPort, string serviceURL, out string host, out int port)
        {
            port = 0;
            int portSep = hostPort.LastIndexOf(':');
            if (hostPort.StartsWith("[") && hostPort.LastIndexOf(']') > portSep)
            {
                portSep = -1;
            }
            host = portSep < 0 ? hostPort : hostPort.Substring(0, portSep);
            if (portSep >= 0 && !int.TryParse(hostPort.Substring(portSep + 1), out port))
            {
                throw new java.io.IOException("Bad port number: " + serviceURL);
            }
        }

        internal string getProtocol()
        {
            return protocol;
        }

        /// <summary>
        /// "host:port" of the JMX agent: the URL's own host and port or, when the URL has none
        /// (service:jmx:rmi:///jndi/rmi://host:port/jmxrmi), those of the address in its path.
        /// </summary>
        internal string getAgentHostPort()
        {
            string agentHost = host;
            int agentPort = port;
            int inner = urlPath.IndexOf("://", StringComparison.Ordinal);
            if (agentHost.Length == 0 && agentPort == 0 && inner >= 0)
            {
                string innerHostPort = urlPath.Substring(inner + 3);
                int end = innerHostPort.IndexOf('/');
                parseHostPort(end < 0 ? innerHostPort : innerHostPort.Substring(0, end), serviceURL, out agentHost, out agentPort);
            }
            if (agentPort <= 0)
            {
                throw new java.io.IOException("No port in service URL " + serviceURL);
            }
            if (agentHost.Length == 0)
            {
                agentHost = "localhost";
            }
            return agentHost + ":" + agentPort;
        }

        public override string ToString()
        {
            return serviceURL;
        }
    }
}
