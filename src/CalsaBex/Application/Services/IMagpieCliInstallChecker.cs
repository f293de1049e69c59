/*
 * Checks one provider type synchronously and returns a nullable string.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public interface IMagpieCliInstallChecker
{
    string? Check(AIProviderType providerType);
}
