/*
 * Registers the DLC grant signature verifier and catalog service as singletons; TryAdd keeps any
 * registration made earlier, so repeated calls add nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CalsaBex.Dlc;

public static class DlcServiceCollectionExtensions
{
    public static IServiceCollection AddPCodeDlcRuntime(this IServiceCollection services)
    {
        services.TryAddSingleton<DlcGrantSignatureVerifier>();
        services.TryAddSingleton<IDlcCatalogService, DlcCatalogService>();
        return services;
    }
}
