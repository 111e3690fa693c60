/*
 * Stores the cumulative execution count, CPU time and elapsed time from one sample and turns the
 * difference from a previous sample into a line of rates. printResult subtracts the earlier
 * totals, scales the executions to a per-minute figure using the sampling interval, and averages
 * the CPU and elapsed time per execution.
 */
using System;
using CyreRa.common;

namespace CyreRa
{
	public class MSSqlPerfStats : MSSQLModel
	{
	    private long totExec;
	    private long totCpuTime;
	    private long totalElapsedTime;
		private CmonUtils cmonUtils;
		private String separator = " ";
		/// <summary>
		/// Read as milliseconds per sample by the arithmetic in printResult; the constructor always
		/// overwrites the 10000 default.
		/// </summary>
		private long interval = 10 * 1000;

		public MSSqlPerfStats(long interval) : base()
		{
			this.interval = interval;
		}

	    public long getTotExec()
	    {
	        return totExec;
	    }

	    public void setTotExec(long totExec)
	    {
	        this.totExec = totExec;
	    }

	    public long getTotCpuTime()
	    {
	        return totCpuTime;
	    }

	    public void setTotCpuTime(long totCpuTime)
	    {
	        this.totCpuTime = totCpuTime;
	    }

	    public long getTotalElapsedTime()
	    {
	        return totalElapsedTime;
	    }

	    public void setTotalElapsedTime(long totalElapsedTime)
	    {
	        this.totalElapsedTime = totalElapsedTime;
	    }

	    /// <summary>
	    /// With no previous model, or no new executions, all three values stay 0 and the result is
	    /// "0 0 0"; 50 new executions over an interval of 10000 give 300 per minute.
	    /// </summary>
	    public String printResult(MSSQLModel prevModel)
	    {
		    double execPerMin = 0;
		    double epsCpuTime = 0;
		    double epsElapsedTime = 0;

		    if (prevModel != null)
		    {
			    // The cast throws if prevModel is some other MSSQLModel type.
			    MSSqlPerfStats prev = (MSSqlPerfStats) prevModel;
			    long currExec = this.totExec - prev.getTotExec();
			    if (currExec > 0)
			    {
				    execPerMin = ((double)currExec * 60 * 1000)/ this.interval;
				    // The long division truncates before the /1000d, so a CPU delta of 1999 over 2
				    // executions gives 999 and then 0.999.
				    epsCpuTime = ((this.totCpuTime - prev.getTotCpuTime())/ currExec)/1000d;
				    epsElapsedTime = ((this.totalElapsedTime - prev.getTotalElapsedTime())/currExec)/1000d;
			    }
		    }
			return (execPerMin.ToString() + separator + epsCpuTime + separator + epsElapsedTime);
	    }

	    public String tostring()
	    {
		    return "MSSqlPerfStats [totExec=" + totExec + ", totCpuTime=" + totCpuTime + ", totalElapsedTime=" + totalElapsedTime + "]";
	    }
	}
}
