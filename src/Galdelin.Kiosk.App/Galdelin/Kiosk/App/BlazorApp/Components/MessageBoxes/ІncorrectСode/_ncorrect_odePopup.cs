/*
 * Shows an error popup for a wrong confirmation code: an icon, a translated header and message
 * from the model, and one button. The message receives a value read from the current client
 * payment as a format parameter. Pressing the button runs the model's OnOk callback and then
 * closes the dialog as confirmed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ІncorrectСode
{
    public class ІncorrectСodePopup : PopupBase<ІncorrectСodeModel>
    {
        /// <summary>
        /// Set by dependency injection. Its CurrentItem is read on every render through
        /// ClienveldeNix, so the popup always uses the payment that is current at that moment.
        /// </summary>
        [Inject]
        protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        /// <summary>
        /// The model's OnOk callback is triggered first, and the dialog is closed right after with
        /// ok set to true, so the close is reported as confirmed.
        /// </summary>
        private async Task Ok()
        {
            await this.Model.OnOk.InvokeAsync();
            this.UIManager.CloseDialogWindow();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
            builder.AddAttribute(2, "b-a8hhsc0xmm");
            builder.AddMarkupContent(3, "<div class=\"message-box-error-icon\" b-a8hhsc0xmm></div>\n    ");

            builder.OpenElement(4, "h1");
            builder.AddAttribute(5, "class", "red-header");
            builder.AddAttribute(6, "b-a8hhsc0xmm");
            builder.OpenComponent<Translate>(7);
            builder.AddComponentParameter(8, "Uid", Model.UidHeader);
            builder.AddComponentParameter(9, "DefaultValue", Model.Header);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(10, "\n    ");

            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "b-a8hhsc0xmm");
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "Uid", Model.UidMessage);
            builder.AddComponentParameter(15, "DefaultValue", Model.Message);
            // The payment's fin_tel_number value is passed as the message's format parameter, with
            // string.Empty given to GetValueFor as the default.
            builder.AddComponentParameter(16, "FormatParam", ClienveldeNixExtentions.GetValueFor<string>(ClienveldeNix, "fin_tel_number", string.Empty));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(17, "\n    ");

            builder.OpenComponent<GreenSolidButton>(18);
            builder.AddComponentParameter(19, "CssClass", "width-300 font-size-32");
            builder.AddComponentParameter(20, "OnClickAction", EventCallback.Factory.Create(this, Ok));
            // The button label is translated text with a fixed Uid and default, built as a child
            // fragment inside the button.
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<Translate>(22);
                childBuilder.AddComponentParameter(23, "Uid", 2633);
                childBuilder.AddComponentParameter(24, "DefaultValue", "ВВЕСТИ ЩЕ РАЗ");
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
