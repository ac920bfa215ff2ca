/*
 * Builds StaticFileOptions for three physical folders used by the Blazor side: the
 * PathHelper.ContentPath folder at the site root, BlazorApp/wwwroot beside the application
 * binaries, and PathHelper.MediaPath under /media. Every option marks responses public with a
 * 365-day lifetime. A file changed in place may therefore keep coming from client caches until
 * that time passes or its URL changes.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Galdelin.KioskConsts.PathData;

namespace Galdelin.Kiosk.App.Middlewares.Configuration
{
    public static class BlazorStaticFileConfigs
    {
        /// <summary>
        /// No RequestPath is set, so content files are matched from the root of the request path.
        /// </summary>
        public static StaticFileOptions ContentFiles()
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(PathHelper.ContentPath),
                OnPrepareResponse = ctx =>
                {
                    var headers = ctx.Context.Response.GetTypedHeaders();
                    headers.CacheControl = new Microsoft.Net.Http.Headers.CacheControlHeaderValue
                    {
                        Public = true,
                        MaxAge = TimeSpan.FromDays(365)
                    };
                }
            };
        }

        /// <summary>
        /// The folder is resolved from AppContext.BaseDirectory rather than the content root, so it
        /// must be deployed next to the running assembly.
        /// </summary>
        public static StaticFileOptions WwwRootFiles()
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "BlazorApp", "wwwroot")),
                OnPrepareResponse = ctx =>
                {
                    var headers = ctx.Context.Response.GetTypedHeaders();
                    headers.CacheControl = new Microsoft.Net.Http.Headers.CacheControlHeaderValue
                    {
                        Public = true,
                        MaxAge = TimeSpan.FromDays(365)
                    };
                }
            };
        }

        /// <summary>
        /// Media files are reachable only under the /media prefix; for example, a file a.png in the
        /// media folder is requested as /media/a.png.
        /// </summary>
        public static StaticFileOptions MediaFiles()
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(PathHelper.MediaPath),
                RequestPath = "/media",
                OnPrepareResponse = ctx =>
                {
                    var headers = ctx.Context.Response.GetTypedHeaders();
                    headers.CacheControl = new Microsoft.Net.Http.Headers.CacheControlHeaderValue
                    {
                        Public = true,
                        MaxAge = TimeSpan.FromDays(365)
                    };
                }
            };
        }
    }
}
