using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CyreRa;

namespace CyreRa
{
    public class CscriptExeCopy
    {
        private static readonly int FAIL = -1;
        private static readonly int SUCCESS = 1;

        private string className = "CscriptExeCopy";
        string GARTARIX_HOME;
        string enDir;

        Process proc;
        public CscriptExeCopy(String cmonPath)
        {
            GARTARIX_HOME = cmonPath;
            enDir = (GARTARIX_HOME + Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "en-US");
            try
            {
                CmonLogger.infoLog(className, "Constructor", "CyreRa path : " + GARTARIX_HOME);
                if (checkCscriptCopy())
                {
                    CmonLogger.infoLog(className, "Constructor", "Copied successfully.");
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "Constructor", "Process killed - " + e);
            }
            finally
            {
                try
                {
                    if (proc != null)
                    {
                        proc.Close();
                        proc.Kill();
                    }

                    proc = null;
                }
                catch (Exception ex)
                {
                    CmonLogger.errorLog(className, "Constructor", "Exception. - " + ex.Message);
                }
            }

            try
            {
                executeCmd();
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "Constructor", "Exception - " + e.Message);
            }

        }

        private void executeCmd()
        {
            String METHOD_NAME = "executeCmd";
            CmonLogger.infoLog(className, METHOD_NAME, "Method Called.");

            if (GARTARIX_HOME.IndexOf("Program Files (x86)") > -1) {
                GARTARIX_HOME = GARTARIX_HOME.Replace("Program Files (x86)", "PROGRA~2");
            } else if (GARTARIX_HOME.IndexOf("Program Files") > -1) {
                GARTARIX_HOME = GARTARIX_HOME.Replace("Program Files", "PROGRA~1");
            }

            String winCommand = GARTARIX_HOME + "bin" + Path.DirectorySeparatorChar + "GartaRixCmd.exe";
		
		    String cmnWithArgs = "dir";
            Process process = null;
            try {
                CmonLogger.debugLog(className, METHOD_NAME, "winCommand - " + winCommand + ", cmdWithArgs - " + cmnWithArgs);
                ProcessStartInfo startInfo = new ProcessStartInfo(winCommand, ("/c " + cmnWithArgs));
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.Verb = "runas";
                startInfo.WorkingDirectory = (GARTARIX_HOME) + "bin";

                CmonLogger.debugLog(className, METHOD_NAME, "Working Directory from process executing - " + startInfo.WorkingDirectory);

                process = new Process();
                process.StartInfo = startInfo;
                CmonLogger.infoLog(className, METHOD_NAME, "Process Argument = " + process.StartInfo.Arguments);

                process.Start();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    try
                    {
                        CmonLogger.infoLog(className, METHOD_NAME, ("Error in getting reponse after executing command - " + cmnWithArgs + " , Path [ " + winCommand + "]. So going to delete " + winCommand));
                        File.Delete(winCommand);
                        Directory.Delete(enDir);
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, METHOD_NAME, ("Error in deleting - " + winCommand), e);
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, METHOD_NAME, "Exception - ", e);
                try
                {
                    CmonLogger.infoLog(className, METHOD_NAME, "Going to delete - " + winCommand);
                    File.Delete(winCommand);
                    Directory.Delete(enDir);
                }
                catch (Exception ex)
                {
                    CmonLogger.stackTraceLog(className, METHOD_NAME, ("Error in deleting - " + winCommand), ex);
                }
            }
            finally
            {
                try
                {
                    if (process != null)
                    {
                        process.Close();
                        process.Kill();
                    }

                    process = null;
                }
                catch (Exception ex)
                {
                    CmonLogger.errorLog(className, METHOD_NAME, "Exception - " + ex.Message);
                }
            }

        }


        private bool checkCscriptCopy()
        {
            CmonLogger.infoLog(className, "checkCscriptCopy", "Method called.");
            try
            {
                bool result = true;

                // This is check for windows platform, for non windows platform, we don't have to copy cscript.exe
                if (Environment.OSVersion.Platform.ToString().StartsWith("Win", StringComparison.Ordinal) == true)
                {
                    string cscriptcp = $"{GARTARIX_HOME}{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}GartaRixCScript.exe";
                    string cmdcp = $"{GARTARIX_HOME}{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}GartaRixCmd.exe";

                    FileInfo cscriptFile = new FileInfo(cscriptcp);
                    FileInfo winFile = new FileInfo(cmdcp);

                    cscriptcp = cscriptcp.Trim();
                    if (cscriptcp.Contains(" "))
                    {
                        cscriptcp = "\"" + cscriptcp + "\"";
                        cmdcp = "\"" + cmdcp + "\"";
                    }

                    CmonLogger.infoLog(className, "checkCscriptCopy", ("CScript name with path = " + cscriptcp));

                    if (!cscriptFile.Exists || !winFile.Exists)
                    {
                        String cpCommand = "copy";
                        String cpCommandArgs = "C:\\Windows\\System32\\cscript.exe " + cscriptcp;
                        int rc = runCmd(cpCommand, cpCommandArgs);
                        if (rc != SUCCESS)
                        {
                            CmonLogger.errorLog(className, "checkCscriptCopy", "Error: In command execution. Command " + cpCommand + " " + cpCommandArgs);
                            result = false;
                        }

                        cpCommand = "copy";
                        cpCommandArgs = "C:\\Windows\\System32\\cmd.exe " + cmdcp;
                        rc = runCmd(cpCommand, cpCommandArgs);
                        if (rc != SUCCESS)
                        {
                            CmonLogger.errorLog(className, "checkCscriptCopy", "Error: In command execution. Command " + cpCommand + " " + cpCommandArgs);
                            result = false;
                        }
                    }
                    else
                    {
                        CmonLogger.infoLog(className, "checkCscriptCopy", "GartaRixCScript.exe/GartaRixCmd.exe file already there.");
                        result = false;
                    }

                    FileInfo cmdFile = new FileInfo("C:\\Windows\\System32\\en-US\\cmd.exe.mui");
                    if (cmdFile.Exists)
                    {
                        String cp3 = GARTARIX_HOME + Path.DirectorySeparatorChar + "bin" + Path.
                            DirectorySeparatorChar + "en-US" + Path.DirectorySeparatorChar;
                        cp3 = cp3 + "GartaRixCmd.exe.mui";

                        FileInfo cmdFile2 = new FileInfo(cp3);

                        cp3 = cp3.Trim();
                        if (cp3.Contains(" "))
                        {
                            cp3 = "\"" + cp3 + "\"";
                        }

                        if (!cmdFile2.Exists)
                        {
                            Directory.CreateDirectory(enDir);
                            String cpCommand = "copy";
                            String cpCommandArgs = "C:\\Windows\\System32\\en-US\\cmd.exe.mui " + cp3;
                            int rc = runCmd(cpCommand, cpCommandArgs);
                            if (rc != SUCCESS)
                            {
                                CmonLogger.errorLog(className, "checkCscriptCopy", "Error: In command execution. Command " + cpCommand + " " + cpCommandArgs);
                                result = false;
                                Directory.Delete(enDir);
                            }
                        }
                    }
                    else
                    {
                        CmonLogger.infoLog(className, "checkCscriptCopy", "cmd.exe.mui file is not present on server.");
                    }
                }

                return result;
            }
            catch(Exception e)
            {
                CmonLogger.stackTraceLog(className, "checkCscriptCopy", "Exception occurs", e);
                return false;
            }
        }

        private int runCmd(String commandName, String commandArgs)
        {
            CmonLogger.infoLog(className, "runCmd", "Command Name = " + commandName + ", command args = " + commandArgs);
            string command = null;
            try
            {
                command = commandName + " " + commandArgs;
                CmonLogger.infoLog(className, "runCmd", "Running command = " + command);

                proc = new Process();
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.Arguments = "/c " + command;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.Verb = "runas";

                proc.Start();
                proc.WaitForExit();

                return SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "runCmd", "For command = " + command + "\nException = ", e);
                return FAIL;
            }
        }
    }
}
