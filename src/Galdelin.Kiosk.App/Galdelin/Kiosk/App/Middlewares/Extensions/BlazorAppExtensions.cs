/*
 * Mounts the Blazor interface under /blazor. The branch gets its own routing, HTTPS redirection,
 * the default and several configured static file sources, antiforgery, and Razor component
 * endpoints with interactive server rendering. Requests outside /blazor never enter this branch.
 */
using Galdelin.Kiosk.App.BlazorApp.Components;
using Galdelin.Kiosk.App.Middlewares.Configuration;

namespace Galdelin.Kiosk.App.Middlewares.Extensions
{
    public static class BlazorAppExtensions
    {
        public static void UseBlazorApp(this IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Configure the HTTP request pipeline.
            app.Map("/blazor",
                blazor =>
                {
                    // Map moves the /blazor segment into PathBase, so static files and component
                    // routes in this branch see paths without it.
                    blazor.UseRouting();
                    blazor.UseHttpsRedirection();
                    blazor.UseStaticFiles();

                    blazor.UseStaticFiles(StaticFileConfigs.WwwRootFiles());
                    blazor.UseStaticFiles(BlazorStaticFileConfigs.WwwRootFiles());
                    blazor.UseStaticFiles(BlazorStaticFileConfigs.ContentFiles());
                    blazor.UseStaticFiles(BlazorStaticFileConfigs.MediaFiles());
                    // Antiforgery sits after routing and before the endpoints, the position
                    // ASP.NET Core requires for Razor component endpoints.
                    blazor.UseAntiforgery();

                    blazor.UseEndpoints(endpoints =>
                    {
                        endpoints.MapRazorComponents<BlazorApp.Components.App>()
                            .AddInteractiveServerRenderMode();
                    });
                });
        }
    }
}
