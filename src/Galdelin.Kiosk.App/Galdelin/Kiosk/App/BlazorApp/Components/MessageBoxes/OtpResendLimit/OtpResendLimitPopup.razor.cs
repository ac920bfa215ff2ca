/*
 * Tells the client that code-resend attempts are exhausted, suggests checking the phone number,
 * and sends them back to the main menu. The model sets RedirectToHomeOnTimeout to true for the
 * base timeout handling. The main-menu button logs, starts the model's OnOk callback and then
 * loads the default page. On timeout the popup logs and defers to the base.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OtpResendLimit
{
    public class OtpResendLimitModel : BasePopupModel
    {
        /// <summary>
        /// Overrides the base default with true. Because it is init-only, a caller can still set it
        /// to false in an object initializer.
        /// </summary>
        public override bool RedirectToHomeOnTimeout { get; init; } = true;
    }

    public class OtpResendLimitPopup : PopupBase<OtpResendLimitModel>
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The extra error-box class sets this popup's styling apart from the other message
            // boxes that share the base classes.
            __builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box error-box");
            __builder.AddAttribute(2, "b-budy8vewfl");
            __builder.AddMarkupContent(3, "<div class=\"message-box-ic-error-task-icon\" b-budy8vewfl></div>\n    ");
            __builder.OpenElement(4, "h1");
            __builder.AddAttribute(5, "class", "red-header");
            __builder.AddAttribute(6, "b-budy8vewfl");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(7);
            __builder.AddComponentParameter(8, "Uid", 2648);
            __builder.AddComponentParameter(9, "DefaultValue", "Ліміти спроб вичерпано!");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n    ");
            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "b-budy8vewfl");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(13);
            __builder.AddComponentParameter(14, "Uid", 2649);
            __builder.AddComponentParameter(15, "DefaultValue", "Рекомендуємо перевірити правильність введеного Вами номеру телефону.");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n    ");
            __builder.OpenElement(17, "p");
            __builder.AddAttribute(18, "class", "normal");
            __builder.AddAttribute(19, "b-budy8vewfl");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(20);
            __builder.AddComponentParameter(21, "Uid", 2650);
            __builder.AddComponentParameter(22, "DefaultValue", "Вас буде повернуто до головного меню.");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\n    ");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.GreenSolidButton>(24);
            __builder.AddComponentParameter(25, "CssClass", "font-size-32");
            // The only button in this popup, bound to Ok.
            __builder.AddComponentParameter(26, "OnClickAction", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Action(this.Ok))));
            __builder.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(28);
                __builder2.AddComponentParameter(29, "Uid", 2651);
                __builder2.AddComponentParameter(30, "DefaultValue", "ГОЛОВНЕ МЕНЮ");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        /// <summary>
        /// The log entry is written first, then the model's OnOk callback is started, and then the
        /// default page is loaded.
        /// </summary>
        private void Ok()
        {
            Logger.LogInformation("Вихід на головне меню.");
            Model.OnOk.InvokeAsync();
            // Navigates away directly instead of closing the dialog.
            UIManager.LoadDefaultPage();
        }

        /// <summary>
        /// Logs before the base handling runs, so the entry is written even if base timeout
        /// handling navigates elsewhere.
        /// </summary>
        public override Task OnTimeout()
        {
            Logger.LogInformation("Закриття OtpResendLimitPopup по таймауту.");

            return base.OnTimeout();
        }
    }
}
