using System;
using System.Threading;
using commonConnections.api;
using CyreRa.common;

namespace CyreRa
{
	//This class runs a command session asked by NDC (run command message, type 6) in outbound mode.
	//It makes a new connection with NDC and runs a Server Session over it: the session sends the session started
	//message with the request id, then runs the commands NDC sends (RUN_CMD, FTPFile, ...) till CLOSE_SESSION.
	public class RunCommandExecutor
	{
		private static string className = "RunCommandExecutor";
		private NDCRunCommandMessage runCommandMessage;
		private CmonConfig cmonConfig;
		private CmonUtils cmonUtils;
		private ServerAgentHelper helper;
		private TestRunObserver testRunObserver;
		private NDCServerInfo ndcServerInfo;
		private ConnectionManager connectionManager;
		private string requestId = "NA";
		private int maxRetry = 5;
		private int retryInterval = 5 * 1000;   //Wait for 5 second
		private object sendLock = new object();

		public RunCommandExecutor(NDCRunCommandMessage runCommandMessage, CmonConfig cmonConfig, CmonUtils cmonUtils, ServerAgentHelper helper, TestRunObserver testRunObserver, NDCServerInfo ndcServerInfo)
		{
			this.runCommandMessage = runCommandMessage;
			this.cmonConfig = cmonConfig;
			this.cmonUtils = cmonUtils;
			this.helper = helper;
			this.testRunObserver = testRunObserver;
			this.ndcServerInfo = ndcServerInfo;
			if (runCommandMessage != null && runCommandMessage.RequestId != null)
				this.requestId = runCommandMessage.RequestId;
			this.connectionManager = new ConnectionManager(ndcServerInfo, helper, cmonUtils, testRunObserver, ConnectionSubType.RUNCOMMAND);
		}

		//Entry point of run command thread
		public void run()
		{
			string fn = "run";
			CmonLogger.infoLog(className, fn, "Method called. Request Id = " + requestId + ", NDC [" + ndcServerInfo + "]");
			try
			{
				if (!makeConnection())
					return;

				if (CydeVo.serverSessionTimeout > 0)
				{
					CmonLogger.infoLog(className, fn, "Server Session Timeout = " + CydeVo.serverSessionTimeout + " ms. Request Id = " + requestId);
					connectionManager.getConnection().setConnectionTimeOut(CydeVo.serverSessionTimeout);
				}

				MonParameters monParams = new MonParameters(CydeVo.seqNum++, cmonUtils, cmonConfig);
				monParams.parseMonParams(Server.STR_START_SESSION + ":MON_ID=" + requestId + ";");
				CmonLogger.infoLog(className, fn, "Starting session. Request Id = " + requestId + ", Socket = " + getSocketAddress());
				new ServerSession(this, monParams, cmonUtils).startSession();
				CmonLogger.infoLog(className, fn, "Session is over. Request Id = " + requestId + ", Socket = " + getSocketAddress());
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, fn, "Caught exception in running command session. Request Id = " + requestId + ", NDC [" + ndcServerInfo + "]", e);
			}
			finally
			{
				closeConnection();
			}
		}

		//Make connection with NDC, retry on failure
		private bool makeConnection()
		{
			string fn = "makeConnection";
			int countRetry = 0;
			while (true)
			{
				countRetry++;
				if (connectionManager.createConnection() == Constants.SUCCESS)
				{
					CmonLogger.infoLog(className, fn, "Connection made with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + connectionManager.getSocketAddress() + ", Request Id = " + requestId);
					return true;
				}
				if (countRetry > maxRetry)
				{
					CmonLogger.errorLog(className, fn, "Max retry count (" + maxRetry + ") is exceed. Connection is not made with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Request Id = " + requestId);
					return false;
				}
				try
				{
					if (ndcServerInfo.getBackupNDCServerList().Count > 0)
					{
						retryInterval = (int)ndcServerInfo.getNDCRetryPolicy().getTimeInterval();
					}
					Thread.Sleep(retryInterval);
				}
				catch (Exception e)
				{
					CmonLogger.stackTraceLog(className, fn, "Caught error in waiting thread to make connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Request Id = " + requestId, e);
				}
			}
		}

		public Connection getConnection()
		{
			return connectionManager.getConnection();
		}

		public ConnectionManager getConnectionMngr()
		{
			return connectionManager;
		}

		public ConnectionManager getManager()
		{
			return connectionManager;
		}

		public string getRequestId()
		{
			return requestId;
		}

		public ServerAgentHelper getServerHelper()
		{
			return helper;
		}

		public string getSocketAddress()
		{
			return connectionManager.getSocketAddress();
		}

		//Send message to NDC on session connection
		public bool sendOutput(string message)
		{
			if (message == null)
				return false;
			if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
				CmonLogger.debugLog(className, "sendOutput", "Request Id = " + requestId + ", Sending Data: " + message);
			try
			{
				Connection connection = connectionManager.getConnection();
				if (connection == null)
				{
					CmonLogger.errorLog(className, "sendOutput", "Connection is not available. Request Id = " + requestId);
					return false;
				}
				lock (sendLock)
				{
					connection.sendRequest(message);
				}
				return true;
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "sendOutput", "Exception in sending message to NDC. Request Id = " + requestId + ", Socket = " + getSocketAddress(), e);
				return false;
			}
		}

		//Send first numBytes bytes of buffer to NDC on session connection
		public bool sendOutputUsingByteBuffer(byte[] buffer, int numBytes)
		{
			if (buffer == null || numBytes < 0 || numBytes > buffer.Length)
				return false;
			if (CmonLogger.debugLevel >= CmonLogger.DEV_LEVEL)
				CmonLogger.debugLog(className, "sendOutputUsingByteBuffer", "Request Id = " + requestId + ", Sending bytes = " + numBytes);
			try
			{
				Connection connection = connectionManager.getConnection();
				if (connection == null)
				{
					CmonLogger.errorLog(className, "sendOutputUsingByteBuffer", "Connection is not available. Request Id = " + requestId);
					return false;
				}
				lock (sendLock)
				{
					connection.sendRequest(buffer, 0, numBytes);
				}
				return true;
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "sendOutputUsingByteBuffer", "Exception in sending data to NDC. Request Id = " + requestId + ", Socket = " + getSocketAddress(), e);
				return false;
			}
		}

		public void closeConnection()
		{
			try
			{
				if (connectionManager.getConnection() != null && connectionManager.getConnection().isConnected())
				{
					CmonLogger.infoLog(className, "closeConnection", "Closing session connection. Request Id = " + requestId + ", Socket = " + getSocketAddress());
					connectionManager.closeConnection();
				}
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "closeConnection", "Exception in closing session connection. Request Id = " + requestId, e);
			}
		}
	}
}
