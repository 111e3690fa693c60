// Stand-in for IKVM's java.io.IOException: a System.IO.IOException, so that callers catching either type catch it.
using System;

namespace java.io
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message)
            : base(message)
        {
        }

        public IOException(string message, Exception cause)
            : base(message, cause)
        {
        }
    }
}
