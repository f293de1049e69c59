using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.DomainServices.Claude;
using CalsaBex.DomainServices.Options;
using CalsaBex.DomainServices.ProposalDescriptionMemory;
using CalsaBex.Models;
using TallaTia.Libs.Git;
using Volo.Abp.Autofac;
using Volo.Abp.Modularity;

namespace CalsaBex.DomainServices;

/// <summary>
/// ModelsModule must be set up before this module, because services here use its types.
/// </summary>
[DependsOn(typeof(ModelsModule), typeof(AbpAutofacModule))]
public class CalsaBexDomainServiceModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();

        // Most services are transient, so each resolve gets a new instance that holds no shared
        // state.
        context.Services.AddTransient<IStructuredMessageDomainService, StructuredMessageDomainService>();
        context.Services.AddTransient<IOpenSpecService, OpenSpecService>();
        context.Services.AddTransient<IOpenSpecFileService, OpenSpecFileService>();
        context.Services.AddTransient<OpenSpecValidationService>();
        context.Services.AddTransient<IHistoricalMessageFilter, HistoricalMessageFilter>();
        context.Services.AddSingleton<ClaudeMessageMapper>();

        // Register TallaTia.Libs.Git services
        context.Services.AddTallaTiaGit();
        // AddTallaTiaGit registers the library services first; IGitService is then added on top of
        // them.
        context.Services.AddTransient<IGitService, GitService>();
        context.Services.AddTransient<IWorkspaceService, WorkspaceService>();

        // Local VS Code launching for sessions
        context.Services.AddTransient<IVsCodeLauncherService, VsCodeLauncherService>();

        // Register images domain service
        context.Services.AddTransient<IImagesDomainService, ImagesDomainService>();

        // Register ToolResult image message emitter
        context.Services.AddTransient<IToolResultImageMessageEmitter, ToolResultImageMessageEmitter>();

        // Register Session background image domain service
        context.Services.AddTransient<ISessionBackgroundImageDomainService, SessionBackgroundImageDomainService>();

        // Register VS Code Server services
        context.Services.AddSingleton<VsCodeServerManager>();
        // TryAdd keeps any TimeProvider already registered, for example a fake clock in tests, and
        // adds the system clock only when none exists.
        context.Services.TryAddSingleton(System.TimeProvider.System);
        context.Services.AddSingleton<ICodeServerInstanceProcessHost, CodeServerInstanceProcessHost>();
        // The launcher is built by hand because it takes an operating system value and a locator
        // delegate that the container cannot resolve.
        context.Services.AddSingleton<IHostPathLauncher>(
            static _ => new HostPathLauncher(
                new HostProcessStarter(),
                HostPathEnvironment.CurrentOperatingSystem,
                HostPathEnvironment.LocateVsCode));
        context.Services.AddSingleton<CodeServerInstanceRegistry>();
        context.Services.AddHostedService<CodeServerInstanceSweeper>();
        // ValidateOnStart makes startup fail when the "VsCodeServer" section breaks its data
        // annotations, rather than failing at first use.
        context.Services.AddOptions<VsCodeServerOptions>()
            .Bind(configuration.GetSection("VsCodeServer"))
            .ValidateDataAnnotations()
            .ValidateOnStart();

        // Register images storage options
        context.Services.AddOptions<ImagesStorageOptions>()
            .Bind(configuration.GetSection("ImagesStorage"));

        // Register proposal description memory; the store keeps per-project locks, so it is shared
        context.Services.AddSingleton<IProposalDescriptionMemoryStore, ProposalDescriptionMemoryStore>();
        context.Services.AddTransient<IProposalDescriptionMemoryRetriever, ProposalDescriptionMemoryRetriever>();
        context.Services.AddTransient<IProposalDescriptionMemoryContextBuilder, ProposalDescriptionMemoryContextBuilder>();
        context.Services.AddTransient<IProposalDescriptionMemoryService, ProposalDescriptionMemoryService>();

        // Register proposal name validation service
        context.Services.AddTransient<IProposalNameValidationService, ProposalNameValidationService>();

        // Register quick action executor service and options
        context.Services.AddTransient<IQuickActionExecutor, QuickActionExecutor>();
        // These defaults are set in code; 1048576 bytes is 1024 × 1024, one megabyte.
        context.Services.AddOptions<QuickActionOptions>()
            .Configure(options =>
            {
                // Default values per design specification
                options.MaxOutputSizeBytes = 1048576; // 1MB
                options.DefaultTimeoutSeconds = 30;
            });

        // Register command registry options for safe command execution
        context.Services.AddOptions<CommandRegistryOptions>()
            .Configure(options =>
            {
                // Default values per design specification
                options.DefaultTimeoutSeconds = 30;
                options.MaxOutputSizeBytes = 1048576; // 1MB
                // Path checks for registered commands are strict unless a later configuration
                // turns them off.
                options.StrictPathValidation = true; // Enhanced security by default
            });
    }
}
