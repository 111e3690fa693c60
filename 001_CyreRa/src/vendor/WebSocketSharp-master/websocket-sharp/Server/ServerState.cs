/*
 * Enumerates a server's lifecycle states: Ready, Start, ShuttingDown and Stop.
 */
namespace WebSocketSharp.Server
{
  internal enum ServerState
  {
    Ready,
    Start,
    ShuttingDown,
    Stop
  }
}
