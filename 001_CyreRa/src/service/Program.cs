using System.IO;
using System.ServiceProcess;
using CyreRa.common;
using log4net;
using log4net.Config;

namespace CyreRa
{
    static class Program
    {
        // Entry point: loads <HOME>/sys/log4net.config and runs the service (mono-service on Unix).
        static void Main()
        {
            string home = new CmonConfig().getCmonWorkPath();
            GlobalContext.Properties["CmonHome"] = home;
            XmlConfigurator.Configure(new FileInfo(home + "sys" + Path.DirectorySeparatorChar + "log4net.config"));
            ServiceBase.Run(new CyreRaService());
        }
    }
}
