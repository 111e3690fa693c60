/*
 * Four plain data holders for Redis monitoring values: performance counters, replication offsets,
 * replica link timings and system resource figures. Each keeps private fields that start at zero
 * and exposes them through get and set pairs, so a caller fills a model one field at a time and
 * then reads it back or prints it. None of them calculates anything, so related values such as
 * uptime in seconds and in days are stored separately and not kept in step. Each class has a
 * toString method that builds its type name followed by a bracketed list of name=value pairs.
 */
namespace CyreRa.Redis{
	/// <summary>
	/// Declared without an access modifier, so it is internal to its assembly. Counters are held as
	/// double, which holds large totals but loses exact integer precision above 2^53.
	/// </summary>
	class RedisPerformaceMetricsModel
	{
		/// <summary>
		/// All fields start at 0, so a field that was never set prints as 0 in toString rather than
		/// showing as missing.
		/// </summary>
		private double connectionRecieved = 0;	
		private double totalcommandProcessed = 0;
		private double inboundTraffic = 0;
		private double outboundTraffic = 0;
		private double fullSynchronizations = 0;
		private double partialOkSynchronizations = 0;
		private double partialErrorSynchronizations = 0;
		private double latesForkOperation = 0;
		private double migrateCachedSockets = 0;
		private double slowLogQueryExecuted = 0;
		private double SlowLogQueryExecuted = 0;
		private double totalSlowLogQueryExecutionTime = 0;

		public double getTotalSlowLogQueryExecutionTime()
		{
			return totalSlowLogQueryExecutionTime;
		}

		/// <summary>
		/// Setters overwrite the value and nothing accumulates, so adding up samples is left to the
		/// caller.
		/// </summary>
		public void setTotalSlowLogQueryExecutionTime(double totalSlowLogQueryExecutionTime)
		{
			this.totalSlowLogQueryExecutionTime = totalSlowLogQueryExecutionTime;
		}

		public double getSlowLogQueryExecuted()
		{
			return slowLogQueryExecuted;
		}

		public void setSlowLogQueryExecuted(double slowLogQueryExecuted)
		{
			this.slowLogQueryExecuted = slowLogQueryExecuted;
		}

		public double getConnectionRecieved()
		{
			return connectionRecieved;
		}

		public void setConnectionRecieved(double connectionRecieved)
		{
			this.connectionRecieved = connectionRecieved;
		}

		public double getTotalcommandProcessed()
		{
			return totalcommandProcessed;
		}

		public void setTotalcommandProcessed(double totalcommandProcessed)
		{
			this.totalcommandProcessed = totalcommandProcessed;
		}

		public double getInboundTraffic()
		{
			return inboundTraffic;
		}

		public void setInboundTraffic(double inboundTraffic)
		{
			this.inboundTraffic = inboundTraffic;
		}

		public double getOutboundTraffic()
		{
			return outboundTraffic;
		}

		public void setOutboundTraffic(double outboundTraffic)
		{
			this.outboundTraffic = outboundTraffic;
		}

		public double getFullSynchronizations()
		{
			return fullSynchronizations;
		}

		public void setFullSynchronizations(double fullSynchronizations)
		{
			this.fullSynchronizations = fullSynchronizations;
		}

		public double getPartialOkSynchronizations()
		{
			return partialOkSynchronizations;
		}

		public void setPartialOkSynchronizations(double partialOkSynchronizations)
		{
			this.partialOkSynchronizations = partialOkSynchronizations;
		}

		public double getPartialErrorSynchronizations()
		{
			return partialErrorSynchronizations;
		}

		public void setPartialErrorSynchronizations(double partialErrorSynchronizations)
		{
			this.partialErrorSynchronizations = partialErrorSynchronizations;
		}

		public double getLatesForkOperation()
		{
			return latesForkOperation;
		}

		public void setLatesForkOperation(double latesForkOperation)
		{
			this.latesForkOperation = latesForkOperation;
		}

		public double getMigrateCachedSockets()
		{
			return migrateCachedSockets;
		}

		public void setMigrateCachedSockets(double migrateCachedSockets)
		{
			this.migrateCachedSockets = migrateCachedSockets;
		}

