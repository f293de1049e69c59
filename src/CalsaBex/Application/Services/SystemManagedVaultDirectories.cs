namespace CalsaBex.Application.Services;

/// <summary>
/// The frontend config folder of the system-managed vault and the config file inside it.
/// </summary>
public sealed record FrontendConfigDirectoryInfo(string DirectoryPath, string ConfigFilePath);

/// <summary>
/// The scheduled plans folder of the system-managed vault.
/// </summary>
public sealed record ScheduledPlansDirectoryInfo(string DirectoryPath);
