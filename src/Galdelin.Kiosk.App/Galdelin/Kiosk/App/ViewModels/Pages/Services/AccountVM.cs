/*
 * Service page for entering an account number on the on-screen keyboard. The input uses the
 * "AgreementID" validation rule and is bound to the "acc_number" field for the lifetime of the
 * page. The keyboard is attached on creation and detached on disposal.
 */
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using DotNetify;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Services;

[PublicAPI]
public class AccountVM : ServicePageVM
{
    #region Fields

    private readonly IInputBinder _inputBinder;

    #endregion

    #region Properties

    public IUserInput Account { get; }
    
    #endregion

    #region Constructor

    public AccountVM(IKeyboardContext keyboardContext, IClienveldeNixsContext clienveldeNixsContext, IMapper mapper, IInputFactory inputFactory, IInputBinder inputBinder) : base(keyboardContext, clienveldeNixsContext, mapper)
    {
        _inputBinder = inputBinder;

        Account = inputFactory.Regex(validationRegex: "AgreementID");
    }

    public override Task OnCreatedAsync()
    {
        // The binding uses ModelDisposedToken, so it ends when the page is disposed.
        _inputBinder.Bind(Account, "acc_number", ModelDisposedToken);

        KeyboardContext.Attach(Account);

        return base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        // Detaches before base disposal so keystrokes stop reaching this input once the page is
        // gone.
        KeyboardContext.Detach();

        base.Dispose();
    }

    #endregion
}
