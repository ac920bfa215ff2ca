/*
 * The generic page's steps that its buttons, its select popups and its live lists start: Next
 * sends the page's fields to the server for validation (the answer rebuilds the page, shows the QR
 * message or moves on, as ValidateFieldsInner decides), and a live input's change asks the server
 * for the input's list values under the typed filter and opens them for choice.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

public abstract partial class GenericPageBase<TResponseData>
{
    public Task OnNext() => ValidateFieldsInner(CurrentProperties());

    private Task LoadListValuesAsync(ILiveValue input) =>
        SendGetLiveFieldsRequestInner(CurrentProperties(), input.Key, input.Filter);

    /// <summary>The page's inputs as the properties the server reads, with the values entered.</summary>
    private List<Property> CurrentProperties() =>
        Mapper.Map<IEnumerable<BaseInput>, List<Property>>(Inputs);
}
