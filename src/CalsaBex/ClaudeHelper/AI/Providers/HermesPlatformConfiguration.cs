/*
 * Describes how to start the Hermes CLI as an ACP agent over stdio, with nested settings for
 * choosing an authentication method and for the default session values. The Get methods return the
 * launch properties unchanged, and Validate checks them before use. ResolveClientVersion uses the
 * configured value if there is one, then the assembly version, then "1.0.0". The authentication
 * section picks a method from those the agent advertises. The session defaults flatten into one
 * case-insensitive dictionary.
 */
using CalsaBex.ClaudeHelper.AcpImp;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;
using System.Collections.Generic;
using System.Linq;

namespace CalsaBex.ClaudeHelper.AI.Providers;

public sealed class HermesPlatformConfiguration : IAcpPlatformConfiguration
{
    public string ProviderName { get; set; } = AIProviderType.HermesCli.ToStringValue();

    public AcpTransportType TransportType => AcpTransportType.Stdio;

    public string ExecutablePath { get; set; } = "hermes";

    public string Arguments { get; set; } = "acp";

    /// <summary>
    /// 120000 ms is two minutes; Validate rejects zero or negative values.
    /// </summary>
    public int StartupTimeoutMs { get; set; } = 120000;

    public string ClientName { get; set; } = "TallaTia";

    public string? ClientVersion { get; set; }

    public Dictionary<string, string>? EnvironmentVariables { get; set; }

    public HermesAuthenticationConfiguration Authentication { get; set; } = new();

    public HermesSessionDefaultsConfiguration SessionDefaults { get; set; } = new();

    public string GetExecutablePath() => ExecutablePath;

    public string GetArguments() => Arguments;

    public TimeSpan GetStartupTimeout() => TimeSpan.FromMilliseconds(StartupTimeoutMs);

    public Dictionary<string, string>? GetEnvironmentVariables() => EnvironmentVariables;

    public string ResolveClientVersion()
    {
        if (!string.IsNullOrWhiteSpace(ClientVersion))
        {
            return ClientVersion!;
        }

        return typeof(HermesPlatformConfiguration).Assembly.GetName().Version?.ToString() ?? "1.0.0";
    }

    /// <summary>
    /// Checks run in order and the first failure throws. Arguments is not checked, so an empty
    /// argument string passes.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(ExecutablePath))
        {
            throw new InvalidOperationException(
                "HermesPlatformConfiguration: ExecutablePath is required for HermesCli provider.");
        }

        if (StartupTimeoutMs <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(StartupTimeoutMs),
                StartupTimeoutMs,
                "HermesPlatformConfiguration: StartupTimeoutMs must be greater than 0.");
        }

        if (string.IsNullOrWhiteSpace(ClientName))
        {
            throw new InvalidOperationException(
                "HermesPlatformConfiguration: ClientName is required for HermesCli provider.");
        }
    }
}

public sealed class HermesAuthenticationConfiguration
{
    public string? PreferredMethodId { get; set; }

    public Dictionary<string, string> MethodInfo { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The preferred id is used only if the agent advertises it, compared case-insensitively, and
    /// it is returned as configured. For example, with preferred "API-KEY" and advertised [oauth,
    /// api-key], the result is "API-KEY"; with preferred "x", it is "oauth". An empty list gives
    /// null.
    /// </summary>
    public string? ResolveMethodId(IReadOnlyList<AuthMethod> advertisedMethods)
    {
        if (!string.IsNullOrWhiteSpace(PreferredMethodId) &&
            advertisedMethods.Any(method => string.Equals(method.Id, PreferredMethodId, StringComparison.OrdinalIgnoreCase)))
        {
            return PreferredMethodId;
        }

        return advertisedMethods.FirstOrDefault()?.Id;
    }
}

public sealed class HermesSessionDefaultsConfiguration
{
    public string? Model { get; set; }

    public string? ModeId { get; set; } = PermissionMode.bypassPermissions.ToString();

    public Dictionary<string, string> Metadata { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// model and modeId are added only when non-blank, and Metadata is copied afterwards. Keys
    /// ignore case, so a metadata key "Model" overwrites the model entry. Because ModeId defaults
    /// to bypassPermissions, modeId is present unless it is cleared.
    /// </summary>
    public IReadOnlyDictionary<string, object?> ToDictionary()
    {
        var merged = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(Model))
        {
            merged["model"] = Model;
        }

        if (!string.IsNullOrWhiteSpace(ModeId))
        {
            merged["modeId"] = ModeId;
        }

        foreach (var entry in Metadata)
        {
            merged[entry.Key] = entry.Value;
        }

        return merged;
    }
}
