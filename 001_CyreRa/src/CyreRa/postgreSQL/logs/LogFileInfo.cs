/*
 * Holds the reading state for one followed log file: its path, an open read-only stream, a byte
 * offset, a first-time flag and a roll-over counter, which callers read and set through the
 * getters and setters. createRAFObj opens a stream for the current path and sets the offset to 0.
 * resetForNewFile closes the old stream, takes a stream the caller has opened, and restores offset
 * 0 and the first-time flag. closeRAFObject closes the stream. Errors are logged through the
 * shared logger and returned as false or swallowed rather than thrown.
 */
using System;
using System.IO;

namespace CyreRa.postgreSQL.logs
{
    class LogFileInfo
    {
        private String className = "LogFileInfo";
        private FileInfo fileNameWithPath;
        private FileStream rafLogFile = null;
        private bool isFirstTime = true;
        /// <summary>
        /// Only stored here; nothing in this class increments it, so callers keep the count through
        /// setRollOverCounter.
        /// </summary>
        private long rollOverCounter = 0L;
        /// <summary>
        /// Stays long.MaxValue until createRAFObj or resetForNewFile sets it to 0, or a caller
        /// changes it through setOffset.
        /// </summary>
        private long offset = long.MaxValue;
        private CmonLogger cmonLogger = null;
        private int debugLevel = 0;
        private String logPrefix = "";

        public LogFileInfo(CmonLogger cmonLogger, int debugLevel, String file)
        {
            this.cmonLogger = cmonLogger;
            this.debugLevel = debugLevel;
            // The raw path string is the prefix of every log message, so each message names its
            // file.
            this.logPrefix = file;
            this.fileNameWithPath = new FileInfo(file);
        }

        public Boolean getFirstTime()
        {
            return isFirstTime;
        }

        public void setFirstTime(Boolean isFirstTime)
        {
            this.isFirstTime = isFirstTime;
        }

        public long getOffset()
        {
            return offset;
        }

        public void setOffset(long offset)
        {
            this.offset = offset;
        }

        public void setFileNameWithPath(FileInfo fileNameWithPath)
        {
            this.fileNameWithPath = fileNameWithPath;
        }

        public void setRafLogFile(FileStream rafLogFile)
        {
            this.rafLogFile = rafLogFile;
        }

        public FileInfo getFileNameWithPath()
        {
            return fileNameWithPath;
        }

        public FileStream getRafLogFile()
        {
            return rafLogFile;
        }

        public long getRollOverCounter()
        {
            return rollOverCounter;
        }

        public void setRollOverCounter(long rollOverCounter)
        {
            this.rollOverCounter = rollOverCounter;
        }

        public Boolean createRAFObj()
        {
            String Method = "createRAFObj";
            try
            {
                if (debugLevel > 0)
                {
                    cmonLogger.monitorDebugLog(className, Method, logPrefix + " fileNameWithPath.FullName - " + fileNameWithPath.FullName);
                }
                // The stream is read-only, but sharing ReadWrite and Delete lets the writing
                // process keep appending and lets the file be renamed or deleted while this handle
                // is open.
                rafLogFile = new FileStream(fileNameWithPath.FullName,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                this.offset = 0;
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, Method,
                        logPrefix + "Error in create random access file object for file [" + fileNameWithPath + "] Error: " + e);
                // On failure rafLogFile keeps its previous value and offset is left unchanged.
                return false;
            }
        }

        public void resetForNewFile(FileStream newRafLogFile, int hedNum, String calledFrom)
        {
            String Method = "resetForNewFile";
            cmonLogger.monitorDebugLog(className, Method,
                                         logPrefix + "Method started from - " + calledFrom);
            try
            {
                // If Close throws, the catch skips the swap, so the old stream, offset and
                // first-time flag all stay as they were.
                if (rafLogFile != null)
                {
                    rafLogFile.Close();
                }

                rafLogFile = null;
                rafLogFile = newRafLogFile;
                this.offset = 0;
                this.isFirstTime = true;
            }
            catch (Exception)
            {
                cmonLogger.monitorErrorLog(className, Method,
                        logPrefix + "Error in reset file [" + fileNameWithPath + "]");
            }
        }

        public Boolean closeRAFObject(String calledFrom)
        {
            String Method = "closeRAFObject";
            cmonLogger.monitorInfoLog(className, Method, logPrefix + "Method Called from " + calledFrom);
            try
            {
                if (rafLogFile != null)
                {
                    // The field is not cleared, so getRafLogFile still returns the closed stream
                    // afterwards; a null field counts as success.
                    rafLogFile.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, Method,
                        logPrefix + "Error in closing RandomAccessFile Object for file [ " + fileNameWithPath + " ] Error - " + e);
                return false;
            }
        }

        /// <summary>
        /// This is a plain method, not an override of object.ToString, so string concatenation and
        /// formatting of this object do not call it.
        /// </summary>
        public String toString()
        {
            return "LogFileInfo [className=" + className + ", fileNameWithPath=" + fileNameWithPath + ", rafLogFile=" + rafLogFile + ", isFirstTime=" + isFirstTime + ", rollOverCounter=" + rollOverCounter + ", offset=" + offset + ", debugLevel=" + debugLevel + "]";
        }

    }
}
