// Stand-in for the Volo.Abp.Autofac package, which the registry does not serve: the host runs on
// Autofac, and the ABP base classes get their lazy service provider after activation.
using Autofac;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Autofac
{
    public class AbpAutofacModule : AbpModule
    {
    }
}

namespace Microsoft.Extensions.Hosting
{
    public static class AbpAutofacHostBuilderExtensions
    {
        public static IHostBuilder UseAutofac(this IHostBuilder hostBuilder)
        {
            // Besides setting LazyServiceProvider after activation, ABP's Autofac integration
            // injects settable properties and applies its interceptors, which this stub does not.
            return hostBuilder.UseServiceProviderFactory(new AutofacServiceProviderFactory(containerBuilder =>
            {
                containerBuilder.ComponentRegistryBuilder.Registered += (_, registered) =>
                {
                    if (!typeof(IHasLazyServiceProvider).IsAssignableFrom(registered.ComponentRegistration.Activator.LimitType))
                    {
                        return;
                    }

                    registered.ComponentRegistration.PipelineBuilding += (_, pipeline) =>
                        pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, (context, next) =>
                        {
                            next(context);
                            if (context.Instance is IHasLazyServiceProvider target)
                            {
                                target.LazyServiceProvider = context.Resolve<IAbpLazyServiceProvider>();
                            }
                        });
                };
            }));
        }
    }
}
