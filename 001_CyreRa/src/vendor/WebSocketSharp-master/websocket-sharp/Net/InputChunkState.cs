/*
 * Enumerates the states of chunked input: None, Data, DataEnded, Trailer and End.
 */
namespace WebSocketSharp.Net
{
  internal enum InputChunkState
  {
    None,
    Data,
    DataEnded,
    Trailer,
    End
  }
}
