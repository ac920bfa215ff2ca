/*
 * Pairs a card issuer's name with the function that finds the application file locator in that
 * issuer's GET PROCESSING OPTIONS answer.
 */
namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

public class AflTagSelector<T>(string issuer, Func<T, byte[]> aflTagValueSelector)
{
    public string Issuer { get; } = issuer;

    public Func<T, byte[]> AflTagValueSelector { get; } = aflTagValueSelector;
}
