using System;
using commonConnections.api;
using CyreRa.commonConnections.impl;

namespace commonConnections.impl
{
    using CmonLogger = CyreRa.CmonLogger;

    /// <summary>
    /// Creates the connection objects of the agent: SOCKET gives a TCP SocketConnection, WEBSOCKET a WebSocketConnection (WS or WSS,
    /// as set in the ConnectionInfo). One factory for the whole agent.
    /// </summary>
    public class AgentConnectionFactory : AbstractConnectionFactory
    {
        private static readonly string className = "AgentConnectionFactory";
        private static readonly AgentConnectionFactory instance = new AgentConnectionFactory();

        private AgentConnectionFactory()
        {
        }

        public static AgentConnectionFactory getInstance()
        {
            return instance;
        }

        public override Connection createConnectionInstance(ConnectionType conType, ConnectionSubType conSubType)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "createConnectionInstance", "Creating connection, Connection Type = " + conType + ", Connection Sub Type = " + conSubType);
            }

            Connection connection;
            if (conType == ConnectionType.SOCKET)
            {
                connection = new SocketConnection();
            }
            else if (conType == ConnectionType.WEBSOCKET)
            {
                connection = new WebSocketConnection();
            }
            else
            {
                CmonLogger.errorLog(className, "createConnectionInstance", "Unsupported connection type = " + conType);
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.ILLEGAL_ARGUMENT_EXCEPTION, "Unsupported connection type = " + conType);
            }
            return connection;
        }
    }
}
