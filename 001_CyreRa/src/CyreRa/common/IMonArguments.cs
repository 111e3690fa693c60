/*
 * Parses the monitor's shared command-line options into protected fields that subclasses read:
 * debug level, log file, polling interval and vector prefix. parseCommonOptions runs a GNU-style
 * getopt loop over the argument list and updates the inherited debugLevel and these fields as each
 * option appears. It then splits the log file path into a directory and a file name. On failure it
 * logs the stack trace and returns false instead of throwing.
 */
using Gnu.Getopt;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyreRa.common
{
    public abstract class MonArguments: Generic_monitor
    {
        protected string fileNameWithPath = "";
        protected string fileName = "";
        protected string filePath = "";
        protected string vectorPrefix = "";
        /// <summary>
        /// Default interval, kept when no -i or --interval option is given.
        /// </summary>
        protected long interval = 10000;
        public MonArguments()
        {
            ce = "MonArguments";
        }
        public bool parseCommonOptions(List<string> args)
        {
            string methodName = "parseCommonOptions";
            try
            {
                bool flagLogFile = false;
                // Each long option returns the same code as its short letter ('d' is 100, 'F' 70,
                // 'i' 105, 'X' 88), so --debugLevel and -d reach the same case below.
                LongOpt[] longopts = new LongOpt[] {
                            new LongOpt("debugLevel", Argument.Required, null, 100),
                            new LongOpt("logFile" , Argument.Required, null, 70),
                            new LongOpt("interval", Argument.Required, null, 105),
                            new LongOpt("vecPrefix" , Argument.Required, null , 88),
                            }; 

                // The inherited ce is passed as the program name, and the option string marks all
                // four letters as taking an argument; codes that match no case fall through the
                // switch and are ignored.
                Getopt g = new Getopt(ce, args.ToArray(), "d:F:i:X:", longopts);
                int c;
                while ((c = g.getopt()) != -1)
                {
                    switch (c)
                    {                       
                        case 'd' ://debugLevel
                            // A non-numeric value throws here and makes the whole parse return
                            // false; a negative level leaves debugLevel unchanged but is still
                            // logged.
                            int dLevel = Convert.ToInt32(g.Optarg);
                            if (dLevel > -1)
                            {
                                debugLevel = dLevel;
                            }
                            cmonLogger.monitorInfoLog(ce, methodName, "Debug Level = " + debugLevel);
                            break;
                        case 'F'://logFile
                            fileNameWithPath = g.Optarg;
                            cmonLogger.monitorInfoLog(ce, methodName, "Log File Path = " + fileNameWithPath);
                            flagLogFile = true;
                            break;
                        case 'i'://interval
                            string sInterval = g.Optarg;
                            interval = cmonUtils.ValidateInterval(sInterval);
                            cmonLogger.monitorInfoLog(ce, methodName, "Interval = " + interval);
                            break;
                        case 'X':
                            vectorPrefix = g.Optarg;
                            cmonLogger.monitorInfoLog(ce, methodName, "Vector Prefix - " + vectorPrefix);
                            break;
                    }
                }

                if (flagLogFile)
                {
                    // Splits at the last separator, so "/var/log/mon.log" on Unix gives filePath
                    // "/var/log" and fileName "mon.log"; with no separator both fields keep their
                    // previous values.
                    int splitIndex = fileNameWithPath.LastIndexOf(Path.DirectorySeparatorChar);

                    if (splitIndex != -1)
                    {
                        filePath = fileNameWithPath.Substring(0, splitIndex);
                        fileName = fileNameWithPath.Substring(splitIndex + 1);
                        cmonLogger.monitorInfoLog(ce, methodName, "FileName - " + fileName + ", " + "FilePath - " + filePath);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, "Exception in parsing monitor arguments - ", e);
                return false;
            }
        }
    }
}
