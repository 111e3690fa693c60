using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

using Gnu.Getopt;
using CyreRa.common;

/**
 * PostgreSQL access log monitor (cm_postgres_accesslog).
 * Tails the PostgreSQL log file (log_min_duration_statement / log_statement output), follows its rollover, and sends
 * one line per log record with the fields of the configuration (POSTGRESS_LOGS of the -Y configuration or of
 * sys/PostgreSQLAccessLogConfiguration.json) cut out of it by their StartPattern / EndPattern.
 *
 * Options: -F <log file with path> or -f <file name, may hold * and ?> with -l <directory> (the newest matching file is tailed),
 * -i <interval>, -r <rollover check interval>, -s <split by: a character or space/newline/carriagereturn>,
 * -L <log type: how the lines of one record are joined: space/nospace/multispace/newline/carriagereturn/newlinecarriagereturn>,
 * -Q <1/0: send the auto_explain plan records>, -x <read size in KB>, -Y <configuration JSON, URL encoded>, -H <server>, -D <debug level>.
 */
namespace CyreRa.postgreSQL.logs
{
    public class PostgreSQLAccessLog : Generic_monitor
    {
        private string className = "PostgreSQLAccessLog";
        private PostgreSQLLogProperty logProperty;
        private PostgreSQLLogConfiguration logConfig;
        private LogFileInfo logFileInfo;

        // record being read: its first line and the continuation lines (starting with a tab or blank)
        private StringBuilder pendingRecord = null;
        private long lastRollOverCheckTime = 0;

        // file read before an error closed it, and how far
        private string lastFile = null;
        private long lastOffset = 0;
        private long recordCount = 0;

        public PostgreSQLAccessLog(MonParameters monParameters, CmonUtils cmonUtils, MonitorExecutor monExecutor)
        {
            ce = "PostgreSQLAccessLog";
            monType = "postgres";
            statsType = "access_log";
            this.monParameters = monParameters;
            this.cmonUtils = cmonUtils;
            this.monExecutor = monExecutor;
            strTestRun = monParameters.getTestRun();
            partitionID = monParameters.getMonPartitionID();
            if (monParameters.getClientSocket() != null)
            {
                socket = monParameters.getClientSocket();
                stream = socket.GetStream();
            }
            logProperty = new PostgreSQLLogProperty(monParameters.getFrequency());

            string connID = strTestRun + "_" + partitionID;
            string testRunName = "TR" + strTestRun;
            cmonLogger = new CmonLogger(connID, testRunName);
        }

