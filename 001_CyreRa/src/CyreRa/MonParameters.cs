/*
 * Holds the settings for one monitor request and builds the monitor's command line from a request
 * string. parseMonParams splits text of the form "type:name=value;name=value", sends each pair
 * through setAllDataValue to a typed setter, and collects each pair it accepts as a "name=value"
 * string that getEnvVar returns. After the pairs are applied, genMonCmdWithArgs combines program
 * path, arguments, access mode, frequency, partition and test run into the final command. Some
 * setters change state shared beyond the instance: the temp directory in CydeVo and the debug flag
 * in CmonConfig. Equality and hashing depend only on the monitor id and the running flag.
 */
using System;
using System.Collections;
using System.Text;
using CyreRa.common;

namespace CyreRa
{

	public class MonParameters
	{
	  /// <summary>
	  /// Source tag passed to every CmonLogger call in this class.
	  /// </summary>
	  private static string className = "MonParameters";
	  public CmonUtils cmonUtils;
	  public CmonConfig cmonConfig;
	  /// <summary>
	  /// Raw request text as last given to parseMonParams, returned unchanged by getMonParameters.
	  /// </summary>
	  private string strMonParams ="";
	  private int option;
	  private int access;
	  /// <summary>
	  /// Stays -1 until a MON_FREQUENCY field arrives; genMonCmdWithArgs uses it both as the
	  /// "/interval:" value and as the second token of non-init commands.
	  /// </summary>
	  private int frequency = -1;
	  /// <summary>
	  /// Default that a QUALATRA_EPOCH_DIFF field replaces through long.Parse; this class only
	  /// stores and returns it.
	  /// </summary>
	  private long qualatra_epoch_diff = 1388534400;
	  /// <summary>
	  /// Holds the received MON_TIMEOUT multiplied by 1000, so a field value of 30 is stored as
	  /// 30000; -1 means none was received.
	  /// </summary>
	  private int mon_timeout = -1;
	  /// <summary>
	  /// Also stored as the received value times 1000, set from MON_CHECK_START_DELAY.
	  /// </summary>
	  private int mon_check_start_delay;
	  private int mon_check_count = -1;
	  private byte monStartEvent;
	  public bool bolRunAsThread;
	  private int counter = 1;
	  private int numSamples = 1;
	  private string strTestRun = "NA";
	  public string strPgmPath = "";
	  private string type = "";
	  private string remIP = "";
	  private string remUserName = "";
	  private string remPassword = "";
	  internal string cmdArgs = "";
	  private string strGartaRixServerName = "";
	  private string strServerName = "";
	  private string NSVer = "0.0.0.0";
	  private int batchJobSuccessCrit;
	  private string batchJobLogFile = "";
	  private string batchJobSearchPattern = "";
	  private string batchJobCheckCmd = "";
	  /// <summary>
	  /// Parsed from the "HashCode" field and returned by getHashCode; -1 when absent or not an
	  /// integer. It has no link to the GetHashCode override.
	  /// </summary>
	  private int hashCode = -1;
	  /// <summary>
	  /// Only positive parsed values are stored here; 0 after a parse failure, otherwise the
	  /// previous value stays.
	  /// </summary>
	  private long partitionIDx;
	  private string originCmon = "";
	  private int hbInterval = -1;
	  private int hbseqNo = -1;
	  private int seqNum;
	  private string strVectorName = "";
	  private string strMonName = "";
	  /// <summary>
	  /// Default separator, replaced when a MON_VECTOR_SEPARATOR field arrives.
	  /// </summary>
	  private string strMonVectorSeperator =">";
	  private string strMonCmdWithArgs = "";
	  internal bool running = false;
	  internal string osname="";
	  public readonly string ThreadType_STAND_ALONE = "Stand Alone Monitor";
	  private string NDCollectorIP = "";
	  private int NDCollectorPort = -1;
      private string NDBCIAgentHost = "";
      private int NDBCIAgentPort = -1;
	  private string NDController = "";
	  private string NDTestRun = "";
	  private string NDAppName = "";
	  private string NDTierName = "";
	  public string ThreadProgram = "";
	  private int hbMissCount = -1;
	  private int debugLevel = 1;
	  private long startMonTime;
	  internal long endMonTime;
	  private long monHbReadInterval = 300000;//in milli sec -> 5min
	  public Server server = null;
	  private System.Net.Sockets.TcpClient clientSocket = null;
	  /// <summary>
	  /// Recreated on each qualifying parseMonParams call and filled by setAllDataValue; stays null
	  /// until the first such call.
	  /// </summary>
	  internal ArrayList arrListEnvVar = null;
	  private bool fromServerThread = false;
	  /// <summary>
	  /// String copy of arrListEnvVar made at the end of parseMonParams; null before any qualifying
	  /// parse.
	  /// </summary>
	  private string[] strEnvVar = null;
	  private string monitorId = "NA";
	  private bool isMonDecrmt = false;
	  private string monConfig = null;
	  /// <summary>
	  /// Arguments most recently handed to passUniqueOptsToJava by genMonCmdWithArgs.
	  /// </summary>
	  private string cmdArgsPath = "";

	  //constructor setting default values
	  internal MonParameters(int seqNum, System.Net.Sockets.TcpClient clientSocket, Server server, CmonUtils cmonUtils, CmonConfig cmonConfig)
	  {
		// Server-side constructor: the option defaults to RUN_EVERY_TIME_OPTION, the instance
		// counts as running, and the start time is taken in milliseconds. setMonNotRunning later
		// clears the socket and server held here.
		this.seqNum = seqNum;
		setOption(Server.RUN_EVERY_TIME_OPTION);
		this.clientSocket = clientSocket;
		this.server = server;
		this.cmonUtils = cmonUtils;
		this.cmonConfig = cmonConfig;
		running = true;
		startMonTime = CmonUtils.getCurrentMilliSeconds();
		fromServerThread = true;
	  }

