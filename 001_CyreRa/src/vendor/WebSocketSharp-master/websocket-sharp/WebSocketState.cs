namespace WebSocketSharp
{
  /// <summary>
  /// Represents the state of a WebSocket connection.
  /// </summary>
  /// <remarks>
  /// The values of this enumeration are defined in
  /// <see href="http://tools.ietf.org/html/rfc6455#section-4.1">Section 4.1</see> of RFC 6455.
  /// </remarks>
  public enum WebSocketState : ushort
  {
    /// <summary>
    ///  Equivalent to numeric value 0. Indicates that the connection has not yet been established.
    /// </summary>
    New = 0,
    /// <summary>
    ///  Equivalent to numeric value 1. Indicates that the connection is in handshake.
    /// </summary>
    Connecting = 1,
    /// <summary>
    /// Equivalent to numeric value 2. Indicates that the connection is established and the communication is possible.
    /// </summary>
    Open = 2,
    /// <summary>
    ///  Equivalent to numeric value 3. Indicates that the connection is going to be closed.
    /// </summary>
    Closing = 3,
    /// <summary>
    /// Equivalent to numeric value 4. Indicates that the connection has been closed or could not be opened.
    /// </summary>
    Closed = 4
  }
}
