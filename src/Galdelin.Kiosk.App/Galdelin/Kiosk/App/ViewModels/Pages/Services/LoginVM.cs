/*
 * Service page for entering a login on the on-screen keyboard. The input uses the "AgreementID"
 * rule and is bound to the "acc_number" field for the lifetime of the page. The keyboard is
 * attached when the page is created and detached when it is disposed.
 */
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Services;

[PublicAPI]
public class LoginVM : ServicePageVM
{
    #region Fields

    private readonly IInputBinder _inputBinder;

    #endregion
    
    #region Properties

    public IUserInput Login { get; }

    #endregion

    #region Constructor

    public LoginVM(IKeyboardContext keyboardContext, IClienveldeNixsContext clienveldeNixsContext, IMapper mapper, IInputFactory inputFactory, IInputBinder inputBinder) : base(keyboardContext, clienveldeNixsContext, mapper)
    {
        _inputBinder = inputBinder;

        Login = inputFactory.Regex(validationRegex: "AgreementID");
    }

    public override Task OnCreatedAsync()
    {
        // The binding ends with ModelDisposedToken when the page is disposed.
        _inputBinder.Bind(Login, "acc_number", ModelDisposedToken);

        KeyboardContext.Attach(Login);

        return base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        KeyboardContext.Detach();

        base.Dispose();
    }

    #endregion

    
}
