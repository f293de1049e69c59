using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.HttpApi;

public static class PCodeHttpApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the REST controllers of the HTTP API layer (CalsaBex.Web.Controllers). Their
    /// assembly is added as an application part so that MVC discovers them for MapControllers.
    /// </summary>
    public static IMvcBuilder AddPCodeHttpApiControllers(this IServiceCollection services)
    {
        return services.AddControllers()
            .AddApplicationPart(typeof(PCodeHttpApiServiceCollectionExtensions).Assembly);
    }
}
