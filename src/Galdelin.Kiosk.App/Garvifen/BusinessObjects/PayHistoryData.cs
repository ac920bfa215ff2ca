/*
 * Holds one transaction row of payment history: TranCod, bank and document dates, document number,
 * payer and recipient names with their Okpo codes, TranSum, TranDest, CloseDealer, handling
 * message, bank and account details. Every property is a public data member. With no Name or
 * Namespace in [DataContract], the contract takes the class name and a namespace derived from the
 * CLR namespace, unlike the other contracts here, which set an empty namespace.
 */
using System;
using System.Runtime.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace Garvifen.BusinessObjects
{
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class PayHistoryData
    {
        [DataMember]
        public int TranCod { get; set; }

        [DataMember]
        public DateTime? DocBankDate { get; set; }

        [DataMember]
        public string DocNumber { get; set; }

        [DataMember]
        public string PayerOkpo { get; set; }

        [DataMember]
        public string PayerName { get; set; }

        [DataMember]
        public string DestName { get; set; }

        [DataMember]
        public string DestOkpo { get; set; }

        [DataMember]
        public decimal TranSum { get; set; }

        [DataMember]
        public string TranDest { get; set; }

        [DataMember]
        public string CloseDealer { get; set; }

        [DataMember]
        public string CreditAccauntCod { get; set; }

        [DataMember]
        public string HandlingMessage { get; set; }

        [DataMember]
        public string CreditAccountNumber { get; set; }

        [DataMember]
        public string BankName { get; set; }

        [DataMember]
        public DateTime? DocDate { get; set; }

        /// <summary>
        /// Sets every member except CloseDealer, which stays null until assigned. Many string
        /// parameters sit next to each other, so a positional caller that swaps two gets no compile
        /// error. There is no parameterless constructor, but DataContractSerializer does not need
        /// one to read the object.
        /// </summary>
        public PayHistoryData(int tranCod, DateTime? docBankDate, string docNumber, string payerOkpo, string payerName,
            string destName, string destOkpo, decimal tranSum, string tranDest, string creditAccauntCod,
            string handlingMessage, string creditAccountNumber, string bankName, DateTime? docDate)
        {
            TranCod = tranCod;
            DocBankDate = docBankDate;
            DocNumber = docNumber;
            PayerOkpo = payerOkpo;
            PayerName = payerName;
            DestName = destName;
            DestOkpo = destOkpo;
            TranSum = tranSum;
            TranDest = tranDest;
            CreditAccauntCod = creditAccauntCod;
            HandlingMessage = handlingMessage;
            CreditAccountNumber = creditAccountNumber;
            BankName = bankName;
            DocDate = docDate;
        }
    }
}
