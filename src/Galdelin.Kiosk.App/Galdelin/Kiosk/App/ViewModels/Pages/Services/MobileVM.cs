/*
 * Service page for entering a phone number through a masked input built from the "Phone" mask. The
 * input is bound to the "tel_number" field until the page is disposed. The on-screen keyboard is
 * attached on creation and detached on disposal.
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
public class MobileVM : ServicePageVM
{
    #region Fields

    private readonly IInputBinder _inputBinder;

    #endregion

    #region Properties

    public IUserInput Phone { get; }

    #endregion

    #region Constructor

    public MobileVM(IKeyboardContext keyboardContext, IClienveldeNixsContext clienveldeNixsContext, IMapper mapper, IInputFactory inputFactory, IInputBinder inputBinder) : base(keyboardContext, clienveldeNixsContext, mapper)
    {
        _inputBinder = inputBinder;

        Phone = inputFactory.Masked("Phone");
    }

    public override Task OnCreatedAsync()
    {
        // Bound under "tel_number" rather than "acc_number" like the other service pages; the
        // binding is released through ModelDisposedToken.
        _inputBinder.Bind(Phone, "tel_number", ModelDisposedToken);

        KeyboardContext.Attach(Phone);

        return base.OnCreatedAsync();
    }

    public override void Dispose()
    {
        KeyboardContext.Detach();

        base.Dispose();
    }

    #endregion
}
