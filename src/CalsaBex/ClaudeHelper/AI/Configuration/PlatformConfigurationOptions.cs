/*
 * Binds per-CLI platform sections and shared environment variables from configuration, then
 * validates each section's optional startup timeout. Every typed section goes through
 * ValidateStartupTimeout. There a null value is skipped, a non-positive value fails, and a value
 * above the Orleans long-running ceiling in milliseconds fails. All failures are gathered into one
 * result.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using CalsaBex.ClaudeHelper.AI.Providers;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

public class PlatformConfigurationOptions
{
    public CodebuddyPlatformConfiguration? CodebuddyCli { get; set; }
    public HermesPlatformConfiguration? HermesCli { get; set; }
    public QoderCliPlatformConfiguration? QoderCli { get; set; }

    /// <summary>
    /// appsettings：AI:PlatformConfigurations:kiro-cli
    /// </summary>
    [ConfigurationKeyName("kiro-cli")]
    public KiroCliPlatformConfiguration? KiroCli { get; set; }

    public KimiCliPlatformConfiguration? KimiCli { get; set; }
    public GeminiCliPlatformConfiguration? GeminiCli { get; set; }
    public JunieCliPlatformConfiguration? JunieCli { get; set; }
    public DshCliPlatformConfiguration? DshCli { get; set; }


    public Dictionary<string, string>? EnvironmentVariables { get; set; }
}

public class PlatformConfigurationOptionsValidator(IOptions<OrleansTimeoutPolicy>? timeoutPolicy = null)
    : IValidateOptions<PlatformConfigurationOptions>
{
    /// <summary>
    /// Without a registered policy the defaults apply, so startup timeouts are capped at 7200
    /// seconds, which is 7200000 ms.
    /// </summary>
    private readonly OrleansTimeoutPolicy _timeoutPolicy = timeoutPolicy?.Value ?? new OrleansTimeoutPolicy();

    public ValidateOptionsResult Validate(string? name, PlatformConfigurationOptions options)
    {
        if (options is null)
        {
            return ValidateOptionsResult.Fail("Platform configuration options are required.");
        }

        var failures = new List<string>();
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:CodebuddyCli:StartupTimeoutMs",
            options.CodebuddyCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:HermesCli:StartupTimeoutMs",
            options.HermesCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:QoderCli:StartupTimeoutMs",
            options.QoderCli?.StartupTimeoutMs,
            failures);
        // The key says "kiro-cli" because that property binds from the section named by its
        // ConfigurationKeyName attribute, so the message points at the real configuration path.
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:kiro-cli:StartupTimeoutMs",
            options.KiroCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:KimiCli:StartupTimeoutMs",
            options.KimiCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:GeminiCli:StartupTimeoutMs",
            options.GeminiCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:JunieCli:StartupTimeoutMs",
            options.JunieCli?.StartupTimeoutMs,
            failures);
        ValidateStartupTimeout(
            "AI:PlatformConfigurations:DshCli:StartupTimeoutMs",
            options.DshCli?.StartupTimeoutMs,
            failures);

        if (failures.Count == 0)
        {
            return ValidateOptionsResult.Success;
        }

        return ValidateOptionsResult.Fail(failures);
    }

    private void ValidateStartupTimeout(string key, int? value, ICollection<string> failures)
    {
        // A null arises at least when the section itself is missing, and it is accepted without a
        // message.
        if (!value.HasValue)
        {
            return;
        }

        if (value.Value <= 0)
        {
            failures.Add($"{key} must be greater than 0.");
            // Returning here keeps a non-positive value from also being compared against the
            // ceiling, so it gets exactly one message.
            return;
        }

        // With the default policy, 120000 passes and 7200001 fails.
        if (value.Value > _timeoutPolicy.GetLongRunningExecutionCeilingMs())
        {
            failures.Add(
                $"{key} must not exceed {_timeoutPolicy.GetLongRunningExecutionCeilingMs()} milliseconds.");
        }
    }
}
