// Stand-in for IKVM's javax.management.JMException: what the stand-in MBeanServerConnection throws when the MBean server
// answers with an error (no such MBean or attribute, malformed object name), as Java's JMX API throws its subclasses.
using System;

namespace javax.management
{
    public class JMException : Exception
    {
        public JMException(string message)
            : base(message)
        {
        }
    }
}
