/*
 * Holds one card number string as RealCardNumber.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card;

public class CardData
{
    public string RealCardNumber { get; set; }
}
