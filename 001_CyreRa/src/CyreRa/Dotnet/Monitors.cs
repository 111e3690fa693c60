/*
 * Declares a single operation that starts a monitor.
 */
namespace CyreRa
{
	public interface Monitors
    {
        void startMonitor();
    }
}
