/*
 * A page base for input screens that exposes injected window commands and the input mediator, a
 * settable InputComplete flag, and an Input that derived pages can override.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base
{
    public class InputPage : PageBase
    {
        [Inject]
        public IWindowCommands WindowCommands { get; set; }

        [Inject]
        public IInputMediator InputMediator { get; set; }

        public bool InputComplete { get; set; }

        protected virtual BaseInput Input { get; set; }
    }
}
