/*
 * Splits a list of items into fixed-size pages and keeps the visible page in Items. The
 * constructor copies the source into AllItems and shows the first page. NextCommand and
 * PreviousCommand move between pages through event callbacks bound to the owning component. Any
 * change to AllItems runs UpdateState, which recomputes the current page, optionally jumping to
 * the page holding the item chosen by GetItemToScroll, and raises change notifications. Dispose
 * detaches the handlers and empties the object, so it must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using Galdelin.Kiosk.Controls.Commands;
using Microsoft.AspNetCore.Components;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public class PagingItems<ItemType> : INotifyPropertyChanged, IDisposable where ItemType : class
{
    private int _currentPage;
    private int _itemsCount;
    private int _offset;
    public int ItemsOnPage;
    private bool _isRefreshing;

    public PagingItems(IEnumerable<ItemType> items, int itemsOnPage, ComponentBase context)
    {
        // The items are copied, so later changes to the source sequence are not seen; edits must
        // go through AllItems.
        AllItems = new BindingList<ItemType>(items.ToList());
        ItemsOnPage = itemsOnPage;
        // With an offset of 1, CanNext compares against the last page index rather than the page
        // count.
        _offset = 1;
        // Creating the callbacks with the component as receiver makes Blazor re-render that
        // component after Next or Previous runs.
        NextCommand = new ButtonCommand(EventCallback.Factory.Create(context, Next),
            () => CanNext);
        PreviousCommand = new ButtonCommand(EventCallback.Factory.Create(context, Previous),
            () => CanPrevious);

        // The first page is filled before the handlers are attached, so this initial fill triggers
        // no refresh.
        Items.AddRange(AllItems.Take(ItemsOnPage));

        ItemsCount = AllItems.Count();
        Items.CollectionChanged += ItemsCollectionChanged;
        AllItems.ListChanged += AllItemsListChanged;

        NotifyPropertyChanged(nameof(NextCommand));
        NotifyPropertyChanged(nameof(PreviousCommand));
    }

    /// <summary>
    /// Recomputed on every read; e.g. 10 items at 4 per page give ceiling(2.5) = 3 pages, numbered
    /// 0 to 2.
    /// </summary>
    private int _countPage => (int)Math.Ceiling(AllItems.Count() / (double)ItemsOnPage);

    public IButtonCommand NextCommand { get; private set; }
    public IButtonCommand PreviousCommand { get; private set; }

    public Action AfterPreviousAction { get; set; }
    public Action AfterNextAction { get; set; }
    public Func<IEnumerable<ItemType>, ItemType> GetItemToScroll { get; set; }

    /// <summary>
    /// With 10 items at 4 per page, moving next is possible from pages 0 and 1 but not from 2. A
    /// list that fits on one page allows neither next nor previous.
    /// </summary>
    public bool CanNext => _currentPage < _countPage - _offset && AllItems.Count() > ItemsOnPage;

    public bool CanPrevious => _currentPage > 0 && AllItems.Count() > ItemsOnPage;

    /// <summary>
    /// Uses the count stored at the last refresh, while CanNext and CanPrevious read AllItems live.
    /// </summary>
    public bool ShowNavigationsButtons => ItemsCount > ItemsOnPage;

    public BindingList<ItemType> AllItems { get; private set; } = new();

    public ObservableCollection<ItemType> Items { get; set; } = new();

    public int CurrentPage => _currentPage;

    public bool DontRefreshUnchangedPage { get; set; }

    public int ItemsCount
    {
        get => _itemsCount;
        set
        {
            if (_itemsCount == value)
                return;
            _itemsCount = value;
            NotifyPropertyChanged(nameof(ItemsCount));
        }
    }

    public void Dispose()
    {
        Items.CollectionChanged -= ItemsCollectionChanged;
        AllItems.ListChanged -= AllItemsListChanged;
        NextCommand = null;
        PreviousCommand = null;
        Items.Clear();
        AllItems = null;
        Items = null;
        AllItems = null;
        // Listeners are told after the commands are set to null, so bound buttons see them
        // removed.
        NotifyPropertyChanged(nameof(NextCommand));
        NotifyPropertyChanged(nameof(PreviousCommand));
    }

    /// <summary>
    ///     Will reaching a current page. If the current page has been deleted, sets up the page to the last.
    ///     If GetItemToScroll has been set up, will be searching an item with this predicate. Then will be switching a current
    ///     page on the page with this element
    /// </summary>
    public void RefreshCurrentPage()
    {
        // Re-entrancy guard: a call made while a refresh is in progress is ignored.
        if (_isRefreshing)
            return;

        _isRefreshing = true;
        try
        {
            RefreshCurrentPageCore();
        }
        finally
        {
            _isRefreshing = false;
        }
    }

    private void RefreshCurrentPageCore()
    {
        var cPage = _currentPage;

        // A current page whose first index equals the item count is now empty. For example, with 9
        // items at 4 per page, page 2 shows item 8; removing it leaves 8 == 2×4, so the page moves
        // back to 1. A page further past the end moves back to the last page.
        if (AllItems.Count <= _currentPage * ItemsOnPage)
        {
            cPage = Math.Max(_countPage - 1, 0);
        }

        // A found item overrides that choice: index 9 at 4 per page selects page 2. An item not in
        // the list has index -1, which integer division turns into page 0.
        if (GetItemToScroll?.Invoke(AllItems) is { } itemToFind)
        {
            int indexOf = AllItems.IndexOf(itemToFind);
            int number = indexOf / ItemsOnPage;
            cPage = number < 0 ? 0 : number;
        }

        // When skipping, Items and ItemsCount keep their previous values.
        if (DontRefreshUnchangedPage && _currentPage == cPage)
            return;

        _currentPage = cPage;
        Items.Clear();
        Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage).Take(ItemsOnPage));

        ItemsCount = AllItems.Count();
    }

    public void NotifyAllItemsChanged()
    {
        NotifyPropertyChanged(nameof(AllItems));
    }

    private void Previous()
    {
        // Clamped at page 0.
        _currentPage = --_currentPage < 0 ? 0 : _currentPage;
        Items.Clear();
        Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage)
            .Take(ItemsOnPage));

        AfterPreviousAction?.Invoke();
    }

    private void Next()
    {
        // Capped at the page count, not at the last page index.
        _currentPage = ++_currentPage > _countPage ? _countPage : _currentPage;
        Items.Clear();
        Items.AddRange(AllItems.Skip(_currentPage * ItemsOnPage)
            .Take(ItemsOnPage));

        AfterNextAction?.Invoke();
    }

    private void AllItemsListChanged(object sender, ListChangedEventArgs e)
    {
        // Runs for every add, remove, reset or item change reported by the binding list.
        UpdateState();
    }

    private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
    }

    private void UpdateState()
    {
        // The page refresh comes first so ShowNavigationsButtons reads the updated ItemsCount.
        RefreshCurrentPage();
        NotifyPropertyChanged(nameof(ShowNavigationsButtons));
        NotifyAllItemsChanged();
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected internal virtual void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
