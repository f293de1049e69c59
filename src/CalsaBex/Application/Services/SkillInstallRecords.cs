namespace CalsaBex.Application.Services;

/// <summary>
/// A skill install request after normalization: the catalog identity of the skill, the key that
/// install locks and inventory matching use, the reference handed to the skills CLI and the command
/// shown to the user.
/// </summary>
public sealed record NormalizedSkillInstallRequest(
    string SkillId,
    string Source,
    string SkillSlug,
    string NormalizedSkillKey,
    string InstallReference,
    string? Version,
    string CommandPreview);

/// <summary>
/// Either a normalized request or, when the reference is not supported, the messages for the user
/// and the diagnostics.
/// </summary>
public sealed record SkillInstallReferenceNormalizationResult(
    bool IsSupported,
    NormalizedSkillInstallRequest? Request,
    string? UserMessage,
    string? DiagnosticMessage);

/// <summary>
/// Live output of a running install command: the latest line, the captured diagnostics so far and
/// whether the line came from standard error.
/// </summary>
public sealed record SkillInstallCommandProgress(
    string? LatestLine,
    string? Diagnostics,
    bool IsError);

/// <summary>
/// One process run: the executable, its arguments, the environment it runs in, how long it may run
/// and how much output is kept.
/// </summary>
public sealed record SkillInstallCommandExecutionRequest(
    string FileName,
    IReadOnlyList<string> Arguments,
    IReadOnlyDictionary<string, string> Environment,
    TimeSpan Timeout,
    int MaxCapturedOutputCharacters,
    Func<SkillInstallCommandProgress, CancellationToken, Task>? OnProgressAsync = null,
    string? WorkingDirectory = null);

/// <summary>
/// A skills CLI run: the arguments after the <c>skills</c> command, and the folder it runs in
/// (the user's home folder when none is given).
/// </summary>
public sealed record ManagedSkillsCommandExecutionRequest(
    IReadOnlyList<string> Arguments,
    IReadOnlyDictionary<string, string> Environment,
    TimeSpan Timeout,
    int MaxCapturedOutputCharacters,
    Func<SkillInstallCommandProgress, CancellationToken, Task>? OnProgressAsync = null,
    string? Workspace = null);

/// <summary>
/// How a command run ended. <see cref="StartErrorMessage"/> is set when the process never started.
/// </summary>
public sealed record SkillInstallCommandExecutionResult(
    bool Started,
    bool TimedOut,
    int? ExitCode,
    string? Diagnostics,
    string? StartErrorMessage);

/// <summary>
/// What the backend records in a skill folder it installed, so that later inventory listings can
/// tell managed installs from others.
/// </summary>
public sealed record LocalSkillManagedInstallMetadata(
    int SchemaVersion,
    string SkillId,
    string Source,
    string SkillSlug,
    string? Version,
    string? NormalizedSkillKey,
    string? InstallReference,
    DateTimeOffset RecordedAtUtc);

/// <summary>
/// One skill installed on this machine, as the skills CLI lists it.
/// </summary>
public sealed record LocalSkillInventoryEntry(
    string Name,
    string Scope,
    string Path,
    IReadOnlyList<string> Agents,
    LocalSkillManagedInstallMetadata? ManagedInstallMetadata);

/// <summary>
/// The outcome of removing a globally installed skill.
/// </summary>
public sealed record LocalSkillUninstallCommandResult(
    bool Succeeded,
    string? DiagnosticMessage);
