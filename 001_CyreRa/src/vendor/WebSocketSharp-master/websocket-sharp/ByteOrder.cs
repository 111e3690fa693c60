namespace WebSocketSharp
{
  /// <summary>
  /// Indicates the byte order.
  /// </summary>
  public enum ByteOrder
  {
    /// <summary>
    /// Indicates the byte order is little-endian.
    /// </summary>
    Little = 0,
    /// <summary>
    /// Indicates the byte order is big-endian.
    /// </summary>
    Big = 1
  }
}
