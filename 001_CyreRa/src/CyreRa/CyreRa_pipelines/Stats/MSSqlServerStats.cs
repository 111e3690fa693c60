/*
 * Stores a flat record of numeric statistics, one double field per figure, which callers fill
 * through set methods and read back through get methods. Nothing is computed or checked on the way
 * in: each setter overwrites its field, and a field that is never set keeps the default 0. The
 * record leaves the class as text in two shapes. printResult joins the values in a fixed order
 * with the separator field, giving one space-delimited row. tostring writes the same values in the
 * same order as name=value pairs inside brackets. The row carries no names, so a value's position
 * in it is its only label.
 */
using System;

namespace CyreRa
{

	/// <summary>
	/// Derives from MSSQLModel, and printResult also takes an MSSQLModel, so the record can be
	/// handled through that base type. All state is in the private fields below plus separator;
	/// there is no constructor, so a new instance starts with every figure at 0.0.
	/// </summary>
	public class MSSqlServerStats : MSSQLModel
	{
		/// <summary>
		/// Every statistic field is a double with no initializer, so each reads as 0 until its
		/// setter runs. A record that is only partly filled still prints a full row, with 0 in
		/// every unset position.
		/// </summary>
		private double activeCursors;
		private double activeTemp;
		private double activeTrans;

		/// <summary>
		/// The fields are grouped by first letter, separated by blank lines. printResult and
		/// tostring list them in this same order, so a field added to a group needs a matching term
		/// at the same place in both methods to keep the outputs aligned.
		/// </summary>
		private double auCleanupBat;
		private double auCleanup;
		private double autoParamAttmpt;
		/// <summary>
		/// Fields whose names suggest an average, ratio, rate or total are stored exactly as passed
		/// in. Nothing in this class derives them from the counts beside them, so they agree only
		/// if the caller supplies values that agree.
		/// </summary>
		private double avgLatchWaitTime;
		private double avgWaitTime;

		private double backupTpt;
		private double batReq;
		/// <summary>
		/// Stored as given with no range check. A caller may pass 0.97 or 97 and the class keeps
		/// and prints either one unchanged.
		/// </summary>
		private double buffCatchHitRatio;
		private double bulkCopyRows;
		private double bulkCopyThrouput;
		private double byRefLobCreateCount;
		private double byRefLobUseCount;

		private double cacheHitRatio;
		private double cacheObjCounts;
		private double cacheObjInUse;
		private double cachePages;
		private double cacheCursorCount;
		private double chkPointPages;
		private double clrExec;
		/// <summary>
		/// The only field here that starts with a capital letter. setConnMem can assign it without
		/// "this." because C# is case-sensitive, so the parameter connMem is a different identifier
		/// from the field ConnMem.
		/// </summary>
		private double ConnMem;
		private double countLabRead;
		private double countPullInRow;
		private double countPushOfRow;
		private double curMemUsage;
		private double curReq;
		private double curWorkTabusage;

		/// <summary>
		/// Sizes are kept in whatever unit the caller passes; no conversion happens anywhere in the
		/// class.
		/// </summary>
		private double dataFileSize;
		private double databasePage;
		private double dbccLogScanByte;
		private double deferDropRowSet;
		private double dropRowSetCleanUp;
		private double dropRowSetSkip;

		/// <summary>
		/// Like the other fields, errors holds whatever the setter last received. The class never
		/// adds to it, so a running total has to be built by the caller before it is set.
		/// </summary>
		private double errors;
		private double eventNotiDelayDrop;
		private double extentdDealloc;
		private double extentAlloc;

		/// <summary>
		/// Fields with a "fail" prefix are independent of their counterparts without it, such as
		/// auCleanupBat and failAuCleanUpBat. Setting one never changes the other.
		/// </summary>
		private double failAuCleanUpBat;
		private double failAutoParams;
		private double failLeafPageCookie;
		private double failTreePageCookie;
		private double forcedParameter;
		private double fwdRec;
		private double freeListStalls;
		private double freeSpaceInTomb;
		private double freeSpacePageFetch;
		private double freeSpaceScans;
		private double fullScans;

		/// <summary>
		/// A group with a single field is still a separate block in printResult and tostring,
		/// placed between fullScans and httpAuthReq.
		/// </summary>
		private double grantWorkMem;

		private double httpAuthReq;

		private double indexSearch;

		/// <summary>
		/// The lock and log groups hold several pairs that differ only by a suffix, such as
		/// lockWaitTime and lockWaitSec. Each member of a pair is its own field with its own
		/// getter, setter and output position.
		/// </summary>
		private double latchWait;
		private double lazyWires;
		private double lobHandCreateCount;
		private double lobHandDestCount;
		private double lobssProviderCreateCountSS;
		private double lobssProviderDestCount;
		private double lobssTruncatedCount;
		private double lockBlock;
		private double lockBlocksAlloc;
		private double lockMem;
		private double lockOwnBlock;
		private double lockOwnBlockAlloc;
		private double lockReq;
		private double lockTimeOutGreater;
		private double lockTimeOut;
		private double lockWaitTime;
		/// <summary>
		/// Independent of lockWaitTime. Setting one leaves the other at its previous value, or at 0
		/// if it was never set.
		/// </summary>
		private double lockWaitSec;
		private double logBytes;
		private double logCacheHit;
		private double logCacheRead;
		private double logFileSize;
		private double logFileUseSize;
		private double logFlushWaitTime;
		private double logFlushWait;
		private double logFlushes;
		private double logGrowth;
		private double logShrink;
		private double logTruncation;
		private double logicConn;
		private double login;
		private double logout;
		/// <summary>
		/// The last field of the "l" group, so it sits just before marDeadlock in both printed
		/// forms.
		/// </summary>
		private double longTranRunTime;

		private double marDeadlock;
		private double maxWorkSpaceMem;
		private double memGrantOutStand;
		private double memGrantPend;
		private double mixPageAlloc;

		private double nonatomicYieldRate;
		private double nonSnapVerTrans;
		private double noOfActCurPlans;
		private double noOfDead;
		private double noOfSupLat;

		private double optMem;

		private double pageCompAttempt;
		private double pageDealloc;
		private double pageLifeExlat;
		private double pageLookup;
		private double pageRead;
		private double pageSplit;
		private double pageWrite;
		private double pageAlloc;
		private double pageComp;
		/// <summary>
		/// No bound is enforced here, so a value above 100 or below 0 is kept and printed as given.
		/// </summary>
		private double perLogUsed;
		private double probScan;
		private double processBlk;

		private double rangScan;
		private double readaHead;
		private double replTrans;

		/// <summary>
		/// The "s" group is the largest block and runs from safeAutoParam to supLatchProm. Its
		/// internal order is the one printResult follows.
		/// </summary>
		private double safeAutoParam;
		private double scanPointReval;
		private double skipGhostRec;
		private double snapTrans;
		private double soapEmptyReq;
		private double soapMethodInvoke;
		private double soapSessInitReq;
		private double soapSessTermReq;
		private double soapSqlReq;
		private double soapWsdlreq;
		private double sqlAttenRate;
		private double sqlCacheMem;
		private double sqlCompile;
		private double sqlReComp;
		private double storProcInvok;
		private double supLatchDem;
		private double supLatchProm;

