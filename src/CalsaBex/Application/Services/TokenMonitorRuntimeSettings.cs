/*
 * Holds the token monitor's runtime options and builds connection objects from them only when
 * monitoring is enabled and the required values are present. Each derived property trims its
 * inputs and returns a new object on every read. ToString reports credentials only as set or
 * unset, based on whether they are null.
 */
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public sealed record TokenMonitorRuntimeSettings(
    bool Enabled,
    string? HostHubAddress = null,
    string? HostHubSecret = null,
    string? MagpieAddress = null,
    string? MagpieApiKey = null,
    TokenMonitorUsageSelection UsageSelection = TokenMonitorUsageSelection.auto,
    TokenMonitorQuotaSelection QuotaSelection = TokenMonitorQuotaSelection.auto)
{
    /// <summary>
    /// Shared instance with monitoring off, every optional value null and both selections auto.
    /// </summary>
    public static TokenMonitorRuntimeSettings Disabled { get; } = new(false);

    /// <summary>
    /// Null unless monitoring is enabled and both the address and the secret are non-blank.
    /// </summary>
    public HostHubConnection? HostHub => Enabled &&
        !string.IsNullOrWhiteSpace(HostHubAddress) &&
        !string.IsNullOrWhiteSpace(HostHubSecret)
            ? new HostHubConnection(HostHubAddress.Trim(), HostHubSecret.Trim())
            : null;

    public bool Magpie => Enabled && !string.IsNullOrWhiteSpace(MagpieAddress);

    /// <summary>
    /// The null-forgiving address is safe to trim here because Magpie already required it to be
    /// non-blank; a blank API key becomes null.
    /// </summary>
    public MagpieConnection? MagpieGateway => Magpie
        ? new MagpieConnection(
            MagpieAddress!.Trim(),
            string.IsNullOrWhiteSpace(MagpieApiKey) ? null : MagpieApiKey.Trim())
        : null;

    public override string ToString() =>
        $"TokenMonitorRuntimeSettings {{ Enabled = {Enabled}, UsageSelection = {UsageSelection}, QuotaSelection = {QuotaSelection}, " +
        $"HostHubAddress = {(HostHubAddress == null ? "unset" : "set")}, " +
        $"HostHubSecret = {(HostHubSecret == null ? "unset" : "set")}, " +
        $"MagpieAddress = {(MagpieAddress == null ? "unset" : "set")}, " +
        $"MagpieApiKey = {(MagpieApiKey == null ? "unset" : "set")} }}";
}
