/*
 * Declares two state sets for the voice proxy: one for a session's lifecycle, and one for its
 * upstream connection, which can end Failed, TimedOut or Closed.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using CalsaBex.Web.DoubaoVoice.WebProxy.Models;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

public enum SessionState { Created, Connecting, Recognizing, Paused, Closed, Error }

public enum UpstreamConnectionState
{
    NotStarted,
    Waiting,
    Ready,
    Failed,
    TimedOut,
    Closed
}
