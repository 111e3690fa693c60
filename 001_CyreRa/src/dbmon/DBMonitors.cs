/*
 * Runs a database monitor. It turns command-line style options into a DBMonProperty, loads the
 * query configuration through DBJsonParser, and gets a DBQueryExecutor from
 * DBMonDataReaderFactory. Continuous monitoring runs startMonitorThread, then parseOption, the
 * JSON parser, runDBMonThread, startMonitor, setTierServer and runOnce. runOnce loops: connect,
 * execute, write the sample through printData, keep the current map as the previous one, then
 * sleep until the next interval. getDataOnce does the same parsing and configuration but returns
 * one response string, with a separate servername branch. dbProperty, dbConfig and dbExecutor are
 * shared state that must be filled in that order: options, then config, then executor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Text;
using System.Web;
using System.Net.Sockets;

using Gnu.Getopt;
using CyreRa.common;
using CyreRa.monitor;
using CyreRa.dbmonitors;


namespace CyreRa
{
  /// <summary>
  /// Database monitor built on Generic_monitor. Its base fields (monType, statsType, debugLevel,
  /// maxRetryConnection, maxVecPersistCount, isCSVBasedMonitor, socket, stream) are filled by the
  /// option parsing and start-up code below.
  /// </summary>
  public class DBMonitors : Generic_monitor
  {
    /// <summary>
    /// Parsed query configuration. Null until startMonitorThread or getDataOnce runs a parser;
    /// runOnce and printData dereference it without a check.
    /// </summary>
    private DBConfiguration dbConfig;
    /// <summary>
    /// Executor created per run by DBMonDataReaderFactory. It holds the current, previous and
    /// sequence-ID vector maps that printData and deleteVectorSample read.
    /// </summary>
    private DBQueryExecutor dbExecutor;
    /// <summary>
    /// Holds every parsed option plus timing state (current and previous sample time, query delay,
    /// epoch timestamp) that the executor reads through initialize.
    /// </summary>
    private DBMonProperty dbProperty;
    /// <summary>
    /// Set to true only by getDataOnce, before the executor is initialized, so the executor knows
    /// it is serving a single on-demand request.
    /// </summary>
    private bool isRealTime = false;
    /// <summary>
    /// Set whenever -S appears, even with a non-positive value. While true, runOnce never calls
    /// fetchPrevMapLimit, in either the initial call or the periodic refresh.
    /// </summary>
    private bool prevMapSizeFlag = false;
    private bool isVecPrefix = false;
    /// <summary>
    /// Rebuilt on every deleteVectorSample call from the keys of the current vector map, so it
    /// reflects only the latest sample.
    /// </summary>
    private HashSet<string> currentVectorSet;
    /// <summary>
    /// Result of getDeleteVectorsFromSample for the latest sample. It is sent only when not null.
    /// </summary>
    private List<string> deleteVectorList;

    /// <summary>
    /// Unit factors combine into millisecond values; for example -T 2 hours gives 2*60*60*1000 =
    /// 7,200,000 ms, and -c 5 minutes gives 5*60*1000 = 300,000 ms.
    /// </summary>
    private int hrToMin = 60;
    private int minToSec = 60;
    private int secToMillsec = 1000;
   
    /// <summary>
    /// Constructor used with window arguments and a data container. When monParameters carries a
    /// client socket, its network stream is kept for sending data.
    /// </summary>
    public DBMonitors(WindowMonArgs windowMonArgs, MonParameters monParameters, CmonUtils cmonUtils, MonitorDataContainer dataContainer)
    {
      ce = "DBMonitors";
      this.windowMonArgs = windowMonArgs;
      this.monParameters = monParameters;
      this.cmonUtils = cmonUtils;
      this.dataContainer = dataContainer;
      strTestRun = monParameters.getTestRun();
      partitionID = monParameters.getMonPartitionID();

      // With no socket, stream stays unset and the socket is not touched.
      if(monParameters.getClientSocket() != null)
      {
        socket = monParameters.getClientSocket();
        stream = socket.GetStream();
      }
      // Seeds the property object with the frequency; startMonitorThread later copies the same
      // frequency into interval so that -i can override it.
      dbProperty = new DBMonProperty(monParameters.getFrequency());

      // The logger is keyed per test run and partition; for test run "5" and partition 0 it uses
      // ID "5_0" and name "TR5".
      string connID = strTestRun + "_" + partitionID;
      string testRunName = "TR" + strTestRun;
      cmonLogger = new CmonLogger(connID, testRunName);
    }

    /// <summary>
    /// Constructor used when a MonitorExecutor drives the monitor. A non-null monExecutor makes
    /// runDBMonThread call startMonitor on the caller's thread instead of starting a new thread.
    /// </summary>
    public DBMonitors(MonParameters monParameters, CmonUtils cmonUtils, MonitorExecutor monExecutor)
    {
        ce = "DBMonitors";
        this.monParameters = monParameters;
        this.cmonUtils = cmonUtils;
        this.monExecutor = monExecutor;
        strTestRun = monParameters.getTestRun();
        partitionID = monParameters.getMonPartitionID();
        if(monParameters.getClientSocket() != null)
        {
          socket = monParameters.getClientSocket();
          stream = socket.GetStream();
        }
        dbProperty = new DBMonProperty(monParameters.getFrequency());

        string connID = strTestRun + "_" + partitionID;
        string testRunName = "TR" + strTestRun;
        cmonLogger = new CmonLogger(connID, testRunName);
    }

    /// <summary>
    /// Constructor without socket or executor. It does not read the test run or partition from
    /// monParameters, so the logger ID is built from whatever strTestRun and partitionID hold at
    /// this point.
    /// </summary>
    public DBMonitors(MonParameters monParameters, CmonUtils cmonUtils)
    {
      ce = "DBMonitors";
      this.monParameters = monParameters;
      this.cmonUtils = cmonUtils;
      dbProperty = new DBMonProperty(monParameters.getFrequency());

      string connID = strTestRun + "_" + partitionID;
      string testRunName = "TR" + strTestRun;
      cmonLogger = new CmonLogger(connID, testRunName);
    }

    /// <summary>
    /// Turns the argument list into dbProperty and some base fields, then checks cross-option
    /// rules. Only a bool reaches the caller: a validation failure returns false directly, and any
    /// exception is logged, rethrown by the inner catch, then converted to ERR_E270 and false by
    /// the outer one.
    /// </summary>
    public bool parseOption(List<String> args)
    {
      string methodName = "parseOption";
      try
      {
        if(debugLevel >= CmonLogger.INFO)
        {
          cmonLogger.monitorDebugLog(ce, methodName, "", "", "Method Called.");
        }
         
        // Seeds the config request from monParameters before the loop so that a later -Y option
        // replaces it.
        dbProperty.setMonitorConfigRequest(monParameters.getMonConfig());
        // These flags record which options were seen; the checks after the loop use them, so
        // option order on the command line does not matter.
        bool ksPwdOpt = false, isKeystore = false;
        bool tsPwdOpt = false, isTruststore = false;
        bool isSAJsonFile = false, isSATokenFile = false;
        bool isHost = false, isPort = false;
        bool isDatabase = false;

        try
        {
          // Long names map to the same short characters that the switch handles, so "--host x" and
          // "-h x" take the same path.
          LongOpt[] opts = new LongOpt[] 
          {
            new LongOpt("host", Argument.Required, null, 'h'),
            new LongOpt("port", Argument.Required, null, 'p'),
            new LongOpt("isEncryptPwd", Argument.No, null, 'e'),
            new LongOpt("sid", Argument.Required, null, 'I'),
            new LongOpt("monType", Argument.Required, null, 'm'),
            new LongOpt("statsName", Argument.Required, null, 's'),
            new LongOpt("user", Argument.Required, null, 'U'),
            new LongOpt("pwd", Argument.Required, null, 'P'),
            new LongOpt("dbName", Argument.Required, null, 'd'),
            new LongOpt("interval", Argument.Required, null, 'i'),
            new LongOpt("authMode", Argument.Required, null, 'A'),
            new LongOpt("maxRetryCount", Argument.Required, null, 'r'),
            new LongOpt("isDataEncrypt", Argument.No, null, 'E'),
            new LongOpt("dbQuery", Argument.Required, null, 'q'),
            new LongOpt("vecPrefix", Argument.Required, null, 'X'),
            new LongOpt("vecPersistCount", Argument.Required, null, 'C'),
            new LongOpt("vecPersistTime", Argument.Required, null, 'c'),
            new LongOpt("sep", Argument.Required, null, 'y'),
            new LongOpt("loadFactor", Argument.Required, null, 'R'),
            new LongOpt("executeTime", Argument.Required, null, 'T'),
            new LongOpt("prevSize", Argument.Required, null, 'S'),
            new LongOpt("preQuery", Argument.Required, null, 'z'),
            new LongOpt("tier", Argument.Required, null, 't'),
            new LongOpt("server", Argument.Required, null, 'H'),
            new LongOpt("monConfig", Argument.Required, null, 'Y'),
            new LongOpt("isRefresh", Argument.No, null, 'a'),
            new LongOpt("timeZone", Argument.Required, null, 'J'),
            new LongOpt("truststoreFileType", Argument.Required, null, 'j'),
            new LongOpt("truststoreFile", Argument.Required, null, 'b'),
            new LongOpt("truststorePwd", Argument.Required, null, 'B'),
            new LongOpt("keystoreFile", Argument.Required, null, 'k'),
            new LongOpt("keystorePwd", Argument.Required, null, 'K'),
            new LongOpt("connParams", Argument.Required, null, 'O'),
            new LongOpt("delayTime", Argument.Required, null, 'o'),
            new LongOpt("serviceAccFile", Argument.Required, null, 'G'),
            new LongOpt("tokenFile", Argument.Required, null, 'F'),
            new LongOpt("qualatraEpochDiff", Argument.Required, null, 'u'),
            new LongOpt("trNum", Argument.Required, null, 'n'),
            new LongOpt("debugLevel", Argument.Required, null, 'D'),
            new LongOpt("metric", Argument.Required, null, 'g'),
            new LongOpt("limit", Argument.Required, null, 'M'),
            new LongOpt("isVecDelete", Argument.No, null, 'V'),
            new LongOpt("queryPlan", Argument.Required, null, 'Q'),
            new LongOpt("querySize", Argument.Required, null, 'x'),
            new LongOpt("connectTimeout", Argument.Required, null, 'w'),
            new LongOpt("runAsAsync", Argument.No, null, 'N')
           };

          // Getopt short-option spec: a letter followed by a colon takes an argument. Letters that
          // appear here without a case below, such as L and l, reach default and are ignored.
          Getopt g = new Getopt(ce, args.ToArray(), "h:p:i:m:U:P:A:r:d:L:q:g:t:s:l:X:F:C:c:y:R:T:S:z:H:I:Y:p:b:B:k:K:o:F:G:O:n:u:j:J:M:D:Q:x:w:eaVEN", opts);
          int c;
          while ((c = g.getopt()) != -1)
          {
            switch(c)
            {
              case 'h':
                dbProperty.setHost(g.Optarg);
                isHost = true;
                break;
              case 'p':
                dbProperty.setPort(g.Optarg);
                isPort = true;
                break;
              case 'I':
                dbProperty.setSid(g.Optarg);
                break;
              case 'm':
                dbProperty.setMonType(g.Optarg);
                // monType and statsType are mirrored into base-class fields right after being
                // stored, so both views stay equal.
                monType = dbProperty.getMonType();
                break;
              case 's':
                dbProperty.setStatsType(g.Optarg);
                statsType = dbProperty.getStatsType();
                break;
              case 'U':
                dbProperty.setUserName(g.Optarg);
                break;
              case 'P':
                dbProperty.setPassword(g.Optarg);
                break;
              case 'd':
                  // -d accepts a comma list. "sales,hr" makes "sales" the current database and
                  // keeps ["sales","hr"] as the list, and the flag prevents the single-null
                  // default applied after the loop.
                  string[] databaseList = g.Optarg.Split(',');
                  dbProperty.setDatabase(databaseList[0]);
                  dbProperty.setDatabaseList(new List<string>(databaseList));
                  dbProperty.setDatabaseFlag(true);
                  isDatabase = true;
                
                break;
              case 'i':
                string intVal = g.Optarg;
                // A non-positive result leaves the interval set by startMonitorThread unchanged.
                // Seconds come from integer division, so 15,500 ms gives 15.
                long interval = cmonUtils.ValidateInterval(intVal);
                if(interval > 0)
                {
                  dbProperty.setInterval(cmonUtils.ValidateInterval(intVal));
                  dbProperty.setIntervalInSec((int)(interval/1000));
                }
                break;
              case 'A':
                dbProperty.setConnectionType(g.Optarg);
                break;
              case 'r':
                string retry = g.Optarg;
                try
                {
                  // Only a positive count replaces the retry setting. Zero, a negative value or
                  // non-numeric text is logged and the earlier value is kept.
                  int rc = Convert.ToInt32(retry);
                  if(rc > 0)
                  {
                    dbProperty.setRetryCount(rc);
                    maxRetryConnection = rc;
                  }
                  else
                  {
                    cmonLogger.monitorErrorLog(ce, methodName, "", "", "Incorrect Argument Given Retry Count = " + rc);
                  }
                }
                catch (Exception)
                {
                  cmonLogger.monitorErrorLog(ce, methodName, "", "", "Incorrect Argument Retry = " + retry + ", Setting default value 60");
                }
                break;
              case 'e':
                dbProperty.setIsPasswordEncrypted(true);
                break;
              case 'E':
                dbProperty.setEncodeDataStatus(true);
                break;
              case 'g':
                // -g is URL-decoded and then split on commas, so "cpu%2Cmem" becomes
                // ["cpu","mem"].
                string metricStr = HttpUtility.UrlDecode(g.Optarg);
                if(debugLevel >= CmonLogger.INFO)
                {
                  cmonLogger.monitorInfoLog(ce, methodName, "", "", "List for fetch specific graphs = " + metricStr);
                }
                dbProperty.setRealTimeGraphList(metricStr.Split(','));
                break;
              case 'D':
                // A new debug level affects only logging from later options, because options
                // handled before -D were logged using the previous level.
                debugLevel = Convert.ToInt32(g.Optarg);
                if(debugLevel >= CmonLogger.INFO)
                {
                  cmonLogger.monitorInfoLog(ce, methodName, "", "", "debugLevel - " + debugLevel);
                }
                break;
              case 'q':
                dbProperty.setQuery(g.Optarg);
                break;
              case 'X':
                dbProperty.setVectorPrefix(g.Optarg);
                isVecPrefix = true;
                break;
              case 'C':
                // Convert.ToInt32 failures here and in the other unguarded numeric cases go to the
                // inner catch, which fails the whole parse.
                dbProperty.setMaxVecPersistsCount(Convert.ToInt32(g.Optarg));
                maxVecPersistCount = dbProperty.getMaxVecPersistsCount();
                break;
              case 'c':
                int vecCleanUpTime = Convert.ToInt32(g.Optarg);
                if(vecCleanUpTime > 0)
                {
                  // -c is given in minutes and stored in milliseconds, so 5 becomes 300,000.
                  // Non-positive values are ignored.
                  dbProperty.setVecCleanUpTime(vecCleanUpTime*minToSec*secToMillsec);
                }
                break;
              case 'y':
                dbProperty.setSeperator(g.Optarg);
                break;
              case 'R':
                int prevMapInc = Convert.ToInt32(g.Optarg);
                if(prevMapInc > 0)
                {
                  dbProperty.setPrevMapDataInc(prevMapInc);
                }
                break;
              case 'T':
                // -T is in hours. The raw hours are stored as the threshold and the millisecond
                // form as the maximum statement time, so 2 gives 7,200,000. runOnce uses that
                // value to decide when to refresh the previous-map limit.
                long threshold = Convert.ToInt32(g.Optarg);
                  if(threshold > 0)
                  {
                    dbProperty.setThreshold(threshold);
                    threshold = threshold * hrToMin * minToSec * secToMillsec;
                    dbProperty.setExecMaxStatTime(threshold);
                  }
                break;
              case 'S':
                // Only a positive -S changes the maximum statement count, but the flag below is
                // set in every case and turns off fetchPrevMapLimit.
                long prevSize = Convert.ToInt32(g.Optarg);
                if(prevSize > 0)
                {
                  dbProperty.setMaxStatmts(prevSize);
                }
                prevMapSizeFlag = true;
                break;
              case 'z':
                string prvesql = g.Optarg;
                // An empty -z keeps any earlier secondary query.
                if(prvesql != null && prvesql.Length > 0)
                {
                  dbProperty.setQuery2(prvesql);
                }
                break;
              case 't':
                dbProperty.setTier(g.Optarg);
                break;
              case 'H':
                dbProperty.setServer(g.Optarg);
                break;
              case 'Y':
                // -Y is URL-decoded, and it overrides the request taken from monParameters at the
                // start of the method.
                dbProperty.setMonitorConfigRequest(HttpUtility.UrlDecode(g.Optarg));
                break;
              case 'a':
                // With -a, runOnce closes the executor's resources after every sample instead of
                // keeping them open between samples.
                dbProperty.setDbConnEverySample(true);
                if(debugLevel >= CmonLogger.INFO)
                {
                  cmonLogger.monitorDebugLog(ce, methodName, "", "", "Enable connection to db in every sample");
                }
                break;
              case 'J':
                dbProperty.setTimeZone(g.Optarg);
                break;
              case 'j':
                dbProperty.setSslType(g.Optarg);
                break;
              case 'b':
                dbProperty.setTrustStore(g.Optarg);
                isTruststore = true;
                break;
              case 'B':
                dbProperty.setTrustStorePassword(g.Optarg);
                tsPwdOpt = true;
                break;
              case 'k':
                dbProperty.setKeystore(g.Optarg);
                isKeystore = true;
                break;
              case 'K':
                dbProperty.setKeystorePassword(g.Optarg);
                ksPwdOpt = true;
                break;
              case 'o':
                string delayInterval = g.Optarg;
                try
                {
                  // -o is in seconds and stored in milliseconds (3 becomes 3000). Text that does
                  // not parse falls back to 0.
                  dbProperty.setDelayInterval(Convert.ToInt64(delayInterval) * 1000);
                }
                catch(Exception)
                {
                  dbProperty.setDelayInterval(0);
                  cmonLogger.monitorErrorLog(ce, methodName, "", "", "Exception in parsing delay interval so setting default delay interavl 0");
                }
                break;
              case 'G':
                dbProperty.setSAJsonFilePath(g.Optarg);
                isSAJsonFile = true;
                break;
              case 'O':
                string connParams = g.Optarg;
                if(debugLevel >= CmonLogger.INFO)
                {
                  cmonLogger.monitorInfoLog(ce, methodName, "", "", "Other Params are = " + connParams);
                }
                // Decoded text is split on ';' and then each piece on '='. Only index 0 and 1 are
                // used, so "a=1;b;c=2=3" stores a→1 and c→2 and skips "b".
                string[] otherParams = HttpUtility.UrlDecode(connParams).Split(';');
                foreach(string param in otherParams)
                {
                  string[] keyAndVal = param.Split('=');
                  if(keyAndVal.Length > 1)
                  {
                    dbProperty.setOtherParamsMap(keyAndVal[0], keyAndVal[1]);
                  }
                }
                break;
              case 'F':
                dbProperty.setSATokenFilePath(g.Optarg);
                isSATokenFile = true;
                break;
              case 'u':
                dbProperty.setQualatraEpocDiff(Convert.ToInt32(g.Optarg));
                break;
              case 'n':
                dbProperty.setTestRunParamValue(Convert.ToInt32(g.Optarg));
                break;
              case 'M':
                string fetchLimit = g.Optarg;
                try
                {
                  // An empty or non-positive limit is ignored, and a parse error is only logged,
                  // so a bad -M never fails parsing.
                  if(fetchLimit != null && fetchLimit.Length > 0)
                  {            
                    int limit = int.Parse(g.Optarg);
                    if(limit > 0)
                    {
                      dbProperty.setLimit(limit);
                    }
                  }  
                }
                catch(Exception e)
                {
                  cmonLogger.monitorErrorLog(ce, methodName, "", "", "Exception in getting Rows fetch limit - " + e);
                }
                break;
              case 'V':
                dbProperty.setDisableDeleteVector(true);
                if(debugLevel >= CmonLogger.INFO)
                {
                  cmonLogger.monitorInfoLog(ce, methodName, "", "", "Setting disable delete vector.");
                }
                break;
              case 'Q':
                // Any value other than 1 turns the query plan off; nothing in this switch turns it
                // on.
                if ((int.Parse(g.Optarg)) != 1)
                {
                  dbProperty.setQueryPlanEnable(false);
                }
                break;
              case 'x':
                dbProperty.setDataSize(int.Parse(g.Optarg));
                break;
              case 'w':
                // A single -w value sets both the connect timeout and the read timeout.
                long readTimeOut = long.Parse(g.Optarg);
                dbProperty.setConnectTimeout(readTimeOut);
                dbProperty.setReadTimeout(readTimeOut);
                break;
              case 'N':
                dbProperty.setIsRunAsAsync(true);
                break;
              default:
                break;
            }
          }
          if(debugLevel >= CmonLogger.INFO)
          {
            cmonLogger.monitorInfoLog(ce, methodName, "", "", "Monitor Arguments - " + dbProperty.ToString());
          }
          // Host and port are checked only after all options are read. A missing one logs its
          // error code and stops validation there.
          if(!isHost)
          {
            logErrorMsg("ERR_E179", "Mandatory option [-h/--host] is required.");
            return false;
          }
          if(!isPort)
          {
            logErrorMsg("ERR_E187", "Mandatory option [-p/--port] is required.");
            return false;
          }

          // The non-short-circuit | and & still give plain boolean logic. Keystore and its
          // password must come together, the keystore path must be an existing file and not a
          // directory, and then truststore plus its password are required too. A truststore given
          // without a keystore is not checked here.
          if(isKeystore | ksPwdOpt)
          {
            if(!(isKeystore & ksPwdOpt))
            {
              logErrorMsg("ERR_E120", "Either both keystore and keystore password should be specified or none of them should be specified.");
              return false;
            }
            
            // A path that is neither a file nor a directory fails first. A directory is rejected
            // next, so only an existing regular file passes.
            if(!File.Exists(dbProperty.getKeystore()) && !Directory.Exists(dbProperty.getKeystore()))
            {
              logErrorMsg("ERR_E158", "Keystore File doesn't exist on given path = " + dbProperty.getKeystore());
              return false;
            }
            else if(Directory.Exists(dbProperty.getKeystore()))
            {
              logErrorMsg("ERR_E159", "keystore file (" + dbProperty.getKeystore() + ") is a directory.");
              return false;
            }
            if(!(isTruststore & tsPwdOpt))
            {
              logErrorMsg("ERR_E240", "Truststore and truststore password is mandatory with keystore and keystore password option.");
              return false;
            }
          }

          // The service account JSON path gets the same file-not-directory check as the keystore,
          // but only when -G was given.
          if(isSAJsonFile)
          {
            if(!File.Exists(dbProperty.getSAJsonFilePath()) && !Directory.Exists(dbProperty.getSAJsonFilePath()))
            {
              logErrorMsg("ERR_E158", "Service Account JSON File doesn't exist on given path = " + dbProperty.getSAJsonFilePath());
              return false;
            }
            else if(Directory.Exists(dbProperty.getSAJsonFilePath()))
            {
              logErrorMsg("ERR_E159", "Service Account JSON  file (" + dbProperty.getSAJsonFilePath() + ") is a directory.");
              return false;
            }
          }

          // The token file path gets the same existence and not-a-directory check, but only when
          // -F was given.
          if(isSATokenFile)
          {
            if(!File.Exists(dbProperty.getSATokenFilePath()) && !Directory.Exists(dbProperty.getSATokenFilePath()))
            {
              logErrorMsg("ERR_E158", "Service Account JSON File doesn't exist on given path = " + dbProperty.getSATokenFilePath());
              return false;
            }
            else if(Directory.Exists(dbProperty.getSATokenFilePath()))
            {
              logErrorMsg("ERR_E159", "Service Account JSON  file (" + dbProperty.getSATokenFilePath() + ") is a directory.");
              return false;
            }
          }

          // Without -d the database list holds one null entry, so code that walks the list still
          // runs once with no database name.
          if(!isDatabase)
          {
            string[] str = new string[1];
            dbProperty.setDatabaseList(new List<string>(str));
          }
          return true;
        }
        catch(Exception e)
        {
          cmonLogger.monitorErrorLog(ce, methodName, "", "", "Error in parsing monitor arguments - " + e.Message);
          // Rethrown so the outer handler logs the stack trace, reports ERR_E270 and returns
          // false.
          throw;
        }
      }
      catch(Exception e)
      {
        cmonLogger.monitorStackTraceLog(ce, methodName, "", "", "Error in parsing options.", e);
        logErrorMsg("ERR_E270", e.Message);
        return false;
      }
    }

    /// <summary>
    /// Builds the tier/server prefix in dbProperty. Without a vector name it sets
    /// "tier&gt;server&gt;" only when both are given and neither equals the placeholder constants.
    /// With a vector name, it splits the name on the monitor's separator and replaces a placeholder
    /// tier or server with the first or second part. For example, with '&gt;' and "T1&gt;S1", TIER
    /// and SERVER become "T1&gt;S1&gt;".
    /// </summary>
    private void setTierServer()
    {
      String methodName = "setTierServer";
      char tierSrvSeperator = '>';

      try 
      {
        // This path leaves tierServer unset when either value is missing or is still a
        // placeholder.
        if(monParameters == null || monParameters.getVectorName() == null)
        {
          if(dbProperty.getTier() != null && !dbProperty.getTier().Equals(CyreRa.dbmonitors.DBConstants.TIER, StringComparison.CurrentCultureIgnoreCase) 
              && dbProperty.getServer() != null && !dbProperty.getServer().Equals(CyreRa.dbmonitors.DBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase))
          {
            dbProperty.setTierServer(dbProperty.getTier() + tierSrvSeperator + dbProperty.getServer() + tierSrvSeperator);
          }
          return;
        }

        // The separator must convert to a single char. If it does not, the exception lands in the
        // catch below and tierServer keeps whatever was built before it.
        tierSrvSeperator = Convert.ToChar(monParameters.getMonVectorSeperator());
        if(dbProperty.getTier() != null && dbProperty.getTier().Length > 0) 
        {
          if(dbProperty.getTier().Equals(CyreRa.dbmonitors.DBConstants.TIER, StringComparison.CurrentCultureIgnoreCase)) 
          {
            String[] data = monParameters.getVectorName().Split(tierSrvSeperator);
            // Names with fewer than two parts leave the placeholder tier unchanged, and it is
            // still added to the prefix.
            if(data.Length >= 2) 
            {
              dbProperty.setTier(data[0]);
            }
          }
          // This assignment starts the prefix again, so the server step below appends to the tier
          // just written.
          dbProperty.setTierServer(dbProperty.getTier() + tierSrvSeperator);
        }

        if(dbProperty.getServer() != null && dbProperty.getServer().Length > 0) 
        {
          if(dbProperty.getServer().Equals(CyreRa.dbmonitors.DBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase)) 
          {
            String[] data = monParameters.getVectorName().Split(tierSrvSeperator);
            if(data.Length >= 2) 
            {
              dbProperty.setServer(data[1]);
            }
          }
          // Appends to the current prefix. When no tier was given, that is whatever tierServer
          // held before this call.
          dbProperty.setTierServer(dbProperty.getTierServer() + dbProperty.getServer() + tierSrvSeperator);

          if(debugLevel >= 2)
            cmonLogger.monitorInfoLog(ce, methodName, "", "", "Tier-Server - " + dbProperty.getTierServer());
        }

      }
      catch (Exception e) 
      {
        // Failures are logged and raised as a Major event without rethrowing, so startMonitor
        // continues into runOnce.
        cmonLogger.monitorStackTraceLog(ce, methodName, "", "", "Error in setting tier and server name.", e);
        logEvent("Major", "Exception in setting Tier and Server, Exception - "+ e.Message);
      }
    }

    /// <summary>
    /// Thread entry point. The finally block closes the executor and the monitor however runOnce
    /// ends, including after runOnce has already closed them on the test-over path, so both close
    /// calls are reached more than once.
    /// </summary>
    public void startMonitor()
    {
      String methodName = "startMonitor";
      if(debugLevel >= CmonLogger.INFO)
      {
        cmonLogger.monitorInfoLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Method Called.");
      }
      
      try 
      {
        setTierServer();
        runOnce();
      }
      catch (Exception e) 
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Caught Exception in start monitor for monitor sequence Id - " + monitorSeqnID + " -" + e.ToString());
      }
      finally 
      {
        closeResource();
        closeMonitor();
      }
    }

    /// <summary>
    /// Sampling loop. It runs until the test is over, a send fails, or checkAndUpdateRetryCount
    /// refuses another attempt. It requires dbConfig to be set already.
    /// </summary>
    public void runOnce()
    {
      String methodName = "runOnce";
      if(debugLevel >= CmonLogger.INFO)
      {
        cmonLogger.monitorInfoLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Method Called.");
      }
      // Start time of the current sample. It stays -1 until the first iteration and is passed to
      // the retry logic so the wait can be measured from it.
      long prevTime = -1L;
      try 
      {
        // The reader type depends on the stats type and whether the config is cumulative. The
        // vector separator and realtime flag passed to initialize shape how the executor builds
        // vector names.
        dbExecutor = new DBMonDataReaderFactory().getDataReader(dbProperty.getStatsType(), (bool)dbConfig.isCumulative());
        dbExecutor.initialize(debugLevel, cmonLogger, dbProperty, dbConfig.isCreatePrevMap(), dbConfig, monParameters.getMonVectorSeperator(), isRealTime, this);
        
        // For cumulative stats without -S, the previous-map limit is fetched once before sampling
        // and then again each time the -T interval has passed.
        if(dbConfig.isCumulative() && !prevMapSizeFlag)
        {
          dbExecutor.fetchPrevMapLimit();
        } 

        // execTime records when the limit was last fetched; currTime starts the sample-time
        // sequence that each iteration shifts into prevTime.
        long execTime = CmonUtils.getCurrentMilliSeconds();
        dbProperty.setCurrTime(execTime);

        while(true) 
        {
          // Checked at the top of every iteration. Only a return of 1 ends the loop, closing
          // resources and signalling the monitor not to retry.
          if(cmonUtils.isTestOver(strTestRun, partitionID) == 1) 
          {
            if(debugLevel >= CmonLogger.INFO) 
            {
              cmonLogger.monitorDebugLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Test is over = " + strTestRun);
            }
            closeResource();
            closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
            return;
          }

          try 
          {
            prevTime = CmonUtils.getCurrentMilliSeconds();

            // Called every iteration. Whether it reconnects or reuses a connection is up to the
            // executor, and the -a option decides whether resources are closed afterwards.
            dbExecutor.createConnection();

            // Sample timestamp in seconds relative to the configured epoch difference. Integer
            // division drops the milliseconds, so prevTime 90,500 ms with a difference of 40 gives
            // 90 - 40 = 50.
            dbProperty.setTsSinceEpochTime((prevTime)/1000 - monParameters.getQualatra_epoch_diff());

            // For example, with -T 2 the limit is fetched again once 7,200,000 ms have passed
            // since execTime.
            if (dbConfig.isCumulative() && !prevMapSizeFlag && (CmonUtils.getCurrentMilliSeconds() - execTime) > dbProperty.getExecMaxStatTime()) 
            {
              dbExecutor.fetchPrevMapLimit();
              execTime = CmonUtils.getCurrentMilliSeconds();
            }   
                      
            // The result decides between printing a full sample and only sending delete or NaN
            // messages for known vectors.
            bool isQueryExecuted = dbExecutor.setAndExecuteQuery();
            
            try
            {
              if (isQueryExecuted)
              {
                printData();

                // creating curr data as previous data
                if (dbConfig.isCreatePrevMap())
                {
                  // The current map becomes the previous one before the finally block below clears
                  // the current data, so cumulative readers can compute deltas on the next sample.
                  dbExecutor.setPreviousVecMap(dbExecutor.getCurrentVecMap());
                }
              }
              else if (!dbProperty.isDisableDeleteVector() && dbConfig.getDataSeperator().Equals(" ") && dbExecutor.getSeqIDMap().Count > 0)
              {
                deleteVectorSample();
              }
            }catch(Exception e)
            {
              cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Unable to send data to NS/NDE - " + e.StackTrace);
              logErrorMsg("ERR_E278", "Unable to send data to NS/NDE, Excp - "+e.Message);
              closeMonitor();
              return;
            }
            finally
            {
              // The current data is emptied after every sample, whether it succeeded or not, so
              // the next sample starts clean.
              dbExecutor.currVecMap?.Clear();
              if (dbExecutor.currVecList != null)
                dbExecutor.currVecList.Clear();
            }

            // close vendor connection as data is fetched and we don't have to wait for monitor sample time
            if(dbProperty.getDbConnEverySample())
            {
              dbExecutor.closeResource();
            }

            long endTime = CmonUtils.getCurrentMilliSeconds();
            // Elapsed time is measured before the sleep, so it covers only connect, query and
            // send.
            long execTimeTaken = (endTime - prevTime);
            // The sleep is timed from the sample's start, so the query time counts toward the
            // interval.
            sleepForInterval((long)prevTime, (long)dbProperty.getInterval());

            // Delay is the elapsed time minus the interval: 1,200 ms against a 60,000 ms interval
            // gives -58,800, which is negative whenever the sample finished within the interval.
            dbProperty.setQueryDelayInMS(execTimeTaken - dbProperty.getInterval());
            // Moves the last sample time into prevTime before recording the new current time, so
            // the executor sees a consistent pair on the next sample.
            dbProperty.setPrevTime(dbProperty.getCurrTime());
            dbProperty.setCurrTime(CmonUtils.getCurrentMilliSeconds());
          } 
          catch(Exception e) 
          {

            cmonLogger.monitorStackTraceLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Caught Exception in running monitor [Sequence Id - " + monitorSeqnID + ", statsType = " + dbProperty.getStatsType() + " ] - ", e);
            // A false result ends the loop; true repeats the loop, including the test-over check.
            if(!checkAndUpdateRetryCount(e.Message, TalvaRen.MONITOR_RETRY, prevTime, (long)dbProperty.getInterval()))
            {
              return;
            } 
          }
        }
      } 
      catch(Exception e) 
      {
        // Reached when set-up fails before or outside the loop, such as reader creation,
        // initialize or the first limit fetch; it closes everything without any retry.
        cmonLogger.monitorStackTraceLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Caught Exception in runOnce for monitor [Sequence Id - " + monitorSeqnID + ", statsType = " + dbProperty.getStatsType() + " ] - ", e);
        closeResource();
        closeMonitor();
      }
    }

    /// <summary>
    /// Writes one sample from the executor's current data and returns early when there is nothing
    /// to send. CSV requests print each model on its own line. Other monitors print one
    /// "seqId:vector|values" line for every vector in the sequence-ID map, using the configured NaN
    /// value for vectors that are missing from this sample.
    /// </summary>
    private void printData()
    {
      String methodName = "printData";

      if(debugLevel >= CmonLogger.DEEP_DEBUG) {
        cmonLogger.monitorInfoLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Method Called.");
      }

      try 
      {
        // Non-cumulative CSV data is kept in the list; every other mode uses the map, so the
        // emptiness check must match the container that will be printed.
        if(isCSVBasedMonitor && !(dbConfig.isCumulative()))
        {
          if(dbExecutor.currVecList == null || dbExecutor.currVecList.Count <= 0)
          {
            return;
          }
        }
        else if(dbExecutor.getCurrentVecMap() == null || dbExecutor.getCurrentVecMap().Count <= 0)
        {
          return;
        }

        // Multi-sample framing is used only with a space separator and more than one sample.
        // SAMPLE_END below uses the same condition, so the markers always come as a pair.
        if(dbConfig.getDataSeperator().Equals(" ") && monParameters != null && monParameters.getNumSamples() > 1) 
        {
          sendData("SAMPLE_BEGIN\n");
        }
        
        if(isCSVBasedMonitor) 
        {
          if(dbConfig.isCumulative()) 
          {
            foreach(DBDataModel models in dbExecutor.getCurrentVecMap().Values)
            {
              // A null model produces a bare newline, because null?.printResult() gives null and
              // concatenating null adds nothing.
              sendData(models?.printResult() + "\n");
            }
          }
          else
          {
            foreach(DBDataModel models in dbExecutor.currVecList)
            {
              sendData(models?.printResult() + "\n");
            }
          }
        }
        else 
        {
          ConcurrentDictionary<string, long> seqIDMap = dbExecutor.getSeqIDMap();
          // Going over the sequence-ID map rather than the current map keeps every known vector in
          // the output. With seqId 3, vector "T1>S1>db" and values "1 2", the line is
          // "3:T1>S1>db|1 2".
          foreach(String vecName in seqIDMap.Keys)
          {
            DBDataModel model = null;
            long seqId = seqIDMap[vecName];
            if(dbExecutor.getCurrentVecMap().TryGetValue(vecName, out model))
            {
              // Single-sample, out-of-bound window monitors put the window monitor ID in front,
              // giving "monID:seqId:vector|values".
              if(monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null && !windowMonArgs.getIsInBound()) 
              {
                sendData((windowMonArgs.getMonID()) + ":" + seqId + ":" + vecName + "|" + model.printResult() + "\n");  
              }
              else 
              {
                sendData(seqId + ":" + vecName + "|" + model.printResult() + "\n");
              }
              
            }
            else
            {
              if(monParameters != null && monParameters.getNumSamples() <= 1 && windowMonArgs != null && !windowMonArgs.getIsInBound()) 
              {
                sendData((windowMonArgs.getMonID()) + ":" + seqId + ":" + vecName + "|" + dbConfig.getNaNValue() + "\n");  
              }
              else 
              {
                sendData(seqId + ":" + vecName + "|" + dbConfig.getNaNValue() + "\n");
              }
            }
          }

          // delete vectors for which no data is read
          if(!dbProperty.isDisableDeleteVector() && seqIDMap.Count > 0) 
          {
            // Vectors that are missing from this sample are handed to deleteVectorSample unless -V
            // turned deletion off.
            deleteVectorSample();
          }
        }

        if(dbConfig.getDataSeperator().Equals(" ") && monParameters != null && monParameters.getNumSamples() > 1) 
        {
          sendData("SAMPLE_END\n");
        }
      }
      catch (Exception e) 
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in sending data to netstorm  for statstype [" 
            + dbProperty.getStatsType() + "], Exception - " + e);
        logErrorMsg("ERR_E278", e.ToString());
        closeResource();
        closeMonitor();
        // After closing, the exception is rethrown to runOnce, whose send-failure handler logs it
        // again, closes the monitor and returns.
        throw;
      }
    }

    /// <summary>
    /// Releases the executor's resources if one exists. Exceptions are only logged, so callers in
    /// finally blocks and catch paths can call it without extra guards.
    /// </summary>
    public void closeResource()
    {
      string methodName = "closeResource";
      if(debugLevel >= CmonLogger.DEBUG) {
        cmonLogger.monitorDebugLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Method Called. Monitor sequence ID = " + monitorSeqnID + ", statstype - " + dbProperty.getStatsType());
      }

      try 
      {
        if(dbExecutor != null) 
        {
          dbExecutor.closeResource();
        } 
      }
      catch(Exception e) 
      {
        cmonLogger.monitorStackTraceLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "StatsType = " + dbProperty.getStatsType() + ", Exception occurs ", e);
      }
    }

    /// <summary>
    /// Entry point called by the monitor framework. It marks CSV requests, extracts and parses the
    /// arguments, loads the configuration and starts sampling. Each failure before sampling closes
    /// the monitor with no retry.
    /// </summary>
    public override void startMonitorThread()
    {
      String methodName = "startMonitorThread";
      if(debugLevel >= CmonLogger.INFO)
      {
        cmonLogger.monitorDebugLog(ce, methodName, "", "", "Method Called. Argument to be parsed by monitor - " + monParameters.getCmdArgs());
      }
      try 
      {
        if(monParameters != null && monParameters.getType().Equals(Server.STR_CM_GET_CSV_REQ)) 
        {
          isCSVBasedMonitor = true;
        }
          // Only the text after the first occurrence of CM_DB_MONITOR_STATS is tokenized as
          // monitor options.
          List<string> argList = CyreRa.common.CmonUtils.getCommandTokensList(monParameters.getCmdArgs().Substring(monParameters.getCmdArgs().IndexOf(TalvaRen.CM_DB_MONITOR_STATS) + TalvaRen.CM_DB_MONITOR_STATS.Length));
        // Sets the frequency as the default interval before parsing so -i can replace it; 60,000
        // ms gives 60 seconds.
        dbProperty.setInterval(monParameters.getFrequency());
        dbProperty.setIntervalInSec((int)(dbProperty.getInterval()/1000));
        if(!parseOption(argList))
        {
          closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
          return;
        }
    
        // now we have all the arguments related to sql, time to read configuration
        DBJsonParser dbParser = new DBJsonParser(dbProperty, cmonLogger, debugLevel, this);
        // An inline monitor config from -Y or from monParameters takes precedence over the
        // jsonParser path.
        if(dbProperty.getMonitorConfigRequest() != null && dbProperty.getMonitorConfigRequest().Length > 0)
        {
          dbConfig = dbParser.monConfigJsonParser();
        }
        else
        {
          dbConfig = dbParser.jsonParser();
        }
        // The request is cleared once parsed, since only the resulting dbConfig is used from here
        // on.
        dbProperty.setMonitorConfigRequest(null);
        if(dbConfig == null)
        {
          closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
          return;
        }
        runDBMonThread();
      }
      catch (Exception e) 
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Exception in start monitor thread - " + e.Message);
        closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
      }
    }

    /// <summary>
    /// Runs startMonitor on a new named thread when there is no MonitorExecutor. With one, it runs
    /// synchronously on the caller's thread, so this call does not return until monitoring ends.
    /// </summary>
    public void runDBMonThread()
    {
      String methodName = "runDBMonThread";
      if(debugLevel >= CmonLogger.INFO) 
      {
        cmonLogger.monitorInfoLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Method Called.");
      }

      try 
      {
        if(monExecutor == null) 
        {
            monitorThread = new Thread(startMonitor);
            monitorThread.Name = ce + "_" + dbProperty.getHost();
            monitorThread.Start();
            if(debugLevel >= CmonLogger.INFO)
            cmonLogger.monitorDebugLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "dbThread Started");
        }
        else 
        {
          if(debugLevel >= CmonLogger.INFO)
          {
            cmonLogger.monitorInfoLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Thread not started as called from LPSMonExecutor");
          }
          startMonitor();
        }
      }
      catch (Exception e) 
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Exception in start thread - " + e.Message);
        closeResource();
        closeMonitor();
      }
    }

    /// <summary>
    /// Builds a servername response from the -H value without querying the database. Each part
    /// split on the separator becomes "name,name", and parts containing the SERVER placeholder
    /// become "NaN,NaN". With separator ";" and "db1;SERVER", the result is "db1,db1;NaN,NaN\n".
    /// </summary>
    private string getServerName()
    {
      string methodName = "getServerName";
      try
      {
        StringBuilder data = new StringBuilder();
              
        string seperator = dbProperty.getSeperator(); 
        string[] seperators = {seperator};

        string[] serverNameData = dbProperty.getServer().Split(seperators, StringSplitOptions.None);
        for (int i = 0; i < serverNameData.Length; i++)
        {
          if (serverNameData[i].IndexOf(CyreRa.dbmonitors.DBConstants.SERVER) > -1)
          {
            data = data.Append("NaN,NaN").Append(seperator);
          }
          else
          {
            data = data.Append(serverNameData[i]).Append(",").Append(serverNameData[i]).Append(seperator);
          }
        }
        // Strips the trailing separator and adds a newline. Any exception, including one from an
        // unset server or separator, returns an empty string, which getDataOnce turns into
        // CMD_EXECUTION_ERROR.
        return data.ToString().Substring(0, data.ToString().LastIndexOf(seperator)) + "\n";
      }
      catch(Exception e)
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in getting servername - " + e);
        return "";
      }
    }

    /// <summary>
    /// Splits the separator-joined host, port, user, password and connection-type values into
    /// per-server arrays, and the SID too when given. The arrays are set only when all five values
    /// are present and non-empty; otherwise they keep their earlier values and the method still
    /// returns true.
    /// </summary>
    private bool parseOptionForSN()
    {
      string methodName = "parseOptionForSN";
      try 
      {
        string seperator = dbProperty.getSeperator(); 
        string[] seperators = {seperator};
        if(dbProperty.getHost() != null && dbProperty.getHost().Length > 0 && dbProperty.getPort() != null && dbProperty.getPort().Length > 0 && dbProperty.getUserName() != null
                    && dbProperty.getUserName().Length > 0 && dbProperty.getPassword() != null && dbProperty.getPassword().Length > 0 
                    && dbProperty.getConnectionType() != null && dbProperty.getConnectionType().Length > 0) 
        {
          dbProperty.setHostArr(dbProperty.getHost().Split(seperators, StringSplitOptions.None));
          dbProperty.setPortArr(dbProperty.getPort().Split(seperators, StringSplitOptions.None));
          dbProperty.setUserNameArr(dbProperty.getUserName().Split(seperators, StringSplitOptions.None));
          dbProperty.setPasswordArr(dbProperty.getPassword().Split(seperators, StringSplitOptions.None));
          dbProperty.setConnectionTypeArr(dbProperty.getConnectionType().Split(seperators, StringSplitOptions.None));
          if(dbProperty.getSid() != null && dbProperty.getSid().Length > 0)
          {
            dbProperty.setSidArr(dbProperty.getSid().Split(seperators, StringSplitOptions.None));
          }
        }
      }
      catch(Exception e) 
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in parsing arguments for servername - " + e);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Queries every configured server in turn. For index i it overwrites dbProperty's single host,
    /// port, user, password, connection type and optional SID, then appends each result model or a
    /// NaN pair. When the loop ends, dbProperty holds the last server's values.
    /// </summary>
    private string fetchServerName()
    {
      string methodName = "fetchServerName";
      try 
      {
        parseOptionForSN();
        string seperator = dbProperty.getSeperator();
        if(dbProperty.getHostArr() != null && dbProperty.getPortArr() != null && dbProperty.getUserNameArr() != null && dbProperty.getPasswordArr() != null 
          && dbProperty.getConnectionTypeArr() != null) 
        {
          // Host, port, user and password arrays must have equal length. Connection types may be a
          // single shared value or one per host, and SIDs are used only when their count matches
          // the hosts.
          if(dbProperty.getHostArr().Length == dbProperty.getPortArr().Length && dbProperty.getHostArr().Length == dbProperty.getUserNameArr().Length
                && dbProperty.getHostArr().Length == dbProperty.getPasswordArr().Length) 
          { 
            StringBuilder data = new StringBuilder();
            string[] hostArr = dbProperty.getHostArr();
            string[] userNameArr = dbProperty.getUserNameArr();
            string[] passwordArr = dbProperty.getPasswordArr();
            string[] portArr = dbProperty.getPortArr();
            string[] connTypeArr = dbProperty.getConnectionTypeArr();

            string[] SIDArr = null;
            if(dbProperty.getSidArr() != null && dbProperty.getSidArr().Length == dbProperty.getHostArr().Length)
            {
              SIDArr = dbProperty.getSidArr();
            }

            for (int i = 0; i < hostArr.Length; i++) 
            {
              dbProperty.setHost(hostArr[i]);
              dbProperty.setPort(portArr[i]);
              dbProperty.setUserName(userNameArr[i]);
              dbProperty.setPassword(passwordArr[i]);
              // A single connection type applies to every host; for example, hosts "h1;h2" with
              // type "t" use "t" for both.
              if(connTypeArr.Length == 1) 
              {
                dbProperty.setConnectionType(connTypeArr[0]);
              }
              else 
              {
                dbProperty.setConnectionType(connTypeArr[i]);
              }
              if(SIDArr != null)
              {
                dbProperty.setSid(SIDArr[i]);
              }

              // Releases the previous iteration's resources before querying with the new
              // connection values.
              dbExecutor.closeResource();

              try
              {
                if(dbExecutor.setAndExecuteQuery()) 
                {
                  if(dbExecutor.getCurrentVecMap().Count > 0) 
                  {
                    Dictionary<string, DBDataModel> currMap = dbExecutor.getCurrentVecMap();
                    foreach(string key in currMap.Keys)
                    {
                      DBDataModel model = null;
                      currMap.TryGetValue(key, out model);
                      if(model != null)
                      {
                        data = data.Append(model.printResult() + seperator);
                      }
                      else
                      {
                        // A null model in the map still takes a slot, written as "NaN" plus the
                        // data separator plus "NaN".
                        data = data.Append("NaN" + dbConfig.getDataSeperator() + "NaN" + seperator);
                      }
                    }
                  }
                }
                else
                {
                  data = data.Append("NaN" + dbConfig.getDataSeperator() + "NaN" + seperator);
                }
              }
              catch(Exception e)
              {
                cmonLogger.monitorStackTraceLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Exception occured in fetching ServerName.", e);
                // One failing server aborts the whole response: the monitor is closed without
                // retry and an empty string is returned.
                logErrorMsg("ERR_E270", "Exception occured in fetching ServerName - " + e);
                dbExecutor.closeResource();
                closeMonitor(TalvaRen.MONITOR_NOT_RETRY);
                return "";
              }
            }
            // If no server added anything, LastIndexOf returns -1 and Substring throws, and the
            // outer catch returns an empty string.
            return data.ToString().Substring(0, data.ToString().LastIndexOf(seperator)) + "\n";
          } 
          else 
          {
            cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "All data array are not of same size. Host - " + dbProperty.getHost()
              +", Port - " + dbProperty.getPort() + ", Username - " + dbProperty.getUserName()
              + ", Connection type - " + dbProperty.getConnectionType());
            return "";
          }
        }
        else 
        {
          cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Either Host, port, user, password, connection type arr is null. Host - "
                        + dbProperty.getHost() + ", Port -" + dbProperty.getPort() + ", Username - " + dbProperty.getUserName()
                        + ", Connection type - " + dbProperty.getConnectionType());
          return "";
        }
      }
      catch(Exception e)
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in fetching servername - " + e);
        return "";
      }
    }

    /// <summary>
    /// Answers one on-demand request. It parses the options, loads the configuration and builds an
    /// executor with "&gt;" as the vector separator. Servername stats take the getServerName or
    /// fetchServerName branch. Other stats connect, run the query once and format the result; the
    /// result is raw output for QUERY, "seqId:vector|values" lines for space-separated
    /// non-cumulative data, and plain printResult lines otherwise.
    /// </summary>
    public string getDataOnce(string argument)
    {
      // each query
      string methodName = "getDataOnce";

      // Must be set before initialize below, which receives it.
      isRealTime = true;
      StringBuilder response = new StringBuilder();
      List<string> argList = CyreRa.common.CmonUtils.getCommandTokensList(argument);
      if(!parseOption(argList))
      {
        cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in parsing monitor arguments for statsType - " + dbProperty.getStatsType());
        return TalvaRen.CMD_EXECUTION_ERROR;
      }
      
      // now we have all the arguments related to sql, time to read configuration
      DBJsonParser dbParser = new DBJsonParser(dbProperty, cmonLogger, debugLevel, this);
      if(dbProperty.getMonitorConfigRequest() != null && dbProperty.getMonitorConfigRequest().Length > 0)
      {
        dbConfig = dbParser.monConfigJsonParser();
      }
      else
      {
        dbConfig = dbParser.jsonParser();
      }
      if(dbConfig == null)
      {
        return CyreRa.dbmonitors.DBConstants.CMD_EXECUTION_ERROR;
      }

      dbExecutor = new DBMonDataReaderFactory().getDataReader(dbProperty.getStatsType(), (bool)dbConfig.isCumulative());
      dbExecutor.initialize(debugLevel, cmonLogger, dbProperty, dbConfig.isCreatePrevMap(), dbConfig, ">", isRealTime, this);

      if(dbProperty.getStatsType().Equals(CyreRa.dbmonitors.DBConstants.SERVERNAME, StringComparison.CurrentCultureIgnoreCase))
      {
        // Without query configuration the server names come straight from -H; with it, each server
        // is queried.
        if(dbConfig.getQueryConfiguration() == null || dbConfig.getQueryConfiguration().Count <= 0) 
        {
          string serverData = getServerName();
          if(serverData == null || serverData.Length <= 0) 
          {
            return CyreRa.dbmonitors.DBConstants.CMD_EXECUTION_ERROR;
          }
          return (serverData);
        }
        else 
        {
          string serverData = fetchServerName();
          if(serverData == null || serverData.Length <= 0) 
          {
            return CyreRa.dbmonitors.DBConstants.CMD_EXECUTION_ERROR;
          }
          return (serverData);
        }
      }
      else 
      { 
        // Fills in the tier/server prefix before querying, in the same way as continuous
        // monitoring.
        setTierServer();
        try 
        {
          dbExecutor.createConnection();

          if(dbExecutor.setAndExecuteQuery()) 
          {
            if(dbProperty.getStatsType().Equals(CyreRa.dbmonitors.DBConstants.QUERY, StringComparison.CurrentCultureIgnoreCase))
            {
              string queryOutput = dbExecutor.getRealTimeQueryOutput();
              if(queryOutput == null)
              {
                cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in getting query output for query [ " + dbProperty.getQuery() +" ]. MSSQL Server for statsType " + dbProperty.getStatsType());
                return CyreRa.dbmonitors.DBConstants.CMD_EXECUTION_ERROR;
              }
              return (queryOutput);
            }
            else if(dbConfig.getDataSeperator().Equals(" ") || (bool)dbConfig.isCumulative())
            {
              Dictionary<string, DBDataModel> currMap = dbExecutor.getCurrentVecMap();
              foreach(string vectorName in currMap.Keys)
              {
                DBDataModel result = currMap[vectorName];

                if((bool)dbConfig.isCumulative()) 
                {
                  response = response.Append(result.printResult()).Append("\n");
                }
                else 
                {
                  long tempValue = -1L;
                  // Vectors seen for the first time get the map's current count as their ID.
                  // Starting from an empty map, vectors A and B get 0 and 1, and on later requests
                  // they keep those IDs.
                  if(!dbExecutor.getSeqIDMap().TryGetValue(vectorName, out tempValue))
                  {
                    dbExecutor.getSeqIDMap()[vectorName] = dbExecutor.getSeqIDMap().Count;
                    response.Append(dbExecutor.getSeqIDMap()[vectorName]).Append(":")
                          .Append(vectorName).Append("|")
                          .Append(result.printResult()).Append("\n");
                  }
                  else
                  {
                    response.Append(tempValue).Append(":")
                          .Append(vectorName).Append("|")
                          .Append(result.printResult()).Append("\n");
                  }
                }
              }
            }
            else
            {
              foreach(DBDataModel result in dbExecutor.currVecList)
              {
                response = response.Append(result.printResult()).Append("\n");
              }
            }

            return response.ToString();
          }
          else 
          {
            cmonLogger.monitorErrorLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error in fetching data - " + dbProperty.getStatsType());
            // Returned when the query ran without error but reported no data.
            return "Error: Data not found in this time.";
          }
        }
        catch(Exception e) 
        {
          cmonLogger.monitorStackTraceLog(ce, methodName, dbProperty.getMonType(), dbProperty.getStatsType(), "Error while execute and parse query output for statsType - " + dbProperty.getStatsType(), e);
          // The finally block calls closeResource again; both calls are reached, and closeResource
          // only logs its own failures.
          closeResource();
          return "Error: "+ e.ToString();
        }
        finally
        {
          // Runs on every exit from the try, including successful returns, so each on-demand
          // request releases its connection.
          closeResource();
        }
      }
    }


    /// <summary>
    /// Takes the keys of the current sample and passes them, with the sequence-ID map and the
    /// configured NaN count, to getDeleteVectorsFromSample. The result decides which delete or NaN
    /// messages go out. Exceptions are logged and rethrown so printData or runOnce handle them as
    /// send failures.
    /// </summary>
    private void deleteVectorSample()
    {
      try
      {
        currentVectorSet = new HashSet<string>(dbExecutor.getCurrentVecMap().Keys);    
        // The NaN count from the configuration is passed along with the current keys; when the
        // result is null, nothing is sent.
        deleteVectorList = getDeleteVectorsFromSample(dbExecutor.getSeqIDMap(), currentVectorSet, dbConfig.getNanValueCount());

        if(deleteVectorList != null)
        {
          cmonLogger.monitorInfoLog(ce, "deleteVectorSample", dbProperty.getMonType(), dbProperty.getStatsType(), "Sending Delete Vector Message or nan message = " + string.Join(", ", deleteVectorList));
          sendData(deleteVectorList);
        }
      }
      catch(Exception e)
      {
        cmonLogger.monitorErrorLog(ce, "deleteVectorSample", dbProperty.getMonType(), dbProperty.getStatsType(), "Exception occured in sending delete vector - "+ e.Message);
        throw;
      }
    }
  } 
}
