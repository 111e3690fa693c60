using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using CyreRa.common;
using CyreRa.monitor;
using System.Linq;

namespace CyreRa
{
    class CydeVo
    {
        private static string className = "CydeVo";
        private const int DEFAULT_PORT = 7891;
        public static int port = DEFAULT_PORT;
        public static string listenIP = null;
        public static int maxHBMisCount = 0;
        private int testRunKeepAliveTime = 5;

        private CmonConfig cmonConfig;
        private CmonUtils cmonUtils;

        public TestRunMgr testRunMgr;
        private Thread testRunMgrThread;
        private Thread ServerAgentMgrThread;

        public static bool isListenModeEnabled = false;

        public static int seqNum = 1;
        public static string strTmpDirPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "logs";

        public static string proxyHost = null;
        public static string hostName = "";
        public static int maxServerSessionLimit = 100;
        public static int serverSessionCount = 0;

        public static int monSocketTimeOut = 100;
        public static long startTimeStamp;

        private TcpListener cydeVoSSC;

        private string logDestinationMode = "logFile";
        private string logsRetentionPeriod = "3";
        private string cmonEnvFolderPath;

        public static int serverSessionTimeout = 60000;
        public static int maxServerSessionTimeout = 20;

        public CydeVo()
        {
            try
            {
                // Creating temp dir to store partition related files.
                if (!(Directory.Exists(strTmpDirPath)))
                {
                    // If the directory does not exist, create new directory.
                    Directory.CreateDirectory(strTmpDirPath);
                }

                // Creating cmd config object
                cmonConfig = new CmonConfig();

                // Setting Log File Path
                cmonConfig.addConfigParam("logFilePath", "logs");

                // Setting log dest fro log file
                cmonConfig.addConfigParam("logDestinationMode", logDestinationMode);

                // Setting debug
                cmonConfig.addConfigParam("debugFlag", "on");

                // setting days value for purging logs
                cmonConfig.addConfigParam("logsRetentionPeriod", logsRetentionPeriod);

                // Creating directory for cmon env file handling from outside
                cmonEnvFolderPath = cmonConfig.getCmonWorkPath() + "sys";

                if (!(Directory.Exists(cmonEnvFolderPath)))
                {
                    // If the directory does not exist, create new directory.
                    Directory.CreateDirectory(cmonEnvFolderPath);
                }
                new CscriptExeCopy(cmonConfig.getCmonWorkPath());

                cmonUtils = new CmonUtils(cmonConfig, className);

                CmonLogger.infoLog(className, "Main_Constructor", "CyreRa Agent initiating... PID = " + cmonUtils.getPID().ToString());
                CmonLogger.monitorLog(className, "Main_Constructor", -1, "CyreRa Agent initiating... PID = " + cmonUtils.getPID().ToString());

                startTimeStamp = CmonUtils.getCurrentMilliSeconds();
                //Creating Windows Class mapping for CVBS and WMI Query
                WindowClassMapping.setClassMapping();
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "Main_Constructor", "Exception occurs : " + e.Message);
            }
        }

