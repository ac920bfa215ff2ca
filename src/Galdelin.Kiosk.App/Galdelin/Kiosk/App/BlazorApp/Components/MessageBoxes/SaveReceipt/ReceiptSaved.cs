/*
 * Shows a confirmation popup that the receipt was saved to the customer's phone number, taken from
 * the client payments context. OnInitializedAsync canonizes the client phone and, if it has at
 * least 12 characters, formats the first 12 into groups before the base initialization is awaited.
 * The render tree follows the e-mail popup: a cascading ComponentParams wraps a service page
 * layout, the footer gets only a Back button, and the header icon and title go into layout
 * sections. The body shows the formatted phone with a success tick, then a sign-in button and a QR
 * code pointing to the website.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SaveReceipt
{
    public class ReceiptSaved : PopupBase<ReceiptSavedModel>
    {
        [Inject] public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        /// <summary>
        /// Left null when the canonized phone is shorter than 12 characters, and the span then gets
        /// no text.
        /// </summary>
        public string Phone { get; set; }

        protected override async Task OnInitializedAsync()
        {
            string str = ClienveldeNixsContext.ClientPhone;
            // Everything after this works on the canonized form, and only its first 12 characters
            // are used.
            str = str.CanonizePhone();

            // Example: the canonized value 123456789012 becomes +12 345 678 90 12. A 13-character
            // value loses its last character, and anything shorter leaves Phone unset.
            if (str.Length >= 12)
                Phone = $"+{str[0]}{str[1]} {str[2]}{str[3]}{str[4]} {str[5]}{str[6]}{str[7]} {str[8]}{str[9]} {str[10]}{str[11]}";

            // Phone is assigned synchronously before this await, so it is already set if the first
            // render happens while the base call is still pending.
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Used by both the layout's close action and the Back button, so either one closes the
        /// dialog through UIManager.
        /// </summary>
        protected async Task OnClose()
        {
            UIManager.CloseDialogWindow();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The Name lets descendant components bind this cascading value by name; the layout
            // and body below are rendered as its child content.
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
            builder.AddComponentParameter(1, "SectionId", PopupServicePageLayout.FooterButtonsSection);
            // Only a Back button goes into the footer section here, and unlike the e-mail popup
            // there is no Next step.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(0);
                footer.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
                footer.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(icon =>
                icon.AddMarkupContent(0, "<div class=\"registr-white-image\"></div>")));
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(6);
            builder.AddComponentParameter(7, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<Translate>(0);
                header.AddComponentParameter(1, "Uid", 2454);
                header.AddComponentParameter(2, "DefaultValue", "ЧЕК ЗБЕРЕЖЕНО! :)");
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "content-block");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "input-label");
            builder.OpenComponent<Translate>(13);
            builder.AddComponentParameter(14, "Uid", 2490);
            builder.AddComponentParameter(15, "DefaultValue", "На цей номер збережено квитанцію:");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "phone-label");
            builder.OpenElement(18, "span");
            // Shows the number formatted in OnInitializedAsync, or nothing if the number was too
            // short to format.
            builder.AddContent(19, Phone);
            builder.CloseElement();
            builder.AddMarkupContent(20, "<div class=\"success-tick-image\"></div>");
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "testimonial-phone-saved");

            builder.OpenComponent<Translate>(23);
            builder.AddComponentParameter(24, "Uid", 2492);
            builder.AddComponentParameter(25, "DefaultValue", "Щоб переглянути квитанцію:");
            builder.AddComponentParameter(26, "CssClass", "testimonial-header");
            builder.CloseComponent();

            builder.OpenComponent<GreenSolidButton>(27);
            builder.AddComponentParameter(28, "CssClass", "sign-in-btn");
            builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<Translate>(0);
                button.AddComponentParameter(1, "Uid", 2493);
                button.AddComponentParameter(2, "DefaultValue", "ВВІЙТИ/ЗАРЕЄСТРУВАТИСЬ");
                button.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Translate>(30);
            builder.AddComponentParameter(31, "Uid", 2494);
            builder.AddComponentParameter(32, "DefaultValue", "або на сайті portal.example за QR-кодом:");
            builder.AddComponentParameter(33, "CssClass", "qr-header");
            builder.CloseComponent();

            // Size and Value are fixed here, so the QR code always encodes the portal home page
            // address given in Value.
            builder.OpenComponent<QrCode>(34);
            builder.AddComponentParameter(35, "Size", 186);
            builder.AddComponentParameter(36, "Value", "https://portal.example/home");
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
