/*
 * Carries limit data for linked IBAN accounts to a popup. By default it returns the kiosk to its
 * default page and redirects home on timeout.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Garvifen.BusinessObjects.MoneyTransfer.Iban;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers.Popups.IbanInfo;

public class IbanInfoModel : BasePopupModel
{
    /// <summary>
    /// Отримує або встановлює дані про ліміти для пов’язаних IBAN-рахунків.
    /// </summary>
    public required LinkedIbanLimitsData IbanData { get; init; }
    
    public override bool ReturnToDefaultPage { get; init; } = true;

    public override bool RedirectToHomeOnTimeout { get; init; } = true;
}
