namespace CalsaBex.Application.Services;

/// <summary>
/// The business error codes of a scheduled message anchored to the session reset, and the code and
/// message each resolver refusal maps to.
/// </summary>
public static class ScheduledMessageResetAnchorErrors
{
    private const string Prefix = "PCode.Session.ScheduledMessage.ResetAnchor.";

    public const string TimeAndAnchor = Prefix + "TimeAndAnchor";
    public const string OffsetNotOffered = Prefix + "OffsetNotOffered";

    /// <summary>Every reset-anchor error code: the request checks and one per refusal.</summary>
    public static IReadOnlyList<string> All { get; } =
        new[] { TimeAndAnchor, OffsetNotOffered }
            .Concat(Enum.GetValues<ScheduledMessageResetRefusal>().Select(CodeOf))
            .ToArray();

    public static string CodeOf(ScheduledMessageResetRefusal refusal) => Prefix + refusal;

    public static string MessageOf(ScheduledMessageResetRefusal refusal) => refusal switch
    {
        ScheduledMessageResetRefusal.Unsupported => "The session's executor does not support scheduling at the session reset.",
        ScheduledMessageResetRefusal.QuotaUnavailable => "No usage quota is known yet, so the session reset time is unknown.",
        ScheduledMessageResetRefusal.WindowUnavailable => "The usage quota names no reset time for the current window.",
        ScheduledMessageResetRefusal.ResetPassed => "The session reset with the chosen offset has already passed.",
        _ => throw new ArgumentOutOfRangeException(nameof(refusal), refusal, null)
    };
}
