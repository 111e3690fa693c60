using System;
using System.Diagnostics;
using System.Net.Http;
using Npgsql;
using Xunit;

namespace ILRewriteProfilerHelper.Tests
{
    public class RuleTests
    {
        // protocol|host|port|proto version|database|pool min|pool max|timeout|connection string|user|instance
        [Theory]
        [InlineData("Server=tcp:db1,1433;Database=shop;User Id=app;Password=secret", "tcp|db1|1433|NA|shop|NA|NA|NA|NA|app|NA")]
        [InlineData("Host=pg.local;Port=5433;Database=orders;Username=svc", "NA|pg.local|5433|NA|orders|NA|NA|NA|NA|NA|NA")]
        [InlineData(@"Data Source=sqlhost\SQLEXPRESS;Initial Catalog=crm;UID=sa", @"NA|sqlhost\SQLEXPRESS|NA|NA|crm|NA|NA|NA|NA|sa|NA")]
        public void SqlBackendName(string connectionString, string expected)
        {
            Assert.Equal(expected, NativeHelperBase.getBackendNameForSql(connectionString));
        }

        [Fact]
        public void OracleMqAndHttpBackendNames()
        {
            Assert.Equal("TCP|DBHOST|1521|NA|NA|NA|NA|NA|NA|scott|ORCL", NativeHelperBase.getBackendNameForOracle(
                "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=dbhost)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL)));User Id=scott;Password=tiger"));
            Assert.Equal("rabbit01|5672|15672|NA|NA|NA|NA|NA|NA|NA|NA", NativeHelperBase.getConnectionStringForMQ("Model(1),rabbit01:5672:15672/)"));

            var request = new HttpRequestMessage(HttpMethod.Get, "http://api.example.com:8080/v1/orders/42?full=1");
            Assert.Equal("http|api.example.com|8080|api.example.com:8080/v1/orders/42?full=1", NativeHelperBase.getBackendNameForHttpClient(request, 0));
            Assert.Equal("http://api.example.com:8080/v1/orders/", NativeHelperBase.getBackendNameForHttpClient(request, 3));
            Assert.Equal("https|example.com|NA|example.com/a", NativeHelperBase.getBackendNameForHttpClient(new HttpRequestMessage(HttpMethod.Get, "https://example.com/a"), 0));
        }

        [Fact]
        public void ParametersAreCapturedWithTheQuery()
        {
            var command = new NpgsqlCommand("select * from orders where id = @id and note = @note");
            command.Parameters.AddWithValue("id", 5);
            command.Parameters.AddWithValue("note", DBNull.Value).Value = null;
            Assert.Equal("id: 5\nnote: NULL", NativeHelperBase.GetParameterValueForPGSql(command));
            var sql = new Microsoft.Data.SqlClient.SqlCommand("select 1");
            sql.Parameters.AddWithValue("@day", "mon");
            Assert.Equal("@day: mon", NativeHelperBase.GetParameterValueForSql(sql, "Microsoft.Data.SqlClient.SqlParameterCollection"));

            // The handlers the profiler calls directly record the query, its parameters and the backend.
            IntPtr tx = Bridge.StartTransaction("/params");
            long mark = Bridge.Mark();
            object connection = new NpgsqlConnection("Host=pg.local;Port=5433;Database=orders");
            DBCalls.handleEntryCase_PG("Npgsql.NpgsqlConnection.Open", connection, ref tx, Bridge.NpgsqlExecuteReader, 0);
            DBCalls.handleEntryCase_PG("Npgsql.NpgsqlCommand.ExecuteReader", command, ref tx, Bridge.NpgsqlExecuteReader, 0);
            DBCalls.handleExitCase_PG("Npgsql.NpgsqlCommand.ExecuteReader", command, ref tx, Bridge.NpgsqlExecuteReader, 0, 10);
            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_Bridge", "ENTRY Npgsql.NpgsqlCommand.ExecuteReader", "url=" + command.CommandText, "params=id: 5\\nnote: NULL", "backend=NA|pg.local|5433|NA|orders|" },
                new[] { "SendToNDC_Bridge", "EXIT Npgsql.NpgsqlCommand.ExecuteReader", "backend=NA|pg.local|5433|NA|orders|" });

            mark = Bridge.Mark();
            object sqlConnection = new Microsoft.Data.SqlClient.SqlConnection("Server=tcp:db1,1433;Database=shop;User Id=app"), sqlCommand = sql, none = null;
            DBCalls.handleExitCase_SQL_CALLOUT("Microsoft.Data.SqlClient.SqlConnection.Open", ref sqlConnection, ref none, ref tx, Bridge.SqlExecuteReader, 0, 10, true);
            DBCalls.handleEntryCase_SQL_CALLOUT("Microsoft.Data.SqlClient.SqlCommand.ExecuteReader", ref sqlCommand, ref none, ref tx, Bridge.SqlExecuteReader, 0, true);
            Bridge.InOrder(Bridge.LinesSince(mark),
                new[] { "SendToNDC_Bridge", "ENTRY Microsoft.Data.SqlClient.SqlCommand.ExecuteReader", "url=select 1", "params=@day: mon", "backend=tcp|db1|1433|NA|shop|" });
            NativeMethods.freeTLSData(tx);
        }

        [Fact]
        public void UrlDecoding()
        {
            Assert.Equal("a b/c?d=é&e=%zz%4", HelperThreadLocal.UrlDecoder("a%20b%2Fc%3Fd=é&e=%zz%4"));
            Assert.Equal("café", HelperThreadLocal.UrlDecoder("caf%C3%A9"));
            Assert.Null(HelperThreadLocal.UrlDecoder(null));
        }

        [Fact]
        public void TopOfFlowpathMarksAnApplicationLine()
        {
            NativeMethods.setTlsData_Bridge(IntPtr.Zero);
            CallContext.SetData("TLSDATA", null);
            Assert.Null(ProfilerHelper.getapplicationtstring("outside a transaction"));
            IntPtr tx = Bridge.StartTransaction("/log");
            string mark = " [FP=" + Environment.ProcessId + "-";
            string line = ProfilerHelper.getapplicationtstring("order saved\n");
            Assert.StartsWith("order saved" + mark, line);
            Assert.EndsWith("]\n", line);
            Assert.EndsWith("]", ProfilerHelper.getapplicationtstring("order saved"));
            NativeMethods.freeTLSData(tx);
        }
    }
}
