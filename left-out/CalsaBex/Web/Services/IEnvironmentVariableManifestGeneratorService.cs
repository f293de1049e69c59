/*
 * Contract for writing an environment variable manifest asynchronously and exposing the path it
 * writes to; the cancellation token defaults to none.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CalsaBex.Application;
using Volo.Abp.DependencyInjection;
using System.Text.Json;

namespace CalsaBex.Web.Services;

public interface IEnvironmentVariableManifestGeneratorService
{
    string ManifestOutputPath { get; }

    Task<EnvironmentVariableManifestGenerationResult> GenerateEnvironmentVariableManifestAsync(
        CancellationToken cancellationToken = default);
}
