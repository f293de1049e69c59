/*
 * Picks which source supplies token usage and which supplies quota, using the runtime settings and
 * whether tokscale is available. Resolve returns a disabled status for both when the monitor is
 * off. Otherwise ResolveUsage and ResolveQuota each keep an explicit selection, attaching a status
 * when that source cannot be used, or else fall back through the configured sources in a fixed
 * order. Every usable choice carries a null status.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public static class TokenMonitorSourceResolver
{
    public static TokenMonitorResolvedSources Resolve(
        TokenMonitorRuntimeSettings settings,
        bool tokscaleAvailable)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // When the monitor is disabled, both choices have a null source and the disabled status,
        // and tokscale availability is not consulted.
        if (!settings.Enabled)
        {
            return new TokenMonitorResolvedSources(
                new TokenMonitorUsageChoice(null, TokenMonitorUsageStatus.disabled),
                new TokenMonitorQuotaChoice(null, TokenMonitorUsageStatus.disabled));
        }

        return new TokenMonitorResolvedSources(
            ResolveUsage(settings, tokscaleAvailable),
            ResolveQuota(settings));
    }

    private static TokenMonitorUsageChoice ResolveUsage(
        TokenMonitorRuntimeSettings settings,
        bool tokscaleAvailable)
    {
        // An explicit selection keeps its source even when that source is unusable, so the status
        // can say why; for example, tokscale selected without tokscale available gives (tokscale,
        // notInstalled). Any other selection tries tokscale, then the magpie gateway, then the
        // host hub. With none available, the result is source None with no status.
        return settings.UsageSelection switch
        {
            TokenMonitorUsageSelection.tokscale => tokscaleAvailable
                ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.tokscale, null)
                : new TokenMonitorUsageChoice(TokenMonitorUsageSource.tokscale, TokenMonitorUsageStatus.notInstalled),
            TokenMonitorUsageSelection.magpie => ExplicitMagpie(settings),
            TokenMonitorUsageSelection.hostHub => ExplicitHostHub(settings),
            _ when tokscaleAvailable => new TokenMonitorUsageChoice(TokenMonitorUsageSource.tokscale, null),
            _ when settings.MagpieGateway is not null
                => new TokenMonitorUsageChoice(TokenMonitorUsageSource.magpie, null),
            _ when settings.HostHub is not null
                => new TokenMonitorUsageChoice(TokenMonitorUsageSource.hostHub, null),
            _ => new TokenMonitorUsageChoice(TokenMonitorUsageSource.None, null)
        };
    }

    /// <summary>
    /// For an explicit magpie selection, the source is usable only when a gateway is configured;
    /// otherwise the status is unconfigured.
    /// </summary>
    private static TokenMonitorUsageChoice ExplicitMagpie(TokenMonitorRuntimeSettings settings)
    {
        return settings.MagpieGateway is null
            ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.magpie, TokenMonitorUsageStatus.unconfigured)
            : new TokenMonitorUsageChoice(TokenMonitorUsageSource.magpie, null);
    }

    private static TokenMonitorUsageChoice ExplicitHostHub(TokenMonitorRuntimeSettings settings)
    {
        return settings.HostHub is null
            ? new TokenMonitorUsageChoice(TokenMonitorUsageSource.hostHub, TokenMonitorUsageStatus.unconfigured)
            : new TokenMonitorUsageChoice(TokenMonitorUsageSource.hostHub, null);
    }

    private static TokenMonitorQuotaChoice ResolveQuota(TokenMonitorRuntimeSettings settings)
    {
        // Quota has no tokscale option, so fallback tries magpie and then the host hub. With
        // neither configured, the source is null and the status is unconfigured, unlike usage
        // fallback, which returns None with a null status.
        return settings.QuotaSelection switch
        {
            TokenMonitorQuotaSelection.magpie => settings.MagpieGateway is null
                ? new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.magpie, TokenMonitorUsageStatus.unconfigured)
                : new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.magpie, null),
            TokenMonitorQuotaSelection.hostHub => settings.HostHub is null
                ? new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.hostHub, TokenMonitorUsageStatus.unconfigured)
                : new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.hostHub, null),
            _ when settings.MagpieGateway is not null
                => new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.magpie, null),
            _ when settings.HostHub is not null
                => new TokenMonitorQuotaChoice(TokenMonitorQuotaSource.hostHub, null),
            _ => new TokenMonitorQuotaChoice(null, TokenMonitorUsageStatus.unconfigured)
        };
    }
}
