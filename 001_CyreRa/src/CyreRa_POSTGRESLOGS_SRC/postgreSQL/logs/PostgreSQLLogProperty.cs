/*
 * Holds the settings for one log source: file name and path, read interval, rollover time, split
 * character, server name, log type, size, plan flag and a configuration string. Only the interval
 * is supplied at construction. Every other field starts at the default written here and changes
 * only through its setter, and no setter checks its value.
 */
using log4net;
using log4net.Config;

namespace CyreRa.postgreSQL.logs
{
	public class PostgreSQLLogProperty
	{
		/// <summary>
		/// Fixed at 1000; unlike the factor in PostgreSQLLogMetricInfo, it has no setter.
		/// </summary>
		private const int KBToBytes = 1000;
		private string logType = "Space";
		private string serverName = "";
		private bool isPlanEnable = true;
		/// <summary>
		/// Stored as given; nothing in this class scales it by KBToBytes.
		/// </summary>
		private int size = 500000;
		private long interval = 10000;
		/// <summary>
		/// Defaults to a single space character.
		/// </summary>
		private char spiltBy = ' ';
		private string fileNameWithPath = "";
		private long fileRollOverTime = 10000;
		private string fileName = "";
		private string filePath = "";
		private string config = "";

		/// <summary>
		/// Sets only the interval, replacing the 10000 default on the field.
		/// </summary>
		public PostgreSQLLogProperty(long interval)
		{
			this.interval = interval;
		}

		public virtual string getFilePath()
		{
			return filePath;
		}

		public virtual void setFilePath(string filePath)
		{
			this.filePath = filePath;
		}

		public virtual string getFileName()
		{
			return fileName;
		}

		public virtual void setFileName(string fileName)
		{
			this.fileName = fileName;
		}

		public virtual void setInterval(long interval)
		{
			this.interval = interval;
		}

		public virtual long getInterval()
		{
			return interval;
		}

		public virtual long getFileRolloverTime()
		{
			return fileRollOverTime;
		}

		public virtual void setFileRolloverTime(long fileRollOverTime)
		{
			this.fileRollOverTime = fileRollOverTime;
		}

		public virtual string getFileNameWithPath()
		{
			return fileNameWithPath;
		}

		public virtual void setFileNameWithPath(string fileNameWithPath)
		{
			this.fileNameWithPath = fileNameWithPath;
		}

		public virtual char getSpiltBy()
		{
			return spiltBy;
		}

		public virtual void setSpiltBy(char spiltBy)
		{
			this.spiltBy = spiltBy;
		}
		public virtual string getServerName()
		{
			return serverName;
		}

		public virtual void setServerName(string serverName)
		{
			this.serverName = serverName;
		}

		public virtual string getLogType()
		{
			return logType;
		}

		public virtual void setLogType(string logType)
		{
			this.logType = logType;
		}

		public virtual bool getIsPlanEnable()
		{
			return isPlanEnable;
		}

		/// <summary>
		/// Paired with getIsPlanEnable, which returns this flag.
		/// </summary>
		public virtual void setPlanEnable(bool isPlanEnable)
		{
			this.isPlanEnable = isPlanEnable;
		}

		public virtual int getKBToBytes()
		{
			return KBToBytes;
		}

		public virtual int getSize()
		{
			return size;
		}

		public virtual void setSize(int size)
		{
			this.size = size;
		}

		public virtual string getConfig()
		{
			return config;
		}

		public virtual void setConfig(string config)
		{
			this.config = config;
		}

		/// <summary>
		/// Leaves out the interval, the rollover time and the file name and path fields.
		/// </summary>
		public override string ToString()
		{
			return "PosgreSQLProperty [logType=" + logType + ", isPlanEnable=" + isPlanEnable + ", KBToBytes=" + KBToBytes + ", size=" + size + ", serverName=" + serverName + ", spiltBy=" + spiltBy + ", config=" + config + "]";
		}
	}

}
