/*
 * Holds one snapshot of Redis cache and persistence counters as doubles, each starting at 0 and
 * set or read through its own accessor. toString lists all seven fields in one bracketed line. One
 * getter and setter pair is named differently on each side: getConnectionRcvd and
 * setConnectionRecieved work on the same field.
 */
using System;

namespace CyreRa.Redis
{
	class RedisCacheMetricsModel
	{
        private double keyspaceMiss = 0;
        private double KeySpaceHits = 0;
        private double totalKeySpaces = 0;
        private double rejectedConnection = 0;
        private double keyPendingExpiration = 0;
		private double connectionRcvd = 0;
		/// <summary>
		/// This field, like KeySpaceHits, is capitalized. Its setter can therefore assign it
		/// without "this.", since the parameter name differs in case.
		/// </summary>
		private double RdbLastBgSaveTimeSec = 0;

		public double getRdbLastBgSaveTimeSec() {
			return RdbLastBgSaveTimeSec;
		}

		public void setRdbLastBgSaveTimeSec(double rdbLastBgSaveTimeSec) {
			RdbLastBgSaveTimeSec = rdbLastBgSaveTimeSec;
		}

		public double getKeyspaceMiss() {
			return keyspaceMiss;
		}

		public double getKeySpaceHits() {
			return KeySpaceHits;
		}

		public double getTotalKeySpaces() {
			return totalKeySpaces;
		}

		public double getRejectedConnection() {
			return rejectedConnection;
		}

		public double getKeyPendingExpiration() {
			return keyPendingExpiration;
		}

		public void setKeyspaceMiss(double keyspaceMiss) {
			this.keyspaceMiss = keyspaceMiss;
		}

		public void setKeySpaceHits(double keySpaceHits) {
			KeySpaceHits = keySpaceHits;
		}

		public void setTotalKeySpaces(double totalKeySpaces) {
			this.totalKeySpaces = totalKeySpaces;
		}

		public void setRejectedConnection(double rejectedConnection) {
			this.rejectedConnection = rejectedConnection;
		}

		public void setKeyPendingExpiration(double keyPendingExpiration) {
			this.keyPendingExpiration = keyPendingExpiration;
		}

		/// <summary>
		/// This is not an override of object.ToString, because C# names are case-sensitive, so it
		/// runs only when called by this exact name.
		/// </summary>
		public String toString() {
			return "RedisCacheMetricsModel [keyspaceMiss=" + keyspaceMiss + ", KeySpaceHits=" + KeySpaceHits
					+ ", totalKeySpaces=" + totalKeySpaces + ", rejectedConnection=" + rejectedConnection
					+ ", keyPendingExpiration=" + keyPendingExpiration + ", connectionRcvd=" + connectionRcvd
					+ ", RdbLastBgSaveTimeSec=" + RdbLastBgSaveTimeSec + "]";
		}

		public double getConnectionRcvd() {
			return connectionRcvd;
		}

		/// <summary>
		/// This is the setter paired with getConnectionRcvd, despite the different spelling of the
		/// two names.
		/// </summary>
		public void setConnectionRecieved(double connectionRcvd) {
			this.connectionRcvd = connectionRcvd;
		}
	}
}
