/*
 * Status reply from the controller. It carries a result string, status, version and state, retry
 * limits, a cluster mode code, a list of supported connection protocols and error details, each
 * holding a default until a setter overwrites it.
 */
using System.Collections.Generic;

namespace CyreRa
{
public class NDCServerStatusMessage : NDCResponseMessage
{
	private string result; // ok, fail
	private string status;
	private string version;
	private string state = "1";
	/// <summary>
	/// These defaults hold until setters replace them: three retries, a retry interval of -1 and a
	/// cluster mode of -1.
	/// </summary>
	private int maxRetry = 3;
	private long retryInterval = -1;
	private List<ConnectionProtocolDTO> connectionProtocolLIist;
	private sbyte clusterMode = -1;
	/// <summary>
	/// protoVersion starts at "1", errorMsg starts empty and errorCode starts at -1.
	/// </summary>
	private string protoVersion = "1";
	private string errorMsg = "";
	private sbyte errorCode = -1;
		
	/// <summary>
	/// Public string constants holding the names protoVersion, errormsg and errorcode; this class
	/// does not read them itself.
	/// </summary>
	public static string PROTO_VERSION = "protoVersion";
	public static string ERROR_MSG = "errormsg";
	public static string ERROR_CODE = "errorcode";

	public NDCServerStatusMessage(NDCServerInfo ndcServerInfo):base() 
	{
		this.ndcServerInfo = ndcServerInfo;
	}
	public string getResult()
	{
		return result;
	}
	
	public virtual void setResult(string result)
	{
		this.result = result;
	}

	public sbyte getClusterMode()
	{
		return clusterMode;
	}
	
	public void setClusterMode(sbyte clusterMode)
	{
		this.clusterMode = clusterMode;
	}

	public virtual string getStatus()
	{
		return status;
	}

	public virtual void setStatus(string status)
	{
		this.status = status;
	}

	public virtual string getVersion()
	{
		return version;
	}
	
	public virtual void setVersion(string version)
	{
		this.version = version;
	}

	public virtual string getState()
	{
		return state;
	}

	public virtual void setState(string state)
	{
		this.state = state;
	}

	public virtual int getMaxRetry()
	{
		return maxRetry;
	}

	public virtual void setMaxRetry(int maxRetry)
	{
		this.maxRetry = maxRetry;
	}

	public virtual long getRetryInterval()
	{
		return retryInterval;
	}

	public virtual void setRetryInterval(long retryInterval)
	{
		this.retryInterval = retryInterval;
	}
	public string getProtoVersion()
	{
		return protoVersion;
	}
	public void setProtoVersion(string protoVersion)
	{
		this.protoVersion = protoVersion;
	}
	public string getErrorMsg()
	{
		return errorMsg;
	}
	public void setErrorMsg(string errorMsg)
	{
		this.errorMsg = errorMsg;
	}
	public sbyte getErrorCode()
	{
		return errorCode;
	}
	public void setErrorCode(sbyte errorCode)
	{
		this.errorCode = errorCode;
	}

	public override string ToString() 
	{
		// This method guards ndcServerInfo against null, which then concatenates as empty. The
		// protocol list, cluster mode and error fields are left out of the text.
		return "NDCServerStatusMessage [result=" + result + ", status=" + status + ", version=" + version + ", state=" + state + ", maxRetry=" + maxRetry 
			+ ", retryInterval=" + retryInterval + ", ndcServerInfo="+ (ndcServerInfo != null ? ndcServerInfo.ToString() : null)+"]";
	}

	public void setNdcProtocolList(List<ConnectionProtocolDTO> connectionProtocolLIist)
	{
		// Keeps the caller's list object, not a copy.
		this.connectionProtocolLIist = connectionProtocolLIist;
	}
	
	public List<ConnectionProtocolDTO> getNDCConnectionProtocolLIist()
	{
		return connectionProtocolLIist;
	}
}
}
