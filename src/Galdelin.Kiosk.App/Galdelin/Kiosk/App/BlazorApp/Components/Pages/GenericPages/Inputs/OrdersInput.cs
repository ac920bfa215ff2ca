/*
 * Exposes a bindable list of orders as a form input and computes its totals from that list.
 * Assigning a list subscribes to its ListChanged event, so any edit inside the list raises change
 * notifications for every derived total. The input is complete once some selected order has a
 * positive cost.
 */
#region

using System.ComponentModel;
using System.Linq;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;

#endregion

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

public class OrdersInput : BaseInput
{
    private BindingList<OrderProductsViewModel> _value;

    public BindingList<OrderProductsViewModel> Value
    {
        get => _value;
        set
        {
            if (_value != null)
                _value.ListChanged -= SourceListOnListChanged;
            _value = value;
            // Removing the handler before adding it keeps a single subscription when the same list
            // is assigned again.
            if (Value != null)
            {
                Value.ListChanged -= SourceListOnListChanged;
                Value.ListChanged += SourceListOnListChanged;
            }
            OnPropertyChanged();
        }
    }

    public override bool IsInputComplete
    {
        get
        {
            return HasValue &&
                   Value.Any(v => v.IsSelected && v.Cost > 0);
        }
    }

    public override bool HasValue => Value?.Any() ?? false;

    /// <summary>
    /// Null when there is no list; for example, costs of 100 and 50 with 30 paid give 120.
    /// </summary>
    public decimal? TotalSumToPay
    {
        get
        {
            var totalSum     = TotalSum;
            var totalPaidSum = TotalPaidSum;

            return (totalSum.HasValue && totalPaidSum.HasValue) ?
                       totalSum.Value - totalPaidSum.Value :
                       null;
        }
    }

    public decimal? TotalSum => Value?.Sum(x => x.Cost);

    public decimal? TotalPaidSum => Value?.Sum(x => x.PaidAmount);

    /// <summary>
    /// A product without a quantity counts as one, so quantities 2 and null give 3.
    /// </summary>
    public decimal? TotalProductsCount =>
        Value?.Sum(x => x.Products.Sum(p => p.Quantity ?? 1));

    public bool HideTotalOrdersCount { get; set; }

    public decimal? TotalOrdersCount => Value?.Count(o => o.IsSelected);

    public override bool IsAutoProcced
    {
        // Without a list this is true, and it is also true for an empty list because All holds on
        // an empty sequence.
        get => Value?.All(p => p.AutoProceed) ?? true;
        set => base.IsAutoProcced = value;
    }

    /// <summary>
    /// ListChanged does not tell which figure moved, so every derived value is announced.
    /// </summary>
    private void SourceListOnListChanged(object sender, ListChangedEventArgs e)
    {
        OnPropertyChanged(nameof(TotalOrdersCount));
        OnPropertyChanged(nameof(TotalProductsCount));
        OnPropertyChanged(nameof(TotalPaidSum));
        OnPropertyChanged(nameof(TotalSum));
        OnPropertyChanged(nameof(TotalSumToPay));
        OnPropertyChanged(nameof(HideTotalOrdersCount));
    }
}
