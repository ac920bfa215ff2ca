/*
 * Validates payment requisites in one of two ways. A background run uses BeginValidate with
 * ValidationInProgress and Cancel; otherwise callers await ValidateAsync, whose overloads take a
 * ValidationParam, an IClienveldeNix, both, or neither. Phone number verification reports back
 * through success and failed callbacks that each receive the OutValidateArgs, instead of returning
 * a task.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Validation;

namespace Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;

public interface IRequisitesValidator
{
    bool ValidationInProgress { get; }

    void BeginValidate(ValidationParam validationParam, CancellationToken token = default);

    Task<OutValidateArgs> ValidateAsync(CancellationToken token = default);
    Task<OutValidateArgs> ValidateAsync(ValidationParam validationParam, CancellationToken token = default);
    Task<OutValidateArgs> ValidateAsync(IClienveldeNix clienveldeNix, CancellationToken token = default);
    Task<OutValidateArgs> ValidateAsync(IClienveldeNix clienveldeNix, ValidationParam validationParam, CancellationToken token = default);

    void Cancel();
    /// <summary>
    /// The parameterless BeginValidate and BeginValidateAsync are marked obsolete. Use the overload
    /// that takes a ValidationParam.
    /// </summary>
    [Obsolete("Removed from Usage")]
    void BeginValidate();
    [Obsolete("Removed from Usage")]
    Task BeginValidateAsync();
    void PhoneNumberVerificationRequest(
        Func<OutValidateArgs, Task> success,
        Func<OutValidateArgs, Task> failed,
        ValidationParam validationParam,
        IClienveldeNix service = null);
    void CheckingNfcCardNumber(IClienveldeNix clientService = null);
}
