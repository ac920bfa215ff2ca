/*
 * Popup model that adds nothing to the base popup model.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanNotLinked;

public class IbanNotLinkedModel : BasePopupModel;
