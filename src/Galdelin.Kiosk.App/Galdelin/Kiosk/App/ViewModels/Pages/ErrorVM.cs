/*
 * Error page that loads the default page as soon as it is constructed and is excluded from idle
 * timeouts.
 */
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;

namespace Galdelin.Kiosk.App.ViewModels.Pages;

[PublicAPI]
[Timeoutable(false)]
public class ErrorVM : ReactiveVM, ITimeoutable
{
    #region Fields

    private readonly IAppUIManager _appUIManager;

    #endregion

    #region Constructor

    public ErrorVM(IAppUIManager appUIManager)
    {
        // Called before the field is stored, so the default page is requested during construction
        // itself.
        appUIManager.LoadDefaultPage();
        _appUIManager = appUIManager;
    }

    #endregion
}