		private double tableLocEsca;
		private double tarPage;
		private double tarSerMem;
		private double taskLimitReac;
		/// <summary>
		/// Separate from taskLimitReac; the two are set, read and printed independently.
		/// </summary>
		private double taskLimitReacSec;
		private double taskAbbort;
		private double taskRun;
		private double taskStart;
		private double tempTabCreate;
		private double tempTabDest;
		private double totLatchWaitTime;
		private double totalSerMem;
		private double transacion;
		private double transSec;

		private double unsafeAutoParam;
		private double updateConfRat;
		private double updateSnapTrans;
		private double usedLeafPageCookie;
		private double useTreePageCookie;
		private double useConn;

		/// <summary>
		/// The "v" group is printed in field order. That order does not match the order of the
		/// getter and setter pairs below only where the pairs were declared differently, such as
		/// the log flush pair; declaration order of methods has no effect on output.
		/// </summary>
		private double verCleanUpRate;
		private double verStoreSize;
		private double verGenRate;
		private double verStor;
		private double versionStorUnitcreation;
		private double verStoreUnitTurncate;

		/// <summary>
		/// workTrans is the final field and the final term of both printResult and tostring.
		/// </summary>
		private double workFileCreate;
		private double workTabCreate;
		private double workTablFromCachRatio;
		private double workTrans;

		/// <summary>
		/// Each get/set pair is a plain pass-through to one field, with no validation, conversion
		/// or side effect. For example, setActiveCursors(4) makes getActiveCursors() return 4 and
		/// makes printResult begin with "4 ".
		/// </summary>
		public double getActiveCursors()
		{
			return activeCursors;
		}


		/// <summary>
		/// Overwrites rather than accumulates. setActiveCursors(4) followed by setActiveCursors(7)
		/// leaves 7, and the 4 is lost.
		/// </summary>
		public void setActiveCursors(double activeCursors)
		{
			this.activeCursors = activeCursors;
		}


		public double getActiveTemp()
		{
			return activeTemp;
		}


		/// <summary>
		/// Any double is accepted, including negatives and NaN, and it is stored and later printed
		/// exactly as received.
		/// </summary>
		public void setActiveTemp(double activeTemp)
		{
			this.activeTemp = activeTemp;
		}


		public double getActiveTrans()
		{
			return activeTrans;
		}


		public void setActiveTrans(double activeTrans)
		{
			this.activeTrans = activeTrans;
		}


		public double getAuCleanupBat()
		{
			return auCleanupBat;
		}


		public void setAuCleanupBat(double auCleanupBat)
		{
			this.auCleanupBat = auCleanupBat;
		}


		public double getAuCleanup()
		{
			return auCleanup;
		}


		public void setAuCleanup(double auCleanup)
		{
			this.auCleanup = auCleanup;
		}


		public double getAutoParamAttmpt()
		{
			return autoParamAttmpt;
		}


		public void setAutoParamAttmpt(double autoParamAttmpt)
		{
			this.autoParamAttmpt = autoParamAttmpt;
		}


		public double getAvgLatchWaitTime()
		{
			return avgLatchWaitTime;
		}


		public void setAvgLatchWaitTime(double avgLatchWaitTime)
		{
			this.avgLatchWaitTime = avgLatchWaitTime;
		}


		public double getAvgWaitTime()
		{
			return avgWaitTime;
		}


		public void setAvgWaitTime(double avgWaitTime)
		{
			this.avgWaitTime = avgWaitTime;
		}


		public double getBackupTpt()
		{
			return backupTpt;
		}


		public void setBackupTpt(double backupTpt)
		{
			this.backupTpt = backupTpt;
		}


		public double getBatReq()
		{
			return batReq;
		}


		public void setBatReq(double batReq)
		{
			this.batReq = batReq;
		}


		/// <summary>
		/// Returns the stored value as is. It is not recomputed from cache counts or any other
		/// field.
		/// </summary>
		public double getBuffCatchHitRatio()
		{
			return buffCatchHitRatio;
		}


		public void setBuffCatchHitRatio(double buffCatchHitRatio)
		{
			this.buffCatchHitRatio = buffCatchHitRatio;
		}


		public double getBulkCopyRows()
		{
			return bulkCopyRows;
		}


		public void setBulkCopyRows(double bulkCopyRows)
		{
			this.bulkCopyRows = bulkCopyRows;
		}


		public double getBulkCopyThrouput()
		{
			return bulkCopyThrouput;
		}


		public void setBulkCopyThrouput(double bulkCopyThrouput)
		{
			this.bulkCopyThrouput = bulkCopyThrouput;
		}


		public double getByRefLobCreateCount()
		{
			return byRefLobCreateCount;
		}


		public void setByRefLobCreateCount(double byRefLobCreateCount)
		{
			this.byRefLobCreateCount = byRefLobCreateCount;
		}


		public double getByRefLobUseCount()
		{
			return byRefLobUseCount;
		}


		public void setByRefLobUseCount(double byRefLobUseCount)
		{
			this.byRefLobUseCount = byRefLobUseCount;
		}


		public double getCacheHitRatio()
		{
			return cacheHitRatio;
		}


		public void setCacheHitRatio(double cacheHitRatio)
		{
			this.cacheHitRatio = cacheHitRatio;
		}


		public double getCacheObjCounts()
		{
			return cacheObjCounts;
		}


		public void setCacheObjCounts(double cacheObjCounts)
		{
			this.cacheObjCounts = cacheObjCounts;
		}


		public double getCacheObjInUse()
		{
			return cacheObjInUse;
		}


		public void setCacheObjInUse(double cacheObjInUse)
		{
			this.cacheObjInUse = cacheObjInUse;
		}


		public double getCachePages()
		{
			return cachePages;
		}


		public void setCachePages(double cachePages)
		{
			this.cachePages = cachePages;
		}


		public double getCacheCursorCount()
		{
			return cacheCursorCount;
		}


		public void setCacheCursorCount(double cacheCursorCount)
		{
			this.cacheCursorCount = cacheCursorCount;
		}


		public double getChkPointPages()
		{
			return chkPointPages;
		}


		public void setChkPointPages(double chkPointPages)
		{
			this.chkPointPages = chkPointPages;
		}


		public double getClrExec()
		{
			return clrExec;
		}


		public void setClrExec(double clrExec)
		{
			this.clrExec = clrExec;
		}


		/// <summary>
		/// Reads the capitalised field ConnMem. Its getter and setter keep the usual
		/// lower-case-after-prefix naming used by the other pairs.
		/// </summary>
		public double getConnMem()
		{
			return ConnMem;
		}


		/// <summary>
		/// Because connMem and ConnMem differ only in case, this assignment writes the field. A
		/// rename that made them identical would turn it into a self-assignment of the parameter.
		/// </summary>
		public void setConnMem(double connMem)
		{
			ConnMem = connMem;
		}


