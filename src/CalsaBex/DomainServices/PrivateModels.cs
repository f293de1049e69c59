using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Orleans;

namespace CalsaBex.DomainServices
{
    #region From CalsaBex.DomainServices\Services.cs

    /// <summary>
    /// 项目范围模式。
    /// </summary>
    public enum ProjectScopeMode
    {
        /// <summary>
        /// 返回全部项目内容。
        /// </summary>
        All = 0,

        /// <summary>
        /// 仅返回显式项目范围内的内容。
        /// </summary>
        Custom = 1
    }

    /// <summary>
    /// OpenSpec 变更条目的可导入状态。
    /// </summary>
    public enum OpenSpecChangeImportability
    {
        /// <summary>
        /// 可作为新会话导入。
        /// </summary>
        Importable = 0,

        /// <summary>
        /// 已与现有会话建立关联，不应重复导入。
        /// </summary>
        Linked = 1,

        /// <summary>
        /// 缺少必要文件或无法构成有效提案目录。
        /// </summary>
        NotImportable = 2
    }

    /// <summary>
    /// 提案名称验证错误类型
    /// </summary>
    public enum ProposalNameValidationError
    {
        /// <summary>
        /// 名称为空
        /// </summary>
        Empty,
        
        /// <summary>
        /// 名称过短
        /// </summary>
        TooShort,
        
        /// <summary>
        /// 名称过长
        /// </summary>
        TooLong,
        
        /// <summary>
        /// 格式无效（不是kebab-case）
        /// </summary>
        InvalidFormat,
        
        /// <summary>
        /// 以连字符开头
        /// </summary>
        StartsWithHyphen,
        
        /// <summary>
        /// 以连字符结尾
        /// </summary>
        EndsWithHyphen,
        
        /// <summary>
        /// 包含连续连字符
        /// </summary>
        ConsecutiveHyphens,
        
        /// <summary>
        /// 以数字开头
        /// </summary>
        StartsWithNumber,
        
        /// <summary>
        /// 在文件系统中已存在
        /// </summary>
        DuplicateInFileSystem,
        
        /// <summary>
        /// 在数据库中已存在
        /// </summary>
        DuplicateInDatabase
    }

    #endregion From CalsaBex.DomainServices\Services.cs

    #region From CalsaBex.DomainServices.Contracts\Services.cs

    /// <summary>
    /// 会话消息事件类型。
    /// </summary>
    public enum SessionMessageEventType
    {
        /// <summary>
        /// 创建消息事件。
        /// </summary>
        MessageCreated = 0,

        /// <summary>
        /// 更新消息元数据事件。
        /// </summary>
        MetadataUpdated = 1,

        /// <summary>
        /// 删除消息事件。
        /// </summary>
        MessageDeleted = 2
    }

    #endregion From CalsaBex.DomainServices.Contracts\Services.cs

    /// <summary>
    /// 项目资料校验状态。
    /// </summary>
    public enum ValidationCheckStatus
    {
        /// <summary>
        /// These JSON names make the values appear as lowercase strings in serialized output,
        /// provided the serializer honours the attribute on enum members.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("success")] Success = 0,
        [System.Text.Json.Serialization.JsonPropertyName("warning")] Warning = 1,
        [System.Text.Json.Serialization.JsonPropertyName("error")]   Error = 2
    }

    /// <summary>
    /// 系统重置目标状态。
    /// </summary>
    public enum SystemResetTargetStatus
    {
        /// <summary>
        /// Outcome of resetting one target.
        /// </summary>
        Succeeded,
        Failed,
        Skipped
    }
}

namespace CalsaBex.DomainServices.Contracts
{
    /// <summary>
    /// Git batch operation per-item status constants.
    /// </summary>
    public static class GitBatchOperationItemStatuses
    {
        /// <summary>
        /// 批量项执行成功。
        /// </summary>
        public const string Success = "success";

        /// <summary>
        /// 批量项执行失败。
        /// </summary>
        public const string Failed = "failed";

        /// <summary>
        /// 批量项因前置条件不满足而跳过。
        /// </summary>
        public const string Skipped = "skipped";
    }
}

namespace CalsaBex.DomainServices.Contracts
{
    /// <summary>
    /// Git rebase web operation operation kind constants.
    /// </summary>
    public static class GitRebaseOperations
    {
        /// <summary>
        /// Operation kind value for a rebase.
        /// </summary>
        public const string Rebase = "rebase";
    }
}

namespace CalsaBex.DomainServices.Contracts
{
    /// <summary>
    /// Git rebase web operation failure code constants.
    /// </summary>
    public static class GitRebaseFailureCodes
    {
        /// <summary>
        /// Failure code for a rebase when the project identifier is invalid. The sync failure codes
        /// below use the same string.
        /// </summary>
        public const string InvalidProjectId = "INVALID_PROJECT_ID";
        public const string InvalidRepository = "INVALID_REPOSITORY";
        /// <summary>
        /// Failure code for a rebase when the working tree has uncommitted changes.
        /// </summary>
        public const string WorkingTreeDirty = "WORKING_TREE_DIRTY";
        public const string RemoteBranchUnavailable = "REMOTE_BRANCH_UNAVAILABLE";
        /// <summary>
        /// Failure code for a rebase that hit a conflict and was aborted.
        /// </summary>
        public const string RebaseConflictAborted = "REBASE_CONFLICT_ABORTED";
        public const string RebaseFailed = "REBASE_FAILED";
    }
}

namespace CalsaBex.DomainServices.Contracts
{
    /// <summary>
    /// Git sync web operation operation kind constants.
    /// </summary>
    public static class GitRemoteSyncOperations
    {
        /// <summary>
        /// Operation kind values for a remote sync.
        /// </summary>
        public const string Push = "push";
        public const string Pull = "pull";
    }

    /// <summary>
    /// Git sync web operation failure code constants.
    /// </summary>
    public static class GitRemoteSyncFailureCodes
    {
        /// <summary>
        /// The first two failure codes use the same strings as the rebase failure codes.
        /// </summary>
        public const string InvalidProjectId = "INVALID_PROJECT_ID";
        public const string InvalidRepository = "INVALID_REPOSITORY";
        public const string NoUpstream = "NO_UPSTREAM";
        public const string RemoteRejected = "REMOTE_REJECTED";
        /// <summary>
        /// Failure code for a sync that needs a fast-forward.
        /// </summary>
        public const string FastForwardRequired = "FAST_FORWARD_REQUIRED";
        public const string CommandFailed = "COMMAND_FAILED";
        /// <summary>
        /// General failure code for a remote sync.
        /// </summary>
        public const string RemoteSyncFailed = "REMOTE_SYNC_FAILED";
    }
}
