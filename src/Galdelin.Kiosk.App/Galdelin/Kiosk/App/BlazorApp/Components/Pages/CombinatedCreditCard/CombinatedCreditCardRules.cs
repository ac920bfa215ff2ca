/*
 * Pure rules for the combined card-or-IBAN transfer page: when Next may be enabled, how the IBAN
 * is assembled, how phone digits fill a display pattern, and how an IBAN pattern gets its country
 * prefix. All methods are static and keep no state.
 */
using System.Text;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;

/// <summary>
/// Чистая логика страницы комбинированного (карта получателя + IBAN) перевода,
/// вынесенная из компонента:
/// - условия активации кнопки «Далее»;
/// - сборка IBAN из введённых цифр (с фиксированным кодом страны «UA»);
/// - подстановка телефона в шаблон отображения и нормализация шаблона IBAN.
/// </summary>
public static class CombinatedCreditCardRules
{
    /// <summary>Код страны IBAN.</summary>
    public const string IbanCountryCode = "UA";

    /// <summary>Требуемое количество цифр IBAN (без кода страны).</summary>
    public const int IbanDigitsCount = 27;

    /// <summary>
    /// Можно ли продолжать: дано согласие, и заполнен либо полный IBAN,
    /// либо карта получателя вместе с телефоном.
    /// </summary>
    public static bool CanProceed(
        bool isAgreed,
        bool isIbanMode,
        bool isCardComplete,
        bool isIbanComplete,
        bool hasPhoneTransfer,
        bool isPhoneComplete)
    {
        if (!isAgreed)
        {
            return false;
        }

        // Card mode looks only at the card. In IBAN mode the card flag is ignored, so
        // isIbanComplete false with hasPhoneTransfer and isPhoneComplete both true still returns
        // true.
        if (!isIbanMode)
        {
            return isCardComplete;
        }

        // IBAN-режим: либо введён полный IBAN,
        // либо есть перевод по телефону и он заполнен
        return isIbanComplete ||
               (hasPhoneTransfer && isPhoneComplete);
    }

    /// <summary>
    /// Строит полный IBAN: код страны + введённые цифры.
    /// </summary>
    public static string BuildIban(string digits)
    {
        // Digits are appended as given: null yields just "UA", and the count is not compared with
        // IbanDigitsCount.
        return IbanCountryCode + (digits ?? string.Empty);
    }

    /// <summary>
    /// Подставляет цифры в шаблон по токену шаблона (например "7\d\d" с токеном 'd').
    /// Пустой шаблон возвращает введённые цифры как есть.
    /// </summary>
    public static string BuildReceiverPhone(string displayPattern, char patternToken, string digits)
    {
        if (digits == null)
        {
            digits = string.Empty;
        }

        if (string.IsNullOrEmpty(displayPattern))
        {
            return digits;
        }

        var result = new StringBuilder();
        var position = 0;

        // Each token position takes the next input digit, literal digits in the pattern are
        // copied, and every other character is dropped. For pattern "+7 (ddd)" with token 'd' and
        // digits "12345", the result is "7123": surplus digits are lost, and missing ones leave
        // nothing.
        foreach (var symbol in displayPattern)
        {
            if (symbol == patternToken)
            {
                if (position < digits.Length)
                {
                    result.Append(digits[position]);
                    position++;
                }
            }
            else if (char.IsDigit(symbol))
            {
                result.Append(symbol);
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Гарантирует, что шаблон IBAN начинается с "UA": если префикса нет,
    /// добавляет "UA " перед шаблоном.
    /// </summary>
    public static string NormalizeIbanDisplayPattern(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // The check ignores case, so "ua 12" is kept as is. "  12 34" becomes "UA 12 34" once its
        // leading spaces are trimmed.
        if (!value.StartsWith(IbanCountryCode, StringComparison.OrdinalIgnoreCase))
        {
            return IbanCountryCode + " " + value.TrimStart();
        }

        return value;
    }
}
