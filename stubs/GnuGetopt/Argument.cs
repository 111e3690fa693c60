// Stands in for the Gnu.Getopt library (GNU getopt for .NET), which no registry here serves.
namespace Gnu.Getopt
{
    /// <summary>
    /// Whether a long option (LongOpt) takes a value.
    /// </summary>
    public enum Argument
    {
        /// The option takes no value (--name)
        No = 0,

        /// The option needs a value (--name VALUE or --name=VALUE)
        Required = 1,

        /// Same as No (GNU's no_argument)
        No_argument = No
    }
}
