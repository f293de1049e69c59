/*
 * Exposes project operations over gRPC by turning each protobuf request into a call on an
 * application service and mapping the result back into the matching protobuf response through the
 * shared GrpcMessageMapper. Each handler parses identifiers with ParseGuid, converts message
 * bodies to DTOs with Body, and checks required strings with Require or Check. These steps all run
 * inside the delegate handed to ProjectGrpcFailures.RunAsync, so their BusinessExceptions are
 * raised within that wrapper rather than before it is entered. Handlers that work with filesystem
 * or repository paths also nest the call inside ProjectGrpcFailures.RunWithPathErrorsAsync.
 */
using Google.Protobuf;
using Grpc.Core;
using CalsaBex.Application.Contracts;
using CalsaBex.Orleans;
using CalsaBex.Web.Services;
using ProjectDto=CalsaBex.Application.Contracts.Dto.ProjectDto;
using ValidateMonoSpecsRequestDto=CalsaBex.Application.Contracts.Dto.ValidateMonoSpecsRequestDto;

namespace CalsaBex.Web.GrpcServices.Project;

/// <summary>
/// Each override is stateless apart from the injected services, so one instance can serve
/// concurrent calls as long as those services allow it.
/// </summary>
public sealed class ProjectGrpcService : CalsaBex.HttpApi.GrpcContracts.Project.V1.ProjectService.ProjectServiceBase
{
    /// <summary>
    /// Main application service; it handles every project, standard-words, mono-specs,
    /// design-document, path-validation and code-server operation here.
    /// </summary>
    private readonly IProjectAppService _project;
    /// <summary>
    /// Used only by ValidateProjectBranch.
    /// </summary>
    private readonly IProjectBranchValidationAppService _branches;
    /// <summary>
    /// Used only by GetProjectVaults; a null result from it means the project does not exist.
    /// </summary>
    private readonly CalsaBex.Application.Services.IProjectScopedVaultResolver _vaultResolver;
    /// <summary>
    /// Used only by GetProjectGitWatchStatus.
    /// </summary>
    private readonly GitWatchGrpcHelper _watch;
    /// <summary>
    /// Converts protobuf bodies to DTOs in Body, and converts results to each response type through
    /// ToResponse.
    /// </summary>
    private readonly GrpcMessageMapper _mapper;

    /// <summary>
    /// Tuple deconstruction assigns all five dependencies in parameter order; no null checks are
    /// made here.
    /// </summary>
    public ProjectGrpcService(IProjectAppService project, IProjectBranchValidationAppService branches, CalsaBex.Application.Services.IProjectScopedVaultResolver vaultResolver, GitWatchGrpcHelper watch, GrpcMessageMapper mapper) => (_project,_branches,_vaultResolver,_watch,_mapper)=(project,branches,vaultResolver,watch,mapper);

