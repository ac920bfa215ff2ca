/*
 * A button command from a callback and an optional condition; without a condition it can always
 * run.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.Controls.Commands;

public class ButtonCommand : IButtonCommand
{
    private readonly Func<bool> _canExecute;

    public ButtonCommand(EventCallback execute, Func<bool> canExecute = null)
    {
        Execute = execute;
        _canExecute = canExecute;
    }

    public EventCallback Execute { get; }

    public bool CanExecute => _canExecute?.Invoke() ?? true;
}
