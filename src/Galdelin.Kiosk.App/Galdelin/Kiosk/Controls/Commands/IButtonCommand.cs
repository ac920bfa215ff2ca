/*
 * What a button runs when pressed, and whether it may be pressed now.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.Controls.Commands;

public interface IButtonCommand
{
    EventCallback Execute { get; }

    bool CanExecute { get; }
}
