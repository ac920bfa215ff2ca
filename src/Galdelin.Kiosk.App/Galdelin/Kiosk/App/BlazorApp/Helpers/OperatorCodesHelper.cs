/*
 * Maps a phone-number prefix to a mobile operator name. The first read of AllOperatorCodes asks
 * MediatR for each operator's stored codes property and expands every code into forms with and
 * without a leading zero. It then caches one prefix list per operator, and a missing, empty or
 * failing property falls back to the built-in list in _codes. BaseOperatorCodes is a cached subset
 * for the three operators in _baseOperators, and GetOperatorByCode searches one of the two maps.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

/// <summary>
/// Mobile-operator detection by phone-number prefix.
///
/// The dictionaries map a set of phone prefixes to an operator name; the codes are
/// read from kiosk properties once and cached, falling back to built-in lists.
/// </summary>
public class OperatorCodesHelper
{
    /// <summary>Fallback list used only when a stored property is missing or empty.</summary>
    private readonly Dictionary<string, IEnumerable<string>> _codes = new()
    {
        {nameof(KioskPropertyKeys.Lifcell), new List<string> {"063", "073", "093", "63", "73", "93"}},
        {nameof(KioskPropertyKeys.Vodafone), new List<string> {"050", "066", "075", "095", "099", "50", "66", "75", "95", "99"}},
        {nameof(KioskPropertyKeys.Kyivstar), new List<string> {"067", "096", "097", "098", "67", "96", "97", "98"}},
        {nameof(KioskPropertyKeys.PeopleNet), new List<string> {"092", "92"}},
        {nameof(KioskPropertyKeys.Intertelecom), new List<string> {"031", "032", "033", "034", "035", "036", "037", "038", "041", "043", "044", "045", "046", "047", "048", "051", "052", "053", "054", "055", "056", "057", "061", "062", "064", "065", "069", "013", "044", "020", "011", "013", "015", "089", "094", "31", "32", "33", "34", "35", "36", "37", "38", "41", "43", "44", "45", "46", "47", "48", "51", "52", "53", "54", "55", "56", "57", "61", "62", "64", "65", "69", "13", "44", "2", "11", "13", "15", "89", "94"}},
        {nameof(KioskPropertyKeys.ThreeMob), new List<string> {"091", "91"}}
    };

    private readonly ILogger<OperatorCodesHelper> Logger;
    private readonly IMediator _mediator;
    /// <summary>
    /// Both caches are filled on first read and never rebuilt, so changed kiosk properties take
    /// effect only in a new instance.
    /// </summary>
    private Dictionary<IEnumerable<string>, string> _allOperatorCodes;
    private Dictionary<IEnumerable<string>, string> _baseOperatorCodes;

    public OperatorCodesHelper(ILogger<OperatorCodesHelper> logger, IMediator mediator)
    {
        Logger = logger;
        _mediator = mediator;
    }

    /// <summary>
    /// Keys are the prefix lists themselves and compare by reference, so the map is searched by
    /// scanning entries rather than by key lookup.
    /// </summary>
    public Dictionary<IEnumerable<string>, string> AllOperatorCodes
    {
        get
        {
            if (_allOperatorCodes != null)
                return _allOperatorCodes;

            _allOperatorCodes = new Dictionary<IEnumerable<string>, string>
            {
                {GetCodes(KioskPropertyKeys.LifcellCodes), nameof(KioskPropertyKeys.Lifcell)},
                {GetCodes(KioskPropertyKeys.VodafoneCodes), nameof(KioskPropertyKeys.Vodafone)},
                {GetCodes(KioskPropertyKeys.KyivstarCodes), nameof(KioskPropertyKeys.Kyivstar)},
                {GetCodes(KioskPropertyKeys.PeopleNetCodes), nameof(KioskPropertyKeys.PeopleNet)},
                {GetCodes(KioskPropertyKeys.IntertelecomCodes), nameof(KioskPropertyKeys.Intertelecom)},
                {GetCodes(KioskPropertyKeys.ThreeMobCodes), nameof(KioskPropertyKeys.ThreeMob)},
            };

            return _allOperatorCodes;
        }
    }

    public Dictionary<IEnumerable<string>, string> BaseOperatorCodes
    {
        get
        {
            if (_baseOperatorCodes != null)
                return _baseOperatorCodes;

            // Derived from AllOperatorCodes, so reading this first also fills the full cache.
            _baseOperatorCodes = AllOperatorCodes
                .Where(x => _baseOperators.Contains(x.Value))
                .ToDictionary(k => k.Key, v => v.Value);

            return _baseOperatorCodes;
        }
    }

    public string GetOperatorByCode(string code, bool useBaseOperators = false)
    {
        // The code is compared as an exact string: "063" and "63" both match the Lifcell list
        // because MakeCode stored both forms, while "0631" matches nothing. With no match the
        // default entry yields null.
        var @operator = (useBaseOperators
            ? BaseOperatorCodes
            : AllOperatorCodes).FirstOrDefault(x => x.Key.Contains(code)).Value;

        // This enum name gets a different display spelling; every other operator is returned as
        // its enum name.
        if (@operator == nameof(KioskPropertyKeys.Lifcell))
            return "Lifecell";

        return @operator;
    }

    /// <summary>Returns the computed values or the default ones when the result is null or empty.</summary>
    private IEnumerable<T> SafeGet<T>(Func<IEnumerable<T>> getValue, IEnumerable<T> defValue) where T : class
    {
        try
        {
            // Exceptions from the request, including those wrapped by the blocking Result, are
            // logged and replaced by the default.
            var value = getValue?.Invoke();
            // An empty result counts as missing, so a stored property with no codes cannot switch
            // an operator off.
            if (value != null && value.Any())
                return value;
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        return defValue;
    }

    /// <summary>
    /// Operator codes stored in the kiosk property <paramref name="opertor"/>,
    /// each expanded into its used forms (with and without the leading zero).
    /// Returns null when the property is not a codes property; an empty result is treated by
    /// SafeGet as a missing value and falls back to the built-in list.
    /// </summary>
    private IEnumerable<string> GetCodes(KioskPropertyKeys opertor)
    {
        var key = opertor.ToString();
        // A key such as LifcellCodes becomes "Lifcell" below.
        if (!key.EndsWith("Codes"))
            return null;

        key = key[..^"Codes".Length];

        // The request is awaited synchronously through Result. The ?. turns a null list into a
        // null result so SafeGet uses the fallback.
        return SafeGet(() => _mediator.Send(new GetKioskProperty(opertor))
                .Result.GetNullableList()
                ?.SelectMany(MakeCode)
                .ToList(),
            _codes[key]);
    }

    /// <summary>
    /// Expands a prefix into the forms it is used in. Codes with a leading zero ("063")
    /// also expand to the form without it ("63"); two-digit codes ("63") also expand to
    /// the zero-prefixed form ("063"); other codes are matched verbatim.
    /// Pass 063 to get a list containing: 063, 63
    /// </summary>
    private IEnumerable<string> MakeCode(string code)
    {
        // Null or empty entries add nothing to the list.
        if (string.IsNullOrEmpty(code))
            return Enumerable.Empty<string>();

        if (code.StartsWith("0") == false)
        {
            if (code.StartsWith("0") || code.Length != 2)
                return new string[] { code };

            return new string[] { "0" + code, code };
        }

        return new string[] { code, code.Substring(1) };
    }

    /// <summary>
    /// Operators kept in BaseOperatorCodes; these are compared with the map values, which are the
    /// same nameof strings.
    /// </summary>
    static string[] _baseOperators = new string[] { nameof(KioskPropertyKeys.Lifcell), nameof(KioskPropertyKeys.Vodafone), nameof(KioskPropertyKeys.Kyivstar) };
}
