/*
 * Reads command output line by line and pulls network statistics from two summary lines. A line
 * containing "Packets: Sent" gives the received count and the loss percentage; a line containing
 * "Minimum" gives the minimum, maximum and average delays. Parsing works by fixed character
 * offsets from known words. sendOutput then joins the five numbers into one space-separated line,
 * optionally prefixed with "0:vector|". The values live in fields, so a line that is missing or
 * fails to parse leaves the value from the previous parse, or 0.
 */
using System;
using System.IO;
using System.Text;

namespace CyreRa.monitor
{
	class MonitorUtility
	{
		String className = "MonitorUtility";
		private int totalPacketRcvd;
		private int packetLostPct;
		private int minNtwrkDelay;
		private int maxNtwrkDelay;
		private int avgNtwrkDelay;
		private String vector;

        /// <summary>
        /// vector may be null, in which case sendOutput omits the prefix.
        /// </summary>
        public MonitorUtility(String vector)
		{
			this.vector = vector;
		}

        /// <summary>
        /// Returns the formatted line, or the exception message if reading fails.
        /// </summary>
        public String parseOutput(StreamReader reader)
	    {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                CmonLogger.infoLog(className, "parseOutput", "Method called.");

		    try
	        {
                String output = "";
                while ((output = reader.ReadLine()) != null)
                {
                    // Lines are trimmed, so the offsets below count from the first non-blank
                    // character.
                    output = output.Trim();
                    if (!output.Equals(""))
                    {
                        if (output.IndexOf("Packets: Sent", StringComparison.Ordinal) > -1)
                        {
                            parseNtwrkPacketsInfo(output);
                        }

                        if (output.IndexOf("Minimum", StringComparison.Ordinal) > -1)
                        {
                            parseNetwrkDelayInfo(output);
                        }
                    }
                }

                return sendOutput();
	        }
		    catch (Exception e)
		    {
                CmonLogger.stackTraceLog (className, "parseOutput", "Exception : ", e);
		        return e.Message;
		    }
	    }

        private void parseNetwrkDelayInfo(String output)
	    {
	        try
	        {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    CmonLogger.infoLog(className, "parseNetwrkDelayInfo", "Method called.");

                // For "Minimum = 1ms, Maximum = 3ms, Average = 2ms", min is the text between "= "
                // and the first "ms", which is "1".
                minNtwrkDelay = Convert.ToInt32(output.Substring(output.IndexOf("=", StringComparison.Ordinal) + 2, output.IndexOf("ms", StringComparison.Ordinal) - (output.IndexOf("=", StringComparison.Ordinal) + 2)));

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog (className, "parseNetwrkDelayInfo", "minNetworkDelay Value Parsed from Command Output is " + minNtwrkDelay);

                // +10 skips "Maximum = ", and the -4 stops before "ms, " ahead of "Average",
                // giving "3".
                maxNtwrkDelay =
                    Convert.ToInt32(
                        output.Substring(
                            output.IndexOf("Maximum", StringComparison.Ordinal) + 10,
                            output.IndexOf("Average", StringComparison.Ordinal) - 4 -
                            (output.IndexOf("Maximum", StringComparison.Ordinal) + 10)));

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "parseNetwrkDelayInfo", "maxNetworkDelay Value Parsed from Command Output is " + maxNtwrkDelay);

                // +10 skips "Average = ", and dropping the last 2 characters removes "ms", giving
                // "2".
                avgNtwrkDelay =
                    Convert.ToInt32(
                        output.Substring(output.IndexOf("Average", StringComparison.Ordinal) + 10,
                            output.Length - 2 -
                            (output.IndexOf("Average", StringComparison.Ordinal) + 10)));

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "parseNetwrkDelayInfo", "avgNetworkDelay Value Parsed from Command Output is " + avgNtwrkDelay);
	        }
		    catch (Exception e)
		    {
                // A failed conversion is only logged; fields parsed before it keep their new
                // values.
                CmonLogger.stackTraceLog (className, "parseNetwrkDelayInfo", "Exception occurs", e);
		    }
	    }

	    private void parseNtwrkPacketsInfo(String output)
	    {
	        try
	        {
                if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                    CmonLogger.infoLog(className, "parseNtwrkPacketsInfo", "Method Called.");

                // For "Packets: Sent = 4, Received = 4, Lost = 0 (0% loss),": +11 skips "Received
                // = ", and -2 stops before ", Lost", giving "4".
                totalPacketRcvd =
                    Convert.ToInt32(
                        output.Substring(output.IndexOf("Received", StringComparison.Ordinal) + 11,
                            output.IndexOf("Lost", StringComparison.Ordinal) - 2 -
                            (output.IndexOf("Received", StringComparison.Ordinal) + 11)));

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "parseNtwrkPacketsInfo", "Total Recevied Packet : " + totalPacketRcvd);

                // Takes the text after "(" up to two characters before "loss", so "(0% loss" gives
                // "0" and "(25% loss" gives "25".
                packetLostPct =
                    Convert.ToInt32(
                        output.Substring(output.IndexOf("(", StringComparison.Ordinal) + 1,
                            output.IndexOf("loss", StringComparison.Ordinal) - 2 -
                            (output.IndexOf("(", StringComparison.Ordinal) + 1)));

                if (CmonLogger.debugLevel >= CmonLogger.DEEP_DEBUG)
                    CmonLogger.debugLog(className, "parseNtwrkPacketsInfo", "Total lost Packet : " + packetLostPct + "%");
	        }
		    catch (Exception e)
		    {
                CmonLogger.stackTraceLog (className, "parseNtwrkPacketsInfo", "Exception occurs", e);
		    }
	    }

        /// <summary>
        /// Order is avg, min, max, received, loss. With vector "host": "0:host|2 1 3 4 0\n".
        /// </summary>
        public String sendOutput()
	    {
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
                CmonLogger.infoLog(className, "sendOutput", "Method Called.");

		    StringBuilder buffer = new StringBuilder();
		    buffer.Append(avgNtwrkDelay).Append(" ");
		    buffer.Append(minNtwrkDelay).Append(" ");
		    buffer.Append(maxNtwrkDelay).Append(" ");
		    buffer.Append(totalPacketRcvd).Append(" ");
		    buffer.Append(packetLostPct).Append("\n");
            if (vector != null)
                return "0:" + vector + "|" + buffer;
		    return buffer.ToString();
	    }
    }
}
