using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CyreRa
{
    /// <summary>
    /// Double-list buffer pool for one test run, partition and NDC. Callers append to writeBuffer,
    /// the head of writeList. Full buffers move to readList, where readBuffer, the head, is sent by
    /// sendDataToNDC and then cleared and returned to writeList. Every buffer sits in one of the
    /// two lists.
    /// </summary>
    public class MonitorDataContainer
    {
        private string className = "MonitorDataContainer";

        public const Int32 NIO_STATE_INIT = 0;

        public const Int32 NIO_STATE_ACTIVE = 1;

        public const Int32 NIO_STATE_BUF_FULL = 2;

        /// <summary>
        /// One of the NIO_STATE_* values, starting at INIT (0). dumpData sets BUF_FULL and
        /// moveToWriteList clears it.
        /// </summary>
        public Int32 NIOState;

        private Int32 minBuffers = 2;

        private Int32 maxBuffers = 16;

        private Int32 dataBufferSize = 262144; // 256 K

        /// <summary>
        /// Percentage of curBuffers that must be free again before BUF_FULL turns back to active.
        /// </summary>
        private Int32 resumeBuffFreePct = 25;

        private List<NIOByteBuffer> writeList = new List<NIOByteBuffer>();

        private List<NIOByteBuffer> readList = new List<NIOByteBuffer>();

        private Int32 allocAfterFailure;

        private bool noPrevAllocFailure = true;

        private NIOByteBuffer writeBuffer;

        private NIOByteBuffer readBuffer;

        private Int32 curBuffers;

        private Int32 numberOfAllocateBuffers;

        private Int64 totalSentToNDCBytes;

        private Int32 discardCount;

        private Int64 bytesPending;
        private Int64 partitionId;
        private Int64 dataConnhbInterval;
        private NDCServerInfo ndcServerInfo;

        private string testRun = "NA";

        private DataConnectionManager dataConnectionManager;

        public MonitorDataContainer(DataConnectionManager dataConnectionManager, NDCServerInfo ndcServerInfo, string testRun, Int64 partitionId, Int64 dataConnhbInterval)
        {
            this.dataConnectionManager = dataConnectionManager;
            this.ndcServerInfo = ndcServerInfo;
            this.testRun = testRun;
            this.partitionId = partitionId;
            this.dataConnhbInterval = dataConnhbInterval;
            allocateBuffersOnInit();
        }

       
        public Int32 getNIOState()
        {
            return (NIOState);
        }

        /// <summary>
        /// Appends one record of len bytes. Returns 0 when it is stored or when data is empty, and
        /// a negative code when it is dropped.
        /// </summary>
        public Int32 dumpData(byte[] data, Int32 len)
        {
            string fn = "dumpData";

            if (CmonLogger.debugLevel >= CmonLogger.INFO)
                CmonLogger.infoLog(className, fn, "Method Called. Data Size = " + len + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

            try
            {
                // Empty input is logged and reported as success (0), not as an error.
                if (data == null || len == 0)
                {
                    CmonLogger.errorLog(className, fn, "Data Size is null or 0, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                    return (0);
                }
                //all validation complete
                if (CmonLogger.debugLevel >= CmonLogger.INFO) CmonLogger.infoLog(className, fn, "len = " + len + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                // Negative codes from addDataInSendBuffer: -1 no room with only one free buffer,
                // -2 or -99 no write buffer, -3 record too large to split, -9 exception.
                Int32 ret = addDataInSendBuffer(data, len);
                if (ret < 0)
                {
                    //try to allocate more buffer
                    if (discardCount % 10000 == 1)
                        CmonLogger.infoLog(className, fn, "Warning - No space left in buffer for sending data to NDCollector Before Allocating Buffer. Return = " + ret + ". writeListSize = " + writeList.Count + ", readListSize = " + readList.Count + "Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                    // Only one allocation and one retry are made. allocateBuffers returns false at
                    // maxBuffers, which leaves ret negative.
                    if (allocateBuffers() == true)
                    {
                        ret = addDataInSendBuffer(data, len);

                        if (ret < 0 && discardCount % 10000 == 1)
                            CmonLogger.infoLog(className, fn, "Warning - No space left in buffer for sending data to NDCollector After Allocating Buffer. Return = " + ret + ". writeListSize = " + writeList.Count + ", readListSize = " + readList.Count + "Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                    }

                    // BUF_FULL is set only after the retry fails.
                    if (ret < 0 && NIOState != NIO_STATE_BUF_FULL)
                    {
                        CmonLogger.infoLog(className, fn, "No space left in buffer for sending data to NDCollector. Changing NIO state to buffer full state, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                        NIOState = NIO_STATE_BUF_FULL;
                    }
                    return (ret);
                }
                if (CmonLogger.debugLevel >= CmonLogger.INFO) CmonLogger.infoLog(className, fn, "written in write list. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                return (0);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, fn, "Caught exception in adding monitor data in write buffer. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]", e);
                return (-1);
            }
        }

        //synchronized append data to send buffer
        private Int32 addDataInSendBuffer(byte[] data, Int32 bytesToWrite)
        {
            string fn = "addDataInSendBuffer";
            // The same monitor guards moveToReadList, moveToWriteList and allocateBuffers. C#
            // locks are reentrant, so calling moveToReadList while holding it does not block.
            lock (this)
            {
                try
                {
                    //There is no staging buffer available now
                    if (writeBuffer == null) //The write buffer was moved to the read list so there is no space left in the buffer for sending data to NDCollector."
                    {
                        CmonLogger.infoLog(className, fn, " Bytes to Write = " + bytesToWrite + ", but current write buffer is null. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                        discardCount++;
                        // writeBuffer is null because moveToReadList used up the write list. -99
                        // means no full buffer is waiting either; -2 means full buffers are still
                        // waiting to be sent.
                        if (readBuffer == null) return (-99);
                        return (-2);
                    }
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG) CmonLogger.infoLog(className, fn, "bytesToWrite = " + bytesToWrite + ", Rremaining - " + writeBuffer.remaining() + ", Count - " + (writeList.Count));
                    //nice case writebuffer is available for data transmission and currently bytes to write is equal or less than available buffer size - write data to the same buffer
                    if (bytesToWrite <= writeBuffer.remaining())
                    {
                        // A record that fits goes whole into the current buffer. Filling it
                        // exactly hands it to the read list at once, so the next call starts on a
                        // fresh buffer.
                        writeBuffer.put(data, 0, bytesToWrite);

                        bytesPending += bytesToWrite;
                        //The buffer is full so move this buffer to the readList
                        if (writeBuffer.remaining() == 0)
                           moveToReadList();

                        return (0);
                    }
                    //If there are more than 1 buffers in writeList. Now divide this buffer in two part
                    // one part will be copied in this buffer and second will be copied to another buffer

                    if (writeList.Count > 1)
                    {
                        bytesPending += bytesToWrite;
                        //divide limbuffer into two parts - one part in current buffer, second in next buffer
                        Int32 firstSeg = writeBuffer.remaining();
                        // A record may span at most two buffers: what does not fit here must fit
                        // in the next free one. With 1000 bytes left here and a cleared
                        // 262144-byte buffer next, the largest record accepted is 263144 bytes;
                        // anything larger returns -3 and nothing is written.
                        if (bytesToWrite - firstSeg > writeList.ElementAt(1).remaining())
                        {
                            //Most bytes exceed one more buffer size
                            bytesPending -= bytesToWrite;
                            return (-3);
                        }

                        // The first segment fills this buffer to its end, so it is always moved to
                        // the read list right after.
                        writeBuffer.put(data, 0, firstSeg);

                        //The buffer is full so move it to read list
                        moveToReadList();

                        //Now complete remaining length in second buffer
                        bytesToWrite -= firstSeg;
                        if (bytesToWrite > writeBuffer.remaining())
                        {
                            //Most bytes exceed one more buffer size
                            bytesPending -= bytesToWrite;
                            return (-3);
                        }
                        // After moveToReadList, writeBuffer is the buffer that was writeList[1],
                        // so the second segment is read from data at offset firstSeg.
                        writeBuffer.put(data, firstSeg, bytesToWrite);
                    }
                    else
                    {
                        //discard this data
                        discardCount++;
                        // Only one free buffer and the record does not fit in it. The record is
                        // dropped and counted in discardCount, which also rate-limits the warnings
                        // in dumpData to discard counts 1, 10001, 20001 and so on.
                        return -1;
                    }
                    return (0);
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, fn, "Caught exception in append monitor data into buffer. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]", e);
                    logBufferInfoAtErrorLog(writeBuffer, "Buffer info at the time of exception");
                    return -9;
                }
            }
        }

        private void flushData()
        {
            string fn = "flushData";
            CmonLogger.infoLog(className, fn, "Flusing data if any... Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            // The partly filled buffer is queued first so that it is sent along with the full
            // ones.
            movePartialToReadList();
            Int32 maxTries = 100, sleepMilliSec = 100, curTries = 0;
            for ( ; curTries < maxTries; curTries++)
            {
              int ret = sendDataToNDC();
              // Stops on the first result that is not positive. 0 means the read list is drained.
              if (ret <= 0)
              {
                if (ret < 0)
                  CmonLogger.errorLog(className, fn, "Error in Flushing data");
                break;
              }
              try
              {
                System.Threading.Thread.Sleep(sleepMilliSec);
              }
              catch (Exception e)
              {
                CmonLogger.errorLog(className, fn, "Error in Flushing data - " + e);
              }
            }
            // Each try waits 100 ms, so the loop gives up after 100 tries, about 10 s. The
            // completion time uses integer division: finishing on the first try logs (1*100)/1000
            // = 0 seconds.
            if (curTries == maxTries)
                CmonLogger.infoLog(className, fn, "Flusing of Monitor data is not complete in " + ((sleepMilliSec*maxTries)/1000) + "seconds, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            else
                 CmonLogger.infoLog(className, fn, "Flusing of Monitor data is complete in " + (((curTries + 1)*sleepMilliSec)/1000) + "seconds, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
        }

        private string getBufferInfo(NIOByteBuffer bb)
        {
            if (bb == null)
                return "Buffer is null";

            return ("ClassVariables : BufferInfo: bufferPosition: " + bb.position() + ", limit: " + bb.limit() + ", remaining: " + bb.remaining() + ", totalSentToNDCBytes = " + totalSentToNDCBytes + ", PendingBytes = " + bytesPending);
        }

        private void logBufferInfoAtErrorLog(NIOByteBuffer bb, string msg) 
        {
            CmonLogger.infoLog(className, "logBufferInfoAtErrorLog", "Message : " + msg + ", " + getBufferInfo(bb) + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
        }

        //send data to NDC (network handling)
        /**
     * Sends all buffers of the read list to NDC and returns them to the write list.
     *
     * return(0): if all data is transmitted or there is no data to send (a data heartbeat is sent when due)
     *
     * return(<0) or test not running status: if sending data or heartbeat fails
        **/

        public Int32 sendDataToNDC()
        {
            string fn = "sendDataToNDC";
            if (CmonLogger.debugLevel > CmonLogger.DEBUG)
                CmonLogger.debugLog(className, "sendDataToNDC", "sendDataToNDC() starts");
            try
            {
                byte[] b;
                sbyte status;

                // Loops until the read list is empty. isAvailableReadBuffer also queues a partly
                // filled write buffer, so one call sends partial data too.
                while (true)
                {
                    //check whether data is available or not, in case of no data check hartbeat also
                    if (isAvailableReadBuffer() == false)
                    {
                        CmonLogger.infoLog(className, fn, "No monitor data available to send. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                        long currentTime = CyreRa.common.CmonUtils.getCurrentMilliSeconds();
                        if (CmonLogger.debugLevel >= CmonLogger.INFO) CmonLogger.infoLog(className, fn, "Last Data Heartbeat Timestamp = " + dataConnectionManager.getLastHeartBeatTS() + ", Current TimeStamp = " + currentTime + ". Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                        // A heartbeat goes out only when no data is waiting and more than
                        // dataConnhbInterval has passed since the last one, in the units of
                        // getCurrentMilliSeconds.
                        if (currentTime - dataConnectionManager.getLastHeartBeatTS() > dataConnhbInterval)
                        {
                            CmonLogger.infoLog(className, fn, "Sending data hearbeat message. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
						    status = dataConnectionManager.sendDataHeartBeatMessage();
						    if(status == global::commonConnections.api.Constants.FAIL) 
                            {
                                CmonLogger.errorLog(className, fn, "Hearbeat is not sent to NDC[" + ndcServerInfo.getActiveNDCAddress() + "] for Test Run = " + testRun + ", Partition Id = " + partitionId );
                                // FAIL and TEST_NOT_RUNNING return before the timestamp is
                                // updated, so the next call tries the heartbeat again at once.
                                return ( global::commonConnections.api.Constants.FAIL);
                            } 
                            else if(status == global::commonConnections.api.Constants.TEST_NOT_RUNNING) 
                            {
                                CmonLogger.errorLog(className, fn, "Hearbeat is not sent to NDC due to test not running[" + ndcServerInfo.getActiveNDCAddress() + "] for Test Run = " + testRun + ", Partition Id = " + partitionId );
                                return ( global::commonConnections.api.Constants.TEST_NOT_RUNNING);
                            } 
                            else if(status == global::commonConnections.api.Constants.BREAK_CONNECTION) 
                            {
                                CmonLogger.infoLog(className, fn, "Hearbeat is not sent to NDC due to break connection [" + ndcServerInfo.getActiveNDCAddress() + "] for Test Run = " + testRun + ", Partition Id = " + partitionId );
                            }
						    // BREAK_CONNECTION still updates the timestamp and returns 0, so the
						    // next heartbeat waits a full interval.
						    dataConnectionManager.setLastHeartBeatTS(currentTime);

                        }
                        return (0);
                    }
                    if (CmonLogger.debugLevel > CmonLogger.DEBUG)
                        CmonLogger.debugLog(className, "sendDataToNDC", "sendDataToNDC() - Sending Data to ND Controller of size = " + readBuffer.remaining());

                    b = readBuffer.getBuffer();
                    // Any status other than -2 and TEST_NOT_RUNNING counts as sent, and the buffer
                    // goes back to the write list.
                    status = dataConnectionManager.sendDataToNDC(b, b.Length);
                    if (status == -2)
                    {
                        CmonLogger.infoLog(className, fn, "Changing state to connection fail state, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                        return (-2);
                    }
                    else if (status == global::commonConnections.api.Constants.TEST_NOT_RUNNING)
                    {
                        CmonLogger.infoLog(className, fn, "Changing state of connection to test not running, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                        return global::commonConnections.api.Constants.TEST_NOT_RUNNING;
                    }
                    else
                    {
                        if (CmonLogger.debugLevel > CmonLogger.DEBUG)
                            CmonLogger.debugLog(className, fn, "sendDataToNDC() - Number of Bytes To written = " + b.Length);
                    }
                    moveToWriteList();
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, fn, "Exception in sending data to NDCollector", e);
                return -1;
            }
        }

        private void movePartialToReadList()
        {
            if (CmonLogger.debugLevel > CmonLogger.INFO)
                CmonLogger.infoLog(className, "movePartialToReadList", "Method called. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            // An empty write buffer is never queued, so an idle container sends no zero-length
            // data.
            if ((writeBuffer != null) && (writeBuffer.position() > 0))
            {
                moveToReadList();
            }
        }

        //move current write buffer to read list (This means the buffer is full and ready to transmit the data to ND Controller)
        //synchronized
        //0 - You are out of buffers (Buffer full), No free buffer is available
        //1 - You are successful in leaving the buffer you are writing & got a new one
        private bool moveToReadList()
        {
            string fn = "moveToReadList";
            lock (this)
            {
                if (CmonLogger.debugLevel > CmonLogger.INFO)
                    CmonLogger.infoLog(className, fn, "Method Called. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [ " + ndcServerInfo.getActiveNDCAddress() + "]");
                Int32 readListSize = readList.Count;
                Int32 writeListSize = writeList.Count;

                if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    CmonLogger.infoLog(className, fn, "WriteListSize = " + writeListSize + ", ReadListSize = " + readListSize + " Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [ " + ndcServerInfo.getActiveNDCAddress() + "]");

                //This is a case when there are not buffers left in write list for writing & it should not happen
                if (writeListSize == 0)
                {
                    return (false);
                }

                // The buffer is flipped once, here, as it leaves the write list. moveToWriteList
                // clears it on the way back.
                writeBuffer.flip();                                                           //prepare for write

                readList.Add(writeBuffer);
                // Removing index 0 works only because writeBuffer is always writeList[0] while it
                // is not null; every place that sets writeBuffer keeps this rule.
                writeList.RemoveAt(0);

                writeListSize = writeList.Count;

                // readBuffer tracks readList[0]. It is set here only when the read list was empty
                // before this add.
                if (readBuffer == null)
                    readBuffer = readList.ElementAt(0);

                if (readBuffer == null)
                    readBuffer = null;

                // With no free buffer left, writeBuffer becomes null and every write fails with -2
                // until sendDataToNDC returns a buffer or allocateBuffers adds one.
                if (writeListSize == 0)
                {
                    writeBuffer = null;
                    return (false);
                }

                writeBuffer = writeList.ElementAt(0);

                if (CmonLogger.debugLevel >= CmonLogger.INFO)
                    CmonLogger.infoLog(className, fn, "ReadListSize = " + readListSize + ", WriteListSize " + writeListSize + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                return (true);
            }
        }

//This function is called after send data to ND Collector done (last operation in each MDC)
        private bool moveToWriteList()
        {
            string fn = "moveToWriteList";
            if (CmonLogger.debugLevel > CmonLogger.INFO)
                CmonLogger.infoLog(className, fn, "Method called, Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

            lock (this)
            {
            Int32 readListSize = readList.Count;
            Int32 writeListSize = writeList.Count;

            if (CmonLogger.debugLevel > CmonLogger.INFO)
                CmonLogger.infoLog(className, fn, "readListSize = " + readListSize + ", writeListSize = " + writeListSize + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

            if (readListSize > 0)
            {
                NIOByteBuffer bb = readList.ElementAt(0);
                readList.RemoveAt(0);

                // Cleared buffers go to the end of the write list, so the buffer being written
                // stays at index 0. A null writeBuffer is then restored to the head.
                bb.clear();
                writeList.Add(bb);
                if (readList.Count > 0)
                    readBuffer = readList.ElementAt(0);
                else
                    readBuffer = null;

                //If write buffer is null that means there is no pending data to wirte in this buffer - so we can correct this now
                if (writeBuffer == null)
                    writeBuffer = writeList.ElementAt(0);

                if (CmonLogger.debugLevel > CmonLogger.INFO)
                    CmonLogger.infoLog(className, fn, "Move to read list: readListSize = " + readListSize +  "  writeListSize " + writeListSize + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

                //if the number of free write buffers have balE a certain percentage of total allowed , set nio state to avtive
                //This could be happening because of more than minbuffers buffers have been allocated since resume_buff_free_pct% got filled, so check current buffers while gauging resume percentage
                if ((NIOState == NIO_STATE_BUF_FULL) && (writeList.Count >= (resumeBuffFreePct*curBuffers/100)))
                {
                    // The threshold uses integer math with the product first: 25% of 16 buffers is
                    // 4 free buffers, while with 2 buffers it is 50/100 = 0, so any returned
                    // buffer makes the container active again.
                    CmonLogger.infoLog(className, fn, "Free buffer count reached the resume percentage (" + resumeBuffFreePct + "%). Setting state to active.  current buffers = " + curBuffers + ", readListSize (InUse Buffer Count) = " + readList.Count +  "  writeListSize (Free Buffer Count) = " + writeList.Count + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                    NIOState = NIO_STATE_ACTIVE;
                }
                return (true);
            }
            else
            {
                readBuffer = null;
                return (false);
            }
            }
        }

        //TRUE if a read buffer is available
        //If read buffer is null, move current partial write buffer to read list
        private bool isAvailableReadBuffer()
        {
            string fn = "isAvailableReadBuffer";
            if (CmonLogger.debugLevel > CmonLogger.INFO)
                CmonLogger.infoLog(className, fn, "Method Called. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");

            //There is no current staging buffer
            if (readBuffer == null)
            {
                CmonLogger.infoLog(className, fn, "readBuffer is null. Going to move partial to read list if any");
                movePartialToReadList();

                if (readBuffer == null)
                {
                    return (false);        //nothing to read - not available read buffer staging (call this function agin in some time)
                }
            }

            if (CmonLogger.debugLevel > CmonLogger.INFO)
                CmonLogger.infoLog(className, fn, "readBuffer is not null");
            return (true);
        }

        private void allocateBuffersOnInit()
        {
            CmonLogger.infoLog(className, "allocateBuffersOnInit", "Method callled. Test Run = " + testRun + ", Partiton Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            // curBuffers is 0 at construction, so this always allocates minBuffers (2) buffers.
            if (curBuffers < 100)
                allocateBuffers();

            // Leaves every buffer cleared in the write list, with writeBuffer at index 0 and
            // readBuffer null.
            freeAllBuffers();
        }

        //synchronized
        //move all buffers in write list - this can be done because ND collector read data from read buffers and freet them,
        // so there is no need to know actual pending data in staging buffers
        
        public void freeAllBuffers() 
        {
            CmonLogger.infoLog(className, "freeAllBuffers", "method called. Test Run = " + testRun + ", Partiton Id = " + partitionId  + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
        
            //move read to write list
            if (readList.Count > 0) 
            {
                // Queued buffers go to the end of the write list in their read order, and their
                // unsent data is discarded.
                Int32 listSize = readList.Count;
                for (Int32 i = 0; i < listSize; i++) 
                {
                    NIOByteBuffer bb = readList.ElementAt(0);
                    writeList.Insert(writeList.Count, bb);
                    readList.RemoveAt(0);
                }
            }
        
            // MAKE SURE THAT ALL BUFFERS NEEDED TO BE ALLOCATED ONZE (WRITE OR READ LIST) OTHERWISE BUFFERS WILL BE LEAKED
            if (writeList.Count > 0) 
                for (int i = 0; i < writeList.Count; i++) 
                  writeList[i] = writeList[i].clear();
        
        
            // writeBuffer is reset to writeList[0] to keep the index-0 rule that moveToReadList
            // relies on.
            if (writeList.Count > 0)
                writeBuffer = writeList.ElementAt(0);
            else
                writeBuffer = null;
            
            readBuffer = null;
        }
        
        //allocate minBuffers buffers if current buffers is less than max buffers, else return false
        //allocate buffers remains as long as free buffers are mor eup to max buffers
        private bool allocateBuffers() 
        {
            lock (this)
            {
            bool retVal = false;
            
            //Suppose in case, In last allocated failure case we are rejrunin from this function, at this point alloc_after_failure will be 1.
            //Now earlier allocated thread release the buffer and set it back to zero, and now what we want to allocate buffers and we,
            //will again allocates in this case also we want to allocate buffer. So this is required.
            if (noPrevAllocFailure == false && allocAfterFailure == 0)
                return (false);
            
            // Grows by minBuffers (2) per call, capped at maxBuffers (16). With 15 buffers only 1
            // is added; with 16 none is added and false is returned. At the cap the pool holds 16
            // × 262144 bytes = 4 MiB.
            Int32 curMaxAl = 0;
            if (curBuffers + minBuffers <= maxBuffers)
                curMaxAl = minBuffers;
            else 
            {
                curMaxAl = maxBuffers - curBuffers;
                if (curMaxAl <= 0)
                    return (false);
            }
            
            for (Int32 i = 0; i < curMaxAl; i++) 
            {
                NIOByteBuffer tmpBuffer = allocate();
                if (tmpBuffer == null) 
                {
                    CmonLogger.debugLog(className, "allocateBuffers", "Unable to allocate remaining buffer due to no more memory available" + i + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
                    // noPrevAllocFailure reflects the last attempt in this loop. While it is false
                    // and allocAfterFailure is 0, later calls return false at once.
                    noPrevAllocFailure = false;
                }
                else 
                {
                    // The method returns true if at least one buffer was added, even when others
                    // failed.
                    retVal = true;
                    noPrevAllocFailure = true;
                    curBuffers++;
                    
                    writeList.Add(tmpBuffer);
                }
            }
            
            if (CmonLogger.debugLevel >= CmonLogger.INFO)
                CmonLogger.infoLog(className, "allocateBuffers", "readListSize = " + readList.Count + ",  writeListSize " + writeList.Count + ", currBuffers = " + curBuffers + ", minBuffers= " + minBuffers + ", maxBuffers = " + maxBuffers + ", Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
            // A stalled writer (writeBuffer null) gets the first new buffer, so the retry in
            // dumpData can write.
            if ((writeBuffer == null) && (writeList.Count > 0))
                writeBuffer = writeList.ElementAt(0);
            return (retVal);                                       
            }
        }


        private NIOByteBuffer allocate()
        {
            try
            {
                // A failed allocation is reported as null rather than thrown, so allocateBuffers
                // can keep what it did get.
                NIOByteBuffer bb = new NIOByteBuffer(dataBufferSize);
                bb.clear();
                return bb;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "allocate", "Exception occured - " + e);
                return null;
            }
        }

        private MemoryStream stringToBB(string dataLine)
        {
            try
            {
                MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(dataLine));
                return mem;
                

            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "stringToBB", "Exception occured - " + e);
            }
            return null;
        }

        public string BufferedStreamToString(System.IO.BufferedStream buffer)
        {
            // Reading from position 0 needs a seekable stream. Disposing the StreamReader also
            // closes buffer.
            buffer.Position = 0;
            using (var reader = new System.IO.StreamReader(buffer, Encoding.UTF8))
            {
                return (reader.ReadToEnd());
            }
        }


        //Try to stop monitor data connection if right time (flush if data is available)
        //return either to close connection or not
        public bool stopMonitorDataContainer() 
        {        
          //Flush all available data
          CmonLogger.infoLog(className, "stopMonitorDataContainer", "Method Called. Test Run = " + testRun + ", Partition Id = " + partitionId + ", NDC [" + ndcServerInfo.getActiveNDCAddress() + "]");
          // The flush waits about 10 s at most, and freeAllBuffers then discards whatever is still
          // queued. The method always returns true.
          flushData();

          freeAllBuffers();
          
          return(true);
        }
     
         public override string  ToString()
        {
            return "Status:  MonitorDataContainer = " + NIOState + ", writeList size = " + writeList.Count +
                   ", readList size = " + readList.Count + ", totalSentToNDCBytes  = " + totalSentToNDCBytes + ", discardCount = " + discardCount +
            ", bytesPending = " + bytesPending + ", numberofAllocateBuffers = " + numberOfAllocateBuffers + ", currBuffers = " + curBuffers + ", minBuffers = " 
                        + minBuffers + ", maxBuffers = " + maxBuffers + ", AllocateAfterFailure = " + allocAfterFailure;
        }
    }
}
