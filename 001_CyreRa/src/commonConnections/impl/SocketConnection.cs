/*
 * Gives the connection layer a plain TCP client: createConnection opens a TcpClient to the host
 * and port held in connectionInfo, then caches its network stream and a line reader over that
 * stream. The send methods write to and flush the cached stream. Byte reads go straight to the
 * client's stream, while char and line reads go through the reader. sendRequestAndWaitForResponse
 * pairs one write with one line read. closeConnection tears down the reader, the stream and then
 * the socket, so a connection must be created before sending or reading. The URL, base URL, file
 * property and FTP status methods throw an unsupported-method ConnectionException.
 */
using commonConnections.api;
using commonConnections.impl;
using CyreRa.common;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;


namespace CyreRa.commonConnections.impl

{
    class SocketConnection : AbstractConnection
    {
        private String className = "SocketConnection";

        /// <summary>
        /// Local "ip:port" text from CmonUtils.getSocketIPPort, set on connect; it stays "NA:NA"
        /// until then and keeps its last value after close.
        /// </summary>
        private String socketAddress = "NA:NA";

        /// <summary>
        /// Protected so derived connections can reach the socket; null before the first connect and
        /// after a close that confirms the socket is down.
        /// </summary>
        protected TcpClient clientSocket;

        private NetworkStream stream;

        private StreamReader reader;

        /// <summary>
        /// Flag set by createConnection and cleared by closeConnection; isConnected returns it
        /// without probing the socket.
        /// </summary>
        private bool IsConnected = false;

        /// <summary>
        /// Target of the most recent connect attempt, recorded before Connect so a failure log
        /// names the host and port that were tried.
        /// </summary>
        private String currentHost = "";
        private int currentPort = -1;


        /// <summary>
        /// Runs the base checks first, then requires a non-empty host and a port from 1 to 65535,
        /// appending the first failure's message to sbError and stopping there.
        /// </summary>
        protected bool validate(StringBuilder sbError)
        {
            //validate the host

            if (!base.validate(sbError))
            {
                return false;
            }
            if ((connectionInfo.getHost() == null) || (connectionInfo.getHost().Equals("")))
            {
                sbError.Append("Host Name is not initialized.\n");
                return false;
            }
            else if (connectionInfo.getPort() <= 0 || (connectionInfo.getPort() > 65535))
            {
                sbError.Append(" Port should be in the range of 0-65535 \n");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears IsConnected first, then closes the reader, the stream and the socket in that
        /// order, nulling each one. If the socket does not report itself disconnected afterwards,
        /// it falls back to the retry loop. Returns false only when an exception escapes these
        /// steps.
        /// </summary>
        public override bool closeConnection()
        {
            CmonLogger.debugLog(className, "closeConnection", "Method called. Closing connection with server [ " + connectionInfo.ToString() + " ].");
            try
            {
                IsConnected = false;
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }

                if (clientSocket != null)
                {
                    clientSocket.Close();
                }

                if ((clientSocket != null) && !(clientSocket.Connected))
                {
                    CmonLogger.debugLog(className, "closeConnection", "Control Connection closed Successfully for [ " + connectionInfo.ToString() + "]");
                    clientSocket = null;
                }
                else
                {
                    checkConnection5times();
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "closeConnection", "Error occured in closing connection with server [ " + connectionInfo.ToString() + "] ," + e);
                return false;
            }
        }

        /// <summary>
        /// Waits one second before each of up to five close attempts and stops as soon as the
        /// socket reports it is not connected (and nulls it) or is already null. Exceptions are
        /// logged per attempt, so the loop still runs its remaining tries.
        /// </summary>
        private void checkConnection5times()
        {
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Thread.Sleep(1000);
                    if (clientSocket != null)
                    {
                        clientSocket.Close();
                    }
                    if ((clientSocket != null) && !(clientSocket.Connected))
                    {
                        CmonLogger.debugLog(className, "checkConnection5times", "Control Connection closed Successfully for [ " + connectionInfo.ToString() + "]");
                        clientSocket = null;
                        break;
                    }
                    else if (clientSocket == null)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    CmonLogger.errorLog(className, "checkConnection5times", "Exception occurred, Exception = " + e);
                }
            }
        }
        public override String getBaseURL()
        {
            CmonLogger.infoLog(className, "getBaseURL()", "This method is not supported");
            throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method getBaseURL() is not supported");
        }

