/*
 * Response message carrying the server info given at construction and a result string, which stays
 * null until setResult is called. ToString calls ndcServerInfo.ToString(), so it needs a non-null
 * server info.
 */
using System;

namespace CyreRa
{
    public class NDCEmptyMessage : NDCResponseMessage
    {

        internal String className = "NDCEmptyMessage";

        internal String result;

        public NDCEmptyMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }


        public virtual String getResult()
        {
            return result;
        }

        public virtual void setResult(String result)
        {
            this.result = result;
        }


        public override String ToString()
        {
            return "NDCEmptyMessage [className=" + className + ", result=" + result + ", " + ndcServerInfo.ToString() + "]";
        }
    }
}
