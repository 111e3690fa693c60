/*
 * Tracks the monitors of one test run together with its heartbeat state. Monitors enter through
 * addMonInfo, which raises both the total and the running count. deleteMonInfo marks a monitor
 * stopped and lowers the running count, and deleteUnusedMonInfo later drops it from the list. The
 * monitor's decrement flag keeps a listed monitor from lowering the count twice. areAllMonOver
 * reports completion once the running count reaches zero, and the heartbeat fields are public as
 * well as reachable through getters and setters.
 */
namespace CyreRa {
	using System;
	using System.Collections;
	using CmonUtils = CyreRa.common.CmonUtils;

	public class TestRunMonInfo {

		private static string className = typeof(TestRunMonInfo).Name;
		/// <summary>
		/// Monitors not yet stopped; for a listed monitor it is lowered by deleteMonInfo or
		/// deleteUnusedMonInfo, whichever runs first, and not by both.
		/// </summary>
		private int numRunningMon = 0;
		/// <summary>
		/// Count of monitors ever added; nothing in this class lowers it, so it can exceed the list
		/// size once monitors are removed.
		/// </summary>
		private int totalMon = 0;
		private string strTestRun;
		private string startDateTime;
		/// <summary>
		/// Millisecond stamp set only by setAllMonEndTime; after the second constructor it stays 0
		/// until that method is called.
		/// </summary>
		private long allMonEndTime;
		public int hbInterval = 10000;
		public int hbLastSeqNum = -1;
		public long hbLastTimeStamp = -1;
		public int maxHBMissCount;
		public ArrayList listOfMonInfo = new ArrayList();
		public bool testRunning = true;

		public TestRunMonInfo(string strTestRun, int hbInterval, int hbSeqNo, long timeStamp, int maxHBMisCount) {
			this.strTestRun = strTestRun;
			this.hbInterval = hbInterval;
			this.hbLastSeqNum = hbSeqNo;
			this.hbLastTimeStamp = timeStamp;
			this.maxHBMissCount = maxHBMisCount;
			setAllMonEndTime();
		}

		/// <summary>
		/// Starts with one monitor, so both counts become 1; the heartbeat fields keep their
		/// defaults of interval 10000 and sequence and timestamp -1.
		/// </summary>
		public TestRunMonInfo(string strTestRun, MonParameters monParameters, int maxHBMisCount) {
			this.strTestRun = strTestRun;
			addMonInfo(monParameters);
			this.maxHBMissCount = maxHBMisCount;
		}
		
		public virtual string getTestRun() {
			return strTestRun;
		}

		public virtual int getTotalMon() {
			return totalMon;
		}

		public virtual int getRunningMon() {
			return numRunningMon;
		}

		public virtual string getDateTime() {
			return startDateTime;
		}

		public virtual int getHbInterval() {
			return (hbInterval);
		}

		public virtual int getHbLastSeqNum() {
			return (hbLastSeqNum);
		}

		public virtual long getHbLastTimeStamp() {
			return (hbLastTimeStamp);
		}

		public virtual int getMaxHBMissCount() {
			return (maxHBMissCount);
		}

		public virtual void setAllMonEndTime() {
			allMonEndTime = CmonUtils.getCurrentMilliSeconds();
		}

		public virtual void setHbInterval(int hbInterval) {
			this.hbInterval = hbInterval;
		}

		/// <summary>
		/// Records the local receive time rather than a supplied one; setHbTimeStamp sets the stamp
		/// explicitly instead.
		/// </summary>
		public virtual void setHbLastSeqNum(int seqNo) {
			this.hbLastSeqNum = seqNo;
			this.hbLastTimeStamp = CmonUtils.getCurrentMilliSeconds();
		}

		public virtual void setHbTimeStamp(long timeStamp) {
			this.hbLastTimeStamp = timeStamp;
		}

		public virtual void setMaxHBMissCount(int maxHBMisCount) {
			maxHBMissCount = maxHBMisCount;
		}

		public virtual void addMonInfo(MonParameters monParameters) {
			listOfMonInfo.Add(monParameters);
			totalMon++;
			numRunningMon++;
			CmonLogger.infoLog(className, "addMonInfo", monParameters.getMonName() + " " + monParameters.getSeqNum() + ", Number of the monitors in the list = " + listOfMonInfo.Count + ", Total monitors - " + totalMon + ", numRunningMon - " + numRunningMon);
		}

		public virtual void deleteMonInfo(MonParameters monParameters) {
			CmonLogger.infoLog(className, "deleteMonInfo", "MonitorList = " + listOfMonInfo.Count + ", Monitor is going to be delete = " + monParameters.getPgmPath());
			// A monitor already marked stopped returns here, so a repeated call cannot lower the
			// running count twice.
			if (! monParameters.isMonRunning()) {
				CmonLogger.monitorLog(strTestRun, monParameters.getPgmPath(), monParameters.getSeqNum(), "Warning: Monitor already mark as not running for Mon ID = " + monParameters.getMonitorId());
				return;
			}
			int index = listOfMonInfo.IndexOf(monParameters);
			monParameters.setMonNotRunning();
			// Only a listed monitor lowers the count, and the flag tells deleteUnusedMonInfo not
			// to lower it again. For example, adding A gives running 1, deleteMonInfo(A) gives 0,
			// and deleteUnusedMonInfo(A) then removes A and leaves 0.
			if (index > -1) {
				numRunningMon--;
				monParameters.setRunMonDecrmt(true);
			}
			CmonLogger.infoLog(className, "deleteMonInfo", "Total mon - " + totalMon + ", Running monitor count = " + numRunningMon);
		}
		
		public virtual bool areAllMonOver() {
			// Uses <= so a count driven below zero still reads as finished.
			if (numRunningMon <= 0) {
				return true;
			}
			return false;
		}

		public virtual long getAllMonEndTime() {
			return (allMonEndTime);
		}

		public virtual void deleteUnusedMonInfo(MonParameters monParameters) {
	        
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
				CmonLogger.debugLog(className, "deleteUnusedMonInfo", "Before -  Number monitor in the list - " + listOfMonInfo.Count + ", Sequence Number = " + monParameters.getSeqNum() + ", Monitor List = " + listOfMonInfo.Count);
			// IndexOf and Remove both match with Equals, and Remove drops only the first match.
			int indexNum = listOfMonInfo.IndexOf(monParameters);
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG) {
				CmonLogger.debugLog(className, "deleteUnusedMonInfo", "indexNum - " + indexNum + " , Args - " + monParameters.getCmdArgs());
			}
			if (indexNum > -1) {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "deleteUnusedMonInfo", "Monitor exist in the list Deleted index - " + indexNum);
				listOfMonInfo.Remove(monParameters);
				// Decrements only when deleteMonInfo has not already done so for this monitor.
				if (! monParameters.getRunMonDecrmt()) {
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        CmonLogger.infoLog(className, "deleteUnusedMonInfo", "Going to decement numRunningMon. Current numRunningMon - " + numRunningMon + ", Total mon - " + totalMon);
					numRunningMon--;
				}else{
                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        CmonLogger.infoLog(className, "deleteUnusedMonInfo", "Total mon - " + totalMon + ", numRunningMon - " + numRunningMon + ". numRunningMon will not be decremented as already decremented ");
				}
			}
            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                CmonLogger.debugLog(className, "deleteUnusedMonInfo", "After-  Number monitopr in the list - " + listOfMonInfo.Count + ", Sequence Number = " + monParameters.getSeqNum());
		}
	}
}
