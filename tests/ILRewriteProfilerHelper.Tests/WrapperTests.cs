using System;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Callouts;
using Npgsql;
using Xunit;

namespace ILRewriteProfilerHelper.Tests
{
    // The Callouts wrappers stand in for the calls they wrap: they must give the caller what the target gives.
    public class WrapperTests
    {
        [Fact]
        public async Task HttpClientKeepsTheStatusAndRethrowsTheError()
        {
            using var server = new LocalServer();
            using var client = new HttpClient();
            IntPtr tx = Bridge.StartTransaction("/http-client");
            long mark = Bridge.Mark();

            var failed = await HttpClientCallout.SendAsyncInternal(client, new HttpRequestMessage(HttpMethod.Get, server.Url + "fail"), 0, 0, (int)Bridge.HttpClientSend);
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            var refused = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + LocalServer.FreePort() + "/");
            await Assert.ThrowsAsync<HttpRequestException>(() => HttpClientCallout.SendAsyncInternal(client, refused, 0, 0, (int)Bridge.HttpClientSend));

            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Net.Http.HttpClient.SendAsync" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Net.Http.HttpClient.SendAsync", "calloutdone=1" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Net.Http.HttpClient.SendAsync" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Net.Http.HttpClient.SendAsync" });
            NativeMethods.freeTLSData(tx);
        }

        [Fact]
        public void HttpWebRequestKeepsTheStatusAndRethrowsTheServersError()
        {
            using var server = new LocalServer();
            IntPtr tx = Bridge.StartTransaction("/http-web-request");
            long mark = Bridge.Mark();

            var ok = (HttpWebResponse)HttpWebRequestCallout.GetResponse(WebRequest.CreateHttp(server.Url + "ok"), 0, 0, (int)Bridge.HttpWebRequestGetResponse);
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            ok.Dispose();
            var error = Assert.Throws<WebException>(() => HttpWebRequestCallout.GetResponse(WebRequest.CreateHttp(server.Url + "missing"), 0, 0, (int)Bridge.HttpWebRequestGetResponse));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);

            int port = new Uri(server.Url).Port;
            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Net.HttpWebRequest.GetResponse" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Net.HttpWebRequest.GetResponse", "url=http|127.0.0.1|" + port + "|127.0.0.1:" + port + "/ok" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Net.HttpWebRequest.GetResponse", "/missing" });
            NativeMethods.freeTLSData(tx);
        }

        // Needs the PostgreSQL server of Pg.ConnectionString.
        [Fact]
        public void NpgsqlIDbCommandAndDbCommandRunTheQueryAndReturnItsRows()
        {
            using var connection = new NpgsqlConnection(Pg.ConnectionString);
            connection.Open();
            IntPtr tx = Bridge.StartTransaction("/db");
            long mark = Bridge.Mark();
            const string query = "select g from generate_series(1, 3) g";

            using (var reader = (DbDataReader)NpgsqlCallout.ExecuteReader(new NpgsqlCommand(query, connection), 0, 0, (int)Bridge.NpgsqlExecuteReader))
                Assert.Equal(3, Count(reader));
            using (var reader = (IDataReader)IDbCommandCallout.ExecuteReader(new NpgsqlCommand(query, connection), 0, 0, (int)Bridge.IDbExecuteReader))
                Assert.Equal(3, Count(reader));
            using (var reader = (DbDataReader)DbCommandCallout.ExecuteDbDataReader(new NpgsqlCommand(query, connection), (int)CommandBehavior.Default, 0, 0, (int)Bridge.DbExecuteDbDataReader))
                Assert.Equal(3, Count(reader));
            Assert.Equal(42, DbCommandCallout.ExecuteScalar(new NpgsqlCommand("select 42", connection), 0, 0, (int)Bridge.DbExecuteScalar));
            Assert.Throws<PostgresException>(() => NpgsqlCallout.ExecuteReader(new NpgsqlCommand("select * from no_such_table", connection), 0, 0, (int)Bridge.NpgsqlExecuteReader));
            Assert.Throws<PostgresException>(() => IDbCommandCallout.ExecuteReader(new NpgsqlCommand("select * from no_such_table", connection), 0, 0, (int)Bridge.IDbExecuteReader));
            Assert.Throws<PostgresException>(() => DbCommandCallout.ExecuteScalar(new NpgsqlCommand("select * from no_such_table", connection), 0, 0, (int)Bridge.DbExecuteScalar));

            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_BridgeCore", "ENTRY Npgsql.NpgsqlCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "EXIT Npgsql.NpgsqlCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Data.IDbCommand.ExecuteReader", "url=" + query },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Data.IDbCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Data.Common.DbCommand.ExecuteDbDataReader" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Data.Common.DbCommand.ExecuteDbDataReader" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Data.Common.DbCommand.ExecuteScalar", "url=select 42" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Data.Common.DbCommand.ExecuteScalar" },
                new[] { "SendToNDC_BridgeCore", "ENTRY Npgsql.NpgsqlCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "EXIT Npgsql.NpgsqlCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Data.IDbCommand.ExecuteReader", "url=select * from no_such_table" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Data.IDbCommand.ExecuteReader" },
                new[] { "SendToNDC_BridgeCore", "ENTRY System.Data.Common.DbCommand.ExecuteScalar", "url=select * from no_such_table" },
                new[] { "SendToNDC_BridgeCore", "EXIT System.Data.Common.DbCommand.ExecuteScalar" });
            NativeMethods.freeTLSData(tx);
        }

        // No server: each wrapper must reach the client's own method, which refuses a command without a connection.
        [Fact]
        public void SqlCommandAndOracleCommandCallTheClientsMethod()
        {
            IntPtr tx = Bridge.StartTransaction("/sql");
            long mark = Bridge.Mark();
            var sql = new Microsoft.Data.SqlClient.SqlCommand("select name from sys.tables");
            int info = (int)Bridge.SqlExecuteReader;

            ClientRefuses(() => SqlCommandCallout.RunExecuteReader(sql, (int)CommandBehavior.Default, 0, true, "ExecuteReader", 0, 0, (int)Bridge.SqlRunExecuteReader));
            ClientRefuses(() => SqlCommandCallout.ExecuteReader(sql, 0, 0, info));
            ClientRefuses(() => SqlCommandCallout.ExecuteReaderWithBehavior(sql, (int)CommandBehavior.SingleRow, 0, 0, info));
            ClientRefuses(() => SqlCommandCallout.ExecuteScalar(sql, 0, 0, info));
            ClientRefuses(() => SqlCommandCallout.ExecuteNonQuery(sql, 0, 0, info));
            ClientRefuses(() => OracleCommandCallout.ExecuteReader(new Oracle.ManagedDataAccess.Client.OracleCommand("select 1 from dual"), 0, 0, (int)Bridge.OracleExecuteReader));

            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_BridgeCore", "ENTRY Microsoft.Data.SqlClient.SqlCommand.RunExecuteReader", "url=select name from sys.tables", "betype=1" },
                new[] { "SendToNDC_BridgeCore", "ENTRY Microsoft.Data.SqlClient.SqlCommand.ExecuteReader", "url=select name from sys.tables" },
                new[] { "SendToNDC_BridgeCore", "ENTRY Oracle.ManagedDataAccess.Client.OracleCommand.ExecuteReader", "url=select 1 from dual" });
            NativeMethods.freeTLSData(tx);
        }

        [Fact]
        public void CoreCalloutPassesTheCallersArguments()
        {
            IntPtr tx = Bridge.StartTransaction("/core");
            var sample = new Sample();

            CoreCallout.method2(sample, 7, 3, 0, 0, (long)Bridge.Plain);

            Assert.Equal(7, sample.A);
            NativeMethods.freeTLSData(NativeMethods.getTlsData_Bridge()); // the one method2 starts itself
            NativeMethods.freeTLSData(tx);
        }

        private sealed class Sample
        {
            public int A;
            public void method2(int a, int b) { A = a; }
        }

        private static void ClientRefuses(Func<object> call)
        {
            Assert.IsType<InvalidOperationException>(Record.Exception(call));
        }

        private static int Count(IDataReader reader)
        {
            int rows = 0;
            while (reader.Read())
                rows++;
            return rows;
        }
    }

    // The PostgreSQL server of the DB tests: the standard PG* variables, else postgres/postgres on 127.0.0.1:5432.
    static class Pg
    {
        public static string ConnectionString => new NpgsqlConnectionStringBuilder
        {
            Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1",
            Port = int.Parse(Environment.GetEnvironmentVariable("PGPORT") ?? "5432"),
            Username = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres",
            Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres",
            Database = Environment.GetEnvironmentVariable("PGDATABASE") ?? "postgres"
        }.ConnectionString;
    }
}
