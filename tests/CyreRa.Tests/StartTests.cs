using System.IO;
using CyreRa.common;
using Xunit;

namespace CyreRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServiceStartsWithItsManagersAndStopsOnKill()
        {
            using (var home = new AgentHome("DEBUG_LEVEL=1\nENABLE_LISTEN=0\nPORT=7891\n"))
            {
                home.Start();
                Assert.True(home.WaitForLog("CyreRa Service started"), home.ReadLog());
                Assert.True(home.WaitForLog("Start Test Manager"), home.ReadLog());
                Assert.True(home.WaitForLog("Starting Server Agent Manager"), home.ReadLog());
                Assert.True(home.Stop(), "the agent did not end on kill");
                Assert.Contains("Service Stopped.", home.ReadLog());
            }
        }

        [Fact]
        public void CmonEnvSettingsApplyAndAnInvalidPortFallsBack()
        {
            string sys = new CmonConfig().getCmonWorkPath() + "sys";
            Directory.CreateDirectory(sys);
            string env = Path.Combine(sys, "cmon.env");
            int level = CmonLogger.debugLevel;
            try
            {
                File.WriteAllText(env, "#PORT=1\nDEBUG_LEVEL=3\nENABLE_LISTEN=1\nPORT=7999\n");
                new CydeVo().cmonEnvFileRoute();
                Assert.Equal(7999, CydeVo.port);
                Assert.True(CydeVo.isListenModeEnabled);
                Assert.Equal(3, CmonLogger.debugLevel);

                File.WriteAllText(env, "ENABLE_LISTEN=0\nPORT=70000\n");
                new CydeVo().cmonEnvFileRoute();
                Assert.Equal(7891, CydeVo.port);
                Assert.False(CydeVo.isListenModeEnabled);
            }
            finally
            {
                File.Delete(env);
                CmonLogger.debugLevel = level;
                CydeVo.port = 7891;
                CydeVo.isListenModeEnabled = false;
            }
        }
    }
}
