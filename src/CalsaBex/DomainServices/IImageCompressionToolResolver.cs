/*
 * Picks candidate compression tools for a content type, and lists output modes.
 */
namespace CalsaBex.DomainServices;

public interface IImageCompressionToolResolver
{
    IReadOnlyList<ImageCompressionTool> ResolveCandidates(string? contentType);
}

public enum ImageCompressionCommandMode
{
    WriteToFile,
    WriteToStandardOutput
}
