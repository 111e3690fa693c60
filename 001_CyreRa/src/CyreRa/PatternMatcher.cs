using System;
using System.Text.RegularExpressions;

namespace CyreRa
{
    /// <summary>
    /// The last-line pattern of the new-file stabilization option (GetNewFilesStart option "2,pattern,interval,max"):
    /// a regular expression; text that is not a valid regular expression is matched literally.
    /// </summary>
    public class PatternMatcher
    {
        private static string className = "PatternMatcher";

        private string patternToMatch;

        public PatternMatcher(string pattern)
        {
            patternToMatch = pattern == null ? "" : pattern;
            try
            {
                new Regex(patternToMatch);
            }
            catch (ArgumentException)
            {
                CmonLogger.errorLog(className, "PatternMatcher", "Pattern (" + patternToMatch + ") is not a regular expression, it will be matched as text.");
                patternToMatch = Regex.Escape(patternToMatch);
            }
        }

        public string getPatternToMatch()
        {
            return patternToMatch;
        }
    }
}
