using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using commonConnections.api;
using commonConnections.impl;
using CyreRa.common;
using CyreRa.tags;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyreRa.Tests
{
    // The agent's connection to its controller (NDC), against the stand-in controller stubs/FakeNdc.
    public class ControllerTests
    {
        private static readonly CmonConfig cmonConfig = new CmonConfig();
        private static readonly CmonUtils cmonUtils = new CmonUtils(cmonConfig, "ControllerTests");

        [Fact]
        public void AgentRegistersPollsAndFollowsAPushedReroute()
        {
            using (var ndc = new NdcStandIn(true))
            {
                ndc.AddScript("cmon_get_config_msg_resp:type=9;ndcHost=127.0.0.1;ndcPort=" + ndc.WsPort + ";protocolType=WS;clusterMode=1;");
                using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=0\nCONTROLLER=127.0.0.1:" + ndc.TcpPort
                    + "\nNDC_COMM_PROTOCOL=TCP\nTIER=T1\nINSTANCE=I1\nTAGS=team=inline:core\nNDC_GET_CONFIG_INTERVAL=1000\nNDC_ACK_TIMEOUT=1000\n"))
                {
                    home.Start();
                    Assert.True(ndc.WaitForLog(@"tcp#\d+ control < cmon_ctrl_msg_req:Server=[^;]*;tierName=T1;.*;instance=I1;.*;requestType=1;.*;tags=\{""team"":""core""\};"), ndc.ReadLog());
                    Assert.True(ndc.WaitForLog(@"tcp#\d+ control > cmon_get_config_msg_resp:type=9;"), ndc.ReadLog());
                    Assert.True(ndc.WaitForLog(@"ws#\d+ control < cmon_ctrl_msg_req:.*;requestType=2;"), ndc.ReadLog() + home.ReadLog());
                    Assert.True(ndc.WaitForLog(@"ws#\d+ control > cmon_get_config_msg_resp:type=0;", 2), ndc.ReadLog());
                }
            }
        }

        [Fact]
        public void TagsResolveToJsonOfTheirExactValues()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "ZONEQ_OLD=wrong\nZONEQ=right\n");
                JObject tags = JObject.Parse(new TagProcessor().processTags(@"dir=inline:C\logs,zone=nds:ZONEQ:" + HttpUtility.UrlEncode(file), 1));
                Assert.Equal(new[] { @"C\logs", "right" }, new[] { (string)tags["dir"], (string)tags["zone"] });
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static NDCServerInfo Primary(int port)
        {
            return new NDCServerInfo(new NDCServerAddress("127.0.0.1", port, NDCServerAddress.PRIMARY, false));
        }

        private static ServerAgentMessageParser Parser(NDCServerInfo info, ServerAgentHelper helper)
        {
            return new ServerAgentMessageParser(info, cmonUtils, cmonConfig, helper);
        }

        [Fact]
        public void RegistrationRepliesParseToTheirMessages()
        {
            ServerAgentMessageParser parser = Parser(Primary(7892), new ServerAgentHelper(cmonConfig, cmonUtils));

            var info = Assert.IsType<NDCServerInfoMessage>(parser.parseMessage("cmon_ctrl_msg_rep:tierName=T2;serverHost=fe80::1;instance=I2;clusterMode=1"));
            Assert.Equal(new[] { "T2", "fe80::1", "I2" }, new[] { info.TierName, info.ServerName, info.IntanceName });
            Assert.Equal(1, info.getClusterMode());

            var saas = Assert.IsType<NDCSaasMessage>(parser.parseMessage("qualatra_saas_auth_agent_msg_rep:status=0;authtoken=tok;projName=p;protocol=ws;protoVer=2;host=10.0.0.5;port=7894;"));
            Assert.Equal(new object[] { "WS", "2" }, new object[] { saas.getProtocol(), saas.getProtoVer() });
            var refused = Assert.IsType<NDCSaasMessage>(parser.parseMessage("qualatra_saas_auth_agent_msg_rep:status=1;errorcode=3;errormsg=bad key;"));
            Assert.Equal(new object[] { 1, 3, "bad key" }, new object[] { (int)refused.getStatusCode(), (int)refused.getErrorCode(), refused.getErrorMsg() });

            Assert.Null(parser.parseMessage("cmon_unknown_rep:x=1;"));
        }

        [Fact]
        public void ConfigRepliesParseByType()
        {
            ServerAgentMessageParser parser = Parser(Primary(7892), new ServerAgentHelper(cmonConfig, cmonUtils));
            NDCResponseMessage Parse(string body) => parser.parseMessage("cmon_get_config_msg_resp:" + body);

            Assert.IsType<NDCEmptyMessage>(Parse("type=0;"));

            var start = Assert.IsType<NDCTestRunMessage>(Parse("type=1;TR=1234;StartPartition=3;interval=10000;"));
            Assert.Equal(new object[] { "1234", 3L, 10000L }, new object[] { start.getTestRun(), start.getPartitionId(), start.getProgressInterval() });

            var config = Assert.IsType<NDCMonitorConfigMessage>(Parse("type=2;TR=1234;StartPartition=3;interval=5000;msg=cm_a:MON_ID=1;"));
            Assert.Equal(new object[] { 5000L, 1 }, new object[] { config.getProgressInterval(), config.getMonitorList().Count });
            var endMonitor = Assert.IsType<NDCEndMonitorMessage>(Parse("type=4;TR=1234;StartPartition=3;Mon_idx=7;msg=end_monitor;"));
            Assert.Equal("7", endMonitor.getMonitorID());

            var partition = Assert.IsType<NDCPartitionSwitchMessage>(Parse("type=3;TR=1234;StartPartition=3;Partition=4;"));
            Assert.Equal(new object[] { "1234", 3L, 4L }, new object[] { partition.getTestRun(), partition.getPartitionId(), partition.getNewPartitonId() });

            Assert.Equal("1234_3", Assert.IsType<NDCEndTestMessage>(Parse("type=5;TR=1234;StartPartition=3;")).getTestRunKey());
            Assert.Equal("77", Assert.IsType<NDCRunCommandMessage>(Parse("type=6;req_id=77;")).RequestId);
            Assert.Equal(new[] { "1234_3", "99_1" }, Assert.IsType<RunningTestInfoMessage>(Parse("type=7;msg=1234_3,99_1,bad;")).getRunningTestList());

            Assert.Null(Parse("type=9;ndcHost=10.0.0.2;ndcPort=7895;protocolType=UDP;"));
            Assert.Null(Parse("type=8;"));
        }

        [Fact]
        public void ControllerRepliesSwitchBetweenPrimaryBackupAssignedAndSaas()
        {
            var helper = new ServerAgentHelper(cmonConfig, cmonUtils);
            NDCServerInfo info = Primary(7892);
            info.addBackupNDCAddress(new NDCServerAddress("127.0.0.1", 7893, NDCServerAddress.BACKUP, false));
            helper.getControllerAddressMap().TryAdd("127.0.0.1:7892", info);
            ServerAgentMessageParser parser = Parser(info, helper);
            var handler = new NDCResponseMessageHandler(info, helper, new TestRunObserver(info, helper), cmonConfig, cmonUtils);
            Assert.Equal(new object[] { 3, 60000L }, new object[] { info.getNDCRetryPolicy().getRetryCount(), info.getNDCRetryPolicy().getTimeInterval() });

            // state=0: this controller is not the active one, so the other of primary/backup, with the retry policy given
            Assert.Equal(ServerAgentStatus.CONNECTION_RETRY, handler.updateNDCServerInfo(parser.parseMessage("cmon_ctrl_msg_resp:result=OK;state=0;retryPolicy=5%2;"), ""));
            Assert.Equal("127.0.0.1:7893", info.getNDCAddressByConnectingMode());
            Assert.True(helper.getControllerAddressMap().ContainsKey("127.0.0.1:7893"));
            Assert.Equal(new object[] { 5, 2000L }, new object[] { info.getNDCRetryPolicy().getRetryCount(), info.getNDCRetryPolicy().getTimeInterval() });
            Assert.Equal(ServerAgentStatus.CONNECTION_RETRY, handler.updateNDCServerInfo(parser.parseMessage("cmon_ctrl_msg_resp:result=OK;state=0;"), ""));
            Assert.Equal("127.0.0.1:7892", info.getNDCAddressByConnectingMode());
            Assert.Equal(ServerAgentStatus.COMPLETED, handler.updateNDCServerInfo(parser.parseMessage("cmon_ctrl_msg_resp:result=OK;state=1;"), ""));

            handler.handleBlackListMessage(parser.parseMessage("cmon_get_config_msg_resp:type=10;clusterMode=0;retryPolicy=7%4;"), "");
            Assert.Equal(new object[] { 7, 4000L }, new object[] { info.getNDCRetryPolicy().getRetryCount(), info.getNDCRetryPolicy().getTimeInterval() });

            // reroute in cluster mode: the assigned controller over its protocol, as a secondary connection; cluster mode off: back to the master
            Assert.Equal(ServerAgentStatus.REROUTE_CONNECTION, handler.handleRerouteMessage(parser.parseMessage("cmon_get_config_msg_resp:type=9;ndcHost=127.0.0.2;ndcPort=7894;protocolType=WS;clusterMode=1;"), helper, ""));
            Assert.Equal(new object[] { "127.0.0.2:7894", NDCServerInfo.SECONDARY_CONN_REQUEST, "WS" }, new object[] { info.getNDCAddressByConnectingMode(), info.getConnectionRequestType(), helper.getConnectionType() });
            Assert.Equal(ServerAgentStatus.REROUTE_CONNECTION, handler.handleRerouteMessage(parser.parseMessage("cmon_get_config_msg_resp:type=9;ndcHost=127.0.0.2;ndcPort=7894;protocolType=TCP;clusterMode=0;"), helper, ""));
            Assert.Equal(new object[] { "127.0.0.1:7892", NDCServerInfo.MASTER_CONN_REQUEST }, new object[] { info.getNDCAddressByConnectingMode(), info.getConnectionRequestType() });

            // SaaS: the SaaS controller's reply names the main controller and the token to register with
            var saasInfo = new NDCServerInfo(new NDCServerAddress("127.0.0.1", 7896, NDCServerAddress.SAAS, false));
            var saasHandler = new NDCResponseMessageHandler(saasInfo, helper, new TestRunObserver(saasInfo, helper), cmonConfig, cmonUtils);
            Assert.Equal(ServerAgentStatus.CONNECTION_RETRY, saasHandler.switchFromSaasToMainNDC(Parser(saasInfo, helper).parseMessage(
                "qualatra_saas_auth_agent_msg_rep:status=0;authtoken=tok;protocol=TCP;host=127.0.0.3;port=7897;"), ""));
            Assert.Equal(new object[] { "127.0.0.3:7897", "tok", "TCP" }, new object[] { saasInfo.getNDCAddressByConnectingMode(), helper.getAuthToken(), helper.getConnectionType() });
        }

        [Fact]
        public void SocketConnectionTakesAQuietControllerAsATimeOutKeepsBytesAfterALineAndSendsOnlyTheGivenLength()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                Connection connection = AgentConnectionFactory.getInstance().createConnectionInstance(ConnectionType.SOCKET, ConnectionSubType.CONTROL);
                Assert.Equal(Constants.SUCCESS, connection.connect(new ConnectionInfo("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false)));
                connection.setConnectionTimeOut(300);
                using (TcpClient controller = listener.AcceptTcpClient())
                {
                    var e = Assert.Throws<ConnectionException>(() => connection.readResponseLine());
                    Assert.Equal(ConnectionError.ConnectionErrorEnum.SOCKET_TIME_OUT, e.getError());
                    byte[] line = Encoding.ASCII.GetBytes("cmon_get_config_msg_resp:type=0;\n");
                    controller.GetStream().Write(line, 0, line.Length);
                    Assert.Equal("cmon_get_config_msg_resp:type=0;", connection.readResponseLine());

                    // a file transfer: its command line and the file's bytes in one write, the bytes read raw after the line
                    byte[] file = Encoding.ASCII.GetBytes("FTPFile:x:5\nhello");
                    controller.GetStream().Write(file, 0, file.Length);
                    Assert.Equal("FTPFile:x:5", connection.readResponseLine());
                    byte[] data = new byte[5];
                    Assert.Equal(5, connection.readResponse(data));
                    Assert.Equal("hello", Encoding.ASCII.GetString(data));

                    connection.sendRequest(Encoding.ASCII.GetBytes("cmon_get_config_msg_req\nrest of the buffer"), 24);
                    connection.closeConnection();
                    Assert.Equal("cmon_get_config_msg_req\n", new StreamReader(controller.GetStream()).ReadToEnd());
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
