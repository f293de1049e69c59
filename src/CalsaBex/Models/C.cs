namespace CalsaBex.Models;

/// <summary>
/// Holds metadata key names only. Every value is a camelCase string, so keys written as JSON keep
/// this exact casing.
/// </summary>
public static class C
{
    /// <summary>
    /// calreroImageUrl and previewUrl are separate entries. fileSize is only a key name and sets no
    /// size limit.
    /// </summary>
    public static class SessionMessageImageMetadataKeys
    {
        public const string SessionId = "sessionId";
        public const string ImageId = "imageId";
        public const string CalreroImageUrl = "calreroImageUrl";
        public const string PreviewUrl = "previewUrl";
        public const string FileName = "fileName";
        public const string ContentType = "contentType";
        public const string FileSize = "fileSize";
        public const string SourceToolId = "sourceToolId";
    }

    public static class SessionMessageMetadataKeys
    {
        /// <summary>
        /// heroSnapshot is a message-level key; keep it apart from the session-level heroId key
        /// further down.
        /// </summary>
        public const string HeroSnapshot = "heroSnapshot";

        /// <summary>
        /// 用户提问内容的热能计量来源元数据。
        ///
        /// 该字段只绑定触发会话消息，不存储到 SessionMessage.Metadata，也不作为
        /// 通用 AgentState 透传；AI 流式阶段只进入热能引擎，不作为普通消息耗能。
        /// </summary>
        public const string UserQuestion = "userQuestion";

        public const string Steer = "steer";
        public const string ParentToolUseId = "parentToolUseId";
        public const string ChatImageRefs = "chatImageRefs";
        public const string ExecutionMessageId = "executionMessageId";
        public const string ProviderErrorAutoRetryEnabled = "providerErrorAutoRetryEnabled";

        /// <summary>
        /// Message-level provider error recovery strategy copied from the
        /// effective AEOS task requirements before the provider execution is
        /// created. Session-boundary dredge/archive UI reads this snapshot
        /// instead of recomputing availability from module defaults,
        /// project/repository inheritance, current session binding, or the
        /// provider's canUseTool capability.
        /// </summary>
        public const string ProviderErrorAutoRetryStrategy = "providerErrorAutoRetryStrategy";

        /// <summary>
        /// This shares the providerErrorAutoRetry prefix with the two keys above, so a prefix match
        /// on that stem would catch all three.
        /// </summary>
        public const string ProviderErrorAutoRetryExecutionSnapshot =
            "providerErrorAutoRetryExecutionSnapshot";
    }

    /// <summary>
    /// Member names end in MetadataKey but the string values do not; for example,
    /// ChatBindingMetadataKey is "chatBinding".
    /// </summary>
    public static class SessionMetadataKeys
    {
        public const string AutoGenerateProposalMetadataKey = "autoGenerateProposal";

        /// <summary>
        /// Durable association between a Session and its Calrero hero.
        /// Session.Metadata is immutable after CreateAsync, so newly-created
        /// sessions receive this UserMetadata from the runtime/tool layer.
        /// </summary>
        public const string ChatBindingMetadataKey = "chatBinding";

        /// <summary>
        /// Read model returned with FindChatBindingAsync: the uuid
        /// ConversationSignIn hero bound to the session. UI entry points use
        /// this to prohibit recruiting a second hero for the same chat.
        /// </summary>
        public const string ChatHeroIdMetadataKey = "heroId";

        /// <summary>
        /// UserMetadata: TitlePoet's compact Hero-owned conversation title,
        /// read by the Hero list before the message projection finishes.
        /// </summary>
        public const string ConversationTitleOptimizationMetadataKey =
            "conversationTitleOptimization";

        public const string CreatedByClientMetadataKey = "createdByClient";

        /// <summary>
        /// UserMetadata persisted by the runtime/tool layer when a session is
        /// created. The original chief complaint survives message edits and the
        /// session-list instructions projection without relying on the provider
        /// transcript or session title.
        /// </summary>
        public const string OriginalChiefComplaintMetadataKey = "originalChiefComplaint";

        /// <summary>
        /// proposalOptimization and conversationTitleOptimization share the Optimization suffix but
        /// are different keys.
        /// </summary>
        public const string ProposalOptimizationMetadataKey = "proposalOptimization";

        /// <summary>
        /// Proposal 研究输出知识加工参数快照。使用独立 source.type =
        /// openspec 的知识不消费该槽位；新建研究会话迁移。
        /// </summary>
        public const string ResearchOutputVaultMetadataKey = "researchOutputVault";

        public const string ScheduledPlanMetadataKey = "scheduledPlan";

        /// <summary>
        /// UserMetadata snapshot: repositories selected by the Hero-guarded
        /// source-session command. Session.Metadata is immutable by design,
        /// so the session creation/update command supplies seed data through
        /// UserMetadata instead.
        /// </summary>
        public const string TargetRepositoriesMetadataKey = "targetRepositories";

        /// <summary>
        /// The scope key and its fallback marker are separate keys; the fallback string is the
        /// scope string plus a Fallback suffix.
        /// </summary>
        public const string TargetRepositoryScopeMetadataKey = "targetRepositoryScope";

        /// <summary>
        /// Native compatibility marker for a request crossing into a new
        /// schema. The target service may project it as the distinct
        /// `preserved_from_legacy_target_empty` read fact; Session.UserMetadata
        /// remains the single repository truth and this key is not persisted.
        /// Omission is fail-closed.
        /// </summary>
        public const string TargetRepositoryScopeFallbackMetadataKey =
            "targetRepositoryScopeFallback";

        /// <summary>
        /// UserMetadata snapshot: projects selected by the Hero-guarded
        /// source-session command. This remains independent from target
        /// repository selection in persistence and projection.
        /// </summary>
        public const string TargetProjectsMetadataKey = "targetProjects";

        /// <summary>
        /// The value matches the name of the UserMetadata bag that the comments above refer to.
        /// </summary>
        public const string UserMetadataKey = "userMetadata";
    }
}
