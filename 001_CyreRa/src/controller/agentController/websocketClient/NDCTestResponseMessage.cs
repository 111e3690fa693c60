/*
 * Base for test replies, holding a test run name, a partition id and a result; getTestRunKey joins
 * the first two into one key.
 */
namespace CyreRa
{
	public class NDCTestResponseMessage : NDCResponseMessage
	{
		internal string testRun;
		internal long partitionId;
		internal string result;  // "ok" , "nok"

		public virtual string getResult()
		{
			return result;
		}

		public virtual void setResult(string result)
		{
			this.result = result;
		}

		public virtual void setTestRun(string testRun)
		{
			this.testRun = testRun;
		}

		public virtual string getTestRun()
		{
			return testRun;
		}
		
		public virtual long getPartitionId()
		{
			return partitionId;
		}
		
		public virtual void setPartitionId(long partitionId)
		{
			this.partitionId = partitionId;
		}
		
		public virtual string getTestRunKey()
		{
			// Example: test run "TR12" with partition 3 gives "TR12_3", and a null test run gives
			// "_3".
			return testRun + "_" + partitionId;
		}
	}
}
