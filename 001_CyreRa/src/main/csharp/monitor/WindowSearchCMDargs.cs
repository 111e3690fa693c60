/*
 * Keeps a cache that maps Windows performance-counter process instance names to the options parsed
 * from each process's command line. Each refresh, run by the constructor and by
 * setInstanceWithCmdArgs, first marks every tracked PID stale and reads ProcessId and CommandLine
 * for all processes through WMI Win32_Process. It then walks the Process category's "ID Process"
 * counter to pair each instance name with its PID and re-marks that PID alive, reusing or
 * re-parsing the arguments when a PID turns up under a new name. Finally it drops the PIDs that
 * are still stale. Two maps share this state: pidMap, keyed by PID, and dicInstanceCmdArgs, keyed
 * by instance name, whose inner maps carry a "-pid" entry that links them back.
 */
using CyreRa.common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Linq;

namespace CyreRa.monitor
{
    public class WindowSearchCMDargs
    {

        private String className = "WindowSearchCMDargs";

        /// <summary>
        /// The Process category handle is created once in the constructor and read again on every
        /// refresh.
        /// </summary>
        private PerformanceCounterCategory perfCounterCatagory;
        /// <summary>
        /// Maps an instance name to option/value pairs taken from its process's command line, plus
        /// "-pid" holding the PID as a decimal string; getCmdLineArgsByInstanceName hands these
        /// inner maps out directly.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> dicInstanceCmdArgs = new Dictionary<String, Dictionary<String, String>>();

        /// <summary>
        /// Maps a PID to its instance name and status; the code keeps one name per inner map, the
        /// name the PID was last seen under, and the rename check reads it as oldInstNames[0].
        /// </summary>
        private Dictionary<long, Dictionary<String, byte>> pidMap = new Dictionary<long, Dictionary<String, byte>>();

        /// <summary>
        /// ALIVE means the PID was seen in the current refresh; MARK_DELETABLE is set on every
        /// entry at the start of a refresh and stays only on PIDs that were not seen again.
        /// </summary>
        private byte ALIVE = 0;
        private byte MARK_DELETABLE = 1;

        /// <summary>
        /// Queried on every refresh for each process's ProcessId and CommandLine.
        /// </summary>
        private ManagementClass mgmtClass = new ManagementClass("Win32_Process");
        /// <summary>
        /// Passed to CmonUtils.getCommandTokensList; the constructor sets it to " =" before the
        /// first parse, so every parse uses " =".
        /// </summary>
        private String seperator = " ";

        public WindowSearchCMDargs()
        {
            // This must run before setInstanceWithCmdArgs, because getCommandArgs reads the
            // separator while it parses.
            seperator = " =";
            this.perfCounterCatagory = new PerformanceCounterCategory("Process");
            // The refresh logs its own exceptions, so construction still succeeds with whatever
            // was cached; the elapsed milliseconds are logged afterwards.
            long firstTimePid = CmonUtils.getCurrentMilliSeconds();
            setInstanceWithCmdArgs();
            CmonLogger.infoLog(className,"Contructor", "Total time taken to get process with command args : "+(CmonUtils.getCurrentMilliSeconds() - firstTimePid));
        }

        /// <summary>
        /// Returns null for a name that is not cached, such as an unknown name or a process with no
        /// command line in WMI. Otherwise it returns the cached dictionary object itself, so
        /// changes a caller makes alter the cache. Lookup uses the default ordinal, case-sensitive
        /// string comparer.
        /// </summary>
        public Dictionary<String, String> getCmdLineArgsByInstanceName(String instanceName)
        {
            Dictionary<String, String> dicCmdlineArgs = null;
            dicInstanceCmdArgs.TryGetValue(instanceName, out dicCmdlineArgs);
            return dicCmdlineArgs;
        }

        /// <summary>
        /// Call this again to bring the cache up to date: names of processes that have exited are
        /// dropped, new PIDs are parsed, and renamed PIDs keep or re-read their arguments. Every
        /// exception is caught and logged here.
        /// </summary>
        public void setInstanceWithCmdArgs()
        {
            try
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Getting the instances command line arguments.");
                }
                // Every entry starts this refresh as stale, and the loop below resets the entries
                // it sees to ALIVE, so clearDeletableEntries later removes exactly the PIDs that
                // no longer show up.
                setMarkDeletable();
                long pidStart = CmonUtils.getCurrentMilliSeconds();
                ManagementObjectCollection mgmtObjCol = mgmtClass.GetInstances();

