/*
 * Immutable pair of the text a key reports and its KeyAction, both set once in the constructor.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base
{
    public class KeyPressEventArgs
    {
        public string Value { get; }
        
        public KeyAction KeyAction { get; }

        public KeyPressEventArgs(string value, KeyAction keyAction)
        {
            Value = value;
            KeyAction = keyAction;
        }
    }
}
