using System;

namespace commonConnections.impl
{
    /// <summary>
    /// Exception thrown by the connections, with the ConnectionError that tells a read time-out from a broken connection.
    /// </summary>
    public class ConnectionException : Exception
    {
        private ConnectionError.ConnectionErrorEnum error;

        /// <summary>
        /// Error given as a text only: the error is the one the text names or describes (ConnectionError.getValue).
        /// </summary>
        public ConnectionException(string message) : base(message)
        {
            this.error = ConnectionError.getValue(message);
        }

        public ConnectionException(ConnectionError.ConnectionErrorEnum error) : base(error.ToString())
        {
            this.error = error;
        }

        public ConnectionException(ConnectionError.ConnectionErrorEnum error, string message) : base(message)
        {
            this.error = error;
        }

        public ConnectionException(ConnectionError.ConnectionErrorEnum error, string message, Exception cause) : base(message, cause)
        {
            this.error = error;
        }

        public ConnectionError.ConnectionErrorEnum getError()
        {
            return error;
        }

        public override string ToString()
        {
            return "ConnectionException [Error=" + error + "] " + base.ToString();
        }
    }
}
