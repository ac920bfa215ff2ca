/*
 * Maps the DotNetify SignalR hub at /dotnetify through endpoint routing, so the front end's
 * view-model connections reach it.
 */
using DotNetify;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Galdelin.Kiosk.App.Middlewares.Extensions;

public static class DotNetifyEndpointExtensions
{
    public static void UseDotNetifyEndpoints(this IApplicationBuilder app)
    {
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapHub<DotNetifyHub>("/dotnetify");
        });
    }
}