		public double getCountLabRead()
		{
			return countLabRead;
		}


		public void setCountLabRead(double countLabRead)
		{
			this.countLabRead = countLabRead;
		}


		public double getCountPullInRow()
		{
			return countPullInRow;
		}


		public void setCountPullInRow(double countPullInRow)
		{
			this.countPullInRow = countPullInRow;
		}


		public double getCountPushOfRow()
		{
			return countPushOfRow;
		}


		public void setCountPushOfRow(double countPushOfRow)
		{
			this.countPushOfRow = countPushOfRow;
		}


		public double getCurMemUsage()
		{
			return curMemUsage;
		}


		public void setCurMemUsage(double curMemUsage)
		{
			this.curMemUsage = curMemUsage;
		}


		public double getCurReq()
		{
			return curReq;
		}


		public void setCurReq(double curReq)
		{
			this.curReq = curReq;
		}


		public double getCurWorkTabusage()
		{
			return curWorkTabusage;
		}


		public void setCurWorkTabusage(double curWorkTabusage)
		{
			this.curWorkTabusage = curWorkTabusage;
		}


		public double getDataFileSize()
		{
			return dataFileSize;
		}


		public void setDataFileSize(double dataFileSize)
		{
			this.dataFileSize = dataFileSize;
		}


		public double getDatabasePage()
		{
			return databasePage;
		}


		public void setDatabasePage(double databasePage)
		{
			this.databasePage = databasePage;
		}


		public double getDbccLogScanByte()
		{
			return dbccLogScanByte;
		}


		public void setDbccLogScanByte(double dbccLogScanByte)
		{
			this.dbccLogScanByte = dbccLogScanByte;
		}


		public double getDeferDropRowSet()
		{
			return deferDropRowSet;
		}


		public void setDeferDropRowSet(double deferDropRowSet)
		{
			this.deferDropRowSet = deferDropRowSet;
		}


		public double getDropRowSetCleanUp()
		{
			return dropRowSetCleanUp;
		}


		public void setDropRowSetCleanUp(double dropRowSetCleanUp)
		{
			this.dropRowSetCleanUp = dropRowSetCleanUp;
		}


		public double getDropRowSetSkip()
		{
			return dropRowSetSkip;
		}


		public void setDropRowSetSkip(double dropRowSetSkip)
		{
			this.dropRowSetSkip = dropRowSetSkip;
		}


		/// <summary>
		/// Returns the last value set, or 0 for a new instance. The class keeps no history of
		/// earlier values.
		/// </summary>
		public double getErrors()
		{
			return errors;
		}


		public void setErrors(double errors)
		{
			this.errors = errors;
		}


		public double getEventNotiDelayDrop()
		{
			return eventNotiDelayDrop;
		}


		public void setEventNotiDelayDrop(double eventNotiDelayDrop)
		{
			this.eventNotiDelayDrop = eventNotiDelayDrop;
		}


		public double getExtentdDealloc()
		{
			return extentdDealloc;
		}


		public void setExtentdDealloc(double extentdDealloc)
		{
			this.extentdDealloc = extentdDealloc;
		}


		public double getExtentAlloc()
		{
			return extentAlloc;
		}


		public void setExtentAlloc(double extentAlloc)
		{
			this.extentAlloc = extentAlloc;
		}


		public double getFailAuCleanUpBat()
		{
			return failAuCleanUpBat;
		}


		public void setFailAuCleanUpBat(double failAuCleanUpBat)
		{
			this.failAuCleanUpBat = failAuCleanUpBat;
		}


		public double getFailAutoParams()
		{
			return failAutoParams;
		}


		public void setFailAutoParams(double failAutoParams)
		{
			this.failAutoParams = failAutoParams;
		}


		public double getFailLeafPageCookie()
		{
			return failLeafPageCookie;
		}


		public void setFailLeafPageCookie(double failLeafPageCookie)
		{
			this.failLeafPageCookie = failLeafPageCookie;
		}


		public double getFailTreePageCookie()
		{
			return failTreePageCookie;
		}


		public void setFailTreePageCookie(double failTreePageCookie)
		{
			this.failTreePageCookie = failTreePageCookie;
		}


		public double getForcedParameter()
		{
			return forcedParameter;
		}


		public void setForcedParameter(double forcedParameter)
		{
			this.forcedParameter = forcedParameter;
		}


		public double getFwdRec()
		{
			return fwdRec;
		}


		public void setFwdRec(double fwdRec)
		{
			this.fwdRec = fwdRec;
		}


		public double getFreeListStalls()
		{
			return freeListStalls;
		}


		public void setFreeListStalls(double freeListStalls)
		{
			this.freeListStalls = freeListStalls;
		}


		public double getFreeSpaceInTomb()
		{
			return freeSpaceInTomb;
		}


		public void setFreeSpaceInTomb(double freeSpaceInTomb)
		{
			this.freeSpaceInTomb = freeSpaceInTomb;
		}


		public double getFreeSpacePageFetch()
		{
			return freeSpacePageFetch;
		}


		public void setFreeSpacePageFetch(double freeSpacePageFetch)
		{
			this.freeSpacePageFetch = freeSpacePageFetch;
		}


		public double getFreeSpaceScans()
		{
			return freeSpaceScans;
		}


		public void setFreeSpaceScans(double freeSpaceScans)
		{
			this.freeSpaceScans = freeSpaceScans;
		}


		public double getFullScans()
		{
			return fullScans;
		}


		public void setFullScans(double fullScans)
		{
			this.fullScans = fullScans;
		}





		/// <summary>
		/// Like every getter here, this never fails and never returns null, since double is a value
		/// type that defaults to 0.
		/// </summary>
		public double getGrantWorkMem()
		{
			return grantWorkMem;
		}


		public void setGrantWorkMem(double grantWorkMem)
		{
			this.grantWorkMem = grantWorkMem;
		}


		public double getHttpAuthReq()
		{
			return httpAuthReq;
		}


		public void setHttpAuthReq(double httpAuthReq)
		{
			this.httpAuthReq = httpAuthReq;
		}


		public double getIndexSearch()
		{
			return indexSearch;
		}


		public void setIndexSearch(double indexSearch)
		{
			this.indexSearch = indexSearch;
		}


		public double getLatchWait()
		{
			return latchWait;
		}


		public void setLatchWait(double latchWait)
		{
			this.latchWait = latchWait;
		}


		public double getLazyWires()
		{
			return lazyWires;
		}


		public void setLazyWires(double lazyWires)
		{
			this.lazyWires = lazyWires;
		}


		public double getLobHandCreateCount()
		{
			return lobHandCreateCount;
		}


		public void setLobHandCreateCount(double lobHandCreateCount)
		{
			this.lobHandCreateCount = lobHandCreateCount;
		}


		public double getLobHandDestCount()
		{
			return lobHandDestCount;
		}


		public void setLobHandDestCount(double lobHandDestCount)
		{
			this.lobHandDestCount = lobHandDestCount;
		}


