using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyreRa.common;

namespace CyreRa
{
    /// <summary>
    /// One Server thread serves one connection accepted by CydeVo in listen mode.
    /// The first line of the connection ("type:K=V;K=V;..." or just "type") tells what the connection is for:
    /// test run control, a command session, a check monitor or a monitor. The same reader is handed on to the
    /// handler, which keeps reading the connection.
    /// </summary>
    public class Server
    {
        private static string className = "Server";

        // Return codes of the listen-mode jobs
        public const int SUCCESS = 0;
        public const int FAIL = -1;
        public const int CONNECTION_CLOSED = -2;
        public const int SEND_FAIL = -3;

        // MON_OPTION values
        public const int RUN_EVERY_TIME_OPTION = 2;

        // MON_ACCESS values
        public const int RUN_REMOTE_ACCESS = 2;

        // Program that runs a monitor on a remote host: <shell> <program> <ip> <user> <password> <args>
        public const string SHELL_FOR_REMOTE = "nsi_rshell";

        // First-line message types
        public const string STR_START_TEST_RUN = "start_test_run";
        public const string STR_RUNNING_TEST_RUN = "running_test_run";
        public const string STR_END_TEST_RUN = "end_test_run";
        public const string STR_START_SESSION = "start_session";
        public const string STR_START_SESSION_FORCED = "start_session_forced";
        public const string STR_INIT_MONITOR = "init_monitor";
        public const string STR_CM_INIT_MONITOR = "cm_init_monitor";
        public const string STR_INIT_CHECK_MONITOR = "init_check_monitor";
        public const string STR_END_MONITOR = "end_monitor";
        public const string STR_CM_GET_FILE_REQ = "cm_get_file_req";
        public const string STR_CM_GET_CSV_REQ = "cm_get_csv_req";
        public const string STR_NET_DIAGNOSTIC_GET_FILE_REQ = "net_diagnostic_get_file_req";
        public const string STR_ND_DATA_MSG = "nd_data_msg";
        public const string STR_ND_CONTROL_MSG = "nd_control_msg";
        public const string STR_ND_DATA_MSG_AUTO_SENSOR = "nd_data_msg_auto_sensor";
        public const string STR_ND_DATA_MSG_LOG4J = "nd_data_msg_log4j";
        public const string STR_GARTARIX_STATS = "gartarix_stats";
        public const string JAVA_OBJ_REQ = "java_obj_req";
        public const string ND_BOOT_STRAP_OBJ_REQ = "nd_boot_strap_obj_req";

        // Product monitors that the window monitor executor runs (by program name)
        private static readonly string[] windowRunProducts = { TalvaRen.NginxMon, TalvaRen.CM_GENERIC_JMX_MONITOR, TalvaRen.PostgreSQLMonitor, TalvaRen.CM_GENERIC_DB_MONITOR, TalvaRen.CM_REDIS_STATS };

        private static readonly object sessionCountLock = new object();

        public string clientSocketName = "";

        private TcpClient tcpClient;
        private int seqNum;
        private TestRunMgr testRunMgr;
        private CmonConfig cmonConfig;
        private CmonUtils cmonUtils;
        private NetworkStream stream;
        private StreamReader reader;
        private Thread serverAgentThread;

        private readonly object recvLock = new object();
        private readonly object sendLock = new object();
        private StringBuilder recvLine = new StringBuilder();
        private bool connectionClosed = false;

        public Server(TcpClient tcpClient, int seqNum, TestRunMgr testRunMgr, CmonConfig cmonConfig)
        {
            this.tcpClient = tcpClient;
            this.seqNum = seqNum;
            this.testRunMgr = testRunMgr;
            this.cmonConfig = cmonConfig;
            this.cmonUtils = new CmonUtils(cmonConfig, className);
            try
            {
                clientSocketName = CmonUtils.getSocketIPPort(tcpClient);
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "Server", "Unable to get the socket address - " + e.Message);
            }
        }

