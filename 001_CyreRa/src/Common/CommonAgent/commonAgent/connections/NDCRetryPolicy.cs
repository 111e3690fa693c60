namespace CyreRa
{
	/// <summary>
	/// Retry policy of the connection to an NDC: the number of immediate connection retries (each after the pause interval)
	/// before the agent waits the retry time interval, or switches to the other NDC (backup, assigned, SaaS).
	/// The controller can change the count and the interval (retryPolicy=count%seconds in the status, reroute and black list messages).
	/// </summary>
	public class NDCRetryPolicy
	{
		public const int DEFAULT_RETRY_COUNT = 3;
		public const long DEFAULT_TIME_INTERVAL = 60000L;   // ms
		public const long DEFAULT_PAUSE_INTERVAL = 1000L;   // ms

		private int retryCount = DEFAULT_RETRY_COUNT;
		private long timeInterval = DEFAULT_TIME_INTERVAL;
		private long pauseInterval = DEFAULT_PAUSE_INTERVAL;

		public NDCRetryPolicy()
		{
		}

		public int getRetryCount()
		{
			return retryCount;
		}

		public void setRetryCount(int retryCount)
		{
			this.retryCount = retryCount;
		}

		/// <returns> retry time interval in milliseconds </returns>
		public long getTimeInterval()
		{
			return timeInterval;
		}

		public void setTimeInterval(long timeInterval)
		{
			this.timeInterval = timeInterval;
		}

		/// <returns> pause between two immediate retries in milliseconds </returns>
		public long getPauseInterval()
		{
			return pauseInterval;
		}

		public override string ToString()
		{
			return "NDCRetryPolicy [Retry Count=" + retryCount + ", Time Interval=" + timeInterval + " ms, Pause Interval=" + pauseInterval + " ms]";
		}
	}
}
