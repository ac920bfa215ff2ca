/*
 * Shows a popup numeric keypad whose entry is saved either to an attached input or to a payment
 * variable, optionally next to a service list filtered by the typed text. Choosing a service or
 * pressing Next saves the entry, closes the keyboard and invokes the model's callback with the
 * chosen item or the typed content. After the first render, the dot key is set from the input's
 * complete mask.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.AspNetCore.Components;
using Utilities.ExtensionHelpers;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.GenericPageProperties;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.NumSelect
{
    public partial class NumKeyboardSelect : PopupKeyboardBase<NumKeyboardSelectModel>
    {
        [Inject] private IInputMediator InputMediator { get; set; }
        protected bool HasServices { get; set; }
        protected GenericServiceItem GenericServiceItem { get; set; }
        private GenericServiceItemDisplayer _genericServiceItemDisplayer;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // False when the model or its item list is null; the displayer can change this later
            // through its two-way binding.
            HasServices = (Model?.GenericServiceItems?.Items.HasItems()).GetValueOrDefault();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            // Input is assigned by the component reference only after the first render, so the dot
            // check waits until then.
            if (firstRender)
            {
                UpdateUseDot();
            }
        }

        private void UpdateUseDot()
        {
            // A UseDot value already set on the input wins, and the mediator setting is left
            // unchanged.
            if (Input?.UseDot.HasValue == true)
            {
                return;
            }

            var useDot = false;

            try
            {
                // The dot key is enabled when the mask accepts the decimal sample; an invalid
                // pattern or a null input throws into the catch and disables it.
                useDot = Regex.IsMatch("1.20", Input.CompleteMask);
            }
            catch (Exception)
            {
                useDot = false;
            }

            InputMediator.UseDot = useDot;
        }

        public override async Task OnBack()
        {
            await base.OnBack();
        }

        protected async Task OnSelectedAsync(GenericServiceItem genericServiceItem)
        {
            // Choosing an item finishes entry at once, saving the typed value just as Next does.
            GenericServiceItem = genericServiceItem;
            await OnNext();
        }

        public override async Task OnNext()
        {
            if (Input != null)
            {
                Logger.LogInformation(
                    "Збереження введеної інформації: ({Name}) [{Title}] => {Content}",
                    Input.Name,
                    HeaderMessage,
                    Input.Content.HideMiddle()
                );

                // A virtual input has no field to fill, so the raw text is written to the payment
                // variable named by BindToProperty.
                if (AttachedInput.IsVirtualComponent == true)
                {
                    var property = AttachedInput.BindToProperty;
                    if (!string.IsNullOrEmpty(property) && Payment is not null)
                    {
                        Payment.Variables.Update(property, Input.Text, VariableType.Input);
                    }
                }
                else
                {
                    await AttachedInput.SetContent(Input.Content);
                }
            }

            UIManager.CloseKeyboard();

            // A chosen service item takes precedence over the typed content as the callback
            // argument.
            if (GenericServiceItem != null)
            {
                await Model?.OnNextCallback.SafeInvokeAsync(GenericServiceItem);
            }
            else
            {
                await Model?.OnNextCallback.SafeInvokeAsync(Input.Content);
            }
        }

        public override async Task OnClose()
        {
            await base.OnClose();
        }

        private async Task OnInputChangedAsync(string text)
        {
            try
            {
                // Each change filters the service list by the typed text; the reference is null
                // when no list is rendered, and errors are logged so typing can continue.
                if (_genericServiceItemDisplayer != null)
                {
                    await _genericServiceItemDisplayer.LoadGenericServiceItems(text);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, null);
            }
        }
    }
}
