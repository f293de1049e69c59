using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.HttpApi;

public static class PCodeHttpApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the REST controllers of the HTTP API layer (CalsaBex.Web.Controllers). Their
    /// assembly is added as an application part so that MVC discovers them for MapControllers.
    /// Enums are written by name, as the older host wrote them and as the gRPC wire (whose mapper
    /// copies these options) carries them.
    /// </summary>
    public static IMvcBuilder AddPCodeHttpApiControllers(this IServiceCollection services)
    {
        return services.AddControllers()
            .AddApplicationPart(typeof(PCodeHttpApiServiceCollectionExtensions).Assembly)
            .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
    }
}
