using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using TallaTia.Libs.Skills.ClawHub;

namespace TallaTia.Libs.Skills.OnlineApi;

/// <summary>Registers the skills library components with a <see cref="IServiceCollection"/>.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Binds <see cref="SkillsOnlineApiOptions"/> through <paramref name="configure"/> and registers
    /// <see cref="ClawHubClient"/> as a typed HTTP client aimed at the configured gallery host.
    /// </summary>
    public static IServiceCollection AddTallaTiaSkills(
        this IServiceCollection services,
        Action<SkillsOnlineApiOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        var options = services.AddOptions<SkillsOnlineApiOptions>();
        if (configure is not null)
        {
            options.Configure(configure);
        }

        services.AddHttpClient<ClawHubClient>((provider, httpClient) =>
        {
            var settings = provider.GetRequiredService<IOptions<SkillsOnlineApiOptions>>().Value;
            // A missing or relative address leaves BaseAddress unset; ClawHubClient reports it on first use.
            if (Uri.TryCreate(settings.BaseAddress, UriKind.Absolute, out var baseAddress))
            {
                httpClient.BaseAddress = baseAddress.AbsoluteUri.EndsWith('/') ? baseAddress : new Uri(baseAddress.AbsoluteUri + "/");
            }

            httpClient.Timeout = settings.Timeout;
        });
        return services;
    }
}
