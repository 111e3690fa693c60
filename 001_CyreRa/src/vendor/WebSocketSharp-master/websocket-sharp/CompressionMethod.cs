namespace WebSocketSharp
{
  /// <summary>
  /// Indicates a compression method.
  /// </summary>
  /// <remarks>
  /// The values of this enumeration define the extension in
  /// <see href="http://tools.ietf.org/html/draft-ietf-hybi-permessage-compression-19">
  /// Compression Extensions for WebSocket draft-ietf-hybi-permessage-compression-19</see>.
  /// </remarks>
  public enum CompressionMethod : byte
  {
    /// <summary>
    /// Indicates non compression.
    /// </summary>
    None,
    /// <summary>
    /// Indicates DEFLATE.
    /// </summary>
    Deflate
  }
}
