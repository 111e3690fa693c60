/**
 * Purpose : class to store the vector-Id field,
 * */


namespace CyreRa.monitor

{
	/// <summary>
	/// Holds one vector's sequence id, display name, count and alive or deletable state. The state
	/// is a byte that uses the static ALIVE and DELETABLE values.
	/// </summary>
	public class VectorInfo
	{
		private byte state = VectorInfo.ALIVE;
		private static byte ALIVE = 0;
		private static byte DELETABLE = 1;
		private string completeVecName;
		/// <summary>
		/// -1 until setSeqID is called.
		/// </summary>
		private long seqID = - 1;
		private long vectCount;
		private string vectorName;
		private int delOccCount;
        public int getDelOccCount()
        {
            return delOccCount;
        }
        public void setDelOccCount (int delOccCount)
        {
            this.delOccCount = delOccCount;
        }
        public void setSeqID (long seqID)
        {
            this.seqID = seqID;
        }
        public long getSeqID ()
        {
            return seqID;
        }
        public bool isAlive ()
        {
            if (state == ALIVE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void setAlive ()
        {
            state = ALIVE;
        }
        public void setDeletable ()
        {
            state = DELETABLE;
        }
        public string getVectorName ()
        {
            return vectorName;
        }
        /// <summary>
        /// An index above 0 is appended after '#'. For example seqNum 7, index 2 and "Disk" give
        /// vectorName "Disk#2" and completeVecName "7:Disk#2|". An index of 0 or less keeps the
        /// name as given.
        /// </summary>
        public void setCompleteVecName (long seqNum, int index, string vecName)
        {
            if(index > 0){
				vectorName = vecName + "#" + index;
				completeVecName = seqNum + ":" + vectorName + "|";
			} else {
				vectorName = vecName;
				completeVecName = seqNum + ":" + vectorName + "|";
			}
        }

        public string getCompleteVecName()
        {
            return completeVecName;
        }

        public void setVectCount(long vectCount)
        {
            this.vectCount = vectCount;
        }

        public long getVectCount()
        {
            return vectCount;
        }
    }
}
