/*
 * Middleware that sends browsers to the interface's start page. A request for the root path is
 * redirected at once, without running the rest of the pipeline. Any other request passes on, and
 * if it returns 404 for a path with no file extension it is also redirected, while missing files
 * keep their 404. The start page comes from the active skin, or falls back to the default Blazor
 * page.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Microsoft.AspNetCore.Http;

namespace Galdelin.Kiosk.App.Middlewares
{
    public class RootRedirectMiddleware
    {
        private readonly ILogger<RootRedirectMiddleware> _logger;
        private readonly RequestDelegate _next;

        public const string Root = "/";
        public const string DefaultBlazorPage = "/blazor/UIStart";
        public const string BlazorPrefix = "/blazor";

        public RootRedirectMiddleware(ILogger<RootRedirectMiddleware> logger, RequestDelegate next)
        {
            _logger = logger;
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context, SkinDataProvider skinDataProvider)
        {
            var redirectPage = GetStartPage(skinDataProvider);
            var path = context.Request.Path;
            if (path == Root)
            {
                context.Response.Redirect(redirectPage);
                return;
            }

            var ext = Path.GetExtension(path);
            // A path with no extension, such as /blazor/Settings, counts as a page; /img/logo.png
            // does not, so its 404 stands.
            var isPage = string.IsNullOrEmpty(ext);

            await _next(context);

            // Checked only after the rest of the pipeline has produced its status code.
            if (context.Response.StatusCode is 404 && isPage)
            {
                _logger.LogInformation($"404 Not found. Redirect: {path} => {redirectPage}");
                context.Response.Redirect(redirectPage);
            }
        }

        private static string GetStartPage(SkinDataProvider skinDataProvider)
        {
            var startPage = skinDataProvider?.ActiveSkin?.UiStartPage;

            if (!string.IsNullOrEmpty(startPage))
            {
                // Leading slashes are trimmed, so a start page of /Main or Main both give
                // /blazor/Main.
                return BlazorPrefix + '/' + startPage.TrimStart('/');
            }

            return DefaultBlazorPage;
        }
    }
}
