/*
 * Holds one snapshot of Redis activity counters as doubles, each stored and read through a
 * matching get/set pair. Every counter starts at 0, and the server role starts as "master". The
 * role is kept as a string but is read back as a number, 1 or 0, through getServerRole. toString
 * reports the counters but leaves out the role and totalKeySpaces.
 */
using System;

namespace CyreRa.Redis
{

    class RedisActivityMetricsModel
    {
        private double evictedKeys = 0;
        private double connectedClient = 0;
        private double expiredkeys = 0;
        /// <summary>
        /// Because of this starting value, getServerRole returns 1 until setServerRole stores
        /// something else.
        /// </summary>
        private String serverRole = "master";
        private double connectedSlave = 0;
        private double blockClient = 0;
        private double clientLongestOutputList = 0;
        private double clientBiggestInputBuf = 0;
        /// <summary>
        /// This field has no initializer, but as a field it still starts at 0 like the others.
        /// </summary>
        private double totalKeySpaces;

        public int getServerRole()
        {
            // The comparison is ordinal and case-sensitive: "master" gives 1, while "slave" or
            // "Master" gives 0. If setServerRole stored null, this call throws
            // NullReferenceException.
            if (serverRole.Equals("master"))
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// The value is stored as given, with no check, so getServerRole decides what it means.
        /// </summary>
        public void setServerRole(String serverRole)
        {
            this.serverRole = serverRole;
        }

        public double getTotalKeySpaces()
        {
            return totalKeySpaces;
        }

        public void setTotalKeySpaces(double totalKeySpaces)
        {
            this.totalKeySpaces = totalKeySpaces;
        }

        public double getEvictedKeys()
        {
            return evictedKeys;
        }

        public void setEvictedKeys(double evictedKeys)
        {
            this.evictedKeys = evictedKeys;
        }

        public double getConnectedClient()
        {
            return connectedClient;
        }

        public void setConnectedClient(double connectedClient)
        {
            this.connectedClient = connectedClient;
        }

        public double getExpiredkeys()
        {
            return expiredkeys;
        }

        public void setExpiredkeys(double expiredkeys)
        {
            this.expiredkeys = expiredkeys;
        }

        public double getConnectedSlave()
        {
            return connectedSlave;
        }

        public void setConnectedSlave(double connectedSlave)
        {
            this.connectedSlave = connectedSlave;
        }

        public double getBlockClient()
        {
            return blockClient;
        }

        public void setBlockClient(double blockClient)
        {
            this.blockClient = blockClient;
        }

        public double getClientLongestOutputList()
        {
            return clientLongestOutputList;
        }

        public void setClientLongestOutputList(double clientLongestOutputList)
        {
            this.clientLongestOutputList = clientLongestOutputList;
        }

        public double getClientBiggestInputBuf()
        {
            return clientBiggestInputBuf;
        }

        public void setClientBiggestInputBuf(double clientBiggestInputBuf)
        {
            this.clientBiggestInputBuf = clientBiggestInputBuf;
        }

        /// <summary>
        /// The lowercase name means this does not override object.ToString, so only an explicit
        /// call reaches it. The doubles are formatted with the current culture.
        /// </summary>
        public String toString()
        {
            return "RedisActivityMetricsModel [evictedKeys=" + evictedKeys + ", connectedClient=" + connectedClient
                    + ", expiredkeys=" + expiredkeys + ", connectedSlave=" + connectedSlave + ", blockClient=" + blockClient
                    + ", clientLongestOutputList=" + clientLongestOutputList + ", clientBiggestInputBuf=" + clientBiggestInputBuf + "]";
        }
    }
}
