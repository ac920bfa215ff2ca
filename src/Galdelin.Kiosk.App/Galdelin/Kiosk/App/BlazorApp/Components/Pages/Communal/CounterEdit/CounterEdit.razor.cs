/*
 * Carries the meter-edit page's parameters and adds no members or setup to the inherited communal
 * page parameters.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit;

public class CounterEditParams : BaseCommunalPageParams
{
    public CounterEditParams()
    {
    }
}
