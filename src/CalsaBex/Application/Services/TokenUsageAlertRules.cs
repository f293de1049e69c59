/*
 * Decides which token-usage alert kinds may fire, with a master switch gating all of them.
 */
namespace CalsaBex.Application.Services;

public sealed record TokenUsageAlertRules(
    bool MasterEnabled,
    bool WarningEnabled,
    bool ExhaustedEnabled,
    bool ResetEnabled,
    int WarningThresholdPercent)
{
    public const int DefaultWarningThresholdPercent = 80;

    public static TokenUsageAlertRules Disabled { get; } = new(false, false, false, false, DefaultWarningThresholdPercent);

    /// <summary>
    /// Master off refuses every kind, and unknown kinds are refused too, so
    /// Disabled.Allows(warning) is false.
    /// </summary>
    public bool Allows(TokenUsageAlertKind kind) => MasterEnabled && kind switch
    {
        TokenUsageAlertKind.warning => WarningEnabled,
        TokenUsageAlertKind.exhausted => ExhaustedEnabled,
        TokenUsageAlertKind.reset => ResetEnabled,
        _ => false
    };
}
