/*
 * Keeps a one-time auto-advance signal in the shared global variable list. Request stores the
 * variable with value "1", and Consume reports whether it is present and removes it, so only the
 * first Consume after a Request returns true.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;

/// <summary>
/// Одноразовый флаг автоперехода для страницы комбинированного перевода
/// (карта + IBAN), хранимый в списке глобальных переменных.
/// </summary>
public static class CombinedPageAutoNext
{
    public const string VariableName = "CombinedPageAutoNext";

    public static void Request(IList<Variable> globalVariables)
    {
        if (globalVariables == null)
        {
            return;
        }

        globalVariables.SetValue(VariableName, "1");
    }

    /// <summary>
    /// Забирает флаг: возвращает true и удаляет его, если он был установлен.
    /// </summary>
    public static bool Consume(IList<Variable> globalVariables)
    {
        // Only the variable's presence counts, not its stored value; a null list gives false.
        if (globalVariables == null || !globalVariables.HasVariable(VariableName))
        {
            return false;
        }

        globalVariables.RemoveVariable(VariableName);
        return true;
    }
}
