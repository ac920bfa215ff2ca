/*
 * Shows the over-limit cash dialog and carries out whichever way out is chosen: return the bill in
 * the validator, accept it and go on to phone verification, or accept it on timeout and close the
 * payments. The payment it works on is picked once at initialization and is then used both for the
 * displayed limit and for lifting the limit check. The two accept paths subscribe to the
 * receiver's PaymentAllowed event before stacking the bill, and their handlers share one volatile
 * flag, so only the first event after stacking acts. The return path and both button rows close or
 * replace the dialog through UIManager or page navigation.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.TimerButton;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.CashValidator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ExceededMaxNonIdentifiedSum
{
    /// <summary>
    /// Сообщение об ошибке с предложением перейти на страницу с платежом в ручную
    /// </summary>
    public class ExceededMaxNonIdentifiedSumMessageBox : PopupBase<ExceededMaxNonIdentifiedSumMessageBoxModel>
    {
        /// <summary>
        /// Blazor CSS-isolation scope attribute; it is added as a bare attribute to every element
        /// and inline markup below so that the component's isolated styles match them.
        /// </summary>
        private const string CssScope = "b-eicqx0w6sj";

        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; }

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Inject]
        public PageRouter.PreValidaotors.IPageRouterPreValidator PagePreValidator { get; set; }

        [Inject]
        public BlazorApp.Providers.Interfaces.IPaymentFinalizer PaymentFinalizer { get; set; }

        /// <summary>
        /// The payment whose limit is shown and whose UseMaxNonIdentifiedSum flag the accept paths
        /// switch off; set in OnInitializedAsync and read while rendering.
        /// </summary>
        public IClienveldeNix ClienveldeNix { get; set; }

        /// <summary>
        /// Runs before the first render, so ClienveldeNix is ready when BuildBody reads
        /// PayMaxWithoutClientConfirmation.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            // Найдем платеж где можно пропустить идентификацию
            ClienveldeNix = ClienveldeNixsContext.CurrentItem?.UseMaxWithoutClientConfirmation == true
                ? ClienveldeNixsContext.CurrentItem
                : ClienveldeNixsContext.LastItem;

            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades ComponentParams under the name "ComponentParams" to everything inside the
            // popup layout; the header and the layout's own close button are hidden, so the dialog
            // can only be left through the buttons built below.
            builder.OpenComponent<CascadingValue<ComponentParams>>(0);
            builder.AddComponentParameter(1, "Value", ComponentParams);
            builder.AddComponentParameter(2, "Name", "ComponentParams");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<PopupServicePageLayout>(4);
                layout.AddComponentParameter(5, "ShowHeader", false);
                layout.AddComponentParameter(6, "ShowCloseButton", false);
                layout.AddComponentParameter(7, "Body", (RenderFragment)BuildBody);
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Содержимое всплывающего окна
        /// </summary>
        private void BuildBody(RenderTreeBuilder body)
        {
            // Puts the footer buttons into the layout's footer section instead of the body; the
            // layout renders them where its SectionOutlet is.
            body.OpenComponent<SectionContent>(8);
            body.AddComponentParameter(9, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            body.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildFooterButtons);
            body.CloseComponent();

            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "message-box-background message-box-typography message-box");
            body.AddAttribute(29, CssScope);

            body.OpenElement(30, "div");
            body.AddAttribute(31, "class", "stack-panel-horizontal header");
            body.AddAttribute(32, CssScope);
            body.AddMarkupContent(33, $"<div class=\"message-box-error-icon\" {CssScope}></div>");
            // The monthly limit amount is passed as the format parameter of the translated text,
            // so the shown amount always comes from ClienveldeNix.
            body.AddContent(34, Translation(2753, "МІСЯЧНИЙ ЛІМІТ ОПЕРАЦІЇ {0:C0}ГРН", ClienveldeNix.PayMaxWithoutClientConfirmation));
            body.CloseElement();

            body.OpenElement(39, "div");
            body.AddAttribute(40, "class", "stack-panel-vertical sub-header");
            body.AddAttribute(41, CssScope);
            body.AddContent(42, Translation(2754, "Без підтвердження платежу"));
            body.CloseElement();

            body.OpenElement(46, "div");
            body.AddAttribute(47, "class", "stack-panel-horizontal buttons");
            body.AddAttribute(48, CssScope);

            // This button and the footer back button both call OnReturnLastBill.
            body.OpenComponent<MainButton>(49);
            body.AddComponentParameter(50, "OnClickAction", EventCallback.Factory.Create(this, OnReturnLastBill));
            body.AddComponentParameter(51, "CssClass", "btn-base btn-page-size btn-square-text-solid btn-square");
            body.AddComponentParameter(52, "ChildContent", Translation(2717, "ПОВЕРНУТИ ОСТАННЮ КУПЮРУ"));
            body.CloseComponent();

            // Green button for the phone-verification path that accepts the bill above the limit.
            body.OpenComponent<MainButton>(57);
            body.AddComponentParameter(58, "CssClass", "btn-base btn-page-size btn-square-green-text-solid btn-square");
            body.AddComponentParameter(59, "OnClickAction", EventCallback.Factory.Create(this, GoToPhoneVerificationClick));
            body.AddComponentParameter(60, "ChildContent", Translation(2755, "СПЛАТИТИ БІЛЬШЕ\\n{0:C0}ГРН", ClienveldeNix.PayMaxWithoutClientConfirmation));
            body.CloseComponent();

            body.CloseElement();

            body.OpenElement(66, "div");
            body.AddAttribute(67, "class", "stack-panel-vertical");
            body.AddAttribute(68, CssScope);
            body.OpenElement(69, "div");
            body.AddAttribute(70, "class", "testimonial-white-image");
            body.AddAttribute(71, CssScope);
            body.AddContent(72, Translation(2719, "Потрібно буде пройти підтвердження за № телефону"));
            body.CloseElement();
            body.CloseElement();

            body.CloseElement();
        }

        /// <summary>
        /// Кнопки в нижней части окна
        /// </summary>
        private void BuildFooterButtons(RenderTreeBuilder footer)
        {
            footer.OpenComponent<BackButton>(11);
            footer.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnReturnLastBill));
            footer.AddComponentParameter(13, "CssClass", "test");
            footer.AddComponentParameter(14, "ChildContent", Translation(2720, "ПОВЕРНУТИ ОСТАННЮ БАНКНОТУ"));
            footer.CloseComponent();

            footer.OpenElement(19, "div");
            footer.AddAttribute(20, CssScope);
            // Starts counting as soon as it renders and calls Timeout when 30 units pass, so doing
            // nothing leads to the bill being accepted.
            footer.OpenComponent<TimerNavButton>(21);
            footer.AddComponentParameter(22, "Timeout", 30);
            footer.AddComponentParameter(23, "ContainerCssClass", "nav-btn");
            footer.AddComponentParameter(24, "AutoStart", true);
            footer.AddComponentParameter(25, "OnTimePassed", EventCallback.Factory.Create(this, Timeout));
            footer.CloseComponent();
            footer.CloseElement();
        }

        /// <summary>
        /// Переводимый текст
        /// </summary>
        private static RenderFragment Translation(int uid, string defaultValue) => builder =>
        {
            // Builds a Translate component for the text id; the default text is what the call
            // passes in, and the sequence numbers restart at 0 because each fragment is a separate
            // render tree.
            builder.OpenComponent<Translate>(0);
            builder.AddComponentParameter(1, "Uid", uid);
            builder.AddComponentParameter(2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        };

        /// <summary>
        /// Переводимый текст с параметром форматирования
        /// </summary>
        private static RenderFragment Translation(int uid, string defaultValue, object formatParam) => builder =>
        {
            builder.OpenComponent<Translate>(0);
            builder.AddComponentParameter(1, "Uid", uid);
            builder.AddComponentParameter(2, "DefaultValue", defaultValue);
            // Forwards the value that fills the {0} placeholder in the translated text.
            builder.AddComponentParameter(3, "FormatParam", formatParam);
            builder.CloseComponent();
        };

        /// <summary>
        /// Закрыть всплывающее окно
        /// </summary>
        /// <returns></returns>
        private Task Close()
        {
            UIManager.CloseDialogWindow(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Вернуть последнюю купищу
        /// </summary>
        /// <returns></returns>
        private Task OnReturnLastBill()
        {
            // A failure from the validator is only logged; the dialog is closed anyway so the
            // screen never stays stuck on this popup.
            try
            {
                Logger.LogInformation("Обрано повернення купюри. Купюру буде повернуто.");
                PaymentsReceiver.Validator.ReturnBill();
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Помилка при поверненні банкноти.");
            }

            UIManager.CloseDialogWindow(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Зачислить купюру на привышающую лимит и перейти на страницу идентификации пользователя
        /// </summary>
        /// <returns></returns>
        private Task GoToPhoneVerificationClick()
        {
            try
            {
                // The validation window is shown first, while the bill is stacked and the
                // PaymentAllowed event is awaited.
                UIManager.ShowValidationWindow();
                Logger.LogInformation("Обрано пройти підтвердження номеру телефону. Купюру буде прийнято поверх ліміту.");
                // Resets the shared guard so that AcceptBill acts on the next PaymentAllowed
                // event; the handler is subscribed before StackBill so the event raised by
                // stacking cannot be missed.
                _paymentsReceiver_PaymentAllowedCalled = false;
                PaymentsReceiver.PaymentAllowed += AcceptBill;

                Logger.LogInformation("Зарахування купюри поверх ліміту.");
                ClienveldeNix.UseMaxNonIdentifiedSum = false; // проставляем чтобы зачислить несмотря на ограничение
                // Global marker that identification is in progress; it is removed again if
                // stacking fails.
                ClienveldeNixsContext.GlobalVariables.SetValue("InProcessIdentificationForChangeService", 1);

                try
                {
                    PaymentsReceiver.Validator.StackBill();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Помилка при вкладанні банкноти. Буде спроба повернути банкнноту.");

                    // Если не смогли вложить купюру прерываем обработку, пробуем вытянуть купюру
                    ClienveldeNixsContext.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                    // The undo runs in reverse order: the guard is set so that a late event is
                    // ignored, the handler is unsubscribed and the limit check is restored before
                    // the bill is returned.
                    _paymentsReceiver_PaymentAllowedCalled = true;
                    PaymentsReceiver.PaymentAllowed -= AcceptBill;
                    ClienveldeNix.UseMaxNonIdentifiedSum = true;

                    Logger.LogInformation("Купюру буде повернуто.");
                    PaymentsReceiver.Validator.ReturnBill();
                    // Rethrows to the outer catch, which only logs it, so the method always
                    // completes normally.
                    throw;
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Помилка при обробці вкладання банкноти поверх ліміту.");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the timer; it accepts the bill like the verification path but without the
        /// global marker, and its handler closes the payments instead of going to verification.
        /// </summary>
        public Task Timeout()
        {

            try
            {
                Logger.LogInformation("Вихід по таймауту.");

                _paymentsReceiver_PaymentAllowedCalled = false;
                PaymentsReceiver.PaymentAllowed += PaymentsReceiver_PaymentAllowed;

                Logger.LogInformation("Зарахування купюри поверх ліміту.");

                ClienveldeNix.UseMaxNonIdentifiedSum = false; // проставляем чтобы зачислить несмотря на ограничение

                try
                {
                    PaymentsReceiver.Validator.StackBill();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Помилка при вкладанні банкноти.");
                    // Only the subscription is undone here; the bill is not returned, and the
                    // outer catch logs the rethrown error.
                    PaymentsReceiver.PaymentAllowed -= PaymentsReceiver_PaymentAllowed;
                    throw;
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Помилка при обробці вкладання банкноти поверх ліміту на таймауті.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shared by AcceptBill and PaymentsReceiver_PaymentAllowed; it is volatile because
        /// PaymentAllowed may be raised on a thread other than the one that resets it.
        /// </summary>
        private volatile bool _paymentsReceiver_PaymentAllowedCalled;
        private void AcceptBill(object sender, EventArgs e)
        {
            // Acts only on the first event after a reset; a repeat event or one that comes after a
            // failed stack returns at once.
            if (_paymentsReceiver_PaymentAllowedCalled)
                return;
            _paymentsReceiver_PaymentAllowedCalled = true;

            Logger.LogInformation("Зараховано купюру поверх ліміту.");

            // Unsubscribes itself so the dialog holds no handler after the bill has been credited.
            PaymentsReceiver.PaymentAllowed -= AcceptBill;

            // Поставим переменную что была внесена купюра по куторой нельзя провести обработку
            ClienveldeNix.Update("IdentificationOfClientWithAnExceededLimit", "1", VariableType.Local);

            // Отправить на страницу индентификации за № телефону
            PagePreValidator.LoadFinTelVerificationPage();
        }


        /// <summary>
        /// Timeout-path handler; it closes the payments for the bill that was credited above the
        /// limit without identification.
        /// </summary>
        private void PaymentsReceiver_PaymentAllowed(object sender, EventArgs e)
        {
            if (_paymentsReceiver_PaymentAllowedCalled)
                return;
            _paymentsReceiver_PaymentAllowedCalled = true;

            PaymentsReceiver.PaymentAllowed -= PaymentsReceiver_PaymentAllowed;

            // The validation window stays up while the payments are finalized in the background.
            UIManager.ShowValidationWindow();
            // Закрыть платежи без перевода по документу
            _ = Task.Run(async () =>
            {
                Logger.LogInformation("Закрииття платежів із сторінки ExceededMaxNonIdentifiedSumMessageBox (вихід по таймауту із прийомом купюри поверх ліміту без ідентифікації).");
                // Завершить зачисление и перейти на последнюю успешную страницу в этом случае перевод по документу
                // выполнен не будет
                await PaymentFinalizer.CompleteReceiveAndLoadFinalPageAsync(false);
            });
        }
    }
}
