/*
 * Test-run message that adds a progress interval to the test reply fields and stores the
 * NDCServerInfo passed to its constructor.
 */
namespace CyreRa
{
public class NDCTestRunMessage : NDCTestResponseMessage
{
	internal long progressInterval;
	
	public NDCTestRunMessage(NDCServerInfo ndcServerInfo):base()
	{
		this.ndcServerInfo = ndcServerInfo;
	}

	public virtual long getProgressInterval()
	{
		return progressInterval;
	}

	public virtual void setProgressInterval(long progressInterval)
	{
		this.progressInterval = progressInterval;
	}

	public override string ToString() 
	{
		// Requires ndcServerInfo to be non-null, since it is dereferenced directly.
		return "NDCTestRunMessage [testRun=" + testRun + ", paritionID=" + partitionId + ", "+ ndcServerInfo.ToString()+", progressInterval=" + progressInterval + "]";
	}
}
}
