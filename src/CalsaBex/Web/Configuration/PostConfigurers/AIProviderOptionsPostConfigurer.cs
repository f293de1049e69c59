/*
 * Fills gaps in the AI provider options after binding. It adds default entries for three
 * command-line providers when they are absent, and gives every provider a non-null,
 * case-insensitive Settings map. For GitHub Copilot and Hermes it then seeds a timeout setting
 * from the shared timeout policy. Configured values are kept; only missing or blank ones are
 * filled.
 */
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Models;

namespace CalsaBex.Web.Configuration.PostConfigurers;

public class AIProviderOptionsPostConfigurer : IPostConfigureOptions<AIProviderOptions>
{
    private readonly OrleansTimeoutPolicy _timeoutPolicy;

    public AIProviderOptionsPostConfigurer(IOptions<OrleansTimeoutPolicy> timeoutPolicy)
    {
        _timeoutPolicy = timeoutPolicy.Value;
    }

    public void PostConfigure(string? name, AIProviderOptions options)
    {
        // The defaults are added before the loop, so the loop only changes existing entries and
        // never adds keys to Providers while enumerating it.
        EnsureProvider(options, AIProviderType.OmpCli, "omp");
        EnsureProvider(options, AIProviderType.JunieCli, "junie");
        EnsureProvider(options, AIProviderType.DshCli, "dsh");

        foreach (var (providerType, providerConfig) in options.Providers)
        {
            // Bound entries can arrive without a Settings map, and EnsureSetting needs one to
            // write into.
            providerConfig.Settings ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            switch (providerType)
            {
                case AIProviderType.GitHubCopilot:
                    EnsureSetting(
                        providerConfig.Settings,
                        "TimeoutSeconds",
                        _timeoutPolicy.LongRunningExecutionSeconds);
                    break;
                case AIProviderType.HermesCli:
                    EnsureSetting(
                        providerConfig.Settings,
                        "startupTimeoutMs",
                        _timeoutPolicy.DefaultProviderStartupTimeoutMs);
                    break;
            }
        }
    }

    private static void EnsureProvider(AIProviderOptions options, AIProviderType providerType, string executablePath)
    {
        // An existing entry is kept whole, even if its ExecutablePath is empty, so configured
        // values win over these defaults.
        if (options.Providers.ContainsKey(providerType))
        {
            return;
        }

        options.Providers[providerType] = new ProviderConfiguration
        {
            Type = providerType,
            ExecutablePath = executablePath,
            Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        };
    }

    private static void EnsureSetting(IDictionary<string, string> settings, string key, int value)
    {
        // Keys are compared case-insensitively here, whatever comparer the map has. A key whose
        // value is only whitespace counts as missing, so {"timeoutseconds": " "} still gets the
        // policy value written.
        if (settings.Any(pair => string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) &&
                                 !string.IsNullOrWhiteSpace(pair.Value)))
        {
            return;
        }

        // Invariant culture keeps the number free of locale formatting; for example, a policy
        // value of 1800 is stored as "1800".
        settings[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
