/*
 * Holds one database's file I/O snapshot as strings, with separate data-file and log-file
 * counters, stall times and latencies. Setters store values as given, and tostring dumps every
 * field for debug logs. printResult takes the previous snapshot and, for data and log reads and
 * writes, derives the average kilobytes per operation between the two snapshots. It returns these
 * together with the current counters as one space-separated line of 22 values.
 */
using System;

namespace CyreRa
{
    public class MSSqlIoStats
    {
        /// <summary>
        /// Used only as the source tag when getAvgValueInKb logs an exception.
        /// </summary>
        String className = "MSSqlIoStats";

        /// <summary>
        /// Each counter starts as "0", so an object whose file id never matched still prints and
        /// parses as zeros.
        /// </summary>
        String dataFileBytesRead = "0";

        String dataFileBytesWrite = "0";

        String dataFileIoStalls = "0";

        String dataFileRead = "0";

        String dataFileWrite = "0";

        String logFileBytesRead = "0";

        String logFileBytesWrite = "0";

        String logFileIoStalls = "0";

        String logFileRead = "0";

        String logFileWrite = "0";

        String perReadIo = "0";

        String dataFileReadLatency = "0";

        String dataFileWriteLatency = "0";

        String logFileReadLatency = "0";

        String logFileWriteLatency = "0";

        String dataFileAvgReadLatency = "0";

        String dataFileAvgWriteLatency = "0";

        String logFileAvgReadLatency = "0";

        String logFileAvgWriteLatency = "0";

        /// <summary>
        /// Database name and file id have no default and stay null unless set; tostring prints them
        /// but printResult does not.
        /// </summary>
        String dbName;

        String filedId;

        /// <summary>
        /// Separator placed between the values that printResult joins.
        /// </summary>
        String separator = " ";

        public String getDbName() {
		    return dbName;
		}

        public void setDbName(String dbName) {
            this.dbName = dbName;
        }

        public String getFiledId() {
            return filedId;
        }

        public void setFiledId(String filedId) {
            this.filedId = filedId;
        }

        /// <summary>
        /// Accessors store and return the text unchanged, with no parsing. A counter set to NaN
        /// text makes getAvgValueInKb fall back to 0 for any average that uses it.
        /// </summary>
        public String getDataFileBytesRead() {
            return dataFileBytesRead;
        }

        public void setDataFileBytesRead(String dataFileBytesRead) {
            this.dataFileBytesRead = dataFileBytesRead;
        }

        public String getDataFileBytesWrite() {
            return dataFileBytesWrite;
        }

        public void setDataFileBytesWrite(String dataFileBytesWrite) {
            this.dataFileBytesWrite = dataFileBytesWrite;
        }

        public String getDataFileIoStalls() {
            return dataFileIoStalls;
        }

        public void setDataFileIoStalls(String dataFileIoStalls) {
            this.dataFileIoStalls = dataFileIoStalls;
        }

        public String getDataFileRead() {
            return dataFileRead;
        }

        public void setDataFileRead(String dataFileRead) {
            this.dataFileRead = dataFileRead;
        }

        public String getDataFileWrite() {
            return dataFileWrite;
        }

        public void setDataFileWrite(String dataFileWrite) {
            this.dataFileWrite = dataFileWrite;
        }

        public String getLogFileBytesRead() {
            return logFileBytesRead;
        }

        public void setLogFileBytesRead(String logFileBytesRead) {
            this.logFileBytesRead = logFileBytesRead;
        }

        public String getLogFileBytesWrite() {
            return logFileBytesWrite;
        }

        public void setLogFileBytesWrite(String logFileBytesWrite) {
            this.logFileBytesWrite = logFileBytesWrite;
        }

        public String getLogFileIoStalls() {
            return logFileIoStalls;
        }

        public void setLogFileIoStalls(String logFileIoStalls) {
            this.logFileIoStalls = logFileIoStalls;
        }

