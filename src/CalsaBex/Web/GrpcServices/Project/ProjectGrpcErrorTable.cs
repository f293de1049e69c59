/*
 * Maps project-area business error codes to gRPC status codes. Public constants name several codes
 * that ProjectGrpcFailures throws, and Codes pairs each listed code string with a StatusCode under
 * the area label "project".
 */
using Grpc.Core;

namespace CalsaBex.Web.GrpcServices.Project;

public sealed class ProjectGrpcErrorTable : IGrpcBusinessErrorTable
{
    /// <summary>
    /// ProjectGrpcFailures throws with these constants, so its codes and the Codes keys share one
    /// spelling. A code matches a key only if it is identical, because the dictionary uses the
    /// default case-sensitive ordinal string comparison.
    /// </summary>
    public const string ProjectNotFound = "PCode.Project.NotFound";
    public const string GitInvalidRequest = "PCode.Git.InvalidRequest";
    /// <summary>
    /// These Git status and monitoring codes are upper case and carry no PCode prefix, so they
    /// match only exactly as written here.
    /// </summary>
    public const string GitStatusUnavailable = "GIT_STATUS_UNAVAILABLE";
    public const string GitStatusNotLoaded = "GIT_STATUS_NOT_LOADED";
    public const string GitInvalidProjectId = "INVALID_PROJECT_ID";
    public const string GitMonitoringInitFailed = "GIT_MONITORING_SETTINGS_INITIALIZATION_FAILED";
    public const string GitMonitoringConflict = "GIT_MONITORING_SETTINGS_CONFLICT";
    public const string GitConfigInvalid = "PCode.GitConfig.Invalid";
    public const string GitConfigInvalidConfiguration = "PCode.GitConfig.InvalidConfiguration";
    public const string MonoSpecsInvalid = "PCode.MonoSpecs.Invalid";
    public const string StandardWordsInvalid = "PCode.StandardWords.Invalid";
    /// <summary>
    /// The constant name differs from its value: NotFoundOnDisk holds PCode.Project.PathNotFound,
    /// which ProjectGrpcFailures raises for DirectoryNotFoundException and FileNotFoundException.
    /// </summary>
    public const string NotFoundOnDisk = "PCode.Project.PathNotFound";
    public const string BranchNotFound = "PCode.Git.BranchNotFound";
    public const string PromptConflict = "PCode.Project.PromptConflict";

    public string Area => "project";

    /// <summary>
    /// Entries are set through the indexer, so a key listed twice keeps its last status and nothing
    /// throws on construction. Input problems map to InvalidArgument, missing items to NotFound,
    /// and precondition and conflict cases to FailedPrecondition. Oversized saga data maps to
    /// ResourceExhausted, and read, configuration and host launch failures to Internal. DesignSite
    /// upstream trouble, including an invalid payload, maps to Unavailable, and its timeout to
    /// DeadlineExceeded.
    /// </summary>
    public IReadOnlyDictionary<string, StatusCode> Codes { get; } = new Dictionary<string, StatusCode>
    {
        ["PCode.Saga.InvalidId"] = StatusCode.InvalidArgument,
        ["PCode.Saga.NotFound"] = StatusCode.NotFound,
        ["PCode.Saga.UnsafePath"] = StatusCode.FailedPrecondition,
        ["PCode.Saga.InvalidData"] = StatusCode.FailedPrecondition,
        ["PCode.Saga.TooLarge"] = StatusCode.ResourceExhausted,
        ["PCode.Saga.ReadFailed"] = StatusCode.Internal,
        [ProjectNotFound] = StatusCode.NotFound,
        ["PCode.Project.InvalidRequest"] = StatusCode.InvalidArgument,
        ["PCode.OpenSpec.ChangesDirectoryNotFound"] = StatusCode.NotFound,
        [GitInvalidRequest] = StatusCode.InvalidArgument,
        [GitInvalidProjectId] = StatusCode.InvalidArgument,
        [GitStatusUnavailable] = StatusCode.NotFound,
        [GitStatusNotLoaded] = StatusCode.FailedPrecondition,
        [GitConfigInvalid] = StatusCode.InvalidArgument,
        [GitConfigInvalidConfiguration] = StatusCode.Internal,
        [MonoSpecsInvalid] = StatusCode.InvalidArgument,
        [StandardWordsInvalid] = StatusCode.InvalidArgument,
        [NotFoundOnDisk] = StatusCode.NotFound,
        [PromptConflict] = StatusCode.FailedPrecondition,
        ["PCode.Project.MonoSpecsRepositoryConflict"] = StatusCode.FailedPrecondition,
        ["PCode.Project.DesignMdVersionConflict"] = StatusCode.FailedPrecondition,
        ["PCode.Project.DesignSite.InvalidSlug"] = StatusCode.InvalidArgument,
        ["PCode.Project.DesignSite.InvalidPreviewTheme"] = StatusCode.InvalidArgument,
        ["PCode.Project.DesignSite.EntryUnavailable"] = StatusCode.NotFound,
        ["PCode.Project.DesignSite.UpstreamTimeout"] = StatusCode.DeadlineExceeded,
        ["PCode.Project.DesignSite.InvalidPayload"] = StatusCode.Unavailable,
        ["PCode.Project.DesignSite.UpstreamFailure"] = StatusCode.Unavailable,
        ["PCode.VsCodeServer.Disabled"] = StatusCode.FailedPrecondition,
        ["PCode.VsCodeServer.Unavailable"] = StatusCode.Unavailable,
        ["PCode.VsCodeServer.InstanceNotFound"] = StatusCode.NotFound,
        ["PCode.VsCodeServer.InstanceNotControlled"] = StatusCode.FailedPrecondition,
        ["PCode.VsCodeServer.InvalidPathOpenMode"] = StatusCode.InvalidArgument,
        ["PCode.VsCodeServer.HostLaunchUnavailable"] = StatusCode.FailedPrecondition,
        ["PCode.VsCodeServer.VsCodeNotFound"] = StatusCode.NotFound,
        ["PCode.VsCodeServer.HostLaunchFailed"] = StatusCode.Internal,
        ["PCode.Vault.IdRequired"] = StatusCode.InvalidArgument,
        ["PCode.Vault.NameRequired"] = StatusCode.InvalidArgument,
        ["PCode.Vault.PathRequired"] = StatusCode.InvalidArgument,
        ["PCode.Vault.PhysicalPathInvalid"] = StatusCode.InvalidArgument,
        ["PCode.Vault.RelativePathRequired"] = StatusCode.InvalidArgument,
        ["PCode.Vault.RelativePathTraversal"] = StatusCode.InvalidArgument,
        ["PCode.Vault.FilePathInvalid"] = StatusCode.InvalidArgument,
        ["PCode.Vault.NotFound"] = StatusCode.NotFound,
        ["PCode.Vault.FileNotFound"] = StatusCode.NotFound,
        ["PCode.Vault.LaunchRootMissing"] = StatusCode.NotFound,
        ["PCode.Vault.LaunchPathNotFound"] = StatusCode.NotFound
    };
}
