/*
 * Reads named values out of a payment's Properties string, which is a list of key=value pairs
 * separated by ';'. The string is parsed once into ParamDict on first access. Every named property
 * below looks its key up there and returns null when the key is absent.
 */
namespace Garvifen.BusinessObjects.Payments
{
    public class PaymentEx : Payment
    {
        /// <summary>
        /// Cache for ParamDict. It is null until the first read and then kept for the object's
        /// lifetime, so later changes to Properties are not seen.
        /// </summary>
        private Dictionary<string, string> dictionary;
        public Dictionary<string, string> ParamDict
        {
            get
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<string, string>();
                    // Empty entries are dropped, so "a=1;;b=2;" gives two pairs and a trailing ';'
                    // is harmless.
                    var pairs = Properties.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in pairs)
                    {
                        // Only the first '=' splits, so "k=" is stored with an empty value, "=v"
                        // stores value "v" under an empty key, and "a=b=c" gives key "a" the value
                        // "b=c". An item with no '=' is stored with an empty value. No percent
                        // sequences are decoded.
                        var values = item.Split(new char[] { '=' }, 2);
                        // A repeated key, as in "a=1;a=2", makes Add throw ArgumentException.
                        if (values.Length == 2)
                            dictionary.Add(values[0], values[1]);
                        else
                            dictionary.Add(values[0], string.Empty);

                    }
                }
                return dictionary;
            }
        }

        /// <summary>
        /// Имя плательщика
        /// </summary>
        public string PayerName
        {
            get
            {
                // Every accessor below checks the key before indexing, so a missing key gives null
                // rather than KeyNotFoundException.
                if (ParamDict.ContainsKey("payer_name"))
                    return ParamDict["payer_name"];
                return null;
            }
        }

        /// <summary>
        ///  Наименование получателя
        /// </summary>
        public string DestName
        {
            get
            {
                if(ParamDict.ContainsKey("dest_name"))
                    return ParamDict["dest_name"];
                return null;
            }
        }

        /// <summary>
        /// назначение платежа
        /// </summary>
        public string TranDest
        {
            get
            {
                if(ParamDict.ContainsKey("tran_dest"))
                    return ParamDict["tran_dest"];
                return null;
            }
        }

        public string TelNumber
        {
            get
            {
                if(ParamDict.ContainsKey("tel_number"))
                    return ParamDict["tel_number"];
                return null;
            }
        }

        public string SendSms
        {
            get
            {
                if(ParamDict.ContainsKey("send_sms"))
                    return ParamDict["send_sms"];
                return null;
            }
        }

        public string CreditAccountNumber
        {
            get
            {
                if(ParamDict.ContainsKey("credit_account_number"))
                    return ParamDict["credit_account_number"];
                return null;
            }
        }

        public string AccountNumber
        {
            get
            {
                if(ParamDict.ContainsKey("acc_number"))
                    return ParamDict["acc_number"];
                return null;
            }
        }

        public string RecipientName
        {
            get
            {
                if(ParamDict.ContainsKey("recipient_name"))
                    return ParamDict["recipient_name"];
                return null;
            }
        }

        public string RecipientInn
        {
            get
            {
                if(ParamDict.ContainsKey("recipient_inn"))
                    return ParamDict["recipient_inn"];
                return null;
            }
        }

        public string DestOkpo
        {
            get
            {
                if(ParamDict.ContainsKey("dest_okpo"))
                    return ParamDict["dest_okpo"];
                return null;
            }
        }

        public string CreditMfo
        {
            get
            {
                if(ParamDict.ContainsKey("credit_mfo"))
                    return ParamDict["credit_mfo"];
                return null;
            }
        }
    }
}
