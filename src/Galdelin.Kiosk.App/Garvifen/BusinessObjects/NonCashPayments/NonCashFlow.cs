/*
 * Request data for non-cash payments. InConfirmNcpArgs carries what confirming a pending payment
 * needs: its ids, SMS code, card number and terminal result. InStartNcpArgs carries what starting
 * one needs. InStartNcpArgs can flatten its Props into a key=value; string, either in full or with
 * each value masked by HideMiddle, and ToString uses the masked form.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    [DataContract(Name = "InConfirmNcpArgs", Namespace = "")]
    public class InConfirmNcpArgs
    {
        /// <summary>
        /// Идентификатор неподтвержденного платежа
        /// </summary>
        [DataMember]
        public int? NcpId { get; set; }
        /// <summary>
        /// Код из смс
        /// </summary>
        [DataMember]
        public string SmsCode { get; set; }
        /// <summary>
        /// Идентификатор платежа в платежном шлюзе
        /// </summary>
        [DataMember]
        public string ExtNcpId { get; set; }
        [DataMember]
        public string ExtOrderId { get; set; }
        /// <summary>
        /// Номер карты
        /// </summary>
        [DataMember]
        public string Pan { get; set; }
        /// <summary>
        /// Результат карточного терминала в default емкости (InConfirmNcpArgs -> DefaultBinaryManager)   
        /// </summary>
        [DataMember]
        public string DataResult { get; set; }
    }

    /// <summary>
    /// Данные для запроса инициализации неподтвержденного платежа
    /// </summary>
    [DataContract(Name = "InStartNcpArgs", Namespace = "")]
    public class InStartNcpArgs
    {
        /// <summary>
        /// Идентификатор метода оплаты
        /// </summary>
        [DataMember]
        public int PayMethodId { get; set; }

        /// <summary>
        /// Сумма оплаты
        /// </summary>
        [DataMember]
        public decimal PayAmount { get; set; }
        
        /// <summary>
        /// Сумма комиссии
        /// </summary>
        [DataMember]
        public decimal CommAmount { get; set; }

        /// <summary>
        /// Идентификатор неподтвержденного платежа
        /// </summary>
        [DataMember]
        public long? PayId { get; set; }
        /// <summary>
        /// Идентификатор услуги
        /// Передавать если PayId не позволяет править исправления в тех случаях, 
        /// когда платеж формируется только после подтверждения неподтвержденного платежа.
        /// </summary>
        [DataMember]
        public int? ServiceId { get; set; }

        /// <summary>
        /// Props is not created by the class. PropsStr and PropsStrHidden throw if it is null or if
        /// any value is null, since each value goes through ToString.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> Props  { get; set; }

        /// <summary>
        /// URL для колбека динамической точки
        /// </summary>
        [DataMember]
        public string ExtCallbackUrl  { get; set; }

        /// <summary>
        /// Логин оператора для авторизации в платежном шлюзе (Яндекс.)
        /// </summary>
        [DataMember]
        public string Login  { get; set; }

        /// <summary>
        /// Параметры в формат OperationData.Properties (Количество: 6, Параметры: contractNumber=XX000001;CardType=DIGITAL_TV;MACcode=;payer_name=;payer_phone=;SubDealerCode=; )
        /// </summary>
        public string PropsStr 
        { 
            get
            {
                // Each value's ToString result has ';' and '=' escaped as %3B and %3D; keys are
                // not escaped. Pairs come out in dictionary enumeration order, and an empty Props
                // gives an empty string.
                return Props.Aggregate(string.Empty, (current, de) => current + de.Key +"="+ de.Value.ToString().Replace(";","%3B").Replace("=", "%3D") +";");
            }
        }

        /// <summary>
        /// Параметры в формат OperationData.Properties (Количество: 6, Параметры: contractNumber=X******1;CardType=DIGITAL_TV;MACcode=;payer_name=;payer_phone=;SubDealerCode=; )
        /// </summary>
        public string PropsStrHidden
        {
            get
            {
                // Masking runs before escaping, so an escaped %3B can appear only in the kept
                // start or end of a value.
                return Props.Aggregate(string.Empty, (current, de) => current + de.Key + "=" + HideMiddle(de.Value.ToString()).Replace(";", "%3B").Replace("=", "%3D") + ";");
            }
        }

        public override string ToString()
        {
            // Uses the masked form, so property values are partly hidden wherever this string ends
            // up.
            return $"Метод оплаты: {PayMethodId}, сумма на счет:{PayAmount}, комиссия:{CommAmount}, параметры:{PropsStrHidden}";
        }

        public string HideMiddle(string text)
        {
            // Null and empty text come back unchanged.
            if (string.IsNullOrEmpty(text)) return text;
            // Определяем количество символов, которые останутся видимыми
            int middleLength = Math.Max(text.Length / 2, 1);

            // Генерируем строку из звездочек
            string stars = new string('*', text.Length - middleLength);

            // Возвращаем исходную строку с заменой середины на звездочки
            string part1;
            string part2;
            // For "12345678", middleLength is 4, so there are four stars and two kept characters
            // at each end, giving "12****78".
            if (middleLength > 1)
            {
                part1 = text.Substring(0, middleLength / 2);
                part2 = text.Substring(text.Length - (middleLength - middleLength / 2));
                return part1 + stars + part2;
            }
            // Texts of one to three characters keep only their last character: "abc" becomes
            // "**c", and a single character stays as it is.
            part2 = text.Substring(text.Length - middleLength);
            return stars + part2;
        }
    }
}
