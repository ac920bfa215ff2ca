/*
 * Presents one cash validator in the service menu as three reactive text values: a name built from
 * part number and port, the serial number, and a readable state. The values start empty and are
 * filled from a validator given to the constructor, or later through UpdateValues,
 * UpdateStateValue and the setters. Changes are followed by NotifyOwnerChanges so the owning model
 * can pass them on. GetTextState turns ValidatorState codes into the display text that
 * UpdateStateValue emits.
 */
using Galdelin.Kiosk.App.ViewModels.Base;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu.ReactiveModels;

public class ReactiveValidator : BaseReactiveModel
{
    /// <summary>
    /// Initializes all three properties to empty strings. The other constructor chains here, so the
    /// properties exist before UpdateValues writes to them.
    /// </summary>
    public ReactiveValidator(BaseReactiveModelParams modelParams) : base(modelParams)
    {
        Name = new ReactiveProperty<string>(string.Empty);
        Serial = new ReactiveProperty<string>(string.Empty);
        State = new ReactiveProperty<string>(string.Empty);
    }

    /// <summary>
    /// Stores the validator and immediately fills the name, serial and state from it.
    /// </summary>
    public ReactiveValidator(BaseReactiveModelParams modelParams, ICashValidator validator) : this(modelParams)
    {
        Validator = validator;
        UpdateValues(validator);
    }

    public ICashValidator? Validator { get; set; }

    public ReactiveProperty<string> Name { get; }
    public ReactiveProperty<string> Serial { get; }
    public ReactiveProperty<string> State { get; }

    public void SetName(string value, bool pushUpdates = true)
    {
        Name.OnNext(value);
        NotifyOwnerChanges(false);
    }

    public void SetSerial(string value, bool pushUpdates = true)
    {
        Serial.OnNext(value);
        NotifyOwnerChanges(false);
    }

    /// <summary>
    /// Unlike SetName and SetSerial, this passes the pushUpdates argument on to NotifyOwnerChanges.
    /// </summary>
    public void SetState(string value, bool pushUpdates = true)
    {
        State.OnNext(value);
        NotifyOwnerChanges(pushUpdates);
    }

    /// <summary>
    /// Falls back to the stored Validator when no argument is given. With neither, the values stay
    /// as they were and only the owner notification is sent.
    /// </summary>
    public void UpdateValues(ICashValidator? validator = null)
    {
        validator ??= Validator;
        if (validator != null)
        {
            // For example, a part number X on port COM3 gives the name "X (COM3)".
            Name.OnNext(validator.PartNumber + " (" + validator.PortName + ")");
            Serial.OnNext(validator.SerialNumber);
            UpdateStateValue();
        }
        NotifyOwnerChanges(true);
    }

    /// <summary>
    /// After emitting the mapped state, the early return skips the owner notification at the end.
    /// UpdateValues, which calls this method, sends its own notification afterwards.
    /// </summary>
    public void UpdateStateValue(ICashValidator? validator = null)
    {
        validator ??= Validator;
        if (Validator != null)
        {
            State.OnNext(GetTextState(validator!.CurrentState));
            return;
        }

        State.OnNext("Невідомо");
        NotifyOwnerChanges(true);
    }

    /// <summary>
    /// Shows a searching placeholder as the name and resets the state to the unknown text while
    /// validators are being looked for, then notifies the owner.
    /// </summary>
    public void SearchSate()
    {
        Name.OnNext("Пошук купюрників...");
        State.OnNext("Невідомо");
        NotifyOwnerChanges(true);
    }

    /// <summary>
    /// Метод формирует текстовую строку состояния валидатора
    /// </summary>
    /// <param name="state">Код состояния валидатора</param>
    /// <returns>Текст состояния</returns>
    public static string GetTextState(ValidatorState state)
    {
        // Any state not listed below keeps this default text, so an unlisted enum member shows as
        // unknown and does not throw.
        var strAnswer = "Невідомо";

        switch (state)
        {
            case ValidatorState.DEVICE_INIT:
                strAnswer = "Ініціалізація пристрою";
                break;

            case ValidatorState.WAIT_BILL:
                strAnswer = "Очікування купюри";
                break;
            case ValidatorState.BILL_RECEIVING:
                strAnswer = "Купюра прийнята та перевіряється";
                break;
            case ValidatorState.BILL_CHECKED:
                strAnswer = "Купюра номіналом пройшла перевірку";
                break;
            case ValidatorState.RETURN_BILL:
                strAnswer = "Купюра буде повернена";
                break;
            case ValidatorState.RETURNING:
                strAnswer = "Купюра повертається.";
                break;
            case ValidatorState.BILL_RETURNED:
                strAnswer = "Купюра повернена";
                break;
            case ValidatorState.HOLD10SEC:
                strAnswer = "Купюра затримана на 10 секунд";
                break;
            case ValidatorState.FLT_ACTIVE:
                strAnswer = "Спроба шахрайства";
                break;
            case ValidatorState.RUNNING:
                strAnswer = "Робочий (ОК)";
                break;
            case ValidatorState.STOP_ON:
                strAnswer = "Пауза в работі";
                break;
            case ValidatorState.FAILURE:
                strAnswer = "Помилка пристрою.";
                break;
            case ValidatorState.STACKER_FULL_OFF:
                strAnswer = "Стекер знятий";
                break;
            case ValidatorState.STACKER_FULL_ON:
                strAnswer = "Стекер заповнений";
                break;
            case ValidatorState.STACK_JAM:
                strAnswer = "Купюра зажована";
                break;
            case ValidatorState.STACK_REMOVED:
                strAnswer = "Стекер знятий";
                break;

        }

        return strAnswer;
    }
}
