/*
 * Parses the semicolon-separated key=value properties of a payment or service template into a
 * dictionary.
 */
namespace Utilities.ExtensionHelpers;

using Garvifen.BusinessObjects.MyBnk.Data;
using Garvifen.BusinessObjects.Payments;

using System;
using System.Collections.Generic;

public static class PaymentExtensions
{
    public static Dictionary<string, string> GetParameterDictionary(this Payment payment)
    {
        return GetParameterDictionary(payment.Properties);
    }
    public static Dictionary<string, string> GetParameterDictionary(this BnkServiceTemplate template)
    {
        return GetParameterDictionary(template.Properties);
    }

    public static Dictionary<string, string> GetParameterDictionary(string? props)
    {
        var keyValues = new Dictionary<string, string>();

        // Empty pieces are dropped, so "a=1;;b" yields a mapped to "1" and b mapped to an empty
        // string.
        var parameters = (props ?? string.Empty).Split([';'], StringSplitOptions.RemoveEmptyEntries);

        foreach (var parameter in parameters)
        {
            var keyValue = parameter.Split(['='], StringSplitOptions.RemoveEmptyEntries);

            // A piece with more than one '=', such as "a=b=c", is skipped. "=x" leaves one part,
            // which becomes key "x" with an empty value. A repeated key makes Add throw
            // ArgumentException.
            switch (keyValue.Length)
            {
                case 1:
                    keyValues.Add(keyValue[0], string.Empty);
                    break;
                case 2:
                    keyValues.Add(keyValue[0], keyValue[1]);
                    break;
                default:
                    continue;
            }
        }

        return keyValues;
    }
}
