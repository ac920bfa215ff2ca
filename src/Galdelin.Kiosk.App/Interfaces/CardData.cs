/*
 * Holds one bank card's details as plain settable properties that are never validated, in a class
 * and not an interface.
 */
using System;

namespace Interfaces
{
    public class CardData
    {
        public string Number { get; set; }
        public DateTime ValidTill { get; set; }        
        public decimal Balance { get; set; }
        public string Issuer { get; set; }
        public bool IsToken {  get; set; }
        public string TokenRequestor { get; set; }
    }
}
