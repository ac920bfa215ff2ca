/*
 * Per-page settings: settable async callbacks for the next, back, main-menu and after-load
 * actions, two dialog-closing flags, and string-keyed UID overrides for the page.
 */
using Galdelin.Kiosk.Data.BusinessObjects;

namespace Galdelin.Kiosk.Interfaces.UI.Interfaces;

/// <summary>
/// Интерфейс представления параметров страницы
/// </summary>
public interface IPageParams
{
    Func<Task> OnNextAction { get; set; }

    Func<Task> OnBackAction { get; set; }

    Func<Task> OnMainMenuAction { get; set; }

    Func<Task> ActionAfterLoad { get; set; }

    bool NeedCloseDialogWindow { get; set; }

    bool CloseDialogWindowAfterLoad { get; set; }

    /// <summary>
    /// Переопределенные UIDы в контексте страницы
    /// </summary>
    Dictionary<string, OverrideUid> OverrideUids { get; set; }
}
