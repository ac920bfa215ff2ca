/*
 * Keyboard settings: language, keyboard type, and a nullable UseDot flag where null is a third
 * state besides true and false. KeyboardLanguage lists the three layouts.
 */
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.Common.Interfaces.Inputs;


public interface IKeyboardParams
{
    KeyboardLanguage Language { get; set; }
    bool? UseDot { get; set; }
    KeyboardType KeyboardType { get; set; }
}

public enum KeyboardLanguage
{
    UA,
    RU,
    EN
}
