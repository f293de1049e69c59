namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Lifecycle strings for a VS Code server instance.
/// </summary>
public static class VsCodeServerInstanceStatusKinds
{
    public const string Starting = "starting";
    public const string Running = "running";
    public const string Stopping = "stopping";
    public const string Stopped = "stopped";
    public const string Failed = "failed";
}

/// <summary>
/// Managed instances are started by this app; observed ones are only watched.
/// </summary>
public static class VsCodeServerInstanceOwnershipKinds
{
    public const string Managed = "managed";
    public const string Observed = "observed";
}

public static class VsCodeServerSecretSourceKinds
{
    public const string Persisted = "persisted";
    public const string Bootstrap = "bootstrap";
}

/// <summary>
/// Records where the active server configuration came from.
/// </summary>
public static class VsCodeServerConfigurationSourceKinds
{
    public const string Persisted = "persisted";
    public const string ServerDefaults = "server-defaults";
    public const string External = "external";
    public const string DesktopManaged = "desktop-managed";
    public const string LocalDevManaged = "local-dev-managed";
}

public static class VsCodeServerLanguageConstants
{
    /// <summary>
    /// Follow means the language follows the app setting rather than a fixed locale.
    /// </summary>
    public const string Follow = "follow";
    public const string Chinese = "zh-CN";
    public const string English = "en-US";
}

public static class VsCodeServerManagedVaultConstants
{
    /// <summary>
    /// Stable, reserved CodeServerData vault identity for the managed VS Code runtime data directory. The id is fixed
    /// (not random) so the raised alias/path aliases under
    /// <see cref="VsCodeServerSettingsDto.LocalDataDir"/> validate on every boot against
    /// <see cref="ProjectVaultSourceDto.Id"/> and can be created idempotently without depending on a project's
    /// per-vault user-root data shard.
    /// </summary>
    public const string CodeServerDataVaultId = "vscodeserverdata";

    /// <summary>
    /// Stable display name for the managed CodeServerData vault, intentionally NOT the pre-rename "VSCodeServerData"
    /// string so resets converge to the new managed vault identity instead of reviving the legacy folder.
    /// </summary>
    public const string CodeServerDataVaultName = "Code Server";
}

/// <summary>
/// Namespaced error codes; HostLaunchUnavailable, VsCodeNotFound and HostLaunchFailed separate the
/// three host launch failures.
/// </summary>
public static class VsCodeServerErrorCodes
{
    public const string Disabled = "PCode.VsCodeServer.Disabled";
    public const string Unavailable = "PCode.VsCodeServer.Unavailable";
    public const string MissingConfiguration = "PCode.VsCodeServer.MissingConfiguration";
    public const string InvalidConfiguration = "PCode.VsCodeServer.InvalidConfiguration";
    public const string InvalidLaunchTarget = "PCode.VsCodeServer.InvalidLaunchTarget";
    public const string ProposalFolderNotFound = "PCode.VsCodeServer.ProposalFolderNotFound";
    public const string ChatLocalPathRequired = "PCode.VsCodeServer.ChatLocalPathRequired";
    public const string ChatLocalPathNotFound = "PCode.VsCodeServer.ChatLocalPathNotFound";
    public const string ChatLocalPathOutsideAllowedRoots = "PCode.VsCodeServer.ChatLocalPathOutsideAllowedRoots";
    public const string InstanceNotFound = "PCode.VsCodeServer.InstanceNotFound";
    public const string InstanceNotControlled = "PCode.VsCodeServer.InstanceNotControlled";
    public const string InvalidPathOpenMode = "PCode.VsCodeServer.InvalidPathOpenMode";
    public const string HostLaunchUnavailable = "PCode.VsCodeServer.HostLaunchUnavailable";
    public const string VsCodeNotFound = "PCode.VsCodeServer.VsCodeNotFound";
    public const string HostLaunchFailed = "PCode.VsCodeServer.HostLaunchFailed";
}
