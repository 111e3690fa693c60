/*
 * Carries the partition id taken from a partition switch response. It also keeps the inherited
 * test run and current partition id, so both the old and new partition are available.
 */
namespace CyreRa
{
    public class NDCPartitionSwitchMessage : NDCTestResponseMessage
    {

        /// <summary>
        /// This field is internal, so code in the same assembly can set it without going through
        /// the setter.
        /// </summary>
        internal long newPartitonId;

        public NDCPartitionSwitchMessage(NDCServerInfo ndcServerInfo)
        {
            this.ndcServerInfo = ndcServerInfo;
        }

        public virtual long getNewPartitonId()
        {
            return newPartitonId;
        }

        public virtual void setNewPartitonId(long newPartitonId)
        {
            this.newPartitonId = newPartitonId;
        }

        public override string ToString()
        {
            return "NDCPartitionSwitchMessage [New Partiton Id=" + newPartitonId + ", Test Run=" + testRun + ", Partition Id=" + partitionId + ", " + ndcServerInfo.ToString() + "]";
        }
    }
}
