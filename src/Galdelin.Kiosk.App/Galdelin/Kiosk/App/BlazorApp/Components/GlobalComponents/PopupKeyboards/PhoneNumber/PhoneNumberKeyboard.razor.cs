/*
 * Code-behind for the phone-number popup. On Next it reads the PhoneInput bound through @ref in
 * the markup, then does one of two things: it stores the value in the payment's variables, or it
 * copies it into the attached input. After that it hands over to the base keyboard's navigation.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.PhoneNumber;

public partial class PhoneNumberKeyboard : PopupKeyboardBase<PhoneNumberKeyboardModel>
{
    [Inject]
    private IInputMediator InputMediator { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);

        if (firstRender)
        {
            // Done once, on first render, because the mediator is shared by PhoneInput and
            // NumberKeyboard. This turns off dot entry for phone numbers.
            InputMediator.UseDot = false;
        }
    }

    public override async Task OnBack()
    {
        await base.OnBack();
    }

    public override async Task OnNext()
    {
        if (Input is not null)
        {
            Logger.LogInformation($"Збереження введеної інформації: ({Input.Name}) [{HeaderMessage}] => {Input.Content.HideMiddle()}");

            // A virtual input stores Input.Text under the BindToProperty key. If the key is empty
            // or Payment is null, this is silently skipped. A real input gets Input.Content.
            if (AttachedInput.IsVirtualComponent)
            {
                var bind = AttachedInput.BindToProperty;

                if (!string.IsNullOrEmpty(bind) && Payment is not null)
                {
                    Payment.Variables.Update(bind, Input.Text);
                }
            }
            else
            {
                await AttachedInput.SetContent(Input.Content);
            }
        }

        // Runs even when Input is null, so navigation always proceeds.
        await base.OnNext();
    }

    public override async Task OnClose()
    {
        await base.OnClose();
    }
}
