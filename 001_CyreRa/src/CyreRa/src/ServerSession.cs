using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web;
using System.Net;
using CyreRa.common;
using CyreRa.mongodb;
using commonConnections.api;
using commonConnections.impl;

namespace CyreRa
{
	class ServerSession
	{
        private static String className = "ServerSession";
		private static bool isSecure = false;
		private CmonUtils cmonUtils;
		private String commandType = "";
		public MonParameters monParameters;
		private ServerSendNewFile sendNewFileObj;
		private Stream outTOClient;
		private StreamReader sReader;
		private Server server;
		private RunCommandExecutor executor;
		private TcpClient tcpClientSocket;
		private String clientSocket = "";
		private int currentTimeoutRetry= 0;
		private List<byte> preReadClientData = new List<byte>(10);
		private string[,] toEncodeDecode = { { ":", "%3A" }, { "\\", "%5C" } };
        private CheckMonExecutor checkMonExecuter;
        private String dumpFileWithPath;

		public ServerSession()
		{
			clientSocket = CmonUtils.getSocketIPPort(tcpClientSocket);
        }

        public ServerSession(Server server, MonParameters monParameters, CmonUtils cmonUtils, StreamReader sReader)
		{
			CmonLogger.debugLog(className, "ServerSession", "Method called For Inbound Mode");

			this.monParameters = monParameters;
			this.tcpClientSocket = monParameters.getClientSocket();
			this.outTOClient = tcpClientSocket.GetStream();
			this.cmonUtils = cmonUtils;
			this.sReader = sReader;
			this.server = server;
            try
            {
                if (CydeVo.serverSessionTimeout > 0)
                {
                    CmonLogger.infoLog(className, "ServerSession", "Server Session Timeout = " + CydeVo.serverSessionTimeout + " ms.");
                    tcpClientSocket.ReceiveTimeout = CydeVo.serverSessionTimeout;
                }
            }
            catch (SocketException ex)
            {
                CmonLogger.stackTraceLog(className, "ServerSession", "SocketException occurs = ", ex);
            }

			clientSocket = CmonUtils.getSocketIPPort(tcpClientSocket);
			settingIsSecure ();
            checkMonExecuter = new CheckMonExecutor(monParameters, cmonUtils);
        }

        public ServerSession(RunCommandExecutor executor, MonParameters monParameters, CmonUtils cmonUtils)
        {
			CmonLogger.debugLog(className, "ServerSession", "Method called For Outbound Mode");
            
            this.executor = executor;
			this.monParameters = monParameters;
			this.cmonUtils = cmonUtils;
            this.clientSocket = executor.getSocketAddress();
			settingIsSecure ();
            checkMonExecuter = new CheckMonExecutor(monParameters, cmonUtils, executor);
		}

		private void settingIsSecure(){
			//Set isSecure
			try{
				Type secureSetting = Type.GetType ("CyreRa.SecureCmonSetting");
				if (secureSetting != null && secureSetting.FullName != null && secureSetting.FullName.Equals ("CyreRa.SecureCmonSetting")) {
					isSecure = true;
					CmonLogger.infoLog (className, "settingIsSecure", "SecureCmonSetting is present so making it SECURE.");
				}
			}catch(Exception){
				isSecure = false;
			}
		}

        /// <summary>
        /// This method starts the socket session and process the request and send back a response.
        /// </summary>
        public void startSession()
        {
            if (CmonLogger.debugLevel >= CmonLogger.INFO)
                CmonLogger.debugLog(className, "startSession", "Method called");
            try
            {
                if (server != null)
                {
                    if (!checkMonExecuter.sendOutput("SESSION_STARTED\n"))
                    {
                        CmonLogger.errorLog(className, "startSession", "Error in sendOutput()");
                    }
                }
                else
                {
                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                        CmonLogger.debugLog(className, "startSession", "Sending message to NDC = " + NDCMessages.getRunCommandResponseMessage(executor.getServerHelper(), executor.getRequestId()));
                    if (!executor.sendOutput(NDCMessages.getRunCommandResponseMessage(executor.getServerHelper(), executor.getRequestId())))
                    {
                        CmonLogger.errorLog(className, "startSession", "Error in sendOutput()");
                    }
                }
                while (true)
                {
                    int processRet = processCmd();
                    if (processRet == Server.CONNECTION_CLOSED)
                    {
                        if (dumpFileWithPath != null)
                        {
                            delDumpFile(dumpFileWithPath);
                        }
                        CmonLogger.infoLog(className, "startSession", "Closing connection");
                        break;
                    }
                    else if (processRet == Server.SUCCESS)
                    {
                        continue;
                    }
                    else
                    {
                        if (dumpFileWithPath != null)
                        {
                            delDumpFile(dumpFileWithPath);
                        }
                        CmonLogger.errorLog(className, "startSession", "Error in processCmd()");
                        break;
                    }
                }

                if (server != null)
                {
                    checkMonExecuter.closeSession();
                }
                else
                {
                    executor.closeConnection();
                }
            }
            catch (Exception e)
            {
                if (server != null)
                {
                    checkMonExecuter.closeSession();
                }
                else
                {
                    executor.closeConnection();
                }
                CmonLogger.stackTraceLog(className, "startSession", "Exception - ", e);

            }
        }

