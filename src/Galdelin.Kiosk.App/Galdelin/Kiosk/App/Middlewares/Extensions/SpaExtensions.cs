/*
 * Hooks the React single-page app into the pipeline. Its sources are under ClientApp, and its
 * fallback page is sent with a zero max-age. In development, requests go through to a React
 * development server.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Galdelin.Kiosk.App.Middlewares.Extensions;

public static class SpaExtensions
{
    public static void UseReactSpa(this IApplicationBuilder app, IWebHostEnvironment env) 
    {
        app.UseSpa(spa =>
        {
            spa.Options.SourcePath = "ClientApp";

            // A MaxAge of zero days tells clients to revalidate the default page on every request,
            // so a newly deployed index page is not kept stale in a cache.
            spa.Options.DefaultPageStaticFileOptions = new StaticFileOptions
            {
                OnPrepareResponse = ctx =>
                {
                    var headers = ctx.Context.Response.GetTypedHeaders();
                    headers.CacheControl = new Microsoft.Net.Http.Headers.CacheControlHeaderValue
                    {
                        Public = true,
                        MaxAge = TimeSpan.FromDays(0)
                    };
                }
            };

            // A React development server on port 3000 is used only in development; other
            // environments serve the built default page.
            if (env.IsDevelopment())
            {
                spa.UseReactDevelopmentServer(npmScript: "start");
                spa.UseProxyToSpaDevelopmentServer("http://localhost:3000");
            }
        });
    }
}
