/*
 * Sets the openspec template root after options binding, so it replaces any configured
 * TemplateRootPath: in Development it points into the client project's public folder in the source
 * tree, and elsewhere into the app's web root.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Options;
using System.IO;

namespace CalsaBex.Web.Configuration.PostConfigurers
{
    public class OpenspecTemplateOptionsPostConfigurer : IPostConfigureOptions<OpenspecTemplateOptions>
    {
        private readonly IWebHostEnvironment _env;

        public OpenspecTemplateOptionsPostConfigurer(IWebHostEnvironment env)
        {
            _env = env;
        }

        public void PostConfigure(string? name, OpenspecTemplateOptions options)
        {
            if (_env.IsDevelopment())
            {
                // Goes four levels up from the build output folder, so /repo/Web/bin/Debug/tfm/
                // resolves to /repo.
                var developmentRoot = Path.GetFullPath(
                    Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));

                options.TemplateRootPath = Path.GetFullPath(
                    Path.Combine(developmentRoot, "PCode.Client", "public", "openspec"));
                // Returning here keeps the web-root path below from overwriting the development
                // path.
                return;
            }

            var webRootPath = _env.WebRootPath;
            options.TemplateRootPath = Path.Combine(webRootPath, "openspec");
        }
    }
}
