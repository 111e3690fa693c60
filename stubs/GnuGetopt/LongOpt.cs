// Stands in for the Gnu.Getopt library (GNU getopt for .NET), which no registry here serves.
using System.Text;

namespace Gnu.Getopt
{
    /// <summary>
    /// A long option (--name) for Getopt. When flag is null, getopt() returns val for the option (callers give the
    /// matching short option character); otherwise getopt() puts val into flag and returns 0.
    /// </summary>
    public class LongOpt
    {
        internal string name;
        internal Argument hasArg;
        internal StringBuilder flag;
        internal int val;

        public LongOpt(string name, Argument hasArg, StringBuilder flag, int val)
        {
            this.name = name;
            this.hasArg = hasArg;
            this.flag = flag;
            this.val = val;
        }
    }
}
