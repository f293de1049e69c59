using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// DTO for code-server implementation state.
/// </summary>
public sealed class VsCodeServerImplementationDescriptorDto
{
  /// <summary>
  /// Stable workspace implementation identifier.
  /// </summary>
  [Required]
  public string ImplementationId { get; set; } = "code-server";

  /// <summary>
  /// User-facing implementation label.
  /// </summary>
  [Required]
  public string Label { get; set; } = string.Empty;

  /// <summary>
  /// Whether the workspace should be visible in the picker.
  /// </summary>
  public bool Visible { get; set; } = true;

  /// <summary>
  /// Whether the current environment can currently operate this workspace.
  /// </summary>
  public bool Available { get; set; }

  /// <summary>
  /// Whether this is the currently active workspace implementation.
  /// </summary>
  public bool Active { get; set; }

  /// <summary>
  /// Declared capabilities in a workspace-neutral form.
  /// </summary>
  [Required]
  public List<string> Capabilities { get; set; } = new();

  /// <summary>
  /// User-visible reason when unavailable. The UI should show this exact string.
  /// </summary>
  public string? UnavailableReason { get; set; }

  /// <summary>
  /// Implementation-owned data directory.
  /// </summary>
  [Required]
  public string DataDirectory { get; set; } = string.Empty;

  /// <summary>
  /// Opaque vault identifier preserved for workspace data id continuity.
  /// </summary>
  [Required]
  public string VaultId { get; set; } = string.Empty;

  /// <summary>
  /// Opaque vault name preserved for workspace data id continuity.
  /// </summary>
  [Required]
  public string VaultName { get; set; } = string.Empty;

  /// <summary>
  /// Runtime source kind shown to users and used by native integration.
  /// </summary>
  public string? RuntimeSource { get; set; }

  /// <summary>
  /// Runtime version shown to users when available.
  /// </summary>
  public string? RuntimeVersion { get; set; }

  /// <summary>
  /// Implementation-owned runtime home directory.
  /// </summary>
  public string? RuntimeHome { get; set; }

  /// <summary>
  /// Implementation-owned install state: installed, install-required, installed-on-demand,
  /// or install-failed.
  /// </summary>
  public string? InstallState { get; set; }
}

/// <summary>
/// Vault-scoped code-server installation state values.
/// </summary>
public static class VsCodeServerInstallStateKinds
{
  /// <summary>
  /// Native integration is ready.
  /// </summary>
  public const string Installed = "installed";

  /// <summary>
  /// The selected vault is known to need native bootstrap.
  /// </summary>
  public const string InstallRequired = "install-required";

  /// <summary>
  /// The selected vault was bootstrapped by the on-demand gateway.
  /// </summary>
  public const string InstalledOnDemand = "installed-on-demand";

  /// <summary>
  /// The last native bootstrap attempt failed.
  /// </summary>
  public const string InstallFailed = "install-failed";
}

/// <summary>
/// Runtime source kinds understood by the coding agent gateway.
/// </summary>
public static class VsCodeServerRuntimeSourceKinds
{
  /// <summary>
  /// Node is already on PATH.
  /// </summary>
  public const string Path = "path";

  /// <summary>
  /// Direct CODE_SERVER_NODE_PATH configuration.
  /// </summary>
  public const string DirectPath = "direct-path";

  /// <summary>
  /// Node 22 from nvm.
  /// </summary>
  public const string NvmNode22 = "nvm-node-22";
}