        /// <summary>
        /// This method will get system output by executing the command.
        /// </summary>
        /// <param name="command">command to excute</param>
        /// <returns>string containing System out put by executing 'command'</returns>
        private String getCommandLine(String command)
        {
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.infoLog(className, "getCommandLine", "Method Called. Command - " + command);
                }
                Process process = cmonUtils.startCommand(command, "ServerSession:runCmd");
                if (process != null)
                {
                    StreamReader dataIn = process.StandardOutput;
                    process.StandardInput.Close();
                    String strDataLine = "";
                    while ((strDataLine = dataIn.ReadLine()) != null)
                    {
                        if (!strDataLine.Equals(""))
                        {
                            return strDataLine;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getCommandLine", "Error in getting command line - " + e);
                return null;
            }
        }

        private String dumpForNonJavaProcess(String pid, String type, String userFilePath)
        {
            try
            {
                CmonLogger.infoLog(className, "dumpForNonJavaProcess", "Method Called. PID - " + pid);
                String command = null;
                if (type.Equals(TalvaRen.HEAP, StringComparison.CurrentCultureIgnoreCase))
                {
                    command = "procdump -mp " + pid + " -accepteula \"" + userFilePath + "\"";
                }
                else if (type.Equals(TalvaRen.THREAD, StringComparison.CurrentCultureIgnoreCase))
                {
                    command = "procdump -ma " + pid + " -accepteula";
                }
                if (command == null)
                {
                    return null;
                }
                String strDataLine = "";
                String fileName = null;
                using (Process process = cmonUtils.startCommand(command, "getDumpFile"))
                {
                    StreamReader dataIn = process.StandardOutput;
                    try
                    {
                        while ((strDataLine = dataIn.ReadLine()) != null)
                        {
                            if (!strDataLine.Equals("") && strDataLine.IndexOf(".dmp") > -1)
                            {
                                int fileStart = strDataLine.LastIndexOf("\\") + 1;
                                int fileEnd = strDataLine.IndexOf(".dmp") + 4;
                                fileName = strDataLine.Substring(fileStart, fileEnd - fileStart);
                                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    CmonLogger.debugLog(className, "getDumpFile", "Dump fileName : " + fileName);
                            }
                            else if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                CmonLogger.errorLog(className, "getDumpFile", "Process output might be blank or dump file not created!");
                            }
                        }
                        return fileName;
                    }
                    catch (Exception e)
                    {
                        CmonLogger.errorLog(className, "getDumpFile", "Error in reading the Dump file Name - " + e.Message);
                        return null;
                    }
                    finally
                    {
                        try
                        {
                            dataIn.Close();
                            process.Close();
                            process.Dispose();
                            process.Kill();
                        }
                        catch (InvalidOperationException e)
                        {
                            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                CmonLogger.errorLog(className, "getDumpFile", "Process Killed. " + e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getDumpFile", "Error in creating dump file for non java process - " + e);
                return null;
            }
        }

        /// <summary>
        /// Method to get pid from user command arguments
        /// </summary>
        /// <param name="commandArgs"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        private String getPidFromArgs(String commandArgs, String option)
        {
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    CmonLogger.debugLog(className, "getPidFromArgs", "commandArgs - " + commandArgs);
                if (commandArgs.IndexOf("Program Files (x86)") > -1)
                {
                    commandArgs = commandArgs.Replace("Program Files (x86)", "PROGRA~2");
                }
                else if (commandArgs.IndexOf("Program Files") > -1)
                {
                    commandArgs = commandArgs.Replace("Program Files", "PROGRA~1");
                }
                String[] argsArray = commandArgs.Split(' ');
                String pid = "";
                for (int i = 0; i < argsArray.Length; i++)
                {
                    if (argsArray[i].Equals(option))
                    {
                        pid = argsArray[i + 1];
                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            CmonLogger.infoLog(className, "getCommand", "pid = " + pid);
                        }
                        break;
                    }
                }
                return pid;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getPidFromArgs", "Error in getting pid from [ " + commandArgs + " ] - " + e);
                return null;
            }
        }

        /// <summary>
        /// Method to output of wmic command to get the process CommandLine for specified pid
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private String getCommandOutput(String pid)
        {
            String command = null;
            try
            {
                if (!pid.Equals(""))
                {
                    command = "wmic process where (ProcessId = '" + pid + "')  get CommandLine /format:list";
                }
                else
                {
                    return null;
                }
                return getCommandLine(command);
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getCommandOutput", "Error in getting output from command [" + command + "]  - " + e);
                return null;
            }
        }

        private Boolean getThreadDump(String commandArgs)
        {
            try
            {
                String file = null;
                String command = null;
                String pid = getPidFromArgs(commandArgs, "-p");

                if (pid == null || pid.Equals("") || !Regex.IsMatch(pid, "^[0-9]+$"))
                {
                    CmonLogger.errorLog(className, "getThreadDump", "Error in getting PID from user arguments - " + commandArgs);
                    checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                    return false;
                }

                //if cmd line contains java string then its java process otherwise a generic process
                String cmdLine = getCommandOutput(pid);
                if (cmdLine != null && cmdLine.IndexOf("java") > -1)
                {
                    command = "jstack -l "+pid+" >>"+pid+".dmp";
                    Process proc = cmonUtils.startCommand(command, "ServerSession:getThreadDump");
					long timeElapsed = CmonUtils.getCurrentMilliSeconds();
                    proc.WaitForExit();
					CmonLogger.infoLog (className, "getThreadDump", "Time  taken to exit the process - " + (CmonUtils.getCurrentMilliSeconds() - timeElapsed));
					int exitValue = cmonUtils.getCmdExitValue (proc, command);
					CmonLogger.infoLog (className, "getThreadDump", "Exit value for process - " + exitValue);
                    //In case jstack command not worked. Use generic dump utility procdump.
                    if(proc == null || exitValue != 0)
                    {
                        file = dumpForNonJavaProcess(pid, TalvaRen.THREAD, null);
                    } else {
                        file = pid+".dmp";
                    }
                }
                else
                { //Use generic process procdump command.
                    file = dumpForNonJavaProcess(pid, TalvaRen.THREAD, null);
                }

                if (file != null)
                {
                    int filePath = 0;
                    try
                    {
                        filePath = Convert.ToInt32(getPidFromArgs(commandArgs, "-X"));
                    }
                    catch (Exception)
                    {
                        CmonLogger.errorLog(className, "getThreadDump", "Unable to fetch -X value from args - " + commandArgs);
                    }
					file = CmonUtils.getCurrentMsiPath() + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + file;

                    //Sending file name to NetOps so that file can be uploaded as no output or return code will return from 'cman dump channel_name' call.
                    if (filePath == 1)
                    {
                        bool ret = checkMonExecuter.sendOutput("File Created|" + file + "\n");
                        if (!ret)
                        {
                            checkMonExecuter.sendOutput("Error in sending msg - File Created|" + file + "\n");
                            checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                        }
                    }
                    else
                    {
                        //Downloading dump file from Agent that taken in above steps
                        int ftpRet = downloadFile(file, false);
                        if (ftpRet == Server.FAIL)
                        {
                            checkMonExecuter.sendOutput("Error in downloading thread dump.\n");
                            checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                            delDumpFile(file);
                            return false;
                        }
                        else if (ftpRet == Server.CONNECTION_CLOSED)
                        {
                            checkMonExecuter.sendOutput("Connection closed Error in downloading thread dump.\n");
                            checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                            delDumpFile(file);
                            return false;
                        }

                        //Deleting the dump file when file transfer completed.
                        delDumpFile(file);
                    }
                }
                else
                {
                    checkMonExecuter.sendOutput("Error in getting thread dump - process doesn't exits.\n");
                    checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                    return false;
                }

                return true;

            }
            catch (Exception e)
            {
                checkMonExecuter.sendOutput("Error in getting thread dump.\n");
                checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                CmonLogger.errorLog(className, "getThreadDump", "Error in creating dump File - " + e);
                return false;
            }
        }
        /// <summary>
        /// Method to get heap dump
        /// </summary>
        /// <param name="commandArgs"></param>
        /// <returns></returns>
        private Boolean getHeapDump(String commandArgs)
        {
            try
            {
                String createdDumpFilePath = null;
                String command = null;
                String pid = getPidFromArgs(commandArgs, "-p");
                String userFilePath = getPidFromArgs(commandArgs, "-l");
                userFilePath = HttpUtility.UrlDecode(userFilePath);
                CmonLogger.debugLog(className, "getHeapDump", "User File Path = " + userFilePath);
                if (userFilePath.IndexOf("Program Files (x86)") > -1)
                {
                    userFilePath = userFilePath.Replace("Program Files (x86)", "PROGRA~2");
                }
                else if (userFilePath.IndexOf("Program Files") > -1)
                {
                    userFilePath = userFilePath.Replace("Program Files", "PROGRA~1");
                }
                if (File.Exists(userFilePath))
                {
                    CmonLogger.debugLog(className, "getHeapDump", "File = " + userFilePath + " already exists. Going to delete the file");
                    File.Delete(userFilePath);
                }
                String dumpFilePath = userFilePath;
                if (Path.HasExtension(userFilePath))
                    dumpFilePath = userFilePath.Substring(0, userFilePath.LastIndexOf("."));
                if (pid == null || pid.Equals("") || !Regex.IsMatch(pid, "^[0-9]+$") || userFilePath.Contains("\""))
                {
                    return false;
                }

                //if cmd line contains java string then its java process otherwise a generic process
                String cmdLine = getCommandOutput(pid);
                if (cmdLine != null && cmdLine.IndexOf("java") > -1)
                {
                    command = "jmap -dump:file=\"" + userFilePath + "\" " + pid;
                    Process proc = cmonUtils.startCommand(command, "ServerSession:getHeapDump");
					long timeElapsed = CmonUtils.getCurrentMilliSeconds();
                    proc.WaitForExit();
					CmonLogger.infoLog (className, "getHeapDump", "Time  taken to exit the process - " + (CmonUtils.getCurrentMilliSeconds() - timeElapsed));
					int exitValue = cmonUtils.getCmdExitValue (proc, command);
					CmonLogger.infoLog (className, "getHeapDump", "Exit value for process - " + exitValue);
                    //In case jmap command not worked. Use generic dump utility procdump.
                    if (proc == null || exitValue != 0)
                    {
                        createdDumpFilePath = dumpForNonJavaProcess(pid, TalvaRen.HEAP, dumpFilePath);
                    }
                    else
                    {
                        createdDumpFilePath = userFilePath;
                    }
                }
                else
                { //Use generic process procdump command.
                    createdDumpFilePath = dumpForNonJavaProcess(pid, TalvaRen.HEAP, dumpFilePath);
                }
                if (createdDumpFilePath != null)
                {
                    //rename file if it is sent dump command in form -l dumpfilename.
                    if (createdDumpFilePath.IndexOf(".dmp") > -1)
                    {
                        String fileExt = Path.GetExtension(userFilePath);
                        dumpFilePath = dumpFilePath + ".dmp";
                        FileInfo sourceFile = new FileInfo(dumpFilePath);
                        File.Move(dumpFilePath, userFilePath);
                    }
                    checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY);
                    return true;
                }
                else
                {
                    checkMonExecuter.sendOutput("Error in getting heap dump - process don't exists.\n");
                    checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                    return false;
                }
            }
            catch (Exception e)
            {
                checkMonExecuter.sendOutput("Error in getting heap dump.\n");
                checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                CmonLogger.errorLog(className, "getHeapDump", "Error in taking heap dump - " + e);
                return false;
            }
        }

        /// <summary>
        /// Reads the response form server connection
        /// </summary>
        /// <returns></returns>
        private String readResponse()
        {
            if (server != null)
            {
                CmonLogger.debugLog(className, "readResponse", "Method called. Connection Mode = Inbound");
                return sReader.ReadLine();
            }
            else
            {
                CmonLogger.debugLog(className, "readResponse", "Method called. Connection Mode = OutBound");
                try
                {
                    return getPreReadRequest(executor.getConnection().readResponseLine());
                }
                catch(ConnectionException e)
                {
                    if (e.getError().Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT))
                    {
                        throw new ConnectionException(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, "Exception", e);
                    }
                    else
                    {
                        throw new ConnectionException(ConnectionError.ConnectionErrorEnum.IO_ERROR_IN_READING, "Exception", e);
                    }
                }
            }
        }