	  public MonParameters(int seqNum, CmonUtils cmonUtils, CmonConfig cmonConfig)
	  {
		// Stand-alone constructor: no socket or server, running stays false, option stays 0 and no
		// start time is recorded.
		this.seqNum = seqNum;
		this.cmonUtils = cmonUtils;
		this.cmonConfig = cmonConfig;
		fromServerThread = false;
	  }

	  public int getNumSamples()
	  {
		  return numSamples;
	  }

	  public void setNumSamples(int numSamples)
	  {
		  this.numSamples = numSamples;
	  }

	  public void setRunMonDecrmt(bool isMonDecrmt)
	  {
		  this.isMonDecrmt = isMonDecrmt;
	  }

	  public bool getRunMonDecrmt()
	  {
		  return isMonDecrmt;
	  }

	  public virtual string getMonitorId()
	  {
		return monitorId;
	  }

	  public virtual bool isFromServerThread()
	  {
		return fromServerThread;
	  }

	  public virtual void setMonitorId(string monitorId)
	  {
		this.monitorId = monitorId;
	  }

	  public virtual int getHBMissCount()
	  {
		return hbMissCount;
	  }

	  public virtual int getDebugLevel()
	  {
		return debugLevel;
	  }

	  public virtual string getTmpDirPath()
	  {
		return CydeVo.strTmpDirPath;
	  }

	  public virtual int getFrequency()
	  {
		return frequency;
	  }

	  public long getQualatra_epoch_diff()
	  {
		  return qualatra_epoch_diff;
	  }

	  public virtual int getOption()
	  {
		return option;
	  }

	  public virtual int getAccess()
	  {
		return access;
	  }

	  public virtual int getMon_timeout()
	  {
		return mon_timeout;
	  }

	  public virtual int getMon_check_start_delay()
	  {
		  return mon_check_start_delay;
	  }

	  public virtual int getMon_check_count()
	  {
		return mon_check_count;
	  }

	  public virtual int getCounter()
	  {
		return counter;
	  }

	  public virtual string getTestRun()
	  {
		return strTestRun;
	  }

	  public virtual string getPgmPath()
	  {
		return strPgmPath;
	  }

	  public virtual string getType()
	  {
		return type;
	  }

	  public virtual string getRemIP()
	  {
		return remIP;
	  }
	  public virtual string getRemUserName()
	  {
		return remUserName;
	  }

	  public virtual string getRemPassword()
	  {
		return remPassword;
	  }

	  public virtual string getCmdArgs()
	  {
		return cmdArgs;
	  }

	  public virtual string getMonCmdWithArgs()
	  {
		return strMonCmdWithArgs;
	  }

	  public virtual int getSeqNum()
	  {
		return seqNum;
	  }

	  public virtual string getVectorName()
	  {
		return strVectorName;
	  }

	  public virtual string getMonName()
	  {
		// Falls back to the vector name while no MON_NAME was received, so "" from both yields "".
		if (strMonName.Equals(""))
		{
		  return strVectorName;
		}
		return strMonName;
	  }

	  public virtual string getMonVectorSeperator()
	  {
		return strMonVectorSeperator;
	  }

	  public virtual long getMonPartitionID()
	  {
		return partitionIDx;
	  }

	  public virtual string getServerName()
	  {
		return strServerName;
	  }

	  public virtual string getGartaRixServerName()
	  {
		return strGartaRixServerName;
	  }

	  public virtual System.Net.Sockets.TcpClient getClientSocket()
	  {
		return clientSocket;
	  }

	  public virtual string[] getEnvVar()
	  {
		return strEnvVar;
	  }

	  public override string ToString()
	  {
		// The password is shown as "****", and any copy of it inside the built command is replaced
		// the same way, so log output of this string does not carry it.
		return "Test Run = " + getTestRun() + ", Test Partition Id= " + getMonPartitionID() + ", Frequency = " + getFrequency() + ", Option = " + getOption() + ", Access = " + getAccess() + ", Timeout = " + getMon_timeout() + ", Check Start delay = " + getMon_check_start_delay() + ", Check count = " + getMon_check_count() + ", Counter = " + getCounter() + ", Program path = " + getPgmPath() + ", Type = " + getType() + ", Remote Ip = " + getRemIP() + ", Remote User name = " + getRemUserName() + ", Remote pwd = " + (string.IsNullOrEmpty(getRemPassword()) ? "" : "****") + ", Args = " + getCmdArgs() + ", Cmd with args = " + (string.IsNullOrEmpty(getRemPassword()) || getMonCmdWithArgs() == null ? getMonCmdWithArgs() : getMonCmdWithArgs().Replace(getRemPassword(), "****")) + ", Gartarix Server Name = " + getGartaRixServerName() + ", NS Server name = " + getServerName() + ", Origin Server = " + getOriginCmon() + ", Monitor Id = " + getMonitorId();
	  }

	  public virtual long getStartMonTime()
	  {
		return startMonTime;
	  }

	  public virtual long getEndMonTime()
	  {
		return endMonTime;
	  }

	  public virtual string getMonParameters()
	  {
		return strMonParams;
	  }

	  public virtual bool isMonRunning()
	  {
		return running;
	  }

	  public virtual int getBatchJobSuccessCriteria()
	  {
		return batchJobSuccessCrit;
	  }

	  public virtual string getBatchJobLogFile()
	  {
		return batchJobLogFile;
	  }