                // The snapshot is keyed by PID as a decimal string, and lookups use
                // intPid.ToString(); for example, the long 4321 becomes "4321", which matches
                // ProcessId 4321. Processes whose CommandLine is null are left out, so their
                // instances get no arguments. Add throws on a repeated ProcessId, and that would
                // jump to the catch and skip clearDeletableEntries.
                Dictionary<String, String> mgmtPid = new Dictionary<String, String>();
                foreach (System.Management.ManagementObject mgtObj in mgmtObjCol)
                {
                    String strPid = mgtObj.GetPropertyValue("ProcessId").ToString();
                    if (mgtObj.GetPropertyValue("CommandLine") != null)
                    {
                        String cmdLine = mgtObj.GetPropertyValue("CommandLine").ToString();
                        mgmtPid.Add(strPid, cmdLine);
                    }
                }
                CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Total time taken to get process with command args : " + (CmonUtils.getCurrentMilliSeconds() - pidStart));

                // The counter names and their data are split into parallel arrays, so index i
                // pairs strKeys[i] with idcList[i]; this relies on Keys and Values enumerating in
                // the same order.
                var inputDataList1 = PerfCounterCategory.readCategory(perfCounterCatagory);
                var arrKey = inputDataList1.Keys;
                String[] strKeys = new String[arrKey.Count];
                arrKey.CopyTo(strKeys, 0);

                var arrValue = inputDataList1.Values;
                InstanceDataCollection[] idcList = new InstanceDataCollection[arrValue.Count];
                arrValue.CopyTo(idcList, 0);

