/*
 * Declares the connection vocabulary: a sub-type tag for what a connection carries, a transport
 * type of plain socket or websocket, and the Connection contract that a transport implements.
 * Callers connect either from a ConnectionInfo or from host, port and a secure flag with an
 * optional URL, then send strings, byte ranges or MemoryStream buffers and read lines, single
 * bytes, or bytes and chars into caller-supplied arrays. The contract also covers timeouts,
 * connected state, closing, local and remote endpoint queries, and file-transfer properties and
 * status.
 */
using System;
using System.IO;

namespace commonConnections.api
{
    public enum ConnectionSubType
    {
        DATA,
        CONTROL,
        RUNCOMMAND,
        SERVER_SEND_FILE,
        STR_CM_GET_CSV_REQ
    }
    public enum ConnectionType { SOCKET, WEBSOCKET }

    public interface Connection
    {
        int connect(commonConnections.impl.ConnectionInfo connectionInfo);
        int connect(String host, String port, bool isSecure, Uri url);

        int connect(String host, String port, bool isSecure);

        void sendRequest(String message);

        void sendRequest(byte[] message, int length);

        void sendRequest(byte[] message, int offset, int length);

        /// <summary>
        /// Unlike the other sendRequest overloads, this one returns an int.
        /// </summary>
        int sendRequest(MemoryStream byteBuffer);

        String sendRequestAndWaitForResponse(String message);

        String sendRequestAndWaitForResponse(byte[] message, int length);

        String readResponseLine();

        int readResponse(byte[] message);

        int readResponse(byte[] message, int offset, int length);

        int readResponse(byte[] message, int length);

        int readResponse(char[] message);

        int readResponse(char[] message, int offset, int length);

        int readResponse(char[] message, int length);

        int readByte();

        void setConnectionTimeOut(int timeOUT);

        int getConnectionTimeOut();

        Boolean isConnected();

        Boolean closeConnection();

        String getLocalAddress();

        String getLocalHost();

        String getLocalPort();

        String getRemoteHost();

        String getRemotePort();

        String getURL();

        String getBaseURL();

        String tostring();

        int readResponse(MemoryStream byteBuffer);

        /// <summary>
        /// The FileStream is passed by ref, so an implementation can replace the caller's stream
        /// variable as well as use it.
        /// </summary>
        void setFileProperties(ref FileStream fileStream, long fileSize);

        bool getFTPStatus();
    }
}
