/*
 * Layout of the cash receive pages: the service page's frame (service header with its info block,
 * the page, the footer buttons and the clock). The receive pages fill ServiceHeader's text section
 * and this layout's footer and info block sections, which are ServicePageLayout's own.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout;

public class MoneyReceivePageLayout : ServicePageLayout
{
}
