/*
 * Shows a keyboard bound to one named property of an owner object, with optional callbacks and
 * logo.
 */
namespace Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Keyboards;

/// <summary>
/// Factory that wires site-specific keyboards for input components.
/// </summary>
public interface IKeyboardFactory
{
    /// <summary>
    /// The property name defaults to payer_inn.
    /// </summary>
    Task ShowPayerInnKeyboardAsync(
            object owner,
            string propertyName = "payer_inn",
            Func<Task>? nextCallback = null,
            Func<Task>? backCallback = null,
            Func<Task>? closeCallback = null,
            string? logoImage = null);
    }
