/*
 * Card token data; the parameterless constructor leaves CardNumber null, and neither constructor
 * sets PayId, which starts at zero.
 */
namespace Galdelin.Kiosk.Interfaces.KioskServices.Data
{
    public class CardTokenData
    {
        public CardTokenData() { }

        public CardTokenData(string cardNumber)
        {
            CardNumber = cardNumber;
        }

        public long PayId { get; set; }
        public string CardNumber { get; set; }
    }
}