        public override void startMonitorThread()
        {
            string methodName = "startMonitorThread";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorDebugLog(ce, methodName, monType, statsType, "Method Called. Argument to be parsed by monitor - " + monParameters.getCmdArgs());
            }
            try
            {
                string cmdArgs = monParameters.getCmdArgs();
                int argIdx = cmdArgs.IndexOf(TalvaRen.CM_POSTRESS_ACCESSLOG, StringComparison.CurrentCultureIgnoreCase);
                List<string> argList = CmonUtils.getCommandTokensList(argIdx >= 0 ? cmdArgs.Substring(argIdx + TalvaRen.CM_POSTRESS_ACCESSLOG.Length) : cmdArgs);
                if (!parseOption(argList))
                {
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    return;
                }

                PostgreSQLLogParser logParser = new PostgreSQLLogParser(cmonLogger, debugLevel);
                logConfig = logParser.parseConfigFile(logProperty.getConfig());
                if (logConfig == null || logConfig.getMetricMetaDataList().Count == 0)
                {
                    logErrorMsg("ERR_E110", "Error in reading the " + PostgresSQLLogConstants.POSTGRESS_LOGS + " configuration" + (logProperty.getConfig().Length > 0 ? "." : " file " + PostgresSQLLogConstants.POSTGRESS_CONFIGURATION_FILE + "."));
                    closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                    return;
                }

                if (monExecutor == null)
                {
                    monitorThread = new Thread(runMonitor);
                    monitorThread.Name = ce + "_" + logProperty.getFileName();
                    monitorThread.Start();
                }
                else
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Thread not started as called from LPSMonExecutor");
                    }
                    runMonitor();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, monType, statsType, "Exception in start monitor thread.", e);
                closeResource();
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            }
        }

        public bool parseOption(List<string> args)
        {
            string methodName = "parseOption";
            try
            {
                LongOpt[] opts = new LongOpt[]
                {
                    new LongOpt("fileName", Argument.Required, null, 'f'),
                    new LongOpt("filePath", Argument.Required, null, 'l'),
                    new LongOpt("fileNameWithPath", Argument.Required, null, 'F'),
                    new LongOpt("interval", Argument.Required, null, 'i'),
                    new LongOpt("rollOverTime", Argument.Required, null, 'r'),
                    new LongOpt("splitBy", Argument.Required, null, 's'),
                    new LongOpt("logType", Argument.Required, null, 'L'),
                    new LongOpt("queryPlan", Argument.Required, null, 'Q'),
                    new LongOpt("size", Argument.Required, null, 'x'),
                    new LongOpt("monConfig", Argument.Required, null, 'Y'),
                    new LongOpt("server", Argument.Required, null, 'H'),
                    new LongOpt("debugLevel", Argument.Required, null, 'D')
                };

                Getopt g = new Getopt(ce, args.ToArray(), "f:l:F:i:r:s:L:Q:x:Y:H:D:", opts);
                int c;
                while ((c = g.getopt()) != -1)
                {
                    switch (c)
                    {
                        case 'f':
                            logProperty.setFileName(g.Optarg);
                            break;
                        case 'l':
                            logProperty.setFilePath(g.Optarg);
                            break;
                        case 'F':
                            logProperty.setFileNameWithPath(g.Optarg);
                            break;
                        case 'i':
                            long interval = cmonUtils.ValidateInterval(g.Optarg);
                            if (interval > 0)
                            {
                                logProperty.setInterval(interval);
                            }
                            break;
                        case 'r':
                            long rollOverTime = cmonUtils.ValidateInterval(g.Optarg);
                            if (rollOverTime > 0)
                            {
                                logProperty.setFileRolloverTime(rollOverTime);
                            }
                            break;
                        case 's':
                            logProperty.setSpiltBy(toSplitChar(g.Optarg));
                            break;
                        case 'L':
                            logProperty.setLogType(g.Optarg);
                            break;
                        case 'Q':
                            logProperty.setPlanEnable(g.Optarg.Trim().Equals("1"));
                            break;
                        case 'x':
                            int size = int.Parse(g.Optarg);
                            if (size > 0)
                            {
                                logProperty.setSize(size * logProperty.getKBToBytes());
                            }
                            break;
                        case 'Y':
                            logProperty.setConfig(HttpUtility.UrlDecode(g.Optarg));
                            break;
                        case 'H':
                            logProperty.setServerName(g.Optarg);
                            break;
                        case 'D':
                            debugLevel = Convert.ToInt32(g.Optarg);
                            break;
                        default:
                            break;
                    }
                }

                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Monitor Arguments - " + logProperty.ToString() + ", file = " + logProperty.getFileNameWithPath() + logProperty.getFilePath() + " " + logProperty.getFileName() + ", interval = " + logProperty.getInterval() + ", rollover time = " + logProperty.getFileRolloverTime() + ", size = " + logProperty.getSize());
                }

                if (logProperty.getFileNameWithPath().Length == 0 && logProperty.getFileName().Length == 0)
                {
                    logErrorMsg("ERR_E158", "Mandatory option [-F/--fileNameWithPath] or [-f/--fileName] is required.");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, monType, statsType, "Error in parsing options.", e);
                logErrorMsg("ERR_E270", e.Message);
                return false;
            }
        }

        private static char toSplitChar(string splitBy)
        {
            if (splitBy.Equals(PostgresSQLLogConstants.NEWLINE, StringComparison.CurrentCultureIgnoreCase))
            {
                return '\n';
            }
            if (splitBy.Equals(PostgresSQLLogConstants.CARRAIGE_RETURN, StringComparison.CurrentCultureIgnoreCase))
            {
                return '\r';
            }
            if (splitBy.Length == 0 || splitBy.Equals(PostgresSQLLogConstants.SPACE, StringComparison.CurrentCultureIgnoreCase)
                || splitBy.Equals(PostgresSQLLogConstants.MULTISPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                return ' ';
            }
            if (splitBy.Equals("\\t") || splitBy.Equals("tab", StringComparison.CurrentCultureIgnoreCase))
            {
                return '\t';
            }
            return splitBy[0];
        }

        private void runMonitor()
        {
            string methodName = "runMonitor";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Method Called.");
            }

            try
            {
                while (!isMonClosed)
                {
                    if (isTestOver())
                    {
                        if (debugLevel >= CmonLogger.INFO)
                        {
                            cmonLogger.monitorDebugLog(ce, methodName, monType, statsType, "Test is over = " + strTestRun);
                        }
                        break;
                    }

                    long startTime = CmonUtils.getCurrentMilliSeconds();
                    try
                    {
                        if (logFileInfo == null)
                        {
                            openLogFile();
                        }
                        else
                        {
                            checkRollOver();
                        }

                        readNewData();
                        flushPendingRecord();
                    }
                    catch (Exception e)
                    {
                        cmonLogger.monitorStackTraceLog(ce, methodName, monType, statsType, "Error in reading log file.", e);
                        closeLogFile();
                        if (!checkAndUpdateRetryCount(e.Message, TalvaRen.MONITOR_RETRY, startTime, logProperty.getInterval()))
                        {
                            closeResource();
                            return;
                        }
                        continue;
                    }
                    sleepForInterval(startTime, logProperty.getInterval());
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, monType, statsType, "Exception in running monitor.", e);
            }
            closeResource();
            closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
        }

        /**
         * The file to tail: -F as given, else -f in -l; with * or ? in the name the newest matching file. Null when there is none.
         */
        private string findLogFile()
        {
            if (logProperty.getFileNameWithPath() != null && logProperty.getFileNameWithPath().Length > 0)
            {
                return File.Exists(logProperty.getFileNameWithPath()) ? logProperty.getFileNameWithPath() : null;
            }

            string dir = logProperty.getFilePath() != null && logProperty.getFilePath().Length > 0 ? logProperty.getFilePath() : ".";
            string fileName = logProperty.getFileName();
            if (fileName.IndexOf('*') < 0 && fileName.IndexOf('?') < 0)
            {
                string file = Path.Combine(dir, fileName);
                return File.Exists(file) ? file : null;
            }

            if (!Directory.Exists(dir))
            {
                return null;
            }
            string newestFile = null;
            DateTime newestTime = DateTime.MinValue;
            foreach (string file in Directory.GetFiles(dir, fileName))
            {
                DateTime writeTime = File.GetLastWriteTimeUtc(file);
                if (newestFile == null || writeTime > newestTime || (writeTime == newestTime && string.CompareOrdinal(file, newestFile) > 0))
                {
                    newestFile = file;
                    newestTime = writeTime;
                }
            }
            return newestFile;
        }

        // first file: read from its end, only the statements logged from now on are sent; after an error the same file is
        // read on from where it was left, another one from its start
        private void openLogFile()
        {
            string methodName = "openLogFile";
            string file = findLogFile();
            if (file == null)
            {
                throw new FileNotFoundException("PostgreSQL log file [" + (logProperty.getFileNameWithPath().Length > 0 ? logProperty.getFileNameWithPath() : Path.Combine(logProperty.getFilePath(), logProperty.getFileName())) + "] not found.");
            }

            LogFileInfo fileInfo = new LogFileInfo(cmonLogger, debugLevel, file);
            if (!fileInfo.createRAFObj())
            {
                throw new IOException("Unable to open PostgreSQL log file [" + file + "].");
            }
            long length = fileInfo.getRafLogFile().Length;
            if (lastFile == null)
            {
                fileInfo.setOffset(length);
            }
            else if (lastFile.Equals(fileInfo.getFileNameWithPath().FullName) && lastOffset <= length)
            {
                fileInfo.setOffset(lastOffset);
            }
            else
            {
                fileInfo.setOffset(0);
            }
            logFileInfo = fileInfo;
            lastRollOverCheckTime = CmonUtils.getCurrentMilliSeconds();

            cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Tailing PostgreSQL log file [" + file + "] from offset " + logFileInfo.getOffset());
        }

        /**
         * Every rollover time: a newer file (by name pattern), or the same file shorter than what was read (truncated, or moved
         * and created again), is read from its start once the rest of the current one is read.
         */
        private void checkRollOver()
        {
            string methodName = "checkRollOver";
            long now = CmonUtils.getCurrentMilliSeconds();
            if (now - lastRollOverCheckTime < logProperty.getFileRolloverTime())
            {
                return;
            }
            lastRollOverCheckTime = now;

            string file = findLogFile();
            if (file == null)
            {
                return;
            }

            string currentFile = logFileInfo.getFileNameWithPath().FullName;
            bool isNewFile = !Path.GetFullPath(file).Equals(currentFile);
            if (!isNewFile)
            {
                readNewData();
                long pathLength = new FileInfo(file).Length;
                if (pathLength >= logFileInfo.getOffset() && pathLength >= logFileInfo.getRafLogFile().Length)
                {
                    return;
                }
            }
            else
            {
                readNewData();
            }
            flushPendingRecord();

            FileStream newRafLogFile = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            logFileInfo.setFileNameWithPath(new FileInfo(file));
            logFileInfo.resetForNewFile(newRafLogFile, 0, methodName);
            logFileInfo.setRollOverCounter(logFileInfo.getRollOverCounter() + 1);

            cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Log file rolled over [" + currentFile + "] -> [" + file + "], rollover count = " + logFileInfo.getRollOverCounter());
        }

        // reads the complete lines written since the offset, in chunks of the read size
        private void readNewData()
        {
            string methodName = "readNewData";
            FileStream rafLogFile = logFileInfo.getRafLogFile();
            long length = rafLogFile.Length;
            if (length < logFileInfo.getOffset())
            {
                cmonLogger.monitorInfoLog(ce, methodName, monType, statsType, "Log file [" + logFileInfo.getFileNameWithPath() + "] truncated to " + length + " bytes, reading from start.");
                logFileInfo.setOffset(0);
            }

            int readSize = Math.Max(logProperty.getSize(), 1024);
            byte[] buffer = new byte[readSize];
            while (!isMonClosed && logFileInfo.getOffset() < rafLogFile.Length)
            {
                rafLogFile.Seek(logFileInfo.getOffset(), SeekOrigin.Begin);
                int toRead = (int)Math.Min(readSize, rafLogFile.Length - logFileInfo.getOffset());
                int read = 0;
                while (read < toRead)
                {
                    int n = rafLogFile.Read(buffer, read, toRead - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                if (read <= 0)
                {
                    break;
                }

                int lastNewLine = Array.LastIndexOf(buffer, (byte)'\n', read - 1);
                int consumed;
                if (lastNewLine >= 0)
                {
                    consumed = lastNewLine + 1;
                }
                else if (read == readSize)
                {
                    consumed = read; // a line longer than the read size
                }
                else
                {
                    break; // the end of the line is not written yet
                }

                string text = Encoding.UTF8.GetString(buffer, 0, consumed);
                logFileInfo.setOffset(logFileInfo.getOffset() + consumed);
                if (logFileInfo.getFirstTime())
                {
                    logFileInfo.setFirstTime(false);
                }

                foreach (string line in text.Split('\n'))
                {
                    processLine(line.TrimEnd('\r'));
                }
            }
        }

        private void processLine(string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            if ((line[0] == '\t' || line[0] == ' ') && pendingRecord != null)
            {
                pendingRecord.Append(getLineJoin()).Append(line.TrimStart('\t', ' '));
                return;
            }
            flushPendingRecord();
            pendingRecord = new StringBuilder(line);
        }

        private string getLineJoin()
        {
            string logType = logProperty.getLogType();
            if (logType.Equals(PostgresSQLLogConstants.NOSPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                return "";
            }
            if (logType.Equals(PostgresSQLLogConstants.NEWLINE, StringComparison.CurrentCultureIgnoreCase))
            {
                return "\n";
            }
            if (logType.Equals(PostgresSQLLogConstants.CARRAIGE_RETURN, StringComparison.CurrentCultureIgnoreCase))
            {
                return "\r";
            }
            if (logType.Equals(PostgresSQLLogConstants.NEWLINE_CARRAIGE_RETURN, StringComparison.CurrentCultureIgnoreCase))
            {
                return "\r\n";
            }
            return " ";
        }

        private void flushPendingRecord()
        {
            if (pendingRecord == null)
            {
                return;
            }
            string record = pendingRecord.ToString();
            pendingRecord = null;
            if (logProperty.getLogType().Equals(PostgresSQLLogConstants.MULTISPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                record = Regex.Replace(record, "[ \\t]{2,}", " ");
            }
            processRecord(record);
        }

        private void processRecord(string record)
        {
            string methodName = "processRecord";
            try
            {
                if (!logProperty.getIsPlanEnable() && record.IndexOf("plan:", StringComparison.Ordinal) >= 0)
                {
                    return;
                }

                PostgreSQLDataModel dataModel = new PostgreSQLDataModel(cmonLogger, logConfig.getMetricMetaDataList(), debugLevel, logConfig.getDataSepeartor());
                List<PostgreSQLLogMetricInfo> derivedList = new List<PostgreSQLLogMetricInfo>();
                foreach (PostgreSQLLogMetricInfo metricInfo in logConfig.getMetricMetaDataList())
                {
                    if (!metricInfo.isFetchData())
                    {
                        derivedList.Add(metricInfo);
                        continue;
                    }

                    string data = extractValue(record, metricInfo);
                    if (data == null)
                    {
                        if (metricInfo.getAlternateVal() == null)
                        {
                            // a field without alternate value is required: this record is not a statement of the configuration
                            if (debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                cmonLogger.monitorDebugLog(ce, methodName, monType, statsType, "Record skipped, [" + metricInfo.getStartPattern() + "] not found - " + record);
                            }
                            return;
                        }
                        data = metricInfo.getAlternateVal();
                    }
                    else
                    {
                        data = processValue(metricInfo, data);
                    }
                    dataModel.setData(metricInfo.getDestID(), data);
                }

                foreach (PostgreSQLLogMetricInfo metricInfo in derivedList)
                {
                    string data = getDerivedValue(metricInfo, dataModel);
                    if (data == null)
                    {
                        data = metricInfo.getAlternateVal() != null ? metricInfo.getAlternateVal() : "NaN";
                    }
                    dataModel.setData(metricInfo.getDestID(), data);
                }

                string result = dataModel.printResult();
                if (result != null)
                {
                    recordCount++;
                    sendData(result + "\n");
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, methodName, monType, statsType, "Error in processing log record [" + record + "] - " + e);
            }
        }

        /**
         * The text after StartPattern (or from it, unless SkipStartPatternLen) up to EndPattern; EndPattern may be space, multispace
         * (two or more blanks), newline, carriagereturn, newlinecarriagereturn or nospace (the rest of the record); an empty one ends
         * at the split by character. Null when StartPattern is not in the record.
         */
        private string extractValue(string record, PostgreSQLLogMetricInfo metricInfo)
        {
            string startPattern = metricInfo.getStartPattern() ?? "";
            int begin = 0;
            if (startPattern.Length > 0)
            {
                int idx = record.IndexOf(startPattern, StringComparison.Ordinal);
                if (idx < 0)
                {
                    return null;
                }
                begin = metricInfo.isSkipStartPattern() ? idx + startPattern.Length : idx;
            }

            string endPattern = metricInfo.getEndPattern() ?? "";
            int end;
            if (endPattern.Length == 0)
            {
                end = record.IndexOf(logProperty.getSpiltBy(), begin);
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.SPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                end = record.IndexOf(' ', begin);
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.MULTISPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                Match match = new Regex("[ \\t]{2,}").Match(record, begin);
                end = match.Success ? match.Index : -1;
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.NEWLINE, StringComparison.CurrentCultureIgnoreCase))
            {
                end = record.IndexOf('\n', begin);
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.CARRAIGE_RETURN, StringComparison.CurrentCultureIgnoreCase))
            {
                end = record.IndexOf('\r', begin);
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.NEWLINE_CARRAIGE_RETURN, StringComparison.CurrentCultureIgnoreCase))
            {
                end = record.IndexOf("\r\n", begin, StringComparison.Ordinal);
            }
            else if (endPattern.Equals(PostgresSQLLogConstants.NOSPACE, StringComparison.CurrentCultureIgnoreCase))
            {
                end = -1;
            }
            else
            {
                end = record.IndexOf(endPattern, begin, StringComparison.Ordinal);
            }
            if (end < 0)
            {
                end = record.Length;
            }
            return record.Substring(begin, end - begin);
        }

        private string processValue(PostgreSQLLogMetricInfo metricInfo, string data)
        {
            if (metricInfo.getDecode())
            {
                data = HttpUtility.UrlDecode(data);
            }
            if (metricInfo.getHtmlDecode())
            {
                data = HttpUtility.HtmlDecode(data);
            }
            foreach (string replaceBy in metricInfo.getReplaceBy())
            {
                string[] replaceValue = HttpUtility.UrlDecode(replaceBy).Split(new char[] { ':' }, 2);
                if (replaceValue.Length == 2 && replaceValue[0].Length > 0)
                {
                    data = data.Replace(replaceValue[0], replaceValue[1]);
                }
            }
            if (metricInfo.isConvertDigest())
            {
                if (metricInfo.getDigestArr().Count > 0)
                {
                    foreach (string digest in metricInfo.getDigestArr())
                    {
                        data = Regex.Replace(data, digest, metricInfo.getReplDigestChar());
                    }
                }
                else
                {
                    data = Regex.Replace(data, "'(?:[^']|'')*'", metricInfo.getReplDigestChar());
                    data = Regex.Replace(data, "\\b\\d+(\\.\\d+)?\\b", metricInfo.getReplDigestChar());
                }
            }

            double number;
            bool isScaled = (metricInfo.getMultiplyBy() > 0 && metricInfo.getMultiplyBy() != 1) || (metricInfo.getDivideBy() > 0 && metricInfo.getDivideBy() != 1)
                || metricInfo.getAddBy() != 0 || metricInfo.getSubBy() != 0;
            if (isScaled && double.TryParse(data.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                if (metricInfo.getMultiplyBy() > 0)
                {
                    number = number * metricInfo.getMultiplyBy();
                }
                if (metricInfo.getDivideBy() > 0)
                {
                    number = number / metricInfo.getDivideBy();
                }
                number = number + metricInfo.getAddBy() - metricInfo.getSubBy();
                data = number.ToString("0.###", CultureInfo.InvariantCulture);
            }

            if (metricInfo.getPrefixAppend() != null && metricInfo.getPrefixAppend().Length > 0)
            {
                data = metricInfo.getPrefixAppend() + data;
            }
            if (metricInfo.getMaxSize() > 0 && data.Length > metricInfo.getMaxSize())
            {
                data = data.Substring(0, metricInfo.getMaxSize());
            }
            if (metricInfo.isEncodeStatus())
            {
                data = HttpUtility.UrlEncode(data.Trim());
            }
            return data;
        }

        // metrics not fetched from the record: MD5 or hash code of another field, or a formula over the fields ($n$)
        private string getDerivedValue(PostgreSQLLogMetricInfo metricInfo, PostgreSQLDataModel dataModel)
        {
            string methodName = "getDerivedValue";
            try
            {
                Dictionary<int, string> dataMap = dataModel.getDataMap();
                string data = null;
                if (metricInfo.isConvertToMD5() && metricInfo.getConvertToMD5ID() >= 0)
                {
                    if (!dataMap.TryGetValue(metricInfo.getConvertToMD5ID(), out data))
                    {
                        return null;
                    }
                    using (MD5 md5 = MD5.Create())
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(data)))
                        {
                            builder.Append(b.ToString("X2"));
                        }
                        return builder.ToString();
                    }
                }
                if (metricInfo.isConvertToHashCode() && metricInfo.getHashcodeID() >= 0)
                {
                    if (!dataMap.TryGetValue(metricInfo.getHashcodeID(), out data))
                    {
                        return null;
                    }
                    int hash = 0;
                    unchecked
                    {
                        foreach (char ch in data)
                        {
                            hash = 31 * hash + ch;
                        }
                    }
                    return hash.ToString();
                }
                if (metricInfo.getFormula() != null && metricInfo.getFormula().Trim().Length > 0)
                {
                    string expression = Regex.Replace(metricInfo.getFormula(), "\\$(\\d+)\\$", m =>
                    {
                        string value = null;
                        double number;
                        dataMap.TryGetValue(Convert.ToInt32(m.Groups[1].Value), out value);
                        return (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) ? "(" + number.ToString("R", CultureInfo.InvariantCulture) + ")" : "(0)";
                    });
                    double result = Convert.ToDouble(new DataTable().Compute(expression, ""), CultureInfo.InvariantCulture);
                    return (double.IsNaN(result) || double.IsInfinity(result)) ? "0" : result.ToString("0.###", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(ce, methodName, monType, statsType, "Error in deriving value of destination " + metricInfo.getDestID() + " - " + e.Message);
            }
            return null;
        }

        private void closeLogFile()
        {
            if (logFileInfo != null)
            {
                lastFile = logFileInfo.getFileNameWithPath().FullName;
                lastOffset = logFileInfo.getOffset();
                logFileInfo.closeRAFObject(className);
                logFileInfo = null;
            }
            pendingRecord = null;
        }

        public void closeResource()
        {
            string methodName = "closeResource";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(ce, methodName, monType, statsType, "Method Called. Records sent = " + recordCount);
            }
            try
            {
                closeLogFile();
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(ce, methodName, monType, statsType, "Exception in closing log file.", e);
            }
        }
    }
}
