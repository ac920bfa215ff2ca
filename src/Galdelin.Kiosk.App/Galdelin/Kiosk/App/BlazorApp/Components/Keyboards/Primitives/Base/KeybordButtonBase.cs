/*
 * Base for keyboard keys that turns a browser event into one KeyPressEventArgs carrying Value and
 * KeyAction. Rendered keys bind both mousedown and click to OnMouseDownAsync and OnClickedAsync.
 * Each of those checks the injected settings' KeyboardClickHandlerType and goes on to OnClickAsync
 * only when its own event is the configured one. Derived keys override OnClickAsync to change what
 * is reported.
 */
using Galdelin.Kiosk.Data.Enums.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using SettingsConfig;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base
{
    public class KeybordButtonBase : Buttons.BaseButton
    {
        [Parameter]
        public EventCallback<KeyPressEventArgs> OnPress { get; set; }

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public KeyAction KeyAction { get; set; }

        [Parameter]
        public RenderFragment TextFragment { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        /// <summary>
        /// Read from the settings on every access, so a settings change takes effect on the next
        /// press without re-creating the key.
        /// </summary>
        public ClickHandlerType ClickHandlerType => SettingsManager.Settings.UISettings.KeyboardClickHandlerType;

        /// <summary>
        /// Calls OnClickAsync directly, skipping the click-handler-type check, so code can trigger
        /// a key press regardless of the configured event.
        /// </summary>
        public virtual async Task Press(MouseEventArgs args)
        {
            await OnClickAsync();
        }

        protected virtual async Task OnClickAsync()
        {
            if (OnPress.HasDelegate)
                await OnPress.InvokeAsync(new KeyPressEventArgs(Value, KeyAction));
        }

        protected virtual async Task OnMouseDownAsync(MouseEventArgs args)
        {
            // When the setting is Click, a mousedown does nothing, so the following click produces
            // the only press. Preview (the settings' default: the press on the pointer's preview
            // event) is the mousedown too.
            if (ClickHandlerType is not (ClickHandlerType.MouseDown or ClickHandlerType.OnMouseDown or ClickHandlerType.Preview))
                return;

            await OnClickAsync();
        }

        protected virtual async Task OnClickedAsync(MouseEventArgs args)
        {
            if (ClickHandlerType is not (ClickHandlerType.Click or ClickHandlerType.OnClick))
                return;

            await OnClickAsync();
        }
    }
}
