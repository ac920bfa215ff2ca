/*
 * Has no behaviour of its own. It hands every dependency to BasePopUpKeyboardVM, so the text
 * pop-up gets the input selection, the optional two-way variable binding and the keyboard attach
 * and detach defined there.
 */
using Galdelin.Kiosk.Controls;
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Context.KeyboardPopUps;
using Galdelin.Kiosk.Controls.Inputs;


namespace Galdelin.Kiosk.App.ViewModels.Keyboards.PopUpKeyboards
{
    public class TextPopUpKeyboardVM : BasePopUpKeyboardVM
    {
        public TextPopUpKeyboardVM(
            IKeyboardContext keyboardContext,
            IClienveldeNixsContext clienveldeNixsContext,
            IMapper mapper,
            IPopUpKeyboardsContext popUpKeyboardsContext,
            IInputBinder inputBinder,
            IInputFactory inputFactory)
            : base(keyboardContext, clienveldeNixsContext, mapper, popUpKeyboardsContext, inputBinder, inputFactory)
        {
        }
    }
}
