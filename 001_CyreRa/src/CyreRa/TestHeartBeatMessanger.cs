using System;
using CyreRa.common;

namespace CyreRa
{
	//This class keeps an outbound test run (started by NDC) alive in Test Run Manager.
	//In inbound mode NetStorm sends start test run, running test run (heart beat) and end test run messages on the
	//control connection. In outbound mode there is no such connection, so Test Run Controller sends these messages
	//to Test Run Manager itself: the running test run file is created on start, kept by heart beats and removed on end.
	public class TestHeartBeatMessanger
	{
		private static string className = "TestHeartBeatMessanger";
		public const int DEFAULT_HEART_BEAT_INTERVAL = 10000; // 10 seconds = 10000 milliseconds
		private TestRunMgr testRunMgr;
		private string testRun = "NA";
		private long partitionID;
		private int heartBeatSeqNo = 0;
		private bool isEndTestSent = false;

		public TestHeartBeatMessanger(TestRunMgr testRunMgr, string testRun, long partitionID)
		{
			this.testRunMgr = testRunMgr;
			this.testRun = testRun;
			this.partitionID = partitionID;
			this.HeartBeatInterval = DEFAULT_HEART_BEAT_INTERVAL;
			this.NextHeartBeatInterval = CmonUtils.getCurrentMilliSeconds() + HeartBeatInterval;
		}

		//Interval (ms) between two heart beats of this test run
		public int HeartBeatInterval
		{
			get;
			set;
		}

		//Time stamp (ms) when next heart beat is due
		public long NextHeartBeatInterval
		{
			get;
			set;
		}

		//Test run starts: create running test run file and test run entry in Test Run Manager
		public void sendStartTestMessage()
		{
			CmonLogger.infoLog(className, "sendStartTestMessage", "method called. Test Run = " + testRun + ", Partition Id = " + partitionID + ", HeartBeat Interval = " + HeartBeatInterval);
			try
			{
				lock (this)
				{
					heartBeatSeqNo = 0;
					isEndTestSent = false;
					testRunMgr.processStartTestRunMsgFromNetStorm(testRun, HeartBeatInterval, partitionID, CydeVo.maxHBMisCount, true);
					NextHeartBeatInterval = CmonUtils.getCurrentMilliSeconds() + HeartBeatInterval;
				}
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "sendStartTestMessage", "Caught exception in sending start test message. Test Run = " + testRun + ", Partition Id = " + partitionID, e);
			}
		}

		//Heart beat of running test run, with rising sequence number
		public void sendHeatBeatMessage()
		{
			try
			{
				lock (this)
				{
					heartBeatSeqNo++;
					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
					{
						CmonLogger.debugLog(className, "sendHeatBeatMessage", "Test Run = " + testRun + ", Partition Id = " + partitionID + ", Sequence No = " + heartBeatSeqNo);
					}
					testRunMgr.processHeartBeatMsgFromNetstorm(testRun, HeartBeatInterval, heartBeatSeqNo, partitionID, CydeVo.maxHBMisCount, true);
					long currentTime = CmonUtils.getCurrentMilliSeconds();
					NextHeartBeatInterval += HeartBeatInterval;
					if (NextHeartBeatInterval <= currentTime)
						NextHeartBeatInterval = currentTime + HeartBeatInterval;
					if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
					{
						CmonLogger.debugLog(className, "sendHeatBeatMessage", "Next heart beat will be sent on " + CmonUtils.getDateFromMilliseconds(NextHeartBeatInterval) + ", Test Run = " + testRun + ", Partition Id = " + partitionID);
					}
				}
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "sendHeatBeatMessage", "Caught exception in sending heart beat message. Test Run = " + testRun + ", Partition Id = " + partitionID, e);
			}
		}

		//Test run is over: remove test run from Test Run Manager and its running test run file
		public void sendEndTestRunMessage()
		{
			CmonLogger.infoLog(className, "sendEndTestRunMessage", "method called. Test Run = " + testRun + ", Partition Id = " + partitionID);
			try
			{
				lock (this)
				{
					if (isEndTestSent)
					{
						CmonLogger.infoLog(className, "sendEndTestRunMessage", "End test message is already sent. Test Run = " + testRun + ", Partition Id = " + partitionID);
						return;
					}
					isEndTestSent = true;
					testRunMgr.procTestRunEndMsgFromNetStorm(testRun, partitionID, true);
				}
			}
			catch (Exception e)
			{
				CmonLogger.stackTraceLog(className, "sendEndTestRunMessage", "Caught exception in sending end test message. Test Run = " + testRun + ", Partition Id = " + partitionID, e);
			}
		}
	}
}
