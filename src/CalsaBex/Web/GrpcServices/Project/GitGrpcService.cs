/*
 * Exposes git working-copy operations over gRPC: status, branch, staging, commit, and push, pull
 * and rebase for one repository or as a batch. Each handler turns request fields into arguments
 * for GitGrpcHelper, or for IGitAppService when listing recently changed remotes. It runs that
 * call through ProjectGrpcFailures.RunAsync and maps the result with GrpcMessageMapper.
 * Single-repository calls identify their target by an optional project id, an optional repository
 * path, or both, while batch calls carry their selection in a body DTO.
 */
namespace CalsaBex.Web.GrpcServices.Project;
using Volo.Abp; using Grpc.Core; using Google.Protobuf; using CalsaBex.HttpApi.GrpcContracts.Project.V1; using CalsaBex.Application; using CalsaBex.Application.Contracts; using CalsaBex.DomainServices.Contracts; using GitCommitRequestDto = CalsaBex.DomainServices.Contracts.GitCommitRequestDto; using GitBatchOperationRequestDto = CalsaBex.DomainServices.Contracts.GitBatchOperationRequestDto;
public sealed class GitGrpcService(GitGrpcHelper git,IGitAppService gitApp, GrpcMessageMapper mapper) : GitService.GitServiceBase {
    /// <summary>
    /// Optional proto fields are read through their Has* flags, so an unset project id, path or
    /// auto-refresh flag reaches the helper as null rather than as a proto default. ForceRefresh is
    /// passed as is, and this is the one handler that hands the call's cancellation token to the
    /// helper.
    /// </summary>
    public override async Task<GetGitStatusResponse> GetGitStatus(GetGitStatusRequest r, ServerCallContext context) { var ct=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.GetStatusAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"), r.HasRepositoryPath ? r.RepositoryPath : null,r.ForceRefresh,r.HasGitAutoRefreshEnabled ? r.GitAutoRefreshEnabled : null,ct)); return m.ToResponse<GetGitStatusResponse>(output); }
    /// <summary>
    /// The branch lookup requires a project id: ParseGuid rejects an empty or malformed value. The
    /// branch string the helper returns is wrapped in GitBranchResult so the mapper can convert it.
    /// </summary>
    public override async Task<GetGitBranchResponse> GetGitBranch(GetGitBranchRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>new GitBranchResult{Branch=await git.GetBranchAsync(ParseGuid(r.ProjectId,"project_id"))}); return m.ToResponse<GetGitBranchResponse>(output); }
    public override async Task<GetRecentChangedRemotesResponse> GetRecentChangedRemotes(GetRecentChangedRemotesRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await gitApp.GetRecentChangedRemotesAsync()); return m.ToResponse<GetRecentChangedRemotesResponse>(output); }
    /// <summary>
    /// The helper's boolean outcome is wrapped in GitFileOperationResult. FilePath has no presence
    /// check, so an unset path arrives as the proto default empty string.
    /// </summary>
    public override async Task<StageGitFileResponse> StageGitFile(StageGitFileRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>new GitFileOperationResult{Success=await git.StageFileAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null,r.FilePath)}); return m.ToResponse<StageGitFileResponse>(output); }
    public override async Task<UnstageGitFileResponse> UnstageGitFile(UnstageGitFileRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>new GitFileOperationResult{Success=await git.UnstageFileAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null,r.FilePath)}); return m.ToResponse<UnstageGitFileResponse>(output); }
    /// <summary>
    /// Success is fixed at true here, and Count holds whatever number StageAllAsync returns.
    /// UnstageAllGitFiles below builds its result the same way.
    /// </summary>
    public override async Task<StageAllGitFilesResponse> StageAllGitFiles(StageAllGitFilesRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>new GitStageAllResult{Success=true,Count=await git.StageAllAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null)}); return m.ToResponse<StageAllGitFilesResponse>(output); }
    public override async Task<UnstageAllGitFilesResponse> UnstageAllGitFiles(UnstageAllGitFilesRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>new GitStageAllResult{Success=true,Count=await git.UnstageAllAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null)}); return m.ToResponse<UnstageAllGitFilesResponse>(output); }
    /// <summary>
    /// The body maps to the domain-services GitCommitRequestDto selected by the using alias. It is
    /// converted inside the lambda, so a missing body fails like any helper error.
    /// </summary>
    public override async Task<CommitGitResponse> CommitGit(CommitGitRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.CommitAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null,Body<GitCommitRequestDto>(r.Body))); return m.ToResponse<CommitGitResponse>(output); }
    public override async Task<PushGitResponse> PushGit(PushGitRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.PushAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null)); return m.ToResponse<PushGitResponse>(output); }
    public override async Task<PullGitResponse> PullGit(PullGitRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.PullAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null)); return m.ToResponse<PullGitResponse>(output); }
    /// <summary>
    /// Batch requests carry no project id or path of their own. The whole selection comes from the
    /// mapped GitBatchOperationRequestDto body, which the pull and rebase batches share.
    /// </summary>
    public override async Task<PushGitBatchResponse> PushGitBatch(PushGitBatchRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.PushBatchAsync(Body<GitBatchOperationRequestDto>(r.Body))); return m.ToResponse<PushGitBatchResponse>(output); }
    public override async Task<PullGitBatchResponse> PullGitBatch(PullGitBatchRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.PullBatchAsync(Body<GitBatchOperationRequestDto>(r.Body))); return m.ToResponse<PullGitBatchResponse>(output); }
    public override async Task<RebaseGitResponse> RebaseGit(RebaseGitRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.RebaseAsync(ParseOptionalGuid(r.HasProjectId ? r.ProjectId : null,"project_id"),r.HasRepositoryPath ? r.RepositoryPath : null)); return m.ToResponse<RebaseGitResponse>(output); }
    public override async Task<RebaseGitBatchResponse> RebaseGitBatch(RebaseGitBatchRequest r, ServerCallContext context) { _=context.CancellationToken; var m=mapper; var output=await ProjectGrpcFailures.RunAsync(async()=>await git.RebaseBatchAsync(Body<GitBatchOperationRequestDto>(r.Body))); return m.ToResponse<RebaseGitBatchResponse>(output); }
    T Body<T>(IMessage body) { return mapper.ToDto<T>(body ?? throw new BusinessException("PCode.Config.RequestBodyRequired","Request body is required.")); }
    /// <summary>
    /// Null, empty or whitespace input means no id and returns null; anything else must parse as a
    /// GUID. For example, "" gives null, while "abc" throws an error that names the field, such as
    /// project_id.
    /// </summary>
    static Guid? ParseOptionalGuid(string? value,string field)=>string.IsNullOrWhiteSpace(value)?null:ParseGuid(value,field);
    /// <summary>
    /// Returns the value when it has non-whitespace text; otherwise it throws
    /// PCode.Grpc.InvalidRequest with the caller's message.
    /// </summary>
    static string Require(string? value,string message){ if(!string.IsNullOrWhiteSpace(value))return value!; throw new BusinessException("PCode.Grpc.InvalidRequest",message);}
    /// <summary>
    /// Validates an object through the string its selector picks out and returns the object itself,
    /// so it can be used inline.
    /// </summary>
    static T Check<T>(T value,Func<T,string?> field,string message){ if(!string.IsNullOrWhiteSpace(field(value)))return value; throw new BusinessException("PCode.Grpc.InvalidRequest",message);}
    /// <summary>
    /// A null or unparsable value throws PCode.Grpc.InvalidRequest, and the message quotes both the
    /// raw value and the field name.
    /// </summary>
    static Guid ParseGuid(string? value,string field){ if(!Guid.TryParse(value,out var guid))throw new BusinessException("PCode.Grpc.InvalidRequest",$"The value '{value}' is not valid for {field}."); return guid; }
}
