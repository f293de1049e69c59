using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Command sent to AutoTaskOrchestratorGrain to dispatch the initial message into
/// a new ClaudeSession via InitialMessageSignal. Encapsulates content + heroId
/// (system prompt) + promptId (audit register).
/// </summary>
#pragma warning disable CS0618
[GenerateSerializer]
[Alias("CalsaBex.Orleans.AutoTaskInitialMessageCommand")]
public record AutoTaskInitialMessageCommand
{
    /// <summary>
    /// Orleans matches fields by these Id numbers, not by name. A field's Id must stay fixed and
    /// never be handed to another field while messages from other builds can still arrive. Id(3) is
    /// not assigned in this record. SessionId names the new session that receives the prompt.
    /// </summary>
    [Id(0)] public required SessionId SessionId { get; init; }
    /// <summary>
    /// Content is the prompt text fired into that session after the optional
    /// DispatchDelayMilliseconds wait (2000 ms when null, none when 0). Because it is required,
    /// every object initializer must set it, so the string.Empty initializer never serves as a
    /// fallback for a caller that omits it.
    /// </summary>
    [Id(1)] public required string Content { get; init; } = string.Empty;

    /// <summary>
    /// TSKGN-HeroId to route the prompt through. Optional — when null the
    /// session-level GetDefaultHeroId() chain handles fallback.
    /// </summary>
    [Id(2)] public string? HeroId { get; init; }

    /// <summary>
    /// PromptId for the per-project PromptUsageTracker audit register (the
    /// BACKLOG vault queries). Optional — null for legacy ad-hoc dispatches.
    /// </summary>
    [Id(4)] public string? PromptId { get; init; }

    /// <summary>
    /// Project's local clone path on the coordinator. Carried from the original
    /// CreateSessionCommand.RepositoryPath through the orchestrator so the
    /// session-grain mirror push can SCP <c>&lt;this&gt;/DSB_*.mmd</c> to the
    /// worker before the prompt fires. Null when the session predates this
    /// field or the source had no repo context (no-repo create flow).
    /// </summary>
    [Id(5)] public string? RepositoryPath { get; init; }

    /// <summary>
    /// Codebase root on the receiving worker. DSB_SessionStart /
    /// DSB_*Event.cli / Restore_Context.cli are SCP'd to
    /// <c>&lt;this&gt;/DesignSessionBridge/</c> and a copy of Restore_Context.cli
    /// lands at <c>&lt;this&gt;/Restore_Context.cli</c> for the boot preflight.
    /// Falls back to <see cref="RepositoryPath"/> when null.
    /// </summary>
    [Id(6)] public string? WorkingDirectory { get; init; }

    /// <summary>
    /// Optional fire-wait-fire delay (ms). When non-null and &gt; 0,
    /// the orchestrator delays the SessionFire step by this many ms after
    /// ExecuteStep/DesignAccept(start), giving NarrativeWelcome time to
    /// print on the worker's screen before the prompt fires. Defaults to
    /// 2000ms when null. Set to 0 to disable the wait entirely.
    /// </summary>
    [Id(7)] public int? DispatchDelayMilliseconds { get; init; }

    /// <summary>
    /// Active project id (GUID, no hyphen) at fresh-create time. Dashboard
    /// Section blob's projectId is NULL on IO-Monitor-managed projects, so
    /// direct /api/sessions POSTs from the dashboard's New Session button
    /// would never link the session to a project (hooks read DSB_PROJECT_ID
    /// at Setup/SessionStart/CreateDesignSession) and the project's Section
    /// "Sessions" tree would stay empty. DSBApiService stamps the active
    /// project's HeroId here on fresh-create; orchestrator's
    /// DispatchSessionStartAsync emits it as DSB_PROJECT_ID in the
    /// ExecuteDesignAccept variables so the spawned design pwsh inherits
    /// it through C# SSH → cmd.exe → Bootstrap.ps1 → ExecuteStep. Null
    /// when no project context is in scope (Restore_Context flow, ad-hoc
    /// dashboard drive, etc.) — hooks fall back to TskGin lookup or
    /// remain NULL.
    /// </summary>
    [Id(8)] public string? ProjectId { get; init; }

    /// <summary>
    /// Optional project display name paired with <see cref="ProjectId"/>.
    /// Hooks use DSB_PROJECT_NAME as a fallback for Sections.Name when no
    /// Sections blob is set on the project (Yych-Sh pattern). Null when no
    /// project context.
    /// </summary>
    [Id(9)] public string? ProjectName { get; init; }

    /// <summary>
    /// Optional project's local clone path paired with <see cref="ProjectId"/>.
    /// Hooks register this on the IO-Monitor mission map so HookEventRouter
    /// builds the &lt;project&gt; node in the tree. Null when no project
    /// context.
    /// </summary>
    [Id(10)] public string? ProjectPath { get; init; }
}
#pragma warning restore CS0618
