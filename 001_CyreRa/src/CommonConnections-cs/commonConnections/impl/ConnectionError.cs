using System;

namespace commonConnections.impl
{
    /// <summary>
    /// Errors of a connection (control, data, run command, file transfer) carried by ConnectionException.
    /// SOCKET_TIME_OUT is a read that got nothing within the connection time-out (the connection is still up);
    /// every other error means the connection is broken or the call is not possible.
    /// </summary>
    public class ConnectionError
    {
        public enum ConnectionErrorEnum
        {
            SOCKET_TIME_OUT,
            SOCKET_EXCEPTION,
            IO_ERROR,
            IO_ERROR_IN_READING,
            NOT_CONNECTED,
            UNSUPPORTED_METHOD_EXCEPTION,
            ILLEGAL_ARGUMENT_EXCEPTION,
            INTERRUPTED_EXCEPTION,
            NULL_POINTER_EXCEPTION,
            INDEX_OUT_OF_BOUNDS_EXCEPTION
        }

        /// <summary>
        /// Gives the error named by or described in a text: an error name (any case, e.g. "SOCKET_TIME_OUT"),
        /// a text holding an error name, or an exception message (time-out, not connected / closed, I/O),
        /// else SOCKET_EXCEPTION.
        /// </summary>
        public static ConnectionErrorEnum getValue(string error)
        {
            if (error == null)
            {
                return ConnectionErrorEnum.SOCKET_EXCEPTION;
            }

            string text = error.Trim();
            ConnectionErrorEnum value;
            if (Enum.TryParse<ConnectionErrorEnum>(text, true, out value) && Enum.IsDefined(typeof(ConnectionErrorEnum), value))
            {
                return value;
            }

            // longest names first, so that IO_ERROR_IN_READING is not taken for IO_ERROR
            string upper = text.ToUpperInvariant();
            string[] names = Enum.GetNames(typeof(ConnectionErrorEnum));
            Array.Sort(names, (a, b) => b.Length.CompareTo(a.Length));
            foreach (string name in names)
            {
                if (upper.Contains(name))
                {
                    return (ConnectionErrorEnum)Enum.Parse(typeof(ConnectionErrorEnum), name);
                }
            }

            string lower = text.ToLowerInvariant();
            if (lower.Contains("timed out") || lower.Contains("timeout") || lower.Contains("time-out") || lower.Contains("time out")
                || lower.Contains("not properly respond after a period of time"))
            {
                return ConnectionErrorEnum.SOCKET_TIME_OUT;
            }
            if (lower.Contains("not connected") || lower.Contains("not open") || lower.Contains("closed") || lower.Contains("refused"))
            {
                return ConnectionErrorEnum.NOT_CONNECTED;
            }
            if (lower.Contains("i/o") || lower.Contains("stream"))
            {
                return ConnectionErrorEnum.IO_ERROR;
            }
            return ConnectionErrorEnum.SOCKET_EXCEPTION;
        }
    }
}
