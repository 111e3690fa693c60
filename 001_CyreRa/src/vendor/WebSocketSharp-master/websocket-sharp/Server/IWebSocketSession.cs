using System;
using WebSocketSharp.Net;

namespace WebSocketSharp.Server
{
  /// <summary>
  /// Exposes a set of methods and properties used to manage the services or the sessions
  /// in a WebSocket service host.
  /// </summary>
  /// <remarks>
  /// The IWebSocketSession interface is a wrapper around the <see cref="WebSocketBehavior"/> class.
  /// </remarks>
  public interface IWebSocketSession
  {
    /// <summary>
    /// Gets the unique ID of the session.
    /// </summary>
    /// <value>
    /// A <see cref="string"/> that represents the unique ID of the session.
    /// </value>
    string ID { get; }

    /// <summary>
    /// Gets the time that the session has started.
    /// </summary>
    /// <value>
    /// A <see cref="DateTime"/> that represents the time that the session has started.
    /// </value>
    DateTime StartTime { get; }

    /// <summary>
    /// Gets the WebSocket instance for the session.
    /// </summary>
    /// <value>
    /// A <see cref="WebSocketSharp.WebSocket"/> instance that provides the function of
    /// the WebSocket protocol.
    /// </value>
    WebSocket WebSocket { get; }
  }
}