    /// <summary>
    /// Body throws "Request body is required." when r.Body is unset, so CreateAsync never receives
    /// a null DTO.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateProjectResponse> CreateProject(CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateProjectRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateProjectResponse>(await ProjectGrpcFailures.RunAsync(() => _project.CreateAsync(Body<CalsaBex.Application.Contracts.Dto.CreateProjectDto>(r.Body))));
    /// <summary>
    /// Takes no input from the request; the demo project is built entirely by the application
    /// service.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateDemoProjectResponse> CreateDemoProject(CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateDemoProjectRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.CreateDemoProjectResponse>(await ProjectGrpcFailures.RunAsync(() => _project.CreateDemoProjectAsync()));
    /// <summary>
    /// C# evaluates arguments left to right, so a malformed id is reported before a missing body is
    /// checked.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateProjectResponse> UpdateProject(CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateProjectRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateProjectResponse>(await ProjectGrpcFailures.RunAsync(() => _project.UpdateAsync(ParseGuid(r.Id,"id"), Body<CalsaBex.Application.Contracts.Dto.UpdateProjectDto>(r.Body))));
    /// <summary>
    /// RunAsync needs a delegate that returns a value, so the delete is wrapped in a lambda
    /// returning a placeholder true that is discarded; callers always receive an empty
    /// DeleteProjectResponse on success.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.DeleteProjectResponse> DeleteProject(CalsaBex.HttpApi.GrpcContracts.Project.V1.DeleteProjectRequest r, ServerCallContext context) { await ProjectGrpcFailures.RunAsync(async () => { await _project.DeleteAsync(ParseGuid(r.Id,"id")); return true; }); return new CalsaBex.HttpApi.GrpcContracts.Project.V1.DeleteProjectResponse(); }
    /// <summary>
    /// r.Refresh is passed straight through, and the call's cancellation token lets a dropped
    /// client stop the lookup.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsResponse> GetProjectStandardWords(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsResponse>(await ProjectGrpcFailures.RunAsync(() => _project.GetStandardWordsAsync(ParseGuid(r.ProjectId,"project_id"), r.Refresh, context.CancellationToken)));
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsManagementResponse> GetProjectStandardWordsManagement(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsManagementRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectStandardWordsManagementResponse>(await ProjectGrpcFailures.RunAsync(() => _project.GetStandardWordsManagementAsync(ParseGuid(r.ProjectId,"project_id"), context.CancellationToken)));
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectStandardWordsManagementResponse> SaveProjectStandardWordsManagement(CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectStandardWordsManagementRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectStandardWordsManagementResponse>(await ProjectGrpcFailures.RunAsync(() => _project.SaveStandardWordsManagementAsync(ParseGuid(r.ProjectId,"project_id"), Body<CalsaBex.Application.Contracts.Dto.SaveProjectStandardWordsManagementRequestDto>(r.Body), context.CancellationToken)));
    /// <summary>
    /// Unlike the standard-words handlers, this one passes no cancellation token.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetMonoSpecsManagementResponse> GetMonoSpecsManagement(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetMonoSpecsManagementRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetMonoSpecsManagementResponse>(await ProjectGrpcFailures.RunAsync(() => _project.GetMonoSpecsManagementAsync(ParseGuid(r.ProjectId,"project_id"))));
    /// <summary>
    /// Reload takes only the project id and no cancellation token.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.ReloadMonoSpecsResponse> ReloadMonoSpecs(CalsaBex.HttpApi.GrpcContracts.Project.V1.ReloadMonoSpecsRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.ReloadMonoSpecsResponse>(await ProjectGrpcFailures.RunAsync(() => _project.ReloadMonoSpecsAsync(ParseGuid(r.ProjectId,"project_id"))));
    /// <summary>
    /// Requires both a valid project_id and a body; the clone can be cancelled through the call's
    /// token.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.CloneMonoSpecsRepositoriesResponse> CloneMonoSpecsRepositories(CalsaBex.HttpApi.GrpcContracts.Project.V1.CloneMonoSpecsRepositoriesRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.CloneMonoSpecsRepositoriesResponse>(await ProjectGrpcFailures.RunAsync(() => _project.CloneMonoSpecsRepositoriesAsync(ParseGuid(r.ProjectId,"project_id"), Body<CalsaBex.Application.Contracts.Dto.MonoSpecsCloneRepositoriesRequestDto>(r.Body), context.CancellationToken)));
    /// <summary>
    /// An unset optional path becomes null and then string.Empty, so the service always receives a
    /// non-null string; for example, a request with no path and Force=true calls
    /// RemoveMonoSpecsRepositoryCheckoutAsync(id, "", true).
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.RemoveMonoSpecsRepositoryCheckoutResponse> RemoveMonoSpecsRepositoryCheckout(CalsaBex.HttpApi.GrpcContracts.Project.V1.RemoveMonoSpecsRepositoryCheckoutRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.RemoveMonoSpecsRepositoryCheckoutResponse>(await ProjectGrpcFailures.RunAsync(() => _project.RemoveMonoSpecsRepositoryCheckoutAsync(ParseGuid(r.ProjectId,"project_id"), (r.HasPath ? r.Path : null) ?? string.Empty, r.Force)));
    /// <summary>
    /// Initialization takes only the project id; any further input comes from the application
    /// service.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.InitializeMonoSpecsResponse> InitializeMonoSpecs(CalsaBex.HttpApi.GrpcContracts.Project.V1.InitializeMonoSpecsRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.InitializeMonoSpecsResponse>(await ProjectGrpcFailures.RunAsync(() => _project.InitializeMonoSpecsAsync(ParseGuid(r.ProjectId,"project_id"))));
    /// <summary>
    /// Like UpdateProject, the id is parsed before the body is required.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateMonoSpecsManagementResponse> UpdateMonoSpecsManagement(CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateMonoSpecsManagementRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.UpdateMonoSpecsManagementResponse>(await ProjectGrpcFailures.RunAsync(() => _project.UpdateMonoSpecsManagementAsync(ParseGuid(r.ProjectId,"project_id"), Body<CalsaBex.Application.Contracts.Dto.UpdateMonoSpecsManagementRequestDto>(r.Body))));
    /// <summary>
    /// Path-related failures are handled first by RunWithPathErrorsAsync, and anything that escapes
    /// it then reaches RunAsync. An unset repository_path is sent as null, not as an empty string.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignDocumentResponse> GetProjectDesignDocument(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignDocumentRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignDocumentResponse>(await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(()=>_project.GetDesignDocumentAsync(ParseGuid(r.ProjectId,"project_id"), r.HasRepositoryPath ? r.RepositoryPath : null))));
    /// <summary>
    /// Uses the same nested wrappers as GetProjectDesignDocument; the target path, if any, travels
    /// inside the body DTO.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectDesignDocumentResponse> SaveProjectDesignDocument(CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectDesignDocumentRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.SaveProjectDesignDocumentResponse>(await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(()=>_project.SaveDesignDocumentAsync(ParseGuid(r.ProjectId,"project_id"), Body<CalsaBex.Application.Contracts.Dto.UpdateProjectDesignDocumentRequestDto>(r.Body)))));
    /// <summary>
    /// The site index is resolved per project and can be cancelled through the call's token.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteIndexResponse> GetProjectDesignSiteIndex(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteIndexRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteIndexResponse>(await ProjectGrpcFailures.RunAsync(() => _project.GetDesignSiteIndexAsync(ParseGuid(r.ProjectId,"project_id"), context.CancellationToken)));
    /// <summary>
    /// r.Slug is forwarded without any emptiness check, so the service decides how to handle a
    /// blank slug.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteDocumentResponse> GetProjectDesignSiteDocument(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteDocumentRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectDesignSiteDocumentResponse>(await ProjectGrpcFailures.RunAsync(() => _project.GetDesignSiteDocumentAsync(ParseGuid(r.ProjectId,"project_id"), r.Slug, context.CancellationToken)));
    /// <summary>
    /// The branch name is forwarded unchecked, while an unset repository path becomes null.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectBranchResponse> ValidateProjectBranch(CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectBranchRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectBranchResponse>(await ProjectGrpcFailures.RunAsync(() => _branches.ValidateAsync(ParseGuid(r.ProjectId,"project_id"), r.BranchName, r.HasRepositoryPath ? r.RepositoryPath : null)));
    /// <summary>
    /// Require rejects empty or whitespace-only paths; for example, "   " fails with "Path
    /// parameter is required" before ValidatePathAsync runs.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectPathResponse> ValidateProjectPath(CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectPathRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateProjectPathResponse>(await ProjectGrpcFailures.RunAsync(() => _project.ValidatePathAsync(Require(r.Path,"Path parameter is required"))));
    /// <summary>
    /// Check inspects RootPath on the mapped DTO and returns the same DTO, so validation fits
    /// inline in the call.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.ScanGitRepositoriesResponse> ScanGitRepositories(CalsaBex.HttpApi.GrpcContracts.Project.V1.ScanGitRepositoriesRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.ScanGitRepositoriesResponse>(await ProjectGrpcFailures.RunAsync(() => _project.ScanGitReposAsync(Check(Body<ScanGitReposRequestDto>(r.Body), d=>d.RootPath, "RootPath is required"))));
    /// <summary>
    /// Same pattern as ScanGitRepositories, applied to ProjectPath.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateMonoSpecsConfigResponse> ValidateMonoSpecsConfig(CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateMonoSpecsConfigRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.ValidateMonoSpecsConfigResponse>(await ProjectGrpcFailures.RunAsync(() => _project.ValidateMonoSpecsConfigAsync(Check(Body<ValidateMonoSpecsRequestDto>(r.Body), d=>d.ProjectPath, "ProjectPath is required"))));
    /// <summary>
    /// The ?? throw turns a null vault list into a NotFound business error. Its message quotes the
    /// raw request string, not the parsed Guid.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectVaultsResponse> GetProjectVaults(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectVaultsRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectVaultsResponse>(await ProjectGrpcFailures.RunAsync(async () => await _vaultResolver.ListForProjectAsync(ParseGuid(r.ProjectId,"project_id"), context.CancellationToken) ?? throw new Volo.Abp.BusinessException("PCode.Project.NotFound", $"Project '{r.ProjectId}' was not found.")));
    /// <summary>
    /// Both optional strings, interface language and sub-path, become null when unset, and path
    /// errors pass through RunWithPathErrorsAsync.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.OpenProjectInCodeServerResponse> OpenProjectInCodeServer(CalsaBex.HttpApi.GrpcContracts.Project.V1.OpenProjectInCodeServerRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.OpenProjectInCodeServerResponse>(await ProjectGrpcFailures.RunAsync(() => ProjectGrpcFailures.RunWithPathErrorsAsync(()=>_project.OpenInCodeServerAsync(ParseGuid(r.ProjectId,"project_id"), r.HasCurrentInterfaceLanguage ? r.CurrentInterfaceLanguage : null, r.HasSubPath ? r.SubPath : null))));
    /// <summary>
    /// Delegates to the git-watch helper instead of the project service.
    /// </summary>
    public override async Task<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectGitWatchStatusResponse> GetProjectGitWatchStatus(CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectGitWatchStatusRequest r, ServerCallContext context)
        => _mapper.ToResponse<CalsaBex.HttpApi.GrpcContracts.Project.V1.GetProjectGitWatchStatusResponse>(await ProjectGrpcFailures.RunAsync(() => _watch.GetStatusAsync(ParseGuid(r.ProjectId,"project_id"), context.CancellationToken)));
    /// <summary>
    /// Protobuf leaves unset message fields null, so this throws PCode.Config.RequestBodyRequired
    /// before the mapper sees the body.
    /// </summary>
    private T Body<T>(IMessage body) => _mapper.ToDto<T>(body ?? throw new Volo.Abp.BusinessException("PCode.Config.RequestBodyRequired", "Request body is required."));
    /// <summary>
    /// Empty or whitespace input yields null instead of an error, while any other text must still
    /// parse; for example, "abc" still throws through ParseGuid.
    /// </summary>
    private static Guid? ParseOptionalGuid(string value,string field) => string.IsNullOrWhiteSpace(value)?null:ParseGuid(value,field);
    /// <summary>
    /// Returns the value unchanged when it has non-whitespace content; otherwise it throws
    /// PCode.Grpc.InvalidRequest with the caller's message.
    /// </summary>
    private static string Require(string value,string message) => string.IsNullOrWhiteSpace(value)?throw new Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message):value;
    /// <summary>
    /// The selector is applied to the value and the whole value is returned, so a caller can
    /// validate one required property and keep using the object.
    /// </summary>
    private static T Check<T>(T value, Func<T,string> field, string message) => string.IsNullOrWhiteSpace(field(value))?throw new Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", message):value;
    /// <summary>
    /// Uses Guid.TryParse, so an empty string also fails. For example, ParseGuid("xyz",
    /// "project_id") throws "The value 'xyz' is not valid for project_id." under
    /// PCode.Grpc.InvalidRequest.
    /// </summary>
    private static Guid ParseGuid(string value,string field) => Guid.TryParse(value,out var guid)?guid:throw new Volo.Abp.BusinessException("PCode.Grpc.InvalidRequest", $"The value '{value}' is not valid for {field}.");
}
