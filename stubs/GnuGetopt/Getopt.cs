// Stands in for the Gnu.Getopt library (GNU getopt for .NET), which no registry here serves.
using System;
using System.Collections.Generic;

namespace Gnu.Getopt
{
    /// <summary>
    /// GNU getopt for the monitors' command line arguments (the arguments without a program name).
    ///
    /// Short options are the characters of optstring; a character followed by ':' takes a value, given in the same
    /// argument (-xVALUE) or in the next one (-x VALUE); "::" makes the value optional (only -xVALUE). Several
    /// options without value can be grouped (-ab). Long options (--name) come from the LongOpt array and take their
    /// value as --name VALUE or --name=VALUE; a unique abbreviation of a name is accepted.
    ///
    /// getopt() returns the option character (or the LongOpt's val), '?' for an unknown option or a missing value
    /// (':' instead when optstring starts with ':'), and -1 (EOF) when no option is left. Arguments that are not
    /// options are moved behind the options (GNU's permutation; a leading '+' in optstring stops at the first of them
    /// instead, a leading '-' returns each of them as option 1 with the argument in Optarg); "--" ends the options.
    /// Optind is then the index of the first argument that is not an option.
    /// </summary>
    public class Getopt
    {
        public const int EOF = -1;

        private const int REQUIRE_ORDER = 1;
        private const int PERMUTE = 2;
        private const int RETURN_IN_ORDER = 3;

        private string progname;
        private string[] argv;
        private string optstring;
        private LongOpt[] longOptions;

        private int ordering = PERMUTE;
        private bool colonForMissingArg = false;

        // rest of the current argument's grouped short options, null when the next argument is to be scanned
        private string nextchar;
        private int optind = 0;
        private string optarg;
        private bool opterr = true;

        // the non-options skipped so far are argv[firstNonopt .. lastNonopt - 1]
        private int firstNonopt = 0;
        private int lastNonopt = 0;

        public Getopt(string progname, string[] argv, string optstring, LongOpt[] longOptions)
        {
            this.progname = progname;
            this.argv = argv ?? new string[0];
            this.optstring = optstring ?? "";
            this.longOptions = longOptions;

            if (this.optstring.Length > 0 && this.optstring[0] == '-')
            {
                ordering = RETURN_IN_ORDER;
                this.optstring = this.optstring.Substring(1);
            }
            else if (this.optstring.Length > 0 && this.optstring[0] == '+')
            {
                ordering = REQUIRE_ORDER;
                this.optstring = this.optstring.Substring(1);
            }
            if (this.optstring.Length > 0 && this.optstring[0] == ':')
            {
                colonForMissingArg = true;
                this.optstring = this.optstring.Substring(1);
            }
        }

        /// Value of the option getopt() returned last (null when it has none)
        public string Optarg
        {
            get { return optarg; }
        }

        /// Index in the arguments of the next argument to scan; after -1, the first argument that is not an option
        public int Optind
        {
            get { return optind; }
        }

        /// Whether errors are written to the standard error (default true)
        public bool Opterr
        {
            get { return opterr; }
            set { opterr = value; }
        }

        public int getopt()
        {
            optarg = null;

            if (string.IsNullOrEmpty(nextchar))
            {
                if (lastNonopt > optind)
                {
                    lastNonopt = optind;
                }
                if (firstNonopt > optind)
                {
                    firstNonopt = optind;
                }

                if (ordering == PERMUTE)
                {
                    // move the non-options skipped before behind the options scanned since
                    if (firstNonopt != lastNonopt && lastNonopt != optind)
                    {
                        exchange();
                    }
                    else if (lastNonopt != optind)
                    {
                        firstNonopt = optind;
                    }

                    while (optind < argv.Length && !isOption(argv[optind]))
                    {
                        optind++;
                    }
                    lastNonopt = optind;
                }

                // "--" ends the options: what follows are non-options
                if (optind != argv.Length && argv[optind] == "--")
                {
                    optind++;
                    if (firstNonopt != lastNonopt && lastNonopt != optind)
                    {
                        exchange();
                    }
                    else if (firstNonopt == lastNonopt)
                    {
                        firstNonopt = optind;
                    }
                    lastNonopt = argv.Length;
                    optind = argv.Length;
                }

                if (optind == argv.Length)
                {
                    if (firstNonopt != lastNonopt)
                    {
                        optind = firstNonopt;
                    }
                    return EOF;
                }

                if (!isOption(argv[optind]))
                {
                    if (ordering == REQUIRE_ORDER)
                    {
                        return EOF;
                    }
                    optarg = argv[optind++];
                    return 1;
                }

                if (argv[optind].StartsWith("--"))
                {
                    return getLongOption(argv[optind].Substring(2));
                }
                nextchar = argv[optind].Substring(1);
            }

            return getShortOption();
        }

