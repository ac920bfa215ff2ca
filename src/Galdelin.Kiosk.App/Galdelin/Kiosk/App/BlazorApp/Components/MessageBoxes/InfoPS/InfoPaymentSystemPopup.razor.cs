/*
 * Declares InfoPSModel, a popup model that adds nothing to BasePopupModel.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.InfoPS;

using GlobalComponents.Translator;
using Base;

public class InfoPSModel : BasePopupModel;
