/*
 * STAND-IN for four PhotinoWindow members that WindowManager calls and that Photino.NET 4.0.16, the
 * only version NuGet serves here, does not have (a later Photino has them): back/forward gestures,
 * the zoom control, spatial navigation and clearing the browser cache. 4.0.16 has no switch for
 * them once a window exists, so each leaves the window as it is and returns it for chaining; the
 * profile folder that holds the cache is cleared by WindowManager itself. Built only with the real
 * package (not with -p:PhotinoStandIn=true, whose window has these members).
 */
namespace Photino.NET
{
    public static class PhotinoWindowExtensions
    {
        public static PhotinoWindow SetBackForwardNavigationGestures(this PhotinoWindow window, bool enabled) => window;

        public static PhotinoWindow SetZoomControlEnabled(this PhotinoWindow window, bool enabled) => window;

        public static PhotinoWindow SetSpatialNavigation(this PhotinoWindow window, bool enabled) => window;

        public static PhotinoWindow ClearCache(this PhotinoWindow window) => window;
    }
}
