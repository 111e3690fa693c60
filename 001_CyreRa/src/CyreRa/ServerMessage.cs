/*
 * Builds the handshake line that identifies this agent to a controller. Callers fill a
 * ServerMessagePropBuilder through chained setters or its public fields, then call build(), and
 * the private constructor copies the builder's values into an immutable ServerMessage. getMessage
 * then renders those values as semicolon-separated key=value pairs in one of two layouts, chosen
 * by the connection kind passed in. Every layout ends with a shared tail and a newline.
 * getHostName supplies the local host name or IP, and setServerName uses it as a fallback.
 */
using System;
using System.Text;
using CyreRa.common;

namespace CyreRa
{
	public class ServerMessage
	{
		/// <summary>
		/// Mutable collector for message values. Each setter stores one value and returns the same
		/// builder, so calls can be chained and the last call for a field wins.
		/// </summary>
		public class ServerMessagePropBuilder
		{
            public ServerMessage.ServerMessagePropBuilder setProjectKey(string projectKey)
            {
                this.projectKey = projectKey;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setProtoVersion(string protoVersion)
            {
                this.protoVersion = protoVersion;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setAuthToken(string authToken)
            {
                this.authToken = authToken;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setLastConnectionDestination(string lastConnectionDestination)
            {
                this.lastConnectionDestination = lastConnectionDestination;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setLastConnectionDuration(long lastConnectionDuration)
            {
                this.lastConnectionDuration = lastConnectionDuration;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setAgentType(string agentType)
            {
                this.agentType = agentType;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setLastConnectionTimeStamp(long lastConnectionTimeStamp)
            {
                this.lastConnectionTimeStamp = lastConnectionTimeStamp;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setRequestType(sbyte requestType)
            {
                this.requestType = requestType;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setTierName(string tierName)
            {
                this.tierName = tierName;
                return this;
            }

            /// <summary>
            /// Writes the same serverIp field as setServerIp, so whichever of the two is called
            /// later decides the IP.
            /// </summary>
            public ServerMessage.ServerMessagePropBuilder setServerMessage(string serverIp)
            {
                this.serverIp = serverIp;
                return this;
            }

            /// <summary>
            /// Blank or whitespace-only names are replaced by the resolved local host name, which
            /// is itself "" if resolution fails. The argument must be non-null because Trim is
            /// called on it.
            /// </summary>
            public ServerMessage.ServerMessagePropBuilder setServerName(string serverName)
            {
                if (serverName.Trim().Equals(""))
                    this.serverName = ServerMessage.getHostName("HOST");
                else
                    this.serverName = serverName;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setCmonVersion(string cmonVersion)
            {
                this.cmonVersion = cmonVersion;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setServerIp(string serverIp)
            {
                this.serverIp = serverIp;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setHostName(string hostName)
            {
                this.hostName = hostName;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setCmonHome(string cmonHome)
            {
                this.cmonHome = cmonHome;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setCmonPid(long cmonPid)
            {
                this.cmonPid = cmonPid;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setCmonStartTime(long cmonStartTime)
            {
                this.cmonStartTime = cmonStartTime;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setEnvName(string envName)
            {
                this.envName = envName;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setMachineType(string machineType)
            {
                this.machineType = machineType;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setInstanceName(string instanceName)
            {
                this.instanceName = instanceName;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setCmonEnvLastModifiedTime(long cmonEnvLastModifiedTime)
            {
                this.cmonEnvLastModifiedTime = cmonEnvLastModifiedTime;
                return this;
            }

            /// <summary>
            /// The value is copied as given and is emitted verbatim, without trimming, in both
            /// message layouts.
            /// </summary>
            public ServerMessage.ServerMessagePropBuilder setSupportedProtocols(string protocolList)
            {
                supportedProtocols = protocolList;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setTag(string tags)
            {
                this.tags = tags;
                return this;
            }

            public ServerMessage.ServerMessagePropBuilder setAttributes(string attributes)
            {
                this.attributes = attributes;
                return this;
            }

            /// <summary>
            /// Each call creates a new ServerMessage from the builder's current values, so later
            /// changes to the builder do not affect messages already built.
            /// </summary>
            public ServerMessage build()
            {
                return new ServerMessage(this);
            }

			/// <summary>
			/// These fields are public, so callers can assign them directly and skip setter logic
			/// such as the blank-name fallback in setServerName. The initializers below are the
			/// defaults that reach the message when nothing is set.
			/// </summary>
			public System.String serverName = "";

			public System.String tierName = "";

			public System.String cmonVersion = "NA";

			public System.String serverIp = "";

			public System.String cmonHome = "NA";

			/// <summary>
			/// No setter writes this field, and the constructor does not read it.
			/// </summary>
			public System.String cmonJavaHome = "NA";

			public long cmonPid;

			/// <summary>
			/// The initializer runs when the builder is created, so the builder captures
			/// CydeVo.startTimeStamp as it is at that moment.
			/// </summary>
			public long cmonStartTime = CydeVo.startTimeStamp;

			public System.String envName = "";

			public System.String machineType = "NA";

			public System.String instanceName = "";

			public System.String agentType = "";

			public System.String hostName = "";

            /// <summary>
            /// A value of -1 is sent when no request type is set. StringBuilder appends an sbyte as
            /// its decimal text, so the message carries "requestType=-1".
            /// </summary>
            public sbyte requestType = -1;

			/// <summary>
			/// The default of -1 marks that no previous connection time was supplied.
			/// </summary>
			public long lastConnectionTimeStamp = - 1;

			public long lastConnectionDuration;

			public System.String lastConnectionDestination = "NA";

			public System.String supportedProtocols = "TCP";

			public long cmonEnvLastModifiedTime = - 1;

			public System.String projectKey = "";

			public System.String authToken = "";

			/// <summary>
			/// This value is written into the shared tail of every message, so the SaaS layout
			/// carries protoVer twice.
			/// </summary>
			public System.String protoVersion = "1";

            public System.String tags = "";

            public System.String attributes = "";
        }

        /// <summary>
        /// The constructor overwrites these initializers, so defaults such as requestType 1,
        /// authToken "NA" and tags "NA" never appear in a built message. The builder's defaults
        /// apply instead.
        /// </summary>
        private long cmonPid;

        private long cmonStartTime;

        private long lastConnectionDuration;

        private string serverName = "";

        private string tierName = "";

        private string cmonVersion = "NA";

        private string serverIp = "";

        private string cmonHome = "NA";

        /// <summary>
        /// The constructor does not copy this field, so every message reports cmonJavaHome as "NA".
        /// </summary>
        private string cmonJavaHome = "NA";

        private string envName = "";

        private string machineType = "NA";

        private string instanceName = "";

        private string agentType = "";

        private string hostName = "";

        private sbyte requestType = (sbyte)1;

        private long lastConnectionTimeStamp = - 1;

        private string lastConnectionDestination = "NA";

        private string supportedProtocols = "TCP";

        private long cmonEnvLastModifiedTime = - 1;

        private string projectKey = "";

        private string authToken = "NA";

        private string protoVersion = "";

        private string tags = "NA";

        private string attributes = "NA";

        /// <summary>
        /// Copies every builder value except cmonJavaHome, one field at a time. Strings are
        /// references, and no validation or trimming happens here.
        /// </summary>
        private ServerMessage(ServerMessagePropBuilder serverMessagePropBuilder)
		{
			this.serverName = serverMessagePropBuilder.serverName;
			this.tierName = serverMessagePropBuilder.tierName;
			this.cmonVersion = serverMessagePropBuilder.cmonVersion;
			this.serverIp = serverMessagePropBuilder.serverIp;
			this.cmonHome = serverMessagePropBuilder.cmonHome;
			this.cmonPid = serverMessagePropBuilder.cmonPid;
			this.cmonStartTime = serverMessagePropBuilder.cmonStartTime;
			this.envName = serverMessagePropBuilder.envName;
			this.machineType = serverMessagePropBuilder.machineType;
			this.instanceName = serverMessagePropBuilder.instanceName;
			this.agentType = serverMessagePropBuilder.agentType;
			this.hostName = serverMessagePropBuilder.hostName;
			this.lastConnectionDestination = serverMessagePropBuilder.lastConnectionDestination;
			this.requestType = serverMessagePropBuilder.requestType;
			this.lastConnectionDuration = serverMessagePropBuilder.lastConnectionDuration;
			this.lastConnectionTimeStamp = serverMessagePropBuilder.lastConnectionTimeStamp;
			this.supportedProtocols = serverMessagePropBuilder.supportedProtocols;
			this.cmonEnvLastModifiedTime = serverMessagePropBuilder.cmonEnvLastModifiedTime;
			this.projectKey = serverMessagePropBuilder.projectKey;
			this.authToken = serverMessagePropBuilder.authToken;
			this.protoVersion = serverMessagePropBuilder.protoVersion;
            this.tags = serverMessagePropBuilder.tags;
            this.attributes = serverMessagePropBuilder.attributes;

        }

		/// <summary>
		/// With "HOST", the local IP from CmonUtils is resolved to a name through CmonConfig. Any
		/// other type returns the IP itself. A failure in either call, or a null type, is caught
		/// and yields "".
		/// </summary>
		public static string getHostName(string type)
		{
			string str_final = "";
			try
			{
				string localAddress = CmonUtils.GetLocalIP();
				if (type.Equals("HOST"))
				{
					str_final = CmonConfig.GetHostNameByIP(localAddress);
				}
				else
				{
					str_final = localAddress;
				}
			}
			catch (System.Exception)
			{
			}
			return str_final;
		}

		/// <summary>
		/// When connectNDC equals NDCServerInfo.CONNECT_SAAS_CONTROLLER, the SaaS authentication
		/// layout is used. Any other value produces the cmon_ctrl_msg_req layout, which includes
		/// tierName, instanceName, hostName, cmon_env_lmd and CydeVo.port. Both layouts are
		/// followed by the same tail.
		/// </summary>
		public string getMessage(sbyte connectNDC)
		{
            // This constant is written as reqVersion, so every message reports reqVersion=1.
            sbyte responseType = (sbyte)1;
			StringBuilder serverMessageBuilder = new StringBuilder();
			// In this branch agentType is written as the literal 1, and the agentType field is
			// ignored. tierName, instanceName, hostName and cmonEnvLastModifiedTime are not sent
			// here.
			if (connectNDC == NDCServerInfo.CONNECT_SAAS_CONTROLLER)
            {
                serverMessageBuilder.Append("qualatra_saas_auth_agent_msg_req:");
                serverMessageBuilder.Append("agentVersion=");
                // Only some values are trimmed: version, cmonHome, javaHome, machineType, IP and
                // host name. Those fields must be non-null or Trim throws. The other values are
                // appended exactly as stored.
                serverMessageBuilder.Append(this.cmonVersion.Trim());
                serverMessageBuilder.Append(";agentStartTime=");
                serverMessageBuilder.Append(this.cmonStartTime);
                serverMessageBuilder.Append(";cmonHome=");
                serverMessageBuilder.Append(this.cmonHome.Trim());
                serverMessageBuilder.Append(";pid=");
                serverMessageBuilder.Append(this.cmonPid);
                serverMessageBuilder.Append(";javaHome=");
                serverMessageBuilder.Append(this.cmonJavaHome.Trim());
                serverMessageBuilder.Append(";machineType=");
                serverMessageBuilder.Append(this.machineType.Trim());
                serverMessageBuilder.Append(";supportedProtocols=");
                serverMessageBuilder.Append(this.supportedProtocols);
                serverMessageBuilder.Append(";requestType=");
                serverMessageBuilder.Append(this.requestType);
                serverMessageBuilder.Append(";lastConnectionTimeStamp=");
                serverMessageBuilder.Append(this.lastConnectionTimeStamp);
                serverMessageBuilder.Append(";connDuration=");
                serverMessageBuilder.Append(this.lastConnectionDuration);
                serverMessageBuilder.Append(";connDestination=");
                serverMessageBuilder.Append(this.lastConnectionDestination);
                serverMessageBuilder.Append(";projectKey=");
                serverMessageBuilder.Append(this.projectKey);
                serverMessageBuilder.Append(";protoVer=");
                serverMessageBuilder.Append(this.protoVersion);
                // The agentType=1 literal is placed between protoVer and agentIp. The IP is the
                // value set through setServerIp or setServerMessage, not one resolved here.
                serverMessageBuilder.Append(";agentType=1;agentIp=");
                serverMessageBuilder.Append(this.serverIp.Trim());
                serverMessageBuilder.Append(";agentHostName=");
                serverMessageBuilder.Append(this.serverName.Trim());
                serverMessageBuilder.Append(";tags=");
                serverMessageBuilder.Append(this.tags);
                serverMessageBuilder.Append(";attributes=");
                // Neither layout ends with a semicolon, so every piece of the tail starts with its
                // own ";" separator.
                serverMessageBuilder.Append(this.attributes);
            }
            else
                serverMessageBuilder.Append("cmon_ctrl_msg_req:" + "Server=" + this.serverName + ";" + "tierName=" + this.tierName + ";" + "cmonVersion=" + this.cmonVersion + ";" + "serverIp=" + this.serverIp + ";" + "cmonHome=" + this.cmonHome + ";" + "cmonPid=" + this.cmonPid.ToString() + ";" + "cmonJavaHome=" + this.cmonJavaHome + ";" + "cmonStartTime=" + this.cmonStartTime.ToString() + ";" + "machineType=" + this.machineType + ";" + "instance=" + this.instanceName + ";" + "agentType=DotNet;" + "hostName=" + this.hostName + ";" + "requestType=" + this.requestType.ToString() + ";" + "lastConnectionTimeStamp=" + this.lastConnectionTimeStamp.ToString() + ";" + "connDuration=" + this.lastConnectionDuration.ToString() + ";" + "connDestination=" + this.lastConnectionDestination + ";" + "supportedProtocols=" + this.supportedProtocols + ";" + "cmon_env_lmd=" + this.cmonEnvLastModifiedTime.ToString() + ";" + "tags=" + this.tags + ";" + "attributes=" + this.attributes + ";" + "cmonPort=" + CydeVo.port.ToString());

            // env is added only for a non-null, non-empty envName. With the builder default "" it
            // is omitted, and no empty "env=" pair is produced.
            if (envName != null && !envName.Equals(""))
            {
                serverMessageBuilder.Append(";env=" + this.envName);
            }
            // The shared tail is always appended. With builder defaults it reads
            // ";authtoken=;protoVer=1;reqVersion=1;" followed by the newline.
            serverMessageBuilder.Append(";authtoken=");
            serverMessageBuilder.Append(this.authToken);
            serverMessageBuilder.Append(";protoVer=");
            serverMessageBuilder.Append(this.protoVersion);
            serverMessageBuilder.Append(";reqVersion=");
            serverMessageBuilder.Append(responseType);
            serverMessageBuilder.Append(";");
            // The trailing newline ends the request as one text line.
            serverMessageBuilder.Append("\n");
            return serverMessageBuilder.ToString();            
        }

        /// <summary>
        /// Gives a readable summary in the control-message field order. It omits authToken,
        /// projectKey, protoVersion and envName, and always shows reqVersion=1 and
        /// agentType=DotNet, whatever the agentType field holds.
        /// </summary>
        public override string ToString()
        {
            return "ServerMessage [" + "Server=" + this.serverName + ";" + "tierName=" + this.tierName + ";" + "cmonVersion=" + this.cmonVersion + ";" + "serverIp=" + this.serverIp + ";" + "cmonHome=" + this.cmonHome + ";" + "cmonPid=" + this.cmonPid.ToString() + ";" + "cmonJavaHome=" + this.cmonJavaHome + ";" + "cmonStartTime=" + this.cmonStartTime.ToString() + ";" + "machineType=" + this.machineType + ";" + "instance=" + this.instanceName + ";" + "agentType=DotNet;" + "hostName=" + this.hostName + ";" + "requestType=" + this.requestType.ToString() + ";" + "lastConnectionTimeStamp=" + this.lastConnectionTimeStamp.ToString() + ";" + "connDuration=" + this.lastConnectionDuration.ToString() + ";" + "connDestination=" + this.lastConnectionDestination + ";" + "supportedProtocols=" + this.supportedProtocols + ";" + "cmon_env_lmd=" + this.cmonEnvLastModifiedTime.ToString() + ";" + "reqVersion=1" + ";tags=" + this.tags + ";attributes=" + this.attributes + "]";
        }
    }
}
