/*
 * Turns a LinkFragment into the QR payload, the visible label and the header used by the QR popup.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ShowQRLinkPopup
{
    public class ShowQRLinkModel : BasePopupModel
    {
        public LinkFragment Link { get; set; }

        public string QRText
        {
            get
            {
                // With no link or no value, the QR code gets null.
                if (Link?.Value == null)
                    return null;
                // Only the types "email" and "phone" gain a URI scheme. For example, phone "123"
                // encodes as "tel:123". Any other type is encoded as given.
                if (Link.Type == "email")
                    return $"mailto:{Link.Value}";
                if(Link.Type == "phone")
                    return $"tel:{Link.Value}";
                return Link.Value;
            }
        }

        public string QRLabel
        {
            get
            {
                // Strips any scheme already in the value, so "tel:123" is labelled "123".
                return Link?.Value?.Replace("tel:", string.Empty).Replace("mailto:", string.Empty);
            }
        }

        public string QRHeader
        {
            get
            {
                return Link?.Tag;
            }
        }
    }
}
