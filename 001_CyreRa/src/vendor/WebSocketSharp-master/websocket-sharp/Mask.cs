/*
 * Defines whether a frame's mask bit is off or on, as 0 or 1.
 */
namespace WebSocketSharp
{
  internal enum Mask : byte
  {
    Off = 0x0,
    On  = 0x1
  }
}
