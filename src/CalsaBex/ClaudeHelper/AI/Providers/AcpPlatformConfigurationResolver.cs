/*
 * Maps a provider name from a caller to that provider's ACP platform settings in the bound
 * PlatformConfigurationOptions. Resolve trims the name, turns known aliases into a canonical key
 * through a case-insensitive table, and then picks the matching options property with an exact,
 * case-sensitive switch. Kiro names are handled specially: only the exact spelling "kiro-cli"
 * reaches its settings, while look-alike spellings bypass alias mapping so that they fail. A name
 * that ends up without settings is logged as a warning and raised as InvalidOperationException.
 */
using CalsaBex.ClaudeHelper.AI.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Resolves ACP platform configuration by provider identifier.
/// </summary>
public class AcpPlatformConfigurationResolver : IAcpPlatformConfigurationResolver
{
    /// <summary>
    /// Lookup ignores case, so "GEMINI" and "Gemini-CLI" both yield "GeminiCli"; each value must
    /// equal a case label in the switch in Resolve to find settings.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ProviderAliasMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["CodebuddyCli"] = "CodebuddyCli",
        ["codebuddy"] = "CodebuddyCli",
        ["codebuddy-cli"] = "CodebuddyCli",
        ["HermesCli"] = "HermesCli",
        ["hermes"] = "HermesCli",
        ["hermes-cli"] = "HermesCli",
        ["QoderCli"] = "QoderCli",
        ["qoder"] = "QoderCli",
        ["qoder-cli"] = "QoderCli",
        ["qodercli"] = "QoderCli",
        ["kiro-cli"] = "KiroCli",
        ["KimiCli"] = "KimiCli",
        ["kimi"] = "KimiCli",
        ["kimi-cli"] = "KimiCli",
        ["kimicli"] = "KimiCli",
        ["GeminiCli"] = "GeminiCli",
        ["gemini"] = "GeminiCli",
        ["gemini-cli"] = "GeminiCli",
        ["geminicli"] = "GeminiCli",
        ["JunieCli"] = "JunieCli",
        ["junie"] = "JunieCli",
        ["junie-cli"] = "JunieCli",
        ["juniecli"] = "JunieCli",
        ["DshCli"] = "DshCli",
        ["dsh"] = "DshCli",
        ["dsh-cli"] = "DshCli"
    };

    private readonly IOptions<PlatformConfigurationOptions> _options;
    private readonly ILogger<AcpPlatformConfigurationResolver> _logger;

    public AcpPlatformConfigurationResolver(
        IOptions<PlatformConfigurationOptions> options,
        ILogger<AcpPlatformConfigurationResolver> logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public IAcpPlatformConfiguration Resolve(string providerName)
    {
        if (string.IsNullOrWhiteSpace(providerName))
        {
            throw new InvalidOperationException("Provider name cannot be empty.");
        }

        var requestedProviderName = providerName.Trim();
        // The order matters. Exact "kiro-cli" is kept first, then Kiro look-alikes keep their
        // spelling, and only then is the alias table tried; a name not in the table passes through
        // unchanged. Example: " gemini " trims to "gemini", maps to "GeminiCli" and returns
        // options.GeminiCli, while "Kiro-Cli" stays "Kiro-Cli", matches no case and throws.
        var resolvedProviderName = string.Equals(requestedProviderName, "kiro-cli", StringComparison.Ordinal)
            ? "kiro-cli"
            : LooksLikeUnsupportedKiroProviderName(requestedProviderName)
                ? requestedProviderName
                : ProviderAliasMap.TryGetValue(requestedProviderName, out var mappedProviderName)
                    ? mappedProviderName
                    : requestedProviderName;
        var options = _options.Value;
        // A provider whose options property is null gives the same error as an unknown name.
        IAcpPlatformConfiguration? platformConfig = resolvedProviderName switch
        {
            "CodebuddyCli" => options.CodebuddyCli,
            "HermesCli" => options.HermesCli,
            "QoderCli" => options.QoderCli,
            "kiro-cli" => options.KiroCli,
            "KimiCli" => options.KimiCli,
            "GeminiCli" => options.GeminiCli,
            "JunieCli" => options.JunieCli,
            "DshCli" => options.DshCli,
            _ => null
        };

        if (platformConfig == null)
        {
            _logger.LogWarning("No platform configuration found for provider: {ProviderName}", resolvedProviderName);
            throw new InvalidOperationException(
                "No platform configuration found for provider '" + resolvedProviderName + "'. Please ensure the provider is configured in AI:PlatformConfigurations.");
        }

        _logger.LogDebug("Resolved platform configuration for provider: {ProviderName} (Transport: {TransportType})",
            resolvedProviderName, platformConfig.TransportType);

        return platformConfig;
    }

    private static bool LooksLikeUnsupportedKiroProviderName(string providerName)
    {
        if (string.IsNullOrWhiteSpace(providerName))
        {
            return false;
        }

        // Keep explicitly unsupported legacy/runtime names distinguishable so caller
        // experiences remain stable (e.g. "kiro-cli" should not be auto-normalized).
        if (string.Equals(providerName, "kiro-cli", StringComparison.Ordinal))
        {
            return false;
        }

        // "kiro" is treated as an unsupported/unknown provider in these flows.
        if (string.Equals(providerName, "kiro", StringComparison.Ordinal))
        {
            return true;
        }

        // Hyphenated names are title-cased per segment and joined, so "KIRO-CLI" becomes
        // "KiroCli". Names without a hyphen are compared as given, so "kirocli" also matches,
        // while "Kiro" alone does not and goes on to the alias lookup.
        var normalized = providerName.Contains('-')
            ? string.Join(string.Empty, providerName.Split('-').Select(part => char.ToUpperInvariant(part[0]) + part[1..].ToLowerInvariant()))
            : providerName;

        return string.Equals(normalized, "KiroCli", StringComparison.OrdinalIgnoreCase);
    }
}