		public double getLobssProviderCreateCountSS()
		{
			return lobssProviderCreateCountSS;
		}


		public void setLobssProviderCreateCountSS(double lobssProviderCreateCountSS)
		{
			this.lobssProviderCreateCountSS = lobssProviderCreateCountSS;
		}


		public double getLobssProviderDestCount()
		{
			return lobssProviderDestCount;
		}


		public void setLobssProviderDestCount(double lobssProviderDestCount)
		{
			this.lobssProviderDestCount = lobssProviderDestCount;
		}


		public double getLobssTruncatedCount()
		{
			return lobssTruncatedCount;
		}


		public void setLobssTruncatedCount(double lobssTruncatedCount)
		{
			this.lobssTruncatedCount = lobssTruncatedCount;
		}


		public double getLockBlock()
		{
			return lockBlock;
		}


		public void setLockBlock(double lockBlock)
		{
			this.lockBlock = lockBlock;
		}


		public double getLockBlocksAlloc()
		{
			return lockBlocksAlloc;
		}


		public void setLockBlocksAlloc(double lockBlocksAlloc)
		{
			this.lockBlocksAlloc = lockBlocksAlloc;
		}


		public double getLockMem()
		{
			return lockMem;
		}


		public void setLockMem(double lockMem)
		{
			this.lockMem = lockMem;
		}


		public double getLockOwnBlock()
		{
			return lockOwnBlock;
		}


		public void setLockOwnBlock(double lockOwnBlock)
		{
			this.lockOwnBlock = lockOwnBlock;
		}


		public double getLockOwnBlockAlloc()
		{
			return lockOwnBlockAlloc;
		}


		public void setLockOwnBlockAlloc(double lockOwnBlockAlloc)
		{
			this.lockOwnBlockAlloc = lockOwnBlockAlloc;
		}


		public double getLockReq()
		{
			return lockReq;
		}


		public void setLockReq(double lockReq)
		{
			this.lockReq = lockReq;
		}


		public double getLockTimeOutGreater()
		{
			return lockTimeOutGreater;
		}


		public void setLockTimeOutGreater(double lockTimeOutGreater)
		{
			this.lockTimeOutGreater = lockTimeOutGreater;
		}


		public double getLockTimeOut()
		{
			return lockTimeOut;
		}


		public void setLockTimeOut(double lockTimeOut)
		{
			this.lockTimeOut = lockTimeOut;
		}


		public double getLockWaitTime()
		{
			return lockWaitTime;
		}


		public void setLockWaitTime(double lockWaitTime)
		{
			this.lockWaitTime = lockWaitTime;
		}


		public double getLockWaitSec()
		{
			return lockWaitSec;
		}


		public void setLockWaitSec(double lockWaitSec)
		{
			this.lockWaitSec = lockWaitSec;
		}


		public double getLogBytes()
		{
			return logBytes;
		}


		public void setLogBytes(double logBytes)
		{
			this.logBytes = logBytes;
		}


		public double getLogCacheHit()
		{
			return logCacheHit;
		}


		public void setLogCacheHit(double logCacheHit)
		{
			this.logCacheHit = logCacheHit;
		}


		public double getLogCacheRead()
		{
			return logCacheRead;
		}


		public void setLogCacheRead(double logCacheRead)
		{
			this.logCacheRead = logCacheRead;
		}


		public double getLogFileSize()
		{
			return logFileSize;
		}


		public void setLogFileSize(double logFileSize)
		{
			this.logFileSize = logFileSize;
		}


		public double getLogFileUseSize()
		{
			return logFileUseSize;
		}


		public void setLogFileUseSize(double logFileUseSize)
		{
			this.logFileUseSize = logFileUseSize;
		}


		public double getLogFlushWaitTime()
		{
			return logFlushWaitTime;
		}


		public void setLogFlushWaitTime(double logFlushWaitTime)
		{
			this.logFlushWaitTime = logFlushWaitTime;
		}


		/// <summary>
		/// This getter is declared before getLogFlushWait, while the fields and both printed forms
		/// put logFlushWait before logFlushes. Only the order of terms inside printResult and
		/// tostring decides output order.
		/// </summary>
		public double getLogFlushes()
		{
			return logFlushes;
		}


		public void setLogFlushes(double logFlushes)
		{
			this.logFlushes = logFlushes;
		}


		/// <summary>
		/// Its value appears in printResult just after logFlushWaitTime and before logFlushes.
		/// </summary>
		public double getLogFlushWait()
		{
			return logFlushWait;
		}


		public void setLogFlushWait(double logFlushWait)
		{
			this.logFlushWait = logFlushWait;
		}


		public double getLogGrowth()
		{
			return logGrowth;
		}


		public void setLogGrowth(double logGrowth)
		{
			this.logGrowth = logGrowth;
		}


		public double getLogShrink()
		{
			return logShrink;
		}


		public void setLogShrink(double logShrink)
		{
			this.logShrink = logShrink;
		}


		public double getLogTruncation()
		{
			return logTruncation;
		}


		public void setLogTruncation(double logTruncation)
		{
			this.logTruncation = logTruncation;
		}


		public double getLogicConn()
		{
			return logicConn;
		}


		public void setLogicConn(double logicConn)
		{
			this.logicConn = logicConn;
		}


		public double getLogin()
		{
			return login;
		}


		public void setLogin(double login)
		{
			this.login = login;
		}


		public double getLogout()
		{
			return logout;
		}


		public void setLogout(double logout)
		{
			this.logout = logout;
		}


		public double getLongTranRunTime()
		{
			return longTranRunTime;
		}


		public void setLongTranRunTime(double longTranRunTime)
		{
			this.longTranRunTime = longTranRunTime;
		}


		public double getMarDeadlock()
		{
			return marDeadlock;
		}


		public void setMarDeadlock(double marDeadlock)
		{
			this.marDeadlock = marDeadlock;
		}


		public double getMaxWorkSpaceMem()
		{
			return maxWorkSpaceMem;
		}


		public void setMaxWorkSpaceMem(double maxWorkSpaceMem)
		{
			this.maxWorkSpaceMem = maxWorkSpaceMem;
		}


		public double getMemGrantOutStand()
		{
			return memGrantOutStand;
		}


		public void setMemGrantOutStand(double memGrantOutStand)
		{
			this.memGrantOutStand = memGrantOutStand;
		}


		public double getMemGrantPend()
		{
			return memGrantPend;
		}


		public void setMemGrantPend(double memGrantPend)
		{
			this.memGrantPend = memGrantPend;
		}


		public double getMixPageAlloc()
		{
			return mixPageAlloc;
		}


		public void setMixPageAlloc(double mixPageAlloc)
		{
			this.mixPageAlloc = mixPageAlloc;
		}


		public double getNonatomicYieldRate()
		{
			return nonatomicYieldRate;
		}


		public void setNonatomicYieldRate(double nonatomicYieldRate)
		{
			this.nonatomicYieldRate = nonatomicYieldRate;
		}


