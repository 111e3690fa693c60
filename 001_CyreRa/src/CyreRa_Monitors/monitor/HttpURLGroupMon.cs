using System;
using System.Collections.Generic;

namespace CyreRa.monitor
{
	//This class holds the vector keys which are to be reported, joined by the vector separator.
	class HttpURLGroupMon
	{
		private System.Collections.Generic.List<string> vectorList;

        public HttpURLGroupMon()
		{
			vectorList = new List<String>();
		}

        public void setVectorKey(string vecKey)
		{
			vectorList.Add(vecKey);
		}
        /// <summary>
        /// Joins the keys in insertion order with the vector separator. No keys gives "", and a
        /// single key is returned with no separator.
        /// </summary>
        public string getVectorKey()
		{
			string vectorName = "";
            for (int i = 0; i < vectorList.Count; i++)
			{
				if (i == 0)
                    vectorName += vectorList[i];
				else
                    vectorName = vectorName + WindowClassMapping.vectorSeparator + vectorList[i];
			}
			return vectorName;
		}
	} //End of HttpURLGroupMon
}