        public void setServerAgentThread(Thread serverAgentThread)
        {
            this.serverAgentThread = serverAgentThread;
        }

        public void run()
        {
            string line = null;
            MonParameters monParameters = null;
            try
            {
                stream = tcpClient.GetStream();
                reader = new LineReader(stream);

                // The first line must come within the session timeout
                if (CydeVo.serverSessionTimeout > 0)
                {
                    tcpClient.ReceiveTimeout = CydeVo.serverSessionTimeout;
                }
                line = reader.ReadLine();
                tcpClient.ReceiveTimeout = 0;

                if (line == null)
                {
                    CmonLogger.errorLog(className, "run", "Connection closed before the first message. Socket = " + clientSocketName);
                    return;
                }
                line = line.Trim();
                CmonLogger.infoLog(className, "run", "Message received = " + line + ", Socket = " + clientSocketName);

                monParameters = new MonParameters(seqNum, tcpClient, this, cmonUtils, cmonConfig);
                monParameters.parseMonParams(line);
                string type = monParameters.getType();

                if (type.Equals(STR_START_TEST_RUN) || type.Equals(STR_RUNNING_TEST_RUN) || type.Equals(STR_END_TEST_RUN))
                {
                    new GartaRixControlMgr(this, monParameters, testRunMgr, cmonConfig, reader).startControlCommunication(line);
                }
                else if (type.Equals(STR_START_SESSION) || type.Equals(STR_START_SESSION_FORCED))
                {
                    runSession(monParameters);
                }
                else if (type.Equals(STR_INIT_CHECK_MONITOR))
                {
                    runCheckMonitor(monParameters);
                }
                else if (type.Equals(STR_INIT_MONITOR) || type.Equals(STR_CM_INIT_MONITOR))
                {
                    runMonitor(monParameters);
                }
                else
                {
                    CmonLogger.errorLog(className, "run", "No handler for message type '" + type + "'. Closing connection. Socket = " + clientSocketName);
                }
            }
            catch (ThreadAbortException)
            {
                CmonLogger.infoLog(className, "run", "Server thread stopped. Socket = " + clientSocketName);
            }
            catch (ObjectDisposedException)
            {
                // The connection was closed by stopServerThread()
            }
            catch (Exception e)
            {
                if (isTimeout(e))
                {
                    CmonLogger.errorLog(className, "run", "No message received within " + CydeVo.serverSessionTimeout + " ms. Closing connection. Socket = " + clientSocketName);
                }
                else
                {
                    CmonLogger.stackTraceLog(className, "run", "Exception in serving connection. Socket = " + clientSocketName + ", Message = " + line, e);
                }
            }
            finally
            {
                closeConnection();
            }
        }

        private void runSession(MonParameters monParameters)
        {
            bool isForced = monParameters.getType().Equals(STR_START_SESSION_FORCED);
            bool isStarted = false;
            lock (sessionCountLock)
            {
                if (isForced || CydeVo.serverSessionCount < CydeVo.maxServerSessionLimit)
                {
                    CydeVo.serverSessionCount++;
                    isStarted = true;
                }
            }

            if (!isStarted)
            {
                CmonLogger.errorLog(className, "runSession", "Maximum number of sessions (" + CydeVo.maxServerSessionLimit + ") already running. Session refused. Socket = " + clientSocketName);
                sendOutput("Error: Maximum number of sessions (" + CydeVo.maxServerSessionLimit + ") already running\n");
                return;
            }

            CmonLogger.infoLog(className, "runSession", "Starting session" + (isForced ? " (forced)" : "") + ". Running sessions = " + CydeVo.serverSessionCount + ", Socket = " + clientSocketName);
            try
            {
                new ServerSession(this, monParameters, cmonUtils, reader).startSession();
            }
            finally
            {
                lock (sessionCountLock)
                {
                    CydeVo.serverSessionCount--;
                }
                CmonLogger.infoLog(className, "runSession", "Session over. Running sessions = " + CydeVo.serverSessionCount + ", Socket = " + clientSocketName);
            }
        }

