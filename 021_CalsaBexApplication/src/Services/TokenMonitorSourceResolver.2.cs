using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

/// <summary>
/// Maps runtime settings and tool availability to the usage and quota sources to read from. Each
/// choice pairs a source with an optional status; a null status means the source can be used.
/// </summary>
public static class TokenMonitorSourceResolver
{
    public static TokenMonitorResolvedSources Resolve(
        TokenMonitorRuntimeSettings settings,
        bool tokscaleAvailable)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // When monitoring is off, both choices carry no source and the Disabled status, whatever
        // else is configured.
        if (!settings.Enabled)
        {
            return new TokenMonitorResolvedSources(
                new TokenMonitorUsageChoice(null, TokenMonitorUsageStatus.Disabled),
                new TokenMonitorQuotaChoice(null, TokenMonitorUsageStatus.Disabled));
        }

        return new TokenMonitorResolvedSources(
            ResolveUsage(settings, tokscaleAvailable),
            ResolveQuota(settings));
    }

    private static TokenMonitorUsageChoice ResolveUsage(
        TokenMonitorRuntimeSettings settings,
        bool tokscaleAvailable)
    {
        // An explicit selection keeps its source even when unusable, reporting Unavailable or
        // NotConfigured instead of falling back. Any other selection falls back in order:
        // tokscale, gateway, host hub, None.
        return settings.UsageSelection switch
        {
            TokenMonitorUsageSelection.tokscale => tokscaleAvailable
                ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.Tokscale, null)
                : new TokenMonitorUsageChoice(TokenMonitorUsageSource.Tokscale, TokenMonitorUsageStatus.Unavailable),
            TokenMonitorUsageSelection.magpie => ExplicitMagpie(settings),
            TokenMonitorUsageSelection.hostHub => ExplicitHostHub(settings),
            _ when tokscaleAvailable => new TokenMonitorUsageChoice(TokenMonitorUsageSource.Tokscale, null),
            _ when settings.MagpieGateway is not null
                => new TokenMonitorUsageChoice(TokenMonitorUsageSource.Gateway, null),
            _ when settings.HostHub is not null
                => new TokenMonitorUsageChoice(TokenMonitorUsageSource.Client, null),
            _ => new TokenMonitorUsageChoice(TokenMonitorUsageSource.None, null)
        };
    }

    private static TokenMonitorUsageChoice ExplicitMagpie(TokenMonitorRuntimeSettings settings)
    {
        return settings.MagpieGateway is null
            ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.Gateway, TokenMonitorUsageStatus.NotConfigured)
            : new TokenMonitorUsageChoice(TokenMonitorUsageSource.Gateway, null);
    }

    private static TokenMonitorUsageChoice ExplicitHostHub(TokenMonitorRuntimeSettings settings)
    {
        return settings.HostHub is null
            ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.Client, TokenMonitorUsageStatus.NotConfigured)
            : new TokenMonitorUsageChoice(TokenMonitorUsageSource.Client, null);
    }

    private static TokenMonitorQuotaChoice ResolveQuota(TokenMonitorRuntimeSettings settings)
    {
        // Quota has no tokscale option. With nothing configured, auto yields a null source with
        // NotConfigured, unlike usage, which yields None with no status.
        return settings.QuotaSelection switch
        {
            TokenMonitorQuotaSelection.magpie => settings.MagpieGateway is null
                ? new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Gateway, TokenMonitorUsageStatus.NotConfigured)
                : new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Gateway, null),
            TokenMonitorQuotaSelection.hostHub => settings.HostHub is null
                ? new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Client, TokenMonitorUsageStatus.NotConfigured)
                : new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Client, null),
            _ when settings.MagpieGateway is not null
                => new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Gateway, null),
            _ when settings.HostHub is not null
                => new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.Client, null),
            _ => new TokenMonitorQuotaChoice(null, TokenMonitorUsageStatus.NotConfigured)
        };
    }
}
