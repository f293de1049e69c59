namespace CalsaBex.Application;

/// <summary>
/// Bound from the "DemoProject" configuration section; the path is anchored to the program folder
/// after binding.
/// </summary>
public sealed class DemoProjectOptions
{
    public string BundledDirectoryPath { get; set; } = "Resources/MonoSpecsDemo";
}
