/*
 * Wraps one GenericJMXDTO under a property named Monitor.
 */
namespace CyreRa
{
    public class MonitorDTO
    {
        public GenericJMXDTO Monitor { get; set; }
    }
}
