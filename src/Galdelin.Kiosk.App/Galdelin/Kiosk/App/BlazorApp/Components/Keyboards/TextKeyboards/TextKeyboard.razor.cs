/*
 * Turns on-screen key presses into edits of the active input and keeps the shift, caps and
 * language state that decides what the keys show. OnInitialized reads settings from the inherited
 * InputMediator and LanguageContext, resolves the language and Culture, and builds
 * KeyboardKeysParams with OnClickKey as the press callback. OnParametersSet and SetKeys load the
 * key map whenever the language changes. OnClickKey sends each press to a handler, and after every
 * entered or deleted character the shift flag is worked out again. KeyboardKeysParams is the state
 * shared with the buttons through the cascading value in the markup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards
{
    /// <summary>
    /// Implementd common features of text kaypad
    /// </summary>
    public partial class TextKeyboard : BaseKeyboard
    {
        [Parameter]
        public virtual string Language { get; set; } = "uk-UA";

        /// <summary>
        /// Language whose key map is currently loaded; it starts null, so the first SetKeys call
        /// always loads a map.
        /// </summary>
        private string _prevLanguage;

        /// <summary>
        /// Last AutoShift value seen by OnParametersSet; it starts false, so a first render with
        /// AutoShift true switches shift on.
        /// </summary>
        private bool _prevAutoShift;

        /// <summary>
        /// Shared with every button as a cascading value; OnInitialized replaces it, so the flags
        /// always start cleared.
        /// </summary>
        protected KeyboardKeysParams KeyboardKeysParams { get; set; } = new KeyboardKeysParams();

        /// <summary>
        /// Indicates that last character is entored, but caps need to be activated with next character
        /// </summary>
        public bool IsCapsed { get; set; }

        /// <summary>
        /// If set, locked to this language. Ni language switch button
        /// </summary>
        [Parameter]
        public virtual string LockedLanguage { get; set; }

        /// <summary>
        /// Shift bey is pressed by default for new phrase 
        /// </summary>
        [Parameter]
        public bool AutoShift { get; set; }

        /// <summary>
        /// Using for indicate if can remove empty space.
        /// </summary>
        [Parameter]
        public bool TargetIsNewWord { get; set; }

        /// <summary>
        /// Keep Shift condition if Caps locked by default
        /// </summary>
        [Parameter]
        public bool IsCapslocked { get; set; }

        /// <summary>
        /// Keys map 
        /// </summary>
        public Dictionary<Key, KeyData> Keys { get; private set; }

        /// <summary>
        /// Available and registered cultures
        /// </summary>
        protected CultureInfo[] AllowedCultures => LanguageContext.RegisteredCultures;

        /// <summary>
        /// Kept in step with Language: OnInitialized compares their names, and ChangeLanguageToNext
        /// sets both.
        /// </summary>
        public CultureInfo Culture { get; private set; } = CultureInfo.GetCultureInfo("uk-UA");

        /// <summary>
        /// Read by the markup to style the OemSemicolon key differently for "uk-UA".
        /// </summary>
        public bool IsUaLang { get; private set; }

        /// <summary>
        /// Culture's native name cut to three characters and upper-cased; shown on the language
        /// button.
        /// </summary>
        public string LangDisplay { get; private set; }

        /// <summary>
        /// Set once a locked language applies; the markup then disables the language button.
        /// </summary>
        public bool DisabledChangeLanguage { get; private set; }

        protected override void OnInitialized()
        {
            // Mediator values override the component parameters, but only when the mediator
            // actually has a value.
            if (InputMediator != null)
            {
                if (InputMediator.AutoShift.HasValue)
                {
                    AutoShift = InputMediator.AutoShift.Value;
                }
                if (InputMediator.CapsLocked.HasValue)
                {
                    // A caps-lock value from the mediator sets both flags, so the shift button
                    // also starts highlighted.
                    IsCapsed = IsCapslocked = InputMediator.CapsLocked.Value;
                }
                if (!string.IsNullOrWhiteSpace(InputMediator.Language))
                {
                    Language = InputMediator.Language;
                }
                if (!string.IsNullOrWhiteSpace(InputMediator.LockedLanguage))
                {
                    LockedLanguage = InputMediator.LockedLanguage;
                }

                // Later caps-lock changes from the mediator update only IsCapslocked and
                // re-render; IsCapsed stays as it is.
                InputMediator.CapsLockedChanged = async (value) =>
                {
                    if (value.HasValue)
                    {
                        IsCapslocked = value.Value;
                        StateHasChanged();
                    }
                };
            }

            // The active UI culture wins over the mediator or parameter language when it is
            // registered.
            if (AllowedCultures.Contains(LanguageContext.Culture))
            {
                Language = LanguageContext.Culture.Name;
            }

            // Runs after the culture step, so a locked language overrides every other source.
            if (!DisabledChangeLanguage && !string.IsNullOrEmpty(LockedLanguage))
            {
                DisabledChangeLanguage = true;
                Language = LockedLanguage;
            }

            // GetCultureInfo throws for an unknown name, so Language must be a valid culture name
            // here.
            if (Language != Culture.Name)
            {
                Culture = CultureInfo.GetCultureInfo(Language);
            }
                
            KeyboardKeysParams = new KeyboardKeysParams
            {
                IsShifted = false,
                IsAlternate = false,
                OnPress = EventCallback.Factory.Create<KeyPressEventArgs>(this, OnClickKey)
            };
            base.OnInitialized();
        }

        protected override void OnParametersSet()
        {
            // Any change of AutoShift, in either direction, switches shift on.
            if (_prevAutoShift != AutoShift)
            {
                _prevAutoShift = AutoShift;
                KeyboardKeysParams.IsShifted = true;
            }
            SetKeys();
        }

        public void SetKeys()
        {
            // Keys, IsUaLang and LangDisplay are rebuilt only when Language changed, so repeated
            // parameter sets are cheap.
            if (_prevLanguage != Language)
            {
                _prevLanguage = Language;
                Keys = KeyMaps.GetMaps(Language.ForceDefaultIfIsNullOrEmpty(Culture.Name), "uk-UA");
                IsUaLang = Language == "uk-UA";
                LangDisplay = Culture.NativeName.Substring(0, 3).ToUpper();
            }
        }

        /// <summary>
        /// Handle all events
        /// </summary>
        /// <param name="args"></param>
        /// <returns>try to handle actions</returns>
        protected Task OnClickKey(KeyPressEventArgs args)
        {
            try
            {
                // A press without arguments is ignored.
                if (args == null)
                {
                    return Task.CompletedTask;
                }

                // The try only catches exceptions thrown synchronously; a fault inside the async
                // EnterValue or ClearLast is stored in the returned task and reaches the caller.
                switch (args.KeyAction)
                {
                    case KeyAction.EnterValue:
                        return EnterValue(args.Value);
                    case KeyAction.ClearLast:
                        return ClearLast(args);
                    case KeyAction.ClearAll:
                        return ClearAll(args);
                    case KeyAction.Shift:
                        return OnShiftClick(args);
                    case KeyAction.ChangeLanguage:
                        return OnChangeLanguageClick(args);
                    case KeyAction.ChangeAlternate:
                        return OnChangeAlternateClick(args);
                    default:
                        // An unknown action is logged, then falls through to a completed task.
                        Logger.LogInformation($"Невідома дія: {args.KeyAction}.");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return Task.CompletedTask;
        }

        public override async Task<bool> EnterValue(string value)
        {
            var result = await base.EnterValue(value);
            // Shift only changes when the base accepted the value. Caps lock, or caps set with the
            // shift key (IsCapsed), keeps shift on. With AutoShift on, a space turns shift on for
            // the next word. Otherwise a one-shot shift drops after one character: with AutoShift
            // on, "a" typed shifted turns shift off, and " " turns it on again.
            if (result)
            {
                if (IsCapslocked || IsCapsed)
                {
                    KeyboardKeysParams.IsShifted = true;
                }
                else if (AutoShift && value == " ")
                {
                    KeyboardKeysParams.IsShifted = true;
                }
                else if (KeyboardKeysParams.IsShifted)
                {
                    KeyboardKeysParams.IsShifted = false;
                }
            }

            return result;
        }

        public override async Task ClearLast(KeyPressEventArgs args)
        {
            await base.ClearLast(args);
            // A deletion can leave the text empty or ending in a space, so shift is worked out
            // again.
            await UpdateShifted();
        }

        protected override async Task RefreshKeyboard()
        {
            await base.RefreshKeyboard();
            // UpdateShifted returns true whenever it assigned IsShifted, even to the same value,
            // so a re-render follows each time.
            var isUpdated = await UpdateShifted();
            if (isUpdated)
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Each tap moves one step: off, then shifted, then IsCapsed, then both cleared. While caps
        /// lock holds, a tap only marks IsCapsed.
        /// </summary>
        protected Task OnShiftClick(KeyPressEventArgs args)
        {
            if (IsCapslocked)
            {
                IsCapsed = true;
                return Task.CompletedTask;
            }

            if (IsCapsed)
            {
                IsCapsed = false;
                KeyboardKeysParams.IsShifted = false;
                return Task.CompletedTask;
            }

            if (KeyboardKeysParams.IsShifted)
            {
                IsCapsed = true;
                return Task.CompletedTask;
            }

            KeyboardKeysParams.IsShifted = true;
            return Task.CompletedTask;
        }

        protected Task OnChangeLanguageClick(KeyPressEventArgs args)
        {
            ChangeLanguageToNext();
            return Task.CompletedTask;
        }

        protected Task OnChangeAlternateClick(KeyPressEventArgs args)
        {
            // The markup swaps the third and fourth rows for empty slots and fixed values such as
            // ".com" when this is set.
            KeyboardKeysParams.IsAlternate = !KeyboardKeysParams.IsAlternate;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Moves to the next registered culture, wrapping around: with three cultures, index 2 goes
        /// to 0. A culture missing from the list falls back to the first one.
        /// </summary>
        public void ChangeLanguageToNext()
        {
            var cultures = AllowedCultures;
            var index = Array.IndexOf(cultures, Culture);
            if (index != -1)
            {
                var nextIndex = (index + 1) % cultures.Length;
                Culture = cultures[nextIndex];
            }
            else
            {
                Culture = cultures.FirstOrDefault();
            }
            Language = Culture.Name;

            // Language has just changed, so SetKeys reloads the map and LangDisplay from the new
            // Culture.
            SetKeys();
        }

        /// <summary>
        /// Caps lock or IsCapsed forces shift. Without an input or AutoShift, the flag is left alone
        /// and false is returned. Otherwise shift is on when the content is empty or ends with a
        /// space: "Kyiv " gives true, "Kyi" gives false.
        /// </summary>
        private Task<bool> UpdateShifted()
        {
            if (IsCapslocked || IsCapsed)
            {
                KeyboardKeysParams.IsShifted = true;
                return Task.FromResult(true);
            }

            if (InputMediator.Input is null || !AutoShift)
            {
                return Task.FromResult(false);
            }

            var text = InputMediator.Input.Content;
            var needShifted = AutoShift ? String.IsNullOrEmpty(text) || text.EndsWith(" ") : String.IsNullOrEmpty(text);

            KeyboardKeysParams.IsShifted = needShifted;

            return Task.FromResult(true);
        }
    }
}