        private static bool isOption(string arg)
        {
            return arg != null && arg.Length > 1 && arg[0] == '-';
        }

        private int getShortOption()
        {
            char c = nextchar[0];
            nextchar = nextchar.Substring(1);
            int index = optstring.IndexOf(c);

            if (nextchar.Length == 0)
            {
                optind++;
            }

            if (index < 0 || c == ':')
            {
                printError("invalid option -- '" + c + "'");
                nextchar = null;
                return '?';
            }

            if (index + 1 < optstring.Length && optstring[index + 1] == ':')
            {
                if (index + 2 < optstring.Length && optstring[index + 2] == ':')
                {
                    // optional value: only in the same argument
                    if (nextchar.Length > 0)
                    {
                        optarg = nextchar;
                        optind++;
                    }
                    nextchar = null;
                }
                else
                {
                    if (nextchar.Length > 0)
                    {
                        optarg = nextchar;
                        optind++;
                    }
                    else if (optind >= argv.Length)
                    {
                        printError("option requires an argument -- '" + c + "'");
                        nextchar = null;
                        return colonForMissingArg ? ':' : '?';
                    }
                    else
                    {
                        optarg = argv[optind++];
                    }
                    nextchar = null;
                }
            }
            return c;
        }

        private int getLongOption(string arg)
        {
            nextchar = null;
            optind++;

            int eqIndex = arg.IndexOf('=');
            string name = (eqIndex < 0) ? arg : arg.Substring(0, eqIndex);

            LongOpt found = null;
            List<LongOpt> abbreviated = new List<LongOpt>();
            if (longOptions != null)
            {
                foreach (LongOpt opt in longOptions)
                {
                    if (opt == null || opt.name == null)
                    {
                        continue;
                    }
                    if (opt.name == name)
                    {
                        found = opt;
                        break;
                    }
                    if (name.Length > 0 && opt.name.StartsWith(name, StringComparison.Ordinal))
                    {
                        abbreviated.Add(opt);
                    }
                }
            }

            if (found == null && abbreviated.Count > 0)
            {
                found = abbreviated[0];
                foreach (LongOpt opt in abbreviated)
                {
                    // an abbreviation is ambiguous unless all its options mean the same
                    if (opt.hasArg != found.hasArg || opt.flag != found.flag || opt.val != found.val)
                    {
                        printError("option '--" + name + "' is ambiguous");
                        return '?';
                    }
                }
            }

            if (found == null)
            {
                printError("unrecognized option '--" + name + "'");
                return '?';
            }

            if (eqIndex >= 0)
            {
                if (found.hasArg == Argument.No)
                {
                    printError("option '--" + found.name + "' doesn't allow an argument");
                    return '?';
                }
                optarg = arg.Substring(eqIndex + 1);
            }
            else if (found.hasArg == Argument.Required)
            {
                if (optind < argv.Length)
                {
                    optarg = argv[optind++];
                }
                else
                {
                    printError("option '--" + found.name + "' requires an argument");
                    return colonForMissingArg ? ':' : '?';
                }
            }

            if (found.flag != null)
            {
                found.flag.Length = 0;
                found.flag.Append(found.val);
                return 0;
            }
            return found.val;
        }

        // Exchanges the block of skipped non-options argv[firstNonopt .. lastNonopt - 1] with the block of options
        // scanned since, argv[lastNonopt .. optind - 1], keeping the order inside each block.
        private void exchange()
        {
            int bottom = firstNonopt;
            int middle = lastNonopt;
            int top = optind;

            while (top > middle && middle > bottom)
            {
                if (top - middle > middle - bottom)
                {
                    int len = middle - bottom;
                    for (int i = 0; i < len; i++)
                    {
                        string tem = argv[bottom + i];
                        argv[bottom + i] = argv[top - (middle - bottom) + i];
                        argv[top - (middle - bottom) + i] = tem;
                    }
                    top -= len;
                }
                else
                {
                    int len = top - middle;
                    for (int i = 0; i < len; i++)
                    {
                        string tem = argv[bottom + i];
                        argv[bottom + i] = argv[middle + i];
                        argv[middle + i] = tem;
                    }
                    bottom += len;
                }
            }

            firstNonopt += (optind - lastNonopt);
            lastNonopt = optind;
        }

        private void printError(string msg)
        {
            if (opterr)
            {
                Console.Error.WriteLine(progname + ": " + msg);
            }
        }
    }
}
