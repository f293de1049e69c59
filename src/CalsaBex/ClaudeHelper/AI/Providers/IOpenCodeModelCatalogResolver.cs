/*
 * Asynchronously resolves a raw model string, which may be null, into an OpenCodeResolvedModel.
 */
namespace CalsaBex.ClaudeHelper.AI.Providers;

public interface IOpenCodeModelCatalogResolver
{
    Task<OpenCodeResolvedModel> ResolveAsync(string? rawModel, CancellationToken cancellationToken = default);
}
