/*
 * Model for the disabled-service popup, adding nothing to BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ServiceDisabled;

public class ServiceDisabledModel : BasePopupModel;
