/*
 * Base for pop-up keyboard pages. It takes the input carried by the current pop-up, or builds a
 * number input from the pop-up's description when the pop-up carries none. It can bind that input
 * both ways to a named variable. It attaches the input to the keyboard context for as long as the
 * page lives, so key presses from the shared keyboards edit it.
 */
using AutoMapper;
using Galdelin.Kiosk.App.ViewModels.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Context.KeyboardPopUps;
using Galdelin.Kiosk.Controls.Inputs;

namespace Galdelin.Kiosk.App.ViewModels.Keyboards.PopUpKeyboards
{
    public class BasePopUpKeyboardVM : ServicePageVM
    {
        protected readonly IInputBinder InputBinder;
        protected readonly IPopUpKeyboardsContext PopUpKeyboardsContext;
        protected readonly IInputFactory InputFactory;

        public BasePopUpKeyboardVM(
            IKeyboardContext keyboardContext,
            IClienveldeNixsContext clienveldeNixsContext,
            IMapper mapper,
            IPopUpKeyboardsContext popUpKeyboardsContext,
            IInputBinder inputBinder,
            IInputFactory inputFactory)
            : base(keyboardContext, clienveldeNixsContext, mapper)
        {
            PopUpKeyboardsContext = popUpKeyboardsContext;
            InputBinder = inputBinder;
            InputFactory = inputFactory;
            // The input carried by the pop-up wins. The factory is used only when that input is
            // null.
            Input = PopUpKeyboardsContext?.KeyboardPopUp?.Input ??  
                    inputFactory.NumberInput(PopUpKeyboardsContext.KeyboardPopUp);
        }

        public IUserInput Input { get; protected set; }

        public override Task OnCreatedAsync()
        {
            // Binding happens only when the pop-up names a variable. It is two-way with conversion
            // and ends when the model is disposed.
            var bindName = PopUpKeyboardsContext.KeyboardPopUp?.BindVariableName;
            if (!string.IsNullOrEmpty(bindName))
            {
                InputBinder.Bind(Input, bindName,
                    ModelDisposedToken,
                    BindingMode.TwoWay | BindingMode.Convert);
            }

            // Attached after the binding is set up, so the keyboard edits the same input that is
            // bound.
            KeyboardContext.Attach(Input);
            return base.OnCreatedAsync();
        }

        public override void Dispose()
        {
            // Detaching on dispose leaves the keyboard context attached to no input once the
            // pop-up closes.
            KeyboardContext.Detach();
            base.Dispose();
        }
    }
} 
