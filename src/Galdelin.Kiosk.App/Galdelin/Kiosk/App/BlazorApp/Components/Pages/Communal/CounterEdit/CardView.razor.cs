/*
 * Wraps a Counter so a view can watch a single object: each change the counter reports is raised
 * again on this object under the name "Counter.<property>". Assigning a new counter moves the
 * subscription from the old counter to the new one. Dispose detaches from whichever counter is
 * held last.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CounterDispayer;
using Garvifen.BusinessObjects.CommunalProperties;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.CounterEdit;

public class CardView : INotifyPropertyChanged, IDisposable
{
    private Counter _counter;

    public CardView() { }
    public CardView(Counter counter)
    {
        this.Counter = counter;
    }
    public CounterCard CounterCardRef { get; set;}
    
    public Counter Counter
    {
        get => _counter;
        // The old counter is unhooked first, so a replaced counter stops raising events through
        // this card. Assigning the same instance again unsubscribes and then resubscribes it, so
        // the handler is never attached twice.
        set
        {
            if (_counter != null)
            {
                _counter.PropertyChanged -= CounterPropertyChanged;
            }

            _counter = value;

            if (_counter != null)
            {
                _counter.PropertyChanged += CounterPropertyChanged;
            }

            NotifyPropertyChanged(nameof(Counter));
        }
    }
    public bool IsActive { get; set; }

    public void Dispose()
    {
        if (_counter != null)
        {
            _counter.PropertyChanged -= CounterPropertyChanged;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private void CounterPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A change to a counter property named X arrives here as "Counter.X", which lets listeners
        // tell inner changes from a swap of Counter itself.
        NotifyPropertyChanged($"Counter.{e.PropertyName}");
    }
}
