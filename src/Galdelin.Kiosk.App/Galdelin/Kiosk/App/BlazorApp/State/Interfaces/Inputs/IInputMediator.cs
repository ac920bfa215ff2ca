using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;

namespace Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;

/// <summary>
/// Provides mediation logic for handling input and keyboard events
/// between form inputs and virtual keyboard components.
/// </summary>
public interface IInputMediator : IDisposable
    {
        /// <summary>
        /// Gets or sets whether dot key should be visible
        /// </summary>
        bool? UseDot { get; set; }

        /// <summary>
        /// Event handler that manages changes in property UseDot
        /// </summary>
        Func<bool?, Task> UseDotChanged { get; set; }

        /// <summary>
        /// Function executed when a key is pressed
        /// </summary>
        Func<string, Task<bool>> KeyHandler { get; set; }

        /// <summary>
        /// Function executed when the last character is cleared
        /// </summary>
        Func<Task> ClearLastHandler { get; set; }

        /// <summary>
        /// Function executed when all characters are cleared
        /// </summary>
        Func<Task> ClearAllHandler { get; set; }

        /// <summary>
        /// Gets or sets whether input should start with a capital letter
        /// </summary>
        bool? AutoShift { get; set; }

        /// <summary>
        /// Event handler that manages changes in property AutoShift
        /// </summary>
        Func<bool?, Task> AutoShiftChanged { get; set; }

        /// <summary>
        /// Gets or sets whether the caps lock is enabled
        /// </summary>
        bool? CapsLocked { get; set; }

        /// <summary>
        /// Gets or sets the current language of the keyboard
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// Event handler that manages changes in property CapsLocked
        /// </summary>
        Func<bool?, Task> CapsLockedChanged { get; set; }

        /// <summary>
        /// Reference to input with filtering logic
        /// </summary>
        BaseInput Input { get; set; }

        /// <summary>
        /// Function executed when refresh button pressed
        /// </summary>
        Func<Task> RefreshKeyboardHandler { get; set; }

        /// <summary>
        /// Reference to virtual keyboard
        /// </summary>
        BaseKeyboard Keyboard { get; set; }

        /// <summary>
        /// Gets the locked language identifier, if any.
        /// Null or empty value means that the language is not locked.
        /// </summary>
        string LockedLanguage { get; set; }

        /// <summary>
        /// Sends a character key to the keyboard handler
        /// </summary>
        /// <param name="key">The key value to be sent</param>
        /// <returns>True if key presses is not filtered</returns>
        Task<bool> SendKey(string key);

        /// <summary>
        /// Sends a clear last key to the keyboard handler
        /// </summary>
        Task SendClearLast();

        /// <summary>
        /// Sends a clear all key to the keyboard handler
        /// </summary>
        Task SendClearAll();

        /// <summary>
        /// Sends a request to refresh the keyboard display
        /// </summary>
        Task SendRefreshKeyboard();
    }
