/*
 * Empty ComponentBase subclass that declares no members of its own.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.PeriodEnter
{
    public class Component : ComponentBase
    {
    }
}
