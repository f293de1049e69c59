/*
 * Wires the gRPC layer into the host in two steps. AddPCodeGrpcApplicationServices fills the
 * dependency-injection container with the application services and helpers that gRPC services can
 * inject, and MapPCodeGrpcServices exposes each gRPC service as an endpoint. Application services
 * and helpers are registered transient, so each resolution builds a fresh instance. The business
 * error tables are singletons added repeatedly under the single interface IGrpcBusinessErrorTable.
 * The registration method runs on the service collection before the app is built, and the mapping
 * method runs afterwards on its route builder, where every mapped service's constructor
 * dependencies must be resolvable.
 */
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Application.Contracts.Sagas;
using CalsaBex.Application.ScopeSuggestion;
using CalsaBex.Application.Services;
using CalsaBex.Web.GrpcServices.Community;
using CalsaBex.Web.GrpcServices.Config;
using CalsaBex.Web.GrpcServices.Coordination;
using CalsaBex.Web.GrpcServices.Hero;
using CalsaBex.Web.GrpcServices.Platform;
using CalsaBex.Web.GrpcServices.Project;
using CalsaBex.Web.GrpcServices.Session;
using CalsaBex.Web.Services;

namespace CalsaBex.Web.GrpcServices;

/// <summary>
/// Central registration for every gRPC service, application dependency, and business error table.
/// </summary>
public static class GrpcServiceCatalog
{
    /// <summary>
    /// Returns the same collection so further registrations can be chained. Order matters only for
    /// the repeated IGrpcBusinessErrorTable entries. Resolving
    /// IEnumerable&lt;IGrpcBusinessErrorTable&gt; yields all seven tables in the order they are
    /// added here, while resolving a single IGrpcBusinessErrorTable yields only the last one,
    /// CoordinationGrpcErrorTable.
    /// </summary>
    public static IServiceCollection AddPCodeGrpcApplicationServices(this IServiceCollection services)
    {
        // First of the error tables. Each later AddSingleton for the same interface adds another
        // entry rather than replacing this one, because AddSingleton does not check for an
        // existing registration.
        services.AddSingleton<IGrpcBusinessErrorTable, HttpStatusGrpcErrorTable>();

        // With a transient lifetime, two consumers in one request receive two separate instances,
        // so these classes cannot share in-memory state through the container.
        services.AddTransient<IServerTimeAppService, ServerTimeAppService>();
        services.AddTransient<IConcurrencyAppService, ConcurrencyAppService>();
        services.AddTransient<IDataAggregationQueryAppService, DataAggregationQueryAppService>();
        services.AddTransient<IHistoricalTimelineQueryAppService, HistoricalTimelineQueryAppService>();
        services.AddTransient<IReportsAppService, ReportsAppService>();
        services.AddTransient<ITokenThroughputAppService, TokenThroughputAppService>();
        services.AddTransient<ISystemSettingsAppService, SystemSettingsAppService>();

        services.AddSingleton<IGrpcBusinessErrorTable, PlatformGrpcErrorTable>();

        services.AddTransient<IImageAccessAppService, ImageAccessAppService>();
        services.AddTransient<IDoubaoConnectionTestAppService, DoubaoConnectionTestAppService>();
        // Concrete types with no interface are registered as themselves, so consumers must ask for
        // the class type directly. The same applies to the saga readers, the session resolver, the
        // Git helpers and the scope helpers below.
        services.AddTransient<IndexTemplateProxy>();

        services.AddTransient<IAgentTemplateAppService, AgentTemplateAppService>();
        services.AddTransient<ICharacterTemplateAppService, CharacterTemplateAppService>();

        services.AddSingleton<IGrpcBusinessErrorTable, ConfigGrpcErrorTable>();

        services.AddTransient<ISagaAppService, SagaAppService>();
        services.AddTransient<SagaFileReader>();

        services.AddTransient<ISagaOverviewAppService, SagaOverviewAppService>();
        services.AddTransient<SagaGoalExcerptReader>();
        services.AddTransient<SagaControlSessionResolver>();

        services.AddTransient<IProjectBranchValidationAppService, ProjectBranchValidationAppService>();
        services.AddTransient<IOpenSpecChangesAppService, OpenSpecChangesAppService>();
        services.AddTransient<GitGrpcHelper>();
        services.AddTransient<GitWatchGrpcHelper>();
        // Although it is added after the project services, this table sits fourth in an
        // enumeration of error tables, after the HTTP-status, platform and config tables.
        services.AddSingleton<IGrpcBusinessErrorTable, ProjectGrpcErrorTable>();

        // Scope errors get their own table here, while the scope-related types
        // SessionScopeAppService, ScopeHintCardResolver and ScopeDirectoryBuilder are registered
        // in the session group below.
        services.AddSingleton<IGrpcBusinessErrorTable, ScopeGrpcErrorTable>();

        services.AddTransient<IHeroAvatarLibraryAppService, HeroAvatarLibraryAppService>();
        services.AddSingleton<IGrpcBusinessErrorTable, HeroGrpcErrorTable>();

        // Community
        services.AddTransient<IScheduledPlanAppService, ScheduledPlanAppService>();
        services.AddTransient<ICommunityPresetInstallationAppService, CommunityPresetInstallationAppService>();
        services.AddTransient<ICalreroTaskSourcesAppService, CalreroTaskSourcesAppService>();
        services.AddTransient<ICalreroTaskCommunityGalleryAppService, CalreroTaskCommunityGalleryAppService>();
        services.AddTransient<IPresetTaskAppService, PresetTaskAppService>();
        services.AddTransient<IDocsPresetAppService, DocsPresetAppService>();
        services.AddTransient<IGitHubAuthAppService, GitHubAuthAppService>();

        // Coordination
        services.AddTransient<CalsaBex.Application.Contracts.Coordination.IResourceLockAppService, CalsaBex.Application.Services.ResourceLockAppService>();
        services.AddSingleton<IGrpcBusinessErrorTable, CoordinationGrpcErrorTable>();

        // Session workflow + sub-services
        services.AddTransient<ISessionCrudAppService, SessionCrudAppService>();
        services.AddTransient<ISessionMessagingAppService, SessionMessagingAppService>();
        services.AddTransient<ISessionProposalAppService, SessionProposalAppService>();
        services.AddTransient<ISessionChatAppService, SessionChatAppService>();
        services.AddTransient<ISessionAgentSwitchAppService, SessionAgentSwitchAppService>();
        services.AddTransient<ISessionCalreroTaskAppService, SessionCalreroTaskAppService>();
        services.AddTransient<ISessionValidationAppService, SessionValidationAppService>();
        services.AddTransient<ISessionWorkspaceAppService, SessionWorkspaceAppService>();
        services.AddTransient<ISessionScopeAppService, SessionScopeAppService>();
        services.AddTransient<CalsaBex.Application.ScopeSuggestion.ScopeHintCardResolver>();
        services.AddTransient<CalsaBex.Application.ScopeSuggestion.ScopeDirectoryBuilder>();
        services.AddTransient<ISessionVsCodeServerAppService, SessionVsCodeServerAppService>();

        return services;
    }

