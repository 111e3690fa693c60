/*
 * Turns one sample map, keyed by Redis INFO field names such as used_memory, into typed metric
 * models and then into space-separated output lines; redisProperty.getStatsType() selects which
 * kind of stats is handled. Each cycle the caller runs captureMetrics, which sends the map to the
 * matching set method to build a fresh current model. It then runs printResult, which formats that
 * model and keeps it as the previous one. Rate and percentage columns are differences against that
 * previous model, many scaled by 1000/interval, and they print as zero on the first sample.
 * Database and replication stats give one line per named vector, and the caller's vecSeqIDMap
 * gives each name a lasting sequence id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using StackExchange.Redis;
using CyreRa.common;
using System.Linq;

namespace CyreRa.Redis
{
	/// <summary>
	/// Keeps state between sampling cycles: the current and previous model for each stats type and
	/// the vector id counter. One instance must be reused across cycles for the difference columns
	/// to be filled in. Model fields for stats types that never run simply stay null.
	/// </summary>
	class RedisDataReader
	{
		/// <summary>
		/// Tag passed as the first argument to every log call in this class.
		/// </summary>
		private static String className = "RedisDataReader"; 
		
		private CmonLogger cmonLogger;


		private RedisProperty redisProperty;

		/// <summary>
		/// Per-database models for the current DB-stats sample, keyed by the part of the INFO key
		/// before '|'. captureMetrics clears it before each DB-stats capture, so databases missing
		/// from the latest sample are not printed again.
		/// </summary>
		private Dictionary<String, RedisDataBaseModel> resultMap = new Dictionary<string, RedisDataBaseModel>();

		/// <summary>
		/// Compared with CmonLogger.DEEP_DEBUG and CmonLogger.DEV_LEVEL to decide whether the extra
		/// per-field and per-vector debug lines are written. The method-entry debug lines do not
		/// check it.
		/// </summary>
		protected  int debugLevel;

		/// <summary>
		/// Used only in printResult's log messages. The branch taken in captureMetrics and
		/// printResult comes from redisProperty.getStatsType(), not from this field.
		/// </summary>
		private String statsType;

		/// <summary>
		/// Zero. It is printed in place of rate and percentage columns that need a previous sample,
		/// and it is the fallback when a value cannot be parsed.
		/// </summary>
		private static int DEFAULT_VALUE = 0;

		/// <summary>
		/// Sampling interval that counter differences are scaled by. A difference is multiplied by
		/// 1000 and divided by this value, so a difference of 500 with an interval of 10000 prints
		/// 50.
		/// </summary>
		private long interval;

		/// <summary>
		/// Previous and current performance samples. Each capture allocates a new current model,
		/// and printResult then points the previous field at it. The previous model therefore keeps
		/// the last printed values while the next capture fills a fresh object. The same pairing is
		/// used for the system, activity and cache metrics.
		/// </summary>
		private RedisPerformaceMetricsModel prevPerfModel ;

		private RedisPerformaceMetricsModel currPerfModel;

		/// <summary>
		/// System pair. CPU times and sync lag are printed as plain differences between these two
		/// samples, with no interval scaling.
		/// </summary>
		private RedisSystemMetricsModel currSysModel;

		private RedisSystemMetricsModel prevSysModel;

		/// <summary>
		/// Activity pair. Evicted and expired key counts are turned into per-interval rates and
		/// percentages from these two samples.
		/// </summary>
		private RedisActivityMetricsModel currActivityMetricsModel;

		private RedisActivityMetricsModel prevActivityMetricsModel;

		/// <summary>
		/// Cache pair. Hit, miss and rejected-connection figures are computed from the difference
		/// between these two samples.
		/// </summary>
		private RedisCacheMetricsModel curCacheMetricsModel;

		private RedisCacheMetricsModel prevCacheMetricsModel;

		/// <summary>
		/// Slave metrics have no previous model. printResult writes the three current values as
		/// captured.
		/// </summary>
		private RedisSlaveMetricModel slaveModelObj;

		/// <summary>
		/// Stays null until the first replication print. This is how printResult tells the first
		/// replication sample, which prints zeros, from later ones.
		/// </summary>
		private Dictionary<String, RedisReplicationModel> prevRedisReplicationModelMap;

		/// <summary>
		/// Maps each slave name to its replication offsets for the latest capture. Each replication
		/// capture replaces it with a new dictionary, so the object held in
		/// prevRedisReplicationModelMap is not changed by the next capture.
		/// </summary>
		private Dictionary<String, RedisReplicationModel> currReplicationModelMap = new Dictionary<string, RedisReplicationModel>();

		/// <summary>
		/// Maps vector names to sequence ids. The caller supplies it and it is held by reference,
		/// so ids handed out here are seen by the caller and persist with that dictionary.
		/// </summary>
		private Dictionary<string, int> vecSeqIDMap;

		/// <summary>
		/// Configured slave count, used as the denominator of the blocked-slave percentage.
		/// </summary>
		private int totalSlaves;

		private CmonUtils cmonUtils;

		/// <summary>
		/// Next sequence id to hand out for a vector name not yet in vecSeqIDMap. It starts at zero
		/// for each instance and goes up by one after each new name is added.
		/// </summary>
		private int vecSeqId;

		/// <summary>
		/// When false, performance lines get three extra slow-log columns.
		/// </summary>
		private bool isSlowLogDisable = true;

		private ConnectionMultiplexer redisClient;

		/// <summary>
		/// When true, activity and cache lines get extra percentage columns. The flag is also
		/// passed on to RedisDataBaseModel.printResult.
		/// </summary>
		private Boolean isVersion;
		
		/// <summary>
		/// Only stores its arguments; no connection or sampling happens here. The caller's
		/// vecSeqIDMap dictionary is kept as the same object, not copied.
		/// </summary>
		public RedisDataReader(CmonLogger cmonLogger,String statsType, long interval, Dictionary<string, int> vecSeqIDMap, int totalSlaves, CmonUtils cmonUtils, bool isSlowLogDisable,ConnectionMultiplexer redisClient, Boolean isVersion, RedisProperty redisProperty, int debugLevel)
		{
			this.cmonLogger = cmonLogger;
			this.statsType = statsType;
			this.interval = interval;
			this.vecSeqIDMap = vecSeqIDMap;
			this.totalSlaves = totalSlaves;
			this.cmonUtils = cmonUtils;
			this.isSlowLogDisable = isSlowLogDisable;
			this.redisClient = redisClient;
			this.isVersion = isVersion;
			this.redisProperty = redisProperty;
			this.debugLevel = debugLevel;
		}
		

		/// <summary>
		/// Sends one sample map to the set method for the configured stats type, which builds a new
		/// current model. It must run before printResult in each cycle, because printResult
		/// dereferences the current model for its type with no null check. Returns false only if an
		/// exception reaches this method. The set methods catch and log their own exceptions, and a
		/// stats type that matches nothing also returns true.
		/// </summary>
		public Boolean captureMetrics(Dictionary<String, String> infoStatsMap )
		{
			cmonLogger.monitorDebugLog(className, "captureMetrics", "Method Started . Metric Map = "+ infoStatsMap?.ToString());
			try
			{
				// Each branch compares against a RedisDBMonitor constant, ignoring case under the
				// current culture. The first branch that matches is the only one run.
				if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_PERFORMANCE_STATS, StringComparison.CurrentCultureIgnoreCase)) //if stats type is Performance
				{
					setPerfMetrics(infoStatsMap);

				}//if stats type is system
				else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_SYSTEM_STATS, StringComparison.CurrentCultureIgnoreCase))
				{
					setRedisSystemMetrics(infoStatsMap); //call the function to set all system related values in model.
				}
				else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_ACTIVITY_STATS, StringComparison.CurrentCultureIgnoreCase))
				{
					setRedisActivityMertics(infoStatsMap);
				}
				else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_CACHE_STATS, StringComparison.CurrentCultureIgnoreCase))
				{
					setRedisCacheMetrics(infoStatsMap);
				}
				else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_SLAVE_STATS, StringComparison.CurrentCultureIgnoreCase))
				{
					setRedisSlaveStats(infoStatsMap);
				}
				else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_DB_STATS,StringComparison.CurrentCultureIgnoreCase))
				{
					// Emptied first so the DB-stats output holds only the databases present in
					// this map.
					resultMap.Clear();
					setRedisDataBaseStats(infoStatsMap);
				}
				else if(redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_REPLICATION_STATS, StringComparison.CurrentCultureIgnoreCase))
				{
					setRedisReplicationStats(infoStatsMap);
				}

			}
			catch (Exception exp)
			{
				// Logged with a stack trace. The false return tells the caller this cycle's
				// capture failed.
				cmonLogger.monitorStackTraceLog(className, "captureMetrics", "Exception found in getting data = ", exp);
				return false;
			}
			
			return true;
		}


		// Method to set Redis Replication stats into model
		private void setRedisReplicationStats(Dictionary<String,String> infoStatsMap)
		{
			// Expects master_repl_offset plus one entry per slave, whose key has a part after '|'
			// and whose value is that slave's offset as a whole number. Every slave model gets the
			// same master offset from this sample, or 0 when that key is absent.
			cmonLogger.monitorDebugLog(className, "setRedisReplicationStats", "method called. where info map = "+infoStatsMap?.ToString());
			try
			{
				long masterRplOffset = 0;

				String masterOffsetStatsValue;
				// The master entry is removed from the caller's map before the loop, so the loop
				// sees only slave entries. Otherwise it would be read as a slave, and its key,
				// which has no '|', would fail at splittedName[1].
				if (infoStatsMap.TryGetValue("master_repl_offset", out masterOffsetStatsValue))
				{
                    cmonLogger.monitorDebugLog(className, "setRedisReplicationStats", "master_repl_offset = " + masterOffsetStatsValue);
                    masterRplOffset = long.Parse(masterOffsetStatsValue);
					infoStatsMap.Remove("master_repl_offset");
				}
                // A fresh dictionary is used rather than Clear, because printResult keeps the
                // previous one in prevRedisReplicationModelMap.
                currReplicationModelMap = new Dictionary<string, RedisReplicationModel>();
				foreach (KeyValuePair<string,string> statsItem in infoStatsMap)
				{
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					// Only the part after the first '|' is used as the slave name; for a key
					// 'a|slave1' the model is stored under 'slave1'.
					String[] splittedName = statsName.Split('|');

					RedisReplicationModel replicationModelObj = new RedisReplicationModel();
					// long.Parse throws on a value that is not a whole number. The catch below
					// then ends the loop: entries not yet added are lost for this cycle, while
					// currReplicationModelMap keeps the ones already added.
					long currSlaveOffset = long.Parse(statsValue);
					
					replicationModelObj.setSlaveOffset(currSlaveOffset);
					replicationModelObj.setMasterReplOffset(masterRplOffset);
					// Dictionary.Add throws on a duplicate slave name, so two keys with the same
					// part after '|' end the loop the same way.
					currReplicationModelMap.Add(splittedName[1],replicationModelObj);
				}
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "setRedisReplicationStats", "Slave Replication Model Map = "+ currReplicationModelMap?.ToString());
                }
            }
			catch (Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className,"setRedisReplicationStats","Exception in setting data =",exp);
			}
		}
			

		// Function to set all dataBase related metrics into database model
		private void setRedisDataBaseStats(Dictionary<string,string> infoStatsMap)
		{
			// Each key has the form '<database>|<field>'. The keys, expires and avg_ttl fields of
			// one database are merged into a single model. Any other field name still creates the
			// model and refreshes its size.
			cmonLogger.monitorDebugLog(className, "setRedisDataBaseStats", "method called. where info map = " + infoStatsMap?.ToString());
			try
			{
				foreach (KeyValuePair<String,String> statsItem in infoStatsMap)
				{
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					String[] splittedName = statsName.Split('|');
					RedisDataBaseModel currRedisDataBaseModel = null;
					// Reuses the model built from an earlier field of the same database in this
					// map. resultMap was cleared in captureMetrics, so no model carries over from
					// a previous cycle.
					if (!resultMap.TryGetValue(splittedName[0],out currRedisDataBaseModel))
					{
						currRedisDataBaseModel = new RedisDataBaseModel(interval);
					}

					if (splittedName[1].Equals("keys",StringComparison.CurrentCultureIgnoreCase))
					{
						// Unlike convertingValueIntoDouble, double.Parse here uses the current
						// culture and throws on a bad value, which ends the whole loop in the
						// catch below.
						currRedisDataBaseModel.setTotalKeys(double.Parse(statsValue));
					}else if (splittedName[1].Equals("expires",StringComparison.CurrentCultureIgnoreCase))
					{
						currRedisDataBaseModel.setExpiredKeys(double.Parse(statsValue));
					}else if (splittedName[1].Equals("avg_ttl",StringComparison.CurrentCultureIgnoreCase))
					{
						currRedisDataBaseModel.setAvgTimeToLive(double.Parse(statsValue));
					}
					// Database size comes from redisProperty, not from the map. It is set again
					// for every field of the same database.
					currRedisDataBaseModel.setDbSize(double.Parse(redisProperty.getDbSize(splittedName[0]).ToString()));
					// Remove then Add replaces any existing entry for the database. Add alone
					// would throw on the second field of the same database.
					resultMap.Remove(splittedName[0]);
					resultMap.Add(splittedName[0], currRedisDataBaseModel);
				}

				
			}catch(Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className, "setRedisDataBaseStats", "Exception in setting data =", exp);
			}
		}

		//method to set all slave metrics model
		private void setRedisSlaveStats(Dictionary<String,String> slaveMetricMap)
		{
			// Builds a new slave model from three fields. Other keys are ignored, and a field
			// missing from the map leaves the model's default in place.
			cmonLogger.monitorDebugLog(className, "setRedisSlaveStats", "method called and map =" + slaveMetricMap?.ToString());
			try
			{
				slaveModelObj = new RedisSlaveMetricModel();
				foreach (KeyValuePair<String, String> statsItem in slaveMetricMap)
				{
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					if (statsName.Equals("rdb_changes_since_last_save",StringComparison.CurrentCultureIgnoreCase))
					{
						slaveModelObj.setNumberOfChangesSinceLastDump(convertingValueIntoDouble(statsValue));
					}else if(statsName.Equals("master_last_io_seconds_ago",StringComparison.CurrentCultureIgnoreCase)){
						Double timePassedLastMstrIntr = convertingValueIntoDouble(statsValue);
						// A negative value is stored as 0.
						if (timePassedLastMstrIntr < 0)
						{
							slaveModelObj.setTimePassedLastMastrInteraction(0);
						}else{
							slaveModelObj.setTimePassedLastMastrInteraction(timePassedLastMstrIntr);
						}
						
					}else if(statsName.Equals("master_link_down_since_seconds", StringComparison.CurrentCultureIgnoreCase))
					{
						slaveModelObj.setTimePssedLastLinkDown(convertingValueIntoDouble(statsValue));
					}
				}
				
			}
			catch (Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className, "setRedisCacheMetrics","Exception in setting value into model = ",exp);
			}
		}

		//method to set all cache related metrics into model
		private void setRedisCacheMetrics(Dictionary<String,String> cacheMap)
		{
			// Builds a fresh cache model, matching keys without regard to case and ignoring any
			// key not listed. The model is assigned to curCacheMetricsModel before the loop, so an
			// exception midway leaves a partly filled model for printResult.
			cmonLogger.monitorDebugLog(className, "setRedisSlaveStats", "method called to set redis cache metrics into the model where model is "+ cacheMap?.ToString());
			try
			{
				curCacheMetricsModel = new RedisCacheMetricsModel();
				foreach (KeyValuePair<String,String> statsItem in cacheMap)
				{
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					if (statsName.Equals("keyspace_misses", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value into model of " + statsName + " = " + statsValue);
						}
						curCacheMetricsModel.setKeyspaceMiss(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("keyspace_hits", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value into model of " + statsName + " = " + statsValue);
						}
						curCacheMetricsModel.setKeySpaceHits(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("keys", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value into model of " + statsName + " = " + statsValue);
						}
						curCacheMetricsModel.setTotalKeySpaces(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("rejected_connections", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value into model of " + statsName + " = " + statsValue);
						}
						curCacheMetricsModel.setRejectedConnection(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("expires", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value into model of " + statsName + " = " + statsValue);
						}
						curCacheMetricsModel.setKeyPendingExpiration(convertingValueIntoDouble(statsValue));
					}else if(statsName.Equals("total_connections_received", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							// With deep debug on, the value is converted twice: once for the log
							// text and once for the model.
							cmonLogger.monitorDebugLog(className, "setRedisCacheMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						curCacheMetricsModel.setConnectionRecieved(convertingValueIntoDouble(statsValue));
					}else if (statsName.Equals("rdb_last_bgsave_time_sec", StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className,"setRedisCacheMetrics", "Setting value of " + statsName + " =" + statsValue);
						}
						curCacheMetricsModel.setRdbLastBgSaveTimeSec(convertingValueIntoDouble(statsValue));
					}

				}
				
			}
			catch (Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className,"setRedisCacheMetrics","Exception in setting value into model = ",exp);
			}
		}
		
		//method to set activity metrics into model object.
		private void setRedisActivityMertics(Dictionary<String,String> activityMap)
		{
			// Builds a fresh activity model from client, key and replication counters and the
			// server role. Keys not listed are ignored.
			cmonLogger.monitorDebugLog(className,"setRedisActivityMertics","method called to set redis activity metrics into the model.");
            try
            {
                currActivityMetricsModel = new RedisActivityMetricsModel();

                foreach (KeyValuePair<String, String> statsItem in activityMap)
                {
                    String statsName = statsItem.Key;
                    String statsValue = statsItem.Value;
                    // Unlike the other set methods, names here are compared with plain
                    // string.Equals, which is case-sensitive, so 'Evicted_Keys' would not match.
                    if (statsName.Equals("evicted_keys")) //setting property for evicted key
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);
                        }
                        currActivityMetricsModel.setEvictedKeys(convertingValueIntoDouble(statsValue));

                    }
                    else if (statsName.Equals("connected_clients")) //setting property for connected_clients
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);
                        }
                        currActivityMetricsModel.setConnectedClient(convertingValueIntoDouble(statsValue));
                    }
                    else if (statsName.Equals("expired_keys")) //setting value for expired key
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);

                        }
                        currActivityMetricsModel.setExpiredkeys(convertingValueIntoDouble(statsValue));
                    }
                    else if (statsName.Equals("connected_slaves")) //setting value for connected slaves
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);

                        }
                        currActivityMetricsModel.setConnectedSlave(convertingValueIntoDouble(statsValue));
                    }
                    else if (statsName.Equals("blocked_clients")) //setting value for Blocked Client
                    {
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);

                        }
                        currActivityMetricsModel.setBlockClient(convertingValueIntoDouble(statsValue));
                    }else if(statsName.Equals("client_longest_output_list"))
                    {
                        //set values for longest client output list
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);
                        }
                        currActivityMetricsModel.setClientLongestOutputList(convertingValueIntoDouble(statsValue));
                    }else if (statsName.Equals("client_biggest_input_buf"))
                    {
                        //set value for client biggest input buffer
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "setting value of key = " + statsName + " into model is = " + statsValue);
                        }
                        currActivityMetricsModel.setClientBiggestInputBuf(convertingValueIntoDouble(statsValue));
                    }else if(statsName.Equals("keys")){
                        //set the total key space value to the model.
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "Setting value into model of " + statsName + " = " + statsValue);
                        }
                        currActivityMetricsModel.setTotalKeySpaces(convertingValueIntoDouble(statsValue));

                    }else if (statsName.Equals("role"))
					{
                        //set the server role value to the model.
                        if (debugLevel >= CmonLogger.DEEP_DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, "setRedisActivityMertics", "Setting value into model of " + statsName + " = " + statsValue);
                        }
                        // The role is stored as received, without numeric conversion. printResult
                        // and getBlockedSlavesPct read it back through getServerRole.
                        currActivityMetricsModel.setServerRole(statsValue);
					}
				}
			}catch(Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className, "setRedisActivityMertics", "Exception in setting value into model = ", exp);
			}
			
		}
		
		//method to set redis system metrics value into model object
		private void setRedisSystemMetrics(Dictionary<String,String> sysMetricMap)
		{
			try
			{
                // Builds a fresh system model. The four memory sizes are converted from bytes to
                // mebibytes; other values are stored as parsed.
                cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "method called. Sys Metrics Map = " + sysMetricMap?.ToString());
				currSysModel = new RedisSystemMetricsModel();
                
                foreach (KeyValuePair<String,String> statsItem in sysMetricMap)
				{ 
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					
					if (statsName.Equals("used_memory",StringComparison.CurrentCultureIgnoreCase)) //setting property for used memory
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						// Divides by 1048576, so a used_memory of 3145728 becomes 3.
						currSysModel.setUsedMemory((convertingValueIntoDouble(statsValue))/(float)(1024*1024));
					}
					else if (statsName.Equals("mem_fragmentation_ratio",StringComparison.CurrentCultureIgnoreCase)) //setting property for mem_fragmentation_ratio
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setMemoryFragMentationRatio(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("used_cpu_user",StringComparison.CurrentCultureIgnoreCase)) //setting value for used cpu user
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUserCpuTime(convertingValueIntoDouble(statsValue));
					}

					else if (statsName.Equals("used_cpu_sys",StringComparison.CurrentCultureIgnoreCase)) //setting value for used cpu sys
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setSystemCpuTime(convertingValueIntoDouble(statsValue));
					}

					else if (statsName.Equals("used_memory_rss",StringComparison.CurrentCultureIgnoreCase)) //setting value for used memory rss
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUsedMemoryRss((convertingValueIntoDouble(statsValue))/(float)(1024 * 1024));
					}
					else if (statsName.Equals("used_memory_peak",StringComparison.CurrentCultureIgnoreCase)) //setting value for used memory peak
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUsedMemoryPeak((convertingValueIntoDouble(statsValue))/(float)(1024*1024));
					}

					else if (statsName.Equals("used_memory_lua",StringComparison.CurrentCultureIgnoreCase)) //setting value for used memoey lua
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUsedMemoryLua((convertingValueIntoDouble(statsValue))/(float)(1024*1024));
					}

					else if (statsName.Equals("uptime_in_seconds",StringComparison.CurrentCultureIgnoreCase)) //setting value for uptime in seconds
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUpTimeInSeconds(convertingValueIntoDouble(statsValue));
					}

					else if (statsName.Equals("uptime_in_days",StringComparison.CurrentCultureIgnoreCase)) //setting value for uptime in days
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUpTimeInDays(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("used_cpu_sys_children",StringComparison.CurrentCultureIgnoreCase)) //setting value for used cpu sys children
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUsedSysUserChildren(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("used_cpu_user_children",StringComparison.CurrentCultureIgnoreCase)) //setting value for used cpu user children
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						currSysModel.setUsedCpuUserChildren(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("master_sync_last_io_seconds_ago",StringComparison.CurrentCultureIgnoreCase)) //setting value for master sync last io seconds ago.
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setRedisSystemMetrics", "setting in current model value of " + statsName + " = " + statsValue);
						}
						// An empty value is set to DEFAULT_VALUE directly. This gives the same 0
						// that convertingValueIntoDouble would return, but without its error log.
						if (statsValue.Equals(""))
						{
							currSysModel.setIoSyncLagTime(DEFAULT_VALUE);
						}else
						{
							currSysModel.setIoSyncLagTime(convertingValueIntoDouble(statsValue));
						}
					}

				}
			}catch(Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className, "","Exception in setting Redis System Metrics into Model is = ",exp);
			}
			
			
		}
		
		/// <summary>
		/// Parses with the invariant culture, so '0.5' reads as one half whatever the machine's
		/// locale. Any parse failure, including null or an empty string, is logged and yields 0.
		/// </summary>
		public double convertingValueIntoDouble(String valueToConvert)
		{
			if (debugLevel >= CmonLogger.DEEP_DEBUG)
			{
				cmonLogger.monitorDebugLog(className,"convertingValueIntoDouble", "method called to Conerting value " + valueToConvert + " to number");
			}
			double convertedValue = DEFAULT_VALUE;
			try
			{
				convertedValue = double.Parse(valueToConvert, System.Globalization.CultureInfo.InvariantCulture);
			}catch(Exception)
			{
				cmonLogger.monitorErrorLog(className, "convertingValueIntoDouble","parsed value from InfoMap = "+valueToConvert+" is not a number hence setting it's value to '0.0' ");
				return convertedValue;
			}
			return convertedValue;
		}
		
		private void setPerfMetrics(Dictionary<String,String> perfMetricMap )
		{
			try
			{
                cmonLogger.monitorDebugLog(className, "setPerfMetrics", "method called. Perf Metrics Map = " + perfMetricMap?.ToString());
				// Builds a fresh performance model from INFO counters plus two slow-log entries
				// read from the same map.
				currPerfModel = new RedisPerformaceMetricsModel();
				foreach (KeyValuePair<String, String> statsItem in perfMetricMap)
				{
					String statsName = statsItem.Key;
					String statsValue = statsItem.Value;
					if (statsName.Equals("total_commands_processed",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setTotalcommandProcessed(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("total_connections_received",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setConnectionRecieved(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("total_net_input_bytes",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setInboundTraffic(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("total_net_output_bytes",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setOutboundTraffic(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("sync_full",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setFullSynchronizations(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("sync_partial_ok",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setPartialOkSynchronizations(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("sync_partial_err",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setPartialErrorSynchronizations(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("latest_fork_usec",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setLatesForkOperation(convertingValueIntoDouble(statsValue));
					}
					else if (statsName.Equals("migrate_cached_sockets",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "Setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setMigrateCachedSockets(convertingValueIntoDouble(statsValue));
					}else if (statsName.Equals("slowLogQuiers",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setSlowLogQueryExecuted(convertingValueIntoDouble(statsValue));
					}else if (statsName.Equals("TotalSlowLogQueryTime",StringComparison.CurrentCultureIgnoreCase))
					{
						if (debugLevel >= CmonLogger.DEEP_DEBUG)
						{
							cmonLogger.monitorDebugLog(className, "setPerfMetrics", "setting value of " + statsName + " =" + convertingValueIntoDouble(statsValue).ToString());
						}
						currPerfModel.setTotalSlowLogQueryExecutionTime(convertingValueIntoDouble(statsValue));
					}
				}
				
						
			}catch(Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className,"setPerfMetrics","Exception while setting data into model : ",exp);
			}
			
		}
		
		/// <summary>
		/// Formats the current model of the configured stats type into output strings, then moves
		/// that model into the previous slot. It must follow captureMetrics in each cycle. Calling
		/// it twice without a new capture makes the second call compare a sample with itself.
		/// strVectorSeparator and vecPrefix are used only to build database and replication vector
		/// names.
		/// </summary>
		public List<String> printResult(String strVectorSeparator, String vecPrefix)
		{
			cmonLogger.monitorDebugLog(className, "printResult", "Method Started");
			
			List<String> metricOutputList = new List<string>();

			//StringBuilder used to create perfstat.
			StringBuilder stringBuilder = new StringBuilder();

			//check if type of metrics to be printed is Performance.
			if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_PERFORMANCE_STATS, StringComparison.CurrentCultureIgnoreCase))
			{
				cmonLogger.monitorDebugLog(className, "printResult", "Printing Result for Stats type = " + statsType + " Where current model is " + currPerfModel?.ToString());
				// First performance sample. The command-rate and traffic columns print as 0
				// because no earlier sample exists; cumulative values print as they are.
				if (prevPerfModel == null)
				{
					stringBuilder.Append(CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(currPerfModel.getConnectionRecieved())+" "+CmonUtils.fmtDouble(currPerfModel.getTotalcommandProcessed())+" "+CmonUtils.fmtDouble( DEFAULT_VALUE) +" "+CmonUtils.fmtDouble( DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(currPerfModel.getFullSynchronizations())+" "+CmonUtils.fmtDouble(currPerfModel.getPartialOkSynchronizations())+" "+CmonUtils.fmtDouble(currPerfModel.getPartialErrorSynchronizations())+" "+CmonUtils.fmtDouble( currPerfModel.getLatesForkOperation())+" "+CmonUtils.fmtDouble(currPerfModel.getMigrateCachedSockets()));
					if (!isSlowLogDisable)
					{
						// Three zero placeholders keep the column count equal to that of later
						// samples, which carry slow-log columns.
						stringBuilder.Append(" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" ");
					}
					stringBuilder.Append("\n");
					metricOutputList.Add(stringBuilder.ToString());
					stringBuilder.Clear();
					prevPerfModel = currPerfModel;
				}
				else
				{
					// Columns: command rate, connections received, total commands, inbound and
					// outbound traffic rates, full syncs, partial ok, partial errors, latest fork,
					// migrate cached sockets. Traffic is divided by 1024 and scaled by
					// 1000/interval. An inbound difference of 2048000 bytes with interval 10000
					// gives 2048000/(1024*10000)*1000 = 200.
					stringBuilder.Append(CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currPerfModel.getTotalcommandProcessed(), prevPerfModel.getTotalcommandProcessed()) * 1000 / (interval)) + " " + CmonUtils.fmtDouble( currPerfModel.getConnectionRecieved()) + " " + CmonUtils.fmtDouble(currPerfModel.getTotalcommandProcessed()) + " " + CmonUtils.fmtDouble(((currPerfModel.getInboundTraffic() - prevPerfModel.getInboundTraffic()) / (1024 * interval)) * 1000) + " " + CmonUtils.fmtDouble(((currPerfModel.getOutboundTraffic() - prevPerfModel.getOutboundTraffic()) / (1024 * interval)) * 1000) + " " + CmonUtils.fmtDouble(currPerfModel.getFullSynchronizations()) + " " + CmonUtils.fmtDouble(currPerfModel.getPartialOkSynchronizations()) + " " + CmonUtils.fmtDouble(currPerfModel.getPartialErrorSynchronizations()) + " " + CmonUtils.fmtDouble(currPerfModel.getLatesForkOperation()) + " " + CmonUtils.fmtDouble(currPerfModel.getMigrateCachedSockets()));
					if (!isSlowLogDisable)
					{
						// Slow-log columns: the count from this sample, its percentage of the
						// commands processed since the last sample, then the average time per slow
						// query.
						stringBuilder.Append(" " + CmonUtils.fmtDouble(currPerfModel.getSlowLogQueryExecuted()) + " " + CmonUtils.fmtDouble(getSlowLogPct(currPerfModel.getSlowLogQueryExecuted(), currPerfModel.getTotalcommandProcessed(), prevPerfModel.getTotalcommandProcessed())) + " ");
						// Keeps the average from dividing by zero. With 4 slow queries totalling
						// 200, the average is 50.
						if (currPerfModel.getSlowLogQueryExecuted() > 0)
						{
							stringBuilder.Append(CmonUtils.fmtDouble(currPerfModel.getTotalSlowLogQueryExecutionTime() / currPerfModel.getSlowLogQueryExecuted()));
						}else
						{
							stringBuilder.Append("0.0");
						}
					}
					stringBuilder.Append("\n");
					metricOutputList.Add( stringBuilder.ToString());
					stringBuilder.Clear();
					prevPerfModel = currPerfModel;
				}
			}
			else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_SYSTEM_STATS, StringComparison.CurrentCultureIgnoreCase)) //check if type of metrics is system
			{
				cmonLogger.monitorDebugLog(className, "printResult", "Printing Result for Stats type = " + statsType + " Where current model is " + currSysModel?.ToString());
				// First system sample. The user CPU, system CPU and sync lag differences, and the
				// two child CPU differences, print as 0.
				if (prevSysModel == null)
				{
					stringBuilder.Append(CmonUtils.fmtDouble(currSysModel.getUsedMemory()) + " " + CmonUtils.fmtDouble(currSysModel.getMemoryFragMentationRatio()) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(currSysModel.getUsedMemoryRss()) + " " + CmonUtils.fmtDouble(currSysModel.getUsedMemoryPeak()) + " " + CmonUtils.fmtDouble(currSysModel.getUsedMemoryLua()) + " " + CmonUtils.fmtDouble(currSysModel.getUpTimeInSeconds()) + " " + CmonUtils.fmtDouble(currSysModel.getUpTimeInDays()) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE));
                    prevSysModel = currSysModel;
				}
				else
				{
                    cmonLogger.monitorDebugLog(className,"printResult","previous Model is [ "+ prevSysModel?.ToString() + " ]");
					// CPU times and sync lag are differences between samples with no interval
					// scaling. Memory sizes and uptimes are the current values.
					stringBuilder.Append(CmonUtils.fmtDouble(currSysModel.getUsedMemory()) + " " + CmonUtils.fmtDouble(currSysModel.getMemoryFragMentationRatio()) + " " + CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currSysModel.getUserCpuTime(), prevSysModel.getUserCpuTime())) + " " + CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currSysModel.getSystemCpuTime(), prevSysModel.getSystemCpuTime())) + " " + CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currSysModel.getIoSyncLagTime(), prevSysModel.getIoSyncLagTime())) + " " + CmonUtils.fmtDouble(currSysModel.getUsedMemoryRss())+" "+CmonUtils.fmtDouble(currSysModel.getUsedMemoryPeak())+" "+CmonUtils.fmtDouble(currSysModel.getUsedMemoryLua())+" "+CmonUtils.fmtDouble(currSysModel.getUpTimeInSeconds())+" "+CmonUtils.fmtDouble(currSysModel.getUpTimeInDays())+" "+CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue( currSysModel.getUsedSysUserChildren(), prevSysModel.getUsedSysUserChildren())) + " " + CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue( currSysModel.getUsedCpuUserChildren(), prevSysModel.getUsedCpuUserChildren())));
					prevSysModel = currSysModel;
				}
				stringBuilder.Append("\n");
				metricOutputList.Add(stringBuilder.ToString());
				stringBuilder.Clear();
			}

			//check if type of metrics is slave
			if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_SLAVE_STATS, StringComparison.CurrentCultureIgnoreCase))
			{
				// This second if chain is separate from the performance/system chain above. A
				// stats type that matches none of the constants produces an empty list.
				cmonLogger.monitorDebugLog(className, "printResult", "Printing Result for Stats type = " + statsType + " Where current model is " + slaveModelObj.toString());
				stringBuilder.Append(CmonUtils.fmtDouble(slaveModelObj.getNumberOfChangesSinceLastDump()) + " " + CmonUtils.fmtDouble(slaveModelObj.getTimePassedLastMastrInteraction()) + " " + CmonUtils.fmtDouble(slaveModelObj.getTimePssedLastLinkDown())+"\n");
				metricOutputList.Add(stringBuilder.ToString());
				stringBuilder.Clear();
			}else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_ACTIVITY_STATS, StringComparison.CurrentCultureIgnoreCase))
			{
				//check if type of metrics is activity
				cmonLogger.monitorDebugLog(className, "printResult", "Printing Result for Stats type = " + statsType + " Where current model is " + currSysModel?.ToString());
				// First activity sample. The evicted and expired key rates are 0; connection and
				// client values are current.
				if (prevActivityMetricsModel == null)
				{
					stringBuilder.Append(CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(currActivityMetricsModel.getConnectedClient()) + " " + CmonUtils.fmtDouble(DEFAULT_VALUE) + " " + CmonUtils.fmtDouble(currActivityMetricsModel.getConnectedSlave())+" "+CmonUtils.fmtDouble(currActivityMetricsModel.getBlockClient())+" "+CmonUtils.fmtDouble(currActivityMetricsModel.getClientLongestOutputList())+" "+CmonUtils.fmtDouble( currActivityMetricsModel.getClientBiggestInputBuf()));
                    if (isVersion) //checking if the version is new or old.
                    {
                        // On the first sample the expired and evicted percentages are 0. They are
                        // followed by the server role and the blocked-slave percentage, which need
                        // no earlier sample.
                        stringBuilder.Append(" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(currActivityMetricsModel.getServerRole())+" "+CmonUtils.fmtDouble(getBlockedSlavesPct(currActivityMetricsModel)));
                    }
					stringBuilder.Append("\n");
					metricOutputList.Add(stringBuilder.ToString());
					stringBuilder.Clear();
					prevActivityMetricsModel = currActivityMetricsModel;

				}
				else
				{
                    cmonLogger.monitorDebugLog(className, "printResult", "previous Model is [ " + prevActivityMetricsModel?.ToString() + " ]");
					// Evicted and expired keys become per-interval rates. An evicted difference of
					// 30 with interval 10000 prints 30*1000/10000 = 3.
					stringBuilder.Append(CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getEvictedKeys(), prevActivityMetricsModel.getEvictedKeys()) * 1000 / interval) + " " + CmonUtils.fmtDouble(currActivityMetricsModel.getConnectedClient())+" "+CmonUtils.fmtDouble(CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getExpiredkeys(), prevActivityMetricsModel.getExpiredkeys()) * 1000 / interval)+" "+CmonUtils.fmtDouble( currActivityMetricsModel.getConnectedSlave()) +" "+CmonUtils.fmtDouble(currActivityMetricsModel.getBlockClient())+" "+CmonUtils.fmtDouble(currActivityMetricsModel.getClientLongestOutputList())+" "+CmonUtils.fmtDouble( currActivityMetricsModel.getClientBiggestInputBuf()));
                    if (isVersion)
                    {
                        stringBuilder.Append(" "+CmonUtils.fmtDouble(getExpiredKeyPct(currActivityMetricsModel, prevActivityMetricsModel))+" "+CmonUtils.fmtDouble(getEvictedKeyPct(currActivityMetricsModel, prevActivityMetricsModel))+" "+CmonUtils.fmtDouble( currActivityMetricsModel.getServerRole())+" "+CmonUtils.fmtDouble(getBlockedSlavesPct(currActivityMetricsModel)));
                    }
					stringBuilder.Append("\n");
					metricOutputList.Add(stringBuilder.ToString());
					stringBuilder.Clear();
					prevActivityMetricsModel = currActivityMetricsModel;
				}
				
			}else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_CACHE_STATS, StringComparison.CurrentCultureIgnoreCase))
			{
                cmonLogger.monitorDebugLog(className, "printResult", "Printing Result for Stats type = " + statsType + " Where current model is " + curCacheMetricsModel?.ToString());
				if (prevCacheMetricsModel == null)
				{
					// First cache sample. Miss rate, hit rate, hit percentage and keys pending
					// expiration are 0; the key total and rejected connections are current.
					stringBuilder.Append(CmonUtils.fmtDouble( DEFAULT_VALUE)+" "+CmonUtils.fmtDouble( DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(curCacheMetricsModel.getTotalKeySpaces())+" "+CmonUtils.fmtDouble( DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(curCacheMetricsModel.getRejectedConnection())+" "+CmonUtils.fmtDouble(DEFAULT_VALUE));
                    if (isVersion)
                    {
                        // The miss and rejected-connection percentages need two samples, so they
                        // are 0 here.
                        stringBuilder.Append(" "+CmonUtils.fmtDouble(DEFAULT_VALUE)+" "+CmonUtils.fmtDouble(DEFAULT_VALUE));

                        //checking if rdb_last_bgsave_time_sec is negative or not and the setting it's value in the metrics to be sent.
						if (curCacheMetricsModel.getRdbLastBgSaveTimeSec() < 0)
						{
                            stringBuilder.Append(" ").Append("NaN");
						}else{
							// Written through StringBuilder.Append(double) rather than
							// CmonUtils.fmtDouble, so its text follows the default double
							// formatting of the current culture.
							stringBuilder.Append(" ").Append(curCacheMetricsModel.getRdbLastBgSaveTimeSec());
                        }
						
                    }
					stringBuilder.Append("\n");
					metricOutputList.Add(stringBuilder.ToString());
					stringBuilder.Clear();
					prevCacheMetricsModel = curCacheMetricsModel;
				}
				else
				{
					// Later cache samples: miss and hit rates scaled by 1000/interval, then key
					// total, hit percentage, rejected connections and keys pending expiration.
					stringBuilder.Append(CmonUtils.fmtDouble( CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeyspaceMiss(), prevCacheMetricsModel.getKeyspaceMiss())*1000/interval)+" "+CmonUtils.fmtDouble( CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeySpaceHits(), prevCacheMetricsModel.getKeySpaceHits())*1000/interval)+" "+CmonUtils.fmtDouble(curCacheMetricsModel.getTotalKeySpaces())+" "+CmonUtils.fmtDouble(getCacheHitRateStats(curCacheMetricsModel, prevCacheMetricsModel))+" "+CmonUtils.fmtDouble(curCacheMetricsModel.getRejectedConnection())+" "+CmonUtils.fmtDouble(curCacheMetricsModel.getKeyPendingExpiration()));
                    if (isVersion)
                    {
                        // Extra columns: the miss percentage and the rejected-connection
                        // percentage for this interval.
                        stringBuilder.Append(" "+CmonUtils.fmtDouble(getCacheMissRateStats(curCacheMetricsModel, prevCacheMetricsModel))+" "+CmonUtils.fmtDouble(getRejConnectionStats(curCacheMetricsModel, prevCacheMetricsModel)));
                        if (curCacheMetricsModel.getRdbLastBgSaveTimeSec() < 0)
                        {
                            stringBuilder.Append(" ").Append("NaN");
						}else
						{
							stringBuilder.Append(" ").Append(curCacheMetricsModel.getRdbLastBgSaveTimeSec());
						}
                    }
					stringBuilder.Append("\n");
					metricOutputList.Add(stringBuilder.ToString());
					stringBuilder.Clear();
					prevCacheMetricsModel = curCacheMetricsModel;
				}
				
				
			}else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_DB_STATS,StringComparison.CurrentCultureIgnoreCase))
			{
				// Names seen in this DB sample. Only the keys matter, since the values are empty
				// strings. They are passed with vecSeqIDMap to getDeleteVectorsFromSample.
				Dictionary<String,String> dbVecSeqMap = new Dictionary<string, string>();
                if (resultMap.Count() > 0)
				{
					String strDbToDelete;
					foreach (KeyValuePair<String,RedisDataBaseModel> dbStatsItem in resultMap)
					{
						RedisDataBaseModel currRedisDataBaseModel = dbStatsItem.Value;
						String databaseName = dbStatsItem.Key;
						// A prefix is added unless it is null, empty or the literal NOPREFIX. With
						// prefix 'host', separator '>' and database 'db0', the vector name becomes
						// 'host>db0'.
						if (vecPrefix != null && !vecPrefix.Equals("") && !vecPrefix.Equals("NOPREFIX"))
						{
							databaseName = vecPrefix + strVectorSeparator + databaseName;
						}
						String dbVecName;
						if (dbVecSeqMap.TryGetValue(databaseName,out dbVecName) == false) 
						{
							dbVecSeqMap.Add(databaseName,"");
						}
						
						int vecSeqNumber;
						// A name not yet in vecSeqIDMap gets the next id and a line that carries
						// the name, 'id:name|data'. A known name gets only 'id|data'.
						if (vecSeqIDMap.TryGetValue(databaseName, out vecSeqNumber) == false)
						{
							// The current counter value goes into the shared map and the counter
							// is then incremented, so the first two new names of this instance get
							// ids 0 and 1.
							vecSeqNumber = vecSeqId;
							vecSeqIDMap.Add(databaseName, vecSeqId);
							vecSeqId++;
							if (debugLevel >= CmonLogger.DEV_LEVEL)
							{
								cmonLogger.monitorDebugLog(className,"printResult","result, Index = "+ vecSeqNumber.ToString()+" ,vector Name = "+ databaseName+" ,data = " + currRedisDataBaseModel?.ToString());
							}
							stringBuilder.Append(vecSeqNumber).Append(":").Append(databaseName).Append("|").Append(currRedisDataBaseModel.printResult(isVersion));
							metricOutputList.Add(stringBuilder.ToString());
							stringBuilder.Clear();
							
						}else{
							if (debugLevel >= CmonLogger.DEV_LEVEL)
							{
								cmonLogger.monitorDebugLog(className, "printResult", "result, Index = " + vecSeqNumber.ToString() + " ,data = " + currRedisDataBaseModel?.ToString());
							}
							stringBuilder.Append(vecSeqNumber).Append("|").Append(currRedisDataBaseModel.printResult(isVersion));
							metricOutputList.Add(stringBuilder.ToString());
							stringBuilder.Clear();
						}
					}
					// Receives the full id map and this sample's names. A non-empty result is
					// added as one more output entry.
					strDbToDelete = CmonUtils.getDeleteVectorsFromSample(vecSeqIDMap,dbVecSeqMap);
					if (!strDbToDelete.Equals(""))
					{
						cmonLogger.monitorDebugLog(className,"printResult","Sending delete vector message for "+ strDbToDelete);
						stringBuilder.Append(strDbToDelete);
						metricOutputList.Add(stringBuilder.ToString());
						stringBuilder.Clear();
					}
				}else
				{
					// No database entries were captured, so nothing is emitted, not even a delete
					// entry.
					cmonLogger.monitorDebugLog(className,"printResult","Monitor is not able to capture metrics from info command");
				}
						
			}else if (redisProperty.getStatsType().Equals(RedisDBMonitor.REDIS_REPLICATION_STATS,StringComparison.CurrentCultureIgnoreCase))
			{
				// First replication print. Every slave line carries 0 0, because delay and backlog
				// need the previous offsets. No delete entry is computed on this path.
				if (prevRedisReplicationModelMap == null)
				{
					if (currReplicationModelMap.Count() > 0) {
						foreach (KeyValuePair<String, RedisReplicationModel> currReplicationModelItem in currReplicationModelMap)
						{
							String databaseName = currReplicationModelItem.Key;
							RedisReplicationModel currReplicationModel = currReplicationModelItem.Value;
							if (vecPrefix != null && !vecPrefix.Equals("") && !vecPrefix.Equals("NOPREFIX"))
							{
								databaseName = vecPrefix + strVectorSeparator + databaseName;
							}
							int vecSeqNumber;
							if (vecSeqIDMap.TryGetValue(databaseName, out vecSeqNumber) == false)
							{
								vecSeqNumber = vecSeqId;
								vecSeqIDMap.Add(databaseName, vecSeqId);
								vecSeqId++;
								if (debugLevel >= CmonLogger.DEV_LEVEL)
								{
									cmonLogger.monitorDebugLog(className, "printResult", "result, Index = " + vecSeqNumber.ToString() + " ,vector Name = " + databaseName);
								}
                                // DEFAULT_VALUE is appended as an int, so the data part reads '0
                                // 0'.
                                stringBuilder.Append(vecSeqNumber).Append(":").Append(databaseName).Append("|").Append(DEFAULT_VALUE).Append(" ").Append(DEFAULT_VALUE+"\n");
								metricOutputList.Add(stringBuilder.ToString());
								stringBuilder.Clear();

							}
							else {
								if (debugLevel >= CmonLogger.DEV_LEVEL)
								{
									cmonLogger.monitorDebugLog(className, "printResult", "result, Index = " + vecSeqNumber.ToString());
								}
								stringBuilder.Append(vecSeqNumber).Append("|").Append(DEFAULT_VALUE).Append(" ").Append(DEFAULT_VALUE+"\n");
                                metricOutputList.Add(stringBuilder.ToString());
                                stringBuilder.Clear();
                            }
						}
					}
					// Set even when the map is empty, so the next replication print takes the
					// comparison branch.
					prevRedisReplicationModelMap = currReplicationModelMap;
					
				} else {
					// Slave names seen in this sample, used below to find vectors to delete.
					Dictionary<String,String> replicationVecSeqMap = new Dictionary<string, string>();
					
					if (currReplicationModelMap.Count() > 0) {
						foreach (KeyValuePair<String, RedisReplicationModel> currRedisReplicationModelItem in currReplicationModelMap)
						{
							double syncDelayed = 0;
							double replBacklogPct = 0;
							String slaveDBName = currRedisReplicationModelItem.Key;
							RedisReplicationModel currRedisReplicationModel = currRedisReplicationModelItem.Value;
							RedisReplicationModel prevRedisReplicationModel;
							// A slave with no entry in the previous map leaves
							// prevRedisReplicationModel null, and its delay and backlog stay 0.
							prevRedisReplicationModelMap.TryGetValue(currRedisReplicationModelItem.Key, out prevRedisReplicationModel);
							if (prevRedisReplicationModel != null)
							{
								syncDelayed = getSyncDelayed(currRedisReplicationModel,prevRedisReplicationModel,slaveDBName);
								replBacklogPct = getReplicationBacklogPct(currRedisReplicationModel,prevRedisReplicationModel,slaveDBName);
								if (debugLevel >= CmonLogger.DEV_LEVEL)
								{
									cmonLogger.monitorDebugLog(className, "printResult", "Sync Delayed = " + syncDelayed.ToString() + " ,Reply BackLog = " + replBacklogPct.ToString());
								}
							}
							// The prefix is added after the lookup in the previous map, because
							// that map is keyed by the bare slave name.
							if (vecPrefix != null && !vecPrefix.Equals("") && !vecPrefix.Equals("NOPREFIX"))
							{
								slaveDBName = vecPrefix + strVectorSeparator + slaveDBName;
							}
							String backLogvectorName;
							if (replicationVecSeqMap.TryGetValue(slaveDBName, out backLogvectorName) == false)
							{
								replicationVecSeqMap.Add(slaveDBName, "");
							}

							int vecSeqNumber;
							// Same id assignment as for databases, applied to the prefixed slave
							// name.
							if (vecSeqIDMap.TryGetValue(slaveDBName, out vecSeqNumber) == false)
							{
								vecSeqNumber = vecSeqId;
								vecSeqIDMap.Add(slaveDBName, vecSeqId);
								vecSeqId++;
								if (debugLevel >= CmonLogger.DEV_LEVEL)
								{
									cmonLogger.monitorDebugLog(className, "printResult", "result, Index = " + vecSeqNumber.ToString() + " ,vector Name = " + slaveDBName);
								}
								// syncDelayed is appended as a raw double (0 or 1); the backlog
								// goes through fmtDouble.
								stringBuilder.Append( vecSeqNumber).Append(":").Append(slaveDBName).Append("|").Append(syncDelayed).Append(" ").Append(CmonUtils.fmtDouble(replBacklogPct)+"\n");
								metricOutputList.Add(stringBuilder.ToString());
								stringBuilder.Clear();

							}
							else {
								if (debugLevel >= CmonLogger.DEV_LEVEL)
								{
									cmonLogger.monitorDebugLog(className, "printResult", "result, Index = " + vecSeqNumber.ToString());
								}
								stringBuilder.Append(vecSeqNumber).Append("|").Append(syncDelayed).Append(" ").Append(CmonUtils.fmtDouble(replBacklogPct)+"\n");
								metricOutputList.Add(stringBuilder.ToString());
								stringBuilder.Clear();
							}

						}
						// Same delete check as for databases, but it runs only when at least one
						// slave was captured.
						String strDbToDelete = CmonUtils.getDeleteVectorsFromSample(vecSeqIDMap, replicationVecSeqMap);
						if (!strDbToDelete.Equals(""))
						{
							cmonLogger.monitorDebugLog(className, "printResult", "Sending delete vector message for " + strDbToDelete);
							stringBuilder.Append(strDbToDelete);
							metricOutputList.Add(stringBuilder.ToString());
							stringBuilder.Clear();
						}
					}
					
					// The current map becomes the previous one. The next capture builds a new
					// dictionary, so this reference is left undisturbed.
					prevRedisReplicationModelMap = currReplicationModelMap;
				}
			}
// An empty list comes back when the stats type matched no branch, or when a DB or replication
// sample had no entries.
return metricOutputList;
		}

		//function to get the replication Backlog Percentage
		private double getReplicationBacklogPct(RedisReplicationModel currReplicationModel, RedisReplicationModel prevReplicationModel, String vectorName)
		{
			// Uses the current master offset and both the current and previous offsets of one
			// slave. Returns 0 when the slave has caught up with the master, or when the previous
			// slave offset equals the master offset. The second check also keeps the division away
			// from zero.
			cmonLogger.monitorDebugLog(className,"getReplicationBacklogPct","Method called. Vector Name = "+ vectorName+". Current Model = "+ currReplicationModel?.ToString()+", Prev Model = "+ prevReplicationModel?.ToString());
			Double replBacklogPct = 0;
			try
			{
				long currSlaveOffset = currReplicationModel.getSlaveOffset();
				long masterReplicationOffset = currReplicationModel.getMasterReplOffset();
				long preSlaveOffset = prevReplicationModel.getSlaveOffset();
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getReplicationBacklogPct", "Current slave replicationOffset = " + currSlaveOffset.ToString() + " ,Current Master replicationOffset = " + masterReplicationOffset.ToString() + " ,Previous slave replicationOffset = " + preSlaveOffset.ToString());
				}
				if (masterReplicationOffset - currSlaveOffset == 0)
				{
					replBacklogPct = 0;
				}else if(masterReplicationOffset - preSlaveOffset == 0)
				{
					replBacklogPct = 0;
				}else {
					// With master 1000, current slave 900 and previous slave 800:
					// (1000-900)/(1000-800)*100 = 50. The subtraction is done in long, then cast
					// to double for the division.
					replBacklogPct = ((masterReplicationOffset - currSlaveOffset) / (double)(masterReplicationOffset - preSlaveOffset)) * 100;
				}
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getReplicationBacklogPct", "repiction Backlog percentage = " + replBacklogPct.ToString());
				}
				return replBacklogPct;
			}catch(Exception exp)
			{
				cmonLogger.monitorStackTraceLog(className,"getReplicationBacklogPct","Exception in calculating Blocked slave percentage = ",exp);
				return replBacklogPct;
			}
		}

		//funciton to get the sync-Delayed metrics
		private double getSyncDelayed(RedisReplicationModel currReplicationModel, RedisReplicationModel prevReplicationModel, String vectorName)
		{
            // Returns 1 when the slave's current offset is still below the master offset seen in
            // the previous sample, and 0 otherwise. For example, a previous master offset of 1000
            // and a current slave offset of 950 gives 1.
            cmonLogger.monitorDebugLog(className, "getSyncDelayed", "Method called. Vector Name = " +vectorName+". Current Model = "+ currReplicationModel?.ToString()+", Prev Model = "+ prevReplicationModel?.ToString());
            try
            {
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, "getSyncDelayed", "current slave offset = " + currReplicationModel.getSlaveOffset().ToString() + ", previos master offset = " + prevReplicationModel.getMasterReplOffset().ToString());
                }
                if (currReplicationModel.getSlaveOffset() < prevReplicationModel.getMasterReplOffset())
                {
                    return 1;
                }
                return 0;
            }catch(Exception exp)
            {
                cmonLogger.monitorStackTraceLog(className, "getBlockedSlave", "Exception in calculating SyncDelayed = ", exp);
                return 0;
            }
		}

		//function to get the blocked slave Percentage
		private double getBlockedSlavesPct(RedisActivityMetricsModel currActivityMetricsModel)
		{
			// Only a server whose role reads back as 1 gets a value; any other role gives 0. The
			// percentage is the share of configured slaves not currently connected. A configured
			// count of 0 returns 0 before any division.
			cmonLogger.monitorDebugLog(className, "getBlockedSlave", "Method called.");
			Double blockedSlavePct = 0;
			try
            {
                if (currActivityMetricsModel.getServerRole() == 1)
                {
                    if (totalSlaves == 0)
                    {
                        return blockedSlavePct;
                    }
                    // With 4 configured slaves and 3 connected: (4-3)/4*100 = 25.
                    blockedSlavePct = ((totalSlaves - currActivityMetricsModel.getConnectedSlave()) / (Double)totalSlaves) * 100;
                }else
				{
					blockedSlavePct = 0;
				}
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className,"getBlockedSlave","Block slave percentage = "+ blockedSlavePct.ToString());
				}
				return blockedSlavePct;
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className, "getBlockedSlave","Error in calculationg the Blocked slave percentage ");
				cmonLogger.monitorStackTraceLog(className,"getBlockedSlave","Exception in calculating Blocked slave percentage = ",exp);
				return blockedSlavePct;
			}
		}
		
		//function to calculated the percentage of Evicted Key
		private double getEvictedKeyPct(RedisActivityMetricsModel currActivityMetricsModel, RedisActivityMetricsModel prevActivityMetricsModel)
		{
			// Evicted keys as a percentage of the change in total keys plus evicted keys plus
			// expired keys over the interval. Each change is taken with
			// CmonUtils.getPositiveDifferenceValue. Returns 0 when the eviction difference is 0.
			cmonLogger.monitorDebugLog(className,"getEvictedKey","Method called. Total number of keys = "+ currActivityMetricsModel.getTotalKeySpaces().ToString());
			Double evictKeyPct = 0;
			try
			{
				double expiredKeyToBeSubtracted = CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getExpiredkeys(), prevActivityMetricsModel.getExpiredkeys());
				double evictKey = CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getEvictedKeys(), prevActivityMetricsModel.getEvictedKeys());
				double totakKeySpaces = CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getTotalKeySpaces(), prevActivityMetricsModel.getTotalKeySpaces());
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getEvictedKey", "Current Sampe Evicted Key = " + currActivityMetricsModel.getEvictedKeys().ToString() + "Previous Sampe Evicted Keys = " + prevActivityMetricsModel.getEvictedKeys().ToString());
				}
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getEvictedKey", "Current Sampe Expired Key = " + currActivityMetricsModel.getExpiredkeys().ToString() + "Previous Sampe Expired Keys = " + prevActivityMetricsModel.getExpiredkeys().ToString());
				}
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getEvictedKey", "Current Sampe Total Key = " + currActivityMetricsModel.getTotalKeySpaces().ToString() + "Previous Sampe Total Keys = " + prevActivityMetricsModel.getTotalKeySpaces().ToString());
				}
				if (evictKey == 0)
				{
					return 0;
				}else
				{
					// With differences of 10 evicted, 20 expired and 70 total keys:
					// 10/(70+10+20)*100 = 10.
					double expiredKeySpaces = totakKeySpaces + evictKey + expiredKeyToBeSubtracted;
					evictKeyPct = (evictKey / (expiredKeySpaces))*100;
					if (debugLevel >= CmonLogger.DEEP_DEBUG)
					{
						cmonLogger.monitorDebugLog(className, "getEvictedKey", "Expired Key Percentage = " + evictKeyPct.ToString());
					}
					return evictKeyPct;
				}	
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className,"getEvictedKey","Error in calculationg the expired key percentage ");
				cmonLogger.monitorStackTraceLog(className,"getEvictedKey","Exception in calculating expired key percentage = ",exp);
				return evictKeyPct;
			}
		}
		
		//function to calculated percentage of expired key
		private double getExpiredKeyPct (RedisActivityMetricsModel currActivityMetricsModel,RedisActivityMetricsModel prevActivityMetricsModel)
		{
			// Keys expired over the interval, as a percentage of the previous sample's total key
			// count. Returns 0 when the expiration difference is 0.
			cmonLogger.monitorDebugLog(className, "getExpiredKey", "Method called. Total number of keys = " + currActivityMetricsModel.getTotalKeySpaces().ToString());
			Double expiredKeyPct = 0;
			try
			{
				double expiredKey = CmonUtils.getPositiveDifferenceValue(currActivityMetricsModel.getExpiredkeys(), prevActivityMetricsModel.getExpiredkeys());
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getEvictedKey", "Current Sampe Expired Key = " + currActivityMetricsModel.getExpiredkeys().ToString() + "Previous Sampe Expired Keys = " + prevActivityMetricsModel.getExpiredkeys().ToString());
				}
				if (expiredKey == 0)
				{
					return 0;
				}
				else
				{
					// With 50 keys expired and 1000 keys in the previous sample: 50/1000*100 = 5.
					// This is double division, so a previous total of 0 gives infinity rather than
					// an exception.
					expiredKeyPct = (expiredKey / (prevActivityMetricsModel.getTotalKeySpaces()))*100;
					if (debugLevel >= CmonLogger.DEEP_DEBUG)
					{
						cmonLogger.monitorDebugLog(className, "getExpiredKey","Expired Key Percentage = "+ expiredKeyPct.ToString());
					}
					return expiredKeyPct;
				}
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className, "getExpiredKey","Error in calculationg the expired key percentage ");
				cmonLogger.monitorStackTraceLog(className, "getExpiredKey","Exception in calculating expired key percentage = ",exp);
				return expiredKeyPct;
			}
		}

		//function to get the slow log percentage
		private double getSlowLogPct(double slowlogQuery,double currTotalCmdProcessed,double prevTotalCmdProcessed)
		{
			// Slow queries as a percentage of the commands processed since the previous sample.
			// Returns 0 when there were no slow queries.
			cmonLogger.monitorDebugLog(className,"getSlowLogPct","Method called. slowlogQuery = "+ slowlogQuery.ToString()+" ,currentCommandProcessed"+currTotalCmdProcessed.ToString()+"previous total command processed = "+prevTotalCmdProcessed.ToString());
			Double slowLogPct = 0;
			try
			{
				if (slowlogQuery == 0)
				{
					return 0;
				}
				// With 5 slow queries and a command difference of 1000: 5/1000*100 = 0.5.
				slowLogPct = (slowlogQuery/CmonUtils.getPositiveDifferenceValue(currTotalCmdProcessed,prevTotalCmdProcessed))*100;
				return slowLogPct;
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className,"getSlowLogPct","Eroor in calculationg the slowlog pct");
				cmonLogger.monitorStackTraceLog(className,"getSlowLogPct","Exception in calculating slowlog pct = ",exp);
				return slowLogPct;
			}
			
		}
		
		//function to get the chache Hit rate statistics
		private double getCacheHitRateStats(RedisCacheMetricsModel curCacheMetricsModel,RedisCacheMetricsModel preCacheMetricsModel)
		{
			// Hits as a percentage of hits plus misses over the interval, each taken as a
			// difference between the two cache samples.
			cmonLogger.monitorDebugLog(className,"getCacheHitRateStats","method called to calculate cache hit rate.");
			double hitRate = 0;
			try
			{
				double hitDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeySpaceHits(), preCacheMetricsModel.getKeySpaceHits());
				double missDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeyspaceMiss(), preCacheMetricsModel.getKeyspaceMiss());
				// With neither hits nor misses, 0/0 gives NaN, and that case is reported as 0.
				// With 90 hits and 10 misses, the rate is 90.
				if (double.IsNaN(hitDiff / (hitDiff + missDiff)))
				{
					hitRate = 0;
				}else
				{
					hitRate = (hitDiff / (hitDiff + missDiff)) * 100;
				}
				return hitRate;
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className,"getCacheHitRateStats","Eroor in calculationg the cacheHit rate");
				cmonLogger.monitorStackTraceLog(className,"getCacheHitRateStats","Exception in calculating cache hit rate = ",exp);
				return hitRate;
			}
			
		}
		
		//function to calculate the miss rate statistics
		private double getCacheMissRateStats(RedisCacheMetricsModel curCacheMetricsModel, RedisCacheMetricsModel preCacheMetricsModel)
		{
			// Misses as a percentage of hits plus misses over the interval, or 0 when there were
			// no misses. 10 misses and 90 hits give 10.
			cmonLogger.monitorDebugLog(className, "getCacheMissRateStats", "method called to calculate cache Miss rate.");
			double missRate = 0;
			try
			{
				double hitDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeySpaceHits(), preCacheMetricsModel.getKeySpaceHits());
				double missDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getKeyspaceMiss(), preCacheMetricsModel.getKeyspaceMiss());
				if (missDiff == 0)
				{
					return 0;
				}
				missRate = (missDiff / (missDiff + hitDiff)) * 100;
				return missRate;
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className, "getCacheMissRateStats","Error in calculationg the cacheMiss rate");
				cmonLogger.monitorStackTraceLog(className, "getCacheMissRateStats","Exception in calculating cache Miss rate = ",exp);
				return missRate;
			}
		}
		
		//function to get the rejConnection Statistics
		private double getRejConnectionStats(RedisCacheMetricsModel curCacheMetricsModel, RedisCacheMetricsModel preCacheMetricsModel)
		{
			// Rejected connections as a percentage of rejected plus received connections over the
			// interval, read from the two cache models. Returns 0 when nothing was rejected.
			double rejConnectionPct = 0;
			try
			{
				double rejDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getRejectedConnection(), preCacheMetricsModel.getRejectedConnection());
				double rcvdDiff = CmonUtils.getPositiveDifferenceValue(curCacheMetricsModel.getConnectionRcvd(), preCacheMetricsModel.getConnectionRcvd());
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className, "getRejConnectionStats", "Total Rejections = " + rejDiff.ToString() + ", Total Recv Connections = " + rcvdDiff.ToString());
				}
				if (rejDiff == 0)
				{
					rejConnectionPct = 0;
				}else{
					// With 5 rejections and 95 received: 5/(5+95)*100 = 5.
					rejConnectionPct = (rejDiff / (rejDiff + rcvdDiff)) * 100;
				}
				if (debugLevel >= CmonLogger.DEEP_DEBUG)
				{
					cmonLogger.monitorDebugLog(className,"getRejConnectionStats","Total Rejections %= "+ rejConnectionPct.ToString());
				}
				return rejConnectionPct;
			}catch(Exception exp)
			{
				cmonLogger.monitorErrorLog(className, "getRejConnectionStats","Error in calculationg the rejected connection precentage");
				cmonLogger.monitorStackTraceLog(className,"getRejConnectionStats","Exception in calculating rejected connection percentage = ",exp);
				return rejConnectionPct;
			}
			
		}
	}
}
