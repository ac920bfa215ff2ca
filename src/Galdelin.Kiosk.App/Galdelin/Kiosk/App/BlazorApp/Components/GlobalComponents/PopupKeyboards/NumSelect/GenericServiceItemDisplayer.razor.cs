/*
 * Shows service items in pages and reports the picked item and whether any items are visible to
 * the parent through bindable parameter/callback pairs. The pager is built from the full list on
 * init. LoadGenericServiceItems rebuilds it from a name-prefix filter. The markup renders
 * PagingService.Items with next/previous commands.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.NumSelect;

public partial class GenericServiceItemDisplayer : BaseComponent
{
    /// <summary>
    /// Default page size when the parent does not set ItemsOnPage.
    /// </summary>
    private const int _itemsOnPage = 5;

    [Parameter]
    public GenericServiceItem SelectedItem { get; set; }

    [Parameter]
    public EventCallback<GenericServiceItem> SelectedItemChanged { get; set; }

    [Parameter]
    public IEnumerable<GenericServiceItem> GenericServicesItems { get; set; }

    [Parameter]
    public bool HasItems { get; set; } = false;

    [Parameter]
    public EventCallback<bool> HasItemsChanged { get; set; }

    [Parameter]
    public int ItemsOnPage { get; set; } = _itemsOnPage;

    public PagingItems<GenericServiceItem> PagingService { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        PagingService = new PagingItems<GenericServiceItem>(GenericServicesItems ?? [], ItemsOnPage, this);

        await SetHasItems(GenericServicesItems.HasItems());
    }

    /// <summary>
    /// Null items are ignored, so a click never reports a null selection.
    /// </summary>
    protected async Task OnSelect(GenericServiceItem serviceItem)
    {
        if (serviceItem is null)
        {
            return;
        }

        await SetSelectedItem(serviceItem);
    }

    protected async Task SetSelectedItem(GenericServiceItem serviceItem)
    {
        SelectedItem = serviceItem;

        await SelectedItemChanged.SafeInvokeAsync(SelectedItem);
    }

    protected async Task SetHasItems(bool value)
    {
        HasItems = value;

        await HasItemsChanged.SafeInvokeAsync(HasItems);
    }

    /// <summary>
    /// Example: items "Wash", "Wax" and "Dry" with prefix "Wa" leave two items on one page, and
    /// HasItems is true. Prefix "X" gives an empty pager and HasItems is false, which shows the
    /// empty-list text. A null or empty prefix restores the full list.
    /// </summary>
    public async Task LoadGenericServiceItems(string nameStartWith = null)
    {
        // With no source items, the pager and HasItems stay as set during init.
        if (GenericServicesItems?.Any() == true)
        {
            // string.StartsWith(string) is case- and culture-sensitive.
            var items = string.IsNullOrEmpty(nameStartWith) ? GenericServicesItems : GenericServicesItems.Where(x => x.Name.StartsWith(nameStartWith));

            PagingService = new PagingItems<GenericServiceItem>(items, ItemsOnPage, this);

            await SetHasItems(items.Any());
        }
    }
}
