// Stand-in for the JMX remote connector (and the MBeanServerConnection it gives) of Java's JMX client API: it hands each
// call on to a Jolokia agent as a JSON request over HTTP POST: queryNames = "search", getAttribute = "read",
// getMBeanInfo = "list"; a QueryExp is evaluated here from the attribute values read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace javax.management.remote
{
    internal class JolokiaConnector : JMXConnector
    {
        private static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(15);
        private static int connectionCount = 0;

        private readonly JMXServiceURL serviceURL;
        private readonly Uri agentURL;
        private readonly string[] credentials;
        private readonly object sync = new object();

        private HttpClient http;
        private string connectionId;
        private bool closed;
        private JolokiaMBeanServerConnection connection;

        internal JolokiaConnector(JMXServiceURL serviceURL, string agentURL, string[] credentials)
        {
            this.serviceURL = serviceURL;
            this.agentURL = new Uri(agentURL);
            this.credentials = credentials;
        }

        public void connect()
        {
            lock (sync)
            {
                if (closed)
                {
                    throw new java.io.IOException("Connector closed");
                }
                if (connectionId != null)
                {
                    return;
                }
                HttpClient client = new HttpClient();
                client.Timeout = REQUEST_TIMEOUT;
                client.DefaultRequestHeaders.ExpectContinue = false;
                if (credentials != null && credentials.Length >= 2 && credentials[0] != null)
                {
                    string userPassword = credentials[0] + ":" + (credentials[1] ?? "");
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userPassword)));
                }
                try
                {
                    // the agent answers its version: it is there and the credentials are accepted
                    post(client, new JObject { ["type"] = "version" });
                }
                catch (Exception)
                {
                    client.Dispose();
                    throw;
                }
                http = client;
                connectionId = "jolokia://" + agentURL.Authority + " "
                    + (credentials != null && credentials.Length > 0 && credentials[0] != null ? credentials[0] + " " : "")
                    + Interlocked.Increment(ref connectionCount);
                connection = new JolokiaMBeanServerConnection(this);
            }
        }

        public void close()
        {
            lock (sync)
            {
                closed = true;
                if (http != null)
                {
                    http.Dispose();
                    http = null;
                }
            }
        }

        public string getConnectionId()
        {
            lock (sync)
            {
                if (connectionId == null || closed)
                {
                    throw new java.io.IOException("Not connected");
                }
                return connectionId;
            }
        }

        public MBeanServerConnection getMBeanServerConnection()
        {
            lock (sync)
            {
                if (connection == null || closed)
                {
                    throw new java.io.IOException("Not connected");
                }
                return connection;
            }
        }

        /// <summary>Sends one Jolokia request and returns the "value" of its answer.</summary>
        internal JToken execute(JObject request)
        {
            HttpClient client;
            lock (sync)
            {
                client = http;
            }
            if (client == null)
            {
                throw new java.io.IOException(closed ? "Connection closed" : "Not connected");
            }
            return post(client, request);
        }

        private JToken post(HttpClient client, JObject request)
        {
            int httpStatus;
            string body;
            try
            {
                using (StringContent content = new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = client.PostAsync(agentURL, content).GetAwaiter().GetResult())
                {
                    httpStatus = (int)response.StatusCode;
                    body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                throw new java.io.IOException("Cannot reach the JMX agent at " + agentURL + ": " + e.Message, e);
            }

            JObject answer = null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(body)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    answer = JObject.Load(reader);
                }
            }
            catch (JsonException)
            {
                answer = null;
            }
            int status = httpStatus;
            if (answer != null && answer["status"] != null && answer["status"].Type == JTokenType.Integer)
            {
                status = (int)answer["status"];
            }
            if (status == 401 || status == 403)
            {
                throw new SecurityException("Authentication failed at the JMX agent " + agentURL + " (status " + status + ")");
            }
            if (answer == null)
            {
                throw new java.io.IOException("Not a Jolokia answer from " + agentURL + " (HTTP status " + httpStatus + ")");
            }
            if (status != 200)
            {
                string error = answer["error"] != null ? answer["error"].ToString() : "status " + status;
                throw new JMException(error);
            }
            return answer["value"];
        }

        public override string ToString()
        {
            return "JolokiaConnector: serviceURL=" + serviceURL + ", agentURL=" + agentURL;
        }
    }

    internal class JolokiaMBeanServerConnection : MBeanServerConnection
    {
        private readonly JolokiaConnector connector;

        internal JolokiaMBeanServerConnection(JolokiaConnector connector)
        {
            this.connector = connector;
        }

        public java.util.Set queryNames(ObjectName name, QueryExp query)
        {
            JToken names = connector.execute(new JObject
            {
                ["type"] = "search",
                ["mbean"] = name == null ? "*:*" : name.ToString()
            });
            java.util.LinkedHashSet result = new java.util.LinkedHashSet();
            if (names == null || names.Type != JTokenType.Array)
            {
                return result;
            }
            foreach (JToken found in names)
            {
                ObjectName on = new ObjectName(found.ToString());
                if (query != null)
                {
                    bool selected;
                    try
                    {
                        selected = query.apply(on, this);
                    }
                    catch (Exception)
                    {
                        // as in Java: an MBean the query cannot be evaluated on is not selected
                        selected = false;
                    }
                    if (!selected)
                    {
                        continue;
                    }
                }
                result.add(on);
            }
            return result;
        }

        public object getAttribute(ObjectName name, string attribute)
        {
            JToken value = connector.execute(new JObject
            {
                ["type"] = "read",
                ["mbean"] = name.ToString(),
                ["attribute"] = attribute
            });
            return toJavaValue(value);
        }

        public MBeanInfo getMBeanInfo(ObjectName name)
        {
            string path = escapePathPart(name.getDomain()) + "/" + escapePathPart(name.getCanonicalKeyPropertyListString());
            JToken info = connector.execute(new JObject
            {
                ["type"] = "list",
                ["path"] = path
            });
            List<MBeanAttributeInfo> attributes = new List<MBeanAttributeInfo>();
            JObject attrs = info == null ? null : info["attr"] as JObject;
            if (attrs != null)
            {
                foreach (JProperty attr in attrs.Properties())
                {
                    JToken type = attr.Value["type"];
                    attributes.Add(new MBeanAttributeInfo(attr.Name, type == null ? null : type.ToString()));
                }
            }
            return new MBeanInfo(attributes.ToArray());
        }

        // Jolokia path syntax: '/' separates the parts, "!/" and "!!" are a literal '/' and '!'.
        private static string escapePathPart(string part)
        {
            return part.Replace("!", "!!").Replace("/", "!/");
        }

        /// <summary>
        /// A JSON value as the Java value it stands for: integer = long, number = double, boolean = bool, string,
        /// object = CompositeData, array = object[], null.
        /// </summary>
        internal static object toJavaValue(JToken token)
        {
            if (token == null)
            {
                return null;
            }
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                    return ((JValue)token).Value;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Object:
                    Dictionary<string, object> items = new Dictionary<string, object>();
                    foreach (JProperty item in ((JObject)token).Properties())
                    {
                        items[item.Name] = toJavaValue(item.Value);
                    }
                    return new javax.management.openmbean.CompositeDataSupport(items);
                case JTokenType.Array:
                    List<object> elements = new List<object>();
                    foreach (JToken element in (JArray)token)
                    {
                        elements.Add(toJavaValue(element));
                    }
                    return elements.ToArray();
                default:
                    return token.ToString();
            }
        }
    }
}