	  public virtual string getBatchJobSearchPattern()
	  {
		return batchJobSearchPattern;
	  }

	  public virtual string getBatchJobCheckCommand()
	  {
		return batchJobCheckCmd;
	  }

	  public virtual int getHbInterval()
	  {
		  return hbInterval;
	  }

	  public virtual int getHbSeqNo()
	  {
		  return hbseqNo;
	  }
	  public virtual void setMonNotRunning()
	  {
		// Drops the socket and server references before stamping the end time, so getClientSocket
		// returns null after a monitor stops.
		running=false;
		clientSocket = null;
		server = null;
		endMonTime = CmonUtils.getCurrentMilliSeconds();
	  }

	  public virtual void setHBMissCount(string strHBMissCount)
	  {
		int hbMissCount = 0;
		try
		{
		  // Any parse failure, including null input, leaves the local value at 0.
		  hbMissCount = int.Parse(strHBMissCount);
 		}
		catch (Exception ex)
		{
		  CmonLogger.stackTraceLog(className, "setHBMissCount", "Exception: while converting HB MissCount to integer, therfore setting it to '0'", ex);
		  hbMissCount = 0;
		}
		// Logs only when the value actually changes, so repeated identical fields stay quiet.
		if (this.hbMissCount != hbMissCount)
		{
		  this.hbMissCount = hbMissCount;
		  CmonLogger.infoLog(className, "setHBMissCount", "Heartbeat Miss Count change to '" + this.hbMissCount + "'");
		}
	  }

	  public virtual void setDebugLevel(string strDebugLevel)
	  {
		int debugLevel = 1;
		try
		{
		  // An unparsable value falls back to 1, matching the field's default.
		  debugLevel = int.Parse(strDebugLevel);
	 	}
		catch (Exception ex)
		{
		  CmonLogger.stackTraceLog(className, "setDebugLevel", "Exception: while converting debug level to integer, therfore setting it to '1'", ex);
		  debugLevel = 1;
		}
		if (debugLevel != this.debugLevel)
		{
		  this.debugLevel = debugLevel;
		  CmonLogger.infoLog(className, "setDebugLevel", "Debug Level change to '" + this.debugLevel + "'");
		}
	  }

	  public virtual void setTmpDirPath(string strTmpDirPath)
	  {
		// CydeVo.strTmpDirPath is static, so this change is seen by every MonParameters instance,
		// not just this one.
		if (!strTmpDirPath.Equals(CydeVo.strTmpDirPath))
		{
		  CydeVo.strTmpDirPath = strTmpDirPath;
		  CmonLogger.infoLog(className, "setTmpDirPath", "Temp Dir Path for logs change to '" + CydeVo.strTmpDirPath + "'");
		}
	  }

	  public virtual void setGartaRixDebugEnable(string strGartaRixDebug)
	  {
		CmonLogger.infoLog(className, "setGartaRixDebugEnable", "Previous Value: '" + cmonConfig.getValue("debugFlag") + "', New Value: '" + strGartaRixDebug + "'");
		// Writes into the shared cmonConfig only when the value differs; the preceding log line
		// records both values either way.
		if (strGartaRixDebug.Equals(cmonConfig.getValue("debugFlag")) == false)
		{
		  cmonConfig.addConfigParam("debugFlag", strGartaRixDebug);
		  CmonLogger.infoLog(className, "setGartaRixDebugEnable", "Gartarix Debug change to '" + strGartaRixDebug + "'");
		}
	  }

	  public virtual void setFrequency(int frequency)
	  {
		this.frequency = frequency;
	  }

	  public virtual void setQualatra_epoch_diff(long qualatra_epoch_diff)
	  {
		  this.qualatra_epoch_diff = qualatra_epoch_diff;
	  }

	  public virtual void setStartEvent(byte monStartEvent)
	  {
		this.monStartEvent = monStartEvent;
	  }

	  public virtual byte getStartEvent()
	  {
		return monStartEvent;
	  }

	  public virtual void setOption(int option)
	  {
		this.option = option;
	  }

	  public virtual void setAccess(int access)
	  {
		this.access = access;
	  }

	  public virtual void setMon_timeout(int mon_timeout)
	  {
		this.mon_timeout = mon_timeout;
	  }

	  public virtual void setMon_check_start_delay(int mon_check_start_delay)
	  {
		  this.mon_check_start_delay = mon_check_start_delay;
	  }

	  public virtual void setMon_check_count(int mon_check_count)
	  {
		this.mon_check_count = mon_check_count;
	  }

	  public virtual void setCounter(int counter)
	  {
		this.counter = counter;
	  }

	  public virtual void setTestRun(string strTestRun)
	  {
		this.strTestRun = strTestRun;
	  }

	  public virtual void setHashCode(string hashCode)
	  {
		try
		{
		  // Any failure, including null or overflowing text, gives -1.
		  this.hashCode = int.Parse(hashCode);
		}
		catch (Exception)
		{
		  this.hashCode = -1;
		}
	  }

	  public virtual int getHashCode()
	  {
		return hashCode;
	  }

	  public virtual string getOriginCmon()
	  {
		return originCmon;
	  }

      public virtual long getMonHbReadInterval()
      {
          return monHbReadInterval;
      }

      public virtual void setOriginCmon(string originCmon)
      {
          CmonLogger.infoLog(className, "setOriginCmon", "Setting origin server = " + originCmon);
          this.originCmon = originCmon;
      }

      public virtual void setPgmPath(string strPgmPath)
      {
          StringBuilder sbPgmName = new StringBuilder();
          // The decoded result replaces the stored path; the StringBuilder passed to
          // decodeArgument is discarded here.
          this.strPgmPath = cmonUtils.decodeArgument("ProgramName", strPgmPath, false, sbPgmName);
	  }

