/*
 * Carries the shift state, alternate state and press callback that a keyboard cascades down to its
 * text keys as one shared object.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards
{
    public class KeyboardKeysParams
    {
        public bool IsShifted { get; set; }

        public bool IsAlternate { get; set; }

        public EventCallback<KeyPressEventArgs> OnPress { get; set; }
    }
}
