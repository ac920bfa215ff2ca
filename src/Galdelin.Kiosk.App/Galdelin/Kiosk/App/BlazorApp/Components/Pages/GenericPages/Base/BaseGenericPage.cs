/*
 * Page base for generic pages; it adds nothing to the PageBase it inherits.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Base;

public class BaseGenericPage : PageBase
{
}
