/*
 * Exposes the current route URL from the router context and forwards navigation requests to it.
 */
using Galdelin.Kiosk.Controls;
using DotNetify;

namespace Galdelin.Kiosk.App.ViewModels;

public class RouterVM : ReactiveVM
{
    #region Fields

    private readonly IRouterContext _routerContext;

    #endregion

    #region Properties

    public ReactiveProperty<string> Url { get; }

    #endregion Properties

    #region Constructor

    public RouterVM(IRouterContext routerContext)
    {
        _routerContext = routerContext;

        Url = _routerContext.Updates.ToReactiveProperty();

        // When the update stream has not yet given a URL, the context's current page is used so
        // the view never starts with an empty route.
        if (string.IsNullOrEmpty(Url))
        {
            Url.Value = _routerContext.CurrentPage;
        }
    }

    #endregion

    #region Methods

    public void Navigate(string url)
    {
        _routerContext.Navigate(url);
    }

    public void NavigateBack()
    {
        _routerContext.NavigateBack();
    }

    #endregion Methods
}
