/*
 * Watches one directory for new files whose names match a wildcard and streams them to a client
 * over one of two output channels. genNewFilesStart must run first: it parses the stabilization
 * options, resolves the directory, records the files already there in existFileList and replies
 * with their count. Each later getNewFiles call lists the directory again and treats any matching
 * file missing from that record as new. Depending on the options, it can wait for the file to stop
 * growing or to end with a matching last line. It then sends a header naming the files, followed
 * by each file's length, path and raw bytes. Files that never settle are withheld and dropped from
 * the record, so a later call offers them again.
 */
using CyreRa.common;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyreRa
{
    /// <summary>
    /// Keeps per-watch state in fields across calls: the pattern, the resolved directory, the set
    /// of already reported paths and the stabilization settings. One instance therefore tracks one
    /// watched directory, and genNewFilesStart replaces the record of existing files each time it
    /// succeeds.
    /// </summary>
    class ServerSendNewFile
    {
        /// <summary>
        /// Output channel used when the instance was built with a Server; see sendOutput.
        /// </summary>
        private CheckMonExecutor checkMonExecuter;

        /// <summary>
        /// Output channel used when the instance was built with a RunCommandExecutor, leaving
        /// server null.
        /// </summary>
        private RunCommandExecutor executor;

        /// <summary>
        /// Only tested for null to choose the output channel; no member of it is called here.
        /// </summary>
        private Server server;

        private CmonUtils dordatorUtils;

        private String className = "ServerSendNewFile";

        /// <summary>
        /// Wildcard file-name pattern stored by genNewFilesStart and turned into an anchored regex
        /// on every getNewFiles call; only '*' acts as a wildcard.
        /// </summary>
        private String filePattern;

        /// <summary>
        /// Full paths already reported or sent. A listed file counts as new only if its path is
        /// absent here. Null until genNewFilesStart reaches an existing absolute directory.
        /// </summary>
        private List<string> existFileList;

        /// <summary>
        /// Watched directory, held as a FileInfo only for its FullName, which getNewFiles turns
        /// back into a DirectoryInfo.
        /// </summary>
        private FileInfo dirFileObj;

        /// <summary>
        /// Mode codes matching the first comma-separated option. Any mode other than CHECK_SIZE or
        /// CHECK_Pattern sends new files without waiting.
        /// </summary>
        private static readonly int DO_NOT_CHECK = 0;

        private static readonly int CHECK_SIZE = 1;

        private static readonly int CHECK_Pattern = 2;

        /// <summary>
        /// Built from the second option field in pattern mode; stays null if no pattern was given.
        /// </summary>
        private PatternMatcher matcher;
        /// <summary>
        /// These settings keep their values between parseOptions calls, and parts missing from the
        /// options are not reset.
        /// </summary>
        private int stablizationMode = DO_NOT_CHECK;
        /// <summary>
        /// Interval is in milliseconds because it goes straight to Thread.Sleep. maxLimit is the
        /// number of sleep-and-check passes, so the longest wait is interval times maxLimit: 100
        /// seconds with these starting values.
        /// </summary>
        private int interval = 10000;
        private int maxLimit = 10;
        private String lastLinePattern = "";

        /// <summary>
        /// Inbound constructor. Storing a non-null server makes sendOutput and
        /// sendOutputUsingByteBuffer write through checkMonExecuter.
        /// </summary>
        public ServerSendNewFile(Server server, CheckMonExecutor checkMonExecuter, CmonUtils dordatorUtils)
        {
            CmonLogger.infoLog(className, "ServerSendNewFile", "Method called for inbound.");
            this.server = server;
            this.checkMonExecuter = checkMonExecuter;
        }

        /// <summary>
        /// Outbound constructor. server stays null, so all output goes through executor.
        /// </summary>
        public ServerSendNewFile(RunCommandExecutor executor, CheckMonExecutor checkMonExecuter, CmonUtils dordatorUtils)
        {
            CmonLogger.infoLog(className, "ServerSendNewFile", "Method called for outbound.");
            this.executor = executor;
            this.checkMonExecuter = checkMonExecuter;
        }

        /// <summary>
        /// Returns the channel's success flag; callers treat false as a failed send and stop with
        /// Server.SEND_FAIL.
        /// </summary>
        private bool sendOutput(String message)
        {
            bool flag = false;
            if (this.server != null)
            {
                flag = this.checkMonExecuter.sendOutput(message);
            }
            else
            {
                flag = this.executor.sendOutput(message);
            }
            return flag;
        }

        // Parse the options as per not, model - option,interval,maxLimit
        // stablizationMode,intervel,maxLimit => 1,1000,7
        // lastLinePattern,interval,maxLimit => <lastLinePattern>,1000,7
        private void parseOptions(String options)
        {
            // Any failure here, such as null options making Split throw, is logged and swallowed,
            // leaving the fields as they were.
            try
            {
                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.infoLog(className, "parseOptions", "Options are = " + options);
                }
                // Splits on commas, so a pattern cannot itself contain a comma. '1,1000,7' gives
                // size mode with 1000 ms and 7 passes. '2,DONE$,500,4' gives pattern mode with
                // pattern DONE$, 500 ms and 4 passes. '2,DONE$' falls back to 1000 ms and 10
                // passes.
                String[] sp = options.Split(',');
                try
                {
                    // A non-numeric or empty first field throws here and falls back to no
                    // checking.
                    stablizationMode = Convert.ToInt32(sp[0]);
                }
                catch (Exception ex)
                {
                    CmonLogger.errorLog(className, "parseOptions", "stablizationMode should be neumeric value, setting default option = " + DO_NOT_CHECK);
                    stablizationMode = DO_NOT_CHECK;
                }
                if (stablizationMode == CHECK_SIZE)
                {
                    // Size mode needs three fields; with fewer, interval and maxLimit keep their
                    // previous values.
                    if (sp.Length > 2)
                    {
                        try
                        {
                            // If either value fails to parse, the catch resets both to 1000 and
                            // 10, even when the first one had parsed.
                            interval = Convert.ToInt32(sp[1]);
                            maxLimit = Convert.ToInt32(sp[2]);
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, "parseOptions", "interval = " + interval + ", max limit = " + maxLimit);
                            }
                        }
                        catch (Exception ex)
                        {
                            CmonLogger.errorLog(className, "parseOptions", "Interval or Max Count is given non neumeric value: " + sp[1] + " or " + sp[2] + ", Setting default value 1000 and 10");
                            interval = 1000;
                            maxLimit = 10;
                        }
                    }
                    else
                    {
                        CmonLogger.errorLog(className, "parseOptions", "Interval or Max Count Need to provide, Setting default value 1000 and 10");
                    }
                }

                if (stablizationMode == CHECK_Pattern)
                {
                    // The pattern is the second field and is later used as a regular expression by
                    // matchPattern.
                    if (sp.Length > 1)
                    {
                        lastLinePattern = sp[1];
                        matcher = new PatternMatcher(lastLinePattern);
                    }
                    else
                    {
                        // Opetion isn't set correctly, report error.
                        CmonLogger.errorLog(className, "parseOptions", "Pattern is not provided, so all fills of given directory will  be taken");
                    }
                    // Interval and limit are the third and fourth fields. Unlike size mode,
                    // leaving them out resets them to 1000 and 10.
                    if (sp.Length > 3)
                    {
                        try
                        {
                            interval = Convert.ToInt32(sp[2]);
                            maxLimit = Convert.ToInt32(sp[3]);
                        }
                        catch (Exception ex)
                        {
                            CmonLogger.errorLog(className, "parseOptions", "Interval or Max Count is given non neumeric value: " + sp[1] + " or " + sp[2] + ", Setting default value 1000 and 10");
                            interval = 1000;
                            maxLimit = 10;
                        }
                    }
                    else
                    {
                        interval = 1000;
                        maxLimit = 10;
                    }
                }
                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.debugLog(className, "parseOptions", "Following stablization mode will be applied : " + stablizationMode);
                }
            }
            catch (Exception ex)
            {
                CmonLogger.errorLog(className, "parseOptions", "Exception in parsing given options - " + ex);
            }
        }

        /// <summary>
        /// Waits for the given new files to settle. Any file that doesn't is removed from both the
        /// caller's list and existFileList, so getNewFiles sends only settled files now and finds
        /// the rest as new again on a later call. fileList is changed in place.
        /// </summary>
        private void applyOptions(List<FileInfo> fileList)
        {
            String methodName = "applyOptions";
            int stableCount = 0;
            try
            {
                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.debugLog(className, methodName, "Method called.");
                }
                // Each wrapper starts with the same size as both current and previous, so the
                // first size check compares against the size seen before the first sleep.
                List<FileInfom> fileInfoList = new List<FileInfom>();
                foreach (var fileObj in fileList)
                {
                    FileInfom fileInfomObj = new FileInfom(fileObj);
                    fileInfomObj.setCurrSize(fileObj.Length);
                    fileInfomObj.setPrevSize(fileObj.Length);
                    fileInfomObj.setLastModifiedTime(CmonUtils.getModifyFile(fileObj.LastWriteTime));
                    fileInfomObj.setStable(false);
                    fileInfoList.Add(fileInfomObj);
                }

                // With a zero or negative interval or limit no pass runs, every file stays
                // unstable and all of them are withheld.
                if (maxLimit > 0 && interval > 0)
                {
                    // Size-mode trace with interval 1000 and maxLimit 7: a 100-byte file grows to
                    // 150 during the first sleep, so pass 1 records prev 150 and keeps it
                    // unstable. At pass 2 it is still 150, not larger, so it becomes stable. A
                    // file still growing after seven passes stays unstable.
                    for (int i = 0; i < maxLimit; i++)
                    {
                        if (CmonLogger.debugLevel >= 1)
                        {
                            CmonLogger.debugLog(className, methodName, "Sleeping for "
                                    + (interval / 1000) + " Secs to stablize the file, if file is written mode. Retry Count = " + (i + 1));
                        }
                        Thread.Sleep(interval);
                        for (int fileListItr = 0; fileListItr < fileInfoList.Count(); fileListItr++)
                        {
                            // Checked before each file so a pass stops early once everything is
                            // stable. stableCount counts each file once, because stable files are
                            // skipped below.
                            if (stableCount == fileInfoList.Count())
                            {
                                if (CmonLogger.debugLevel >= 1)
                                {
                                    CmonLogger.debugLog(className, methodName, "All files are in stable mode.");
                                }
                                break;
                            }

                            FileInfom fileInfomObj = fileInfoList[fileListItr];
                            if (fileInfomObj.isStable())
                            {
                                if (CmonLogger.debugLevel >= 1)
                                {
                                    CmonLogger.debugLog(className, "applyOptions", "File - " + fileInfomObj.getFile().FullName + " is in stable mode.");
                                }
                                continue;
                            }

                            FileInfo fileObj = fileInfomObj.getFile();
                            // Refresh is needed because FileInfo caches Length and LastWriteTime
                            // from its first read; without it every check would see the starting
                            // size.
                            fileObj.Refresh();

                            fileInfomObj.setCurrSize(fileObj.Length);
                            fileInfomObj.setLastModifiedTime(CmonUtils.getModifyFile(fileObj.LastWriteTime));

                            CmonLogger.debugLog(className, methodName, "File - "
                                    + fileInfomObj.getFile().FullName + ", Curr - "
                                    + fileInfomObj.getCurrSize() + ", Prev "
                                    + fileInfomObj.getPrevSize());
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, methodName, "stablizationMode - " + stablizationMode + ", CHECK_SIZE - " + CHECK_SIZE);
                            }
                            if (stablizationMode == CHECK_SIZE)
                            {
                                // Only growth counts as unstable; an unchanged or smaller size
                                // marks the file stable.
                                if (fileInfomObj.getCurrSize() > fileInfomObj.getPrevSize())
                                {
                                    if (CmonLogger.debugLevel >= 1)
                                    {
                                        CmonLogger.debugLog(className, methodName, "File - " + fileObj.FullName + " is not stable, Prev Size = " + fileInfomObj.getPrevSize() + ", Curr Size = " + fileInfomObj.getCurrSize());
                                    }
                                    fileInfomObj.setPrevSize(fileObj.Length);
                                    fileInfomObj.setStable(false);
                                }
                                else
                                {
                                    fileInfomObj.setPrevSize(fileObj.Length);
                                    fileInfomObj.setStable(true);
                                    stableCount++;
                                    if (CmonLogger.debugLevel >= 1)
                                    {
                                        CmonLogger.debugLog(className, methodName, "Setting File - " + fileInfomObj.getFile().FullName + " is in stable mode.");
                                    }
                                }
                            }

                            if (stablizationMode == CHECK_Pattern)
                            {
                                // Pattern mode ignores size: the file becomes stable as soon as
                                // its last non-blank line matches.
                                string lastLine = getlastLine(fileObj);

                                PatternMatcher patternObj = matcher;
                                if (matchPattern(lastLine, patternObj))
                                {
                                    if (CmonLogger.debugLevel >= 1)
                                    {
                                        CmonLogger.debugLog(className, methodName, "Last Line pattern is matched for file - " + fileObj.FullName);
                                    }
                                    fileInfomObj.setStable(true);
                                    stableCount++;
                                }
                                else
                                {
                                    if (CmonLogger.debugLevel >= 1)
                                    {
                                        CmonLogger.debugLog(className, methodName, "Last Line pattern is not matched for file - " + fileObj.FullName);
                                    }
                                    fileInfomObj.setStable(false);
                                }
                            }
                        }

                        // Ends the retry loop before the next sleep once all files are stable.
                        if (stableCount == fileInfoList.Count())
                        {
                            break;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                for (int infolistCntr = 0; infolistCntr < fileInfoList.Count; infolistCntr++)
                {
                    FileInfom obj = fileInfoList[infolistCntr];
                    if (!(obj.isStable()))
                    {
                        // Removing the path from existFileList lets the next getNewFiles treat the
                        // file as new and try again. Removing it from fileList keeps it out of
                        // this response.
                        existFileList.Remove(obj.getFile().FullName);
                        fileList.Remove(obj.getFile());

                        if (CmonLogger.debugLevel >= 1)
                        {
                            CmonLogger.debugLog(className, methodName, "File (" + obj.getFile() + ") is not stable, removing from memory for next request");
                            CmonLogger.debugLog(className, methodName, "Memory File are -> " + existFileList);
                            CmonLogger.debugLog(className, methodName, "New File are -> " + fileList);
                        }
                    }
                    sb.Append((obj.getFile().FullName) + " -> " + (obj.isStable()) + ",");
                }

                if (CmonLogger.debugLevel >= 1)
                {
                    // The status string built above is only used for this log line.
                    CmonLogger.debugLog(className, methodName, "File stablization status are = " + sb);
                }
            }
            catch (Exception e)
            {
                // An exception here is logged and swallowed. Files removed before it stay removed,
                // and the caller sends whatever remains in fileList.
                CmonLogger.errorLog(className, methodName, "Exception caught in apply options" + e);
            }

        }
        /// <summary>
        /// Case-insensitive regex search of the line against the matcher's pattern. Unless the
        /// pattern is anchored, it may match any part of the line.
        /// </summary>
        private bool matchPattern(String line, PatternMatcher patternObj)
        {
            if (CmonLogger.debugLevel >= 1)
            {
                CmonLogger.debugLog(className, "matchPattern", "Line = " + line + " , Matcher = " + patternObj.getPatternToMatch());
            }
            string pattern = patternObj.getPatternToMatch();
            return Regex.IsMatch(line, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Reads the file backwards one byte at a time from its end to find the last line that is
        /// not blank, keeping any line breaks and whitespace after it. Returns an empty string for
        /// an empty file and null if the file can't be opened or read.
        /// </summary>
        public String getlastLine(FileInfo file)
        {
            String methodName = "getlastLine";
            try
            {
                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.debugLog(className, methodName, "Method called. File - " + file.FullName);
                }
                String lastLine = "";
                // Sharing ReadWrite and Delete lets the file be opened while another process is
                // still writing to it or removing it.
                using (FileStream fileStream = new FileStream(file.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete))
                {
                    // For an empty file this starts at -1, so the loop never runs and the result
                    // is empty.
                    long cursorPos = fileStream.Length - 1;
                    StringBuilder sb = new StringBuilder();
                    // Trace for the bytes 'a\nDONE\n': the final '\n' is appended because the
                    // buffer is still blank, then E, N, O and D are appended. At the next '\n' the
                    // buffer is non-blank, so reading stops holding 'DONE' and its line break in
                    // reverse order.
                    while (cursorPos != -1)
                    {
                        fileStream.Seek(cursorPos, System.IO.SeekOrigin.Begin);
                        int byteData = fileStream.ReadByte();
                        if (CmonLogger.debugLevel >= 2)
                        {
                            CmonLogger.debugLog(className, methodName, "Read Byte - " + byteData + ", char - " + ((char)byteData));
                        }
                        // Line breaks met while only whitespace has been read are kept, so
                        // trailing blank lines are passed over instead of ending the scan.
                        if (byteData == 10)
                        { // stop reading if we reach '\n' and we are not in blank lines
                            if (!sb.ToString().Trim().Equals(""))
                            {
                                break;
                            }
                        }
                        else if (byteData == 13 && (!sb.ToString().Trim().Equals("")))
                        { // stop reading if we reach '\r' and we are not in blank lines
                            break;
                        }
                        // Each byte becomes one char, so the text is taken byte by byte rather
                        // than decoded.
                        sb.Append((char)byteData);
                        cursorPos--;
                    }
                    string str = sb.ToString();
                    if (CmonLogger.debugLevel >= 1)
                    {
                        CmonLogger.debugLog(className, methodName, "str - " + str);
                    }
                    // Reversing turns the trace above into 'DONE\n'; the trailing break stays part
                    // of the returned line.
                    sb.Clear();

                    //Because we read from end to beginning, we need to reverse the result before outputting it
                    for (int i = str.Length - 1; i >= 0; i--)
                    {
                        sb.Append(str[i]);
                    }
                    lastLine = sb.ToString();
                }

                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.debugLog(className, methodName, "lastLine - " + lastLine);
                }
                return lastLine;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "getLastLine", "Error in reading first line of file - " + e);
                return null;
            }
        }


        /// <summary>
        /// Starts a watch: stores the pattern, applies the options, resolves filePath to a
        /// directory and records the files already there. Replies
        /// 'GetNewFilesStartRep:0;&lt;count&gt;' on success, '-1' when the resolved absolute path
        /// is not an existing directory, and '-2' when the path is still relative. Returns
        /// Server.SUCCESS for all three replies, SEND_FAIL when a reply can't be sent and FAIL on
        /// an exception.
        /// </summary>
        public int genNewFilesStart(string filePath, string pattern, string options)
        {
            String methodName = "genNewFilesStart";
            CmonLogger.debugLog(className, methodName, "Method called");
            DirectoryInfo dirObj;
            int returnValue;
            FileInfo[] files;
            try
            {
                filePattern = pattern;
                parseOptions(options);
                dirFileObj = new FileInfo(filePath); // dirFileObj used later for to fetching
                // new file, hence full path of given location is needed
                // including file name
                dirObj = new DirectoryInfo(filePath);
                // Example of the fallback: with the assembly at C:\app\bin\agent.dll and filePath
                // 'config', two GetDirectoryName calls give C:\app, and the joined path is
                // C:\app\config.
                if (!dirObj.Exists)
                {
                    // This is an hack, sometime the file path is notified as
                    // ConfigurationManager/ConfigurationManager/config
                    // and sometime its ..\config, in case later, directory doesn't
                    // exist to avoid this path is appended at the end, so the directory exists
                    // This is invoked when the agent is started via eclipse or sudo restart agent.
                    filePath = Path.GetDirectoryName(Path.GetDirectoryName(this.GetType().Assembly.Location)) + "\\" + filePath;
                    CmonLogger.debugLog(className, methodName, "File with absolute path - " + filePath);
                    dirFileObj = new FileInfo(filePath);
                    dirObj = new DirectoryInfo(filePath);
                }

                // Only rooted paths are scanned; a relative path that is still relative after the
                // fallback gets the -2 reply.
                if (Path.IsPathRooted(filePath))
                { // Absolute Path
                    if (Directory.Exists(filePath))
                    {
                        // Turns the wildcard into an anchored, case-sensitive regex: '*.log'
                        // escapes to '\*\.log' and becomes '^.*\.log$'. Every other character,
                        // including '?', stays literal.
                        pattern = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
                        files = dirObj.GetFiles().Where(s => Regex.IsMatch(s.Name, pattern)).ToArray();
                        CmonLogger.debugLog(className, methodName, "Directory containse following files = " + files);
                        // Rebuilt here, so restarting the watch forgets what was sent before. It
                        // is only created on this branch; after a -1 or -2 reply it keeps its
                        // previous value, which is null on a fresh instance.
                        existFileList = new List<string>();
                        for (var i = 0; i < files.Count(); i++)
                        {
                            existFileList.Add(files[i].FullName);
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, methodName, "File - " + files[i].FullName);
                            }
                        }

                        // The count covers matching files present now; none of them will be
                        // offered by getNewFiles.
                        if (!this.sendOutput("GetNewFilesStartRep:0;" + existFileList.Count + "\n"))
                        {
                            CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                            returnValue = Server.SEND_FAIL;
                            return returnValue;
                        }
                        if (CmonLogger.debugLevel >= 1)
                        {
                            CmonLogger.debugLog(className, methodName, "Initial existing files are - " + existFileList);
                        }

                    }
                    else
                    {
                        if (!this.sendOutput("GetNewFilesStartRep:-1;FilePath is not a directory.\n"))
                        {
                            CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                            returnValue = Server.SEND_FAIL;
                            return returnValue;
                        }
                    }
                }
                else
                { // Relative path
                    if (!this.sendOutput("GetNewFilesStartRep:-2;FilePath does not exist.\n"))
                    {
                        CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                        returnValue = Server.SEND_FAIL;
                        return returnValue;
                    }
                }

                returnValue = Server.SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, methodName, "Exception in getting get new files ", e);
                returnValue = Server.FAIL;
            }
            return returnValue;
        }

        /// <summary>
        /// Sends a raw chunk over the same channel sendOutput uses. numReadBytes tells the channel
        /// how many leading bytes of byteBuf hold data, since the caller reuses the buffer and its
        /// tail may hold older bytes.
        /// </summary>
        public bool sendOutputUsingByteBuffer(byte[] byteBuf, int numReadBytes)
        {
            bool flag = false;
            if (this.server != null)
            {
                flag = this.checkMonExecuter.sendOutputUsingByteBuffer(byteBuf, numReadBytes);
            }
            else
            {
                flag = this.executor.sendOutputUsingByteBuffer(byteBuf, numReadBytes);
            }
            return flag;
        }

        /// <summary>
        /// Reports and streams files that appeared since genNewFilesStart or since the previous
        /// call. Needs dirFileObj, filePattern and existFileList from genNewFilesStart; if that
        /// never ran, dirFileObj is null, the call throws and it returns Server.FAIL.
        /// </summary>
        public int getNewFiles()
        {
            String methodName = "getNewFiles";
            DirectoryInfo dirObj;
            List<FileInfo> outboundFilesList;
            int returnValue;
            FileInfo[] files;
            try
            {

                if (CmonLogger.debugLevel >= 1)
                {
                    CmonLogger.debugLog(className, methodName, "Method called dirFileObj - " + dirFileObj.FullName);
                }

                // The -1 and -2 replies below mirror those of genNewFilesStart, using the
                // GetNewFileResp prefix.
                if (Path.IsPathRooted(dirFileObj.FullName))
                {
                    dirObj = new DirectoryInfo(dirFileObj.FullName);
                    if (Directory.Exists(dirFileObj.FullName))
                    {
                        outboundFilesList = new List<FileInfo>();
                        if (CmonLogger.debugLevel >= 1)
                        {
                            CmonLogger.debugLog(className, methodName, "filePattern = " + filePattern);
                        }

                        // Same wildcard conversion as genNewFilesStart, rebuilt from filePattern
                        // on every call.
                        String regexPattern = "^" + Regex.Escape(filePattern).Replace("\\*", ".*") + "$";
                        files = dirObj.GetFiles().Where(s => Regex.IsMatch(s.Name, regexPattern)).ToArray();
                        if (CmonLogger.debugLevel >= 1)
                        {
                            CmonLogger.debugLog(className, methodName, "Directory contains following files = " + files.Length);
                        }
                        foreach (var tempFileObj in files)
                        {
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, methodName, "Directory contains following files = " + tempFileObj.FullName);
                            }
                            if ((File.GetAttributes(tempFileObj.FullName) & FileAttributes.Directory) != FileAttributes.Directory)
                            {

                                if (CmonLogger.debugLevel >= 1)
                                {
                                    foreach (var fn in existFileList)
                                    {
                                        CmonLogger.debugLog(className, methodName, "Status if exits in existFileList - " + existFileList.Contains(tempFileObj.FullName));

                                    }
                                }
                                // existFileList is matched by full path string. The second test
                                // compares FileInfo references, and GetFiles creates new ones on
                                // each listing.
                                if (!existFileList.Contains(tempFileObj.FullName) && !outboundFilesList.Contains(tempFileObj))
                                {
                                    if (CmonLogger.debugLevel >= 1)
                                    {

                                        CmonLogger.debugLog(className, methodName, "tempFileObj - " + tempFileObj.FullName);
                                    }
                                    outboundFilesList.Add(tempFileObj);
                                }
                            }
                        }

                        if (outboundFilesList.Count > 0)
                        {
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, methodName, "Following are new files to send: " + outboundFilesList.Count);
                                foreach (FileInfo fileObj in outboundFilesList)
                                {
                                    CmonLogger.debugLog(className, methodName, "New File - " + fileObj.FullName);
                                }
                            }
                            // Paths are recorded before stabilization so settled files aren't
                            // offered again; applyOptions takes the unstable ones back out.
                            foreach (FileInfo fileObj in outboundFilesList)
                            {
                                existFileList.Add(fileObj.FullName);
                            }
                            // May block for up to interval times maxLimit milliseconds while files
                            // settle.
                            if (stablizationMode == CHECK_Pattern || stablizationMode == CHECK_SIZE)
                            {
                                applyOptions(outboundFilesList);
                            }

                            // Header format is 'GetNewFileResp:0;<n>;name1;name2;' with bare file
                            // names; for a.log and b.log it reads
                            // 'GetNewFileResp:0;2;a.log;b.log;'. The count is taken after unstable
                            // files were removed, so if every file was withheld it reads
                            // 'GetNewFileResp:0;0;'.
                            StringBuilder fileListStbuf = new StringBuilder();
                            fileListStbuf.Append("GetNewFileResp:0;").Append(outboundFilesList.Count).Append(";");
                            foreach (var fileObj in outboundFilesList)
                            {
                                fileListStbuf.Append(fileObj.Name).Append(";");
                            }
                            fileListStbuf.Append("\n");
                            if (CmonLogger.debugLevel >= 1)
                            {
                                CmonLogger.debugLog(className, methodName, "Following message send to Client -> " + fileListStbuf);
                            }
                            if (!this.sendOutput(fileListStbuf.ToString()))
                            {
                                CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                                returnValue = Server.SEND_FAIL;
                                return returnValue;
                            }

                            // sending files
                            foreach (FileInfo fileObj in outboundFilesList)
                            {
                                // Each file is framed as 'NewFile:<length>;<full path>', then its
                                // raw bytes, then a lone line break. The length is read when the
                                // file is opened, and no more than that many bytes are sent, even
                                // if the file keeps growing.
                                using (FileStream fs = new FileStream(fileObj.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                                {
                                    if (fs.CanRead)
                                    {
                                        long fileObjLen = fs.Length;
                                        if (!this.sendOutput("NewFile:" + fileObjLen + ";" + fileObj.FullName + "\n"))
                                        {
                                            CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                                            returnValue = Server.SEND_FAIL;
                                            return returnValue;
                                        }
                                        byte[] buffer = null;
                                        // The buffer is the file length capped at 64 KiB. A
                                        // 150,000-byte file goes out as chunks of 65,536, 65,536
                                        // and 18,928 bytes. An empty file gets a zero-length
                                        // buffer, skips the loop and sends only the framing.
                                        if (fileObjLen < 64 * 1024)
                                        {
                                            buffer = new byte[fileObjLen];
                                        }
                                        else
                                        {
                                            buffer = new byte[64 * 1024];
                                        }
                                        int numReadBytes;
                                        long remainingBytes = fileObjLen;
                                        // The cast is within int range because the count is at
                                        // most the buffer length. A Read returning 0 ends the loop
                                        // before remainingBytes reaches zero.
                                        while (remainingBytes > 0 && (numReadBytes = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, remainingBytes))) != 0)
                                        {
                                            remainingBytes -= numReadBytes;
                                            sendOutputUsingByteBuffer(buffer, numReadBytes);
                                            if (CmonLogger.debugLevel >= 1)
                                            {
                                                CmonLogger.debugLog(className, methodName, "Number of bytes sent = " + numReadBytes);
                                            }
                                        }

                                        if (!this.sendOutput("\n"))
                                        {
                                            CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                                            returnValue = Server.SEND_FAIL;
                                            return returnValue;
                                        }
                                        fs.Close();
                                    }
                                    else
                                    {
                                        CmonLogger.errorLog(className, methodName, "Given file doen't have read permission -" + fileObj.FullName);
                                    }
                                }
                                if (CmonLogger.debugLevel >= 1)
                                {
                                    CmonLogger.debugLog(className, methodName, "Start reading file - " + fileObj.FullName + ", Sending to client...");
                                }
                            }
                        }
                        else
                        {
                            CmonLogger.debugLog(className, methodName, "new files are not found");
                            // Reply when nothing new matched: 'GetNewFileResp:0;0' with no
                            // trailing semicolon.
                            if (!this.sendOutput("GetNewFileResp:0;" + 0 + "\n"))
                            {
                                CmonLogger.debugLog(className, methodName, "Error in sendOutput()");
                                returnValue = Server.SEND_FAIL;
                                return returnValue;
                            }
                        }
                    }
                    else
                    {
                        if (!this.sendOutput("GetNewFileResp:-1;FilePath is not a directory.\n"))
                        {
                            CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                            returnValue = Server.SEND_FAIL;
                            return returnValue;
                        }
                    }
                }
                else
                {
                    if (!this.sendOutput("GetNewFileResp:-2;FilePath does not exist.\n"))
                    {
                        CmonLogger.errorLog(className, methodName, "Error in sendOutput()");
                        returnValue = Server.SEND_FAIL;
                        return returnValue;
                    }
                }

                returnValue = Server.SUCCESS;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, methodName, "Exception in getting get new files ", e);
                returnValue = Server.FAIL;
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Per-file record for applyOptions. It holds the FileInfo, the size seen at the previous
    /// check, the latest size, the time value from CmonUtils.getModifyFile, and whether the file
    /// has been judged stable.
    /// </summary>
    public class FileInfom
    {
        private FileInfo file;
        private long lastModifiedTime;
        /// <summary>
        /// Starts false. applyOptions sets it while checking and withholds every file where it is
        /// still false at the end.
        /// </summary>
        private bool stable;
        private long currSize;
        private long prevSize;



        public FileInfom(FileInfo file)
        {
            this.file = file;
        }

        public void setStable(bool stable)
        {
            this.stable = stable;
        }

        public void setPrevSize(long size)
        {
            this.prevSize = size;
        }

        public void setCurrSize(long size)
        {
            this.currSize = size;
        }

        public void setLastModifiedTime(long time)
        {
            this.lastModifiedTime = time;
        }

        public long getPrevSize()
        {
            return prevSize;
        }

        public long getCurrSize()
        {
            return currSize;
        }

        public FileInfo getFile()
        {
            return file;
        }

        public bool isStable()
        {
            return stable;
        }

        public long getLastModifiedTime()
        {
            return lastModifiedTime;
        }

        /// <summary>
        /// Formats every tracked field on one line.
        /// </summary>
        public override String ToString()
        {
            return "File - " + file.FullName + ", LastModifiedTime = " + lastModifiedTime
                    + ", Current Size = " + currSize + ", Previous Size = "
                    + prevSize + ", isStable = " + stable;
        }
    }
}
