/*
 * Declares an empty non-generic SelectBox; drop-down rendering is done by the generic
 * SelectBox<TValue>.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select
{
    public class SelectBox
    {
    }
}
