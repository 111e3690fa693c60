namespace CyreRa
{
	//Product monitor part of Monitor Executor. It is kept in its own file because LPS Monitor Executor reaches through
	//LPS Monitor Factory all product monitors (MSSQL, PostgreSQL access log, DB monitor, MongoDB): the build takes this
	//file in once those compile. Without it, Monitor Executor runs program monitors only.
	public partial class MonitorExecutor
	{
		partial void startLPSMonitor(ref bool isStarted)
		{
			CmonLogger.infoLog(className, "startLPSMonitor", "Starting product monitor. Monitor Id = " + monParameters.getMonitorId() + ", Args = " + monParameters.getCmdArgs());
			isStarted = new LPSMonExecutor(cmonUtils, monParameters, ndcServerInfo, testRunObserver, this, agentHelper).startMonitor();
		}
	}
}
