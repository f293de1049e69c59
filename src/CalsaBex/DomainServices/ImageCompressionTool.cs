namespace CalsaBex.DomainServices;

/// <summary>
/// A compression tool found on this machine: where its executable is, what it writes and how to
/// build its arguments from the input and output paths.
/// </summary>
public sealed record ImageCompressionTool(
    string ToolId,
    string ExecutablePath,
    string OutputExtension,
    string OutputContentType,
    ImageCompressionCommandMode CommandMode,
    Func<string, string, IReadOnlyList<string>> BuildArguments);
