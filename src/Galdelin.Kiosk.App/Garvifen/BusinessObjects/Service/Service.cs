/*
 * Describes one payable service shown on a kiosk: its names, currency, amount limits, receipt
 * templates, priorities, groups, provider, page and parameters. Most data sits in private
 * DataMember fields, and the public properties pass values through to them. Some properties have
 * no DataMember and hold per-session state: VerificationPassed, IsPaymentMethodVerified and
 * IsClientConfirmed change what PayMax returns and where its setter writes. Equality and hashing
 * use the service id, while sorting uses the name.
 */
using Garvifen.BusinessObjects.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Услуга
    /// </summary>
    [Serializable()]
    [DataContract(Name = "Service", Namespace = "")]
    public class Service : IComparable
    {
        /// <summary>
        /// The field names, spelling included, are the names of the contract members, so renaming a
        /// field changes the serialized form. serviceId is the identity used by Equals and
        /// GetHashCode.
        /// </summary>
        [DataMember]
        private int serviceId;
        [DataMember]
        private int? parentButtonId;
        [DataMember]
        private string serviceName;
        [DataMember]
        private string serviceDescr;
        [DataMember]
        private Currency currency;
        /// <summary>
        /// A payMin that is set and equal to payMax marks a fixed price, and a fixed price keeps
        /// PayMax from switching to PayMaxVerified. For example, 100 and 100 is a fixed price,
        /// while null and null is not.
        /// </summary>
        [DataMember]
        private decimal? payMin;
        [DataMember]
        private decimal? payMax;
        /// <summary>
        /// The cap for clients who are not identified. PayMax applies it only through
        /// UseMaxNonIdentifiedSum, and it has no effect while it is null.
        /// </summary>
        [DataMember]
        private decimal? _maxNonIdentifiedSum;
        [DataMember]
        private string checkTepmlate;
        [DataMember]
        private bool onlineValidation;
        [DataMember]
        private int? firstBill;
        [DataMember]
        private bool activated;
        [DataMember]
        private bool? notUse;
        [DataMember]
        private int? groupPriority;
        [DataMember]
        private int? mainPriority;
        [DataMember]
        private int? newPriority;
        [DataMember]
        private Position? position;
        [DataMember]
        private ServicesGroup group;
        [DataMember]
        private List<ServicesGroup> groups;
        [DataMember]
        private Provider provider;
        [DataMember]
        private ServicePage servicePage;
        [DataMember]
        private int? servicePageId;
        [DataMember]
        private List<ServicePageLangParam> language;
        [DataMember]
        private List<ServiceParams> servParams;
        [DataMember]
        private string searchKeys;
        [DataMember]
        private string problemCheckTepmlate;
/// <summary>
        /// Интегрировать данные в печатную форму
        /// </summary>
        [DataMember]
        private bool? integrityData;
        [DataMember]
        private int? importance;
        [DataMember]
        private string minDispVersion;

        /// <summary>
        /// Максимальный поддерживаемый терминалом тип передаваемой информации printData
        /// </summary>
        [DataMember]
        public string MaxDispVersion { get; set; }

        [DataMember]
        private string officialName;
        [DataMember]
        private ServiceCategory serviceCategory;
        /// <summary>
        /// Разрешить частичную оплату
        /// </summary>
        [DataMember]
        public bool AllowPartialPay { get; set; }
        /// <summary>
        /// Максимальная сумова при подтвержеднии
        /// </summary>
        [DataMember]
        public decimal? PayMaxVerified { get; set; }
        /// <summary>
        /// Флаг доступности верификации клиента в сервисе
        /// </summary>
        [DataMember]
        public bool VerificationAllowed { get; set; }
        /// <summary>
        /// Флаг необходимости подтверждения звонкам
        /// </summary>
        [DataMember]
        public bool NeedPhoneConfirmation { get; set; } = false;

        /// <summary>
        /// Таймаут в секундах для транзакции - если превышен - транзакция считается НЕ проведенной
        /// 0 и менее - безлимитное время жизни транзакции
        /// </summary>
        [DataMember]
        public int? ValidationTimeout { get; set; }

        /// <summary>
        /// Флаг указывающий, что проверка реквизитов пройдена с клиентским Uid
        /// </summary>
        public bool VerificationPassed { get; set; }

        /// <summary>
        /// Флаг подтверждения, что клиент подтвердил такую сумму
        /// </summary>
        public bool IsClientConfirmed { get; set; }

        /// <summary>
        /// Флаг проверки способа оплаты
        /// </summary>
        public bool IsPaymentMethodVerified { get; set; }

        /// <summary>
        /// Проверка является ли сумма фиксированной
        /// </summary>
        private bool IsFixedPrice => payMin.HasValue
                                    && payMin == payMax;

/// <summary>
/// Starts as true, so the cap is on unless it is turned off; this field is not a contract member. A
/// serializer that builds the object without running a constructor, as the data contract serializer
/// does, leaves it false.
/// </summary>
private bool _useMaxNonIdentifiedSum = true;
        /// <summary>
        /// Флаг использовать или нет максимальную сумму для неидентифицированного клиента
        /// </summary>
        public bool UseMaxNonIdentifiedSum
        {
            // Reads true only when the stored flag is on, the client has not confirmed the amount
            // and MaxNonIdentifiedSum has a value. The setter stores only the flag, so after
            // setting true this can still read false, for example once IsClientConfirmed is true.
            get { return _useMaxNonIdentifiedSum && !IsClientConfirmed && MaxNonIdentifiedSum.HasValue; }
            set { _useMaxNonIdentifiedSum = value; }
        }

        /// <summary>
        /// Флаг указывающий на то что необходимо разрешить проводить дубликаты
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? AllowDuplicatesPayments { get; set; }

        public ServiceCategory ServiceCategory
        {
            get { return serviceCategory; }
            set { serviceCategory = value; }
        }

        /// <summary>
        /// Приоритет отображения в бесконтактном режиме
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? NfcPriority { get; set; }

        /// <summary>
        /// Является ли сервис выплатным
        /// </summary>
        [DataMember]
        public bool IsPayoutService { get; set; }

        [DataMember]
        private bool? isChewed;
        /// <summary>
        /// Флаг указывающий, что услуга подлежит проглатыванию 
        /// </summary>
        public bool? IsChewed
        {
            get { return isChewed; }
            set { isChewed = value; }
        }

        [DataMember]
        private bool? isExcludedFromCart;
        /// <summary>
        /// Флаг указывающий, что услугу нельзя положить в корзину 
        /// </summary>
        public bool? IsExcludedFromCart
        {
            get { return isExcludedFromCart; }
            set { isExcludedFromCart = value; }
        }

        /// <summary>
        /// Языковый параметр платежного сервиса
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ServiceLanguageDictionaryParam ServiceLanguage { get; set; }

        public Service()
        { }

        /// <summary>
        /// Sets only the listed identity, limit, template and page fields. Currency, priorities,
        /// groups, provider, parameters and MaxNonIdentifiedSum stay null or default until they are
        /// set through their properties.
        /// </summary>
        public Service(int serviceId, bool isbutton, int? parentButtonId, string serviceName, string serviceDescr, decimal? payMin,
                        decimal? payMax, string checkTepmlate, bool onlineValidation, int? firstBill, bool activated, bool? notUse,
                        ServicePage servicePage, string problemCheckTepmlate)
        {
            this.serviceId = serviceId;
            this.parentButtonId = parentButtonId;
            this.serviceName = serviceName;
            this.serviceDescr = serviceDescr;
            this.payMin = payMin;
            this.payMax = payMax;
            this.checkTepmlate = checkTepmlate;
            this.onlineValidation = onlineValidation;
            this.firstBill = firstBill;
            this.activated = activated;
            this.servicePage = servicePage;
            this.notUse = notUse;
            this.problemCheckTepmlate = problemCheckTepmlate;
        }

        /// <summary>
        /// Returns null when no name is set.
        /// </summary>
        public override string ToString()
        {
            return ServiceName;
        }

        #region IComparable Members

        /// <summary>
        /// Orders services by name with ordinal comparison, so code units decide: "Zeta" sorts
        /// before "alpha", and a null name sorts before any text. Null or any object that is not a
        /// Service throws ArgumentException. Two services with the same name compare as 0 even when
        /// their ids differ and Equals returns false.
        /// </summary>
        public int CompareTo(Object obj)
        {
            var service = obj as Service;
            if (service == null)
                throw new ArgumentException("Object is not a Service");

            return String.Compare(serviceName, service.ServiceName, StringComparison.Ordinal);
        }
        #endregion

        /// <summary>
        /// Hashing by serviceId matches Equals. Changing ServiceID while the service is in a hash
        /// set or is a dictionary key means it can no longer be found there.
        /// </summary>
        public override int GetHashCode()
        {
            return serviceId.GetHashCode();
        }

        /// <summary>
        /// Accepts any Service, derived types included, and compares ids only. Null or an object of
        /// another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {

            Service lhs = obj as Service;
            if (lhs == null) return false;
            return (serviceId == lhs.serviceId);
        }

        public string SearchKeys { get { return searchKeys; } set { searchKeys = value; } }

        public int ServiceID { get { return serviceId; } set { serviceId = value; } }

        public int? ParentButtonId { get { return parentButtonId; } set { parentButtonId = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

        public string ServiceDescription { get { return serviceDescr; } set { serviceDescr = value; } }

        public Currency Currency { get { return currency; } set { currency = value; } }

        public decimal? PayMin { get { return payMin; } set { payMin = value; } }

        /// <summary>
        /// Works out the upper limit in two steps. First, when the requisites or the payment method
        /// are verified, PayMaxVerified replaces payMax unless it is null or 0, or the price is
        /// fixed. Second, while UseMaxNonIdentifiedSum is true, MaxNonIdentifiedSum caps the result
        /// and stands in for a missing limit. Example: payMax 500, PayMaxVerified 2000,
        /// VerificationPassed true and MaxNonIdentifiedSum 1000. The first step gives 2000 and the
        /// cap gives 1000; once IsClientConfirmed is true the result is 2000. Without verification
        /// the same data gives min(1000, 500) = 500.
        /// </summary>
        public decimal? PayMax
        {
            get
            {
                decimal? srcPayMax;
                if (VerificationPassed || IsPaymentMethodVerified)
                {
                    if (!PayMaxVerified.HasValue || PayMaxVerified is 0 || IsFixedPrice)
                        srcPayMax = payMax;
                    else srcPayMax = PayMaxVerified ?? payMax;
                }
                else
                    srcPayMax = payMax;

                if (UseMaxNonIdentifiedSum)
                {
                    if (srcPayMax == null) return MaxNonIdentifiedSum;
                    // MaxNonIdentifiedSum has a value here, because UseMaxNonIdentifiedSum
                    // requires one.
                    return Math.Min(MaxNonIdentifiedSum.Value, srcPayMax.Value);
                }

                return srcPayMax;
            }
            // Writes to PayMaxVerified when either verification flag is set and to payMax
            // otherwise, so the flags must be set before the limit is assigned. The value read
            // back can differ from the one set, because the getter may skip PayMaxVerified or
            // apply the non-identified cap.
            set
            {
                if (VerificationPassed || IsPaymentMethodVerified)
                    PayMaxVerified = value;
                else
                    payMax = value;
            }
        }

        public decimal? MaxNonIdentifiedSum
        {
            get => _maxNonIdentifiedSum;
            set => _maxNonIdentifiedSum = value;
        }

        public string CheckTemplate { get { return checkTepmlate; } set { checkTepmlate = value; } }

        public bool OnlineValidation { get { return onlineValidation; } set { onlineValidation = value; } }

        public int? FirstBill { get { return firstBill; } set { firstBill = value; } }

        public bool Activated { get { return activated; } set { activated = value; } }

        public bool? NotUse { get { return notUse; } set { notUse = value; } }

        public int? GroupPriority { get { return groupPriority; } set { groupPriority = value; } }

        public int? MainPriority { get { return mainPriority; } set { mainPriority = value; } }

        public int? NewPriority { get { return newPriority; } set { newPriority = value; } }

        public Position? Position { get { return position; } set { position = value; } }

        #region Groups ara

        /// <summary>
        /// The XmlElement and XmlArray names take effect only under XmlSerializer; the data
        /// contract still uses the field names group and groups. ServicesGroup holds a single
        /// group, and ServiceGroups holds the list.
        /// </summary>
        [XmlElement("MainServicesGroups")]
        public ServicesGroup ServicesGroup
        { get { return group; } set { group = value; } }

        [XmlArray("ServicesGroups")]
        [XmlArrayItem("ServicesGroup")]
        public List<ServicesGroup> ServiceGroups
        { get { return groups; } set { groups = value; } }

        #endregion Groups area

        public Provider Provider { get { return provider; } set { provider = value; } }

        public int? ServicePageId { get { return servicePageId; } set { servicePageId = value; } }

        public ServicePage ServicePage { get { return servicePage; } set { servicePage = value; } }

        public List<ServicePageLangParam> Language { get { return language; } set { language = value; } }

        /// <summary>
        /// These element names likewise take effect only under XmlSerializer; the contract member
        /// is servParams.
        /// </summary>
        [XmlArray("ServiceParams")]
        [XmlArrayItem("ServiceParam")]
        public List<ServiceParams> ServiceParams
        { get { return servParams; } set { servParams = value; } }

        public string ProblemCheckTepmlate { get { return problemCheckTepmlate; } set { problemCheckTepmlate = value; } }

        public bool? IntegrityData { get { return integrityData; } set { integrityData = value; } }

        public int? Importance { get { return importance; } set { importance = value; } }

        public string MinDispVersion { get { return minDispVersion; } set { minDispVersion = value; } }

        public string OfficialName { get { return officialName; } set { officialName = value; } }
    }
}