        private String getPreReadRequest(String dataLine)
        {
            if (preReadClientData.Count > 0)
            {
                byte[] preReadData = new byte[preReadClientData.Count];
                for (int i = 0; i < preReadClientData.Count; i++)
                {
                    preReadData[i] = preReadClientData[i];
                }
                String preReadRequestLine = CmonUtils.ConvertByteArrayToString(preReadData);
                CmonLogger.debugLog(className, "readResponse", "Preq Request Line read from to check connection alive is = " + preReadRequestLine + ", Request Line = " + dataLine);
                if (dataLine == null)
                {
                    dataLine = preReadRequestLine.Trim();
                }
                else
                {
                    dataLine = preReadRequestLine + dataLine.Trim();
                }
                preReadClientData.Clear();
            }
            return dataLine;
        }

		private int processCmd()
		{
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
				CmonLogger.debugLog(className, "processCmd", "Method called. and secure cmon flag is " + isSecure);
			}

            try
			{
				String dataLine = null;
				//Read the command request from NSU
				//Block statement
				if ((dataLine = readResponse()) != null)
				{
					currentTimeoutRetry = 0;
					CmonLogger.debugLog(className, "processCmd", "Start Session data line : " + dataLine);

					//As soon as we get agent upgrade request it is probally jump to new code so restart here first
					if (dataLine.IndexOf("FTPFile:../bin/nsu_cmon_upgrade") > -1)
					{
						CmonLogger.infoLog (className, "processCmd", "Agent got request for Restart CyreRa.");
						GartaRixCmd.getCommand (null, "restart");
						Thread.Sleep(1000);
					}

					if (dataLine.StartsWith(TalvaRen.RUN_CMD) || dataLine.StartsWith(TalvaRen.GET_CMON_INFO) || 
					    dataLine.StartsWith(TalvaRen.GetNewFilesStart) || dataLine.StartsWith(TalvaRen.GetNewFiles) ||
                        dataLine.StartsWith(TalvaRen.GetFileSize) || dataLine.StartsWith(TalvaRen.FTPFile) ||
					    dataLine.StartsWith(TalvaRen.CLOSE_SESSION) || dataLine.StartsWith(TalvaRen.DownloadFile) ||
					    dataLine.StartsWith(TalvaRen.UploadFile) || dataLine.StartsWith(TalvaRen.CHECK_PORT) ||
					    dataLine.StartsWith(TalvaRen.RUN_CMD_EX) || dataLine.StartsWith(TalvaRen.RUN_BATCH_JOB) ||
                        dataLine.StartsWith (TalvaRen.DUMP_FILE)  ||
                        dataLine.StartsWith (TalvaRen.MSSQL) || dataLine.StartsWith (TalvaRen.DB) ||
                        dataLine.StartsWith (TalvaRen.MONGODB))
					{
						String[] strFieldData = CmonUtils.strToArrayData(dataLine, ":");
						commandType = strFieldData[0];
						CmonLogger.debugLog(className, "processCmd", "commandType = " + commandType + ", Length = " + strFieldData.Length);

						//In case of -l switch for java heap dump, no admin user. Server encode the path include host name.
						for (int i = 1; i < strFieldData.Length; i++)
						{
							if(strFieldData[i].IndexOf(TalvaRen.NSI_GET_JAVA_HEAP_DUMP) > -1  || commandType.Equals(TalvaRen.MSSQL, StringComparison.CurrentCultureIgnoreCase) || commandType.Equals(TalvaRen.DB, StringComparison.CurrentCultureIgnoreCase) || commandType.Equals(TalvaRen.MONGODB, StringComparison.CurrentCultureIgnoreCase))
							{
								break;
							}
							strFieldData[i] = HttpUtility.UrlDecode (strFieldData[i]);
						}
                        
						if (commandType.Equals(TalvaRen.RUN_CMD))
						{
							String commandName = strFieldData[1];
							String commandArgs;

						    if (strFieldData.Length > 2)
						    {
						        commandArgs = strFieldData[2];
						    }
						    else
						    {
						        commandArgs = "";
						    }

							CmonLogger.debugLog(className, "processCmd", "commandName = " + commandName + ", isSecure = " + isSecure);

							//Control RUN_CMD on the basis of Cmon Secured or not
							if (isSecure) {
								CmonLogger.debugLog (className, "processCmd", "Secured cmon Flag is : " + isSecure + " command Name is = " + commandName + " , CommandArgs = " + commandArgs);

								if (isCmonRunCmd (commandName, commandArgs)) {
									commandArgs = GartaRixCmd.getCommand (commandName, commandArgs);
                                    commandName = "";
                                    if (checkMonExecuter.runCmd (commandName, commandArgs, true) != Server.SUCCESS) {
										return Server.FAIL;
									}
								} else {
									CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
									checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
									checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								}
							} else {
								if(commandName.IndexOf (TalvaRen.NSI_GET_JAVA_INSTANCES) > -1) {
									commandName = "cscript /nologo nsi_get_java_instances.vbs";
								} else if (commandName.IndexOf (TalvaRen.NSI_GET_JAVA_THREAD_DUMP) > -1) {
									if (getThreadDump(commandArgs)) {
										if(!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
										{
											return Server.FAIL;
										}
										return Server.SUCCESS;
									} else {
										checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
										return Server.FAIL;
									}
								} else if (commandName.IndexOf (TalvaRen.NSI_GET_JAVA_HEAP_DUMP) > -1) {
									if (getHeapDump(commandArgs)) {
										return Server.SUCCESS;
									}else {
										checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
										return Server.FAIL;
									}
								} else 
								if(isCmonRunCmd (commandName, commandArgs))
								{
									commandArgs = GartaRixCmd.getCommand (commandName, commandArgs);
									CmonLogger.debugLog (className, "processCmd", "Not secure commandName = " + commandName);
									commandName = "";
								}

								if (checkMonExecuter.runCmd (commandName, commandArgs, true) != Server.SUCCESS) {
									return Server.FAIL;
								}
							}
						}
						else if (commandType.Equals(TalvaRen.RUN_CMD_EX))
						{
							CmonLogger.debugLog(className, "processCmd", "Got RUN_CMD_EX");
							if (isSecure) {
								CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								return Server.FAIL;
							}
							return getRunCmdEx(strFieldData, dataLine);
						}
                        else if (commandType.Equals(TalvaRen.DUMP_FILE))
						{
                            CmonLogger.infoLog(className, "processCmd", "Got DUMP_FILE request");
                            int retResult = getDumpFile(strFieldData[1]);
                            if (retResult == Server.FAIL)
                            {
                                if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR))
                                {
                                    return Server.FAIL;
                                }
                            }
                            return retResult;
						}
						else if (commandType.Equals(TalvaRen.GET_CMON_INFO, StringComparison.OrdinalIgnoreCase))
						{
							String cmonHomePath = CmonUtils.getCurrentMsiPath();

							String getCmonInfoRet = "CMON_HOME=" + cmonHomePath + "\nOS_TYPE=Windows\nAGENT_TYPE=DotNet\nPID=" + cmonUtils.getPID();
							if (!checkMonExecuter.sendOutput(getCmonInfoRet + "\n"))
							{
                                return Server.FAIL;
							}
							if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
							{
                                return Server.FAIL;
							}
						}
						else if (commandType.Equals(TalvaRen.GetNewFiles, StringComparison.CurrentCultureIgnoreCase))
                        {
							if(!isSecure){
								if (sendNewFileObj != null) {
	                           		if (sendNewFileObj.getNewFiles () != Server.SUCCESS) {
										return Server.FAIL;
									}
	                       		} else {
	                            	if (!checkMonExecuter.sendOutput("GetNewFileResp:-1;Start Message did not come.\n")) {
	                                	CmonLogger.infoLog (className, "processCmd", "Error in sendOutput()");
										return Server.SEND_FAIL;
									}
								}
							}else{
								CmonLogger.infoLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								return Server.FAIL;
							}
						}
						else if (commandType.Equals(TalvaRen.GetNewFilesStart))
						{
							String pattern = null;
							String options = null;
							StringBuilder errMsg = new StringBuilder();
							if (CmonLogger.debugLevel >= 1)
							{
								CmonLogger.debugLog(className, "processCmd", "strFieldData[1] - " + strFieldData[1]);								
							}
							String filePath = cmonUtils.decodeArgument("Pattern", strFieldData[1], true, errMsg);

							if (CmonLogger.debugLevel >= 1)
							{
								CmonLogger.debugLog(className, "processCmd", "filePath - " + filePath);								
							}
							if (CmonLogger.debugLevel >= 1 && strFieldData.Length > 2)
							{
								CmonLogger.debugLog(className, "processCmd", "strFieldData[2] - " + strFieldData[2]);
							}
							if (strFieldData.Length > 2)
							{
								pattern = cmonUtils.decodeArgument("Pattern", strFieldData[2], true, errMsg);
							}
							if (CmonLogger.debugLevel >= 1)
							{
								CmonLogger.debugLog(className, "processCmd", "pattern - " + pattern);
								CmonLogger.debugLog(className, "processCmd", "options - " + (strFieldData.Length > 3 ? strFieldData[3] : null));
							}
							if (strFieldData.Length > 3)
							{
								options = strFieldData[3];
							}
							
                            if (server != null)
                            {
                                sendNewFileObj = new ServerSendNewFile(server, checkMonExecuter, cmonUtils);
                            }
                            else
                            {
                                sendNewFileObj = new ServerSendNewFile(executor, checkMonExecuter, cmonUtils);
                            }
							if(!isSecure){
								if (sendNewFileObj.genNewFilesStart(filePath, pattern, options) != Server.SUCCESS) {
									return Server.FAIL;
								}
							}else{
								CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								return Server.FAIL;
							}
						}
						else if (commandType.Equals("CHECK_PORT"))
						{
							String ipAddr = strFieldData[1];
							int port;
							int timeout = 10000;  //10 Secs default

							CmonLogger.infoLog(className, "processCmd", "Parsed IPAddress : " + ipAddr);
							try
							{
								port = Convert.ToInt32(strFieldData[2]);
								CmonLogger.infoLog(className, "processCmd", "Parsed Port : " + port);
                                if (port <= 0 || port > 65535)
                                {
                                    CmonLogger.errorLog(className, "processCmd", "port should be in the range of (0 <  port  <= 65535 )");
                                    if (!checkMonExecuter.sendOutput(TalvaRen.OUTOFRANGE_PORT))
                                    {
                                        return Server.FAIL;
                                    }
                                   
                                }
								//Setting Timeout
								if (strFieldData.Length > 3)
								{
									//parsing timeout param
									try
									{
										int timeOutSecs = Convert.ToInt32 (strFieldData[3]);
										if(timeOutSecs == 0 || timeOutSecs > 1000) 
										{ 
											CmonLogger.errorLog(className, "processCmd", "Incorrent Timeout("+strFieldData[3]+"), It should be in seconds. So default timeout = 10 secs");
										} else {
											timeout = timeOutSecs * 1000;
										}
									}catch(Exception)
									{
										CmonLogger.errorLog(className, "processCmd", "Incorrent Timeout("+strFieldData[3]+"), So default timeout = 10 secs");
										timeout = 10000;
									}
								}
								CmonLogger.debugLog(className, "processCmd", "Parsed cmd argumnet port is = " + port);
							}
							catch (Exception e)
							{
								CmonLogger.stackTraceLog(className, "processCmd", "Exception in parsing Port Number ", e);
								return Server.FAIL;
							}

							if(!isSecure){
								if (checkConnectivity(ipAddr, port, timeout) != Server.SUCCESS)
								{
									return Server.FAIL;
								}
							}else{
								CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								return Server.FAIL;
							}
						}
						else if (commandType.Equals(TalvaRen.GetFileSize))
						{
							String fileName = strFieldData[1];
							if(!isSecure){
								if (getFileSize(fileName) != Server.SUCCESS)
								{
									return Server.FAIL;
								}
							}else{
								CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
								return Server.FAIL;
							}
						}
                        else if (commandType.Equals(TalvaRen.DownloadFile))
						{
							String fileName = strFieldData[1];
							if(!isSecure){
								if (downloadFile(fileName, true) != Server.SUCCESS)
								{
									return Server.FAIL;
								}
							}else{
								CmonLogger.debugLog (className, "processCmd", TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
								checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
							}

                            if (dumpFileWithPath != null)
                            {
                                if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                                {
                                    return Server.FAIL;
                                }
                                return Server.SUCCESS;
                            }
						}
						else if (commandType.Equals(TalvaRen.CLOSE_SESSION))
						{
							CmonLogger.debugLog(className, "processCmd", "Got CLOSE_SESSION");
                            return Server.CONNECTION_CLOSED;
						}
						else if (commandType.Equals("FTPFile") || commandType.Equals("UploadFile"))
						{
							CmonLogger.infoLog(className, "processCmd", "strFieldData[1] = " + strFieldData[1] + ", strFieldData[2] = " + strFieldData[2]);
							String fileName = strFieldData[1];
							long fileSize = Int64.Parse(strFieldData[2].Replace (";", ""));

							if(isSecure){
								CmonLogger.debugLog (className, "processCmd", "FTPFile - cmon secured flag is : " + isSecure);
								Regex regex = new Regex ("(.*)cmon(.*)tar(.*)");
								Boolean isFilePath = regex.IsMatch (fileName);
								//FTPFile:../bin/nsu_cmon_upgrade.zip; ora allow us.
								Boolean isUpgradeFile = Path.GetFileName (fileName).Contains ("nsu_cmon_upgrade") && Path.GetFullPath (fileName).StartsWith (Path.GetFullPath (CmonUtils.getCurrentMsiPath ()) + Path.DirectorySeparatorChar);
								if (isUpgradeFile ||  (isFilePath && fileName.Contains ("secure"))) {
									if (ftpFile(fileName, fileSize) != Server.SUCCESS)
									{
										return Server.FAIL;
									}
								} else {
									if (isFilePath) {
										CmonLogger.debugLog (className, "FTPFile - processCmd", TalvaRen.UPGRADE_PRIVILAGES);
										checkMonExecuter.sendOutput (TalvaRen.UPGRADE_PRIVILAGES);
									} else {
										CmonLogger.debugLog (className, "FTPFile - processCmd", TalvaRen.ACESS_PRIVILAGES);
										checkMonExecuter.sendOutput(TalvaRen.ACESS_PRIVILAGES);
									}
									checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                                    return Server.FAIL;
								}
							}else{
								if (ftpFile(fileName, fileSize) != Server.SUCCESS)
								{
									return Server.FAIL;
								}
							}
						}
                        else if (commandType.Equals(TalvaRen.MSSQL))
                        {
                            CmonLogger.infoLog(className, "processCmd", "Got MSSQL Monitor request.");
                            try
                            {
                                MSSqlDB mssqlObj = new MSSqlDB(monParameters, cmonUtils);
                                String mssqlRet = mssqlObj.getDataOnce(strFieldData[1]);
                                mssqlObj.closeResource();
                                if (mssqlRet.Equals(TalvaRen.CMD_EXECUTION_ERROR))
                                {
                                    if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR))
                                    {
                                        CmonLogger.errorLog(className, "procssCmd", "Error in executing MSSQL Monitor.");
                                        return Server.FAIL;
                                    }
                                    return Server.FAIL;
                                } 
                                else if (!checkMonExecuter.sendOutput(mssqlRet))
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Error in sending the output of MSSQL Monitor.");
                                    checkMonExecuter.sendOutput(TalvaRen.CMD_SECURE_EXECUTION_ERROR);
                                    return Server.FAIL;
                                }
                                if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                                {
                                    return Server.FAIL;
                                }
                                return Server.SUCCESS;
                            }
                            catch (Exception e)
                            {
                                CmonLogger.errorLog(className, "processCmd", "Error in executing MSSQL monitor request - " + e.ToString());
                                return Server.FAIL;
                            }
                            finally
                            {
                                String trPartitionKey = "000_7777";
                                log4net.ILog trPartitionLogger = null;
                                try
                                {
                                    bool removeStatus = CmonLogger.TRPartitionLoggerMap.TryRemove(trPartitionKey, out trPartitionLogger);
                                    CmonLogger.infoLog(className, "processCmd", "Test Run (" + trPartitionKey + ") removed status - " + removeStatus);
                                }
                                catch (Exception e)
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Test Run (" + trPartitionKey + ") not removed from TRPartitionLoggerMap. Exception - " + e);
                                }
                                trPartitionLogger = null;
                            }
                        }
                        else if (commandType.Equals (TalvaRen.DB))
                        {
                            CmonLogger.infoLog(className, "processCmd", "Got db Monitor request.");
                            try
                            {
                                String arguments = "";
                                if (strFieldData.Length > 2)
                                {
                                    arguments = strFieldData[2];
                                } else
                                {
						            arguments = strFieldData[1];
                                }
                                DBMonitors dbObj = new DBMonitors(monParameters, cmonUtils);
                                String dbRet = dbObj.getDataOnce(arguments);
                                if (dbRet.Equals(TalvaRen.CMD_EXECUTION_ERROR))
                                {
                                    if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR))
                                    {
                                        CmonLogger.errorLog(className, "procssCmd", "Error in executing db Monitor.");
                                        return Server.FAIL;
                                    }
                                    return Server.FAIL;
                                } 
                                else if (!checkMonExecuter.sendOutput(dbRet))
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Error in sending the output of db Monitor.");
                                    checkMonExecuter.sendOutput(TalvaRen.CMD_SECURE_EXECUTION_ERROR);
                                    return Server.FAIL;
                                }
				                if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                                {
                                    return Server.FAIL;
                                }
                                return Server.SUCCESS;
                            }
                            catch (Exception e)
                            {
                                CmonLogger.errorLog(className, "processCmd", "Error in executing db monitor request - " + e.ToString());
                                return Server.FAIL;
                            }
                            finally
                            {
                                String trPartitionKey = "000_7777";
                                log4net.ILog trPartitionLogger = null;
                                try
                                {
                                    bool removeStatus = CmonLogger.TRPartitionLoggerMap.TryRemove(trPartitionKey, out trPartitionLogger);
                                    CmonLogger.infoLog(className, "processCmd", "Test Run (" + trPartitionKey + ") removed status - " + removeStatus);
                                }
                                catch (Exception e)
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Test Run (" + trPartitionKey + ") not removed from TRPartitionLoggerMap. Exception - " + e);
                                }
                                trPartitionLogger = null;
                            }
                        }
                        else if (commandType.Equals (TalvaRen.MONGODB))
                        {
                            CmonLogger.infoLog(className, "processCmd", "Got mongodb Monitor request.");
                            try
                            {
                                String arguments = "";
                                if (strFieldData.Length > 2)
                                {
                                    arguments = strFieldData[2];
                                } else
                                {
						            arguments = strFieldData[1];
                                }
                                MongoDBMonitor mongodbObj = new MongoDBMonitor(monParameters, cmonUtils);
                                String mongodbRet = mongodbObj.getDataOnce(arguments);
                                if (mongodbRet.Equals(TalvaRen.CMD_EXECUTION_ERROR))
                                {
                                    if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTION_ERROR))
                                    {
                                        CmonLogger.errorLog(className, "procssCmd", "Error in executing mongodb Monitor.");
                                        return Server.FAIL;
                                    }
                                    return Server.FAIL;
                                } 
                                else if (!checkMonExecuter.sendOutput(mongodbRet))
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Error in sending the output of mongodb Monitor.");
                                    checkMonExecuter.sendOutput(TalvaRen.CMD_SECURE_EXECUTION_ERROR);
                                    return Server.FAIL;
                                }
				                if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                                {
                                    return Server.FAIL;
                                }
                                return Server.SUCCESS;
                            }
                            catch (Exception e)
                            {
                                CmonLogger.errorLog(className, "processCmd", "Error in executing mongodb monitor request - " + e.ToString());
                                return Server.FAIL;
                            }
                            finally
                            {
                                String trPartitionKey = "000_7777";
                                log4net.ILog trPartitionLogger = null;
                                try
                                {
                                    bool removeStatus = CmonLogger.TRPartitionLoggerMap.TryRemove(trPartitionKey, out trPartitionLogger);
                                    CmonLogger.infoLog(className, "processCmd", "Test Run (" + trPartitionKey + ") removed status - " + removeStatus);
                                }
                                catch (Exception e)
                                {
                                    CmonLogger.errorLog(className, "processCmd", "Test Run (" + trPartitionKey + ") not removed from TRPartitionLoggerMap. Exception - " + e);
                                }
                                trPartitionLogger = null;
                            }
                        }
						return Server.SUCCESS;
					}
					else if (dataLine.StartsWith("KEEP_ALIVE"))
					{
						CmonLogger.infoLog(className, "processCmd", "Received KEEP_ALIVE");
						return Server.SUCCESS;
					}
					else
					{
						CmonLogger.errorLog(className, "processCmd", "Invalid command line : " + dataLine);
						return Server.FAIL;
					}
				}
				else
				{
					CmonLogger.errorLog(className, "processCmd", "Connection closed or error while waiting for command from NS");
                    return Server.FAIL;
				}
			}
            catch (ConnectionException e)
            {
                ConnectionError.ConnectionErrorEnum retErr = e.getError();
                if (retErr.Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT))
                {
                    currentTimeoutRetry++;
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "processCmd", "Current Session timeouts = " + currentTimeoutRetry + " with timeout = " + CydeVo.serverSessionTimeout + " ms. Socket : " + clientSocket);
                    }
                    if (currentTimeoutRetry >= CydeVo.maxServerSessionTimeout)
                    {
                        CmonLogger.errorLog(className, "processCmd", "Max Connection time outs(" + currentTimeoutRetry + ") has been occuered with " + CydeVo.serverSessionTimeout + " ms, closing this session of Socket : " + clientSocket);
                        return Server.CONNECTION_CLOSED;
                    }
                }
                else
                {
                    CmonLogger.errorLog(className, "processCmd", "Error [" + retErr + "] to execute command = " + monParameters.getMonCmdWithArgs() + ", for Socket = " + clientSocket);
                    return Server.FAIL;
                }
                return Server.SUCCESS;
            }
            catch (FormatException e) {
                CmonLogger.errorLog(className, "processCmd", "Number Format Exception, Socket: " + clientSocket + "|" + e);
                return Server.FAIL;
            }
            catch (Exception e)
            {
                if (e.InnerException is SocketException se && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
                {
                    currentTimeoutRetry++;
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "processCmd", "Current Session timeouts = " + currentTimeoutRetry + " with timeout = " + CydeVo.serverSessionTimeout + " ms. Socket : " + clientSocket);
                    }
                    if (currentTimeoutRetry >= CydeVo.maxServerSessionTimeout)
                    {
                        CmonLogger.errorLog(className, "processCmd", "Max Connection time outs(" + currentTimeoutRetry + ") has been occuered with " + CydeVo.serverSessionTimeout + " ms, closing this session of Socket : " + clientSocket);
                        return Server.CONNECTION_CLOSED;
                    }
                }
                else
                {
                    CmonLogger.stackTraceLog(className, "processCmd", "Socket: " + clientSocket + " Exception in processCmd()", e);
                    return Server.FAIL;
                }
                return Server.SUCCESS;
            }
        }

        private void delDumpFile(String fileName)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "delDumpFile", "method called. File Name - " + fileName);
            }
            if (fileName != null && fileName.EndsWith(".dmp"))
            {
                String command = "del \"" + fileName + "\"";
                cmonUtils.startCommand(command, "delDumpFile");
            }
        }


        private int getDumpFile(string cmdArg)
        {
            String command = "\"" + cmdArg + "\"";

            String strDataLine = "";
            String fileName = "";
            
            Process process = cmonUtils.startCommand(command, "getDumpFile");
            StreamReader dataIn = process.StandardOutput;
            try
            {
                strDataLine = dataIn.ReadToEnd();
                strDataLine = strDataLine.Trim();
                if (!strDataLine.Equals("") && strDataLine.IndexOf(".dmp") > -1)
                {
                    int fileStart = strDataLine.LastIndexOf("\\") + 1;
                    int fileEnd = strDataLine.IndexOf(".dmp") + 4;
                    fileName = strDataLine.Substring(fileStart, fileEnd - fileStart);
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        CmonLogger.debugLog(className, "getDumpFile", "Dump fileName : " + fileName);
                }
                else
                {
                    CmonLogger.errorLog(className, "getDumpFile", "Process output might be blank or dump file not created!");
                }
            }
            catch(Exception e) 
            {
                CmonLogger.errorLog(className, "getDumpFile", "Error in reading the Dump file Name - " + e.Message);
                return Server.FAIL;
            }
            finally
            {
                try
                {
                    dataIn.Close();
                    process.Close();
                    process.Dispose();
                    process.Kill();
                }
                catch (InvalidOperationException e)
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.errorLog(className, "getDumpFile", "Process Killed. " + e.Message);
                    }
                }
            }

            if (!fileName.EndsWith (".dmp")) {
				CmonLogger.errorLog (className, "getDumpFile", "There is no DUMP file created.");
				return Server.FAIL;
			}

			dumpFileWithPath = CmonUtils.getCurrentMsiPath() + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + fileName;
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				CmonLogger.debugLog (className, "getDumpFile", "DUMP file With Path : " + dumpFileWithPath);
			}
			
            if (!checkMonExecuter.sendOutput (dumpFileWithPath + "\n"))
            {
                CmonLogger.errorLog(className, "getDumpFile", "Error in sending Dump file Name With Path.");
                return Server.FAIL;
            }
            return Server.SUCCESS;
        }
		
		/// <summary>
		/// Method to check service connectivity by connecting in to a specified IP
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="port"></param>
		/// <param name="timeOut"></param>
		/// <returns></returns>
        private int checkConnectivity(string ipAddress, int port, int timeOut)
        {
            CmonLogger.debugLog(className, "checkConnectivity", "method called to check connectivity with IP  = " + ipAddress + " And Port  = " + port + ", Time out = " + timeOut + " ms.");
			//Check Accept Connection option for the Listening port.
			try
			{
				Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				soc.Connect(ipAddress, port);
				CmonLogger.debugLog(className, "checkConnectivity", "connection has been established successfully with  Address = " + ipAddress + "  state of socket connection is  = " + soc.Connected);
                if (soc.Connected)
                {
                    checkMonExecuter.sendOutput(TalvaRen.CONNECTON_STATUS_SUCCESSFULLY);
                    checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY);
                }
				soc.Close(timeOut);
				CmonLogger.debugLog(className, "checkConnectivity", "connection has been closed successfully with  Server and connection state is " + soc.Connected);
			}
			
			catch (Exception ex) {
				CmonLogger.errorLog (className, "checkConnectivity", "Error in making socket connection to a specified ipAddress " + ipAddress + "  And Port  = " + port);
                checkMonExecuter.sendOutput ("Host is not reachable.\n");
                checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY);
                return Server.SUCCESS;
			}
            return Server.SUCCESS;
        }

		/// <summary>
		/// Method to get file size of a file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public int getFileSize(String fileName)
		{
			CmonLogger.debugLog(className, "getFileSize", "Method called. File name = " + fileName);
			try
			{
				FileInfo file = new FileInfo(fileName);
				if (!Path.IsPathRooted (file.FullName)) {
					//Make current directory
					String currDir = CmonUtils.getCurrentMsiPath();
					fileName = currDir + Path.DirectorySeparatorChar + fileName;
					CmonLogger.debugLog(className, "getFileSize", "file with absolute path = " + fileName);
					file = new FileInfo (fileName);
				}

                if (file.Exists)
				{
					long fileSize = file.Length;
					if (!checkMonExecuter.sendOutput("GetFileSizeResp:" + fileName + ";0;" + fileSize + "\n"))
					{
						CmonLogger.debugLog(className, "getFileSize", "Error in sendOutput()");
						return Server.SEND_FAIL;
					}
				}
                else if (System.IO.Directory.Exists(file.FullName))
				{
					if (!checkMonExecuter.sendOutput("GetFileSizeResp:" + fileName + ";-1;File is Directory\n"))
					{
						CmonLogger.debugLog(className, "getFileSize", "Error in sendOutput()");
						return Server.SEND_FAIL;
					}
				}
				else
				{
					if (!checkMonExecuter.sendOutput("GetFileSizeResp:" + fileName + ";-2;File does not exist.\n"))
					{
						CmonLogger.debugLog(className, "getFileSize", "Error in sendOutput()");
						return Server.SEND_FAIL;
					}
					return Server.SEND_FAIL;
				}

                
                return Server.SUCCESS;
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "getFileSize", "Exception in getting file size()", e);
				return Server.FAIL;
			}
		}

		/// <summary>
		/// Method to execute a command extendedly
		/// </summary>
		/// <param name="strFieldData"></param>
		/// <param name="strDataLine"></param>
		/// <returns></returns>
		public int getRunCmdEx(string[] strFieldData, String strDataLine)
		{
			if (strFieldData.Length < 5)
			{
				checkMonExecuter.sendOutput("Missing arguments in extended run command\n");
				CmonLogger.errorLog(className, "getRunCmdEx", "Invalid command line : " + strDataLine);
				return Server.FAIL;
			}

			try
			{
				monParameters.setMon_check_start_delay(Convert.ToInt32(strFieldData[1]));
			}
			catch (Exception)
			{
				CmonLogger.errorLog(className, "getRunCmdEx", "Invalid field found = " + strFieldData[1] + ", making initial delay as 0");
				monParameters.setMon_check_start_delay(0);
			}

			try
			{
				monParameters.setMon_check_count(Convert.ToInt32(strFieldData[2]));
			}
			catch (Exception)
			{
				CmonLogger.errorLog(className, "getRunCmdEx", "Invalid field found = " + strFieldData[2] + ", making repeat count as 0");
				monParameters.setMon_check_count(0);
			}

			try
			{
				monParameters.setFrequency(Convert.ToInt32(strFieldData[3]));
			}
			catch (Exception)
			{
				monParameters.setFrequency(0);
				CmonLogger.errorLog(className, "getRunCmdEx", "Invalid field found = " + strFieldData[3] + ", making repeat count interval as 0 ms");
			}

			String pgmPath = strFieldData[9];
			String monCmdArgs = "";
			if (strFieldData.Length > 10)
			{
				for (int i = 10; i < strFieldData.Length; i++)
				{
					if (i == 10)
					{
						monCmdArgs = strFieldData[i];
					}
					else
					{
						monCmdArgs = monCmdArgs + ":" + strFieldData[i];
					}
				}
			}
			monParameters.setPgmPath(pgmPath);
			monParameters.setMonCmdWithArgs(monCmdArgs);
			return checkMonExecuter.executeCmd();
		}
		
		/// <summary>
		/// isCmonRunCmd() - checks whether a RUN_CMD is a cmon control command (stop, start, restart, show, version),
		/// which may be executed even when cmon is secured.
		/// </summary>
		/// <param name="commandName"></param>
		/// <param name="commandArgs"></param>
		/// <returns>true if the command is a cmon control command</returns>
		private Boolean isCmonRunCmd(String commandName, String commandArgs){
			if (commandName.Contains ("cmon") && commandArgs.Contains ("stop") || (commandName.Contains ("cmon") && commandArgs.Contains ("start")) || (commandName.Contains ("cmon") && commandArgs.Contains ("restart")) || (commandName.Contains ("cmon") && commandArgs.Contains ("show") && !commandArgs.Contains("show_monitors")) || (commandName.Contains ("cmon") && commandArgs.Contains ("version"))) {
				return true;
			} else {
				return false;
			}
		}

        /// <summary>
        /// Method to decode '\\' ':' like node path name  for socket communication.
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        private string decode (string strData)
		{
			if(CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				CmonLogger.debugLog (className, "decode", "strData = " + strData + ", toEncodeDecode.GetUpperBound(0) = " + toEncodeDecode.GetUpperBound(0));
			}

			for (int i = 0; i <= toEncodeDecode.GetUpperBound(0); i++)
			{
				if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					CmonLogger.debugLog (className, "decode", toEncodeDecode [i, 1] + ", " + toEncodeDecode [i, 0]);
				}
				strData = strData.Replace (toEncodeDecode [i, 1], toEncodeDecode [i, 0]);
			}
			return strData;
		}

        private int downloadFile(String fileName, Boolean needToSendFileFoundMsg)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "downloadFile", "method called. File Name - " + fileName);
            }
            FileStream fis = null;
            try
            {
                FileInfo file = new FileInfo(fileName);
                if (file.Exists)
                {
                    fis = new FileStream(file.FullName, FileMode.Open);
                    long fileSize = file.Length;
                    if (needToSendFileFoundMsg && !checkMonExecuter.sendOutput("File_Found:" + fileSize + "\n"))
                    {
                        CmonLogger.errorLog(className, "downloadFile", "Error in sendOutput()");
                        return Server.FAIL;
                    }

                    byte[] buffer = new byte[65536];
                    int numBytesRead = 0;
                    int numBytesLength = buffer.Length;
                    while (fileSize > 0)
                    {
                        int result = fis.Read(buffer, numBytesRead, (int)Math.Min(numBytesLength, fileSize));
                        if (checkMonExecuter.sendOutputUsingByteBuffer(buffer, result))
                        {
                            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                CmonLogger.debugLog(className, "downLoadFile", "Number of bytes sent = " + result);
                            }
                        }
                        else
                        {
                            CmonLogger.errorLog(className, "downLoadFile", "Error in sending bytes");
                            return Server.CONNECTION_CLOSED;
                        }
                        fileSize = fileSize - result;
                    }
                    fis.Close();

                    if (!checkMonExecuter.sendOutput("\n"))
                    {
                        CmonLogger.errorLog(className, "downloadFile", "Error in sendOutput()");
                        return Server.SEND_FAIL;
                    }
                }
                else
                {
                    CmonLogger.infoLog(className, "downloadFile", "File Not Exists");
                    return Server.SEND_FAIL;
                }

                if (needToSendFileFoundMsg && !checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                {
                    CmonLogger.errorLog(className, "downloadFile", "Error in sendOutput()");
                    return Server.SEND_FAIL;
                }
                return Server.SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "downloadFile", "Exception in downLoadFile()", e);
                return Server.SEND_FAIL;
            }
            finally
            {
                try
                {
                    if (fis != null)
                    {
                        fis.Close();
                        fis = null;
                    }
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "downloadFile", "Exception in closing file input stream", e);
                }
            }
        }

        private int ftpFile(String fileName, long fileSize)
        {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "ftpFile", "Method called. File name = " + fileName + ", file size (in bytes) = " + fileSize);
            }
            if (Path.DirectorySeparatorChar == '/' ? !fileName.StartsWith("/") : !fileName.Split(':')[1].StartsWith("\\"))
            {
                CmonLogger.errorLog(className, "ftpFile", "Invalid path!");
                return Server.SEND_FAIL;
            }

            FileStream fos = null;
            try
            {
                FileInfo file = new FileInfo(fileName);
                if (file.Exists)
                {
                    file.Delete();
                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.debugLog(className, "ftpFile", "file already exist with the same name, delete previous one, file name = " + fileName);
                    }
                }

                if (!file.Directory.Exists)
                {
                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.debugLog(className, "ftpFile", "file path = " + fileName + " not exist, creating whole path");
                    }
                    file.Directory.Create();
                }

                if (!checkMonExecuter.sendOutput("FTP_FILE_CREATED\n"))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    {
                        CmonLogger.debugLog(className, "ftpFile", "Error in sendOutput()");
                    }
                    return Server.SEND_FAIL;
                }

                fos = new FileStream(file.FullName, FileMode.Append);

                if (server != null || executor.getConnectionMngr().getConnectionType() == ConnectionType.SOCKET)
                {
                    byte[] buffer = new byte[65536];
                    int numBytesRead = 0;
                    int numBytesLength = buffer.Length;
                    int resultBytesSize = 0;
                    while (fileSize > 0)
                    {
                        resultBytesSize = readInputStream(buffer, ref numBytesRead, ref numBytesLength);
                        CmonLogger.debugLog(className, "ftpFile", "Number of bytes read from server =" + resultBytesSize);
                        if (resultBytesSize == 0)
                        {
                            currentTimeoutRetry++;
                            CmonLogger.debugLog(className, "ftpFile", "Current Session timeouts = " + currentTimeoutRetry + " with timeout = " + CydeVo.serverSessionTimeout + " ms. Socket : " + getSocketAddress());
                            if (currentTimeoutRetry >= CydeVo.maxServerSessionTimeout)
                            {
                                CmonLogger.errorLog(className, "ftpFile", "Max Connection time outs(" + currentTimeoutRetry + ") has been occuered with " + CydeVo.serverSessionTimeout + " ms, closing this session of Socket : " + getSocketAddress() + ", FTP File Name = " + fileName + ", File Size = " + fileSize);
                                return Server.CONNECTION_CLOSED;
                            }
                            continue;
                        }
                        else if (resultBytesSize < 0)
                        {
                            CmonLogger.errorLog(className, "ftpFile", "Connection is closed from other side in file transfer, Socket = " + getSocketAddress() + ", FTP File Name = " + fileName + ", File Size = " + fileSize);
                            return Server.CONNECTION_CLOSED;
                        }
                        fos.Write(buffer, numBytesRead, resultBytesSize);
                        fos.Flush();
                        fileSize = fileSize - resultBytesSize;
                        CmonLogger.debugLog(className, "ftpFile", "Number of bytes write to file = " + resultBytesSize + ", remaining file size = " + fileSize);
                    }

                    //Send FTP Execed message
                    if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                    {
                        CmonLogger.errorLog(className, "ftpFile", "Error in sendOutput(), Socket = " + getSocketAddress() + ", FTP File Name = " + fileName + ", File Size = " + fileSize);
                        return Server.SEND_FAIL;
                    }
                }
                else
                {
                    executor.getConnection().setFileProperties(ref fos, fileSize);
                    while (true)
                    {
                        String dataLine = executor.getConnection().readResponseLine();
                        CmonLogger.errorLog(className, "ftpFile", "dataLine === " + dataLine);
                        if (dataLine.StartsWith("CLOSE_SESSION"))
                        {
                            break;
                        }
                        else if (executor.getConnection().getFTPStatus())
                        {
                            if (!checkMonExecuter.sendOutput(TalvaRen.CMD_EXECUTED_SUCCESSFULY))
                            {
                                CmonLogger.errorLog(className, "ftpFile", "Error in sendOutput(), Socket = " + getSocketAddress() + ", FTP File Name = " + fileName + ", File Size = " + fileSize);
                                return Server.SEND_FAIL;
                            }
                            return Server.SUCCESS;
                        }
                    }                
                }                
                return Server.SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "ftpFile", "Exception in ftpFile()\n" + e);
                return Server.FAIL;
            }
            finally
            {
                try
                {
                    if (fos != null)
                    {
                        fos.Close();
                        fos = null;
                    }
                }
                catch (IOException e)
                {
                    CmonLogger.errorLog(className, "ftpFile", "Exception in closing file output stream\n" + e.Message);
                }
            }
        }

        private int readInputStream(Byte[] buffer, ref int numBytesRead, ref int numBytesLength)
        {
            try
            {
                int result = 0;
                if (server != null)
                {
                    result = outTOClient.Read(buffer, numBytesRead, numBytesLength);
                }
                else
                {
                    try
                    {
                        result = executor.getConnection().readResponse(buffer);
                    }
                    catch (ConnectionException e)
                    {
                        if (e.getError().Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT))
                        {
                            CmonLogger.debugLog(className, "readInputStream", "Time-out Exception in reading stream from = " + getSocketAddress());
                            return 0;
                        }
                        CmonLogger.stackTraceLog(className, "readInputStream", "Exception in reading input stream =", e);
                        return -1;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                if (e.InnerException is SocketException se && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
                {
                    CmonLogger.infoLog(className, "readInputStream", "Time-out Exception in reading input stream from = " + getSocketAddress());
                    return 0;
                }
                else
                {
                    CmonLogger.stackTraceLog(className, "readInputStream", "Exception in reading stream", e);
                }
                return -1;
            }
        }

        private String getSocketAddress()
        {
            if (server != null)
            {
                return server.clientSocketName;
            }
            try
            {
                return executor.getConnection().getRemoteHost() + ":" + executor.getConnection().getLocalPort();
            }
            catch (ConnectionException)
            {
                return "NA:NA";
            }
        }
	}
}