	  public virtual void setType(string type)
	  {
		this.type = type;
	  }

	  public virtual void setRemIP(string remIP)
	  {
		this.remIP = remIP;
	  }

	  public virtual void setRemUserName(string remUserName)
	  {
		this.remUserName = remUserName;
	  }

	  public virtual void setRemPassword(string remPassword)
	  {
		this.remPassword = remPassword;
	  }

	  public virtual void setCmdArgs(string cmdArgs)
	  {
		StringBuilder sbCmdArgs = new StringBuilder();
		// Unlike the other decoded setters, the result is trimmed, so leading or trailing blanks
		// never reach the command built from it.
		this.cmdArgs = cmonUtils.decodeArgument("ProgramArgs", cmdArgs, false, sbCmdArgs).Trim();
	  }

	  public virtual void setMonCmdWithArgs(string strMonCmdWithArgs)
	  {
		 StringBuilder monCmdWithAgr = new StringBuilder();
		  // ToString later masks the remote password inside this decoded command.
		  this.strMonCmdWithArgs = cmonUtils.decodeArgument("ProgramArgs", strMonCmdWithArgs, false, monCmdWithAgr);
	  }

	  public virtual void setSeqNum(int seqNum)
	  {
		this.seqNum = seqNum;
	  }

	  public virtual void setMonName(string strMonName)
	  {
		this.strMonName = strMonName;
	  }

	  public virtual void setVectorName(string strVectorName)
	  {
		this.strVectorName = strVectorName;
	  }

	  public virtual void setGartaRixServerName(string strGartaRixServerName)
	  {
		this.strGartaRixServerName = strGartaRixServerName;
	  }

	  public virtual void setServerName(string strServerName)
	  {
		this.strServerName = strServerName;
	  }

	  public virtual void setClientSocket(System.Net.Sockets.TcpClient clientSocket)
	  {
		this.clientSocket = clientSocket;
	  }

	  public virtual void setBatchJobSuccessCriteria(int batchJobSuccessCrit)
	  {
		this.batchJobSuccessCrit = batchJobSuccessCrit;
	  }

	  public virtual void setBatchJobLogFile(string batchJobLogFile)
	  {
		StringBuilder sbBatchLogFile = new StringBuilder();
		this.batchJobLogFile = cmonUtils.decodeArgument("BatchJobLogFile", batchJobLogFile, false, sbBatchLogFile);
	  }

	  public virtual void setBatchJobSearchPattern(string batchJobSearchPattern)
	  {
		StringBuilder sbBatchLogFile = new StringBuilder();
		this.batchJobSearchPattern = cmonUtils.decodeArgument("BatchJobPattern", batchJobSearchPattern, false, sbBatchLogFile);
	  }

	  public virtual void setBatchJobCheckCommand(string batchJobCheckCommand)
	  {
		StringBuilder sbBatchLogFile = new StringBuilder();
		this.batchJobCheckCmd = cmonUtils.decodeArgument("BatchJobCheckCmd", batchJobCheckCommand, false, sbBatchLogFile);
	  }

	  public virtual void setHbInterval(int interval)
	  {
		  hbInterval = interval;
	  }

      public virtual void setNDCollectorPort(int port)
      {
          NDCollectorPort = port;
      }

      public virtual int getNDCollectorPort()
      {
          return NDCollectorPort;
      }

      public virtual void setNDCollectorIP(string ip)
      {
          NDCollectorIP = ip;
      }

      public virtual string getNDCollectorIP()
      {
          return NDCollectorIP;
      }

	  public virtual void setHbSeqNo(int seqNo)
	  {
		  hbseqNo = seqNo;
	  }

	  public virtual void setMonHbReadInterval(long monHbReadInterval)
	  {
		  this.monHbReadInterval = monHbReadInterval;
	  }