        private void runCheckMonitor(MonParameters monParameters)
        {
            string testRun = monParameters.getTestRun();
            testRunMgr.addMon(testRun, monParameters, clientSocketName);
            try
            {
                new CheckMonExecutor(monParameters, cmonUtils).run();
            }
            finally
            {
                testRunMgr.delMon(testRun, monParameters, clientSocketName);
            }
        }

        private void runMonitor(MonParameters monParameters)
        {
            string testRun = monParameters.getTestRun();
            long partitionID = monParameters.getMonPartitionID();
            testRunMgr.addMon(testRun, monParameters, clientSocketName);
            try
            {
                if (isWindowMonitor(monParameters))
                {
                    CmonLogger.infoLog(className, "runMonitor", "Monitor is run by the window monitor executor. Command = " + monParameters.getMonCmdWithArgs() + ", Socket = " + clientSocketName);
                    testRunMgr.getWindowPerfMonExecutor(testRun, partitionID, "Server", monParameters.getFrequency()).addWinMon(monParameters, tcpClient);

                    // The monitor writes to this connection; keep it until the test or the connection is over
                    while (cmonUtils.isTestOver(testRun, partitionID) != 1 && tcpRecv() != CONNECTION_CLOSED)
                    {
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    runProgramMonitor(monParameters);
                }
            }
            finally
            {
                testRunMgr.delMon(testRun, monParameters, clientSocketName);
            }
        }

        private bool isWindowMonitor(MonParameters monParameters)
        {
            string cmd = monParameters.getMonCmdWithArgs();
            if (cmd.IndexOf("GartaRixCScript") > -1 || cmd.IndexOf("java") > -1)
            {
                return true;
            }
            foreach (string product in windowRunProducts)
            {
                if (cmd.IndexOf(product, StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    return true;
                }
            }
            return false;
        }

        // Runs the monitor program and sends its output lines on the connection until the program ends,
        // the test is over or the connection is closed.
        private void runProgramMonitor(MonParameters monParameters)
        {
            string testRun = monParameters.getTestRun();
            long partitionID = monParameters.getMonPartitionID();
            string command = monParameters.getMonCmdWithArgs();
            Process process = null;
            ManualResetEvent outputOver = new ManualResetEvent(false);
            bool sendFailed = false;
            try
            {
                process = cmonUtils.startCommand(withEnvironment(command, monParameters.getEnvVar()), className);
                if (process == null)
                {
                    CmonLogger.errorLog(className, "runProgramMonitor", "Unable to start monitor program = " + command + ", Socket = " + clientSocketName);
                    return;
                }
                CmonLogger.infoLog(className, "runProgramMonitor", "Monitor program started = " + command + ", Socket = " + clientSocketName);

                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        outputOver.Set();
                    }
                    else if (!sendFailed && !sendOutput(e.Data + "\n"))
                    {
                        sendFailed = true;
                    }
                };
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null && CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "runProgramMonitor", "Monitor program error output = " + e.Data);
                    }
                };
                try
                {
                    process.StandardInput.Close();
                }
                catch (Exception)
                {
                    // stdin not redirected
                }
                process.BeginOutputReadLine();
                try
                {
                    process.BeginErrorReadLine();
                }
                catch (InvalidOperationException)
                {
                    // stderr not redirected
                }

                while (!outputOver.WaitOne(1000))
                {
                    if (sendFailed)
                    {
                        CmonLogger.errorLog(className, "runProgramMonitor", "Unable to send monitor data. Stopping monitor = " + command + ", Socket = " + clientSocketName);
                        break;
                    }
                    if (cmonUtils.isTestOver(testRun, partitionID) == 1)
                    {
                        CmonLogger.infoLog(className, "runProgramMonitor", "Test run " + testRun + " is over. Stopping monitor = " + command);
                        break;
                    }
                    if (tcpRecv() == CONNECTION_CLOSED)
                    {
                        CmonLogger.infoLog(className, "runProgramMonitor", "Connection closed or end_monitor received. Stopping monitor = " + command + ", Socket = " + clientSocketName);
                        break;
                    }
                }

                if (process.WaitForExit(100))
                {
                    CmonLogger.infoLog(className, "runProgramMonitor", "Monitor program ended. Exit value = " + process.ExitCode + ", Command = " + command);
                }
            }
            finally
            {
                CmonUtils.stopProcess(process);
            }
        }

        // MonParameters keeps every K=V of the message as an environment variable for the monitor program
        private static string withEnvironment(string command, string[] envVars)
        {
            if (envVars == null || envVars.Length == 0)
            {
                return command;
            }
            bool isWindows = Path.DirectorySeparatorChar == '\\';
            StringBuilder cmd = new StringBuilder();
            foreach (string envVar in envVars)
            {
                int index = envVar.IndexOf('=');
                if (index < 1)
                {
                    continue;
                }
                string name = envVar.Substring(0, index);
                string value = envVar.Substring(index + 1);
                bool isValidName = !char.IsDigit(name[0]);
                foreach (char c in name)
                {
                    isValidName = isValidName && (c == '_' || (c < 128 && char.IsLetterOrDigit(c)));
                }
                if (!isValidName)
                {
                    continue;
                }
                if (isWindows)
                {
                    cmd.Append("set \"").Append(name).Append('=').Append(value).Append("\" && ");
                }
                else
                {
                    cmd.Append(name).Append("='").Append(value.Replace("'", "'\\''")).Append("' ");
                }
            }
            if (cmd.Length == 0)
            {
                return command;
            }
            if (!isWindows)
            {
                cmd.Insert(0, "export ").Append("; ");
            }
            return cmd.Append(command).ToString();
        }

        private bool sendOutput(string message)
        {
            try
            {
                byte[] data = CmonUtils.ConvertStringToByteArray(message);
                lock (sendLock)
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "sendOutput", "Error in sending data. Socket = " + clientSocketName + ", Error = " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Non-blocking read of what the peer sent on a monitor connection. Heartbeats are read and dropped.
        /// Returns CONNECTION_CLOSED when the peer has closed the connection or sent end_monitor (and from then on),
        /// SUCCESS otherwise.
        /// </summary>
        public int tcpRecv()
        {
            lock (recvLock)
            {
                if (connectionClosed)
                {
                    return CONNECTION_CLOSED;
                }
                try
                {
                    Socket socket = tcpClient.Client;
                    if (socket == null || (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0))
                    {
                        CmonLogger.infoLog(className, "tcpRecv", "Connection closed by peer. Socket = " + clientSocketName);
                        connectionClosed = true;
                        return CONNECTION_CLOSED;
                    }

                    byte[] buffer = new byte[1024];
                    while (socket.Available > 0)
                    {
                        int numBytes = socket.Receive(buffer, 0, Math.Min(socket.Available, buffer.Length), SocketFlags.None);
                        if (numBytes <= 0)
                        {
                            connectionClosed = true;
                            return CONNECTION_CLOSED;
                        }
                        recvLine.Append(Encoding.UTF8.GetString(buffer, 0, numBytes));

                        int lineEnd;
                        while ((lineEnd = recvLine.ToString().IndexOf('\n')) > -1)
                        {
                            string line = recvLine.ToString(0, lineEnd).Trim();
                            recvLine.Remove(0, lineEnd + 1);
                            if (line.StartsWith(STR_END_MONITOR))
                            {
                                CmonLogger.infoLog(className, "tcpRecv", "end_monitor received. Socket = " + clientSocketName);
                                connectionClosed = true;
                                return CONNECTION_CLOSED;
                            }
                            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                CmonLogger.debugLog(className, "tcpRecv", "Heartbeat received = " + line + ", Socket = " + clientSocketName);
                            }
                        }
                    }
                    return SUCCESS;
                }
                catch (ObjectDisposedException)
                {
                    connectionClosed = true;
                    return CONNECTION_CLOSED;
                }
                catch (Exception e)
                {
                    CmonLogger.errorLog(className, "tcpRecv", "Error in reading from connection. Socket = " + clientSocketName + ", Error = " + e.Message);
                    connectionClosed = true;
                    return CONNECTION_CLOSED;
                }
            }
        }

        /// <summary>
        /// Closes the connection and stops the server thread, unless it is the calling thread.
        /// </summary>
        public void stopServerThread()
        {
            CmonLogger.infoLog(className, "stopServerThread", "Method called. Socket = " + clientSocketName);
            closeConnection();
            try
            {
                if (serverAgentThread != null && serverAgentThread != Thread.CurrentThread && serverAgentThread.IsAlive)
                {
                    serverAgentThread.Abort();
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "stopServerThread", "Error in stopping server thread - " + e.Message);
            }
        }

        private void closeConnection()
        {
            lock (recvLock)
            {
                connectionClosed = true;
            }
            try
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                tcpClient.Close();
            }
            catch (Exception)
            {
            }
        }

        private static bool isTimeout(Exception e)
        {
            SocketException se = (e as SocketException) ?? (e.InnerException as SocketException);
            return se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock);
        }

        /// <summary>
        /// A StreamReader that reads the connection one byte at a time and never past the end of a line, so that
        /// what follows a line (file bytes, end_monitor) stays on the connection for whoever reads it next.
        /// </summary>
        internal class LineReader : StreamReader
        {
            private Stream input;
            private Decoder decoder = new UTF8Encoding(false).GetDecoder();
            private byte[] oneByte = new byte[1];
            private char[] chars = new char[2];
            private int pendingChar = -1;
            private bool skipLineFeed = false;

            public LineReader(Stream input) : base(input, new UTF8Encoding(false), false, 128)
            {
                this.input = input;
            }

            private int readChar()
            {
                if (pendingChar != -1)
                {
                    int c = pendingChar;
                    pendingChar = -1;
                    return c;
                }
                while (true)
                {
                    int b = input.ReadByte();
                    if (b == -1)
                    {
                        return -1;
                    }
                    oneByte[0] = (byte)b;
                    int numChars = decoder.GetChars(oneByte, 0, 1, chars, 0);
                    if (numChars > 0)
                    {
                        if (numChars > 1)
                        {
                            pendingChar = chars[1];
                        }
                        if (skipLineFeed)
                        {
                            skipLineFeed = false;
                            if (chars[0] == '\n' && numChars == 1)
                            {
                                continue;
                            }
                        }
                        return chars[0];
                    }
                }
            }

            public override string ReadLine()
            {
                StringBuilder line = new StringBuilder();
                int c;
                while ((c = readChar()) != -1)
                {
                    if (c == '\n')
                    {
                        return line.ToString();
                    }
                    if (c == '\r')
                    {
                        skipLineFeed = true;
                        return line.ToString();
                    }
                    line.Append((char)c);
                }
                return line.Length > 0 ? line.ToString() : null;
            }

            public override int Read()
            {
                return readChar();
            }

            public override int Peek()
            {
                if (pendingChar == -1)
                {
                    pendingChar = readChar();
                }
                return pendingChar;
            }

            public override int Read(char[] buffer, int index, int count)
            {
                if (count <= 0)
                {
                    return 0;
                }
                int c = readChar();
                if (c == -1)
                {
                    return 0;
                }
                buffer[index] = (char)c;
                return 1;
            }

            public override string ReadToEnd()
            {
                StringBuilder text = new StringBuilder();
                int c;
                while ((c = readChar()) != -1)
                {
                    text.Append((char)c);
                }
                return text.ToString();
            }
        }
    }
}
