// The callout types the profiler's isCallOut answers for a method (0: not a callout). These numbers are
// the contract with the profiler: stubs/profilerbridge reads the same numbers from its method table.
namespace common_config
{
    public enum AgentConstants
    {
        AGT_CT_FT_HTTP_ENTRY = 1,
        AGT_CT_FT_ASYNC_CALL = 2,
        AGT_CT_FT_TX_EXIT = 3,
        AGT_CT_FT_HTTP_CALLOUT = 4,
        AGT_CT_FT_REDIS_CALLOUT = 5,
        AGT_CT_FT_SQL_CALLOUT = 6,
        AGT_CT_FT_MONGO_CALLOUT = 7,
        AGT_CT_FT_ORACLE_CALLOUT = 8,
        AGT_CT_FT_CUSTOM_LOG = 9,
        AGT_CT_FT_CUSTOM_START_RAW = 10,
        AGT_CT_FT_RABBITMQ_CALLOUT = 11,
        AGT_CT_FT_TLSDATA_FREE = 12,
        AGT_CT_ASYNC_STATE_MACHINE_MOVENEXT = 13
    }
}