		public double getNonSnapVerTrans()
		{
			return nonSnapVerTrans;
		}


		public void setNonSnapVerTrans(double nonSnapVerTrans)
		{
			this.nonSnapVerTrans = nonSnapVerTrans;
		}


		public double getNoOfActCurPlans()
		{
			return noOfActCurPlans;
		}


		public void setNoOfActCurPlans(double noOfActCurPlans)
		{
			this.noOfActCurPlans = noOfActCurPlans;
		}


		public double getNoOfDead()
		{
			return noOfDead;
		}


		public void setNoOfDead(double noOfDead)
		{
			this.noOfDead = noOfDead;
		}


		public double getNoOfSupLat()
		{
			return noOfSupLat;
		}


		public void setNoOfSupLat(double noOfSupLat)
		{
			this.noOfSupLat = noOfSupLat;
		}


		public double getOptMem()
		{
			return optMem;
		}


		public void setOptMem(double optMem)
		{
			this.optMem = optMem;
		}


		public double getPageCompAttempt()
		{
			return pageCompAttempt;
		}


		public void setPageCompAttempt(double pageCompAttempt)
		{
			this.pageCompAttempt = pageCompAttempt;
		}


		public double getPageDealloc()
		{
			return pageDealloc;
		}


		public void setPageDealloc(double pageDealloc)
		{
			this.pageDealloc = pageDealloc;
		}


		public double getPageLifeExlat()
		{
			return pageLifeExlat;
		}


		public void setPageLifeExlat(double pageLifeExlat)
		{
			this.pageLifeExlat = pageLifeExlat;
		}


		public double getPageLookup()
		{
			return pageLookup;
		}


		public void setPageLookup(double pageLookup)
		{
			this.pageLookup = pageLookup;
		}


		public double getPageRead()
		{
			return pageRead;
		}


		public void setPageRead(double pageRead)
		{
			this.pageRead = pageRead;
		}


		public double getPageSplit()
		{
			return pageSplit;
		}


		public void setPageSplit(double pageSplit)
		{
			this.pageSplit = pageSplit;
		}


		public double getPageWrite()
		{
			return pageWrite;
		}


		public void setPageWrite(double pageWrite)
		{
			this.pageWrite = pageWrite;
		}


		public double getPageAlloc()
		{
			return pageAlloc;
		}


		public void setPageAlloc(double pageAlloc)
		{
			this.pageAlloc = pageAlloc;
		}


		public double getPageComp()
		{
			return pageComp;
		}


		public void setPageComp(double pageComp)
		{
			this.pageComp = pageComp;
		}


		/// <summary>
		/// Returns the raw stored double, so a caller must not assume the value is already limited
		/// to 0 to 100.
		/// </summary>
		public double getPerLogUsed()
		{
			return perLogUsed;
		}


		public void setPerLogUsed(double perLogUsed)
		{
			this.perLogUsed = perLogUsed;
		}


		public double getProbScan()
		{
			return probScan;
		}


		public void setProbScan(double probScan)
		{
			this.probScan = probScan;
		}


		public double getProcessBlk()
		{
			return processBlk;
		}


		public void setProcessBlk(double processBlk)
		{
			this.processBlk = processBlk;
		}


		public double getRangScan()
		{
			return rangScan;
		}


		public void setRangScan(double rangScan)
		{
			this.rangScan = rangScan;
		}


		public double getReadaHead()
		{
			return readaHead;
		}


		public void setReadaHead(double readaHead)
		{
			this.readaHead = readaHead;
		}


		public double getReplTrans()
		{
			return replTrans;
		}


		public void setReplTrans(double replTrans)
		{
			this.replTrans = replTrans;
		}




		/// <summary>
		/// The getters and setters below keep the same one-field pass-through shape to the end of
		/// the class. Each pair touches only its own field.
		/// </summary>
		public double getSafeAutoParam()
		{
			return safeAutoParam;
		}


		public void setSafeAutoParam(double safeAutoParam)
		{
			this.safeAutoParam = safeAutoParam;
		}


		public double getScanPointReval()
		{
			return scanPointReval;
		}


		public void setScanPointReval(double scanPointReval)
		{
			this.scanPointReval = scanPointReval;
		}


		public double getSkipGhostRec()
		{
			return skipGhostRec;
		}


		public void setSkipGhostRec(double skipGhostRec)
		{
			this.skipGhostRec = skipGhostRec;
		}


		public double getSnapTrans()
		{
			return snapTrans;
		}


		public void setSnapTrans(double snapTrans)
		{
			this.snapTrans = snapTrans;
		}


		public double getSoapEmptyReq()
		{
			return soapEmptyReq;
		}


		public void setSoapEmptyReq(double soapEmptyReq)
		{
			this.soapEmptyReq = soapEmptyReq;
		}


		public double getSoapMethodInvoke()
		{
			return soapMethodInvoke;
		}


		public void setSoapMethodInvoke(double soapMethodInvoke)
		{
			this.soapMethodInvoke = soapMethodInvoke;
		}


		public double getSoapSessInitReq()
		{
			return soapSessInitReq;
		}


		public void setSoapSessInitReq(double soapSessInitReq)
		{
			this.soapSessInitReq = soapSessInitReq;
		}


		public double getSoapSessTermReq()
		{
			return soapSessTermReq;
		}


		public void setSoapSessTermReq(double soapSessTermReq)
		{
			this.soapSessTermReq = soapSessTermReq;
		}


		public double getSoapSqlReq()
		{
			return soapSqlReq;
		}


		public void setSoapSqlReq(double soapSqlReq)
		{
			this.soapSqlReq = soapSqlReq;
		}


		public double getSoapWsdlreq()
		{
			return soapWsdlreq;
		}


		public void setSoapWsdlreq(double soapWsdlreq)
		{
			this.soapWsdlreq = soapWsdlreq;
		}


		public double getSqlAttenRate()
		{
			return sqlAttenRate;
		}


		public void setSqlAttenRate(double sqlAttenRate)
		{
			this.sqlAttenRate = sqlAttenRate;
		}


		public double getSqlCacheMem()
		{
			return sqlCacheMem;
		}


		public void setSqlCacheMem(double sqlCacheMem)
		{
			this.sqlCacheMem = sqlCacheMem;
		}


		public double getSqlCompile()
		{
			return sqlCompile;
		}


		public void setSqlCompile(double sqlCompile)
		{
			this.sqlCompile = sqlCompile;
		}


		public double getSqlReComp()
		{
			return sqlReComp;
		}


		public void setSqlReComp(double sqlReComp)
		{
			this.sqlReComp = sqlReComp;
		}


		public double getStorProcInvok()
		{
			return storProcInvok;
		}


		public void setStorProcInvok(double storProcInvok)
		{
			this.storProcInvok = storProcInvok;
		}


		public double getSupLatchDem()
		{
			return supLatchDem;
		}


		public void setSupLatchDem(double supLatchDem)
		{
			this.supLatchDem = supLatchDem;
		}


		public double getSupLatchProm()
		{
			return supLatchProm;
		}


