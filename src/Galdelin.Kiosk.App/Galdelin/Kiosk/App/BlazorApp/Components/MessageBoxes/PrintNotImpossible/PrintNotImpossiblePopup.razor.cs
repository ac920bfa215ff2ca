/*
 * Tells the client that the receipt could not be loaded and offers to send receipts by email
 * instead. The close button first awaits the model's OnClose callback and then closes the dialog.
 * The email button opens the send-email popup for the payments context's main payment id. The
 * model adds nothing to BasePopupModel, and timeout handling goes straight to the base class.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.PrintNotImpossible
{
    /// <summary>
    /// Adds no members, so every option comes from BasePopupModel.
    /// </summary>
    public class PrintNotImpossibleModel: BasePopupModel
    {
    }

    public class PrintNotImpossiblePopup: PopupBase<PrintNotImpossibleModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
            __builder.AddAttribute(2, "b-6o0sa9ymyb");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(3);
            __builder.AddComponentParameter(4, "Uid", 2399);
            __builder.AddComponentParameter(5, "DefaultValue", "НА ЖАЛЬ, НЕ ВДАЛОСЯ ЗАВАНТАЖИТИ ЧЕК");
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\n    <div class=\"print-not-impossible-image\" b-6o0sa9ymyb></div>\n    ");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.ClosePopupButton>(7);
            __builder.AddComponentParameter(8, "CssClass", "message-box-close-btn");
            // Bound to CloseAsync, which awaits the model callback before closing the dialog.
            __builder.AddComponentParameter(9, "OnClickAction", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.CloseAsync))));
            __builder.CloseComponent();
            __builder.AddMarkupContent(10, "\n    ");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(11);
            __builder.AddComponentParameter(12, "Uid", 4000);
            __builder.AddComponentParameter(13, "DefaultValue", "Ви можете отримати всі чеки на електронну пошту або спробувати завантажити ще раз:");
            __builder.CloseComponent();
            __builder.AddMarkupContent(14, "\n    ");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.GreenSolidButton>(15);
            __builder.AddComponentParameter(16, "CssClass", "font-size-32 btn-next-big-size");
            // Bound to OnSendSendEmailReceiptClick, which opens the send-email popup on top of
            // this one.
            __builder.AddComponentParameter(17, "OnClickAction", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.OnSendSendEmailReceiptClick))));
            __builder.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(19);
                __builder2.AddComponentParameter(20, "Uid", 1790);
                __builder2.AddComponentParameter(21, "DefaultValue", "ЧЕК/ПРРО НА EMAIL");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        /// <summary>
        /// Only its MainPayId is used, and it is read at click time.
        /// </summary>
        [Inject] private IClienveldeNixsContext PaymentsContext { get; set; }
        
        /// <summary>
        /// Awaits the model's OnClose callback, then closes the dialog window with true.
        /// </summary>
        private async Task CloseAsync()
        {
            await Model.OnClose.InvokeAsync();
            UIManager.CloseDialogWindow(true);
        }
        
        /// <summary>
        /// Reads MainPayId when the button is pressed, so it reflects the context at that moment.
        /// The value 60 is passed unchanged. Returns a completed task because no work here is
        /// awaited.
        /// </summary>
        public Task OnSendSendEmailReceiptClick()
        {
            long paymentId = PaymentsContext.MainPayId;

            UIManager.ShowSendEmailReceiptPopup(paymentId, 60);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds nothing and defers entirely to the base timeout handling.
        /// </summary>
        public override Task OnTimeout()
        {
            return base.OnTimeout();
        }
    }
}
