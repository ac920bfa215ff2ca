using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PassportEnterRequired.NeedToSharePassport;

/// <summary>
/// Модель попапу, що запитує користувача про надання документа для послуги.
/// Порожня — попап не потребує даних.
/// </summary>
public class NeedToSharePassportModel : BasePopupModel;
