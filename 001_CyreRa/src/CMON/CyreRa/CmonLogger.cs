/*
 * Formats caller details into pipe-separated messages and writes them through log4net. Static
 * methods write to two fixed named loggers: a general log and a trace log. Each instance instead
 * gets a logger for its test run partition from a static map shared by all instances. The first
 * instance for a partition creates a logger with a size-rolling file appender, and later instances
 * reuse it. Messages take the form class|method|msg, optionally with monType|statsName before msg
 * and an exception or stack trace after it.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;
using System;
using System.Text;
using System.Collections.Concurrent;
using log4net.Repository.Hierarchy;
using log4net.Core;

namespace CyreRa
{
    public class CmonLogger
    {
        public static readonly ILog cmonLogger = LogManager.GetLogger("CmonLogFileLogger");
        public static readonly ILog cmonTraceLogger = LogManager.GetLogger("CmonTraceFileLogger");
        /// <summary>
        /// Maps a partition key to a logger named after a log file. Entries are only added, never
        /// removed.
        /// </summary>
        public static readonly ConcurrentDictionary<string, ILog> TRPartitionLoggerMap = new ConcurrentDictionary<string, ILog>();
        private log4net.ILog monitorLogger;
        /// <summary>
        /// Holds 30 until setErrorDumpTime is called, which stores a millisecond value.
        /// </summary>
        private long errorDumpTime = 30;
        //logging level to control what is logged in logs
        public static int INFO = 1;
        public static int DEBUG = 2;
        public static int DEEP_DEBUG = 3; //debug messages inside loops, big chunks of test info
        public static int DEV_LEVEL = 4; //development related debug
        public static int debugLevel = 0;

        public CmonLogger(String testRunPartition, String logFileName) {
            monitorLogger = GetLoggerInternal(testRunPartition, logFileName);
        }

        private static ILog GetLoggerInternal(String testRunPartition, String logFileName)
        {
            // Only the first call for a partition builds an appender. Later calls with the same
            // key return the stored logger, even if logFileName differs.
            if (!TRPartitionLoggerMap.ContainsKey(testRunPartition))
            {
                RollingFileAppender appender = CreateRollingFileAppender(logFileName);
                // Activating first applies the file and rolling settings before the appender is
                // attached.
                appender.ActivateOptions();
                // The logger is looked up by file name, not partition. Two partitions given the
                // same file name get the same log4net logger, and each adds its own appender to
                // it.
                TRPartitionLoggerMap.TryAdd(testRunPartition, LogManager.GetLogger(logFileName));
                
                // ILog does not expose AddAppender, so the wrapper is unwrapped to the hierarchy
                // Logger.
                Logger impl = (Logger)((ILoggerWrapper)TRPartitionLoggerMap[testRunPartition]).Logger;
                impl.AddAppender(appender);
            }
            return TRPartitionLoggerMap[testRunPartition];
        }

        private static RollingFileAppender CreateRollingFileAppender(String logFileName)
        {
            PatternLayout patternLayout = new PatternLayout();
            // The pipe separators line up with the pipes that the log methods put inside the
            // message, so each line splits into uniform fields.
            patternLayout.ConversionPattern = "%date|[%thread]|%level|%message%newline";
            patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            roller.Name = logFileName;
            roller.AppendToFile = true;
            roller.DatePattern = "yyyyMMdd";
            roller.MaximumFileSize = "10MB";
            // Size rolling at 10MB with one backup keeps at most the current file plus one older
            // file per name.
            roller.MaxSizeRollBackups = 1;
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            // The path is relative to the process working directory, in a logs folder one level
            // up.
            roller.File = ".//..//logs//" + logFileName + ".log";
            roller.Layout = patternLayout;
            return roller;
        }

        public void monitorDebugLog(String className, String method, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            // The builder is passed as an object; its text is rendered only when the layout
            // formats the event.
            monitorLogger.Debug(sb);
        }

        public void monitorInfoLog(String className, String method, String msg)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            monitorLogger.Info(sb);
        }

        public void monitorErrorLog(String className, String method, String msg)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            monitorLogger.Error(sb);
        }

        public void monitorStackTraceLog(String className, String method, String msg, Exception e)
        {
            StringBuilder sb = new StringBuilder();
            // Appending the exception object writes its full ToString text. A null exception
            // appends nothing.
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg).Append("|").Append(e);
            monitorLogger.Error(sb);
        }        
        
        // logs for a particular MonType, statsName
        public void monitorDebugLog(String className, String method, String monType, String statsName, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(monType).Append("|").Append(statsName).Append("|").Append(msg);
            monitorLogger.Debug(sb);
        }
        
        public void monitorInfoLog(String className, String method, String monType, String statsName, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(monType).Append("|").Append(statsName).Append("|").Append(msg);
            monitorLogger.Info(sb);
        }
        
        public void monitorErrorLog(String className, String method, String monType, String statsName, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(monType).Append("|").Append(statsName).Append("|").Append(msg);
            monitorLogger.Error(sb);
        }

        public void monitorStackTraceLog(String className, String method, String monType, String statsName, String msg, Exception e) {
            StringBuilder sb = new StringBuilder();
            // Unlike the shorter overload, this writes only the stack trace and throws
            // NullReferenceException when e is null.
            sb.Append(className).Append("|").Append(method).Append("|").Append(monType).Append("|").Append(statsName).Append("|").Append(msg).Append("|").Append(e.StackTrace);
            monitorLogger.Error(sb);
        }
        
        /// <summary>
        /// Static methods write to the shared general logger rather than to any partition's file.
        /// </summary>
        public static void debugLog(String className, String method, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            cmonLogger.Debug(sb);
        }
        
        public static void infoLog(String className, String method, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            cmonLogger.Info(sb);
        }
        
        public static void errorLog(String className, String method, String msg) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg);
            cmonLogger.Error(sb);
        }

        public static void stackTraceLog(String className, String method, String msg, Exception e) {
            StringBuilder sb = new StringBuilder();
            sb.Append(className).Append("|").Append(method).Append("|").Append(msg).Append("|").Append(e);
            cmonLogger.Error(sb);
        }

        public static void monitorLog(String testRun, String MonName, int seqNum, string msg)
        {
            StringBuilder sb = new StringBuilder();
            // The trace format is testRun|MonName|seqNum|msg, written at Info level.
            sb.Append(testRun).Append("|").Append(MonName).Append("|").Append(seqNum).Append("|").Append(msg);
            cmonTraceLogger.Info(sb);
        }

        /* setters and getters */
        public long getErrorDumpTime()
        {
            // Returns 30 until the setter runs, then milliseconds.
            return errorDumpTime;
        }

        public void setErrorDumpTime(long errorTime)
        {
            // Treats the argument as minutes, for example 30 becomes 1,800,000.
            errorTime = (long)TimeSpan.FromMinutes(errorTime).TotalMilliseconds;
            errorDumpTime = errorTime;
        }
    }
}
