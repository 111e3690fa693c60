/*
 * Turns a line-by-line text stream of monitor output into batched records. SendOutputByFrequency
 * uses SAMPLE_BEGIN and SAMPLE_END lines to track whether it is inside a sample. Inside a sample
 * it parses data lines shaped like seq:vector|values into one MonFreqDataModel per sequence id,
 * and it marks vectors named on DELETE_VECTOR lines. Each closed sample advances currIndex. Once
 * getNumSamples() samples are collected, checkAndSendData writes one record per sequence plus one
 * combined delete record, and passes them to sendOutputUsingByteBuffer, which only prints them.
 * Any other line goes straight out, prefixed with the monitor id. monParameters must be set, as
 * getAndSetData does, before the first line is fed in.
 */
using System;
using System.Text;
using System.IO;
using Gnu.Getopt;
using CyreRa.common;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace CyreRa.monitor
{

    public class MonFreqData
    {

        //Constants
        public static string SAMPLE_BEGIN = "SAMPLE_BEGIN";
        public static string SAMPLE_END = "SAMPLE_END";
        /// <summary>
        /// Parser state: -1 means outside a sample, SAMPLE_BEGIN_FLAG (0) means data lines are
        /// being collected, and SAMPLE_END_FLAG (1) means the sample just closed and must be
        /// flushed before the next line.
        /// </summary>
        private sbyte SAMPLE_FLAG = - 1;
        private sbyte SAMPLE_BEGIN_FLAG = 0;
        private sbyte SAMPLE_END_FLAG = 1;

        /// <summary>
        /// Index of the slot the current sample fills in every model's data list. It counts from 0
        /// up to getNumSamples()-1 and goes back to 0 after a flush.
        /// </summary>
        private int currIndex = 0;
        /// <summary>
        /// ASCII bytes of the monitor id followed by ':'. They are built on the first flush and
        /// reused for every later record.
        /// </summary>
        private byte[] monId;
        /// <summary>
        /// Keyed by the text before ':', or before '|' when there is no ':'. Lines with neither
        /// character go under "-1". Entries are kept after a flush, so a sequence's vector name is
        /// written only in its first record.
        /// </summary>
        private Dictionary<string, MonFreqDataModel> seqDataModelMap = new Dictionary<string, MonFreqDataModel>();
        /// <summary>
        /// The 14-byte header of the combined delete record; detDelVectors strips the same 14
        /// characters from incoming delete lines.
        /// </summary>
        private static byte[] DELETE_VEC = ASCIIEncoding.ASCII.GetBytes("DELETE_VECTOR|");
        /// <summary>
        /// Scratch reference used as the out target of several TryGetValue calls; it carries no
        /// meaning between calls.
        /// </summary>
        private MonFreqDataModel dataModel = new MonFreqDataModel();

        /// <summary>
        /// Placeholder row of "nan " repeated once per value. It is built from the first data line
        /// that reaches a model and is written for any slot that got no data.
        /// </summary>
        private byte[] nanSample;

        protected MonitorDataContainer dataContainer;
        private MonParameters monParameters;

        protected NDCServerInfo ndcServerInfo;

        private byte[] colonArr = { ASCIIEncoding.ASCII.GetBytes(":")[0] };
        private byte[] pipeArr = { ASCIIEncoding.ASCII.GetBytes("|")[0] };
        private byte[] spaceArr = { ASCIIEncoding.ASCII.GetBytes(" ")[0] };
        private byte[] newLineArr = { ASCIIEncoding.ASCII.GetBytes("\n")[0] };
        /// <summary>
        /// Output buffer, recreated at 1 MB for each sequence during a flush.
        /// </summary>
        private NIOByteBuffer bb;
        /// <summary>
        /// Stays null during a flush until a vector marked for deletion is found, so no delete
        /// record goes out when nothing was marked.
        /// </summary>
        private NIOByteBuffer delBB;

        //common cmon for every Montor class
        private CyreRa.common.CmonUtils cmonUtils;
        private CyreRa.common.CmonConfig cmonConfig;
        //Debugging n Logging information
        public string className = "MonFreqData";



        /// <summary>
        /// Test driver that sets up configuration and parameters, then feeds sample files 1 to 5 to
        /// the parser line by line. Exceptions only print a stack trace.
        /// </summary>
        public void getAndSetData()
        {
            try
            {


                //instatiation
                cmonConfig = new CyreRa.common.CmonConfig();
                cmonUtils = new CyreRa.common.CmonUtils(cmonConfig, "");
                // Must run before any SendOutputByFrequency call, because every branch there reads
                // monParameters.
                monParameters = new MonParameters(1, cmonUtils, cmonConfig);

                //code to read data from file
                string s = "E:\\sample";

                for (int i = 1; i < 6; i++)
                {
                    System.Console.WriteLine("\nSample " + i);
                    FileInfo f = new FileInfo(s + i + ".txt");
                    if (f.Exists)
                    {
                        StreamReader reader = f.OpenText();
                        string line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            System.Console.WriteLine("Data Line " + line);
                            // ReadLine strips the line ending; "\n" is put back because the parser
                            // always drops the final character of each line.
                            SendOutputByFrequency(line + "\n");
                        }

                        reader.Close();

                    }
                    // Waits 100 ms between files, whether or not the file existed.
                    Thread.Sleep(100);
                }
                System.Console.ReadLine();

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Returns false when an exception is caught or a flush fails to send. When getNumSamples()
        /// is 1 or less, the flag never leaves -1, so marker lines are dropped and every other line
        /// is passed through with the monitor-id prefix.
        /// </summary>
        public bool SendOutputByFrequency(string str)
        {

            try
            {
                int sqOccPos = -1; // This is used to store the position of first occurrence of ':'
                // that is used as a seperator in SeqNum:Vec|Sample format.
                int pipeOccPos = -1; // This is used to store the position of last occurrence of '|'
                // that is used as a seperator in SeqNum:Vec|Sample format.
                bool anotherSampleDataStarts = false;//Send the another SAMPLE_BEGIN by setting this flag

                // && keeps ElementAt(0) from running outside a sample; inside one, an empty line
                // throws and ends up in the catch, returning false.
                if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG && char.IsDigit(str.ElementAt(0)))
                {
                    char[] ch = str.ToCharArray();
                    string seqId = "-1";
                    // Scans every character except the last, which is taken to be the newline.
                    int len = ch.Length - 1;
                    // Stops at the first '|' and records only the first ':' before it. Example
                    // "46:CPU|10 20\n": ':' at 2, '|' at 6, len 12.
                    for (int i = 0; i < len; i++)
                    {
                        if (ch[i] == '|' && pipeOccPos == -1)
                        {
                            pipeOccPos = i;
                            break;
                        }
                        else if (ch[i] == ':' && sqOccPos == -1)
                        {
                            sqOccPos = i;
                        }
                    }
                    byte[] smpleArr = null;
                    int endPos = -1;
                    // seqId is the text before ':' if there is one, else the text before '|'; with
                    // neither it stays "-1". In the example, seqId is "46".
                    if (sqOccPos != -1 || pipeOccPos != -1)
                    {
                        if (sqOccPos != -1)
                        {
                            endPos = sqOccPos;
                        }
                        else
                        {
                            endPos = pipeOccPos;
                        }

                        seqId = str.Substring(0, endPos);//converts string value into substring type
                    }

                    // A new sequence is created only from a full seq:vector| line. In the example
                    // the vector bytes cover indices 3 to 5 ("CPU") and the seq bytes cover 0 to
                    // 1.
                    if (sqOccPos != -1 && pipeOccPos != -1)
                    {
                        if (!seqDataModelMap.TryGetValue(seqId, out dataModel))
                        {
                            dataModel = new MonFreqDataModel();
                            byte[] vecArr = new byte[pipeOccPos - sqOccPos - 1];
                            ASCIIEncoding.ASCII.GetBytes(ch, sqOccPos + 1, pipeOccPos - sqOccPos - 1, vecArr, 0);
                            byte[] seqIdarr = new byte[endPos];
                            ASCIIEncoding.ASCII.GetBytes(ch, 0, endPos, seqIdarr, 0);
                            dataModel.setSeqIdArr(seqIdarr);
                            dataModel.setVecArr(vecArr);
                            seqDataModelMap.Add(seqId, dataModel);
                        }
                    }
                    else if (sqOccPos == -1 && pipeOccPos == -1)
                    {
                        // A bare value line is kept whole, minus the newline, and filed under
                        // "-1".
                        smpleArr = new byte[len];
                        ASCIIEncoding.ASCII.GetBytes(ch, 0, len, smpleArr, 0);
                        if (!seqDataModelMap.TryGetValue(seqId, out dataModel))
                        {
                            dataModel = new MonFreqDataModel();
                            seqDataModelMap[seqId] = dataModel;
                        }
                    }
                    if (pipeOccPos != -1)
                    {
                        // Values after the pipe, minus the newline: 12-6-1 = 5 bytes, "10 20". A
                        // line with ':' but no '|' leaves smpleArr null, and that slot is later
                        // written as nanSample.
                        smpleArr = new byte[len - pipeOccPos - 1];
                        ASCIIEncoding.ASCII.GetBytes(ch, pipeOccPos + 1, smpleArr.Length, smpleArr, 0);
                    }
                    // Data is stored only if the sequence already exists. A '|' line without ':'
                    // whose seqId has not been seen before is dropped.
                    if (seqDataModelMap.TryGetValue(seqId, out dataModel))
                    {
                        if (nanSample == null)
                        {
                            // Takes the value text, splits it on single spaces and counts the
                            // pieces. "10 20" gives 2, so nanSample becomes "nan nan " (8 bytes).
                            // That width is then used for every sequence.
                            str = (pipeOccPos != -1 ? str.Substring(pipeOccPos + 1, str.Length - pipeOccPos - 2) : str.Substring(0, str.Length - 1)).Trim();
                            String[] arrSmplData = str.Split(new char[] { ' ' });
                            int sampleDataLen = arrSmplData.Length;
                            var tmpArr = ASCIIEncoding.ASCII.GetBytes("nan ");
                            nanSample = new byte[sampleDataLen * 4];
                            int assIndex = 0;
                            for (int i = 0; i < sampleDataLen; i++)
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    nanSample[assIndex] = tmpArr[j];
                                    assIndex++;
                                }
                            }
                        }
                        seqDataModelMap.TryGetValue(seqId, out dataModel);
                        // Puts this line's bytes into slot currIndex, replacing whatever is there.
                        dataModel.addData(monParameters.getNumSamples(), currIndex, smpleArr);
                    }
                }
                else if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG && str.StartsWith("DELETE_VECTOR"))
                {
                    // Delete requests are honoured only while a sample is open.
                    detDelVectors(str);

                }
                else if (str.StartsWith(SAMPLE_BEGIN))
                {
                    // With one sample or fewer per batch, markers are ignored entirely.
                    if (monParameters.getNumSamples() > 1)
                    {
                        if (SAMPLE_FLAG == SAMPLE_BEGIN_FLAG)
                        {
                            // A BEGIN line that arrives while collecting closes the current sample
                            // (so it is flushed below) and then reopens collection at the end of
                            // this call.
                            anotherSampleDataStarts = true;
                            SAMPLE_FLAG = SAMPLE_END_FLAG;
                        }
                        else
                        {
                            SAMPLE_FLAG = SAMPLE_BEGIN_FLAG;
                        }
                    }
                }
                else if (str.StartsWith(SAMPLE_END))
                {
                    if (monParameters.getNumSamples() > 1)
                    {
                        SAMPLE_FLAG = SAMPLE_END_FLAG;
                    }
                }
                else
                {
                    /*
                     * This is the case when Name, Instance (Jmeter/NetCloud/Ntwcheck 
                     * and Monitor (Winmon) are printed.
                     */
                    sendOutput(str, true);
                }
                // The flag goes back to -1 before the flush, so a failed send leaves the parser
                // outside a sample.
                if (SAMPLE_FLAG == SAMPLE_END_FLAG)
                {
                    SAMPLE_FLAG = -1;
                    if (!checkAndSendData())
                    {
                        return false;
                    }
                }
                // Reopened only after the flush, so the new sample writes into the advanced
                // currIndex.
                if (anotherSampleDataStarts)
                {
                    //Start Another SAMPLE
                    SAMPLE_FLAG = SAMPLE_BEGIN_FLAG;
                }
                return true;

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Prefixes "monitorId:" when asked, ASCII-encodes the text and sends the whole array.
        /// </summary>
        private bool sendOutput(string output, bool isMonitorIdRequired)
		{
			byte[] byteBuf = null;
			if (isMonitorIdRequired)
			{
				byteBuf = ASCIIEncoding.ASCII.GetBytes(monParameters.getMonitorId() + ":" + output);
			}
			else
			{
				byteBuf = ASCIIEncoding.ASCII.GetBytes(output);
			}
			return sendOutputUsingByteBuffer(byteBuf, byteBuf.Length);
		}
        /// <summary>
        /// Called once per closed sample. It only advances currIndex until getNumSamples() samples
        /// exist; the rest runs once per batch.
        /// </summary>
        private bool checkAndSendData()
        {
            try
            {

                currIndex++;
                if (currIndex == monParameters.getNumSamples())
                {
                    IEnumerator<string> iterator = seqDataModelMap.Keys.GetEnumerator();
                    delBB = null;
                    while (iterator.MoveNext())
                    {
                        bb = null;
                        bb = new NIOByteBuffer(1048576);// 1 MB = 1024*1024B
                        string seqId = iterator.Current;
                        seqDataModelMap.TryGetValue(seqId, out dataModel);
                        // Built lazily, which needs monParameters to be set by this point.
                        if (monId == null)
                        {
                            monId = new byte[monParameters.getMonitorId().Length + 1];
                            ASCIIEncoding.ASCII.GetBytes(monParameters.getMonitorId().ToCharArray(), 0, monParameters.getMonitorId().Length, monId, 0);
                            monId[monParameters.getMonitorId().Length] = colonArr[0];
                        }
                        bb.put(monId, 0, monParameters.getMonitorId().Length + 1);
                        // Records under "-1" carry no sequence part: just the monitor id and the
                        // values.
                        if (!seqId.Equals("-1"))
                        {
                            bb.put(dataModel.getSeqIdArr(), 0, dataModel.getSeqIdArr().Length);
                            // Example with monitor id "5" and two slots: the first record is
                            // "5:46:CPU|10 20 30 40 \n"; later records are "5:46|10 20 30 40 \n".
                            if (dataModel.IsFirstSample())
                            {
                                bb.put(colonArr, 0, 1);
                                bb.put(dataModel.getVecArr(), 0, dataModel.getVecArr().Length);
                                dataModel.setFirstSample(false);
                            }
                            bb.put(pipeArr, 0, 1);
                        }
                        // Every slot is followed by a space, including the last, and empty slots
                        // become nanSample.
                        for (int j = 0; j < dataModel.getDataArrL().Count; j++)
                        {
                            if (dataModel.getDataArrL()[j] != null)
                            {
                                bb.put(dataModel.getDataArrL()[j], 0, dataModel.getDataArrL()[j].Length);
                            }
                            else
                            {
                                bb.put(nanSample, 0, nanSample.Length);
                            }
                            bb.put(spaceArr, 0, 1);
                        }
                        bb.put(newLineArr, 0, newLineArr.Length);

                        //delete VECTOR | SEQNUM:VECTOR NAME
                        if (dataModel.IsDeleteVec())
                        {
                            // The header is written once. Each marked vector then adds "seq:vector
                            // ", as in "DELETE_VECTOR|46:CPU ".
                            if (delBB == null)
                            {
                                delBB = new NIOByteBuffer(1048576);//1024*1024 = 1MB
                                delBB.put(DELETE_VEC, 0, DELETE_VEC.Length);
                            }
                            delBB.put(dataModel.getSeqIdArr(), 0, dataModel.getSeqIdArr().Length);
                            delBB.put(colonArr, 0, 1);
                            delBB.put(dataModel.getVecArr(), 0, dataModel.getVecArr().Length);
                            delBB.put(spaceArr, 0, 1);
                            iterator.Dispose();
                        }
                        // Clears the slots after this sequence is written, ready for the next
                        // batch.
                        dataModel.reset(monParameters.getNumSamples(), true);
                        // The buffer position is the number of bytes written, and it is what gets
                        // sent as the length.
                        short numSampleBytes = short.Parse(bb.position() + "");
                        var data = bb.getBuffer();
                        System.Console.WriteLine("@@@@@" + CmonUtils.ConvertByteArrayToString(data));
                        CmonLogger.debugLog(className, "checkAndSendData", "@@@@@@@@@@@@@@@@Data = " + CmonUtils.ConvertByteArrayToString(data));
                        if (!sendOutputUsingByteBuffer(data, numSampleBytes))
                        {
                            return false;
                        }
                    }
                    // The combined delete record goes out only after every sequence record has
                    // been sent.
                    if (delBB != null)
                    {
                        short numBytes = short.Parse(delBB.position() + "");
                        var data = delBB.getBuffer();
                        CmonLogger.debugLog(className, "checkAndSendData", "$$$$$$$$$$$$$$$Delete Data = " + CmonUtils.ConvertByteArrayToString(data));
                        if (!sendOutputUsingByteBuffer(data, numBytes))
                        {
                            return false;
                        }
                    }
                    // Reset only when all sends succeed; an early return false leaves currIndex
                    // equal to getNumSamples().
                    currIndex = 0;
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "checkAndSendData", "Capacity " + bb.remaining() + ", Limit = " + bb.limit() + ", Position = " + bb.position() + ", Error in sending data for MonitorID = " + monParameters.getMonitorId(), e);
                return false;
            }
        }
        /**
         * detDelVectors
         *  When a vector needs to be deleted, the delete flag is set on its MonFreqDataModel.
         *  
         *  Sample data in KEPsite.exe
         *  46:Queuing at RC MC|Queuing1.Device1.Tag0 Queuing1.Device1.Tag1                                                    
         *  46:Waiting time at IO|Queuing1.Device1.Tag0 Queuing1.Device1.Tag1     
         *  47:IO Processing Time|3001 3002
         *  47:Number of Context Switches|nan nan
         *  48:IO b/w NE and RC|7020 7021
         *  48:Service time at RC|nan nan

         *	DELETE_VECTORS|Queuing1.Device1.Tag0:CountOfOccurance
         *	DELETE_VECTORS| Queuing1.Device1.Tag1:CountOfOccurance
         * 
         * @param metricData
         */
        private void detDelVectors(string metricData)
        {
            // Drops the 14-character "DELETE_VECTOR|" prefix, then splits on spaces. Each token's
            // text before ':' is looked up as a seq id, so "46:CPU 47:Mem" marks sequences 46 and
            // 47. Ids not in the map are ignored.
            String[] tabularVectors = metricData.Substring(14, metricData.Length - 14).Split(new char[] { ' ' });
            foreach (string vectorDetail in tabularVectors)
            {
                String[] vecArr = vectorDetail.Split(new char[]{':'});
                if (seqDataModelMap.TryGetValue(vecArr[0], out dataModel))
                    dataModel.setDeleteVec(true);
            }
        }

        /// <summary>
        /// Only prints the byte count and the whole array as text, then returns true. The catch
        /// logs the monitor id and returns false.
        /// </summary>
        public bool sendOutputUsingByteBuffer(byte[] byteBuf, int numReadBytes)
        {
            try
            {

                System.Console.WriteLine("Num of Read Bytes - " + numReadBytes);
                System.Console.WriteLine("Samples of byteBuf - " + CyreRa.common.CmonUtils.ConvertByteArrayToString(byteBuf));


                return true;
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "sendOutputUsingByteBuffer", "Exception in sending result to NetStorm. Test run" + " may be stopped. Monitor = " + monParameters.ToString() + " , Monitor Id: " +
                        monParameters.getMonitorId() + ", Exception = " + e.Message);
                return false;
            }
        }
    }
}
