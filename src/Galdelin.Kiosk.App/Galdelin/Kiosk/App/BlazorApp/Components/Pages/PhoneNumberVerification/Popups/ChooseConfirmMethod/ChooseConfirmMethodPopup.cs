/*
 * Shows the confirmation-method popup and turns a customer's choice into recorded state on the
 * current payment. Each choice sets the ForceCnsMethodUsed global variable, stores a
 * force_cns_method user input on the payment, then runs the matching callback from the model.
 * Dismissing the popup runs OnClose and NotSelectAction instead. Kiosk properties and the model
 * decide which buttons appear. Exceptions from callbacks are logged and not rethrown.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Galdelin.Kiosk.CommonExtentions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.ChooseConfirmMethod
{
    public class ChooseConfirmMethodPopup : PopupBase<ChooseConfirmMethodModel>
    {
        /// <summary>
        /// The same value is written literally inside the markup strings below, so changing it here
        /// alone would leave those elements unmatched by the scoped styles.
        /// </summary>
        private const string CssScope = "b-yinllgwqzj";

        [Inject] protected IMediator Mediator { get; set; }
        [Inject] protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }
        [Inject] protected IKioskPropertyProvider KioskPropertyProvider { get; set; }

        /// <summary>
        /// This is resolved on every access, so each handler acts on whichever payment the context
        /// holds as current when the button is clicked.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;


        /// <summary>
        /// Passes true as the fallback and treats any stored text other than "0" as enabled, so
        /// "1", "yes" or "false" all turn the option on.
        /// </summary>
        public bool UseCallYourself => KioskPropertyProvider.Get<bool>(KioskPropertyKeys.CallYourself, true, value => value != "0");
        public bool UseCallYourselfBtnMessage => KioskPropertyProvider.GetBool(KioskPropertyKeys.CallYourselfBtnMessage);
        /// <summary>
        /// The button is shown whenever the kiosk property is enabled; the message property only
        /// controls the extra hint above it.
        /// </summary>
        public bool UseCallYourselfButton => UseCallYourself;
        /// <summary>
        /// Unlike the call-yourself option, this one comes from the model and not from kiosk
        /// properties.
        /// </summary>
        public bool UseCallButton => Model.UseCallButton;
        /// <summary>
        /// The flag and user input are written before the model's action runs, so the action
        /// already sees the recorded choice. If writing them throws, the action is skipped and the
        /// error is only logged. This method does not close the dialog itself.
        /// </summary>
        public async Task SelectTelegram()
        {
            try
            {
                Logger.LogInformation("Клієнт обрав відіправити код в Telegram.");
                ClienveldeNixsContext.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                ClienveldeNix.UpdateUserInput("force_cns_method", "telegram_cns_method");
                await Model?.SendCodeInTelegramAction?.InvokeNullable();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// Follows the same order as SelectTelegram but records call_me_cns_method and runs
        /// CallMeAction; it also leaves the dialog open.
        /// </summary>
        public async Task SelectCallMe()
        {
            try
            {
                Logger.LogInformation("Клієнт обрав зателефонувати йому.");
                ClienveldeNixsContext.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                ClienveldeNix.UpdateUserInput("force_cns_method", "call_me_cns_method");
                await Model?.CallMeAction?.InvokeNullable();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// Records call_yourself_cns_method and runs CallYourselfAction, then closes the dialog.
        /// </summary>
        public async Task SelectCallYoursel()
        {
            try
            {
                Logger.LogInformation("Клієнт обравзателефоную сам.");
                ClienveldeNixsContext.GlobalVariables.SetValue("ForceCnsMethodUsed", true);
                ClienveldeNix.UpdateUserInput("force_cns_method", "call_yourself_cns_method");
                await Model?.CallYourselfAction?.InvokeNullable();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            // This is outside the try block, so the popup closes even when recording the choice or
            // running the action fails.
            UIManager.CloseDialogWindow();
        }

        /// <summary>
        /// OnClose runs before NotSelectAction, and both share one try block, so an exception from
        /// OnClose skips NotSelectAction. The dialog is closed afterwards in every case.
        /// </summary>
        async Task Close()
        {
            try
            {
                await Model.OnClose.InvokeAsync();
                await Model?.NotSelectAction.InvokeNullable();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            UIManager.CloseDialogWindow();
        }

        /// <summary>
        /// Each call carries a fixed sequence number that Blazor uses to match elements between
        /// renders. Conditional buttons keep their own numbers, so showing or hiding one does not
        /// shift the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box ");
            builder.AddAttribute(2, CssScope);
            builder.AddMarkupContent(3, "<div class=\"avatar-image\" b-yinllgwqzj></div>\n    ");
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, CssScope);
            builder.OpenComponent<Translate>(6);
            builder.AddComponentParameter(7, "Uid", 2999);
            builder.AddComponentParameter(8, "DefaultValue", "Оберіть спосіб підтвердження:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n\n    ");

            builder.OpenComponent<ClosePopupButton>(10);
            builder.AddComponentParameter(11, "CssClass", "message-box-close-btn");
            // The close button leads to Close, so dismissing the popup counts as making no
            // selection.
            builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n\n    ");

            builder.OpenComponent<MainButton>(14);
            builder.AddComponentParameter(15, "CssClass", "btn-base btn-cns-select btn-right-image btn-accent-1 btn-right-image-telegram-white");
            builder.AddComponentParameter(16, "OnClickAction", EventCallback.Factory.Create(this, SelectTelegram));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(18);
                content.AddComponentParameter(19, "Uid", 3000);
                content.AddComponentParameter(20, "DefaultValue", "Відправити код в Telegram");
                content.CloseComponent();
            }));
            builder.CloseComponent();

            // When the model's UseCallButton is false, only the Telegram button and, if enabled,
            // the call-yourself block are rendered.
            if (UseCallButton)
            {
                builder.OpenComponent<MainButton>(21);
                builder.AddComponentParameter(22, "CssClass", "btn-base btn-cns-select btn-right-image btn-primaty-1-solid btn-right-image-callme");
                builder.AddComponentParameter(23, "OnClickAction", EventCallback.Factory.Create(this, SelectCallMe));
                builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Translate>(25);
                    content.AddComponentParameter(26, "Uid", 3001);
                    content.AddComponentParameter(27, "DefaultValue", "Виклик на мобільний");
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }

            if (UseCallYourselfButton)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "call-yourself-block");
                builder.AddAttribute(30, CssScope);
                if (UseCallYourselfBtnMessage)
                {
                    // The hint appears only when IsFirstSelect is false or the model is null. For
                    // example, with IsFirstSelect true the block shows just the button, even if
                    // the message property is enabled.
                    if (Model?.IsFirstSelect != true)
                    {
                        builder.AddMarkupContent(31, "<div class=\"line\" b-yinllgwqzj></div>\n                ");
                        builder.OpenElement(32, "div");
                        builder.AddAttribute(33, "class", "info-txt");
                        builder.AddAttribute(34, CssScope);
                        builder.OpenComponent<Translate>(35);
                        builder.AddComponentParameter(36, "Uid", 3044);
                        builder.AddComponentParameter(37, "DefaultValue", "Якщо Ви не отримали дзвінок, наберіть нас та прослухайте код:");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }
                builder.OpenComponent<MainButton>(38);
                builder.AddComponentParameter(39, "CssClass", "btn-base btn-cns-select btn-right-image btn-primaty-1-solid btn-right-image-callyourself");
                builder.AddComponentParameter(40, "OnClickAction", EventCallback.Factory.Create(this, SelectCallYoursel));
                builder.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Translate>(42);
                    content.AddComponentParameter(43, "Uid", 3045);
                    content.AddComponentParameter(44, "DefaultValue", "Подзвонити самостійно");
                    content.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