                for (int i = 0; i < strKeys.Length; i++)
                {
                    // Only the "ID Process" counter is used, because its per-instance raw value is
                    // the PID. If that counter is absent, nothing is re-marked and every tracked
                    // PID is then cleared.
                    if (String.Equals(strKeys[i],"ID Process",StringComparison.OrdinalIgnoreCase))
                    {
                        var keys = idcList[i].Keys;
                        string[] arrKeyIdProc = new string[keys.Count];
                        keys.CopyTo(arrKeyIdProc, 0);

                        var valuesIdProc = idcList[i].Values;
                        InstanceData[] arrValIdProc = new InstanceData[valuesIdProc.Count];
                        valuesIdProc.CopyTo(arrValIdProc, 0);
                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                        {
                            CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "\n\n\n Start to Loop of instance Name");
                        }
                        for (int ch = 0; ch < arrKeyIdProc.Length; ch++)
                        {
                            // arrKeyIdProc[ch] and arrValIdProc[ch] are paired by index in the
                            // same way.
                            CounterSample cs = arrValIdProc[ch].Sample;
                            long intPid = cs.RawValue;
                            Dictionary<String, byte> mapInnerPid = null;
                            bool bPidIncl = pidMap.TryGetValue(intPid, out mapInnerPid);
                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Is PID (" + intPid + ") exists "+bPidIncl+" for Instance = " + arrKeyIdProc[ch]);
                            }
                            // A new PID is tracked only when the WMI snapshot had a command line
                            // for it; otherwise it stays out of pidMap and is tried again on the
                            // next refresh.
                            if (!bPidIncl)
                            {
                                if (setInstanceAndCmdline(intPid.ToString(), arrKeyIdProc[ch], mgmtPid))
                                {
                                    mapInnerPid = new Dictionary<String, byte>();
                                    mapInnerPid.Add(arrKeyIdProc[ch], ALIVE);
                                    pidMap.Add(intPid, mapInnerPid);
                                }
                                else
                                {
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Command Line Arguments are not getting for Instance = " + arrKeyIdProc[ch] + " and PID (" + intPid + ")");
                                    }
                                }
                            }
                            else
                            {
                                // For a known PID, the stored name is the one it was last recorded
                                // under, and a different current name means the counter now
                                // reports the same process under another instance name.
                                String[] oldInstNames = mapInnerPid.Keys.ToArray<String>();
                                if (oldInstNames.Length != 0 && !oldInstNames[0].Equals(arrKeyIdProc[ch]))
                                {
                                    pidStart = CmonUtils.getCurrentMilliSeconds();
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.infoLog(className, "Pid present Instance different", "Before - " + pidStart);
                                    }

                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Instance is not Matched. Old Instance Name = " + oldInstNames[0] + " New Instance Name" + arrKeyIdProc[ch] + " for PID (" + intPid + ")");
                                    }
                                    Dictionary<String, String> oldDict = null;
                                    // If the arguments cached under the old name belong, by their
                                    // "-pid", to a PID that already has that name marked ALIVE in
                                    // this refresh, then the entry now stored under the new name
                                    // is discarded. TryGetValue overwrites status, setting it to 0
                                    // when the name is missing, and that value is what the log
                                    // shows.
                                    if (dicInstanceCmdArgs.TryGetValue(oldInstNames[0], out oldDict))
                                    {
                                        // Convert.ToInt64 throws when "-pid" is not numeric, and
                                        // the index throws when it is missing; either one ends the
                                        // refresh in the outer catch.
                                        long pid = Convert.ToInt64(oldDict["-pid"]);
                                        Dictionary<String, byte> tempPidMap = null;
                                        if (pidMap.TryGetValue(pid, out tempPidMap))
                                        {
                                            byte status = MARK_DELETABLE;
                                            if (tempPidMap.TryGetValue(oldInstNames[0], out status) && status == ALIVE)
                                            {
                                                dicInstanceCmdArgs.Remove(arrKeyIdProc[ch]);
                                            }
                                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                            {
                                                CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Using Pid  = " + pid + " State of Instnaces (" + oldInstNames[0] + ") = " + status);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                        {
                                            CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Not Found old Instance = " + oldInstNames[0] + " in dicInstanceCmdArgs Map. for PID (" + intPid + ")");
                                        }
                                    }

                                    Dictionary<String, String> curDict = null;
                                    // When the old arguments exist and the new name already has an
                                    // entry, the old arguments are moved under the new name
                                    // without re-parsing. Otherwise the command line is parsed
                                    // again from the snapshot, and a failure is ignored, which
                                    // leaves the name without arguments. The old name's own entry
                                    // is not removed here.
                                    if (oldDict != null && dicInstanceCmdArgs.TryGetValue(arrKeyIdProc[ch], out  curDict))
                                    {
                                        dicInstanceCmdArgs.Remove(arrKeyIdProc[ch]);
                                        dicInstanceCmdArgs.Add(arrKeyIdProc[ch], oldDict);
                                        if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                        {
                                            CmonLogger.infoLog(className, "setInstanceWithCmdArgs", "Going to Remove and Add Instance current Instance = " + arrKeyIdProc[ch] + " from dicInstanceCmdArgs Map");
                                        }
                                    }
                                    else
                                    {
                                        setInstanceAndCmdline(intPid.ToString(), arrKeyIdProc[ch], mgmtPid);
                                    }

                                    // The inner map is reset to hold only the current name, which
                                    // keeps the one-name rule that oldInstNames[0] relies on.
                                    mapInnerPid.Clear();
                                    mapInnerPid.Add(arrKeyIdProc[ch], ALIVE);
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.infoLog(className, "Pid present Instance different ----  ", "After - " + (CmonUtils.getCurrentMilliSeconds() - pidStart));
                                    }
                                }
                                else if (oldInstNames.Length == 0)
                                {
                                    mapInnerPid.Add(arrKeyIdProc[ch], ALIVE);
                                }
                                // For an unchanged name, this re-marks the existing entry ALIVE so
                                // clearDeletableEntries keeps it; the pidMap assignment stores the
                                // same map object again.
                                mapInnerPid[arrKeyIdProc[ch]] = ALIVE;
                                pidMap[intPid] = mapInnerPid;
                            }
                        }
                        // Once "ID Process" has been handled, no other counter is needed.
                        break;
                    }
                }
                // This runs only if nothing above threw; after an exception, stale entries stay
                // until the next successful refresh marks and clears them.
                clearDeletableEntries();
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                {
                    printVectorList();
                }
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "setInstanceWithCmdArgs", "Exception : ", e);
            }
        }

        /// <summary>
        /// Debug dump of both maps. The instance names of one PID are joined as "Key = " pieces
        /// with no separator between them. Each instance has its own try, so one failure does not
        /// stop the rest.
        /// </summary>
        private void printVectorList()
        {
            CmonLogger.infoLog(className, "printVectorList", "-----Start Traverse pidMap");
            long[] pidKeys = pidMap.Keys.ToArray<long>();
            for (int i = 0; i < pidKeys.Length; i++)
            {
                Dictionary<String, byte> mapInnerPid = null;
                pidMap.TryGetValue(pidKeys[i], out mapInnerPid);
                if (mapInnerPid != null)
                {
                    String[] instKeys = mapInnerPid.Keys.ToArray<String>();
                    String instname = "";
                    for (int j = 0; j < instKeys.Length; j++)
                    {
                        instname += "Key = " + instKeys[j];
                    }
                    CmonLogger.infoLog(className, "printVectorList", "PID = " + pidKeys[i] + ", Instance Name = " + instname);
                }
                else
                {
                    CmonLogger.infoLog(className, "printVectorList", "PID = " + pidKeys[i] + ", Instance Name is not present");
                }
            }



            CmonLogger.infoLog(className, "printVectorList", "-----Start Traverse dicInstanceCmdArgs");
            String[] instKeys1 = dicInstanceCmdArgs.Keys.ToArray<String>();
            for (int i = 0; i < instKeys1.Length; i++)
            {
                Dictionary<String, String> mapInnerInstance = null;
                dicInstanceCmdArgs.TryGetValue(instKeys1[i], out mapInnerInstance);
                try
                {
                    if (mapInnerInstance != null)
                    {
                        String[] cmdLineArgs = mapInnerInstance.Keys.ToArray<String>();
                        String cmdLine = "";
                        for (int j = 0; j < cmdLineArgs.Length; j++)
                        {
                            cmdLine += "Key = " + cmdLineArgs[j] + ", Value = " + mapInnerInstance[cmdLineArgs[j]] + "\n";
                        }
                        CmonLogger.infoLog(className, "printVectorList", "InstanceName = " + instKeys1[i] + ", CommandLine = " + cmdLine);
                    }
                    else
                    {
                        CmonLogger.infoLog(className, "printVectorList", "InstanceName = " + instKeys1[i] + ", No Command Line arguments are present");
                    }
                }
                catch (Exception)
                {
                    CmonLogger.errorLog(className, "printVectorList", "InstanceName = " + instKeys1[i] + ", No Command Line arguments are present");
                }
            }
        }

        /// <summary>
        /// Loops over copied key arrays so that values can be overwritten inside the loop; an
        /// exception is logged and leaves the marking incomplete.
        /// </summary>
        private void setMarkDeletable()
        {
            try
            {
                long[] pidKeys = pidMap.Keys.ToArray<long>();
                for (int i = 0; i < pidKeys.Length; i++)
                {
                    Dictionary<String, byte> mapInnerPid = pidMap[pidKeys[i]];
                    String[] instKeys = mapInnerPid.Keys.ToArray<String>();
                    for (int j = 0; j < instKeys.Length; j++)
                    {
                        mapInnerPid[instKeys[j]] = MARK_DELETABLE;
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "setMarkDeletable", "Exception " + e.Message);
            }
        }

        /// <summary>
        /// Removes every PID whose name is still stale, and removes that name's arguments only when
        /// their "-pid" equals this PID, so a name already taken by another live process keeps its
        /// arguments. For example, if PID 100 is gone but name "x" now holds "-pid" "200", then
        /// pidMap loses 100 and "x" stays. The key arrays are copied because pidMap shrinks inside
        /// the loop.
        /// </summary>
        private void clearDeletableEntries()
        {
            try
            {
                long[] pidKeys = pidMap.Keys.ToArray<long>();
                for (int i = 0; i < pidKeys.Length; i++)
                {
                    Dictionary<String, byte> mapInnerPid = pidMap[pidKeys[i]];
                    String[] instKeys = mapInnerPid.Keys.ToArray<String>();
                    for (int j = 0; j < instKeys.Length; j++)
                    {
                        if (mapInnerPid[instKeys[j]].Equals(MARK_DELETABLE))
                        {
                            pidMap.Remove(pidKeys[i]);
                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                CmonLogger.infoLog(className, "clearDeletableEntries", "Going to remove PID = " + pidKeys[i] + " and instance = " + instKeys[j] + " from PID Map.");
                            }
                            Dictionary<String, String> dicMap = null;
                            if (dicInstanceCmdArgs.TryGetValue(instKeys[j], out dicMap))
                            {
                                String pidVal = "";
                                // TryGetValue leaves pidVal null when "-pid" is absent, so the
                                // comparison fails and the entry is kept.
                                dicMap.TryGetValue("-pid", out pidVal);
                                if (pidKeys[i].ToString().Equals(pidVal))
                                {
                                    dicInstanceCmdArgs.Remove(instKeys[j]);
                                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                                    {
                                        CmonLogger.infoLog(className, "clearDeletableEntries", "Going to remove Instance = " + instKeys[j] + " from dicInstanceCmdArgs");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CmonLogger.errorLog(className, "clearDeletableEntries", "Exception " + e.ToString());
            }
        }

        /// <summary>
        /// Looks up the PID string in the WMI snapshot and returns false, changing nothing, when it
        /// is absent. Otherwise it replaces the name's entry with freshly parsed arguments and
        /// returns true. It returns false if that step throws, and by then the old entry may
        /// already be gone.
        /// </summary>
        private bool setInstanceAndCmdline(String pid, String intanceName, Dictionary<String, String> mgmtPid)
        {
            String cmdLn = null;
            if (mgmtPid.TryGetValue(pid, out cmdLn))
            {
                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    CmonLogger.debugLog(className, "setInstanceAndCmdline", "Adding pid & commandLine in dicInstanceCmdArgs Pid = " + pid + ", Instance Name = " + intanceName);
                }
                try
                {
                    Dictionary<String, String> tmpMap = null;
                    if (dicInstanceCmdArgs.TryGetValue(intanceName, out tmpMap))
                    {
                        dicInstanceCmdArgs.Remove(intanceName);
                    }

                    if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    {
                        CmonLogger.debugLog(className, "setInstanceAndCmdline", "CommandLine for corresponding  PID : " + pid + " and instance Name = " + intanceName + ", CommandLine : " + cmdLn);
                    }
                    dicInstanceCmdArgs.Add(intanceName, getCommandArgs(pid, cmdLn));
                    return true;
                }
                catch (Exception e)
                {
                    CmonLogger.stackTraceLog(className, "setInstanceAndCmdline", "Exception Occurs : ", e);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Does the same job by scanning a WMI collection for a matching ProcessId. The name's
        /// existing entry is removed before CommandLine is checked, so a match with a null command
        /// line leaves the name with no arguments and returns false. It also returns false when no
        /// process matches.
        /// </summary>
        private bool setInstanceAndCmdline1(String pid, String intanceName, ManagementObjectCollection mgtObjCol)
        {
            foreach (System.Management.ManagementObject mgmtObj in mgtObjCol)
            {
                String strPid = mgmtObj.GetPropertyValue("ProcessId").ToString();
                if (pid.Equals(strPid))
                {
                    if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        CmonLogger.debugLog(className, "setInstanceAndCmdline", "Adding pid & commandLine in dicInstanceCmdArgs Pid = " + pid + ", Instance Name = " + intanceName);
                    }
                    try
                    {
                        Dictionary<String, String> tmpMap = null;
                        if (dicInstanceCmdArgs.TryGetValue(intanceName, out tmpMap))
                        {
                            dicInstanceCmdArgs.Remove(intanceName);
                        }
                        if (mgmtObj.GetPropertyValue("CommandLine") != null)
                        {
                            String cmdLn = mgmtObj.GetPropertyValue("CommandLine").ToString();
                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                CmonLogger.debugLog(className, "setInstanceAndCmdline", "CommandLine for corresponding  PID : " + pid + " and instance Name = " + intanceName + ", CommandLine : " + cmdLn);
                            }
                            dicInstanceCmdArgs.Add(intanceName, getCommandArgs(pid, cmdLn));
                            return true;
                        }
                        else
                        {
                            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                            {
                                CmonLogger.errorLog(className, "setInstanceAndCmdline", "CommandLine is not present corresponding to given PID : " + pid + " instance Name = " + intanceName);
                            }
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        CmonLogger.stackTraceLog(className, "setInstanceAndCmdline", "Exception Occurs : ", e);
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each token that starts with "-" and is not the last token takes the next token as its
        /// value, and that value token is then skipped even if it also starts with "-". For a
        /// repeated option, only the first value is kept. Example: the tokens "-a", "-b", "x",
        /// "-a", "y", "-c" give only "-a"→"-b". Here "x" is not an option, the second "-a" is
        /// ignored but still skips "y", and "-c" is last.
        /// </summary>
        private Dictionary<String, String> getCommandArgs(String strPid, String cmdLine)
        {
            Dictionary<String, String> cmdargs = new Dictionary<string, string>();
            try
            {
                if (cmdLine != null)
                {
                    List<String> splittedBySpace = CmonUtils.getCommandTokensList(cmdLine,seperator);
                    for (int i = 0; i < splittedBySpace.Count; i++)
                    {
                        String pattern = splittedBySpace[i];
                        if (!pattern.Equals("") && pattern.StartsWith("-") && i != splittedBySpace.Count - 1)
                        {
                            if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                            {
                                CmonLogger.debugLog(className, "getCommandArgs", "Storing the pattern and corresponding argument in dictionary. Pattern(Key) : " + pattern + " Argument(Value) : " + splittedBySpace[i + 1]);
                            }
                            String tmp = null;
                            if (!cmdargs.TryGetValue(pattern, out tmp))
                            {
                                cmdargs.Add(pattern, splittedBySpace[i + 1]);
                            }
                            i++;
                        }
                    }
                }
                // "-pid" is added last with the PID string, and a null command line gives only
                // this entry. If the command line already produced a "-pid" option, Add throws;
                // the exception is logged, and the returned map keeps the command line's value.
                cmdargs.Add("-pid", strPid);
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "getCommandArgs", "Exception occurs", e);
            }
            return cmdargs;
        }
    }
}
