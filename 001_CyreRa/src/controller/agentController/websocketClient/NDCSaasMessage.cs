/*
 * Carries the fields of a SaaS controller exchange: client token, project, protocol and version,
 * plus the returned host, port, status and error. It defaults to a secure connection on port 443
 * with protocol version "1".
 */
namespace CyreRa
{
internal class NDCSaasMessage : NDCResponseMessage
{
	//client Info
	private string authtoken;
	private string projName;
	private string protocol;
	private string protoVer = "1";
	//Common
	private bool IsSecure = true; //default      
	/// <summary>
	/// Error and status codes start at -1 until set.
	/// </summary>
	private sbyte errorCode = -1;
	private sbyte statusCode = -1;
	private string errorMsg;
	private string host;
	private int port = 443; //default
	
	
	/// <summary>
	/// Stores the shared NDCServerInfo in the field inherited from NDCResponseMessage.
	/// </summary>
	public NDCSaasMessage(NDCServerInfo ndcServerInfo):base() 
	{
		this.ndcServerInfo = ndcServerInfo;
	}
    /**
	 * @return the IsSecure
	 */
	public bool isSecure() {
		return IsSecure;
	}

	/**
	 * @param IsSecure the IsSecure to set
	 */
	public void setSecure(bool IsSecure) {
		this.IsSecure = IsSecure;
	}

	public string getErrorMsg()
	{
		return errorMsg;
	}
	public string getHost()
	{
		return host;
	}
	public int getPort()
	{
		return port;
	}
	public void setErrorMsg(string errorMsg)
	{
		this.errorMsg = errorMsg;
	}
	public void setHost(string host)
	{
		this.host = host;
	}
	public void setPort(int port)
	{
		this.port = port;
	}
	public string getAuthtoken()
	{
		return authtoken;
	}
	public string getProjName()
	{
		return projName;
	}
	public string getProtocol()
	{
		return protocol;
	}
	public string getProtoVer()
	{
		return protoVer;
	}
	public sbyte getErrorCode()
	{
		return errorCode;
	}
	
	public void setAuthtoken(string authtoken)
	{
		this.authtoken = authtoken;
	}
	public void setProjName(string projName)
	{
		this.projName = projName;
	}
	public void setProtocol(string protocol)
	{
		this.protocol = protocol;
	}
	public void setProtoVer(string protoVer)
	{
		this.protoVer = protoVer;
	}
	public void setErrorCode(sbyte errorCode)
	{
		this.errorCode = errorCode;
	}
	public sbyte getStatusCode()
	{
		return statusCode;
	}
	public void setStatusCode(sbyte statusCode)
	{
		this.statusCode = statusCode;
	}
	/// <summary>
	/// Named toString in lower case, so it is a separate method that callers must invoke directly
	/// rather than an override used by string conversion. It prints every field, the auth token
	/// included.
	/// </summary>
	public string toString()
	{
		return "NDCSaasMessage [authtoken=" + authtoken + ", projName=" + projName + ", protocol=" + protocol + ", IsSecure=" + IsSecure + ", protoVer=" + protoVer 
				+ ", errorCode=" + errorCode + ", statusCode=" + statusCode + ", errorMsg=" + errorMsg + ", host=" + host + ", port=" + port + "]";
	}
}
}