        /// <summary>
        /// Reports only the receive timeout; with no socket the resulting null dereference comes
        /// back as a SOCKET_EXCEPTION ConnectionException.
        /// </summary>
        public override int getConnectionTimeOut()
        {
            try
            {
                return clientSocket.ReceiveTimeout;
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_EXCEPTION, "Caught Exception in getting connection time-out for socket =" + (clientSocket == null ? null : clientSocket.ToString()), e);
            }
        }

        /// <summary>
        /// Applies one value to both send and receive timeouts in milliseconds, where 0 means no
        /// timeout; it does nothing before a socket exists.
        /// </summary>
        public override void setConnectionTimeOut(int timeout)
        {
            try
            {
                if (clientSocket != null)
                {
                    clientSocket.SendTimeout = timeout;
                    clientSocket.ReceiveTimeout = timeout;
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "setConnectionTimeOut", "Exception occured while setting the socket time out :" + timeout + ", Exception = " + e);
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_EXCEPTION, "Exception occured while setting the socket time out :" + timeout, e);
            }
        }
        public override String getLocalAddress()
        {
            return socketAddress;
        }

        public override String getLocalHost()
        {
            // This and the next three getters return "NA" when there is no socket and otherwise
            // read the endpoint as an IPEndPoint.
            return clientSocket != null ? ((IPEndPoint)clientSocket.Client.LocalEndPoint).Address.ToString() : "NA";
        }

        public override String getLocalPort()
        {
            return clientSocket != null ? (((IPEndPoint)clientSocket.Client.LocalEndPoint).Port).ToString() : "NA";
        }

        public override String getRemoteHost()
        {
            return clientSocket != null ? ((IPEndPoint)clientSocket.Client.RemoteEndPoint).Address.ToString() : "NA";
        }

        public override String getRemotePort()
        {
            return clientSocket != null ? ((IPEndPoint)clientSocket.Client.RemoteEndPoint).Port.ToString() : "NA";
        }

        public override String getURL()
        {
            throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method getURL() is not supported");
        }

        public override bool isConnected()
        {
            return IsConnected;
        }

        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 at the end of the stream, as Stream.ReadByte
        /// does. An IOException maps to IO_ERROR; any other exception, including one from a null or
        /// disposed socket, maps to SOCKET_TIME_OUT.
        /// </summary>
        public override int readByte()
        {
            String exMsg = "Method called. Server Info = [ " + connectionInfo.ToString() + "], Socket Adress =, [ " +
                    (clientSocket == null ? null : clientSocket.ToString()) + " ] ";
            int availableBytes = 0;
            try
            {
                CmonLogger.debugLog(className, "readByte", exMsg);
                availableBytes = clientSocket.GetStream().ReadByte();
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "readByte", "Number of bytes Read = " + availableBytes + ", Socket = " +
                            (clientSocket == null ? null : clientSocket.ToString()) + ", Server [" + connectionInfo.ToString() + "]");
                }
            }
            catch (IOException e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR, "Exception in " + exMsg, e);
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, "Exception in " + exMsg, e);
            }
            return availableBytes;
        }

        /// <summary>
        /// Overloads without an offset read into the array from index 0; this one also uses the
        /// whole array length.
        /// </summary>
        public override int readResponse(Byte[] message)
        {
            return readResponse(message, 0, message.Length);
        }

        public override int readResponse(Byte[] message, int offset, int length)
        {
            String exMsg = "Reading response, Server Info = [ " + connectionInfo.ToString() + "], Socket Adress =, [ " +
                    (clientSocket == null ? null : clientSocket.ToString()) + " ] ";
            int noOfChars = 0;
            try
            {
                CmonLogger.debugLog(className, "readResponse", exMsg);
                // Returns as soon as any bytes arrive, so the count can be less than length; 0
                // means the peer closed the stream.
                noOfChars = clientSocket.GetStream().Read(message, offset, length);
                if (CmonLogger.debugLevel >= CmonLogger.INFO)
                {
                    CmonLogger.debugLog(className, "readResponse", "Number of bytes Read = " + noOfChars + ", Socket = " +
                             (clientSocket == null ? null : clientSocket.ToString()) + ", Server [" + connectionInfo.ToString() + "]");
                }
                return noOfChars;
            }
            catch (IOException e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR, "Exception in " + exMsg, e);
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, "Exception in " + exMsg, e);
            }
        }

        public override int readResponse(Byte[] message, int length)
        {
            return readResponse(message, 0, length);
        }

        public override int readResponse(Char[] message)
        {
            return readResponse(message, message.Length);
        }

        /// <summary>
        /// Reads through the cached reader rather than the raw stream, with the same exception
        /// mapping as the byte overloads.
        /// </summary>
        public override int readResponse(Char[] message, int offset, int length)
        {
            int noOfChars = 0;
            String exMsg = "Method called. Server Info = [ " + connectionInfo.ToString() + "], Socket Adress =, [ " +
                    (clientSocket == null ? null : clientSocket.ToString()) + " ] ";
            CmonLogger.debugLog(className, "readResponse", exMsg);
            try
            {
                noOfChars = reader.Read(message, offset, length);

            }
            catch (IOException e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR, "Exception in " + exMsg, e);
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, "Exception in " + exMsg, e);
            }
            return noOfChars;
        }

        public override int readResponse(Char[] message, int length)
        {
            return readResponse(message, 0, length);
        }


        /// <summary>
        /// Returns one line from the reader, or throws a ConnectionException. If any of socket,
        /// reader or stream is missing, it closes the connection before throwing. A null line means
        /// the stream has ended and is reported as SOCKET_EXCEPTION.
        /// </summary>
        public override String readResponseLine()
        {
            String line = null;

            String exceptionMessage = "Reading response, NDC Server [" + connectionInfo.ToString() + "] , Socket Address [" + socketAddress + "]";

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "readResponseLine", exceptionMessage);
            }
            try
            {
                if (clientSocket == null || reader == null || stream == null)
                {
                    closeConnection();
                    throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_EXCEPTION, "Internal Socket Error ..");
                }
                line = reader.ReadLine();
                if (line == null)
                {
                    throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_EXCEPTION, "Internal Socket Error ..");
                }
            }
            catch (IOException e)
            {
                // A timeout and a broken connection are told apart so callers can keep the socket
                // after a timeout and drop it after other I/O errors.
                if (isReadTimeOut(e))
                {
                    throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, "Exception in " + exceptionMessage, e);
                }
                else
                {
                    throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_EXCEPTION, "Exception in " + exceptionMessage, e);
                }
            }

            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.infoLog(className, "readResponseLine", "Message received from NDC: " + line);
            }

            return line;
        }

        public override void sendRequest(String message)
        {
            Byte[] bytes = CmonUtils.ConvertStringToByteArray(message);
            // The string is converted by CmonUtils.ConvertStringToByteArray and the whole
            // resulting array is sent.
            sendRequest(bytes, bytes.Length);
        }

        public override void sendRequest(Byte[] message, int length)
        {
            //Added to handle send request internally.
            sendRequest(message, 0, length);
        }

        /// <summary>
        /// Writes and flushes so the bytes leave at once. Only an IOException is wrapped; other
        /// exceptions, such as a null stream before a connect, reach the caller unchanged.
        /// </summary>
        public override void sendRequest(Byte[] message, int offset, int length)
        {
            try
            {
                stream.Write(message, offset, length);
                stream.Flush();
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "sendRequest", "Successfully sent Message[" + CmonUtils.ConvertByteArrayToString(message) +
                            "] to Server = " + connectionInfo.ToString());
                }
            }
            catch (IOException e)
            {
                CmonLogger.errorLog(className, "sendRequest", "Exception occured while sending the request Message = " + CmonUtils.ConvertByteArrayToString(message) + "|" + e);
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR, "Exception occured while sending the request", e);
            }
        }

        public override String sendRequestAndWaitForResponse(String message)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
            {
                CmonLogger.debugLog(className, "sendRequestAndWaitForResponse", "Message to Send : " + message);
            }

            Byte[] bytes = CmonUtils.ConvertStringToByteArray(message);
            return sendRequestAndWaitForResponse(bytes, bytes.Length);
        }

        /// <summary>
        /// Writes from index 0 and wraps any write failure as IO_ERROR. The reply read sits outside
        /// the try block, so exceptions from readResponseLine reach the caller with their own error
        /// codes.
        /// </summary>
        public override String sendRequestAndWaitForResponse(Byte[] message, int length)
        {
            String exceptionMsg = "Sending message to server = " + connectionInfo.ToString() + ", Request Message = " +
                    CmonUtils.ConvertByteArrayToString(message);
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "sendRequestAndWaitForResponse", exceptionMsg);
                }
                stream.Write(message, 0, length);
                stream.Flush();
                String msg = "Successfully sent message Message = " + CmonUtils.ConvertByteArrayToString(message) +
                        " to server = " + connectionInfo.ToString() + ", Socket = " + socketAddress;
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "sendRequestAndWaitForResponse", msg);
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "sendRequestAndWaitForResponse", "ERROR In : " + exceptionMsg + ", Exception = " + e);
                throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR, "Exception in " + exceptionMsg, e);
            }
            return readResponseLine();
        }

        protected override int createConnection()
        {
            try
            {
                // An existing socket is closed first, so calling this again works as a reconnect.
                if (clientSocket != null)
                {
                    closeConnection();
                }


                clientSocket = new TcpClient();
                currentHost = connectionInfo.getHost();
                currentPort = connectionInfo.getPort();
                clientSocket.Connect(currentHost, currentPort);
                socketAddress = CmonUtils.getSocketIPPort(clientSocket);
                // IsConnected becomes true right after Connect succeeds; if the stream or reader
                // step then throws, the method returns FAIL with the flag still set.
                IsConnected = true;
                CmonLogger.infoLog(className, "createConnection", "CyreRa Connected with NDC [" + currentHost + ":" + currentPort + "]");
                stream = clientSocket.GetStream();
                // Char and line reads depend on this reader; it wraps the same stream that the
                // send methods write to.
                reader = new Server.LineReader(stream);
                return Constants.SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "createConnection", "Caught exception in making connection to [" + currentHost + ":" + currentPort + "]", e);
                return Constants.FAIL;
            }
        }

        public override String tostring()
        {
            return "SocketConnection [" + connectionInfo.getHost() + ":" + connectionInfo.getPort() + "]";
        }

        /// <summary>
        /// A read time-out is reported by a SocketException TimedOut on Windows (message "... did not properly respond after a period of time ...")
        /// and WouldBlock (EAGAIN) under Mono: the connection is still up.
        /// </summary>
        private static bool isReadTimeOut(IOException e)
        {
            SocketException se = e.InnerException as SocketException;
            if (se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                return true;
            }
            // Fallback match on the inner exception's message text; with no inner exception the
            // result is false.
            return e.InnerException != null && e.InnerException.Message.IndexOf("not properly respond after a period of time") > -1;
        }

        // TCP file transfer reads the file from the stream (readResponse), so the WebSocket file properties are not used.
        public override void setFileProperties(ref FileStream fileStream, long fileSize)
        {
            CmonLogger.infoLog(className, "setFileProperties", "This method is not supported");
            throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method setFileProperties() is not supported");
        }

        /// <summary>
        /// Always throws an unsupported-method ConnectionException after logging it.
        /// </summary>
        public override bool getFTPStatus()
        {
            CmonLogger.infoLog(className, "getFTPStatus", "This method is not supported");
            throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method getFTPStatus() is not supported");
        }
    }

}
