using System;
using System.Diagnostics;
using System.IO;
using CyreRa.common;

namespace CyreRa
{
    /// <summary>
    /// Runs the command of a session (RUN_CMD) or of a check monitor in its own thread and sends each output line
    /// to the client through the CheckMonExecutor, which watches the connection meanwhile.
    /// </summary>
    class ServerSessionProcessExecuter
    {
        private static string className = "ServerSessionProcessExecuter";

        // Result of the last command run: Server.SUCCESS, Server.FAIL or Server.SEND_FAIL
        public static int message = Server.SUCCESS;

        private CmonUtils cmonUtils;
        private CheckMonExecutor checkMon;
        private MonParameters monParam;
        private bool isAttachedPostMsg;
        private Process process = null;
        private volatile bool stopThread = false;

        public ServerSessionProcessExecuter(CmonUtils cmonUtils, CheckMonExecutor checkMon, MonParameters monParam, bool isAttachedPostMsg)
        {
            this.cmonUtils = cmonUtils;
            this.checkMon = checkMon;
            this.monParam = monParam;
            this.isAttachedPostMsg = isAttachedPostMsg;
        }

        public void run()
        {
            int result = Server.SUCCESS;
            string command = monParam.getMonCmdWithArgs();
            try
            {
                // cmd.exe /c drops the quotes put around a whole command line; a Unix shell does not
                string trimmedCommand = command.Trim();
                if (Path.DirectorySeparatorChar == '/' && trimmedCommand.Length > 1 && trimmedCommand.StartsWith("\"") && trimmedCommand.EndsWith("\""))
                {
                    command = trimmedCommand.Substring(1, trimmedCommand.Length - 2);
                }

                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "run", "Running command = " + command + ", Socket = " + checkMon.getSocketAddress());
                }

                process = cmonUtils.startCommand(command, className);
                if (process == null)
                {
                    CmonLogger.errorLog(className, "run", "Unable to start command = " + command);
                    result = Server.FAIL;
                    if (isAttachedPostMsg && !checkMon.sendOutput(TalvaRen.CMD_EXECUTION_ERROR))
                    {
                        result = Server.SEND_FAIL;
                    }
                    return;
                }

                try
                {
                    process.StandardInput.Close();
                }
                catch (Exception)
                {
                    // stdin not redirected
                }
                try
                {
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data != null && CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            CmonLogger.debugLog(className, "run", "Command error output = " + e.Data);
                        }
                    };
                    process.BeginErrorReadLine();
                }
                catch (InvalidOperationException)
                {
                    // stderr not redirected
                }

                StreamReader output = process.StandardOutput;
                string line;
                while (!stopThread && (line = output.ReadLine()) != null)
                {
                    if (!checkMon.sendOutput(line + "\n"))
                    {
                        CmonLogger.errorLog(className, "run", "Error in sending command output. Command = " + command);
                        result = Server.SEND_FAIL;
                        break;
                    }
                }

                if (result != Server.SEND_FAIL)
                {
                    result = checkMon.checkIfCmdSucess(process, command);
                    if (isAttachedPostMsg)
                    {
                        if (!checkMon.sendOutput(result == Server.SUCCESS ? TalvaRen.CMD_EXECUTED_SUCCESSFULY : TalvaRen.CMD_EXECUTION_ERROR))
                        {
                            result = Server.SEND_FAIL;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "run", "Exception in running command = " + command, e);
                result = Server.FAIL;
                if (isAttachedPostMsg)
                {
                    checkMon.sendOutput(TalvaRen.CMD_EXECUTION_ERROR);
                }
            }
            finally
            {
                message = result;
                stopThread = true;
            }
        }

        public bool IsStopThread()
        {
            return stopThread;
        }

        public void closeProcess()
        {
            stopThread = true;
            try
            {
                if (process != null && !process.HasExited)
                {
                    CmonLogger.infoLog(className, "closeProcess", "Killing command process. Command = " + monParam.getMonCmdWithArgs());
                    CmonUtils.stopProcess(process);
                }
            }
            catch (Exception e)
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.debugLog(className, "closeProcess", "Process already over - " + e.Message);
                }
            }
        }
    }
}