        public String getLogFileRead() {
            return logFileRead;
        }

        public void setLogFileRead(String logFileRead) {
            this.logFileRead = logFileRead;
        }

        public String getLogFileWrite() {
            return logFileWrite;
        }

        public void setLogFileWrite(String logFileWrite) {
            this.logFileWrite = logFileWrite;
        }

        public String getPerReadIo() {
            return perReadIo;
        }

        public void setPerReadIo(String perReadIo) {
            this.perReadIo = perReadIo;
        }

        public String getDataFileReadLatency() {
            return dataFileReadLatency;
        }

        public void setDataFileReadLatency(String dataFileReadLatency) {
            this.dataFileReadLatency = dataFileReadLatency;
        }

        public String getDataFileWriteLatency() {
            return dataFileWriteLatency;
        }

        public void setDataFileWriteLatency(String dataFileWriteLatency) {
            this.dataFileWriteLatency = dataFileWriteLatency;
        }

        public String getLogFileReadLatency() {
            return logFileReadLatency;
        }

        public void setLogFileReadLatency(String logFileReadLatency) {
            this.logFileReadLatency = logFileReadLatency;
        }

        public String getLogFileWriteLatency() {
            return logFileWriteLatency;
        }

        public void setLogFileWriteLatency(String logFileWriteLatency) {
            this.logFileWriteLatency = logFileWriteLatency;
        }

        public String getDataFileAvgReadLatency() {
            return dataFileAvgReadLatency;
        }

        public void setDataFileAvgReadLatency(String dataFileAvgReadLatency) {
            this.dataFileAvgReadLatency = dataFileAvgReadLatency;
        }

        public String getDataFileAvgWriteLatency() {
            return dataFileAvgWriteLatency;
        }

        public void setDataFileAvgWriteLatency(String dataFileAvgWriteLatency) {
            this.dataFileAvgWriteLatency = dataFileAvgWriteLatency;
        }

        public String getLogFileAvgReadLatency() {
            return logFileAvgReadLatency;
        }

        public void setLogFileAvgReadLatency(String logFileAvgReadLatency) {
            this.logFileAvgReadLatency = logFileAvgReadLatency;
        }

        public String getLogFileAvgWriteLatency() {
            return logFileAvgWriteLatency;
        }

        public void setLogFileAvgWriteLatency(String logFileAvgWriteLatency) {
            this.logFileAvgWriteLatency = logFileAvgWriteLatency;
        }

        /// <summary>
        /// Average kilobytes per operation between two snapshots. The byte delta is divided by the
        /// operation-count delta as whole numbers before the division by 1024. With counts 100→110
        /// and bytes 0→25600, the result is 2560/1024 = 2.5.
        /// </summary>
        public double getAvgValueInKb(String currCount, String prevCount, String currValue, String prevValue)
        {
            try
            {
                // A count that did not grow (zero or negative delta) gives 0, which also avoids
                // dividing by zero.
                long diffCount = Convert.ToInt64(currCount) - Convert.ToInt64(prevCount);
                if (diffCount > 0)
                {
                    long diffValue = Convert.ToInt64(currValue) - Convert.ToInt64(prevValue);
                    // Integer division drops the remainder, e.g. 10000 bytes over 3 operations
                    // gives 3333, not 3333.33, before scaling to kilobytes.
                    return (diffValue / diffCount) / 1024.00;
                }
                return 0.00;
            }
            catch (Exception ex)
            {
                // Text that is not a whole number makes the conversion throw; the exception is
                // logged and 0 is returned.
                CmonLogger.errorLog(className, "getAvgValueInKb","Exception : " + ex);
                return 0.00;
            }
        }

