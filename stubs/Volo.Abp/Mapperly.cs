// Stand-in for the Volo.Abp.Mapperly and Volo.Abp.ObjectMapping packages, which the registry does
// not serve: the object mapper hands each mapping to the Mapperly mapper registered for its pair.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Mapperly;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    /// <summary>
    /// Lacks the AutoObjectMappingProvider property that the ABP IObjectMapper interface declares.
    /// </summary>
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.Mapperly
{
    /// <summary>
    /// Empty in this stub, so depending on it registers nothing, while the ABP module sets up the
    /// Mapperly object mapper itself. Here AddMapperlyObjectMapper has to be called instead.
    /// </summary>
    public class AbpMapperlyModule : AbpModule
    {
    }

    public interface IAbpMapperlyMapper<in TSource, TDestination>
    {
        TDestination Map(TSource source);

        void Map(TSource source, TDestination destination);

        void BeforeMap(TSource source);

        void AfterMap(TSource source, TDestination destination);
    }

    public class MapperlyObjectMapper(IServiceProvider serviceProvider) : IObjectMapper
    {
        public TDestination Map<TSource, TDestination>(TSource source)
        {
            var mapper = GetMapper<TSource, TDestination>();
            mapper.BeforeMap(source);
            var destination = mapper.Map(source);
            mapper.AfterMap(source, destination);
            return destination;
        }

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            var mapper = GetMapper<TSource, TDestination>();
            mapper.BeforeMap(source);
            mapper.Map(source, destination);
            mapper.AfterMap(source, destination);
            return destination;
        }

        private IAbpMapperlyMapper<TSource, TDestination> GetMapper<TSource, TDestination>()
        {
            return serviceProvider.GetService<IAbpMapperlyMapper<TSource, TDestination>>()
                ?? throw new AbpException($"No Mapperly mapper is registered for {typeof(TSource).Name} -> {typeof(TDestination).Name}.");
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMapperlyServiceCollectionExtensions
    {
        /// <summary>Registers the object mapper and every Mapperly mapper of the module's assembly.</summary>
        public static IServiceCollection AddMapperlyObjectMapper<TContext>(this IServiceCollection services)
        {
            foreach (var type in typeof(TContext).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
            {
                foreach (var mapperInterface in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAbpMapperlyMapper<,>)))
                {
                    services.TryAddTransient(mapperInterface, type);
                }
            }

            services.TryAddTransient<IObjectMapper, MapperlyObjectMapper>();
            return services;
        }
    }
}