		/// <summary>
		/// Because the name is the lowercase toString, it does not override Object.ToString. String
		/// concatenation and interpolation of the object still give the type name, so this method
		/// has to be called directly.
		/// </summary>
		public string toString()
		{
			// Each double is formatted with the current culture, so 1.5 prints as "1.5" or "1,5"
			// depending on the thread's culture.
			return "RedisPerformaceMetricsModel [connectionRecieved=" + connectionRecieved + ", totalcommandProcessed=" + totalcommandProcessed + ", inboundTraffic=" + inboundTraffic + ", outboundTraffic=" + outboundTraffic + ", fullSynchronizations=" + fullSynchronizations + ", partialOkSynchronizations=" + partialOkSynchronizations + ", partialErrorSynchronizations=" + partialErrorSynchronizations + ", latesForkOperation=" + latesForkOperation + ", migrateCachedSockets=" + migrateCachedSockets + ", slowLogQueryExecuted=" + slowLogQueryExecuted + ", SlowLogQueryExecuted=" + SlowLogQueryExecuted + ", totalSlowLogQueryExecutionTime=" + totalSlowLogQueryExecutionTime + "]";
		}
	}

	/// <summary>
	/// Offsets are held as long rather than double, so they keep exact integer values. Comparing
	/// the master offset with the replica offset is left to the caller.
	/// </summary>
	class RedisReplicationModel
	{
		private long masterReplOffset = 0;
		private long slaveOffset = 0;

		public long getMasterReplOffset()
		{
			return masterReplOffset;
		}

		public void setMasterReplOffset(long masterReplOffset)
		{
			this.masterReplOffset = masterReplOffset;
		}

		public long getSlaveOffset()
		{
			return slaveOffset;
		}

		public void setSlaveOffset(long slaveOffset)
		{
			this.slaveOffset = slaveOffset;
		}

		/// <summary>
		/// For example, after setting 100 and 90 this returns RedisReplicationModel
		/// [masterReplOffset=100, slaveOffset=90].
		/// </summary>
		public string toString()
		{
			return "RedisReplicationModel [masterReplOffset=" + masterReplOffset + ", slaveOffset=" + slaveOffset + "]";
		}
		
		

	}
	/// <summary>
	/// Three values set by the caller; nothing in this class records their units, so writers and
	/// readers must agree on them.
	/// </summary>
	class RedisSlaveMetricModel
	{
		/// <summary>
		/// Like every field here, this starts at 0, so an unset timing reads as 0 and not as
		/// unknown.
		/// </summary>
		private double timePassedLastMastrInteraction  = 0;
		private double timePssedLastLinkDown = 0;
		private double numberOfChangesSinceLastDump = 0;
		
		private string separator = " ";

		public double getTimePassedLastMastrInteraction()
		{
			return timePassedLastMastrInteraction;
		}

		public void setTimePassedLastMastrInteraction(double timePassedLastMastrInteraction)
		{
			this.timePassedLastMastrInteraction = timePassedLastMastrInteraction;
		}

		public double getTimePssedLastLinkDown()
		{
			return timePssedLastLinkDown;
		}

		public void setTimePssedLastLinkDown(double timePssedLastLinkDown)
		{
			this.timePssedLastLinkDown = timePssedLastLinkDown;
		}

		public double getNumberOfChangesSinceLastDump()
		{
			return numberOfChangesSinceLastDump;
		}

		public void setNumberOfChangesSinceLastDump(double numberOfChangesSinceLastDump)
		{
			this.numberOfChangesSinceLastDump = numberOfChangesSinceLastDump;
		}
		
