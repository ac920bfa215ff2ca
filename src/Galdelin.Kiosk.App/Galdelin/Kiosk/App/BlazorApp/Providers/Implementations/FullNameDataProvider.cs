/*
 * Supplies the name-entry settings: whether space toggles between fields, whether a single
 * combined field is used, and process and complete masks for last, first and middle name. It also
 * supplies combined single-field masks built from those masks by FullNameInputRules. Each value is
 * read from kiosk properties on first access and cached in a static field, so all instances share
 * the first reading for the life of the process.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations
{
    public class FullNameDataProvider : Interfaces.IFullNameDataProvider
    {
        private readonly IMediator _mediator;
        private readonly IKioskPropertyProvider _kioskPropertyProvider;

        /// <summary>
        /// Static caches where null means not yet read; once set they are never refreshed, even
        /// through a new instance.
        /// </summary>
        private static bool? _toggleFullNameInputOnSpace;
        private static bool? _useSingleFieldFullNameInput;
        private static string? _firstNamePrcaessMask;
        private static string? _firstNameCompleteMask;
        private static string? _lastNamePrcaessMask;
        private static string? _lastNameCompleteMask;
        private static string? _middleNameProcessMask;
        private static string? _middleNameCompleteMask;

        public FullNameDataProvider(
            IMediator mediator,
            IKioskPropertyProvider kioskPropertyProvider
            )
        {
            _mediator = mediator;
            _kioskPropertyProvider = kioskPropertyProvider;

        }

        public bool ToggleFullNameInputOnSpace
        {
            get => _toggleFullNameInputOnSpace ??= _kioskPropertyProvider.GetInt(KioskPropertyKeys.TOGGLE_FULLNAME_INPUT_ON_SPACE) == 1;
        }

        public bool UseSingleFieldFullNameInput
        {
            // True unless the property reads as 1, so a value of 0 selects the single field.
            get => _useSingleFieldFullNameInput ??= _kioskPropertyProvider.GetInt(KioskPropertyKeys.USE_PLAIN_FULLNAME_INPUT) != 1;
        }

        /// <summary>
        /// Recomputed on every access from the cached per-part masks; each part passes through
        /// ForceNullIfEmpty before reaching the builder.
        /// </summary>
        public string? SingleFieldProcessMask => FullNameInputRules.BuildProcessMask(
            LastNameProcessMask,
            LastNameCompleteMask,
            FirstNameProcessMask,
            FirstNameCompleteMask,
            MiddleNameProcessMask);

        public string? SingleFieldCompleteMask => FullNameInputRules.BuildCompleteMask(
            LastNameCompleteMask,
            FirstNameCompleteMask,
            MiddleNameCompleteMask);

        /// <summary>
        /// An empty result is cached as well, since ??= only refills on null, so a blank setting is
        /// not reread; ForceNullIfEmpty is applied to the cached value on each access.
        /// </summary>
        public string? FirstNameProcessMask => (_firstNamePrcaessMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.FIRSTNAME_PRCAESS_MASK, defaultValue: "")).ForceNullIfEmpty();

        public string? FirstNameCompleteMask => (_firstNameCompleteMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.FIRSTNAME_COMPLETE_MASK, defaultValue: "")).ForceNullIfEmpty();

        public string? LastNameProcessMask => (_lastNamePrcaessMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.LASTNAME_PRCAESS_MASK, defaultValue: "")).ForceNullIfEmpty();

        public string? LastNameCompleteMask => (_lastNameCompleteMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.LASTNAME_COMPLETE_MASK, defaultValue: "")).ForceNullIfEmpty();

        public string? MiddleNameProcessMask => (_middleNameProcessMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.MIDDLENAME_PRCAESS_MASK, defaultValue: "")).ForceNullIfEmpty();

        public string? MiddleNameCompleteMask => (_middleNameCompleteMask ??= _kioskPropertyProvider.GetString(KioskPropertyKeys.MIDDLENAME_COMPLETE_MASK, defaultValue: "")).ForceNullIfEmpty();
    }
}
