using System;

namespace WebSocketSharp.Net
{
  /// <summary>
  /// Contains the values of the schemes for the authentication.
  /// </summary>
  [Flags]
  public enum AuthenticationSchemes
  {
    /// <summary>
    /// Indicates non authentication.
    /// </summary>
    None = 0,
    /// <summary>
    /// Indicates digest authentication.
    /// </summary>
    Digest = 1 << 0,
    /// <summary>
    /// Indicates basic authentication.
    /// </summary>
    Basic = 1 << 3,
    /// <summary>
    /// Indicates anonymous authentication.
    /// </summary>
    Anonymous = 1 << 15
  }
}
