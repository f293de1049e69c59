/*
 * Contract for a cancellable asynchronous manifest generation call, alongside a read-only string
 * giving the manifest output path.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.Services;

public interface IEnvironmentVariableManifestGeneratorService
{
    string ManifestOutputPath { get; }

    Task<EnvironmentVariableManifestGenerationResult> GenerateEnvironmentVariableManifestAsync(
        CancellationToken cancellationToken = default);
}