	  private string passUniqueOptsToJava(string passJava, string cmdArgs)
	  {

		try
		{
		  // Debug output is gated on the static CmonLogger level, not on this instance's
		  // debugLevel field.
		  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		  {
			CmonLogger.debugLog(className, "passUniqueOptsToJava", "Method Called. passJava = " + passJava + ", cmdArgs = " + cmdArgs);
		  }

          StringBuilder detJavaArgs = new StringBuilder(passJava);
		  // Arguments are treated as ';'-separated; text without ';' becomes one element and is
		  // kept whole unless it contains one of the flags below.
		  string[] tmpArgs = cmdArgs.Split(';');
		  string cmdDiabolicArgs = " ";
		  for (int j = 0; j < tmpArgs.Length; j++)
		  {
			// Each element containing one of these five -D settings is left out, because this
			// instance's own fields carry those values.
			if (tmpArgs[j].IndexOf("-DCAV_MON_HOME=", StringComparison.Ordinal) != -1)
			{
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "-DCAV_MON_HOME found in cmdArgs passed by Netstorm. Removing it.");
			  }
			}
			else if (tmpArgs[j].IndexOf("-DMON_TEST_RUN=", StringComparison.Ordinal) != -1)
			{
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "-DMON_TEST_RUN found in cmdArgs passed by Netstorm. Removing it.");
			  }
			}
			else if (tmpArgs[j].IndexOf("-DVECTOR_NAME=", StringComparison.Ordinal) != -1)
			{
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "-DVECTOR_NAME found in cmdArgs passed by Netstorm. Removing it.");
			  }
			}
			else if (tmpArgs[j].IndexOf("-DMON_VECTOR_SEPARATOR=", StringComparison.Ordinal) != -1)
			{
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "-DMON_VECTOR_SEPARATOR found in cmdArgs passed by Netstorm. Removing it.");
			  }
			}
			else if (tmpArgs[j].IndexOf("-DMON_PARTITION_IDX=", StringComparison.Ordinal) != -1)
			{
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "-DMON_PARTITION_IDX found in cmdArgs passed by Netstorm. Removing it.");
			  }
			}
			else
			{
			  // Each kept element is added after a space, starting from a single space:
			  // "A;-DMON_TEST_RUN=5;B" gives "  A B", which is appended to passJava.
			  cmdDiabolicArgs += " " + tmpArgs[j];
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.debugLog(className, "passUniqueOptsToJava", "Appended arg = " + tmpArgs[j] + ", tempArgs = " + cmdDiabolicArgs);
			  }
			}
		  }
		  detJavaArgs.Append(cmdDiabolicArgs);
		  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		  {
            CmonLogger.debugLog(className, "passUniqueOptsToJava", "cmdArgs passed by Netstorm. tempArgs = " + cmdDiabolicArgs + ", javaArgs = " + detJavaArgs);
		  }
		  return detJavaArgs.ToString();
		}
		catch (Exception ex)
		{
		  CmonLogger.stackTraceLog(className, "passUniqueOptsToJava", "Error Occured while validating arguments passed by Netstorm. passJava = " + passJava + ", cmdArgs = " + cmdArgs, ex);
		  // On any exception the original two strings are joined with no separator and nothing is
		  // filtered out.
		  return passJava + cmdArgs;
		}
	  }

	  private string getGartaRixHomePath()
	  {
		CmonLogger.infoLog(className, "getGartaRixHomePath", "Method called");
		// The home path is whatever CmonConfig reports as its work path.
		return cmonConfig.getCmonWorkPath();
	  }

	  private void genMonCmdWithArgs()
	  {
		if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
		{
		  CmonLogger.debugLog(className, "genMonCmdWithArgs", "Method called. Monitor is " + getPgmPath());
		}

		// Stays empty throughout this method, so every "passJava" below adds nothing beyond its
		// surrounding spaces.
		string passJava = "";
		// Only the two init-style types get the full treatment; every other type takes the simple
		// form in the else branch.
		if (type.Equals(Server.STR_CM_INIT_MONITOR) || type.Equals(Server.STR_INIT_CHECK_MONITOR))
		{
		  if (getAccess() == Server.RUN_REMOTE_ACCESS)
		  {
			// Remote form is space-joined: shell, program, IP, user, password, then arguments; the
			// password travels inside the command string.
			setMonCmdWithArgs(Server.SHELL_FOR_REMOTE + " " + getPgmPath() + " " + getRemIP() + " " + getRemUserName() + " " + getRemPassword() + " " + passJava + getCmdArgs());
		  }
		  else
		  {
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
			  CmonLogger.infoLog(className, "genMonCmdWithArgs", "Setting getPgmPath = " + getPgmPath() + ", passJava = " + passJava + ", getCmdArgs = " + getCmdArgs());
			}
			StringBuilder newMonCmdWithArgs = new StringBuilder(getPgmPath());
			// With "java " in the path, a single space is inserted right after it: "java Foo"
			// becomes "java  Foo"; otherwise a space is appended at the end.
			if (newMonCmdWithArgs.ToString().IndexOf("java ") != -1)
			{
              int index = newMonCmdWithArgs.ToString().IndexOf("java ") + "java ".Length;
			  newMonCmdWithArgs.Insert(index, " " + passJava);
			}
			else
			{
			  newMonCmdWithArgs.Append(" " + passJava);
			}
			if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			{
			  CmonLogger.debugLog(className, "genMonCmdWithArgs", "Set command " + newMonCmdWithArgs + " " + getCmdArgs());
			}
			// The script branch checks the trimmed path, so leading blanks in the program path do
			// not stop the match.
			if (getPgmPath().Trim().StartsWith("GartaRixCScript"))
			{
			  // When no arguments were given, the program path itself becomes the argument string,
			  // passed again through setCmdArgs' decoding and trimming.
			  if (getCmdArgs() == null || getCmdArgs().Length == 0)
			  {
				string strQualatraScriptArgs = getPgmPath();
				setCmdArgs(strQualatraScriptArgs);
			  }
			  string tempMonCmdWithArgs = getCmdArgs();
			  if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
			  {
				CmonLogger.debugLog(className, "genMonCmdWithArgs", "Window monitor = " + tempMonCmdWithArgs);
			  }
			  // Each of the three switches is added only if absent from the current arguments.
			  // Example: args "x.vbs", frequency 10, partition 5, test run 1234 give "x.vbs
			  // /interval:10 /parnum:5 /trnum:1234".
			  if (getCmdArgs().IndexOf("/interval:") < 0)
			  {
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
				  CmonLogger.debugLog(className, "genMonCmdWithArgs", "Window monitor = " + tempMonCmdWithArgs + ", Adding interval = " + getFrequency());
				}
				tempMonCmdWithArgs += " /interval:" + getFrequency();
			  }
	   
			  // The check is for "/parnum" without a colon, so any existing form of that switch
			  // blocks the append.
			  if (getCmdArgs().IndexOf("/parnum") < 0)
			  {
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
				  CmonLogger.debugLog(className, "genMonCmdWithArgs", "Window monitor = " + tempMonCmdWithArgs + ", Adding Partition ID = " + getMonPartitionID());
				}
				tempMonCmdWithArgs += " /parnum:" + getMonPartitionID();
			  }

			  if (getCmdArgs().IndexOf("/trnum") < 0)
			  {
				if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
				{
				  CmonLogger.debugLog(className, "genMonCmdWithArgs", "Window monitor = " + tempMonCmdWithArgs + ", Adding Test RUN = " + getTestRun());
				}
				tempMonCmdWithArgs += " /trnum:" + getTestRun();
			  }
			  // Going through setCmdArgs decodes and trims the combined string again before it is
			  // stored.
			  setCmdArgs(tempMonCmdWithArgs);
			}
			cmdArgsPath = getCmdArgs();
