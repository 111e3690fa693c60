using System.ServiceProcess;
using System;
using System.Threading;
using System.Diagnostics;

namespace CyreRa
{
    public partial class CyreRaService : ServiceBase
    {
        System.Timers.Timer timer;
        private string[] ags;
        private static string className = "CyreRa";
        private CydeVo cydeVo;

        public CyreRaService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] ags)
        {
            this.ags = ags;
            timer = new System.Timers.Timer();
            timer.Interval = 3000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_tick);
            timer.Enabled = true;
        }

        private void timer_tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {                
                timer.Enabled = false;
                serviceRecovery();
                CmonLogger.infoLog(className, "onStart", "CyreRa Service started.");
                cydeVo = new CydeVo();
                cydeVo.cmonEnvFileRoute();
                cydeVo.Listener();
            }
            catch (Exception ex)
            {
                CmonLogger.stackTraceLog(className, "timer_tick", "", ex);
            }
        }

        private void serviceRecovery()
        {
            try
            {
                string serviceName = "CyreRa";
                int restartTime = 10000;

                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.UseShellExecute = true;
                processInfo.CreateNoWindow = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.FileName = "cmd.exe";
                processInfo.Arguments = string.Format("/c sc failure \"{0}\" reset= 86400 actions= restart/{1}/restart/{2}/restart/{3}", serviceName, restartTime, restartTime, restartTime);
                processInfo.Verb = "runas";
                Process.Start(processInfo);

                CmonLogger.infoLog(className, "onStart", "CyreRa Service recovery set successfully.");
            }
            catch (Exception) {
                CmonLogger.errorLog(className, "serviceRecovery", "Exception occurs to set Recovery in CyreRa Service.");
            }
        }

        protected override void OnStop()
        {
            timer.Enabled = false;
            CmonLogger.infoLog(className, "OnStop", "Service Stopped.");
            processKill("/F /IM GartaRixCmd.exe");
            processKill("/F /IM GartaRixCScript.exe");
            processKill("/F /IM CyreRa.exe");
            Environment.Exit(0);
        }

        protected override void OnShutdown()
        {
            CmonLogger.infoLog(className, "OnShutdown", "System is shutting down... So Service is going to Stop.");
            cydeVo.testRunMgr.killControlConn();
            CmonLogger.infoLog(className, "OnShutdown", "Service Stopped!");
            Environment.Exit(0);
        }

        private void processKill(string argu)
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.FileName = "taskkill";
                startInfo.Arguments = argu;
                startInfo.Verb = "runas";
                process.StartInfo = startInfo;
                process.Start();
            } 
            catch(Exception e)
            {
                CmonLogger.errorLog(className, "OnStop_processKill()", e.Message);
            }
        }
    }
}