        public void cmonEnvFileRoute()
        {
            ServerAgentHelper serverAgentHelper = null;

            FileStream file = null;
            StreamReader sr = null;
            char[] separator = new char[1] { '=' };
            string[] flds;

            try
            {
                serverAgentHelper = new ServerAgentHelper(cmonConfig, cmonUtils);

                if (!File.Exists(serverAgentHelper.getCmonEnvFilePath()))
                {
                    CmonLogger.errorLog(className, "cmonEnvFileRoute", "CyreRa Configuration File (" + serverAgentHelper.getCmonEnvFilePath() + ") is not available.");
                    return;
                }

                using (file = new FileStream(serverAgentHelper.getCmonEnvFilePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                using (sr = new StreamReader(file))
                {
                    string str = "";

                    while ((str = sr.ReadLine()) != null)
                    {
                        if (!str.StartsWith("#"))
                        {
                            // Its a valid line so split the values
                            flds = str.Split(separator);

                            if (flds.Length > 1)
                            {
                                for (int i = 0; i < flds.Length; i++)
                                {
                                    string fldvalue = flds[i].Trim();

                                    if (fldvalue.Equals("DEBUG_LEVEL"))
                                    {
                                        CmonLogger.debugLevel = int.Parse(flds[i + 1].Trim());
                                        CmonLogger.infoLog(className, "cmonEnvFileRoute", "Debug Level : " + CmonLogger.debugLevel);
                                    }
                                    if (fldvalue.Equals("PORT"))
                                    {
                                        try
                                        {
                                            port = int.Parse(flds[i + 1].Trim());
                                            if (port < 1 || port > 65535)
                                            {
                                                port = DEFAULT_PORT;
                                            }
                                            CmonLogger.infoLog(className, "cmonEnvFileRoute", "Port has been changed to = " + port.ToString());
                                        }
                                        catch (FormatException)
                                        {
                                            CmonLogger.errorLog(className, "cmonEnvFileRoute", "Invalid port format so taking default port = " + port.ToString());
                                        }
                                    }
                                    if (fldvalue.Equals("ENABLE_LISTEN"))
                                    {
                                        try
                                        {
                                            int mode = int.Parse(flds[i + 1].Trim());

                                            if (mode == 0)
                                            {
                                                isListenModeEnabled = false;
                                            }
                                            else if (mode == 1)
                                            {
                                                isListenModeEnabled = true;
                                            }

                                            CmonLogger.infoLog(className, "cmonEnvFileRoute", "ENABLE_LISTEN = " + isListenModeEnabled.ToString());
                                        }
                                        catch (FormatException)
                                        {
                                            CmonLogger.errorLog(className, "cmonEnvFileRoute", "Invalid format so taking default ENABLE_LISTEN = " + isListenModeEnabled.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CmonLogger.stackTraceLog(className, "cmonEnvFileRoute", "Exception - ", ex);
            }
        }

        private void StartServerAgentManager()
        {
            CmonLogger.infoLog(className, "startServerAgentManager", "Method called. Starting Server Agent Manager...");
            ServerAgentManager serverAgentMgr = new ServerAgentManager(cmonConfig, cmonUtils, testRunMgr);
            ServerAgentMgrThread = new Thread(new ThreadStart(serverAgentMgr.run));
            ServerAgentMgrThread.Name = "ServerAgentManager";
            ServerAgentMgrThread.Start();
        }

        private void StartTestRunMgr()
        {
            CmonLogger.infoLog(className, "startTestRunMgr", "Method called. Start Test Manager. Miss Count= " + maxHBMisCount.ToString());
            testRunMgr = new TestRunMgr(cmonConfig, testRunKeepAliveTime);
            testRunMgrThread = new Thread(new ThreadStart(testRunMgr.run));
            testRunMgrThread.Name = "TestRunMgr";
            testRunMgrThread.Start();
        }

        public void Listener()
        {
            try
            {
                CmonLogger.infoLog(className, "Listener", "Method called. Creating CyreRa Server Socket, Port = " + port.ToString() + ", Max MisCount in a row = " + maxHBMisCount.ToString());
                CmonLogger.monitorLog("NA", "NA", -1, "CyreRa Agent Start TimeStamp = " + startTimeStamp.ToString());

                StartTestRunMgr();
                StartServerAgentManager();

                if (isListenModeEnabled)
                {
                    int count = 5;
                    while (true)
                    {
                        try
                        {
                            if (CmonLogger.debugLevel >= CmonLogger.INFO)
                            {
                                CmonLogger.debugLog(className, "Listener", "CyreRa listening port = " + port.ToString());
                            }

                            if (listenIP != null)
                            {
                                if (CmonLogger.debugLevel >= CmonLogger.INFO)
                                {
                                    CmonLogger.debugLog(className, "Listener", "CyreRa listenIP = " + listenIP);
                                }

                                IPAddress ipaddress = IPAddress.Parse(listenIP);
                                cydeVoSSC = new TcpListener(ipaddress, port);
                            }
                            else
                            {
                                cydeVoSSC = new TcpListener(port);
                            }
                            //Action - Start listen
                            cydeVoSSC.Start();

                            if (CmonLogger.debugLevel >= CmonLogger.INFO)
                            {
                                CmonLogger.debugLog(className, "Listener", "Listen port has been opened on = " + port.ToString());
                            }
                            break; // need to brak from while-true loop
                        }
                        catch (Exception e)
                        {
                            CmonLogger.errorLog(className, "Listener", "Exception in opening TcpListener()");
                            CmonLogger.stackTraceLog(className, "Listener", "Exception", e);

                            StringBuilder sb = new StringBuilder();
                            GetAllServiceNamesByPort(port, sb);
                            if(sb.Length > 0)
                            {
                                CmonLogger.errorLog(className, "Listener", "Error: Failed to start CyreRa because port " + port + " is already in use by services: " + sb + ". Set another port in cmon.env(Eg: PORT = 7891) Or free the same and retry to start CyreRa");
                            }
                        }
                        try
                        {
                            if (count-- == 0)
                            {
                                CmonLogger.errorLog(className, "Listener", "No more tries left. Exiting ...");
                                StopCydeVo();
                            }

                            CmonLogger.errorLog(className, "Listener", "Trying again after 5 seconds");
                            Thread.Sleep(5000);
                        }
                        catch (Exception e) {
                            CmonLogger.stackTraceLog(className, "Listener", "Excepetion in stoping CyreRa Agent.", e);
                        }
                    }
                    CmonLogger.infoLog(className, "Listener", "CydeVo Agent has been started on = " + port.ToString());
                    while (true)
                    {
                        if (CmonLogger.debugLevel >= CmonLogger.INFO)
                        {
                            CmonLogger.debugLog(className, "Listener", "CyreRa is waiting for connection from NetStorm/Client");
                        }

                        //Action - Accept connection
                        TcpClient newGartaRixConnection = cydeVoSSC.AcceptTcpClient();

                        if (CmonLogger.debugLevel >= CmonLogger.INFO)
                        {
                            CmonLogger.debugLog(className, "Listener", "New connection received from NetStorm/Client address = " + CmonUtils.getSocketIPPort(newGartaRixConnection));
                        }
                        if (CmonLogger.debugLevel >= CmonLogger.INFO)
                        {
                            CmonLogger.debugLog(className, "Listener", "Starting Server thread for new connection");
                        }

                        Server cydeVoThread = new Server(newGartaRixConnection, seqNum, testRunMgr, cmonConfig);

                        Thread thread = new Thread(new ThreadStart(cydeVoThread.run));
                        thread.Name = "Client [" + newGartaRixConnection.Client.RemoteEndPoint + "]";
                        cydeVoThread.setServerAgentThread(thread);
                        thread.Start();

                        seqNum++;  // Just messaging purpose - should have no effect
                    }
                }
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "Listener", "Exception", ex);
                StopCydeVo();
            }
        }

        public void GetAllServiceNamesByPort(int portNumber, StringBuilder serviceNames)
        {
            try
            {
                string command = $"netstat -nao | findstr \":{portNumber}[^0-9]\" | findstr \"LISTENING\"";
                var result = RunCommand(command);

                string[] lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                bool isFirst = true;

                foreach (var line in lines)
                {
                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length >= 5 && int.TryParse(parts[parts.Length - 1], out int pid))
                    {
                        string serviceName = GetServiceNameByPID(pid);

                        if (!serviceName.Equals("No service found"))
                        {
                            if (!isFirst)
                            {
                                serviceNames.Append(", ");
                            }

                            isFirst = false;
                            serviceNames.Append(serviceName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "GetAllServiceNamesByPort", "Exception in getting service name  - ", ex);
            }
        }

        public string GetServiceNameByPID(int pid)
        {
            try
            {
                string command = $"tasklist /fi \"pid eq {pid}\"";
                var result = RunCommand(command);

                string[] lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines.Skip(3))
                {
                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length >= 3 && int.TryParse(parts[1], out int currentPid) && currentPid == pid)
                    {
                        return parts[0];
                    }
                }
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "GetServiceNameByPID", "Exception in getting service name by pid  - ", ex);
            }

            return "No service found";
        }

        public string RunCommand(string command)
        {
            var processInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = processInfo })
            {
                process.Start();

                using (var writer = process.StandardInput)
                {
                    if (writer.BaseStream.CanWrite)
                    {
                        writer.WriteLine(command);
                    }
                }

                using (var reader = process.StandardOutput)
                {
                    if (reader.BaseStream.CanRead)
                    {
                        return reader.ReadToEnd();
                    }
                }

                process.WaitForExit();
            }

            return null;
        }

        public virtual void StopCydeVo()
        {
            try
            {
                CmonLogger.infoLog(className, "stopCydeVo", "Going to stop CydeVo!");
                try { testRunMgrThread.Abort(); } catch (ThreadAbortException) { }
                try { ServerAgentMgrThread.Abort(); } catch (ThreadAbortException) { }
                Environment.Exit(-1);
            }
            catch (Exception)
            {
                CmonLogger.errorLog(className, "stopCydeVo", "Going to stop CydeVo!");
                Environment.Exit(-1);
            }
        }
    }
}
