/*
 * An on-screen text input that inherits its keyboard settings from IKeyboardParams. Add returns a
 * bool result, and all editing steps are asynchronous.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Inputs;

public interface IInput : IKeyboardParams
{
    Task<bool> Add(string value);
    Task RemoveLast();
    Task ClearAll();
    string Content { get; set; }
    bool IsError { get; }
    bool IsComplete { get; }
    string Value { get; set; }
}
