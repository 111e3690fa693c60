using System;
using System.Diagnostics;
using CyreRa.common;
using System.IO;

namespace CyreRa
{
    class GartaRixCmd
    {

        public static string getCommand(string cmdName, string cmdArgs)
        {
            if (cmdArgs.Equals("stop"))
            {
                return "sc stop CyreRa";
            }
            else if (cmdArgs.Equals("restart"))
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.UseShellExecute = true;
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.FileName = "restartCyreRa.bat";
                processInfo.WorkingDirectory = CmonUtils.getCurrentMsiPath() + Path.DirectorySeparatorChar + "bin";
                processInfo.Verb = "runas";
                Process.Start(processInfo);
            }
            else if (cmdArgs.Equals("show"))
            {
                return "sc query CyreRa";
            }
            else if (cmdArgs.Equals("version"))
            {
                return "type " + CmonUtils.getCurrentMsiPath() + Path.DirectorySeparatorChar + "etc" + Path.DirectorySeparatorChar + "version";
            }
            return "";
        }
    }
}