		public void setSupLatchProm(double supLatchProm)
		{
			this.supLatchProm = supLatchProm;
		}



		public double getTableLocEsca()
		{
			return tableLocEsca;
		}


		public void setTableLocEsca(double tableLocEsca)
		{
			this.tableLocEsca = tableLocEsca;
		}


		public double getTarPage()
		{
			return tarPage;
		}


		public void setTarPage(double tarPage)
		{
			this.tarPage = tarPage;
		}


		public double getTarSerMem()
		{
			return tarSerMem;
		}


		public void setTarSerMem(double tarSerMem)
		{
			this.tarSerMem = tarSerMem;
		}


		public double getTaskLimitReac()
		{
			return taskLimitReac;
		}


		public void setTaskLimitReac(double taskLimitReac)
		{
			this.taskLimitReac = taskLimitReac;
		}


		/// <summary>
		/// Independent of getTaskLimitReac; each reads its own field.
		/// </summary>
		public double getTaskLimitReacSec()
		{
			return taskLimitReacSec;
		}


		public void setTaskLimitReacSec(double taskLimitReacSec)
		{
			this.taskLimitReacSec = taskLimitReacSec;
		}


		public double getTaskAbbort()
		{
			return taskAbbort;
		}


		public void setTaskAbbort(double taskAbbort)
		{
			this.taskAbbort = taskAbbort;
		}


		public double getTaskRun()
		{
			return taskRun;
		}


		public void setTaskRun(double taskRun)
		{
			this.taskRun = taskRun;
		}


		public double getTaskStart()
		{
			return taskStart;
		}


		public void setTaskStart(double taskStart)
		{
			this.taskStart = taskStart;
		}


		public double getTempTabCreate()
		{
			return tempTabCreate;
		}


		public void setTempTabCreate(double tempTabCreate)
		{
			this.tempTabCreate = tempTabCreate;
		}


		public double getTempTabDest()
		{
			return tempTabDest;
		}


		public void setTempTabDest(double tempTabDest)
		{
			this.tempTabDest = tempTabDest;
		}


		public double getTotLatchWaitTime()
		{
			return totLatchWaitTime;
		}


		public void setTotLatchWaitTime(double totLatchWaitTime)
		{
			this.totLatchWaitTime = totLatchWaitTime;
		}


		public double getTotalSerMem()
		{
			return totalSerMem;
		}


		public void setTotalSerMem(double totalSerMem)
		{
			this.totalSerMem = totalSerMem;
		}


		/// <summary>
		/// The spelling of this member is the identifier used by its field, getter, setter and the
		/// "transacion=" label in tostring. Renaming one of them without the others breaks the link
		/// between them.
		/// </summary>
		public double getTransacion()
		{
			return transacion;
		}


		public void setTransacion(double transacion)
		{
			this.transacion = transacion;
		}


		public double getTransSec()
		{
			return transSec;
		}


		public void setTransSec(double transSec)
		{
			this.transSec = transSec;
		}




		public double getUnsafeAutoParam()
		{
			return unsafeAutoParam;
		}


		public void setUnsafeAutoParam(double unsafeAutoParam)
		{
			this.unsafeAutoParam = unsafeAutoParam;
		}


		/// <summary>
		/// Stored as given; nothing checks that it lies within any range.
		/// </summary>
		public double getUpdateConfRat()
		{
			return updateConfRat;
		}


		public void setUpdateConfRat(double updateConfRat)
		{
			this.updateConfRat = updateConfRat;
		}


		public double getUpdateSnapTrans()
		{
			return updateSnapTrans;
		}


		public void setUpdateSnapTrans(double updateSnapTrans)
		{
			this.updateSnapTrans = updateSnapTrans;
		}


		public double getUsedLeafPageCookie()
		{
			return usedLeafPageCookie;
		}


		public void setUsedLeafPageCookie(double usedLeafPageCookie)
		{
			this.usedLeafPageCookie = usedLeafPageCookie;
		}


		public double getUseTreePageCookie()
		{
			return useTreePageCookie;
		}


		public void setUseTreePageCookie(double useTreePageCookie)
		{
			this.useTreePageCookie = useTreePageCookie;
		}


		public double getUseConn()
		{
			return useConn;
		}


		public void setUseConn(double useConn)
		{
			this.useConn = useConn;
		}




		public double getVerCleanUpRate()
		{
			return verCleanUpRate;
		}


		public void setVerCleanUpRate(double verCleanUpRate)
		{
			this.verCleanUpRate = verCleanUpRate;
		}


		public double getVerStoreSize()
		{
			return verStoreSize;
		}


		public void setVerStoreSize(double verStoreSize)
		{
			this.verStoreSize = verStoreSize;
		}


		public double getVerGenRate()
		{
			return verGenRate;
		}


		public void setVerGenRate(double verGenRate)
		{
			this.verGenRate = verGenRate;
		}


		public double getVerStor()
		{
			return verStor;
		}


		public void setVerStor(double verStor)
		{
			this.verStor = verStor;
		}


		/// <summary>
		/// The only getter in this group with a "version" prefix instead of "ver". The prefix
		/// changes nothing about how the value is stored or printed.
		/// </summary>
		public double getVersionStorUnitcreation()
		{
			return versionStorUnitcreation;
		}


		public void setVersionStorUnitcreation(double versionStorUnitcreation)
		{
			this.versionStorUnitcreation = versionStorUnitcreation;
		}


		public double getVerStoreUnitTurncate()
		{
			return verStoreUnitTurncate;
		}


		public void setVerStoreUnitTurncate(double verStoreUnitTurncate)
		{
			this.verStoreUnitTurncate = verStoreUnitTurncate;
		}


		public double getWorkFileCreate()
		{
			return workFileCreate;
		}


		public void setWorkFileCreate(double workFileCreate)
		{
			this.workFileCreate = workFileCreate;
		}


		public double getWorkTabCreate()
		{
			return workTabCreate;
		}


		public void setWorkTabCreate(double workTabCreate)
		{
			this.workTabCreate = workTabCreate;
		}


		public double getWorkTablFromCachRatio()
		{
			return workTablFromCachRatio;
		}


		public void setWorkTablFromCachRatio(double workTablFromCachRatio)
		{
			this.workTablFromCachRatio = workTablFromCachRatio;
		}


		/// <summary>
		/// The last pair in the class. workTrans is also the last value in both printed forms.
		/// </summary>
		public double getWorkTrans()
		{
			return workTrans;
		}


		/// <summary>
		/// Overwrites the final field. Since nothing follows workTrans in printResult, its value
		/// ends the row with no trailing separator.
		/// </summary>
		public void setWorkTrans(double workTrans)
		{
			this.workTrans = workTrans;
		}


