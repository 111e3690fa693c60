/*
 * Percent-encoded forms of comma, newline, both quotes, pipe, colon, space, semicolon and percent,
 * matching the URL encoding that HttpUtility.UrlDecode reverses.
 */
using System;

namespace CyreRa.tags
{
    class TagConstants
    {
        public static readonly String ENCODED_VAL_COMMA = "%2C";
        public static readonly String ENCODED_VAL_NEW_LINE = "%0A";
        public static readonly String ENCODED_VAL_SINGLE_QUOTE = "%27";
        public static readonly String ENCODED_VAL_DOUBLE_QUOTE = "%22";
        public static readonly String ENCODED_VAL_PIPE = "%7C";
        public static readonly String ENCODED_VAL_COLON = "%3A";
        public static readonly String ENCODED_VAL_TO_SPACE = "%20";
        public static readonly String ENCODED_VAL_SEMICOLON = "%3B";
        public static readonly String ENCODED_VAL_PERCENT = "%25";
    }
}