    /// <summary>
    /// Maps every gRPC service endpoint.
    /// </summary>
    public static void MapPCodeGrpcServices(this IEndpointRouteBuilder grpc)
    {
        // Each MapGrpcService call routes every RPC declared by that service. Endpoint routing
        // matches by request path, so the order of these calls does not change which service
        // answers a call.
        grpc.MapGrpcService<SystemInfoGrpcService>();

        // Platform
        grpc.MapGrpcService<TimeGrpcService>();
        grpc.MapGrpcService<VersionGrpcService>();
        grpc.MapGrpcService<VersionInfoGrpcService>();
        grpc.MapGrpcService<DiagnosticsGrpcService>();
        grpc.MapGrpcService<StatisticsGrpcService>();
        grpc.MapGrpcService<NotificationGrpcService>();
        grpc.MapGrpcService<SteamGrpcService>();
        grpc.MapGrpcService<SystemGrpcService>();
        // Both SystemGrpcService and SystemV2GrpcService are mapped, so both are served at the
        // same time. The same holds for HeroSettingsGrpcService and HeroSettingsV2GrpcService
        // below.
        grpc.MapGrpcService<SystemV2GrpcService>();

        // Application config
        grpc.MapGrpcService<FrontendConfigGrpcService>();
        grpc.MapGrpcService<StandardPhraseGrpcService>();
        grpc.MapGrpcService<ChatProfileGrpcService>();
        grpc.MapGrpcService<QuickActionsGrpcService>();
        grpc.MapGrpcService<TemplatesGrpcService>();
        grpc.MapGrpcService<PlanningDirectionDefaultsGrpcService>();
        grpc.MapGrpcService<MagpieGrpcService>();
        grpc.MapGrpcService<OmniRouteGrpcService>();
        grpc.MapGrpcService<DoubaoVoiceGrpcService>();
        grpc.MapGrpcService<AppManagementGrpcService>();
        grpc.MapGrpcService<FavoritesGrpcService>();
        grpc.MapGrpcService<ImagesGrpcService>();

        // Project, input, prompts, documentation
        grpc.MapGrpcService<SagaGrpcService>();
        grpc.MapGrpcService<SagaOverviewGrpcService>();
        grpc.MapGrpcService<GitConfigGrpcService>();
        grpc.MapGrpcService<GitGrpcService>();
        grpc.MapGrpcService<ProjectGrpcService>();
        grpc.MapGrpcService<ProjectPromptGrpcService>();
        grpc.MapGrpcService<VaultGrpcService>();
        grpc.MapGrpcService<OpenSpecGrpcService>();
        grpc.MapGrpcService<PathReferenceGrpcService>();
        grpc.MapGrpcService<CalreroInputGrpcService>();
        grpc.MapGrpcService<PromptsGrpcService>();
        grpc.MapGrpcService<VsCodeServerGrpcService>();

        // Hero
        grpc.MapGrpcService<HeroGrpcService>();
        grpc.MapGrpcService<HeroSettingsGrpcService>();
        grpc.MapGrpcService<HeroSettingsV2GrpcService>();
        grpc.MapGrpcService<HeroScenariosGrpcService>();
        grpc.MapGrpcService<HeroAchievementsGrpcService>();

        // Community
        grpc.MapGrpcService<CommunityPresetsGrpcService>();
        grpc.MapGrpcService<CalreroTaskSourcesGrpcService>();
        grpc.MapGrpcService<CalreroTaskCommunityGalleryGrpcService>();
        grpc.MapGrpcService<PresetTasksGrpcService>();
        grpc.MapGrpcService<ScheduledPlansGrpcService>();
        grpc.MapGrpcService<DocsPresetsGrpcService>();
        grpc.MapGrpcService<GitHubAuthGrpcService>();
        grpc.MapGrpcService<SkillGalleryGrpcService>();
        grpc.MapGrpcService<SkillInstallStreamGrpcService>();
        grpc.MapGrpcService<SoulMarketplaceGrpcService>();
        grpc.MapGrpcService<TraitMarketplaceGrpcService>();

        // Resource locking
        grpc.MapGrpcService<ResourceLockGrpcService>();

        // Session workflow
        grpc.MapGrpcService<SessionsGrpcService>();
        grpc.MapGrpcService<SessionMessagingGrpcService>();
        grpc.MapGrpcService<SessionProposalGrpcService>();
        grpc.MapGrpcService<SessionWorkspaceGrpcService>();
        // A new gRPC service needs a MapGrpcService line here, and whatever it injects must be
        // registered in the container, or activating it fails when it is called.
        grpc.MapGrpcService<SessionScopeGrpcService>();
    }
}
