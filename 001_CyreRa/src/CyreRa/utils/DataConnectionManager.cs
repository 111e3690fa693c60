using System;
using System.Threading;
using commonConnections.api;
using commonConnections.impl;
using CyreRa.common;

namespace CyreRa
{
    public class DataConnectionManager : ConnectionManager
    {
		private static string className = "DataConnectionManager";
		private long lastHeartBeatTS = 0; // save last heart beat timestamp.
		private long heartBeatSequenceCount = 0;
		private string testRun = "NA";
		private long partitionID = -1;
		
        public DataConnectionManager(NDCServerInfo ndcServerInfo, TestRunObserver testRunObserver, ServerAgentHelper helper, CmonUtils cmonUtils, String testRun, long partitionID)
            : base(ndcServerInfo, helper, cmonUtils, testRunObserver, ConnectionSubType.DATA)
        {
            this.testRun = testRun;
            this.partitionID = partitionID;
            CmonLogger.infoLog(className, "contructor", "Data Connection Manager initialized. NDC: " + ndcServerInfo + ", Time out = " + agentHelper.getNdcAckTimeout() + " ms, Protocol Type = " + connectionType + "Protocol SUB Type = " + connectionSubType + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
        }

        public sbyte sendDataToNDC(byte[] dataArray, int dataLength)
        {
            lock (this)
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "sendDataToNDC", "Data Size = " + dataLength + " Bytes. NDC[" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID);
                }

                if ((connection == null) || (!connection.isConnected()))
                {
                    CmonLogger.infoLog(className, "sendDataToNDC", "Connection is not available, making connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], , Test Run = " + testRun + ", partition Id = " + partitionID);
                    sbyte ackMessageStatus = sendAckMessageAndCheckResponse();
                    if (ackMessageStatus == Constants.FAIL)
                    {
                        return Constants.FAIL;
                    }

                    if (ackMessageStatus == Constants.TEST_NOT_RUNNING)
                    {
                        return Constants.TEST_NOT_RUNNING;
                    }
                }

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "sendDataToNDC", "Sending data [" + CmonUtils.ConvertByteArrayToString(dataArray) + " NDC[" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                }

