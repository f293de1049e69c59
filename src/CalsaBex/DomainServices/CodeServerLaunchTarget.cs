namespace CalsaBex.DomainServices;

/// <summary>
/// What a managed Code Server instance opens: a folder, file or workspace path (see
/// <see cref="CodeServerLaunchTargetKinds"/>).
/// </summary>
public sealed record CodeServerLaunchTarget(string Kind, string Path);
