/*
 * Holds a connection's host, port, security flag and routing names, and builds a WebSocket address
 * from them. Callers set the agent, application, tier and server names through setters and collect
 * query parameters in a shared builder. getUrl then joins these into one address string, choosing
 * the scheme from the security flag. The query builder keeps its contents across calls to getUrl.
 */
using System;
using System.Text;

namespace commonConnections.impl
{
    public class ConnectionInfo
    {
        private String host;
        private int port;
        private bool IsSecure = false;
        /// <summary>
        /// Stored as an int rather than a bool, with a default of 1.
        /// </summary>
        private int isEnableUntrustedCertificate = 1;

        /// <summary>
        /// Query parameters build up here and last for the object's lifetime; they are only removed
        /// by clearURLQueryParams.
        /// </summary>
        System.Text.StringBuilder queryParamBuilder = new System.Text.StringBuilder();

        private String serverName;
        private String agentName;
        /// <summary>
        /// appName and tier default to "Default", and endpointPrefix defaults to "collector", so
        /// these path segments are never empty unless a setter clears them.
        /// </summary>
        private String appName = "Default";
        private String tier = "Default";
        private String endpointPrefix = "collector";

        public ConnectionInfo(String host, int port, bool IsSecure)
        {
            this.host = host;
            this.port = port;
            this.IsSecure = IsSecure;
        }

        public ConnectionInfo(String host, int port, Uri uri, bool IsSecure)
        {
            this.host = host;
            this.port = port;
            this.IsSecure = IsSecure;
        }

        public ConnectionInfo(String host, int port, bool IsSecure, int isEnableUntrustedCertificate)
        {
            this.host = host;
            this.port = port;
            this.IsSecure = IsSecure;
            this.isEnableUntrustedCertificate = isEnableUntrustedCertificate;
        }

        /// <summary>
        /// This should be called before adding any parameter in queryParam.
        /// </summary>
        public void clearURLQueryParams()
        {
            // Query parameters are only ever appended, so without this call, adding the same
            // parameters again repeats them in the URL.
            queryParamBuilder.Clear();

        }

        public void addURLQueryParam(String param)
        {
            // Each parameter is followed by "&", so adding "a=1" and then "b=2" leaves "a=1&b=2&",
            // and that text is appended to the URL as it is.
            queryParamBuilder.Append(param).Append("&");
        }

        public String getHost()
        {
            return host;
        }

        public void setHost(String host)
        {
            this.host = host;
        }

        public int getPort()
        {
            return port;
        }

        public void setPort(int port)
        {
            this.port = port;
        }

        public Uri getUrl()
        {
            Uri url = null;

            try
            {
                System.Text.StringBuilder baseUrl = new System.Text.StringBuilder();
                baseUrl.Append(host).Append(":").Append(port).Append("/").Append(endpointPrefix).Append("/");
                baseUrl.Append(agentName).Append("/").Append(appName).Append("/").Append(tier).Append("/");
                baseUrl.Append(serverName);
                // The "?" is only added when at least one parameter exists, so an address with no
                // parameters ends at the server name.
                if (queryParamBuilder.Length != 0)
                {
                    baseUrl.Append("?");
                }
                
                if (IsSecure)
                {
                    url = new Uri("wss://" + baseUrl?.ToString() + queryParamBuilder?.ToString());
                }
                else
                {
                    url = new Uri("ws://" + baseUrl?.ToString() + queryParamBuilder?.ToString());
                }
            }
            catch (UriFormatException)
            {
            }

            return url;
        }

        public bool isSecure()
        {
            return IsSecure;
        }

        public void setSecure(bool IsSecure)
        {
            this.IsSecure = IsSecure;
        }

        public int getEnableUntrustedCertificate()
        {
            return this.isEnableUntrustedCertificate;
        }

        public void setEnableUntrustedCertificate(int isEnableUntrustedCertificate)
        {
            this.isEnableUntrustedCertificate = isEnableUntrustedCertificate;
        }

        public String getAppName()
        {
            return appName;
        }

        public void setAppName(String appName)
        {
            this.appName = appName;
        }

        public String getTier()
        {
            return tier;
        }

        public void setTier(String tier)
        {
            this.tier = tier;
        }

        public String getServerName()
        {
            return serverName;
        }

        public void setServerName(String serverName)
        {
            this.serverName = serverName;
        }

        public String getAgentName()
        {
            return agentName;
        }

        public void setAgentName(String agentName)
        {
            this.agentName = agentName;
        }

        public String getEndpointPrefix()
        {
            return endpointPrefix;
        }

        public void setEndpointPrefix(String endpointPrefix)
        {
            this.endpointPrefix = endpointPrefix;
        }

        /// <summary>
        /// Lists every field, including the raw query text, so parameter values appear in any log
        /// that prints this object.
        /// </summary>
        public override String ToString()
        {
            return "ConnectionInfo [host=" + host + ", port=" + port + ", isSecure=" + IsSecure + ", isEnableUntrustedCertificate=" + isEnableUntrustedCertificate + ", queryParamBuilder=" + queryParamBuilder?.ToString() + ", appName=" + appName + ", tier=" + tier + ", serverName=" + serverName + ", agentName=" + agentName + ", endpointPrefix=" + endpointPrefix + "]";
        }
    }
}
