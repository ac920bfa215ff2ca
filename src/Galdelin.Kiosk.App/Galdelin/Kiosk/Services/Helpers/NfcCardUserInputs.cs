/*
 * Builds the ordered key/value inputs sent with an NFC card payment. nfc_used always comes first
 * and the real card number is always included; the other fields are added only when the card data
 * or the flags call for them.
 */
using Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Galdelin.Kiosk.Services.Helpers;

/// <summary>  Відповідає за формування масиву user_input_name/user_input_value для оплати NFC-карткою.</summary>
[ExcludeFromCodeCoverage]
public static class NfcCardUserInputs
{
    public static IList<KeyValuePair<string, object>> Build(
        CardData card,
        string realCardNumber,
        bool sendValidTill,
        bool sendTokenRequestor)
    {
        var inputs = new List<KeyValuePair<string, object>>
        {
            new("nfc_used", "1"),
        };

        if (card.IsToken)
            inputs.Add(new("is_token_card", "1"));

        // card_reader_token_value — токен-номер картки, якщо він відрізняється від реального.
        // card_reader_value — реальний номер картки.
        if (!string.IsNullOrEmpty(card.Number) && card.Number != realCardNumber)
            inputs.Add(new("card_reader_token_value", card.Number));
        // This is added even when empty, unlike the token value above, which is skipped when empty
        // or equal to this number.
        inputs.Add(new("card_reader_value", realCardNumber));

        if (sendValidTill)
            inputs.Add(new("card_reader_valid_till_value", card.ValidTill.Date));

        // Requestor values starting with "Unknown" are left out even when sending is enabled.
        if (sendTokenRequestor && !string.IsNullOrEmpty(card.TokenRequestor) &&
            !card.TokenRequestor.StartsWith("Unknown"))
            inputs.Add(new("token_requestor", card.TokenRequestor));

        return inputs;
    }
}
