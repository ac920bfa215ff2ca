/*
 * A view model for a selectable order of products, used for display on the kiosk's service pages.
 * It works out the total cost, the paid amount and the amount still to pay, and exposes flags that
 * switch parts of the display on or off. Changes to Cost, IsSelected or the Products list raise
 * PropertyChanged, so bound views can refresh. The cost can come from a stored value or from the
 * sum of the product costs, and RecalculateCost decides which one wins.
 */
using System.ComponentModel;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using JetBrains.Annotations;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MiddlewarePages.Models;

public class OrderProductsViewModel : IClientServiceConvertible, INotifyPropertyChanged
{
    private decimal? _cost;
    private bool _isSelected;
    private BindingList<Product> _products;

    public OrderProductsViewModel()
    {
        // The Products setter wires the handler to the list it is given, once.
        Products = new BindingList<Product>();
    }

    public int ServiceId { get; set; }

    public string Name { get; set; }

    public string NameDescription { get; set; }

    public decimal? Cost
    {
        get
        {
            // With RecalculateCost set, the product sum wins, and the stored value is used only
            // when Products is null. An empty list sums to 0, not to the stored value. For
            // example, with a stored value of 50 and products costing 20 and 30.5, the result is
            // 50.5.
            if (RecalculateCost)
            {
                var costSum = Products?.Sum(x => x.Cost);
                return costSum ?? _cost;
            }

            var cost = _cost;
            // Without RecalculateCost, a stored value of 50 wins over the sum of 50.5. The sum is
            // used only while the stored value is null.
            return cost ?? Products?.Sum(x => x.Cost);
        }
        set
        {
            _cost = value;
            OnPropertyChanged("Cost");
        }
    }

    public decimal? PaidAmount { get; set; }

    public string PropsStr { get; set; }

    public string PropsStrHidden => string.Empty;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged("IsSelected");
        }
    }

    public bool AllowSelection { get; set; }

    public bool AllowEdit { get; set; }

    /// <summary>
    /// True when Products is null or empty, because All holds for an empty sequence.
    /// </summary>
    public bool AutoProceed => Products?.All(p => p.AutoProceed) ?? true;

    public bool ProhibitEditingOnMultipleServicesPage { get; set; }

    public bool SkipOrdersProducts { get; set; }

    public IList<Variable> Variables { get; set; }

    public BindingList<Product> Products
    {
        get => _products;
        set
        {
            if (_products != null)
                _products.ListChanged -= PropertiesChanged;
            _products = value;
            if (_products != null)
                _products.ListChanged += PropertiesChanged;
            OnPropertyChanged("Cost");
            OnPropertyChanged("Products");
        }
    }

    /// <summary>
    /// Null if either Cost or PaidAmount is null. For example, a Cost of 100 and a PaidAmount of 40
    /// give 60.
    /// </summary>
    public decimal? PayAmount => Cost - PaidAmount;

    public IList<Commission> CommissionsOverride { get; set; }

    public long PayId { get; set; }

    public bool ConvertProductsToServices { get; set; }

    public bool UseRadioButtonToSelect { get; set; }

    public bool HideNameLabel { get; set; }

    public bool HidePaidAmount { get; set; }

    public bool HideSumLabel { get; set; }

    public bool HideTotalOrdersCount { get; set; }

    public bool HideTotalSum { get; set; }

    public string? AmountAlert => Variables?.FirstOrDefault(x => x.Name == "amount_alert")?.Value?.ToString();

    public bool RecalculateCost { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Any add, remove or item change in Products changes the computed Cost, so both names are
    /// raised for bound views.
    /// </summary>
    private void PropertiesChanged(object sender, ListChangedEventArgs e)
    {
        OnPropertyChanged("Cost");
        OnPropertyChanged("Products");
    }
}
