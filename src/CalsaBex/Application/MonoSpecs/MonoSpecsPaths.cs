namespace CalsaBex.Application.MonoSpecs;

/// <summary>
/// Where a project keeps its MonoSpecs companion file: .tallatia/monospecs.yaml under the project
/// root.
/// </summary>
public static class MonoSpecsPaths
{
    public const string ConfigDirectoryName = ".tallatia";
    public const string ConfigFileName = "monospecs.yaml";

    public static string GetConfigPath(string projectPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(projectPath);
        return Path.Combine(projectPath, ConfigDirectoryName, ConfigFileName);
    }
}