		public string toString()
		{
			// Prints only the three numeric fields, with the same culture-dependent number
			// formatting as the other models.
			return "RedisSlaveMetricModel [timePassedLastMastrInteraction=" + timePassedLastMastrInteraction + ", timePssedLastLinkDown=" + timePssedLastLinkDown + ", numberOfChangesSinceLastDump=" + numberOfChangesSinceLastDump + "]";
		}

		
	}
	/// <summary>
	/// Memory, CPU and uptime figures stored as doubles; ratios and peak values are kept as given,
	/// and none is derived from another.
	/// </summary>
	class RedisSystemMetricsModel
	{
		private double usedMemory = 0;
		private double memoryFragMentationRatio = 0;
		private double systemCpuTime = 0;
		private double userCpuTime = 0;
		private double ioSyncLagTime = 0;
		private double usedMemoryRss = 0;
		private double usedMemoryLua = 0;
		private double usedMemoryPeak = 0;
		/// <summary>
		/// Setting one uptime field does not update the other. Setting 172800 seconds leaves days
		/// at 0 until it is set on its own.
		/// </summary>
		private double upTimeInSeconds = 0;
		private double upTimeInDays = 0;
		private double usedCpuUserChildren = 0;
		private double usedSysUserChildren = 0;

		public double getUsedMemory()
		{
			return usedMemory;
		}

		public void setUsedMemory(double usedMemory)
		{
			this.usedMemory = usedMemory;
		}

		public double getMemoryFragMentationRatio()
		{
			return memoryFragMentationRatio;
		}

		public void setMemoryFragMentationRatio(double memoryFragMentationRatio)
		{
			this.memoryFragMentationRatio = memoryFragMentationRatio;
		}

		public double getSystemCpuTime()
		{
			return systemCpuTime;
		}

		public void setSystemCpuTime(double systemCpuTime)
		{
			this.systemCpuTime = systemCpuTime;
		}

		public double getUserCpuTime()
		{
			return userCpuTime;
		}

		public void setUserCpuTime(double userCpuTime)
		{
			this.userCpuTime = userCpuTime;
		}

		public double getIoSyncLagTime()
		{
			return ioSyncLagTime;
		}

		public void setIoSyncLagTime(double ioSyncLagTime)
		{
			this.ioSyncLagTime = ioSyncLagTime;
		}

		public double getUsedMemoryRss()
		{
			return usedMemoryRss;
		}

		public void setUsedMemoryRss(double usedMemoryRss)
		{
			this.usedMemoryRss = usedMemoryRss;
		}

		public double getUsedMemoryLua()
		{
			return usedMemoryLua;
		}

		public void setUsedMemoryLua(double usedMemoryLua)
		{
			this.usedMemoryLua = usedMemoryLua;
		}

		public double getUsedMemoryPeak()
		{
			return usedMemoryPeak;
		}

		public void setUsedMemoryPeak(double usedMemoryPeak)
		{
			this.usedMemoryPeak = usedMemoryPeak;
		}

		public double getUpTimeInSeconds()
		{
			return upTimeInSeconds;
		}

		public void setUpTimeInSeconds(double upTimeInSeconds)
		{
			this.upTimeInSeconds = upTimeInSeconds;
		}

		public double getUpTimeInDays()
		{
			return upTimeInDays;
		}

		public void setUpTimeInDays(double upTimeInDays)
		{
			this.upTimeInDays = upTimeInDays;
		}

		public double getUsedCpuUserChildren()
		{
			return usedCpuUserChildren;
		}

		public void setUsedCpuUserChildren(double usedCpuUserChildren)
		{
			this.usedCpuUserChildren = usedCpuUserChildren;
		}

		public double getUsedSysUserChildren()
		{
			return usedSysUserChildren;
		}

		public void setUsedSysUserChildren(double usedSysUserChildren)
		{
			this.usedSysUserChildren = usedSysUserChildren;
		}

		/// <summary>
		/// Prints all twelve fields in declaration order, with each number formatted for the
		/// current culture.
		/// </summary>
		public string toString()
		{
			return "RedisSystemMetricsModel [usedMemory=" + usedMemory + ", memoryFragMentationRatio=" + memoryFragMentationRatio + ", systemCpuTime=" + systemCpuTime + ", userCpuTime=" + userCpuTime + ", ioSyncLagTime=" + ioSyncLagTime + ", usedMemoryRss=" + usedMemoryRss + ", usedMemoryLua=" + usedMemoryLua + ", usedMemoryPeak=" + usedMemoryPeak + ", upTimeInSeconds=" + upTimeInSeconds + ", upTimeInDays=" + upTimeInDays + ", usedCpuUserChildren=" + usedCpuUserChildren + ", usedSysUserChildren=" + usedSysUserChildren + "]";
		}


	}
}
