using commonConnections.impl;
using System;
using System.IO;
using System.Text;

namespace commonConnections.api
{
	using CmonLogger = CyreRa.CmonLogger;

	/// <summary>
	/// Base for connections: connect stores the info, validates it, then hands off to
	/// createConnection. Subclasses supply all transport I/O.
	/// </summary>
	public abstract class AbstractConnection : Connection
	{
		private String className = "AbstractConnection";

		protected ConnectionInfo connectionInfo;
		protected ConnectionType connectionType;
		protected ConnectionSubType conSubType;

		protected AbstractConnection()
		{

		}

		protected abstract int createConnection();

		public int connect(ConnectionInfo connectionInfo)
		{
			// The null check lets the call be logged even when the info is null, before validate
			// rejects it.
			CmonLogger.debugLog(className, "connect", "Creating Connection to Server where Connection info [" + (connectionInfo == null ? null : connectionInfo.ToString()) + "]");
			// Must be assigned before validate, which checks this field rather than the argument.
			this.connectionInfo = connectionInfo;

			StringBuilder sbError = new StringBuilder();
			// A null info throws ConnectionException with the collected message, and
			// createConnection is never reached.
			if (!this.validate(sbError))
				throw new ConnectionException(sbError.ToString());

			return createConnection();
		}
		public int connect(string host, String port, bool isSecure, Uri uri)
		{
			// Convert.ToInt32 throws FormatException on a non-numeric port and OverflowException
			// outside int range. A null port gives 0.
			connectionInfo = new ConnectionInfo(host, Convert.ToInt32(port), uri, isSecure);
			return connect(connectionInfo);
		}
		public int connect(String host, String port, bool isSecure)
		{
			connectionInfo = new ConnectionInfo(host, Convert.ToInt32(port), isSecure);

			return connect(connectionInfo);
		}

		/// <summary>
		/// Appends to the caller's builder, so messages from several checks can accumulate. Returns
		/// false only when the info is null.
		/// </summary>
		protected bool validate(StringBuilder sbError)
		{
			if (connectionInfo == null)
			{
				sbError.Append(" Connection Info is not initialized.\n");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Sends request to server
		/// </summary>
		public abstract void sendRequest(String message);

		public abstract void sendRequest(Byte[] message, int length);

		public abstract void sendRequest(Byte[] message, int offset, int length);

		/// <summary>
		/// Always throws. It is not virtual, so subclasses cannot replace it.
		/// </summary>
		public int sendRequest(MemoryStream byteBuffer)
		{
			CmonLogger.infoLog(className, "sendRequest(ByteBuffer byteBuffer)", "This method is not supported");
			throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method sendRequest(ByteBuffer byteBuffer) is not supported");
		}

		/// <summary>
		/// Sends request to server and give the response back
		/// </summary>
		public abstract String sendRequestAndWaitForResponse(String message);

		public abstract String sendRequestAndWaitForResponse(Byte[] message, int length);

		/// <summary>
		/// Reads string response from server
		/// </summary>
		public abstract String readResponseLine();

		/// <summary>
		/// Reads char response from server
		/// </summary>
		public abstract int readResponse(char[] message);

		/// <summary>
		/// Reads char response from server specifying char array , offset and length
		/// </summary>
		public abstract int readResponse(char[] message, int offset, int length);
		/// <summary>
		/// Reads Byte response from server
		/// </summary>
		public abstract int readResponse(Byte[] message);
		/// <summary>
		/// Reads Byte response from server specifying Byte array , offset and length
		/// </summary>
		public abstract int readResponse(Byte[] message, int offset, int length);

		/// <summary>
		/// Always throws. Like the MemoryStream send, it cannot be overridden.
		/// </summary>
		public int readResponse(System.IO.MemoryStream byteBuffer)
		{
			CmonLogger.infoLog(className, "readResponse(ByteBuffer byteBuffer)", "This method is not supported");
			throw new ConnectionException(ConnectionError.ConnectionErrorEnum.UNSUPPORTED_METHOD_EXCEPTION, "This method readResponse(ByteBuffer byteBuffer) is not supported");
		}

		/// <summary>
		/// Reads char response from server specifying char array and length
		/// </summary>
		public abstract int readResponse(char[] message, int length);

		/// <summary>
		/// Reads Byte response from server specifying Byte array and length
		/// </summary>
		public abstract int readResponse(Byte[] message, int length);


		/// <summary>
		/// Reads an integer response from server
		/// </summary>
		public abstract int readByte();
		public abstract void setConnectionTimeOut(int timeOUT);

		public abstract int getConnectionTimeOut();

		public abstract bool isConnected();

		public abstract bool closeConnection();

		public abstract void setFileProperties(ref FileStream fileStream, long fileSize);

		public abstract string getLocalAddress();

		public abstract string getLocalHost();

		public abstract string getLocalPort();

		public abstract string getRemoteHost();

		public abstract string getRemotePort();
		public abstract string getURL();

		public abstract string getBaseURL();

		public abstract bool getFTPStatus();

		public abstract string tostring();
	}
}
