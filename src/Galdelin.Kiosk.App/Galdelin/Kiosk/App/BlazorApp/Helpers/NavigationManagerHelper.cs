/*
 * Builds the current page address as a path under /blazor/, returning null when no address is
 * available.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class NavigationManagerHelper
{
    public static string GetPageUrl(this NavigationManager navigationManager)
    {
        try
        {
            if (string.IsNullOrEmpty(navigationManager?.Uri))
            {
                return null;
            }
            var path = navigationManager?.ToBaseRelativePath(navigationManager?.Uri);
            return $"/blazor/{path}";
        }
        catch
        {
        }

        return null;
    }

    public static string GetPageUrl(this Components.Pages.Base.PageBase page)
    {
        return page?.Nav?.GetPageUrl();
    }
}
