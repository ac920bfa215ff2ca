/*
 * Parameters handed to a page on navigation: its next, back, main-menu and after-load actions,
 * whether open dialogs close when it shows, and its UID overrides. Pages with more to carry
 * derive from it.
 */
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;

namespace Galdelin.Kiosk.Controls.Context.Data
{
    public class PageParams : IPageParams
    {
        public Func<Task> OnNextAction { get; set; }

        public Func<Task> OnBackAction { get; set; }

        public Func<Task> OnMainMenuAction { get; set; }

        public Func<Task> ActionAfterLoad { get; set; }

        public bool NeedCloseDialogWindow { get; set; } = true;

        public bool CloseDialogWindowAfterLoad { get; set; }

        public Dictionary<string, OverrideUid> OverrideUids { get; set; } = new();
    }
}
