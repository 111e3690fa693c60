/*
 * Defines string keys for agent settings as constants, so every reader and writer of the settings
 * spells a key the same way. Each of the 29 values is identical to its own identifier, so the
 * constant name is also the literal key text.
 */
namespace CyreRa.constants
{
    /// <summary>
    /// Holds only public const members, and these are compiled into the code that references them,
    /// so changing a value means rebuilding every user of it.
    /// </summary>
    public class AgentKeywordConstants
    {
        public const string CONTROLLER = "CONTROLLER";
        public const string TIER = "TIER";
        public const string SERVER = "SERVER";
        public const string BACKUP_NDC_HOST = "BACKUP_NDC_HOST";
        public const string BACKUP_NDC_PORT = "BACKUP_NDC_PORT";
        public const string NDC_COMM_PROTOCOL = "NDC_COMM_PROTOCOL";
        public const string INSTANCE = "INSTANCE";
        public const string ENVIRONMENT = "ENVIRONMENT";
        public const string ND_ENDPOINT_PREFIX = "ND_ENDPOINT_PREFIX";
        public const string APP_NAME = "APP_NAME";
        /// <summary>
        /// These keys cover timing and retry settings; their units and defaults are decided by the
        /// code that reads the settings, not here.
        /// </summary>
        public const string NDC_ACK_TIMEOUT = "NDC_ACK_TIMEOUT";
        public const string NDC_CONNECTION_RETRY_INTERVAL = "NDC_CONNECTION_RETRY_INTERVAL";
        public const string NDC_DATA_SAMPLE_INTERVAL = "NDC_DATA_SAMPLE_INTERVAL";
        public const string AUTO_UPGRADE_MAXCON_RETRY = "AUTO_UPGRADE_MAXCON_RETRY";
        public const string AUTO_UPGRADE_TIMEOUT = "AUTO_UPGRADE_TIMEOUT";
        public const string MAX_RESPONSE_TIMEOUT = "MAX_RESPONSE_TIMEOUT";
        public const string NDC_DATA_HB_INTERVAL = "NDC_DATA_HB_INTERVAL";
        public const string NDC_GET_CONFIG_INTERVAL = "NDC_GET_CONFIG_INTERVAL";
        public const string SAAS_URL = "SAAS_URL";
        public const string PROJECT_KEY = "PROJECT_KEY";
        public const string DEBUG_LEVEL = "DEBUG_LEVEL";
        public const string GC_TIMESTAMP_HOURS = "GC_TIMESTAMP_HOURS";
        public const string CERTIFICATE_MODE = "CERTIFICATE_MODE";
        public const string MAX_SERVER_SESSION_TIMEOUT = "MAX_SERVER_SESSION_TIMEOUT";
        public const string SERVER_SESSION_TIMEOUT = "SERVER_SESSION_TIMEOUT";
        public const string MAX_WORKING_SET_MB = "MAX_WORKING_SET_MB";
        public const string SERVER_IP = "SERVER_IP";
        public const string ATTRIBUTES = "ATTRIBUTES";
        public const string TAGS = "TAGS";
    }
}
