/*
 * Wraps a payment with its display number and raises PropertyChanged for Service whenever the
 * wrapped payment reports a change to IsPaid or IsPartialPaid; changes to any other property are
 * not forwarded.
 */
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsList;

public class ServiceItem : INotifyPropertyChanged, IDisposable
{
    private IClienveldeNix _service;

    public int Id { get; set; }

    public IClienveldeNix Service
    {
        get
        {
            return _service;
        }
        // Moves the subscription from the old payment to the new one, so a replaced payment no
        // longer raises events through this item; a null on either side is skipped.
        set
        {
            if (_service != null)
                _service.PropertyChanged -= ClientServiceChanged;

            _service = value;

            if (_service != null)
                _service.PropertyChanged += ClientServiceChanged;
        }
    }

    private static readonly HashSet<string> NotifyProps = new HashSet<string>() { "IsPaid", "IsPartialPaid" };

    private void ClientServiceChanged(object sender, PropertyChangedEventArgs e)
    {
        if (NotifyProps.Contains(e.PropertyName))
            NotifyPropertyChanged(nameof(Service));
    }

    /// <summary>
    /// Drops the subscription to the wrapped payment so that it stops forwarding changes to this
    /// item.
    /// </summary>
    public void Dispose()
    {
        if (_service != null)
            _service.PropertyChanged -= ClientServiceChanged;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected internal virtual void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
