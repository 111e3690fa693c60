using commonConnections.api;
using commonConnections.impl;
using CyreRa.common;
using System;
using System.Threading;

namespace CyreRa
{
    /// <summary>
    /// LPS Monitor executor which prepare a LPS monitor object
    /// by passing the jaguar monitor parameters
    /// </summary>
    public class LPSMonExecutor
    {
        private NDCServerInfo ndcServerInfo;

        private CmonUtils cmonUtils;

        private MonParameters monParameters;

        private TestRunObserver testRunObserver;

        private MonitorExecutor monExecutor;

        private ServerAgentHelper helper;

        private String className = "LPSMonExecutor";

        private int maxRetry = 5;

        private int retryInterval = 5 * 1000;   //Wait for 5 second

        /// <summary>
        /// Constructor
        /// </summary>
        public LPSMonExecutor(CmonUtils cmonUtils, MonParameters monParameters, NDCServerInfo ndcServerInfo, TestRunObserver testRunObserver, MonitorExecutor monExecutor, ServerAgentHelper helper)
        {
            this.cmonUtils = cmonUtils;
            this.monParameters = monParameters;
            this.ndcServerInfo = ndcServerInfo;
            this.testRunObserver = testRunObserver;
            this.monExecutor = monExecutor;
            this.helper = helper;
        }

        /// <summary>
        /// This method starts and prepare the LPS monitor object.
        /// </summary>
        public bool startMonitor()
        {
            String methodName = "startMonitor";
            CmonLogger.infoLog(className, methodName, "monitor Id = " + monParameters.getMonitorId() + ", NDC [" + ndcServerInfo + "]");
            try
            {
                ConnectionManager serverSendConFileMngr = new ConnectionManager(
                   ndcServerInfo, helper, cmonUtils, testRunObserver, ConnectionSubType.STR_CM_GET_CSV_REQ);

                int countRetry = 0;
                while (true)
                {
                    countRetry++;
                    if (serverSendConFileMngr.createConnection() == Constants.SUCCESS)
                    {
                        CmonLogger.infoLog(className, methodName, "Connection made with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Socket = " + serverSendConFileMngr.getSocketAddress());
                        break;
                    }
                    else if (countRetry > maxRetry)
                    {
                        CmonLogger.errorLog(className, methodName, "Max retry count (" + maxRetry + ") is exceed. Connection is not made with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Request Id = " + monParameters.getMonitorId());
                        return false;
                    }
                    else
                    {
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
                            CmonLogger.stackTraceLog(className, methodName, "Caught error in waiting thread to make connection with NDC [" + ndcServerInfo.getActiveNDCAddress() + "], Request Id = " + monParameters.getMonitorId(), e);
                        }
                    }
                }

                //Send the connection acknowledgment to status server.
                if (!sendLPSConnectionAckMessage(serverSendConFileMngr))
                {
                    if (serverSendConFileMngr.getConnection() != null)
                    {
                        serverSendConFileMngr.getConnection().closeConnection();
                    }
                    return false;
                }


                //Set the monitor executor
                monExecutor.setConnMngr(serverSendConFileMngr);

                //start lps monitor thread
                MonitorModel monitor = new LPSMonFactory().getMonitorObj(monParameters, cmonUtils, monExecutor);
                if (monitor != null)
                {
                    CmonLogger.infoLog(className, methodName, "Monitor is invoked - " + monParameters.getCmdArgs());
                    monitor.startMonitorThread();
                }
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "startMonitor", "Caught exception in parsing lps based monitor request. NDC [" + ndcServerInfo + "], Request Id = " + monParameters.getMonitorId(), e);
                return false;
            }
        }

        /// <summary>
        /// This method first prepare the message to send to the status server and then 
        /// send the message with respect to connection.  
        /// </summary>
        private bool sendLPSConnectionAckMessage(ConnectionManager serverSendConFileMngr)
        {
            CmonLogger.infoLog(className, "sendLPSConnectionAckMessage", "method called. Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + monParameters.getTestRun() + ", NDC [" + ndcServerInfo + "], Socket = " + serverSendConFileMngr.getSocketAddress());
            try
            {
                String START_CSV_MESSAGE = NDCMessages.getLPSConnAckMessage(helper, monParameters.getTestRun(), monParameters.getMonitorId(), helper.getCmonHost());
                try
                {
                    serverSendConFileMngr.getConnection().sendRequest(START_CSV_MESSAGE);
                }
                catch (ConnectionException)
                {
                    CmonLogger.infoLog(className, "sendLPSConnectionAckMessage", "Message to NDC = " + START_CSV_MESSAGE + ". Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + monParameters.getTestRun() + ", NDC [" + ndcServerInfo + "], Socket = " + serverSendConFileMngr.getSocketAddress() + " could not sent successfully due to break connection.");
                    return false;
                }
                CmonLogger.debugLog(className, "sendLPSConnectionAckMessage", "Message to NDC = " + START_CSV_MESSAGE + ". Monitor Id = " + monParameters.getMonitorId() + ", Test Run = " + monParameters.getTestRun() + ", NDC [" + ndcServerInfo + "], Socket = " + serverSendConFileMngr.getSocketAddress() + " has been sent successfully.");
                return true;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "sendLPSConnectionAckMessage", "caught exception in sending LPS connection acknowlege message", e);
                return false;
            }
        }
    }
}
