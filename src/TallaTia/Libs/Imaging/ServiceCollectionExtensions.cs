using Microsoft.Extensions.DependencyInjection;

namespace TallaTia.Libs.Imaging;

/// <summary>
/// Registers the imaging library components with a <see cref="IServiceCollection"/>.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="AvifConverterOptions"/>, <see cref="IAvifConverter"/>, and
    /// <see cref="IModelImagePreparer"/> as singletons.
    /// </summary>
    /// <param name="services">The service collection to register into.</param>
    /// <param name="configure">Optional action applied to a fresh options instance before snapshotting.</param>
    /// <returns>The same collection for chaining.</returns>
    public static IServiceCollection AddTallaTiaImaging(
        this IServiceCollection services,
        Action<AvifConverterOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        var options = new AvifConverterOptions();
        configure?.Invoke(options);
        // Validated once at registration, so bad configuration fails at startup instead of at
        // first resolve.
        options.Validate();
        services.AddSingleton(options);
        services.AddSingleton<IAvifConverter>(_ => new AvifConverter(options.Snapshot()));
        // Factories run on first resolution. The preparer builds its own ConversionGate from this
        // value.
        services.AddSingleton<IModelImagePreparer>(_ => new ModelImagePreparer(options.MaxConcurrentConversions));
        return services;
    }
}