		/// <summary>
		/// Builds a new string on each call from the current field values, so it is a snapshot of
		/// what has been set so far. The prevModel argument is not referred to in the body, and the
		/// result depends only on this instance.
		/// </summary>
		public string printResult(MSSQLModel prevModel)
		{
			// Each double is joined to the string through its default ToString, which uses the
			// current culture and general format. With activeCursors 3, activeTemp 0.25 and
			// activeTrans 12, the row starts "3 0.25 12 "; a culture whose decimal mark is a comma
			// would give "3 0,25 12 ". Whole numbers print without a fraction (12.0 becomes "12"),
			// and very large values switch to exponent form (1e16 becomes "1E+16"). Separators go
			// between values only, so the row has no leading space, no trailing space and no line
			// break.
			return activeCursors + separator +
				activeTemp + separator +
				activeTrans + separator +
				auCleanupBat + separator +
				auCleanup + separator +
				autoParamAttmpt + separator +
				avgLatchWaitTime + separator +
				avgWaitTime + separator +
				backupTpt + separator +
				batReq + separator +
				buffCatchHitRatio + separator +
				bulkCopyRows + separator +
				bulkCopyThrouput + separator +
				byRefLobCreateCount + separator +
				byRefLobUseCount + separator +
				cacheHitRatio + separator +
				cacheObjCounts + separator +
				cacheObjInUse + separator +
				cachePages + separator +
				cacheCursorCount + separator +
				chkPointPages + separator +
				clrExec + separator +
				ConnMem + separator +
				countLabRead + separator +
				countPullInRow + separator +
				countPushOfRow + separator +
				curMemUsage + separator +
				curReq + separator +
				curWorkTabusage + separator +
				dataFileSize + separator +
				databasePage + separator +
				dbccLogScanByte + separator +
				deferDropRowSet + separator +
				dropRowSetCleanUp + separator +
				dropRowSetSkip + separator +
				errors + separator +
				eventNotiDelayDrop + separator +
				extentdDealloc + separator +
				extentAlloc + separator +
				failAuCleanUpBat + separator +
				failAutoParams + separator +
				failLeafPageCookie + separator +
				failTreePageCookie + separator +
				forcedParameter + separator +
				fwdRec + separator +
				freeListStalls + separator +
				freeSpaceInTomb + separator +
				freeSpacePageFetch + separator +
				freeSpaceScans + separator +
				fullScans + separator +
				grantWorkMem + separator +
				httpAuthReq + separator +
				indexSearch + separator +
				latchWait + separator +
				lazyWires + separator +
				lobHandCreateCount + separator +
				lobHandDestCount + separator +
				lobssProviderCreateCountSS + separator +
				lobssProviderDestCount + separator +
				lobssTruncatedCount + separator +
				lockBlock + separator +
				lockBlocksAlloc + separator +
				lockMem + separator +
				lockOwnBlock + separator +
				lockOwnBlockAlloc + separator +
				lockReq + separator +
				lockTimeOutGreater + separator +
				lockTimeOut + separator +
				lockWaitTime + separator +
				lockWaitSec + separator +
				logBytes + separator +
				logCacheHit + separator +
				logCacheRead + separator +
				logFileSize + separator +
				logFileUseSize + separator +
				logFlushWaitTime + separator +
				logFlushWait + separator +
				logFlushes + separator +
				logGrowth + separator +
				logShrink + separator +
				logTruncation + separator +
				logicConn + separator +
				login + separator +
				logout + separator +
				longTranRunTime + separator +
				marDeadlock + separator +
				maxWorkSpaceMem + separator +
				memGrantOutStand + separator +
				memGrantPend + separator +
				mixPageAlloc + separator +
				nonatomicYieldRate + separator +
				nonSnapVerTrans + separator +
				noOfActCurPlans + separator +
				noOfDead + separator +
				noOfSupLat + separator +
				optMem + separator +
				pageCompAttempt + separator +
				pageDealloc + separator +
				pageLifeExlat + separator +
				pageLookup + separator +
				pageRead + separator +
				pageSplit + separator +
				pageWrite + separator +
				pageAlloc + separator +
				pageComp + separator +
				perLogUsed + separator +
				probScan + separator +
				processBlk + separator +
				rangScan + separator +
				readaHead + separator +
				replTrans + separator +
				safeAutoParam + separator +
				scanPointReval + separator +
				skipGhostRec + separator +
				snapTrans + separator +
				soapEmptyReq + separator +
				soapMethodInvoke + separator +
				soapSessInitReq + separator +
				soapSessTermReq + separator +
				soapSqlReq + separator +
				soapWsdlreq + separator +
				sqlAttenRate + separator +
				sqlCacheMem + separator +
				sqlCompile + separator +
				sqlReComp + separator +
				storProcInvok + separator +
				supLatchDem + separator +
				supLatchProm + separator +
				tableLocEsca + separator +
				tarPage + separator +
				tarSerMem + separator +
				taskLimitReac + separator +
				taskLimitReacSec + separator +
				taskAbbort + separator +
				taskRun + separator +
				taskStart + separator +
				tempTabCreate + separator +
				tempTabDest + separator +
				totLatchWaitTime + separator +
				totalSerMem + separator +
				transacion + separator +
				transSec + separator +
				unsafeAutoParam + separator +
				updateConfRat + separator +
				updateSnapTrans + separator +
				usedLeafPageCookie + separator +
				useTreePageCookie + separator +
				useConn + separator +
				verCleanUpRate + separator +
				verStoreSize + separator +
				verGenRate + separator +
				verStor + separator +
				versionStorUnitcreation + separator +
				verStoreUnitTurncate + separator +
				workFileCreate + separator +
				workTabCreate + separator +
				workTablFromCachRatio + separator +
				workTrans;
		}


