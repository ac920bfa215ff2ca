/*
 * Carries one account-validation request for a payment: payment and service ids, pay method,
 * amounts, language, free-form properties, tracking tags and optional related paid services. The
 * constructor fixes the identity and request settings, while amounts, cash limits and paid
 * services are assigned afterwards through properties. Every [DataMember] field goes into the data
 * contract, with the EmitDefaultValue = false ones dropped when null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "InValidateArgs", Namespace = "")]
    public class InValidateArgs
    {
        /// <summary>
        /// Pay id, service id and method id lack EmitDefaultValue = false, so they are always
        /// written, even as zero or null.
        /// </summary>
        [DataMember]
        long payId;

        [DataMember]
        int serviceId;

        [DataMember]
        int? payMethodId;

        [DataMember(EmitDefaultValue = false)]
        decimal? cashAmount;

        [DataMember(EmitDefaultValue = false)]
        decimal? payAmount;

        [DataMember(EmitDefaultValue = false)]
        decimal? commAmount;

        [DataMember(EmitDefaultValue = false)]
        [Obsolete("Remove this field after 3.1.2.28 version")]
        StringDictionary props;

        [DataMember(EmitDefaultValue = false)]
        string requestType;

        [DataMember(EmitDefaultValue = false)]
        string currentLanguage;

        [DataMember(EmitDefaultValue = false)]
        Dictionary<string, string> properties;

        [DataMember(EmitDefaultValue = false)]
        Utm utm;

        [DataMember(EmitDefaultValue = false)]
        long? _parentPayId;

        [DataMember(EmitDefaultValue = false)]
        private decimal? maxPossibleCash;

        [DataMember(EmitDefaultValue = false)]
        private decimal? depositedAmount;

        [DataMember(EmitDefaultValue = false)]
        private decimal? changeBanknote;

        [DataMember(EmitDefaultValue = false)]
        private List<PaidService> paidServices;

        /// <summary>
        /// Defaults give a ValidateAccount request in uk-UA with method 1. The props dictionary is
        /// stored as the same reference, so later changes by the caller show up here.
        /// DataContractSerializer does not run this constructor when reading, so these defaults do
        /// not apply to deserialized objects.
        /// </summary>
        public InValidateArgs(long payId, int serviceId, Dictionary<string, string> props, string requestType = "ValidateAccount", string currentLanguage = "uk-UA", int paymentMethod = 1, Utm utm = null, string operationId = null, long? parentPayId = null, int? isForcedValidation = null)
        {
            this.payId = payId;
            this.serviceId = serviceId;
            this.requestType = requestType;
            this.currentLanguage = currentLanguage;
            this.payMethodId = paymentMethod;
            this.properties = props;
            this.utm = utm;
            OperationId = operationId;
            ParentPayID = parentPayId;
            Timeout = isForcedValidation;
        }

        public long PayID { get => payId; set => payId = value; }

        public int ServiceID { get => serviceId; set => serviceId = value; }

        public int? PayMethodId { get => payMethodId; set => payMethodId = value; }

        public Dictionary<string, string> Props { get => properties; set => properties = value; }

        public decimal? CashAmount { get => cashAmount; set => cashAmount = value; }

        public decimal? PayAmount { get => payAmount; set => payAmount = value; }

        public string CurrentLanguage { get => currentLanguage; set => currentLanguage = value; }

        public string RequestType { get => requestType; set => requestType = value; }

        /// <summary>
        /// Builds a stable text form by sorting entries by key with the default culture-aware
        /// string comparer, e.g. {b=2, a=1} gives "a=1;b=2;". An empty dictionary gives an empty
        /// string, and a null Props makes OrderBy throw ArgumentNullException.
        /// </summary>
        public string PropsStr => Props.OrderBy(x => x.Key).Aggregate(string.Empty, (current, de) => current + de.Key + "=" + de.Value + ";");

        public Utm UtmTag { get => utm; set => utm = value; }

        /// <summary>
        /// OperationId, Timeout and PayMethodType are auto-properties without [DataMember], so the
        /// data contract never carries them.
        /// </summary>
        public string OperationId { get; set; }

        public long? ParentPayID { get => _parentPayId; set => _parentPayId = value; }

        public decimal? MaxPossibleCash { get => maxPossibleCash; set => maxPossibleCash = value; }

        public decimal? DepositedAmount { get => depositedAmount; set => depositedAmount = value; }

        public decimal? ChangeBanknote { get => changeBanknote; set => changeBanknote = value; }

        public int? Timeout { get; set; }

        public List<PaidService> PaidServices { get => paidServices; set => paidServices = value; }

        public int PayMethodType { get; set; }
    }
}
