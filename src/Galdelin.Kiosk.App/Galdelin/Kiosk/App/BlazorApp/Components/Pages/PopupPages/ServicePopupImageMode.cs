/*
 * How a service popup shows images: service icons, a banner under text, a banner alone, or a
 * banner as background.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PopupPages
{
    public enum ServicePopupImageMode
    {
        None,       // показувати іконки сервісів
        UnderText,  // показувати банер під текстом
        BannerOnly, // лише банер, без текст+іконка
        Background  // банер як фон + текст+іконка
    }
}
