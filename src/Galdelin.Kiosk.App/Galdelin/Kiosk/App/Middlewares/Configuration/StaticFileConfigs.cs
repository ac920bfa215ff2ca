/*
 * Supplies StaticFileOptions for the React side, each marking responses public with a 365-day
 * cache lifetime. WwwRootFiles and MediaFiles both publish a wwwroot folder under /static/media.
 * One resolves that folder from the binaries' directory and the other from the host content root,
 * so they may point at the same folder or at different ones, depending on deployment.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;

namespace Galdelin.Kiosk.App.Middlewares.Configuration
{
    public static class StaticFileConfigs
    {
        /// <summary>
        /// Serves the shared PathHelper.ContentPath folder from the site root, with the same
        /// settings as BlazorStaticFileConfigs.ContentFiles.
        /// </summary>
        public static StaticFileOptions ContentFiles()
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Galdelin.KioskConsts.PathData.PathHelper.ContentPath),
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
        /// If this and MediaFiles are both registered, the static file middleware tries them in
        /// registration order and passes the request on when a file is missing, so the first folder
        /// that holds the file wins.
        /// </summary>
        public static StaticFileOptions WwwRootFiles()
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(System.IO.Path.Combine(AppContext.BaseDirectory, "wwwroot")),
                RequestPath = "/static/media",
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
        /// The folder follows the host's ContentRootPath, which can differ from
        /// AppContext.BaseDirectory when the app is started from another working directory.
        /// </summary>
        public static StaticFileOptions MediaFiles(IWebHostEnvironment env)
        {
            return new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(System.IO.Path.Combine(env.ContentRootPath, "wwwroot")),
                RequestPath = "/static/media",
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
        /// No FileProvider is given, so the static file middleware falls back to the host's web
        /// root; only the cache header is customised.
        /// </summary>
        public static StaticFileOptions SpaFiles()
        {
            return new StaticFileOptions
            {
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
