// Stand-in for the Volo.Abp.AspNetCore, .AspNetCore.Mvc and .AspNetCore.SignalR packages, which the
// registry does not serve: the members that the program calls, handing on to ASP.NET Core.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Volo.Abp.AspNetCore.ExceptionHandling;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.AspNetCore
{
    public class AbpAspNetCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddObjectAccessor<IApplicationBuilder>();
            context.Services.AddHttpContextAccessor();
            context.Services.AddTransient<ICurrentUser, CurrentUser>();
        }
    }
}

namespace Volo.Abp.AspNetCore.ExceptionHandling
{
    public class AbpExceptionHttpStatusCodeOptions
    {
        public IDictionary<string, HttpStatusCode> ErrorCodeToHttpStatusCodeMappings { get; } = new Dictionary<string, HttpStatusCode>();
    }

    /// <summary>Turns an exception that leaves an action into ABP's error response.</summary>
    public class AbpExceptionFilter(IOptions<AbpExceptionHttpStatusCodeOptions> options, ILogger<AbpExceptionFilter> logger) : IAsyncExceptionFilter
    {
        public Task OnExceptionAsync(ExceptionContext context)
        {
            var exception = context.Exception;
            var code = (exception as Volo.Abp.ExceptionHandling.IHasErrorCode)?.Code;
            // In this stub an AbpAuthorizationException always gives 403 and an
            // AbpDbConcurrencyException gives 500, whereas ABP gives 401 to a request that is not
            // authenticated and 409 to a concurrency conflict.
            var status = code != null && options.Value.ErrorCodeToHttpStatusCodeMappings.TryGetValue(code, out var mapped)
                ? mapped
                : exception switch
                {
                    Validation.AbpValidationException => HttpStatusCode.BadRequest,
                    Domain.Entities.EntityNotFoundException => HttpStatusCode.NotFound,
                    Authorization.AbpAuthorizationException => HttpStatusCode.Forbidden,
                    UserFriendlyException => HttpStatusCode.Forbidden,
                    BusinessException => HttpStatusCode.Forbidden,
                    NotImplementedException => HttpStatusCode.NotImplemented,
                    _ => HttpStatusCode.InternalServerError,
                };
            // Only 500 responses are logged here, while ABP logs every exception the filter
            // handles.
            if (status == HttpStatusCode.InternalServerError)
            {
                logger.LogError(exception, "Unhandled exception in {Action}", context.ActionDescriptor.DisplayName);
            }

            var message = exception is IUserFriendlyException or BusinessException or Validation.AbpValidationException
                or Domain.Entities.EntityNotFoundException
                ? exception.Message
                : "An internal error occurred during your request!";
            // The body carries only code and message here, while ABP's error object also has
            // details, data and validation errors.
            context.Result = new ObjectResult(new { error = new { code, message } }) { StatusCode = (int)status };
            context.ExceptionHandled = true;
            return Task.CompletedTask;
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc
{
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Only the exception filter and the entry assembly's controllers are added here, while
            // ABP also adds its unit-of-work, validation and auditing filters and the assemblies
            // of its modules.
            context.Services.AddControllers(options => options.Filters.Add<AbpExceptionFilter>())
                .AddApplicationPart(System.Reflection.Assembly.GetEntryAssembly()!);
        }
    }

    /// <summary>Base of the program's MVC controllers; services come from the request's scope.</summary>
    public abstract class AbpControllerBase : ControllerBase
    {
        private IAbpLazyServiceProvider? _lazyServiceProvider;

        public IAbpLazyServiceProvider LazyServiceProvider
        {
            get => _lazyServiceProvider ??= HttpContext.RequestServices.GetRequiredService<IAbpLazyServiceProvider>();
            set => _lazyServiceProvider = value;
        }

        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;

        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
    }
}

namespace Volo.Abp.AspNetCore.SignalR
{
    public class AbpAspNetCoreSignalRModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Hubs are neither found nor mapped here, whereas ABP registers each hub class and
            // maps it under /signalr-hubs/.
            context.Services.AddSignalR();
        }
    }
}

namespace Volo.Abp
{
    public static class ApplicationInitializationContextExtensions
    {
        public static IApplicationBuilder GetApplicationBuilder(this ApplicationInitializationContext context)
        {
            return context.ServiceProvider.GetRequiredService<IObjectAccessor<IApplicationBuilder>>().Value
                ?? throw new AbpException("The application builder is not set: call app.InitializeApplicationAsync().");
        }

        public static IWebHostEnvironment GetEnvironment(this ApplicationInitializationContext context)
        {
            return context.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class AbpApplicationBuilderExtensions
    {
        /// <summary>Runs the modules' initialisation with this builder, and their shutdown when the host stops.</summary>
        public static async Task InitializeApplicationAsync(this IApplicationBuilder app)
        {
            app.ApplicationServices.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = app;
            var application = app.ApplicationServices.GetRequiredService<Volo.Abp.IAbpApplicationWithExternalServiceProvider>();
            var lifetime = app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();
            lifetime.ApplicationStopping.Register(() => AsyncHelperShutdown(application));
            lifetime.ApplicationStopped.Register(application.Dispose);
            await application.InitializeAsync(app.ApplicationServices);
        }

        private static void AsyncHelperShutdown(Volo.Abp.IAbpApplication application)
        {
            Volo.Abp.Threading.AsyncHelper.RunSync(application.ShutdownAsync);
        }

        /// <summary>Maps the controllers, then the endpoints that the caller adds.</summary>
        public static IApplicationBuilder UseConfiguredEndpoints(this IApplicationBuilder app, Action<IEndpointRouteBuilder>? additionalConfigurationAction = null)
        {
            return app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                additionalConfigurationAction?.Invoke(endpoints);
            });
        }
    }
}
