using System.Diagnostics;
using Microsoft.AspNetCore.Builder;

namespace CalsaBex.Web;

public static class ExceptionDemystifierApplicationBuilderExtensions
{
    /// <summary>
    /// Rewrites the stack trace of an exception leaving the later middleware into its readable
    /// form (async and lambda frames resolved) before it is rethrown to the handlers and loggers
    /// above.
    /// </summary>
    public static IApplicationBuilder UseExceptionDemystifier(this IApplicationBuilder app)
    {
        return app.Use(async (context, next) =>
        {
            try
            {
                await next();
            }
            catch (Exception exception)
            {
                exception.Demystify();
                throw;
            }
        });
    }
}
