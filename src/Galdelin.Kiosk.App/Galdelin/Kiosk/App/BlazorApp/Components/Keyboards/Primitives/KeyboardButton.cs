/*
 * Keyboard key type that takes all its press handling from KeybordButtonBase; its render override
 * adds no elements.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives
{
    /// <summary>
    /// Klaviaturadakı adi düymə.
    /// </summary>
    public class KeyboardButton : KeybordButtonBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
