/*
 * Backs the popup markup: the text shows the current payment's "fin_tel_number" value, or an empty
 * string if it has none, and the two buttons call MainMenu and GetSmsAsync. MainMenu signals the
 * caller through the model's OnOk callback and then loads the default page. GetSmsAsync only
 * starts validation with the "generate_otp_code_ft" parameter. A timeout is logged, then handled
 * by the base popup.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using global::Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Validation;
using static Galdelin.Kiosk.CommonExtentions.ClienveldeNixExtentions;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OtpRecallLimit;

/// <summary>
/// Стандартное окони предупреждения о превышение количества звонков по OTP коду
/// </summary>
public partial class OtpRecallLimitPopup : PopupBase<OtpRecallLimitModel>
{
    /// <summary>
    /// Контекст клиентских платежей
    /// </summary>
    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    /// <summary>
    /// Валидация реквизитов
    /// </summary>
    [Inject]
    public IRequisitesValidator RequisitesValidator { get; set; }

    /// <summary>
    /// Текущий клиентский платеж
    /// </summary>
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    /// <summary>
    /// Перейти на главное меню
    /// </summary>
    private void MainMenu()
    {
        Logger.LogInformation("Клієнт обрав вийти на головне меню.");

        // The callback is not awaited, so the default page starts loading without waiting for the
        // callback to finish.
        Model.OnOk.InvokeAsync();

        UIManager.LoadDefaultPage();
    }

    /// <summary>
    /// Попросить прислать смс по OTP коду
    /// </summary>
    private async Task GetSmsAsync()
    {
        Logger.LogInformation("Клієнт обрав відправити смс.");

        // Nothing here closes the popup or navigates away.
        RequisitesValidator.BeginValidate(new ValidationParam("generate_otp_code_ft"));
    }

    /// <summary>
    /// Перейти на главное меню при окончании таймера отсчёта времени пользователем.
    /// </summary>
    public override async Task OnTimeout()
    {
        Logger.LogInformation("Вихід на головне меню по таймауту.");

        // Logging comes first so the entry is written before the base timeout handling runs.
        await base.OnTimeout();
    }
}
