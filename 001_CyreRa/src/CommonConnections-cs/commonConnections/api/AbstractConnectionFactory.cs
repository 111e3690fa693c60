/*
 * Declares a factory contract that returns a Connection for a given connection type and subtype
 * pair.
 */
namespace commonConnections.api
{
	public abstract class AbstractConnectionFactory
	{
		public abstract Connection createConnectionInstance(ConnectionType conType, ConnectionSubType conSubType);
	}
}