// we need this as we don't want to pass which our argument is diabolical
			setMonCmdWithArgs(passUniqueOptsToJava(newMonCmdWithArgs.ToString(), cmdArgsPath));
		  }
		}
		else
		{
		  // Other types use the form "path frequency args", for example "mon.sh 10 -x" with
		  // frequency 10 and args "-x".
		  setMonCmdWithArgs(getPgmPath() + " " + getFrequency() + " " + passJava + getCmdArgs());
		}
	  }

	  public void setCommonProperties()
	  {
	  }

	  private void setAllDataValue(string fieldName, string dataValue)
	  {
		// The remote password is replaced by "****" in both debug lines of this method, while the
		// stored value and the added env entry keep the real text.
		string logValue = "MON_REMOTE_PASSWD".Equals(fieldName) ? "****" : dataValue;
		if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		{
		  CmonLogger.debugLog(className, "setAllDataValue", "Method called. fieldName = " + fieldName + ", dataValue = " + logValue);
		}
		try
		{
		  // These checks up to SAMPLE_COUNT are independent ifs, so a matching name still runs the
		  // else-if chain below, which then finds no match.
		  if (fieldName.Equals("MON_TEST_RUN"))
		  {
			setTestRun(dataValue);
			if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			{
			  CmonLogger.debugLog(className, "setAllDataValue", "Setting test run to cmonLog, Test Run = " + getTestRun());
			}
		  }
		  if (fieldName.Equals("GARTARIX_TMP_DIR"))
		  {
			setTmpDirPath(dataValue);
		  }
		  if (fieldName.Equals("GARTARIX_DEBUG"))
		  {
			setGartaRixDebugEnable(dataValue);
		  }
		  if (fieldName.Equals("GARTARIX_DEBUG_LEVEL"))
		  {
			setDebugLevel(dataValue);
		  }
		  if (fieldName.Equals("HB_MISS_COUNT"))
		  {
			setHBMissCount(dataValue);
		  }
		  if (fieldName.Equals("MON_NS_VER"))
		  {
			// Updates the stored version only when it changes; the info line is written only at
			// deep debug level.
			if (NSVer.Equals(dataValue) == false)
			{
			  NSVer = dataValue;
			  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
			  {
				CmonLogger.infoLog(className, "setAllDataValue", "NS Version set to '" + NSVer + "'");
			  }
			}
		  }
		  if (fieldName.Equals("HashCode"))
		  {
			this.setHashCode(dataValue);
		  }
		  if (fieldName.Equals("MON_ID"))
		  {
			setMonitorId(dataValue);
		  }
		  if (fieldName.Equals("ORIGIN_CMON"))
		  {
			setOriginCmon(dataValue);
		  }
		  if (fieldName.Equals("nsWDir"))
		  {
			setCurrentNDController(dataValue);
		  }
		  if (fieldName.Equals("testIdx"))
		  {
			setNDTestRunID(dataValue);
		  }
		  if (fieldName.Equals("appName"))
		  {
			setNDApplicationName(dataValue);
		  }
		  if (fieldName.Equals("tierName"))
		  {
			setNDTierName(dataValue);
		  }
		  if ((fieldName.Equals("ndAppServerHost")) || (fieldName.Equals("bci_agent_ip")))
		  {
            setBCIAgentIP(dataValue);
		  }
          if ((fieldName.Equals("ndlPort")) || (fieldName.Equals("bci_agent_port")))
		  {
              // int.Parse throws on bad input; the catch below then logs and skips adding this
              // pair to the env list.
              setBCIAgentPort(int.Parse(dataValue));
          }

		  if (fieldName.Equals("MON_FREQUENCY"))
		  {
			setFrequency(int.Parse(dataValue));
		  }

		  if (fieldName.Equals("SAMPLE_COUNT"))
		  {
		  	setNumSamples(int.Parse(dataValue));
		  }

		  // From here one else-if chain applies, so at most one branch in it runs for each name.
		  if (fieldName.Equals("CONFIG"))
		  {
			setMonConfig(dataValue);
		  }

		  else if (fieldName.Equals("MON_START_EVENT"))
		  {
			// Convert.ToByte throws for values outside 0 to 255, which also drops this pair from
			// the env list.
			setStartEvent(System.Convert.ToByte(dataValue));
		  }
		  else if (fieldName.Equals("MON_PGM_NAME"))
		  {
			setPgmPath(dataValue);
		  }
		  else if (fieldName.Equals("MON_OPTION"))
		  {
			setOption(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("MON_ACCESS"))
		  {
			setAccess(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("MON_REMOTE_IP"))
		  {
			setRemIP(dataValue);
		  }
		  else if (fieldName.Equals("MON_REMOTE_USER_NAME"))
		  {
			setRemUserName(dataValue);
		  }
		  else if (fieldName.Equals("MON_REMOTE_PASSWD"))
		  {
			setRemPassword(dataValue);
		  }
		  else if (fieldName.Equals("MON_PGM_ARGS"))
		  {
			setCmdArgs(dataValue);
		  }
		  else if (fieldName.Equals("MON_TIMEOUT"))
		  {
			// Seconds in the message are scaled by 1000 before storage.
			setMon_timeout(int.Parse(dataValue) * 1000);
		  }
		  else if (fieldName.Equals("MON_CHECK_START_DELAY"))
		  {
			setMon_check_start_delay(int.Parse(dataValue) * 1000);
		  }
		  else if (fieldName.Equals("MON_CHECK_COUNT"))
		  {
			setMon_check_count(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("MON_NAME"))
		  {
			setMonName(dataValue);
		  }
		  else if (fieldName.Equals("VECTOR_NAME"))
		  {
			setVectorName(dataValue);
		  }
		  else if (fieldName.Equals("MON_GARTARIX_SERVER_NAME"))
		  {
			setGartaRixServerName(dataValue);
		  }
		  else if (fieldName.Equals("MON_NS_SERVER_NAME"))
		  {
			setServerName(dataValue);
		  }
		  else if (fieldName.Equals("BJ_SUCCESS_CRITERIA"))
		  {
			setBatchJobSuccessCriteria(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("BJ_LOG_FILE"))
		  {
			setBatchJobLogFile(dataValue);
		  }
		  else if (fieldName.Equals("BJ_SEARCH_PATTERN"))
		  {
			setBatchJobSearchPattern(dataValue);
		  }
		  else if (fieldName.Equals("BJ_CHECK_CMD"))
		  {
			setBatchJobCheckCommand(dataValue);
		  }
		  else if (fieldName.Equals("SeqNum"))
		  {
			setHbSeqNo(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("ProgressMsec"))
		  {
			setHbInterval(int.Parse(dataValue));
		  }
		  else if ((fieldName.Equals("NDCollectorIP")) || (fieldName.Equals("ndCollectorIP")))
		  {
			setNDCollectorIP(dataValue);
		  }
		  else if ((fieldName.Equals("NDCollectorPort")) || (fieldName.Equals("ndCollectorPort")))
		  {
			setNDCollectorPort(int.Parse(dataValue));
		  }
		  else if (fieldName.Equals("MON_VECTOR_SEPARATOR"))
		  {
			setMonVectorSeperator(dataValue);
		  }
		  else if (fieldName.Equals("MON_PARTITION_IDX"))
		  {
			setMonPartitionID(dataValue);
		  }
		  else if (fieldName.Equals("QUALATRA_EPOCH_DIFF"))
		  {
			  setQualatra_epoch_diff(long.Parse(dataValue));
		  }

		  // Reached only when no setter threw, so the env list holds just the pairs that were
		  // applied, in message order, duplicates included; unknown names are still added.
		  string currEnvVar = fieldName + "=" + dataValue;
		  arrListEnvVar.Add(currEnvVar);
		  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		  {
			CmonLogger.debugLog(className, "setAllDataValue", "Add env variable to arrayList = " + fieldName + "=" + logValue);
		  }
		}
		catch (Exception ex)
		{
		  // Errors are logged and swallowed so one bad field does not stop parseMonParams from
		  // processing the next pair.
		  CmonLogger.errorLog(className, "setAllDataValue", "Exception in setAllDataValue() - " + ex);
		}
	  }

	  private void setMonVectorSeperator(string dataValue)
	  {
		if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		{
		  CmonLogger.infoLog(className, "setMonVectorSeperator", "Method Started");
		}
		strMonVectorSeperator = dataValue;
	  }

	  public override bool Equals(object obj)
	  {
		// Equality uses only monitorId and running; two requests for the same monitor id with the
		// same state compare equal whatever their other settings.
		if ((object)this == obj)
		{
		  return true;
		}
		if (obj == null)
		{
		  return false;
		}
		// A non-null object of another type makes this cast throw InvalidCastException.
		MonParameters other = (MonParameters)obj;
		if (monitorId == null)
		{
		  if (other.monitorId != null)
		  {
			return false;
		  }
		}
		else if (!monitorId.Equals(other.monitorId))
		{
		  return false;
		}
		if (running != other.running)
		{
		  return false;
		}
		return true;
	  }

	  public override int GetHashCode()
	  {
		// Uses the same two fields as Equals. With monitorId null and running true: 31*1+0 = 31,
		// then 31*31+1231 = 2192.
		const int prime = 31;
		int result = 1;
		result = prime * result + ((monitorId == null) ? 0 : monitorId.GetHashCode());
		// Because running is part of the hash, setMonNotRunning changes an instance's hash code.
		result = prime * result + (running ? 1231 : 1237);
		return result;
	  }

	  private void setMonPartitionID(string dataValue)
	  {
		if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		{
		  CmonLogger.debugLog(className, "setMonPartitionID", "Method Called. DataValue - " + dataValue);
		}
		try
		{
		  long tempPartID = long.Parse(dataValue);
		  // Zero or negative values are ignored, keeping whatever partition was set earlier.
		  if (tempPartID > 0)
		  {
			partitionIDx = tempPartID;
		  }
		}
		catch (Exception)
		{
		  CmonLogger.errorLog(className, "setMonPartitionID", "Partition id is not in long format " + dataValue);
		  // A non-numeric value resets the partition to 0, and the error is logged instead of
		  // thrown.
		  partitionIDx = 0;
		}
	  }

      private void setBCIAgentPort(int port)
      {
          // Ports of zero or below are ignored, keeping the earlier value, -1 by default.
          if (port > 0)
          {
              NDBCIAgentPort = port;
          }
      }

      public string getNDBCIAgentHost()
      {
          return NDBCIAgentHost;
      }

      public int getNDBCIAgentPort()
      {
        return NDBCIAgentPort;
      }

	  public string getNDController()
	  {
		  return NDController;
	  }

	  public string getNDTestRun()
	  {
		  return NDTestRun;
	  }

	  public string getNDAppName()
	  {
		  return NDAppName;
	  }

	  public string getNDTierName()
	  {
		  return NDTierName;
	  }

      private void setBCIAgentIP(string IP)
      {
          NDBCIAgentHost = IP;
      }

	  private void setNDTierName(string tierName)
	  {
		  NDTierName = tierName;
	  }

	  private void setNDApplicationName(string APPname)
	  {
		  NDAppName = APPname;
	  }

	  private void setNDTestRunID(string tr)
	  {
		  NDTestRun = tr;
	  }

	  private void setCurrentNDController(string dataValue)
	  {

	  }

	  public void parseMonParams(string strMonParams)
	  {
		string data = "";
		this.strMonParams = strMonParams;
		// The type is everything before the first ':' and the data everything after it:
		// "T:A=1;B=2" gives type "T" and data "A=1;B=2".
		int i = strMonParams.IndexOf(":");

		if (i != -1)
		{
		  setType(strMonParams.Substring(0, i));
		  data = strMonParams.Substring(i + 1);
		}
		else
		{ // only type is send, no data
		  // With no ':' the whole string is the type and the data stays empty.
		  setType(strMonParams);
		}

		if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		{
		  CmonLogger.debugLog(className, "parseMonParams", "type = " + getType() + ", data = " + data);
		}

		// End requests stop here, after type and raw text are stored, and leave the env list and
		// command untouched.
		if (getType().Equals(Server.STR_END_MONITOR))
		{
		  return;
		}
		// Splitting on ';' means values cannot themselves contain ';' without being cut into
		// separate items.
		string[] arrayParams = data.Split(';');

		// Only these types apply fields and build a command; any other type just stores its type
		// and raw text.
		if (getType().Equals(Server.STR_INIT_MONITOR) || getType().Equals(Server.STR_ND_DATA_MSG) || getType().Equals(Server.STR_ND_CONTROL_MSG) || getType().Equals(Server.STR_ND_DATA_MSG_AUTO_SENSOR)	|| getType().Equals(Server.STR_ND_DATA_MSG_LOG4J) || getType().Equals(Server.STR_CM_INIT_MONITOR) || getType().Equals(Server.STR_INIT_CHECK_MONITOR) || getType().Equals(Server.STR_START_SESSION) || getType().Equals(Server.STR_START_SESSION_FORCED) || getType().Equals(Server.STR_CM_GET_FILE_REQ) || getType().Equals(Server.STR_NET_DIAGNOSTIC_GET_FILE_REQ) || getType().Equals(Server.STR_END_TEST_RUN) || getType().Equals(Server.JAVA_OBJ_REQ) || getType().Equals(Server.ND_BOOT_STRAP_OBJ_REQ) || getType().Equals(Server.STR_GARTARIX_STATS) || getType().Equals(Server.STR_RUNNING_TEST_RUN) || getType().Equals(Server.STR_START_TEST_RUN) || getType().Equals("ProxyDataConnection") || getType().Equals("ProxyControlConnection") || getType().Equals(Server.STR_CM_GET_CSV_REQ))
		{
		  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		  {
			CmonLogger.debugLog(className, "parseMonParams", "Message is = " + getType());
		  }
            // Must exist before setAllDataValue runs, since that method adds each applied pair to
            // it.
            arrListEnvVar = new ArrayList();
		  for (int iIndex = 0; iIndex < arrayParams.Length; iIndex++)
		  {
			// The name ends at the first '=', so "A=b=c" yields name "A" and value "b=c".
			int index = arrayParams[iIndex].IndexOf("=", StringComparison.Ordinal);
			// An item with no '=' ends the loop, so later items are skipped; a trailing ';' gives
			// an empty last item that stops it harmlessly.
			if (index == -1) // Stop at if there is no "=", this is probably case when monitor closes socket
			{
			  // just exit loop
			  break;
			}
			string fieldName = arrayParams[iIndex].Substring(0, index);
			string dataValue = arrayParams[iIndex].Substring(index + 1);
			// Substring never returns null, so this assignment does not occur; an empty value is
			// passed through as "".
			if (dataValue == null) // assign where ever it is not given
			{
              dataValue = "";
			}
			setAllDataValue(fieldName, dataValue);
		  }

		  // Copies the list into a fresh array, replacing any array from an earlier parse.
		  strEnvVar = new string[arrListEnvVar.Count];

		  Object[] objArr = arrListEnvVar.ToArray();
		  for (int iIndex2 = 0; iIndex2 < objArr.Length; iIndex2++)
		  {
			strEnvVar[iIndex2] = objArr[iIndex2].ToString();
		  }

		  if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
		  {
			CmonLogger.debugLog(className, "parseMonParams", "Monitor command name = " + getPgmPath());
		  }
		  // Runs last because it reads the type, path, arguments, access, frequency, partition and
		  // test run set by the loop.
		  genMonCmdWithArgs();
		}
	  }

	  private void setMonConfig(string dataValue)
	  {
		string methodName = "setMonConfig";
		try
		{
		  // An empty value leaves any earlier config in place.
		  if ((dataValue == null) || (dataValue.Length <= 0))
		  {
			return;
		  }
		  // The URL-decoded text is kept and logged in full, without a debug-level check.
		  monConfig = System.Web.HttpUtility.UrlDecode(dataValue);
          CmonLogger.debugLog(className, methodName, "Decoded Monitor Config Request = " + monConfig);
		}
		catch (Exception ex)
		{
		  CmonLogger.errorLog(className, methodName, "Unable to decode monitor config request. Exception = " + ex);
		}
	  }

	  public string getMonConfig()
	  {
		return monConfig;
	  }
	}

}
