/*
 * Base for server responses and holds the server info they came from.
 */
namespace CyreRa
{
	public class NDCResponseMessage
	{
         public NDCServerInfo ndcServerInfo;

        public string getNDCAddress()
        {
            // Without server info this returns an empty string, not null.
            if (ndcServerInfo != null)
            {
                return ndcServerInfo.getActiveNDCAddress();
            }
            return "";
        }

        public NDCServerInfo getNdcServerInfo()
        {
            return ndcServerInfo;
        }

        public void setNdcServerInfo(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }
    }
}
