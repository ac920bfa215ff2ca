/*
 * Shows or hides the idle-timeout warning from the timeout context, and resets the countdown when
 * the user taps it.
 */
using Galdelin.Kiosk.Controls;
using DotNetify;
using System.Reactive.Linq;

namespace Galdelin.Kiosk.App.ViewModels;

public class TimeoutVM : ReactiveVM
{
    #region Fields

    private readonly ITimeoutContext _timeoutContext;

    #endregion Fields

    #region Properties

    public int TimeoutMessageSeconds => _timeoutContext.DefaultTimeoutMessageSeconds;
    public ReactiveProperty<bool> Show { get; }

    #endregion Properties

    #region Constructor

    public TimeoutVM(ITimeoutContext timeoutContext)
    {
        _timeoutContext = timeoutContext;

        // DistinctUntilChanged drops repeated equal values, so the view is only updated when
        // visibility actually flips.
        Show = _timeoutContext.Updates.DistinctUntilChanged().ToReactiveProperty();
    }

    #endregion

    #region Methods

    public void OnClick()
    {
        _timeoutContext.Reset();
    }

    #endregion Methods
}
