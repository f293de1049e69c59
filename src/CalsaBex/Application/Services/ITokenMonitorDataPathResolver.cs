/*
 * Resolves the token monitor's data file path, returned as a nullable string.
 */
namespace CalsaBex.Application.Services;

public interface ITokenMonitorDataPathResolver
{
    string? ResolveDataFilePath();
}
