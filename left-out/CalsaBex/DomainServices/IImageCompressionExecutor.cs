/*
 * Compresses the image file at a path with a chosen tool, asynchronously.
 */
namespace CalsaBex.DomainServices;

public interface IImageCompressionExecutor
{
    Task<ImageCompressionExecutionResult> CompressAsync(
        string sourcePath,
        ImageCompressionTool tool,
        CancellationToken cancellationToken = default);
}
