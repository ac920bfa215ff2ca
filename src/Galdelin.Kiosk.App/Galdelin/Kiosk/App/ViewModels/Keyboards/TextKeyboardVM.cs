/*
 * Forwards text on-screen keyboard presses (add a character, backspace, clear) to the shared
 * keyboard context, which applies them to whichever input is currently attached to it.
 */
using Galdelin.Kiosk.Controls;

namespace Galdelin.Kiosk.App.ViewModels.Keyboards
{
    public class TextKeyboardVM : BaseVM
    {
        private readonly IKeyboardContext _keyboardContext;

        public TextKeyboardVM(IKeyboardContext keyboardContext)
        {
            _keyboardContext = keyboardContext;
        }

        // methods

        public void OnAdd(string c)
        {
            _keyboardContext.OnAdd(c);
        }

        public void OnBackspace()
        {
            _keyboardContext.OnBackspace();
        }

        public void OnClear()
        {
            _keyboardContext.OnClear();
        }
    }
}
