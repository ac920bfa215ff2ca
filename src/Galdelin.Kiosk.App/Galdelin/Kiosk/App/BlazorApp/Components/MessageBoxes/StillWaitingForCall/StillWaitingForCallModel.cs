/*
 * Model for the still-waiting countdown popup, adding nothing to BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.StillWaitingForCall;

public class StillWaitingForCallModel : BasePopupModel;
