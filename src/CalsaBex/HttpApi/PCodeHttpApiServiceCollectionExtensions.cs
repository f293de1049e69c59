using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.HttpApi;

public static class PCodeHttpApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the REST controllers of the HTTP API layer (CalsaBex.Web.Controllers). Their
    /// assembly is added as an application part so that MVC discovers them for MapControllers.
    /// Enums travel as their names and nulls are left out, the JSON that the gRPC message mapper
    /// copies and the contracts' string status fields read.
    /// </summary>
    public static IMvcBuilder AddPCodeHttpApiControllers(this IServiceCollection services)
    {
        return services.AddControllers()
            .AddApplicationPart(typeof(PCodeHttpApiServiceCollectionExtensions).Assembly)
            .AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
    }
}