        /// <summary>
        /// Lowercase name, so this is a separate method and not an override of ToString; callers
        /// must invoke it explicitly.
        /// </summary>
        public String tostring() {
	        return "MSSqlIoStats [dataFileBytesRead=" + dataFileBytesRead + ", dataFileBytesWrite="
					+ dataFileBytesWrite
					+ ", dataFileIoStalls="
					+ dataFileIoStalls
					+ ", dataFileRead="
					+ dataFileRead
					+ ", dataFileWrite="
					+ dataFileWrite
					+ ", logFileBytesRead="
					+ logFileBytesRead
					+ ", logFileBytesWrite="
					+ logFileBytesWrite
					+ ", logFileIoStalls="
					+ logFileIoStalls
					+ ", logFileRead="
					+ logFileRead
					+ ", logFileWrite="
					+ logFileWrite
					+ ", perReadIo="
					+ perReadIo
					+ ", dataFileReadLatency="
					+ dataFileReadLatency
					+ ", dataFileWriteLatency="
					+ dataFileWriteLatency
					+ ", logFileReadLatency="
					+ logFileReadLatency
					+ ", logFileWriteLatency="
					+ logFileWriteLatency
					+ ", dataFileAvgReadLatency="
					+ dataFileAvgReadLatency
					+ ", dataFileAvgWriteLatency="
					+ dataFileAvgWriteLatency
					+ ", logFileAvgReadLatency="
					+ logFileAvgReadLatency
					+ ", logFileAvgWriteLatency=" + logFileAvgWriteLatency + ", dbName=" + dbName + ", filedId=" + filedId
					+ "]";
	    }

        /// <summary>
        /// Builds the space-separated output line for this snapshot. The first four averages come
        /// from getAvgValueInKb against prevIOModel, and all other values are the stored strings as
        /// they are. perReadIo, dbName and the file id are not included.
        /// </summary>
        public String printResult(MSSqlIoStats prevIOModel)
        {
            double dataFileAvgReadThroughTput = 0;
            double dataFileAvgWriteThroughTput = 0;
            double logFileAvgReadThroughTput = 0;
            double logFileAvgWriteThroughTput = 0;

            // Without a previous snapshot the four average values stay 0.
            if (prevIOModel != null)
            {
                dataFileAvgReadThroughTput = getAvgValueInKb(dataFileRead, prevIOModel.getDataFileRead(),
                                    dataFileBytesRead, prevIOModel.getDataFileBytesRead());
                dataFileAvgWriteThroughTput = getAvgValueInKb(dataFileWrite, prevIOModel.getDataFileWrite(),
                                    dataFileBytesWrite, prevIOModel.getDataFileBytesWrite());

                logFileAvgReadThroughTput = getAvgValueInKb(logFileRead, prevIOModel.getLogFileRead(),
                                    logFileBytesRead, prevIOModel.getLogFileBytesRead());
                logFileAvgWriteThroughTput = getAvgValueInKb(logFileWrite, prevIOModel.getLogFileWrite(),
                                                  logFileBytesWrite, prevIOModel.getLogFileBytesWrite());
            }

            // The order of values here fixes the column layout of the output line, so reordering
            // it changes what each position means.
            return dataFileAvgReadThroughTput + separator +
                dataFileAvgWriteThroughTput + separator +
                dataFileBytesRead + separator +
                dataFileBytesWrite + separator +
                dataFileIoStalls + separator +
                dataFileRead + separator +
                dataFileWrite + separator +
                logFileAvgReadThroughTput + separator +
                logFileAvgWriteThroughTput + separator +
                logFileBytesRead + separator +
                logFileBytesWrite + separator +
                logFileIoStalls + separator +
                logFileRead + separator +
                logFileWrite + separator +
                dataFileReadLatency + separator +
                dataFileWriteLatency + separator +
                dataFileAvgReadLatency + separator +
                dataFileAvgWriteLatency + separator +
                logFileReadLatency + separator +
                logFileWriteLatency + separator +
                logFileAvgReadLatency + separator +
                logFileAvgWriteLatency;
        } 
    }
}
