using System.Text.Json;

namespace TallaTia.Libs.Core.Transport;

/// <summary>
/// One event read from an agent CLI's output stream: its type (e.g. "error", "turn.failed", "session.started")
/// and its JSON payload.
/// </summary>
public sealed record CliMessage(string Type, JsonElement Content);