                try
                {
                    connection.sendRequest(dataArray, 0, dataLength);
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(className, "sendDataToNDC", "Number of bytes (" + dataLength + ") send to to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                    }
                    lastHeartBeatTS = CmonUtils.getCurrentMilliSeconds();
                }
                catch (ConnectionException e)
                {
                    CmonLogger.stackTraceLog(className, "sendDataToNDC", "Exception: Occured in sending data to NDC =" + ndcServerInfo.getNDCAddressByConnectingMode() + "], Test Run = " + testRun + ", Partition Id = " + partitionID + ", Socket = " + getSocketAddress(), e);
                    closeConnection();
                    return Constants.FAIL;
                }
                return Constants.SUCCESS;
            }
        }

        private ConnectionType getConnectionType(String connectionStr)
        {
            CmonLogger.infoLog(className, "getConnectionType", "Method called. connection string = " + connectionStr);
            if (connectionStr.Equals("TCP", StringComparison.CurrentCultureIgnoreCase))
            {
                return ConnectionType.SOCKET;
            }
            else if ((connectionStr.Equals("WS", StringComparison.CurrentCultureIgnoreCase)) || (connectionStr.Equals("WSS", StringComparison.CurrentCultureIgnoreCase)))
            {
                return ConnectionType.WEBSOCKET;
            }
            return ConnectionType.SOCKET;
        }

        public sbyte createConnection()
        {
            CmonLogger.debugLog(className, "createConnection", "Method called.");
            connectionType = getConnectionType(agentHelper.getConnectionType());
            if (agentHelper.getConnectionType().Equals("WSS", StringComparison.CurrentCultureIgnoreCase))
            {
                ndcServerInfo.getConnectionInfoByConnectingMode().setSecure(true);
            }
            else
            {
                ndcServerInfo.getConnectionInfoByConnectingMode().setSecure(false);
            }
            CmonLogger.debugLog(className, "createConnection", "Connection Type =" + connectionType + ", NDC Server Info = " + ndcServerInfo + ", Test Run = " + testRun + ", Partition ID = " + partitionID);
            try
            {
                connection = AgentConnectionFactory.getInstance().createConnectionInstance(connectionType, connectionSubType);
            }
            catch (ConnectionException ce)
            {
                CmonLogger.stackTraceLog(className, "createConnection", "Caught exception in creating connection object for " + connectionType + ", Test Run = " + testRun + ", Partition Id = " + partitionID + ", Server " + ndcServerInfo, ce);
                return Constants.FAIL;
            }
            try
            {
                int connectionMadeTimeStamp = 0; // in ms

                do
                {
                    if (connect(ndcServerInfo.currentActiveConnectionInfo()))
                    {
                        CmonLogger.infoLog(className, "createConnection", "Connection is made to NDC [" + ndcServerInfo.currentActiveConnectionInfo() + "], Socket = " + connection.getRemoteHost() + ":" + connection.getRemotePort() + ", Connection Type =" + connectionType + ", Connection Sub-Type :" + connectionSubType + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
						CmonLogger.monitorLog(className, "NDC [" + ndcServerInfo.getActiveNDCAddress() + "]", -1, 
							"Data Connection is made to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + 
							connection.getRemoteHost() + ":" + connection.getRemotePort() + 
							", Test Run = " + testRun + ", Partition Id = " + partitionID);
                        return Constants.SUCCESS;
                    }
                    else
                    {
                        // connection could not made. try again.
                        CmonLogger.infoLog(className, "createConnection", "Data Connection is not made to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], for test tun = " + testRun + ", partition id =" + partitionID + " again will try after =  " + ndcServerInfo.getNDCRetryPolicy().getTimeInterval() + " ms.");
						CmonLogger.monitorLog(className, "NDC [" + ndcServerInfo.getActiveNDCAddress() + "]", -1, 
							"Data Connection is not made to NDC [" + ndcServerInfo.getActiveNDCAddress() + 
							"], Test Run = " + testRun + ", Partition Id = " + partitionID + 
							". Again will connection retry after " + ndcServerInfo.getNDCRetryPolicy().getTimeInterval() + " ms");
                        try
                        {
                            Thread.Sleep((int)ndcServerInfo.getNDCRetryPolicy().getTimeInterval());
                        }
                        catch (ThreadInterruptedException)
                        {
                            CmonLogger.errorLog(className, "createConnection",  "Current Thread is interrupted. NDC [" + ndcServerInfo + "], Connection Type = " + connectionType + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                            closeConnection();
                            return Constants.FAIL;
                        }
                            connectionMadeTimeStamp += (int) ndcServerInfo.getNDCRetryPolicy().getTimeInterval();
                    }
                }
                while (connectionMadeTimeStamp <= 300000);

                CmonLogger.infoLog(className, "createConnection", "Max connect time is excceded to make connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], So Test Run(" + testRun + "[partition id " + partitionID + "]) should be closed.");
				CmonLogger.monitorLog(className, "NDC [" + ndcServerInfo + "]", -1, "Max connect time is excceded to make data connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "] for Test Run = " + testRun + ", Partition Id = " + partitionID + ", So Test Run would be closed");
                closeConnection();
                return Constants.FAIL;
            }
            catch (ConnectionException ce)
            {
                CmonLogger.stackTraceLog(className, "createConnection", "Error Cause in Connection Creation : " + ce.getError() + ", Exception Message =" + ce.Message + ", Test Run = " + testRun + ", Partition Id = " + partitionID, ce);
                closeConnection();
                return Constants.FAIL;
            }
        }
        public sbyte sendDataHeartBeatMessage()
        {
            CmonLogger.debugLog(className, "sendDataHeartBeatMessage", "method called. NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id =" + partitionID);
            if ((connection == null) || (!connection.isConnected()))
            {
                // Connection is not made. make Connection 
                CmonLogger.infoLog(className, "sendDataHeartBeatMessage", "Connection is not available, making connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Type = " + ServerAgentStatus.DATA_CONNECTION + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                sbyte ackMessageStatus = sendAckMessageAndCheckResponse();
                if (ackMessageStatus == -2)
                {
                    return Constants.BREAK_CONNECTION;
                }
                if (ackMessageStatus == Constants.TEST_NOT_RUNNING)
                {
                    return Constants.TEST_NOT_RUNNING;
                }
            }

            // Sending message to NDC
            CmonLogger.infoLog(className, "sendDataHeartBeatMessage", "Sending Heart Beat message (" + NDCMessages.getDataHeartBeatMessage() + ") to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
            try
            {
                connection.sendRequest(NDCMessages.getDataHeartBeatMessage());
                lastHeartBeatTS = CmonUtils.getCurrentMilliSeconds();
                heartBeatSequenceCount++;
                CmonLogger.debugLog(className, "sendDataHeartBeatMessage", "Heart beat message sent successfully with sequence count =" + heartBeatSequenceCount + " [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
            }
            catch (ConnectionException e)
            {
                CmonLogger.stackTraceLog(className, "sendDataHeartBeatMessage", "Caught exception to send Data Connection Message to NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID, e);
                closeConnection();
                return -1;
            }
            return Constants.SUCCESS;
        }

        private sbyte sendAckMessageAndCheckResponse()
        {
            CmonLogger.debugLog(className, "sendAckMessageAndCheckResponse", "Method called to create data connection., Test Run = " + testRun + ", Partition Id = " + partitionID);
            sbyte rc = Constants.FAIL;

            if (createConnection() != Constants.SUCCESS)
            {
                return Constants.FAIL;
            }
            else
            {
                CmonLogger.infoLog(className, "sendAckMessageAndCheckResponse", "Data connection created successfully with NDC Adress =" + ndcServerInfo.getActiveNDCAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
            }
            try
            {
                String message = NDCMessages.getDataConnectionMessage(agentHelper, agentHelper.getTierName(), agentHelper.getCmonHost(), agentHelper.getInstanceName(), testRun);
                CmonLogger.infoLog(className, "sendAckMessageAndCheckResponse", "Sending data connection acknowledge message to NDC[ " + ndcServerInfo.getActiveNDCAddress() + ", Message = " + message + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                String response = connection.sendRequestAndWaitForResponse(message);
                if (response == null)
                {
                    CmonLogger.errorLog(className, "sendAckMessageAndCheckResponse", "Error: Data Connection has been closed from NDC Server [" + ndcServerInfo + "]. Test Run = " + testRun + ", Partition Id = " + partitionID);
                    closeConnection();
                    return Constants.FAIL;
                }
                else if ((response.IndexOf("is not running", StringComparison.CurrentCultureIgnoreCase) > -1) && (response.IndexOf("Error;Test", StringComparison.CurrentCultureIgnoreCase) > -1))
                {
                    CmonLogger.infoLog(className, "sendAckMessageAndCheckResponse", "Error: Data Connection closing as test not running Server [" + ndcServerInfo + "]. Test Run = " + testRun + ", Partition Id = " + partitionID + ", Message = " + response);
                    closeConnection();
                    return Constants.TEST_NOT_RUNNING;
                }
                else if (response.IndexOf("Control connection does not exists", StringComparison.CurrentCultureIgnoreCase) > -1)
                {
                    CmonLogger.infoLog(className, "sendAckMessageAndCheckResponse", "Error: Data Connection closing as Control connection does not exists Server [" + ndcServerInfo + "]. Test Run = " + testRun + ", Partition Id = " + partitionID + ", Message = " + response);
                    closeConnection();
                    return Constants.TEST_NOT_RUNNING;
                }
                else
                {
                    rc = Constants.SUCCESS;
                }
            }
            catch (ConnectionException e)
            {
                if (e.getError().Equals(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT))
                {
                    CmonLogger.errorLog(className, "sendAckMessageAndCheckResponse", "TimeOut from NDC Controller = " + ndcServerInfo.getActiveNDCAddress() + ", Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                    return Constants.SUCCESS;
                }
                else
                {
                    CmonLogger.stackTraceLog(className, "sendDataToNDC", "Caught exception in sending monitor metrics to NDC[" + ndcServerInfo.getActiveNDCAddress() + "], Test Run = " + testRun + ", Partition Id = " + partitionID, e);
                    closeConnection();
                    return Constants.FAIL;
                }
            }
            catch (System.Exception)
            {
                CmonLogger.errorLog(className, "sendAckMessageAndCheckResponse", "connection is break from NDC Controller = " + ndcServerInfo.getActiveNDCAddress() + ", Socket = " + getSocketAddress() + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
                closeConnection();
                return Constants.FAIL;
            }
            return rc;
        }

        public long getLastHeartBeatTS()
        {
            return lastHeartBeatTS;
        }

        public void setLastHeartBeatTS(long currTS)
        {
            lastHeartBeatTS = currTS;
        }
    }
}
