/*
 * Names the keys used in NDC request and response parameters and in connection settings. Other
 * code looks values up by these names rather than repeating the literals.
 */
using System;

namespace CyreRa
{
	public class NDCRequestParameters
    {
		public const string TERT_RUN_PARAMETER = "TR";
		public const string PARTITION_PARAMETER = "StartPartition";
		public const string RESULT_PARAMETER = "result";
		public const string NEW_PARTITION_PARAMETER = "Partition";
		public const string BODY_PARAMETER = "msg";	
		public const string PROGRESS_INTERVAL_PARAMETER= "interval";
		public const string RUN_COMMAND_REQUEST_ID_PARAMETER = "req_id";
		public const string END_MONITOR_ID = "Mon_idx";
		
         public const string NDC_HOST = "ndcHost";
         public const string NDC_PORT = "ndcPort";
         public const string NDC_PROTOCOL_TYPE = "protocolType";
         public const string CLUSTER_MODE = "clusterMode";
         public const string RETRY_POLICY = "retryPolicy";
        /// <summary>
        /// Unlike the constants above, these three are instance fields, so reading them needs an
        /// NDCRequestParameters object.
        /// </summary>
        public String VERSION = "cmon_version";
        public String NF_CMON_VERSION = "cmon_nf_version";
        public String FORCE_UPDATE = "force_update";
		
    }
}
