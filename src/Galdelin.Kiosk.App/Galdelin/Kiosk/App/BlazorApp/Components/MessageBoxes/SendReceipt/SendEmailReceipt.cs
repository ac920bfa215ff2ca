/*
 * Shows a popup where the customer types an e-mail address on an on-screen keyboard and sends the
 * receipt for the model's payment to that address. The layout is built by hand in a render tree.
 * The whole popup sits inside a cascading ComponentParams value, and the header icon, title and
 * footer buttons are pushed into layout sections. The body holds a RegexInput and an EmailKeyboard
 * that both receive the injected InputMediator. The input's completion state flows back into
 * InputComplete, which enables the Next button, and Next builds a PaymentNotification from the
 * typed text and the model, then shows one of two info messages depending on the send result.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SendReceipt
{
    public class SendEmailReceipt : PopupBase<SendEmailReceiptModel>
    {
        /// <summary>
        /// Set by the reference capture when RegexInput renders; OnNext reads the typed address
        /// from it, and it can only be clicked after that first render has happened.
        /// </summary>
        protected RegexInput _input;

        [Inject] public IInputMediator InputMediator { get; set; }
        [Inject] public IPaymentsReceiver PaymentsReceiver { get; set; }

        /// <summary>
        /// Kept in sync by the IsCompleteChanged callback; because that callback is created with
        /// this component as receiver, each change re-renders the popup and refreshes the Next
        /// button's Disabled state.
        /// </summary>
        public bool InputComplete { get; set; }

        protected bool IsNextButtonDisabled => !InputComplete;

        protected override void OnInitialized()
        {
            // Set before the base initialization runs, so the flag is already in place when the
            // cascaded ComponentParams is first rendered.
            ComponentParams.UseSingleLineHeader = true;
            base.OnInitialized();
        }

        protected async Task OnClose()
        {
            UIManager.CloseDialogWindow();
        }

        private async Task OnNext()
        {
            // Recipient is the raw text from the input and BatchId is passed through even when
            // null; the boolean send result chooses between two info messages.
            PaymentNotification paymentNotification = new PaymentNotification()
            {
                PayId=Model.MainPayId,
                NotifyBy = NotificationType.Email,
                ContentType = 1,
                Recipient = _input.Content,
                BatchId = Model.BatchId
            };

            if ((await PaymentsReceiver.SendPaymentNotification(paymentNotification)))
                UIManager.ShowInfoMessageBox(1818);
            else
                UIManager.ShowInfoMessageBox(1819);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per call site so the renderer can match frames between
            // renders; the Name lets descendants bind this cascading value by name.
            builder.OpenComponent<CascadingValue<ComponentParams>>(0);
            builder.AddComponentParameter(1, "Value", ComponentParams);
            builder.AddComponentParameter(2, "Name", "ComponentParams");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildLayout);
            builder.CloseComponent();
        }

        private void BuildLayout(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PopupServicePageLayout>(0);
            builder.AddComponentParameter(1, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
            builder.AddComponentParameter(2, "Body", (RenderFragment)BuildBody);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SectionContent>(0);
            // SectionContent hands its child content to the section outlet with the same SectionId
            // in the layout or header, so these buttons render there rather than inside this body.
            builder.AddComponentParameter(1, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildFooterButtons);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(0, "<div class=\"email-send-icon-image\"></div>")));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(6);
            builder.AddComponentParameter(7, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(0);
                header.AddComponentParameter(1, "Uid", 2294);
                header.AddComponentParameter(2, "DefaultValue", "Відправити чек на email");
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "content-block");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "input-label");
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "Uid", 2293);
            builder.AddComponentParameter(15, "DefaultValue", "Введіть електронну пошту:");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<RegexInput>(16);
            builder.AddComponentParameter(17, "InputMediator", InputMediator);
            builder.AddComponentParameter(18, "CueText", "user@mail.example");
            builder.AddComponentParameter(19, "CompleteMask", @"^\w+([-+.’]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
            builder.AddComponentParameter(20, "IsComplete", InputComplete);
            builder.AddComponentParameter(21, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => { InputComplete = value; }));
            builder.AddComponentReferenceCapture(22, component => _input = (RegexInput)component);
            builder.CloseComponent();

            // Both this keyboard and the RegexInput above receive the one injected InputMediator,
            // which is the only link between them in this code.
            builder.OpenComponent<EmailKeyboard>(23);
            builder.AddComponentParameter(24, "IsLightTheme", true);
            builder.AddComponentParameter(25, "InputMediator", InputMediator);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
            builder.CloseComponent();

            builder.OpenComponent<NextButton>(2);
            // Re-evaluated on every render, so it follows InputComplete after each
            // IsCompleteChanged callback.
            builder.AddComponentParameter(3, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }
    }
}
