using System;
using System.Diagnostics;
using MySql.Data.MySqlClient;
using Npgsql;

namespace CyreRa.Tests
{
    // The servers of the DB monitor tests (.ci/run starts them): PostgreSQL on 127.0.0.1:5432 (postgres/postgres) and
    // MariaDB on 127.0.0.1:3306 (cyrera/cyrera). Each test makes its own database.
    public static class TestDatabases
    {
        public static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static object Pg(string db, string sql)
        {
            using (var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false;Database=" + db))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }

        public static string CreatePg(string prefix)
        {
            string db = NewName(prefix);
            Pg("postgres", "CREATE DATABASE " + db);
            return db;
        }

        public static void DropPg(string db)
        {
            Pg("postgres", "DROP DATABASE IF EXISTS " + db + " WITH (FORCE)");
        }

        // a statement run with psql (the simple query protocol, logged as "statement: ...")
        public static void Psql(string db, string sql)
        {
            var psi = new ProcessStartInfo("psql", "-h 127.0.0.1 -U postgres -d " + db + " -qAtc \"" + sql + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PGPASSWORD"] = "postgres";
            using (Process p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("psql failed: " + sql);
            }
        }

        public static object My(string sql)
        {
            using (var conn = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=cyrera;Pwd=cyrera;Pooling=false"))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }
    }
}
