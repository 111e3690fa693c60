using CyreRa.common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace CyreRa
{
    class GartaRixControlMgr
    {
        private static string className = "GartaRixControlMgr";
        private string testRunNum;

        private Server server;
        private MonParameters monParameters;
        private CmonConfig cmonConfig;
        private TestRunMgr testRunMgr;
        private StreamReader br;

        public GartaRixControlMgr(Server server, MonParameters monParameters, TestRunMgr testRunMgr, CmonConfig cmonConfig, StreamReader br)
        {
            CmonLogger.infoLog(className, "GartaRixControlMgr", "Method called. Type = " + monParameters.getType());

            if (!(monParameters.getType().Equals(Server.STR_START_TEST_RUN)))
            {
                CmonLogger.errorLog(className, "GartaRixControlMgr", "Warning: Control connection is made for message " + monParameters.getType() + " which is not start test run message. Test run = " + monParameters.getTestRun());
            }

            this.server = server;
            this.monParameters = monParameters;
            this.testRunMgr = testRunMgr;
            this.cmonConfig = cmonConfig;
            this.br = br;
            this.testRunNum = monParameters.getTestRun();
        }

        private void closeControlConnection()
        {
            CmonLogger.infoLog(className, "closeControlConnection", "Method called.");

            try
            {
                // Killing server thread, so if server thread urged here then don't kill it gracefully
                CmonLogger.infoLog(className, "closeControlConnection", "Killing server thread.");
                server.stopServerThread();
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "closeControlConnection", "Exception in closeControlConnection()", ex);
                CmonLogger.infoLog(className, "closeControlConnection", "Exception in closeControlConnection()");
            }
        }

        public void startControlCommunication(String cmdString)
        {
            /* Process first cmdString which is read by Core CydeVo for recognizing that this is control connection */
            processControlMessage(monParameters, cmdString);

            try
            {
                String str;

                /* Start read loop in which read commands till connection is not closed */
                while ((str = br.ReadLine()) != null)
                {
                    monParameters.parseMonParams(str);

                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(className, "startControlCommunication", "Start Session data line : " + str);
                    }

                    processControlMessage(monParameters, str);
                }

                CmonLogger.errorLog(className, "startControlCommunication", "Connection closed or error while waiting for control message from NS. " + server.clientSocketName);
                closeControlConnection();
            }
            catch (ObjectDisposedException)
            {
                /* this happens while Server message is in progress and server thread is urged*/
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "startControlCommunication", "Exception in startControlCommunication(), " + server.clientSocketName, ex);
                CmonLogger.infoLog(className, "startControlCommunication", "Exception in startControlCommunication(), " + server.clientSocketName);
                closeControlConnection();
            }
        }

        /* This procedure processes control messages from NS for a test run */
        public void processControlMessage(MonParameters monParameters, String cmdString)
        {
            //addTestrun to hashmap

            int misCount = monParameters.getHBMissCount();
            if (misCount < 0)
            {
                misCount = CydeVo.maxHBMisCount;
            }

            if (monParameters.getType().Equals(Server.STR_START_TEST_RUN))
            {
                CmonLogger.monitorLog(testRunNum, "NA", -1, "Received start test run message from NS. msg = " + cmdString);
                CmonLogger.infoLog(className, "processControlMessage", "Start Test Run " + testRunNum);

                //   <STR_START_TEST_RUN>  processStartTestRunMsgFromNetStorm
                try
                {
                    if (testRunMgr.controlConnMap.TryAdd(testRunNum, monParameters))
                    {
                        CmonLogger.infoLog(className, "processControlMessage", "controlConnMap: Start New Test Run (" + testRunNum + ")");
                    }
                }
                catch (Exception e)
                {
                    CmonLogger.errorLog(className, "addMon", "Exception occurs on adding entries in controlConnMap: " + e.Message);
                }

                /* This method
                 * Creates Timer Entry for Test Run
                 * Creates Partition sub-dir
                 * Adds a Monitor to the list, if not exist
                 */
                testRunMgr.processStartTestRunMsgFromNetStorm(testRunNum, monParameters.getHbInterval(), monParameters.getMonPartitionID(), misCount, false);
            }
            else if (monParameters.getType().Equals(Server.STR_RUNNING_TEST_RUN))
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "processControlMessage", "Running Test Run " + testRunNum);
                }
                try
                {
                    if (testRunMgr.controlConnMap.TryAdd(testRunNum, monParameters))
                    {
                        CmonLogger.infoLog(className, "processControlMessage", "controlConnMap: Running Test Run (" + testRunNum + ")");
                    }
                }
                catch (Exception e)
                {
                    CmonLogger.errorLog(className, "addMon", "Exception occurs on adding entries in controlConnMap: " + e.Message);
                }

                //   <STR_RUNNING_TEST_RUN>  processHeartBeatMsgFromNetstorm
                testRunMgr.processHeartBeatMsgFromNetstorm(testRunNum,
                      monParameters.getHbInterval(),
                      monParameters.getHbSeqNo(),
                      monParameters.getMonPartitionID(),
                      misCount,
                      false);
            }
            else if (monParameters.getType().Equals(Server.STR_END_TEST_RUN))
            {
                CmonLogger.monitorLog(testRunNum, "NA", -1, "Received end test run message from NS. msg = " + cmdString);
                CmonLogger.infoLog(className, "processControlMessage", "End Test Run Got " + testRunNum);

                /* This method
                 * Deletes Test Run node from testrunList in testRunMgr
                 * Destroys Monitor from MonList
                 * Removes test run node and destroy partition in all Monitor testrunlist
                 */
                testRunMgr.procTestRunEndMsgFromNetStorm(testRunNum, monParameters.getMonPartitionID(), false);

                /* close control connection */
                closeControlConnection();
            }
            else
            {
                CmonLogger.errorLog(className, "processControlMessage", "Got a hb message of unknown type testRunNo = " + testRunNum + ", Type = " + monParameters.getType());
            }
        }
    }
}
