/*
 * Captures a fixed copy of one payment's ids, account, amounts, kiosk and open time, and renders
 * them as a single semicolon-separated line. The Payment constructor is the normal way to fill it.
 * The parameterless one leaves every value at its default, so ToString then gives zeros, an empty
 * account field and the minimum date. The text is built field by field, so any change to field
 * order, separators or formats changes the string produced for the same payment.
 */
using System;
using System.Globalization;

using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.Data.BusinessObjects.Payments
{
    public class PaymentSignSnapshot
    {
        public PaymentSignSnapshot()
        {
        }

        /// <summary>
        /// Copies values once, so later changes to the payment do not reach the snapshot. A null
        /// payment throws NullReferenceException.
        /// </summary>
        public PaymentSignSnapshot(Payment payment)
        {
            PayId = payment.Id;
            ServId = payment.ServiceID;
            // The account number is taken from the payment's Properties value as it stands.
            AccountNum = payment.Properties;
            CashAmount = payment.CashAmount;
            PayAmount = payment.PayAmount;
            ClientCommAmount = payment.CommAmount;
            // A payment without a kiosk gives KioskId 0.
            KioskId = payment.KioskId.GetValueOrDefault();
            OpenTime = payment.TimeOpened;
        }

        /// <summary>
        /// Id платежа
        /// </summary>
        public long PayId { get; set; }

        /// <summary>
        /// Id услуги
        /// </summary>
        public int ServId { get; set; }

        /// <summary>
        /// Номер счета
        /// </summary>
        public string AccountNum { get; set; }

        /// <summary>
        /// Сумма
        /// </summary>
        public decimal CashAmount { get; set; }

        /// <summary>
        /// Сумма к зачислению
        /// </summary>
        public decimal PayAmount { get; set; }

        /// <summary>
        /// Комиссия, взятая с конечного клиента
        /// </summary>
        public decimal ClientCommAmount { get; set; }

        /// <summary>
        /// Id киоска
        /// </summary>
        public int KioskId { get; set; }

        /// <summary>
        /// Дата и время открытия платежа
        /// </summary>
        public DateTime OpenTime { get; set; }

        public override string ToString()
        {
            // KioskId comes before AccountNum here, unlike the property order. Amounts use N2 with
            // the culture created from "en-EN" rather than the thread culture, so they always have
            // two decimals. The date part uses a 24-hour clock. In that format '.' is literal but
            // ':' is the current culture's time separator.
            return $"{PayId};{ServId};{KioskId};{AccountNum};{CashAmount.ToString("N2", CultureInfo.CreateSpecificCulture("en-EN"))};{PayAmount.ToString("N2", CultureInfo.CreateSpecificCulture("en-EN"))};{ClientCommAmount.ToString("N2", CultureInfo.CreateSpecificCulture("en-EN"))};{OpenTime:dd.MM.yyyy HH:mm:ss}";
        }
    }
}
