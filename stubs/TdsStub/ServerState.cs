// Stand-in for Microsoft SQL Server: what the server knows about itself, and the catalog views and DMVs made from it.
// Each statement reads the data file of the database it runs in (the bytes of its reply, the time it took) and writes
// its text to that database's log file; the checkpoint job of msdb moves the log into the data file every few seconds
// and leaves a row in msdb.dbo.sysjobhistory. Waits counted: ASYNC_NETWORK_IO (sending replies), WRITELOG (log writes),
// PREEMPTIVE_OS_AUTHENTICATIONOPS (logins).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TdsStub
{
    class Session
    {
        public int Spid;
        public string Login, Host, Program;
        public Db LoginDb, Db;
        public DateTime LoginTime, LastBatch;
        public long CpuUs, Reads, Writes;
        public bool Running;
    }

    class DbFile
    {
        public int Id;
        public string Name, Type;
        public long Reads, BytesRead, StallReadUs, Writes, BytesWritten, StallWriteUs, SizePages, DataPages;

        public long usedPages(Db db)
        {
            return Type == "LOG" ? (db.LogBytes + 8191) / 8192 : DataPages + db.Tables.Sum(t => t.pages());
        }
    }

    class Table
    {
        public long ObjectId;
        public string Name;
        public bool IsUser;
        public Func<long> Rows;
        public int RowBytes;
        public long pages() { return (Rows() * RowBytes + 8191) / 8192 + 1; }
    }

    class Db
    {
        public int Id;
        public string Name, Recovery;
        public bool Offline;
        public DateTime Created;
        public DbFile Data, Log;
        public long LogBytes;
        public List<Table> Tables = new List<Table>();
        public IEnumerable<DbFile> files() { return new[] { Data, Log }; }
    }

    class QueryStat
    {
        public byte[] Hash;
        public long Count, WorkerUs, LastWorkerUs, ElapsedUs, LastElapsedUs, Reads, LastReads;
        public DateTime Created, Last;
    }

    class JobRun
    {
        public int InstanceId, RunDate, RunTime;
        public string Message;
    }

    class ServerState
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        public readonly string Name, Version;
        private readonly Dictionary<string, string> logins;
        private readonly DateTime startTime = DateTime.Now;
        private readonly long startTicks = msTicks();
        private readonly List<Db> dbs = new List<Db>();
        private readonly List<Session> sessions = new List<Session>();
        private readonly Dictionary<string, QueryStat> queries = new Dictionary<string, QueryStat>();
        private readonly Dictionary<string, long[]> waits = new Dictionary<string, long[]>(); // tasks, us, max us
        private readonly List<JobRun> history = new List<JobRun>();
        private readonly Guid jobId = Guid.NewGuid();
        private long loginCount, logouts, batches, compilations;
        private int nextSpid = 51;

        public ServerState(string name, string version, Dictionary<string, string> logins)
        {
            Name = name;
            Version = version;
            this.logins = logins;
            foreach (string db in new[] { "master", "tempdb", "model", "msdb" })
                addDatabase(db, false);
            Db msdb = dbs[3];
            msdb.Tables.Add(new Table { ObjectId = 1013578649, Name = "sysjobs", IsUser = true, Rows = () => 1, RowBytes = 400 });
            msdb.Tables.Add(new Table { ObjectId = 1029578706, Name = "sysjobhistory", IsUser = true, Rows = () => history.Count, RowBytes = 200 });
            foreach (string w in new[] { "ASYNC_NETWORK_IO", "WRITELOG", "PREEMPTIVE_OS_AUTHENTICATIONOPS" })
                waits[w] = new long[3];
        }

        public void addDatabase(string name, bool offline)
        {
            var db = new Db { Id = dbs.Count + 1, Name = name, Offline = offline, Created = DateTime.Now, Recovery = dbs.Count == 2 || dbs.Count > 3 ? "FULL" : "SIMPLE" };
            string file = name == "tempdb" ? "temp" : name;
            db.Data = new DbFile { Id = 1, Name = name == "tempdb" ? "tempdev" : file, Type = "ROWS", SizePages = 1024, DataPages = 160 };
            db.Log = new DbFile { Id = 2, Name = name == "tempdb" ? "templog" : file + "_log", Type = "LOG", SizePages = 128 };
            db.Tables.Add(new Table { ObjectId = 5, Name = "sysrowsets", IsUser = false, Rows = () => db.Tables.Count, RowBytes = 100 });
            dbs.Add(db);
        }

        public int[] versionParts()
        {
            int[] v = Version.Split('.').Select(int.Parse).Concat(new[] { 0, 0, 0 }).ToArray();
            return new[] { v[0], v[1], v[2] };
        }

        public Db findDb(string name) { return dbs.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        public Db findDb(int id) { return dbs.FirstOrDefault(d => d.Id == id); }

        public Db openDb(string name)
        {
            Db db = findDb(name);
            if (db == null)
                throw new SqlError(911, 16, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            if (db.Offline)
                throw new SqlError(942, 14, "Database '" + db.Name + "' cannot be opened because it is offline.", 4);
            return db;
        }

        public Session login(string user, string password, string host, string program, string database, out string error)
        {
            lock (this)
            {
                string expected;
                error = "Login failed for user '" + user + "'.";
                if (!logins.TryGetValue(user, out expected) || expected != password)
                    return null;
                Db db = findDb(database);
                if (db == null || db.Offline)
                {
                    error = "Cannot open database \"" + database + "\" requested by the login. The login failed.";
                    return null;
                }
                var s = new Session { Spid = nextSpid++, Login = user, Host = host, Program = program, LoginDb = db, Db = db, LoginTime = DateTime.Now, LastBatch = DateTime.Now };
                sessions.Add(s);
                loginCount++;
                return s;
            }
        }

        public void endSession(Session s)
        {
            lock (this)
            {
                if (sessions.Remove(s))
                    logouts++;
            }
        }

        public void startRequest(Session s)
        {
            batches++;
            s.Running = true;
            s.LastBatch = DateTime.Now;
        }

        public void addWait(string type, Stopwatch watch)
        {
            long us = watch.ElapsedTicks * 1000000 / Stopwatch.Frequency;
            lock (this)
            {
                long[] w = waits[type];
                w[0]++;
                w[1] += us;
                w[2] = Math.Max(w[2], us);
            }
        }

        // After a SELECT: its plan-cache entry, the data file read of its database, its text written to the log
        public void recordStatement(Session s, string text, int requestBytes, int replyBytes, Stopwatch watch, int rowsScanned)
        {
            long us = watch.ElapsedTicks * 1000000 / Stopwatch.Frequency;
            QueryStat q;
            if (!queries.TryGetValue(text, out q))
            {
                compilations++;
                using (var sha = SHA1.Create())
                    q = queries[text] = new QueryStat { Hash = sha.ComputeHash(Encoding.Unicode.GetBytes(text)).Take(8).ToArray(), Created = DateTime.Now };
            }
            q.Count++;
            q.WorkerUs += us;
            q.ElapsedUs += us;
            q.LastWorkerUs = q.LastElapsedUs = us;
            q.Reads += rowsScanned;
            q.LastReads = rowsScanned;
            q.Last = DateTime.Now;
            Db db = s.Db;
            db.Data.Reads++;
            db.Data.BytesRead += replyBytes;
            db.Data.StallReadUs += us;
            var write = Stopwatch.StartNew();
            db.LogBytes += requestBytes;
            while (db.LogBytes > db.Log.SizePages * 8192)
                db.Log.SizePages += 64;
            db.Log.Writes++;
            db.Log.BytesWritten += requestBytes;
            db.Log.StallWriteUs += write.ElapsedTicks * 1000000 / Stopwatch.Frequency;
            addWait("WRITELOG", write);
            s.CpuUs += us;
            s.Reads++;
            s.Writes++;
        }

        // The msdb job: each online database's log is written into its data file and emptied
        public void runCheckpointJob()
        {
            lock (this)
            {
                long total = 0;
                int count = 0;
                foreach (Db db in dbs.Where(d => !d.Offline))
                {
                    total += db.LogBytes;
                    count++;
                    db.Data.Writes++;
                    db.Data.BytesWritten += db.LogBytes;
                    db.Data.DataPages += (db.LogBytes + 8191) / 8192;
                    while (db.Data.usedPages(db) > db.Data.SizePages)
                        db.Data.SizePages += db.Data.SizePages / 10;
                    db.LogBytes = 0;
                }
                DateTime now = DateTime.Now;
                history.Add(new JobRun
                {
                    InstanceId = history.Count + 1,
                    RunDate = now.Year * 10000 + now.Month * 100 + now.Day,
                    RunTime = now.Hour * 10000 + now.Minute * 100 + now.Second,
                    Message = "Checkpoint of " + count + " databases wrote " + total + " log bytes."
                });
            }
        }

        private static long msTicks()
        {
            try
            {
                return (long)(double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture) * 1000);
            }
            catch (IOException)
            {
                return Environment.TickCount & int.MaxValue;
            }
        }

        private static List<Column> cols(params object[] nameTypes)
        {
            var list = new List<Column>();
            for (int i = 0; i < nameTypes.Length; i += 2)
                list.Add(new Column((string)nameTypes[i], (SqlType)nameTypes[i + 1]));
            return list;
        }

        // The rows of a view (FROM [db.][schema.]name[(args)]) as seen by the session
        public List<object[]> view(Session s, string[] name, object[] args, out List<Column> columns)
        {
            string table = name[name.Length - 1].ToLowerInvariant(), schema = name.Length > 1 ? name[name.Length - 2].ToLowerInvariant() : "dbo";
            Db db = name.Length > 2 ? openDb(name[name.Length - 3]) : s.Db;
            var rows = new List<object[]>();
            SqlType nv128 = SqlType.nvarchar(128), nv60 = SqlType.nvarchar(60), nc128 = SqlType.nchar(128);
            columns = null;
            if (schema == "sys")
                switch (table)
                {
                    case "databases":
                        columns = cols("name", nv128, "database_id", SqlType.Int, "create_date", SqlType.DateTime, "state_desc", nv60, "recovery_model_desc", nv60);
                        foreach (Db d in dbs)
                            rows.Add(new object[] { d.Name, (long)d.Id, d.Created, d.Offline ? "OFFLINE" : "ONLINE", d.Recovery });
                        break;
                    case "sysprocesses":
                        columns = cols("spid", SqlType.SmallInt, "blocked", SqlType.SmallInt, "dbid", SqlType.SmallInt, "cpu", SqlType.Int, "physical_io", SqlType.BigInt,
                            "login_time", SqlType.DateTime, "last_batch", SqlType.DateTime, "status", SqlType.nchar(30), "hostname", nc128, "program_name", nc128,
                            "cmd", SqlType.nchar(32), "loginame", nc128);
                        foreach (Session x in sessions)
                            rows.Add(new object[] { (long)x.Spid, 0L, (long)x.Db.Id, x.CpuUs / 1000, x.Reads + x.Writes, x.LoginTime, x.LastBatch,
                                x.Running ? "runnable" : "sleeping", x.Host, x.Program, x.Running ? "SELECT" : "AWAITING COMMAND", x.Login });
                        break;
                    case "dm_exec_requests":
                        columns = cols("session_id", SqlType.SmallInt, "start_time", SqlType.DateTime, "status", SqlType.nvarchar(30), "command", SqlType.nvarchar(32),
                            "database_id", SqlType.SmallInt, "blocking_session_id", SqlType.SmallInt, "wait_type", nv60, "wait_time", SqlType.Int,
                            "wait_resource", SqlType.nvarchar(256), "cpu_time", SqlType.Int);
                        foreach (Session x in sessions.Where(x => x.Running))
                            rows.Add(new object[] { (long)x.Spid, x.LastBatch, "running", "SELECT", (long)x.Db.Id, 0L, null, 0L, "", x.CpuUs / 1000 });
                        break;
                    case "dm_os_performance_counters":
                        columns = cols("object_name", nc128, "counter_name", nc128, "instance_name", nc128, "cntr_value", SqlType.BigInt, "cntr_type", SqlType.Int);
                        string general = "SQLServer:General Statistics", sql = "SQLServer:SQL Statistics";
                        object[][] counters = {
                            new object[] { general, "User Connections", (long)sessions.Count, 65792L },
                            new object[] { general, "Logins/sec", loginCount, 272696576L },
                            new object[] { general, "Logouts/sec", logouts, 272696576L },
                            new object[] { general, "Processes blocked", 0L, 65792L },
                            new object[] { sql, "Batch Requests/sec", batches, 272696576L },
                            new object[] { sql, "SQL Compilations/sec", compilations, 272696576L },
                            new object[] { sql, "SQL Re-Compilations/sec", 0L, 272696576L } };
                        foreach (object[] c in counters)
                            rows.Add(new object[] { c[0], c[1], "", c[2], c[3] });
                        break;
                    case "dm_exec_query_stats":
                        columns = cols("query_hash", SqlType.varBinary(8), "creation_time", SqlType.DateTime, "last_execution_time", SqlType.DateTime, "execution_count", SqlType.BigInt,
                            "total_worker_time", SqlType.BigInt, "last_worker_time", SqlType.BigInt, "total_elapsed_time", SqlType.BigInt, "last_elapsed_time", SqlType.BigInt,
                            "total_logical_reads", SqlType.BigInt, "last_logical_reads", SqlType.BigInt);
                        foreach (QueryStat q in queries.Values)
                            rows.Add(new object[] { q.Hash, q.Created, q.Last, q.Count, q.WorkerUs, q.LastWorkerUs, q.ElapsedUs, q.LastElapsedUs, q.Reads, q.LastReads });
                        break;
                    case "dm_os_wait_stats":
                        columns = cols("wait_type", nv60, "waiting_tasks_count", SqlType.BigInt, "wait_time_ms", SqlType.BigInt, "max_wait_time_ms", SqlType.BigInt, "signal_wait_time_ms", SqlType.BigInt);
                        foreach (var w in waits)
                            rows.Add(new object[] { w.Key, w.Value[0], w.Value[1] / 1000, w.Value[2] / 1000, 0L });
                        break;
                    case "dm_os_sys_info":
                        columns = cols("cpu_count", SqlType.Int, "committed_kb", SqlType.BigInt, "ms_ticks", SqlType.BigInt, "sqlserver_start_time_ms_ticks", SqlType.BigInt,
                            "sqlserver_start_time", SqlType.DateTime);
                        rows.Add(new object[] { (long)Environment.ProcessorCount, Process.GetCurrentProcess().WorkingSet64 / 1024, msTicks(), startTicks, startTime });
                        break;
                    case "dm_io_virtual_file_stats":
                        columns = cols("database_id", SqlType.SmallInt, "file_id", SqlType.SmallInt, "sample_ms", SqlType.BigInt, "num_of_reads", SqlType.BigInt,
                            "num_of_bytes_read", SqlType.BigInt, "io_stall_read_ms", SqlType.BigInt, "num_of_writes", SqlType.BigInt, "num_of_bytes_written", SqlType.BigInt,
                            "io_stall_write_ms", SqlType.BigInt, "io_stall", SqlType.BigInt, "size_on_disk_bytes", SqlType.BigInt);
                        long sample = (long)(DateTime.Now - startTime).TotalMilliseconds;
                        foreach (Db d in dbs.Where(d => !d.Offline && (args.Length == 0 || args[0] == null || Convert.ToInt64(args[0]) == d.Id)))
                            foreach (DbFile f in d.files().Where(f => args.Length < 2 || args[1] == null || Convert.ToInt64(args[1]) == f.Id))
                                rows.Add(new object[] { (long)d.Id, (long)f.Id, sample, f.Reads, f.BytesRead, f.StallReadUs / 1000, f.Writes, f.BytesWritten,
                                    f.StallWriteUs / 1000, (f.StallReadUs + f.StallWriteUs) / 1000, f.SizePages * 8192 });
                        break;
                    case "database_files":
                        columns = cols("file_id", SqlType.Int, "type_desc", nv60, "name", nv128, "physical_name", SqlType.nvarchar(260), "state_desc", nv60,
                            "size", SqlType.Int, "max_size", SqlType.Int, "growth", SqlType.Int, "is_percent_growth", SqlType.Bit);
                        foreach (DbFile f in db.files())
                            rows.Add(new object[] { (long)f.Id, f.Type, f.Name, "/var/opt/mssql/data/" + f.Name + (f.Type == "LOG" ? ".ldf" : ".mdf"), "ONLINE",
                                f.SizePages, -1L, f.Type == "LOG" ? 64L : 10L, f.Type == "LOG" ? 0L : 1L });
                        break;
                    case "dm_db_log_space_usage":
                        columns = cols("database_id", SqlType.SmallInt, "total_log_size_in_bytes", SqlType.BigInt, "used_log_space_in_bytes", SqlType.BigInt, "used_log_space_in_percent", SqlType.Real);
                        rows.Add(new object[] { (long)db.Id, db.Log.SizePages * 8192, db.LogBytes, db.LogBytes * 100.0 / (db.Log.SizePages * 8192) });
                        break;
                    case "dm_db_partition_stats":
                        columns = cols("object_id", SqlType.Int, "index_id", SqlType.Int, "partition_number", SqlType.Int, "in_row_data_page_count", SqlType.BigInt,
                            "used_page_count", SqlType.BigInt, "reserved_page_count", SqlType.BigInt, "row_count", SqlType.BigInt);
                        foreach (Table t in db.Tables)
                            rows.Add(new object[] { t.ObjectId, 1L, 1L, t.pages() - 1, t.pages(), t.pages() + 1, t.Rows() });
                        break;
                }
            else if (schema == "dbo" && db.Name == "msdb" && table == "sysjobs")
            {
                columns = cols("job_id", SqlType.Guid, "name", nv128, "enabled", SqlType.TinyInt, "description", SqlType.nvarchar(512), "date_created", SqlType.DateTime);
                rows.Add(new object[] { jobId, "checkpoint", 1L, "Writes the log of each online database into its data file.", startTime });
            }
            else if (schema == "dbo" && db.Name == "msdb" && table == "sysjobhistory")
            {
                columns = cols("instance_id", SqlType.Int, "job_id", SqlType.Guid, "step_id", SqlType.Int, "step_name", nv128, "sql_message_id", SqlType.Int,
                    "sql_severity", SqlType.Int, "message", SqlType.nvarchar(4000), "run_status", SqlType.Int, "run_date", SqlType.Int, "run_time", SqlType.Int,
                    "run_duration", SqlType.Int, "server", nv128);
                foreach (JobRun r in history)
                    rows.Add(new object[] { (long)r.InstanceId, jobId, 1L, "checkpoint", 0L, 0L, r.Message, 1L, (long)r.RunDate, (long)r.RunTime, 0L, Name });
            }
            if (columns == null)
                throw new SqlError(208, 16, "Invalid object name '" + string.Join(".", name) + "'.");
            return rows;
        }
    }
}
