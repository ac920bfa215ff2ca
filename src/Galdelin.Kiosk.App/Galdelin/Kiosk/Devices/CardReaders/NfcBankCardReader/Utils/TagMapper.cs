/*
 * Builds a dictionary from the tag-length-value objects read from a card, keyed by each object's
 * hex tag. Most values are kept as hex text. The cardholder name tag is decoded as Latin-1 text
 * through Util.BytesToString. The two date tags are decoded from packed decimal into
 * year-month-day text through Util.BytesToDate.
 */
using Interfaces;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Utils;

public static class TagMapper
{
    /// <summary>
    /// Walks the collection once and returns a new dictionary, so an empty collection gives an
    /// empty dictionary. Entries are written through the indexer, so a tag that appears twice keeps
    /// the value of its last occurrence instead of throwing.
    /// </summary>
    public static Dictionary<string, CardData> MapDataObjects(this ICollection<Tlv> objects)
    {
        Dictionary<string, CardData> result = [];
        
        foreach (var tlv in objects)
        {
            var value = tlv.Value;
            var hexTag = tlv.HexTag;

            // Interpret value as int
            var tag = 0;
            foreach (var b in value)
            {
                int i = b;
                if (i < 0)
                {
                    i += 256;
                } 
                
                tag = tag * 256 + i;
            }

            byte[] rawValue = tlv.Value;
            var description = hexTag switch
            {
                "56" => "Track 1 Data",
                "57" => "Track 2 Equivalent Data",
                "5A" => "Application Primary Account Number (PAN)",
                "5F20" => "Cardholder Name",
                "5F24" => "Application Expiration Date",
                "5F25" => "Application Effective Date",
                "5F28" => "Issuer Country Code",
                "5F30" => "Service Code",
                "5F34" => "Application Primary Account Number (PAN) Sequence Number",
                "8C" => "Card Risk Management Data Object List 1 (CDOL1)",
                "8D" => "Card Risk Management Data Object List 2 (CDOL2)",
                "8E" => "Cardholder Verification Method (CVM) List",
                "8F" => "Certification Authority Public Key Index",
                "90" => "Issuer Public Key Certificate",
                "92" => "Issuer Public Key Remainder",
                "93" => "Signed Static Application Data",
                "9F07" => "Application Usage Control",
                "9F08" => "Application Version Number",
                "9F0D" => "Issuer Action Code - Default",
                "9F0E" => "Issuer Action Code - Denial",
                "9F0F" => "Issuer Action Code - Online",
                "9F1F" => "Track 1 Discretionary Data",
                "9F32" => "Issuer Public Key Exponent",
                "9F42" => "Application Currency Code",
                "9F44" => "Application Currency Exponent",
                "9F46" => "ICC Public Key Certificate",
                "9F47" => "ICC Public Key Exponent",
                "9F48" => "ICC Public Key Remainder",
                "9F49" => "Dynamic Data Authentication Data Object List (DDOL)",
                "9F4A" => "Static Data Authentication Tag List",
                "9F62" => "PCVC3 (Track1)",
                "9F63" => "PUNATC (Track1)",
                "9F64" => "NATC (Track1)",
                "9F65" => "PCVC3 (Track2)",
                "9F66" => "Terminal Transaction Qualifiers (TTQ)",
                "9F67" => "NATC (Track2)",
                "9F68" => "Card Additional Processes",
                "9F6B" => "Track 2 Data/Card CVM Limit",
                "9F6C" => "Card Transaction Qualifiers (CTQ)",
                _ => rawValue.ToHex()
            };

            //Handle String Values
            String stringValue = tlv.HexValue;
            // Only these three tags are reinterpreted. Every other tag, including those named in
            // the description table above, stores HexValue unchanged.
            switch (hexTag)
            {
                case "5F20":
                    // Each byte becomes one character through ISO-8859-1. A decoding failure
                    // stores an empty string instead of stopping the mapping.
                    stringValue = rawValue.BytesToString();
                    break;
                case "5F24" or "5F25":
                    // Date values need at least three bytes (year, month and day), each holding
                    // two packed decimal digits. A shorter value throws out of BytesToDate and
                    // ends the whole mapping.
                    stringValue = rawValue.BytesToDate();
                    break;
            }

            result[hexTag] = new CardData
            {
                Number = stringValue
            };
        }
        return result;
    }
}
