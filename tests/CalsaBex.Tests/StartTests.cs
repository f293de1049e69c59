using System.ComponentModel.DataAnnotations;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Grains.ResourceLock;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Xunit;

namespace CalsaBex.Tests;

public class StartTests
{
    // The host stops at start when a section validated on start fails; the shipped file must pass
    // the program's own validators.
    [Fact]
    public void ShippedSettingsPassTheStartupValidators()
    {
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddYamlFile("appsettings.yml", optional: false)
            .Build();
        var policy = Bind<OrleansTimeoutPolicy>(configuration, "Orleans:TimeoutPolicy");
        var policyOptions = Options.Create(policy);

        AssertValid(new OrleansTimeoutPolicyValidator().Validate(null, policy));
        AssertValid(new AIServiceSettingsValidator(policyOptions).Validate(null, Bind<AIServiceSettings>(configuration, "AI:Service")));
        AssertValid(new AIProviderOptionsValidator(policyOptions).Validate(null, Bind<AIProviderOptions>(configuration, "AI:Providers")));
        AssertValid(new CodexSettingsValidator(policyOptions).Validate(null, Bind<CodexSettings>(configuration, "AI:Codex")));
        AssertValid(new OpenCodeSettingsValidator(policyOptions).Validate(null, Bind<OpenCodeSettings>(configuration, "AI:OpenCode")));
        AssertValid(new PlatformConfigurationOptionsValidator(policyOptions).Validate(
            null, Bind<PlatformConfigurationOptions>(configuration, "AI:PlatformConfigurations")));
        AssertValid(new ResourceLockOptionsValidator().Validate(null, Bind<ResourceLockOptions>(configuration, "ResourceLocks")));

        var vsCodeServer = Bind<VsCodeServerOptions>(configuration, "VsCodeServer");
        var errors = new List<ValidationResult>();
        Assert.True(Validator.TryValidateObject(vsCodeServer, new ValidationContext(vsCodeServer), errors, validateAllProperties: true),
            string.Join("; ", errors.Select(error => error.ErrorMessage)));
        Assert.True(RuntimePathResolver.TryValidateConfiguredBasePath(configuration["ServerData:Home"], out var homeError), homeError);
    }

    private static T Bind<T>(IConfiguration configuration, string section) where T : new()
    {
        Assert.True(configuration.GetSection(section).Exists(), section);
        var options = new T();
        configuration.GetSection(section).Bind(options);
        return options;
    }

    private static void AssertValid(ValidateOptionsResult result) => Assert.True(result.Succeeded, result.FailureMessage);
}
