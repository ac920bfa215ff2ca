/*
 * Contract for data that exposes a sequence of generic page properties.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data
{
    public interface IResponseData
    {
        IEnumerable<Property> Properties { get; }
    }
}
