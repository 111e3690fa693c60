using System.Collections.Generic;

namespace CyreRa.monitor
{
	/**
     * This class store the sequence id , vector name and sample data
     */
    public class MonFreqDataModel
    {
        /// <summary>
        /// Cleared after the first output line, so the vector name is sent only once.
        /// </summary>
        private bool isFirstSample = true;
        private byte[] vecArr;
        private byte[] seqIdArr;
        private bool isDeleteVec;//This is used to store is the vector is required to be deleted
        /// <summary>
        /// Null until the first addData. After that it holds numSamples entries, where a null entry
        /// means no data for that block.
        /// </summary>
        private List<byte[]> dataArrL;



        public bool IsFirstSample()
        {
            return isFirstSample;
        }

        public void setFirstSample(bool isFirstSample)
        {
            this.isFirstSample = isFirstSample;
        }

        public bool IsDeleteVec()
        {
            return isDeleteVec;
        }

        public void setDeleteVec(bool isDeleteVec)
        {
            this.isDeleteVec = isDeleteVec;
        }

        public byte[] getVecArr()
        {
            return vecArr;
        }

        public void setVecArr(byte[] vecArr)
        {
            this.vecArr = vecArr;
        }

        public List<byte[]> getDataArrL()
        {
            return dataArrL;
        }

        public void setDataArrL(List<byte[]> dataArrL)
        {
            this.dataArrL = dataArrL;
        }

        public byte[] getSeqIdArr()
        {
            return seqIdArr;
        }

        public void setSeqIdArr(byte[] seqIdArr)
        {
            this.seqIdArr = seqIdArr;
        }

        /// <summary>
        /// Replaces the entry at currIndex, which must be below numSample. The first call fills the
        /// list with numSample nulls.
        /// </summary>
        public void addData(int numSample, int currIndex, byte[] data)
        {
            if (dataArrL == null)
            {
                dataArrL = new List<byte[]>(numSample);
                reset(numSample, false);
            }
            dataArrL.RemoveAt(currIndex);
            dataArrL.Insert(currIndex, data);

        }
        //After sending the data for this sample we need to reset the all sample data buffers.
        //This method is called after sending the data.
        public void reset(int numSample, bool flag)
        {
            if (dataArrL != null)
            {
                // With flag false this fills an empty list with numSample nulls. With flag true
                // each pass removes one entry and appends a null, so the length stays the same.
                for (int i = 0; i < numSample; i++)
                {
                    //In case of second reset deleting the header i.e element at index 0 is not required because
                    //it was not added in first reset anymore because of sending the data in between.
                    if (flag) { dataArrL.RemoveAt(1); }
                    dataArrL.Add(null);
                }
            }
        }
    }
}
