/*
 * Adapts a WebSocketSharp client to the AbstractConnection contract, so callers can do blocking,
 * stream-style reads and writes over a WebSocket. createConnection opens the socket, starts a
 * TimerTaskCon watchdog thread and registers an OnMessage handler. That handler fills the buffers:
 * binary frames go into a circular byte buffer, or into an open file during a file transfer, and
 * text frames go into a string buffer. The readResponse and readResponseLine methods drain those
 * buffers by polling in 100 ms sleeps, releasing a static lock while they sleep, until data
 * arrives or a poll budget derived from the connection timeout runs out. Sends go straight to the
 * socket as text or binary frames. The close methods empty both buffers and clear IsConnected,
 * which each poll loop checks on every pass.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using commonConnections.api;
using commonConnections.impl;
using CyreRa.common;
using CyreRa.commonConnections.impl;
using WebSocketSharp;
using static commonConnections.impl.ConnectionError;

namespace CyreRa.commonConnections.impl
{
    /// <summary>
    /// WebSocket-backed connection whose blocking reads are served from in-memory buffers that the
    /// receive callback fills, never from the socket directly.
    /// </summary>
    public class WebSocketConnection : AbstractConnection
    {
        /// This class class name, used in logging during debug and error logging.  
        private readonly String className = "WebSocketConnection";

        /// Local member variables
        protected WebSocket ws;
        /// <summary>
        /// Set true by createConnection once the socket is up and set false by both close methods
        /// and by connection failures; the read loops and TimerTaskCon decide from it whether the
        /// connection is still usable.
        /// </summary>
        public bool IsConnected;

        /// Internal member variables
        private static readonly Object locked = new Object();
        /// <summary>
        /// Number of poll steps a read may wait, recomputed as connectionTimeOut /
        /// readSleepInterval; a value of -1 makes the read loops run zero passes.
        /// </summary>
        private int loopCount = -1;
        /// <summary>
        /// Holds binary frames until readResponse(byte[]) consumes them; cleared by the close
        /// methods.
        /// </summary>
        private CircularByteBuffer byteBuffer;
        /// <summary>
        /// Holds text frames, plus the keep-alive lines added during file transfers, until
        /// readResponse(char[]) or readResponseLine consumes them.
        /// </summary>
        private StringBuilderWrapper strBuilderBuffer;
        /// <summary>
        /// True between a text frame starting with "FTPFile" and one starting with "CLOSE_SESSION";
        /// while it is set, binary frames go to fileStream instead of byteBuffer.
        /// </summary>
        private bool isFTP;
        FileStream fileStream;
        /// <summary>
        /// Bytes still expected for the current file transfer; writeFileResponse counts it down and
        /// getFTPStatus reports the transfer finished once it reaches zero or below.
        /// </summary>
        private long fileSize;

        /// read socket interval sleep time
        private int readSleepInterval = 100;

        /// <summary>
        /// Milliseconds; used both as the WebSocketSharp WaitTime and to derive loopCount.
        /// </summary>
        private int connectionTimeOut = 5000;

        /// <summary>
        /// With the defaults, loopCount = 5000 / 100 = 50 poll steps, computed here because the
        /// field initializer leaves it at -1.
        /// </summary>
        public WebSocketConnection() 
        {
            byteBuffer = new CircularByteBuffer(Constants.BUFFER_CAPACITY_IN_MB);
            strBuilderBuffer = new StringBuilderWrapper(Constants.BUILDER_CAPACITY_IN_MB);
            loopCount = connectionTimeOut / readSleepInterval;
        }

        /// <summary>
        /// Closes the socket synchronously, then discards any unread buffered data so a later
        /// connection starts empty. Always returns false.
        /// </summary>
        public override bool closeConnection()
        {
            if (ws != null)
            {
                ws.Close();
                CmonLogger.errorLog(className, "closeConnection", "Control Connection closed Successfully with NDC URL : " + connectionInfo.getUrl());
            }

            strBuilderBuffer.emptyBuffer();
            byteBuffer.reset();
            IsConnected = false;
            return false;
        }

        /// <summary>
        /// Same cleanup as closeConnection, but uses CloseAsync so the caller is not blocked;
        /// TimerTaskCon calls this when the connection is not up after its timeout.
        /// </summary>
        public bool closeConnectionForcefully()
        {
            if (ws != null)
            {
                ws.CloseAsync();
                CmonLogger.errorLog(className, "closeConnectionForcefully", "Control Connection closed Successfully with NDC URL : " + connectionInfo.getUrl());
            }

            strBuilderBuffer.emptyBuffer();
            byteBuffer.reset();
            IsConnected = false;
            return false;
        }

        public override string getBaseURL()
        {
            throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method getBaseURL() is not supported");
        }

        /// <summary>
        /// Updates the live socket's WaitTime if one exists and recomputes the poll budget, e.g.
        /// 3000 ms gives loopCount 30. Because createConnection reads getConnectionTimeOut, a value
        /// set before connecting is also used for the new socket.
        /// </summary>
        public override void setConnectionTimeOut(int timeout)
        {
            connectionTimeOut = timeout;
            if (ws != null)
            {
                ws.WaitTime = TimeSpan.FromMilliseconds(timeout);
            }

            loopCount = connectionTimeOut / readSleepInterval;
        }

        public override string getLocalAddress()
        {
            // Built from the configured connection info, not from the socket, so it works before a
            // socket exists.
            return connectionInfo.getHost() + ":" + connectionInfo.getPort();
        }

        public override string getLocalHost()
        {
            return CmonUtils.GetLocalIP();
        }

        /// <summary>
        /// Reports the port of the socket URL, or "NA" while no socket has been created.
        /// </summary>
        public override string getLocalPort()
        {
            if (ws != null)
            {
                return ws.Url.Port.ToString();
            }
            return "NA";
        }

        public override string getRemoteHost()
        {
            if (ws != null)
            {
                return ws.Url.Host;
            }
            return "NA";
        }

        public override string getRemotePort()
        {
            return connectionInfo.getPort().ToString();
        }

        public override string getURL()
        {
            if (ws != null)
            {
                return ws.Url.ToString();
            }
            return "NA";
        }

        public override bool isConnected()
        {
            return IsConnected;
        }

        /// <summary>
        /// Reads one text line through readResponseLine and returns its length in characters; any
        /// failure, including a timeout, is rethrown as a SOCKET_EXCEPTION.
        /// </summary>
        public override int readByte()
        {
            String methodName = "Method called. Server Info = [ " + connectionInfo + "], Socket Address =, [" + ws + "]";

            int noOfBytesRead = 0;
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "readByte", methodName);
                }

                noOfBytesRead = readResponseLine().Length;

                if (CmonLogger.debugLevel == CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "readByte", "Number of bytes Read = " + noOfBytesRead + ", Socket = " + ws + ", Server [" + connectionInfo + "]");
                }
            }
            catch (Exception e)
            {
                throw new ConnectionException(ConnectionErrorEnum.SOCKET_EXCEPTION, "Exception in " + methodName, e);
            }
            return noOfBytesRead;
        }

        /// <summary>
        /// Fills the whole array from offset 0; any exception, including a ConnectionException from
        /// the inner call, is rewrapped with only its message kept.
        /// </summary>
        public override int readResponse(byte[] message)
        {
            try
            {
                return readResponse(message, 0, message.Length);
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message);
            }
        }

        /// <summary>
        /// Copies buffered binary data into message[offset..]. If nothing is buffered yet, it waits
        /// in readSleepInterval steps until data arrives, the connection is closed, or the poll
        /// budget runs out. It returns the number of bytes copied and never returns 0: an empty
        /// result becomes NOT_CONNECTED when the socket is not open, or SOCKET_TIME_OUT otherwise.
        /// </summary>
        public override int readResponse(byte[] message, int offset, int length)
        {
            int readLength = 0;

            try
            {
                Monitor.Enter(locked);
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "readResponse(byte[])", "Before reading, Data Read Index " + byteBuffer.getReadIndex()
                    + ", Data Write Index = " + byteBuffer.getWriteIndex());
                }

                if (byteBuffer.isEmpty())
                {
                    // The lock is released around each sleep so the receive callback and other
                    // readers are not held up, and is taken back before the buffer is checked.
                    for (int i = -1; i < loopCount; ++i)
                    {
                        Monitor.Exit(locked);
                        if (!IsConnected)
                        {
                            CmonLogger.errorLog(className, "readResponse(byte[])", "Connection has been close for NDC.");
                            throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED);
                        }

                        try
                        {
                            Thread.Sleep(readSleepInterval);
                        }
                        catch (ArgumentException e)
                        {
                            CmonLogger.errorLog(className, "readResponse(byte[])", "Exception occur whiile reading the response" + e);
                            throw new ConnectionException(ConnectionErrorEnum.ILLEGAL_ARGUMENT_EXCEPTION, "Exception occur whiile reading the response", e);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            CmonLogger.errorLog(className, "readResponse(byte[])", "Exception occur whiile reading the response" + e);
                            throw new ConnectionException(ConnectionErrorEnum.INTERRUPTED_EXCEPTION, "Exception occur whiile reading the response", e);
                        }

                        Monitor.Enter(locked);
                        // Together with ++i this advances the counter by two per pass. With
                        // loopCount 50, i runs -1, 1, …, 49, which is 26 sleeps, about 2.6 s; with
                        // loopCount 0 there is exactly one sleep.
                        if (loopCount > -1)
                        {
                            i++;
                        }
                        if (!byteBuffer.isEmpty())
                        {
                            try
                            {
                                // A failing buffer read is only logged, which leaves readLength at
                                // 0, so the checks after the loop turn it into a NOT_CONNECTED or
                                // SOCKET_TIME_OUT exception.
                                readLength = byteBuffer.read(message, offset, length);
                            }
                            catch (Exception e)
                            {
                                CmonLogger.errorLog(className, "readResponse(byte[])", "ERROR : Reading data: " + e);
                            }
                            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                CmonLogger.debugLog(className, "readResponse(byte[])", "Before reading, Data Read Index " + byteBuffer.getReadIndex()
                                + ", Data Write Index = " + byteBuffer.getWriteIndex());
                            }
                            break;
                        }
                    }
                }
                else
                {
                    try
                    {
                        readLength = byteBuffer.read(message, offset, length);
                    }
                    catch (Exception e)
                    {
                        CmonLogger.errorLog(className, "readResponse(byte[])", "ERROR : Reading data :" + e.Message);
                    }
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(className, "readResponse(byte[])", "Before reading, Data Read Index " + byteBuffer.getReadIndex()
                        + ", Data Write Index = " + byteBuffer.getWriteIndex());
                    }
                }

                // Zero bytes while the socket is no longer open is reported as a lost connection
                // rather than a timeout. The lock is released explicitly before each throw,
                // because these paths skip the Monitor.Exit at the end of the method.
                if (readLength == 0 && ws.ReadyState != WebSocketState.Open)
                {
                    Monitor.Exit(locked);
                    throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. WebSocket state : " + ws.ReadyState);
                }
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "readResponse(byte[])", "Number of bytes read from NDC = " + readLength);
                }

                if (readLength == 0)
                {
                    Monitor.Exit(locked);
                    throw new ConnectionException(ConnectionErrorEnum.SOCKET_TIME_OUT);
                }
            }
            catch (NullReferenceException nre)
            {
                // The lock is released here because the exception leaves the method before the
                // final Monitor.Exit.
                CmonLogger.errorLog(className, "readResponse(byte[])", "Exception while reading the response" + nre);
                Monitor.Exit(locked);
                throw new ConnectionException(ConnectionErrorEnum.NULL_POINTER_EXCEPTION, "Exception while reading the response", nre);
            }
            catch (IndexOutOfRangeException oore)
            {
                CmonLogger.errorLog(className, "readResponse(byte[])", "Exception while reading the response" + oore);
                Monitor.Exit(locked);
                throw new ConnectionException(ConnectionErrorEnum.INDEX_OUT_OF_BOUNDS_EXCEPTION, "Exception while reading the response", oore);
            }

            Monitor.Exit(locked);
            return readLength;
        }

        public override int readResponse(byte[] message, int length)
        {
            return readResponse(message, 0, length);
        }

        public override int readResponse(char[] message)
        {
            return readResponse(message, 0, message.Length);
        }

        /// <summary>
        /// Character counterpart of the byte readResponse: same polling, lock handling and
        /// zero-length rules, but it drains the text buffer filled by text frames and FTP
        /// keep-alive lines.
        /// </summary>
        public override int readResponse(char[] message, int offset, int length)
        {
            int readLength = 0;

            try
            {
                Monitor.Enter(locked);
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "readResponse (char[])", "Data [" + strBuilderBuffer + "]");
                }

                if (strBuilderBuffer.isEmpty())
                {
                    for (int i = -1; i < loopCount; ++i)
                    {


                        Monitor.Exit(locked);
                        if (!IsConnected)
                        {

                            CmonLogger.errorLog(className, "readResponse (char[])", "Connection has been close for NDC.");
                            throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED);
                        }

                        try
                        {
                            Thread.Sleep(readSleepInterval);
                        }
                        catch (ArgumentException e)
                        {
                            CmonLogger.errorLog(className, "readResponse (char[])", "Exception occur whiile reading the response" + e);
                            throw new ConnectionException(ConnectionErrorEnum.ILLEGAL_ARGUMENT_EXCEPTION, "Exception occur whiile reading the response", e);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            CmonLogger.errorLog(className, "readResponse (char[])", "Exception occur whiile reading the response" + e);
                            throw new ConnectionException(ConnectionErrorEnum.INTERRUPTED_EXCEPTION, "Exception occur whiile reading the response", e);
                        }

                        Monitor.Enter(locked);
                        if (loopCount > -1)
                        {
                            i++;
                        }

                        if (!strBuilderBuffer.isEmpty())
                        {
                            // Only the amount strBuilderBuffer.readResponse reports is counted; a
                            // pass that finds data ends the wait even if fewer than length
                            // characters were copied.
                            readLength = strBuilderBuffer.readResponse(message, offset, length);
                            break;
                        }
                    }
                }
                else
                {
                    readLength = strBuilderBuffer.readResponse(message, offset, length);
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(className, "readResponse (char[])", "Data [" + strBuilderBuffer + "], read length = " + readLength + ", offset = " + offset);
                    }
                }

                if (readLength == 0 && ws.ReadyState != WebSocketState.Open)
                {
                    Monitor.Exit(locked);
                    throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. WebSocket state : " + ws.ReadyState);
                }
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "readResponse (char[])", "Number of bytes read from NDC = " + readLength);
                }

                if (readLength == 0)
                {
                    Monitor.Exit(locked);
                    throw new ConnectionException(ConnectionErrorEnum.SOCKET_TIME_OUT);
                }
            }
            catch (NullReferenceException nre)
            {
                CmonLogger.errorLog(className, "readResponse (char[])", "Exception while reading the response" + nre);
                Monitor.Exit(locked);
                throw new ConnectionException(ConnectionErrorEnum.NULL_POINTER_EXCEPTION, "Exception while reading the response", nre);
            }
            catch (IndexOutOfRangeException oore)
            {
                CmonLogger.errorLog(className, "readResponse (char[])", "Exception while reading the response" + oore);
                Monitor.Exit(locked);
                throw new ConnectionException(ConnectionErrorEnum.INDEX_OUT_OF_BOUNDS_EXCEPTION, "Exception while reading the response", oore);
            }

            Monitor.Exit(locked);
            return readLength;
        }

        public override int readResponse(char[] message, int length)
        {
            return readResponse(message, 0, length);
        }

        /// <summary>
        /// Waits for one line from the text buffer. Unlike readResponse, it always sleeps at least
        /// once before looking, and it keeps polling while the buffer holds data but
        /// strBuilderBuffer.readResponseLine still returns null. It gives up with SOCKET_TIME_OUT
        /// when the poll budget is spent, and never returns null.
        /// </summary>
        public override String readResponseLine()
        {
            String response = null;

            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "readResponseLine", "buffer state to check empty : " + strBuilderBuffer.isEmpty());
                }

                Monitor.Enter(locked);
                for (int i = -1; i < loopCount; ++i)
                {
                    // This check runs while the lock is held, so the finally block's Monitor.Exit
                    // matches the Enter on this path.
                    if (!IsConnected)
                    {

                        CmonLogger.errorLog(className, "readResponseLine", "Connection has been closed for NDC.");
                        throw new ConnectionException(ConnectionErrorEnum.SOCKET_EXCEPTION);
                    }
                    Monitor.Exit(locked);
                    try
                    {
                        Thread.Sleep(readSleepInterval);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        CmonLogger.errorLog(className, "readResponseLine", "Exception occur whiile reading the response. " + e);
                        throw new ConnectionException(ConnectionErrorEnum.INTERRUPTED_EXCEPTION, "Exception occur whiile reading the response", e);
                    }

                    Monitor.Enter(locked);
                    if (loopCount > -1)
                    {
                        i++;
                    }

                    if (!strBuilderBuffer.isEmpty())
                    {
                        // The text buffer returns null while it cannot produce a line, so the loop
                        // goes on waiting instead of returning a partial result.
                        response = strBuilderBuffer.readResponseLine();
                        if (response != null)
                        {
                            break;
                        }
                    }
                }

                if (response == null)
                {
                    CmonLogger.infoLog(className, "readResponseLine", "str is null so throwing TimeOut exception.");
                    throw new ConnectionException(ConnectionErrorEnum.SOCKET_TIME_OUT);
                }
            }
            catch (NullReferenceException npe)
            {
                CmonLogger.errorLog(className, "readResponseLine", "Exception while reading the response. " + npe);
                throw new ConnectionException(ConnectionErrorEnum.SOCKET_EXCEPTION, "Exception while reading the response", npe);
            }
            catch (SystemException e)
            {
                CmonLogger.errorLog(className, "readResponseLine", "Exception while reading the response. " + e);
                throw new ConnectionException(ConnectionErrorEnum.SOCKET_EXCEPTION, "Exception while reading the response", e);
            }
            finally
            {
                Monitor.Exit(locked);
            }

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "readResponseLine", "Response received From NDC = " + response);
            }
            return response;
        }

        /// <summary>
        /// Sends the string as a text frame, only while the socket is open; otherwise it throws
        /// NOT_CONNECTED with the current socket state in the message.
        /// </summary>
        public override void sendRequest(String message)
        {
            String methodName = null;

            methodName = "Sending Message to server = " + connectionInfo + ", Connection Type = " + connectionType + ", Request Message = " + message;

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "sendRequest", methodName);
            }

            if (ws.ReadyState == WebSocketState.Open)
            {
                ws.Send(message);
            }
            else
            {
                throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. Exception in " + methodName + ", Socket state : " + ws.ReadyState);
            }
        }

        public override void sendRequest(byte[] message, int length)
        {
            sendRequest(message, 0, length);
        }

        /// <summary>
        /// The log text converts the whole array, but only message[offset, offset+length) is copied
        /// out and sent as one binary frame.
        /// </summary>
        public override void sendRequest(byte[] message, int offset, int length)
        {
            String methodName = "Sending Server Message on Socket = " + ws.Url.ToString() + ", Connection Type = " + connectionType
                            + " Request Message = " + CmonUtils.ConvertByteArrayToString(message) + ", Message Length ="
                         + CmonUtils.ConvertByteArrayToString(message).Length.ToString();


            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "sendRequest (byte[])", methodName);
            }

            if (ws.ReadyState == WebSocketState.Open)
            {
                byte[] byteData = subByteArray(message, offset, length);
                ws.Send(byteData);
            }
            else
            {
                throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. Exception in " + methodName + ", Socket state : " + ws.ReadyState);
            }
        }

        /// <summary>
        /// Copies len bytes starting at offset into a new array, e.g. offset 2 and len 3 copy
        /// src[2], src[3] and src[4]. It throws IndexOutOfRangeException if offset+len runs past
        /// src.
        /// </summary>
        private byte[] subByteArray(byte[] src, int offset, int len)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
            {
                CmonLogger.debugLog(className, "subByteArray", "Creating Temp Buffer, Where offset = " + offset + ", Length = " + len);
            }

            byte[] temp = new byte[len];
            int limit = offset + len;

            for (int i = offset, j = 0; i < limit; ++i, ++j)
            {
                temp[j] = src[i];
            }
            return temp;
        }

        /// <summary>
        /// Request/response in one call: a text frame is sent, then the caller blocks in
        /// readResponseLine, so the reply is expected as text even for the byte overload below.
        /// </summary>
        public override String sendRequestAndWaitForResponse(String message)
        {
            String methodName = "Sending Message to server = " + connectionInfo + ", Request Message = " + message;
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "sendRequestAndWaitForResponse", methodName);
            }

            if (ws.ReadyState == WebSocketState.Open)
            {
                ws.Send(message);
            }
            else
            {
                throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. Exception in " + methodName + ", Socket state : " + ws.ReadyState);
            }

            return readResponseLine();
        }

        /// <summary>
        /// Sends message[0, length) as a binary frame, then waits for a text line in reply.
        /// </summary>
        public override String sendRequestAndWaitForResponse(byte[] message, int length)
        {
            String methodName = "Sending Server Message on Socket = " + ws.Url.ToString() + " Request Message = " + CmonUtils.ConvertByteArrayToString(message) + ", Message Length =" + length;

            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "sendRequestAndWaitForResponse (byte[])", methodName);
            }

            if (ws.ReadyState == WebSocketState.Open)
            {
                byte[] byteData = subByteArray(message, 0, length);
                ws.Send(byteData);
            }
            else
            {
                throw new ConnectionException(ConnectionErrorEnum.NOT_CONNECTED, "Websocket is not connected. Exception in " + methodName + ", Socket state : " + ws.ReadyState);
            }

            return readResponseLine();
        }

        /// Internal method to register call back to start callbacks.
        private void registerCallbackForRead()
        {
            ws.OnMessage += (sender, e) =>
            {
                // Binary frames during an FTP session are written to the file, and a
                // newline-terminated keep-alive line is added so that a caller blocked in
                // readResponseLine wakes up and does not time out while the file is streaming.
                if (e.IsBinary)
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        CmonLogger.debugLog(className, "registerCallbackForRead", "Received Binary Data = " + CmonUtils.ConvertByteArrayToString(e.RawData));
                    }

                    if (isFTP)
                    {
                        writeFileResponse(e.RawData);
                        strBuilderBuffer.append("KEEP_ALIVE to persist ftp readline\n");
                    }
                    else
                    {
                        byteBuffer.write(e.RawData, 0, e.RawData.Length);
                    }
                }
                else
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
                    {
                        CmonLogger.debugLog(className, "registerCallbackForRead", "Received Text Data = " + e.Data);
                    }

                    // The session markers switch the routing of later binary frames; the marker
                    // text itself is still appended to the text buffer, so readers see it too.
                    if (e.Data.StartsWith("FTPFile"))
                    {
                        isFTP = true;
                    }
                    else if (e.Data.StartsWith("CLOSE_SESSION"))
                    {
                        isFTP = false;
                    }
                    strBuilderBuffer.append(e.Data);
                }
            };
        }

        /// <summary>
        /// Returns Constants.FAIL when validation fails, when the socket ends up Closed or Closing,
        /// when the watchdog has already closed it, or on a WebSocketException. IO errors are
        /// rethrown as IO_ERROR. Any other ready state, including one still connecting, continues
        /// to IsConnected = true.
        /// </summary>
        protected override int createConnection()
        {
            try
            {
                String websocketURL = connectionInfo.getUrl().ToString();

                CmonLogger.debugLog(className, "createConnection", "Method called for making connection with WS URL = " + websocketURL);

                StringBuilder errMsg = new StringBuilder();

                if (!validate(errMsg))
                {
                    CmonLogger.errorLog(className, "createConnection", errMsg.ToString());
                    return Constants.FAIL;
                }

                ws = new WebSocket(websocketURL);
                // WaitTime is taken from the current timeout so the socket's own waits match the
                // read poll budget.
                ws.WaitTime = TimeSpan.FromMilliseconds(getConnectionTimeOut());


                // Secure URLs are restricted to TLS 1.2; the match is a plain substring test on
                // the URL text.
                if (websocketURL.Contains("wss:"))
                {
                    CmonLogger.infoLog(className, "createConnection", "Method called for TLS1.2");
                    ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                }
                // The watchdog is created after ws is assigned so that its getRemoteHost call sees
                // the URL host, and it is started before Connect so its timer runs alongside the
                // handshake.
                var monitor = new TimerTaskCon(this);
                Thread thread = new Thread(monitor.CheckStatus);
                thread.Start();

                registerCallbackForRead();
                ws.Connect();

                if (ws.ReadyState == WebSocketState.Open)
                {
                    CmonLogger.infoLog(className, "createConnection", "Connection Established with WebSocket URL = " + websocketURL);
                }
                else if (ws.ReadyState == WebSocketState.Closed || ws.ReadyState == WebSocketState.Closing)
                {
                    CmonLogger.infoLog(className, "createConnection", "Connection closed from NDC [" + getLocalAddress() + "] with WebSocket URL = " + websocketURL);
                    return Constants.FAIL;
                }

                CmonLogger.infoLog(className, "createConnection", "WS URL = " + ws.Url.ToString() + ", WS host = " + ws.Url.Host + ", WS port = " + ws.Url.Port + ", Host = " + CmonUtils.GetLocalIP());

                IsConnected = true;
                // The watchdog sets isClosed only after sleeping the full timeout and finding
                // IsConnected still false, so this branch is taken only when that has already
                // happened by the time Connect returns.
                if (monitor.isClosed)
                {
                    IsConnected = false;
                    CmonLogger.errorLog(className, "createConnection", "====Inside taskCon check =====");
                    return Constants.FAIL;
                }
                else
                {
                    CmonLogger.errorLog(className, "createConnection", "====Inside taskCon else check =====");
                }
            }
            catch (WebSocketException we)
            {
                CmonLogger.stackTraceLog(className, "createConnection",
                        "Unable to make connection with server =" + connectionInfo.getUrl(), we);
                // The result of this call is not used; the method reports the failure only through
                // Constants.FAIL.
                ConnectionError.getValue(we.Message);
                IsConnected = false;
                return Constants.FAIL;
            }
            catch (IOException e)
            {
                IsConnected = false;
                CmonLogger.stackTraceLog(className, "createConnection",
                        "Unable to make connection with server =" + connectionInfo.getUrl(), e);
                throw new ConnectionException(ConnectionErrorEnum.IO_ERROR,
                        "Unable to make connection with server =" + connectionInfo.getUrl(), e);
            }

            return Constants.SUCCESS;
        }

        public override String tostring()
        {
            return "WebSocketConnection [" + ws.Url.ToString() + "]";
        }

        public override int getConnectionTimeOut()
        {
            return connectionTimeOut;
        }

        /// <summary>
        /// Keeps the caller's FileStream object and the expected byte count for the next
        /// binary-frame transfer. writeFileResponse later closes that same stream object, but
        /// nulling the field does not change the caller's variable.
        /// </summary>
        public override void setFileProperties(ref FileStream fileStream, long fileSize) 
        {
            this.fileStream = fileStream;
            this.fileSize = fileSize;
        }

        /// <summary>
        /// Appends each binary frame in full while bytes are still expected, then closes the stream
        /// once the count reaches zero or below. For example, with 1000 expected bytes and two
        /// 600-byte frames, the count goes 1000 → 400 → -200, the second frame is written whole,
        /// and the count is reset to 0.
        /// </summary>
        private void writeFileResponse(Byte[] binary)
        {
            if (fileSize > 0)
            {
                fileStream.Write(binary, 0, binary.Length);
                fileStream.Flush();
                fileSize -= binary.Length;
            }

            // Also reached when no bytes were expected at all: a still-open stream is then closed
            // without this frame being written.
            if (fileSize <= 0)
            {
                try
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                        fileSize = 0;
                    }
                    CmonLogger.debugLog(className, "writeFileResponse", "Successfully closed File stream");
                }
                catch (Exception)
                {
                    CmonLogger.debugLog(className, "writeFileResponse", "Error to close File stream");
                    CmonLogger.errorLog(className, "writeFileResponse", "Error to close File stream");
                }
            }
        }

        /// <summary>
        /// True when no file bytes are outstanding, which is both before any transfer is set up and
        /// after one completes.
        /// </summary>
        public override bool getFTPStatus()
        {
            if (fileSize <= 0)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// One-shot connection watchdog: it sleeps for the connection timeout once and, if the
    /// connection is still not marked connected, closes it asynchronously and raises isClosed for
    /// createConnection to see.
    /// </summary>
    public class TimerTaskCon
    {
        private int timeOut = 10000;
        String host;
        private String className = "TimerTaskCon";
        public WebSocketConnection connection;
        public Boolean isClosed = false;
        public TimerTaskCon(WebSocketConnection connection)
        {
            this.connection = connection;
            // The timeout and host are captured at construction, so later calls to
            // setConnectionTimeOut do not change this watchdog's sleep.
            this.timeOut = connection.getConnectionTimeOut();
            host = connection.getRemoteHost();
        }

        /// <summary>
        /// Thread body started by createConnection; it checks once and exits, and its exceptions
        /// are only logged so they never reach the creating thread.
        /// </summary>
        public void CheckStatus()
        {
            CmonLogger.infoLog(className, "CheckStatus", "Timer run started " + (connection.IsConnected) + ", time out time " + timeOut + ", Host = " + host);
            try
            {
                Thread.Sleep(timeOut);
                CmonLogger.infoLog(className, "CheckStatus", "Awake from sleep for host = " + host);
                if (!connection.IsConnected)
                {
                    try
                    {
                        CmonLogger.infoLog(className, "CheckStatus", "Going to close Connection for " + host);
                        // Non-blocking close, so the watchdog thread does not wait on the
                        // WebSocket close handshake.
                        connection.closeConnectionForcefully();
                        isClosed = true;
                        CmonLogger.infoLog(className, "CheckStatus", "Connection closed successfully " + host);

                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, "CheckStatus", host + "Exception in  = :", e);
                    }

                }
                else
                {
                    CmonLogger.infoLog(className, "CheckStatus", "Connection made successfully for host = " + host);
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "CheckStatus", "Exception for  = :" + host + "\n", e);
            }
        }
    }
}
