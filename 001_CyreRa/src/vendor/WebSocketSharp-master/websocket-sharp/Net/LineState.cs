/*
 * Enumerates the line-ending states None, Cr and Lf for line reading.
 */
namespace WebSocketSharp.Net
{
  internal enum LineState
  {
    None,
    Cr,
    Lf
  }
}
