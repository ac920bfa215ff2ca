/*
 * Holds the callback that the identification popup awaits, on Yes or on timeout, to register the
 * change service before the validation window shows.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.NeedClientConfirmationForChange;

public class NeedClientConfirmationForChangeModel : BasePopupModel
{
    public Func<Task> AddChangeServiceAction { get; set; }
}