		/// <summary>
		/// Returns the same values in the same order as printResult, but as name=value pairs joined
		/// by ", " inside "MSSqlServerStats [" and "]", and it does not use the separator field.
		/// With activeCursors 3 and activeTemp 0.25 the text begins "MSSqlServerStats
		/// [activeCursors=3, activeTemp=0.25". Because C# names are case-sensitive, this method is
		/// distinct from Object.ToString, so it runs only when called by this exact name.
		/// </summary>
		public string tostring()
		{
			// The labels are string literals, so renaming a field does not change its label here.
			// Each label and its value must be edited together to keep the two in step.
			return "MSSqlServerStats [activeCursors=" + activeCursors + ", activeTemp=" + activeTemp + ", activeTrans=" + activeTrans + ", auCleanupBat=" + auCleanupBat + ", auCleanup=" + auCleanup + ", autoParamAttmpt=" + autoParamAttmpt + ", avgLatchWaitTime=" + avgLatchWaitTime + ", avgWaitTime=" + avgWaitTime + ", backupTpt=" + backupTpt + ", batReq=" + batReq + ", buffCatchHitRatio=" + buffCatchHitRatio + ", bulkCopyRows=" + bulkCopyRows + ", bulkCopyThrouput=" + bulkCopyThrouput + ", byRefLobCreateCount=" + byRefLobCreateCount + ", byRefLobUseCount=" + byRefLobUseCount + ", cacheHitRatio=" + cacheHitRatio + ", cacheObjCounts=" + cacheObjCounts + ", cacheObjInUse=" + cacheObjInUse + ", cachePages=" + cachePages + ", cacheCursorCount=" + cacheCursorCount + ", chkPointPages=" + chkPointPages + ", clrExec=" + clrExec + ", ConnMem=" + ConnMem + ", countLabRead=" + countLabRead + ", countPullInRow=" + countPullInRow + ", countPushOfRow=" + countPushOfRow + ", curMemUsage=" + curMemUsage + ", curReq=" + curReq + ", curWorkTabusage=" + curWorkTabusage + ", dataFileSize=" + dataFileSize + ", databasePage=" + databasePage + ", dbccLogScanByte=" + dbccLogScanByte + ", deferDropRowSet=" + deferDropRowSet + ", dropRowSetCleanUp=" + dropRowSetCleanUp + ", dropRowSetSkip=" + dropRowSetSkip + ", errors=" + errors + ", eventNotiDelayDrop=" + eventNotiDelayDrop + ", extentdDealloc=" + extentdDealloc + ", extentAlloc=" + extentAlloc + ", failAuCleanUpBat=" + failAuCleanUpBat + ", failAutoParams=" + failAutoParams + ", failLeafPageCookie=" + failLeafPageCookie + ", failTreePageCookie=" + failTreePageCookie + ", forcedParameter=" + forcedParameter + ", fwdRec=" + fwdRec + ", freeListStalls=" + freeListStalls + ", freeSpaceInTomb=" + freeSpaceInTomb + ", freeSpacePageFetch=" + freeSpacePageFetch + ", freeSpaceScans=" + freeSpaceScans + ", fullScans=" + fullScans + ", grantWorkMem=" + grantWorkMem + ", httpAuthReq=" + httpAuthReq + ", indexSearch=" + indexSearch + ", latchWait=" + latchWait + ", lazyWires=" + lazyWires + ", lobHandCreateCount=" + lobHandCreateCount + ", lobHandDestCount=" + lobHandDestCount + ", lobssProviderCreateCountSS=" + lobssProviderCreateCountSS + ", lobssProviderDestCount=" + lobssProviderDestCount + ", lobssTruncatedCount=" + lobssTruncatedCount + ", lockBlock=" + lockBlock + ", lockBlocksAlloc=" + lockBlocksAlloc + ", lockMem=" + lockMem + ", lockOwnBlock=" + lockOwnBlock + ", lockOwnBlockAlloc=" + lockOwnBlockAlloc + ", lockReq=" + lockReq + ", lockTimeOutGreater=" + lockTimeOutGreater + ", lockTimeOut=" + lockTimeOut + ", lockWaitTime=" + lockWaitTime + ", lockWaitSec=" + lockWaitSec + ", logBytes=" + logBytes + ", logCacheHit=" + logCacheHit + ", logCacheRead=" + logCacheRead + ", logFileSize=" + logFileSize + ", logFileUseSize=" + logFileUseSize + ", logFlushWaitTime=" + logFlushWaitTime + ", logFlushWait=" + logFlushWait + ", logFlushes=" + logFlushes + ", logGrowth=" + logGrowth + ", logShrink=" + logShrink + ", logTruncation=" + logTruncation + ", logicConn=" + logicConn + ", login=" + login + ", logout=" + logout + ", longTranRunTime=" + longTranRunTime + ", marDeadlock=" + marDeadlock + ", maxWorkSpaceMem=" + maxWorkSpaceMem + ", memGrantOutStand=" + memGrantOutStand + ", memGrantPend=" + memGrantPend + ", mixPageAlloc=" + mixPageAlloc + ", nonatomicYieldRate=" + nonatomicYieldRate + ", nonSnapVerTrans=" + nonSnapVerTrans + ", noOfActCurPlans=" + noOfActCurPlans + ", noOfDead=" + noOfDead + ", noOfSupLat=" + noOfSupLat + ", optMem=" + optMem + ", pageCompAttempt=" + pageCompAttempt + ", pageDealloc=" + pageDealloc + ", pageLifeExlat=" + pageLifeExlat + ", pageLookup=" + pageLookup + ", pageRead=" + pageRead + ", pageSplit=" + pageSplit + ", pageWrite=" + pageWrite + ", pageAlloc=" + pageAlloc + ", pageComp=" + pageComp + ", perLogUsed=" + perLogUsed + ", probScan=" + probScan + ", processBlk=" + processBlk + ", rangScan=" + rangScan + ", readaHead=" + readaHead + ", replTrans=" + replTrans + ", safeAutoParam=" + safeAutoParam + ", scanPointReval=" + scanPointReval + ", skipGhostRec=" + skipGhostRec + ", snapTrans=" + snapTrans + ", soapEmptyReq=" + soapEmptyReq + ", soapMethodInvoke=" + soapMethodInvoke + ", soapSessInitReq=" + soapSessInitReq + ", soapSessTermReq=" + soapSessTermReq + ", soapSqlReq=" + soapSqlReq + ", soapWsdlreq=" + soapWsdlreq + ", sqlAttenRate=" + sqlAttenRate + ", sqlCacheMem=" + sqlCacheMem + ", sqlCompile=" + sqlCompile + ", sqlReComp=" + sqlReComp + ", storProcInvok=" + storProcInvok + ", supLatchDem=" + supLatchDem + ", supLatchProm=" + supLatchProm + ", tableLocEsca=" + tableLocEsca + ", tarPage=" + tarPage + ", tarSerMem=" + tarSerMem + ", taskLimitReac=" + taskLimitReac + ", taskLimitReacSec=" + taskLimitReacSec + ", taskAbbort=" + taskAbbort + ", taskRun=" + taskRun + ", taskStart=" + taskStart + ", tempTabCreate=" + tempTabCreate + ", tempTabDest=" + tempTabDest + ", totLatchWaitTime=" + totLatchWaitTime + ", totalSerMem=" + totalSerMem + ", transacion=" + transacion + ", transSec=" + transSec + ", unsafeAutoParam=" + unsafeAutoParam + ", updateConfRat=" + updateConfRat + ", updateSnapTrans=" + updateSnapTrans + ", usedLeafPageCookie=" + usedLeafPageCookie + ", useTreePageCookie=" + useTreePageCookie + ", useConn=" + useConn + ", verCleanUpRate=" + verCleanUpRate + ", verStoreSize=" + verStoreSize + ", verGenRate=" + verGenRate + ", verStor=" + verStor + ", versionStorUnitcreation=" + versionStorUnitcreation + ", verStoreUnitTurncate=" + verStoreUnitTurncate + ", workFileCreate=" + workFileCreate + ", workTabCreate=" + workTabCreate + ", workTablFromCachRatio=" + workTablFromCachRatio + ", workTrans=" + workTrans + "]";
		}

		/// <summary>
		/// String is System.String, reached through the using directive at the top, and is the same
		/// type as string. The initializer runs when the instance is created, before any method can
		/// be called, so printResult always sees a single space. Finite values in the default
		/// general format contain only digits, a sign, a decimal mark and an optional exponent, so
		/// splitting a row on single spaces gives back one text per value.
		/// </summary>
		private String separator = " ";
	}

}
