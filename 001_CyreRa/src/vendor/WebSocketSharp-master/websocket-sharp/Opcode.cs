/*
 * Defines the frame opcodes with their wire values: continuation, text, binary, close, ping and
 * pong.
 */
namespace WebSocketSharp
{
  internal enum Opcode : byte
  {
    Cont = 0x0,
    Text = 0x1,
    Binary = 0x2,
    Close = 0x8,
    Ping = 0x9,
    Pong = 0xa
  }
}
