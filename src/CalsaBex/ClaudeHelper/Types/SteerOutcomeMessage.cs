/*
 * Carries a steer outcome both as an in-process message and as a transport CliMessage.
 * ToCliMessage writes an object holding type, steer_id and the enum name as outcome.
 * TryFromCliMessage reverses that and builds the message only when the type, the object shape and
 * both fields all check out.
 */
using System.Text.Json;
using CalsaBex.ClaudeHelper.AI.Models;
using TallaTia.Libs.Core.Transport;

namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// What became of a steering message sent during a run, carried in the run's message stream.
/// </summary>
public sealed class SteerOutcomeMessage : IMessage
{
    public const string MessageType = "steer_outcome";

    public SteerOutcomeMessage(string steerId, AISteerOutcome outcome)
    {
        SteerId = steerId;
        Outcome = outcome;
    }

    public string Type => MessageType;

    public string? RawJson { get; set; }

    public string SteerId { get; }

    public AISteerOutcome Outcome { get; }

    public static CliMessage ToCliMessage(string steerId, AISteerOutcome outcome)
        => CliMessage.Create(MessageType, new { type = MessageType, steer_id = steerId, outcome = outcome.ToString() });

    public static bool TryFromCliMessage(CliMessage message, out SteerOutcomeMessage steerOutcome)
    {
        // The null placeholder only satisfies the out parameter on the paths that return false.
        steerOutcome = null!;
        // Enum.TryParse needs the outcome text to name an AISteerOutcome member, as ToString
        // writes it, so a value written by ToCliMessage parses back to the same member.
        if (message.Type != MessageType
            || message.Content.ValueKind != JsonValueKind.Object
            || !message.Content.TryGetProperty("steer_id", out var id)
            || !message.Content.TryGetProperty("outcome", out var outcome)
            || !Enum.TryParse<AISteerOutcome>(outcome.GetString(), out var parsed))
        {
            return false;
        }

        steerOutcome = new SteerOutcomeMessage(id.GetString()!, parsed) { RawJson = message.Content.GetRawText() };
        return true;
    }
}
