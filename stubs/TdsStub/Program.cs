// Stand-in for Microsoft SQL Server, which cannot be had on this machine, for the MSSQL monitor (cm_mssql_db_stats and
// the mssql: one-shot). A TDS 7.4 server on 127.0.0.1 speaking what Mono's System.Data.SqlClient uses: pre-login
// without encryption, LOGIN7 with SQL logins, SQL batches, sp_executesql RPCs, result sets and errors (TdsServer.cs).
// It answers SELECTs by evaluating them (SqlEngine.cs) over the catalog views and DMVs it keeps from its own state
// (ServerState.cs): its name and version, uptime, logins and sessions, the batches and bytes it served, the waits and
// file I/O it counted, a checkpoint job in msdb, the databases it was told to hold. Nothing is keyed by query text.
// Run: mono TdsStub.exe [--port 1433] [--name NAME] [--version 15.0.2000.5] [--login user:password]...
//                       [--db name[:OFFLINE]]... [--job-interval seconds]
// Logins default to sa:sa. It prints "listening on <port>" once it accepts connections and runs until killed.
using System;
using System.Collections.Generic;
using System.Threading;

namespace TdsStub
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 1433, jobInterval = 5;
            string name = Environment.MachineName.ToUpperInvariant(), version = "15.0.2000.5";
            var logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var dbs = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(v); break;
                    case "--name": name = v; break;
                    case "--version": version = v; break;
                    case "--login": logins[v.Substring(0, v.IndexOf(':'))] = v.Substring(v.IndexOf(':') + 1); break;
                    case "--db": dbs.Add(v); break;
                    case "--job-interval": jobInterval = int.Parse(v); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (logins.Count == 0) logins["sa"] = "sa";
            var state = new ServerState(name, version, logins);
            foreach (string db in dbs)
                state.addDatabase(db.Split(':')[0], db.EndsWith(":OFFLINE", StringComparison.OrdinalIgnoreCase));
            var job = new Timer(_ => state.runCheckpointJob(), null, jobInterval * 1000, jobInterval * 1000);
            new TdsServer(state).run(port);
            GC.KeepAlive(job);
            return 0;
        }
    }
}
