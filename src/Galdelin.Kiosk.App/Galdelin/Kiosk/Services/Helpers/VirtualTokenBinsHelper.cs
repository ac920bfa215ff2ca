/*
 * Extracts and matches card BIN prefixes and limits reporting so each BIN passes at most once per
 * interval, one day by default. The static helpers hold no state, while TryRegisterReport keeps a
 * per-instance map under a lock, so throttling applies only within one instance.
 */
using System.Diagnostics.CodeAnalysis;

namespace Galdelin.Kiosk.Services.Helpers;

/// <summary>Проста перевірка/обмеження часу BIN-кодів токен-карток (перші 8 цифр).<br />
/// Бін-код можна переревірити повторно — раз на <see cref="_reportInterval"/>.</summary>
[ExcludeFromCodeCoverage]
public class VirtualTokenBinsHelper
{
    public const int BinLength = 8;

    private readonly TimeSpan _reportInterval;
    public VirtualTokenBinsHelper() : this(TimeSpan.FromDays(1))
    {
    }
    /// <summary>
    /// Maps each BIN to the time it was last allowed through; entries are only added or
    /// overwritten.
    /// </summary>
    private readonly Dictionary<string, DateTime> _lastReported = [];
    private readonly object _sync = new();
    public VirtualTokenBinsHelper(TimeSpan reportInterval)
    {
        _reportInterval = reportInterval;
    }

    /// <summary>True, якщо номер картки починається з одного з відомих BIN-кодів.</summary>
    public static bool IsKnownBin(string tokenNumber, IEnumerable<string> bins)
    {
        if (string.IsNullOrEmpty(tokenNumber) || bins is null)
            return false;
        // This is a plain prefix check, and null or empty entries in bins are skipped.
        return bins.Any(x => !string.IsNullOrEmpty(x) && tokenNumber.StartsWith(x));
    }
    /// <summary>Перші <see cref="BinLength"/> цифр номера картки. Нецифрові символи відкидаються.<br />
    /// Якщо цифр менше 6, повертає null (некоректний BIN).</summary>
    public static string? GetBin(string? tokenNumber)
    {
        if (string.IsNullOrEmpty(tokenNumber))
            return null;

        string digits = new([.. tokenNumber.Where(char.IsDigit)]);

        // For example, "4111 1111 1111 1111" gives "41111111", "1234567" gives all seven digits,
        // and "12-345" gives null.
        return digits.Length < 6 ? null : digits.Length >= BinLength ? digits[..BinLength] : digits;
    }
    /// <summary>Атомарно реєструє bin-код у знімку останніх репортів і повертає true, якщо його треба відправити
    /// (ще не надсилався, або минувся <c>_reportInterval</c>). Дозволяє вести лок до виклику асинхронного
    /// репорту без ризику подвійної відправки одного й того самого bin-коду.</summary>
    public bool TryRegisterReport(string bin, DateTime now)
    {
        if (string.IsNullOrEmpty(bin))
            return false;

        lock (_sync)
        {
            // With a one-day interval and a report at 10:00, a call at 20:00 the same day returns
            // false. A call at 10:00 the next day passes, because an exact interval is not less
            // than it, and resets the time. The check and the write share one lock, so two threads
            // cannot both get true.
            if (_lastReported.TryGetValue(bin, out var lastReported) && now - lastReported < _reportInterval)
                return false;
            _lastReported[bin] = now;
            return true;
        }
    }

}
