/*
 * Models a kiosk payment with its amounts, commission, times, banknotes, cassette, parent payment,
 * status, signature, parameters, confirmation details and batch links. Most state lives in private
 * fields marked DataMember, so DataContract serialization works on the fields directly and the
 * public properties are plain wrappers. Members without DataMember, such as extNcpId, extNcpDate,
 * IsFraud, Id and PayMethodTypeId, are never serialized. Members with EmitDefaultValue false are
 * left out when they hold null, zero or false. Identity is payId alone, and ToString, CompareTo,
 * Equals and GetHashCode all use it.
 */
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Payouts;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{

	/// <summary>
	/// Платеж.
	/// </summary>
	[DataContract(Name = "Payment", Namespace = "")]
    public class Payment : IComparable, IIdentifier<long>
    {

        #region data members

        /// <summary>
        /// Ид-платежа.
        /// </summary>
		[DataMember]
        private long payId;

        /// <summary>
        /// Ид-платежного метода.
        /// </summary>
		[DataMember]
        private int payMethodId;

        /// <summary>
        /// Ид-услуги.
        /// </summary>
		[DataMember]
        private int serviceId;

        /// <summary>
        /// Параметры платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string? properties;

        /// <summary>
        /// Наличная сумма.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private decimal cashAmount;

        /// <summary>
        /// Сумма платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private decimal payAmount;

        /// <summary>
        /// Комиссия.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private decimal commAmount;

        /// <summary>
        /// Комиссия дилера.
        /// </summary>
        [DataMember]
        public decimal? DealerCommAmount { get; set; }

        /// <summary>
        /// Время открытия платежа.
        /// </summary>
        [DataMember]
        private DateTime timeOpened;

        /// <summary>
        /// Время закрытия платежа.
        /// </summary>
        [DataMember]
        private DateTime timeClosed;

        /// <summary>
        /// Купюры.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private List<BillsInfo>? bills;

        /// <summary>
        /// Кассета.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private Cassette? cassette;

        /// <summary>
        /// Идентификатор родительской транзакции.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private long? parentPayId;

        /// <summary>
        /// Код статуса транзакции.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private int? statusCodeId;

        /// <summary>
        /// Описание платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string? payDesc;

        /// <summary>
        ///	Подпись.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string? sign;

        /// <summary>
        ///	Доп. kioskid
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string? kioskIdAdd;

        /// <summary>
        /// Параметры платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private List<PaymentParam>? paymentsParams;

        /// <summary>
        ///	Ид-ПО
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private int? ncpId;

        /// <summary>
        ///	Ид-комиссии
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private int? commId;
        /// <summary>
        ///	Разрешена ли печать чека
        /// </summary>
        [DataMember]
        public bool ReceiptPrintingAllowed { get; set; } = true;

        /// <summary>
        ///	Utm - кампания, пришедшая с платежом
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string? utmTags;

        /// <summary>
        /// This is the database kiosk id, exposed through KioskId and omitted from serialized data
        /// when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private int? kioskId;

        /// <summary>
        /// With no DataMember, this value is set only through the constructor or ExtNcpId and is
        /// lost in a serialization round trip; extNcpDate below behaves the same way.
        /// </summary>
        private string extNcpId;

        private DateTime? extNcpDate;

        /// <summary>
        /// Serialized under the field name "_serviceName", with ServiceNane as its accessor;
        /// omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private string _serviceName;

        #endregion

        #region Constructors
        /// <summary>
        /// Both lists start empty, so callers can add banknotes and parameters at once.
        /// DataContract deserialization runs no constructors or field initializers, so after it
        /// Bills and Params are null when absent from the data.
        /// </summary>
        public Payment()
        {
            this.bills = new List<BillsInfo>();
            this.paymentsParams = new List<PaymentParam>();
        }

        /// <summary>
        /// Builds through the ten-value overload first, which resets parentPayId and payDesc to
        /// null, then overwrites them and statusCodeId here. The chained body always runs first, so
        /// for example a parentPayId of 42 ends as 42, not null.
        /// </summary>
        public Payment(long payId, int payMethodId, int serviceId, string properties, decimal cashAmount,
        decimal payAmount, decimal commAmount, decimal dealerCommAmount, DateTime timeOpened, DateTime timeClosed, long parentPayId, int? statusCodeId, string payDesc) :
        this(payId, payMethodId, serviceId, properties, cashAmount, payAmount, commAmount, dealerCommAmount, timeOpened, timeClosed)
        {
            this.parentPayId = parentPayId;
            this.statusCodeId = statusCodeId;
            this.payDesc = payDesc;
        }

        /// <summary>
        /// Copies the given values, starts both lists empty, takes parentPayId from PaymentParrentId and clears payDesc.
        /// statusCodeId, ncpId, kioskId and the other optional members keep their defaults;
        /// extNcpId and serviceName are stored as given, and dealerCommAmount becomes a non-null
        /// DealerCommAmount.
        /// </summary>
        public Payment(long payId, int payMethodId, int serviceId, string properties, decimal cashAmount,
        decimal payAmount, decimal commAmount, decimal dealerCommAmount, DateTime timeOpened, DateTime timeClosed,
        string extNcpId = null, long? PaymentParrentId = null, string? serviceName = null)
        {
            this.payId = payId;
            this.payMethodId = payMethodId;
            this.serviceId = serviceId;
            this.properties = properties;
            this.cashAmount = cashAmount;
            this.payAmount = payAmount;
            this.commAmount = commAmount;
            this.timeOpened = timeOpened;
            this.timeClosed = timeClosed;
            this.bills = new List<BillsInfo>();
            this.paymentsParams = new List<PaymentParam>();
            this.parentPayId = PaymentParrentId;
            this.payDesc = null;
            this.extNcpId = extNcpId;
            this.DealerCommAmount = dealerCommAmount;
            this._serviceName = serviceName;
        }

        #endregion

        public override string ToString()
        {
            return this.payId.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Orders by payId; a null or non-Payment argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Payment)
            {
                Payment other = obj as Payment;
                return this.payId.CompareTo(other.payId);
            }
            else
                throw new ArgumentException("Object is not a Payment");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Payment item = obj as Payment;
            if (item == null)
                return false;

            // Only payId is compared, so two payments with the same id but different amounts or
            // status count as equal.
            return this.payId == item.payId;
        }

        public override int GetHashCode()
        {
            // Reads payId through PayID and keeps its low 32 bits, so equal ids always give equal
            // hashes, as Equals needs.
            return (int)PayID;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Ид-платежа.
        /// </summary>
        public long PayID
        {
            get
            {
                return this.payId;
            }
            set
            {
                // There is no check on the value. Changing the id changes Equals, CompareTo and
                // GetHashCode results, so a payment should not be modified while it sits in a
                // hashed set or serves as a dictionary key.
                this.payId = value;
            }
        }

        /// <summary>
        /// Ид-платежного метода.
        /// </summary>
        public int PayMethodID
        {
            get
            {
                return this.payMethodId;
            }
            set
            {
                this.payMethodId = value;
            }
        }

        /// <summary>
        /// Ид-услуги.
        /// </summary>
        public int ServiceID
        {
            get
            {
                return this.serviceId;
            }
            set
            {
                this.serviceId = value;
            }
        }

        /// <summary>
        /// Параметры платежа.
        /// </summary>
        public string? Properties
        {
            get
            {
                return this.properties;
            }
            set
            {
                this.properties = value;
            }
        }

        /// <summary>
        /// Наличная сумма.
        /// </summary>
        public decimal CashAmount
        {
            get
            {
                return this.cashAmount;
            }
            set
            {
                this.cashAmount = value;
            }
        }

        /// <summary>
        /// Сумма платежа.
        /// </summary>
        public decimal PayAmount
        {
            get
            {
                return this.payAmount;
            }
            set
            {
                this.payAmount = value;
            }
        }

        /// <summary>
        /// Комиссия.
        /// </summary>
        public decimal CommAmount
        {
            get
            {
                return this.commAmount;
            }
            set
            {
                this.commAmount = value;
            }
        }

        /// <summary>
        /// Время открытия платежа.
        /// </summary>
        public DateTime TimeOpened
        {
            get
            {
                return this.timeOpened;
            }
            set
            {
                this.timeOpened = value;
            }
        }

        /// <summary>
        /// Время закрытия платежа.
        /// </summary>
        public DateTime TimeClosed
        {
            get
            {
                return this.timeClosed;
            }
            set
            {
                this.timeClosed = value;
            }
        }

        /// <summary>
        /// Купюры.
        /// </summary>
        public List<BillsInfo>? Bills
        {
            get
            {
                return this.bills;
            }
            // Accepts null, which replaces the list the constructor created.
            set
            {
                this.bills = value;
            }
        }

        /// <summary>
        /// Кассета.
        /// </summary>
        public Cassette? Cassette
        {
            get { return this.cassette; }
            set { this.cassette = value; }
        }

        /// <summary>
        /// Идентификатор родительской транзакции.
        /// </summary>
        public long? ParentPayID
        {
            get { return this.parentPayId; }
            set { this.parentPayId = value; }
        }

        /// <summary>
        /// Код статуса транзакции.
        /// </summary>
        public int? StatusCodeId
        {
            get
            {
                return this.statusCodeId;
            }
            set
            {
                this.statusCodeId = value;
            }
        }

        /// <summary>
        /// Описание платежа.
        /// </summary>
        public string? PayDesc
        {
            get { return this.payDesc; }
            set { this.payDesc = value; }
        }

        /// <summary>
        /// Подпись платежа.
        /// </summary>
        public string? Sign
        {
            get { return this.sign; }
            set { this.sign = value; }
        }
        /// <summary>
        /// Доп. kioskId.
        /// </summary>
        public string? KioskIdAdd
        {
            get { return this.kioskIdAdd; }
            set { this.kioskIdAdd = value; }
        }

        /// <summary>
        /// Параметры платежа.
        /// </summary>
        public List<PaymentParam>? Params
        {
            get { return this.paymentsParams; }
            set { this.paymentsParams = value; }
        }

        /// <summary>
        /// Идентификатор поставщика контента из бизнес процесса.
        /// </summary>
        public int? NcpId
        {
            get { return this.ncpId; }
            set { this.ncpId = value; }
        }

        /// <summary>
        /// Идентификатор комиссии.
        /// </summary>
        public int? CommId
        {
            get { return this.commId; }
            set { this.commId = value; }
        }

        /// <summary>
        /// Utm - кампания, пришедшая с платежом
        /// </summary>
        public string? UtmTags
        {
            get { return this.utmTags; }
            set { this.utmTags = value; }
        }

        /// <summary>
        /// Db kiosk id
        /// </summary>
        public int? KioskId
        {
            get { return this.kioskId; }
            set { this.kioskId = value; }
        }

        /// <summary>
        /// ExtNcpId and ExtNcpDate wrap fields without DataMember, so their values stay in memory
        /// only.
        /// </summary>
        public string ExtNcpId { get => extNcpId; set => extNcpId = value; }
        public DateTime? ExtNcpDate { get => extNcpDate; set => extNcpDate = value; }
        /// <summary>
        /// ServiceNane is the only accessor for _serviceName.
        /// </summary>
        public string ServiceNane { get => _serviceName; set => _serviceName = value; }

        /// <summary>
        /// Источник платежа (уличный киоск, POS, LiqPay, etc)
        /// </summary>
        [DataMember]
        public PaymentSource PaymentSource { get; set; }

        /// <summary>
        /// Чек для отображения на киоске
        /// </summary>
        [DataMember]
        public string Receipt { get; set; }
        /// <summary>
        /// PaymentSystemId and ExternalId are left out of serialized data when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long? PaymentSystemId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string? ExternalId { get; set; }

        /// <summary>
        /// Satisfies IIdentifier with PayID; it is not serialized.
        /// </summary>
        public long Id => PayID;
        /// <summary>
        /// NFCCardNumber, FinTelNumber and OtpCode are left out of serialized data when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string NFCCardNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string FinTelNumber { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string OtpCode { get; set; }

        /// <summary>
        /// Each of these confirmation values is nullable and left out when null, so an unset value
        /// and an explicit null read the same after a round trip.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? ConfirmDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? OtpGenerateDate { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int? ConfirmMethod { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool? NeedEnterEmail { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool? AllowEditSum { get; set; }
        /// <summary>
        /// Has no DataMember, so it is never serialized and reads false after deserialization.
        /// </summary>
        public bool IsFraud { get; set; }
        /// <summary>
        /// Unlike the optional members around it, PaySource is written even when null.
        /// </summary>
        [DataMember]
        public Nullable<int> PaySource { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string SignCertSn { get; set; }

        /// <summary>
        /// Номер телефона (маска), на который был отправлен OTP или NFC
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ConfirmSourcePhoneNumber { get; set; }

        /// <summary>
        /// Тип номер телефона (маска), на который был отправлен OTP или NFC.
        /// Для OTP это <see cref="DORNENEX.Contract.Kiosk.Enums.PhoneTypeTags"/>
        /// Для NFC это кусок номера телефона 067/073/063/097 (начиная в 7-го символа)
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? ConfirmSourcePhoneType { get; set; }

        /// <summary>
        /// ИД пакета платежей
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long? PaymentBatchId { get; set; }

        /// <summary>
        /// ИД данных пакета платежей
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long? PaymentBatchDataId { get; set; }


        /// <summary>
        /// Left out only when null; false is still written, so false and unknown stay distinct.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? IsPaidBefore { get; set; }

		/// <summary>
		/// Идентификато предыдущего успешного платежа
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
        public long? LastPayId { get; set; }
        /// <summary>
        /// Has no DataMember, so it is never serialized and reads 0 after deserialization.
        /// </summary>
        public int PayMethodTypeId { get; set; }

        /// <summary>
        /// Параметр от шлюза о возможности возврата платежа даже после фискализации
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool AllowRefund { get; set; }

        #endregion
    }
}
