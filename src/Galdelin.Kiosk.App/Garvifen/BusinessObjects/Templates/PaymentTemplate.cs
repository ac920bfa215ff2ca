/*
 * Holds one saved payment template: payer and recipient details, a parameter list, search keys, an
 * optional service link, an amount formula and named variable values. Two serializers write the
 * same private fields. Newtonsoft.Json uses OptIn serialization, so it reads only members marked
 * JsonProperty and writes them under the short keys shown. The data contract serializer reads the
 * DataMember fields under their field names. The public properties only pass values through to
 * those fields, so they are not serialized themselves, except IsPredefined, which carries both
 * attributes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Garvifen.BusinessObjects.Payments;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Templates
{
    /// <summary>
    /// Типографский шаблон платежки
    /// Платежка - модель 
    /// Для типографских моделей платежек 
    /// </summary>
    [DataContract(Name = "PaymentTemplate", Namespace = "")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PaymentTemplate
    {
        /// <summary>
        /// Id is written in the data contract output even when it is 0, because EmitDefaultValue
        /// keeps its default of true.
        /// </summary>
        [JsonProperty("i")]
        [DataMember] private int _id;

        [JsonProperty("n")]
        [DataMember(EmitDefaultValue = false)]
        private string _templateName;

        [JsonProperty("pn")]
        [DataMember(EmitDefaultValue = false)]
        private string _payerName;

        [JsonProperty("rn")]
        [DataMember(EmitDefaultValue = false)]
        private string _recipientName;

        [JsonProperty("ro")]
        [DataMember(EmitDefaultValue = false)]
        private string _recipientOkpo;

        [JsonProperty("bm")]
        [DataMember(EmitDefaultValue = false)]
        private string _bankMfo;

        [JsonProperty("an")]
        [DataMember(EmitDefaultValue = false)]
        private string _accountNumber;

        [JsonProperty("td")]
        [DataMember(EmitDefaultValue= false)]
        private string _tranDest;

        /// <summary>
        /// The initializer gives a new template, and one built by Newtonsoft.Json through the
        /// constructor, an empty list. The data contract serializer creates objects without running
        /// initializers, so a template read that way without parameters has null here.
        /// </summary>
        [JsonProperty("tp")]
        [DataMember(EmitDefaultValue = false)]
        private List<PaymentTemplateParams> _templateParams = new List<PaymentTemplateParams>();

        [JsonProperty("sk")]
        [DataMember(EmitDefaultValue = false)]
        private string _searchKeys;

        /// <summary>
        /// This field and _amountFormula are written in the data contract output even when null,
        /// unlike the other strings, which are left out when null.
        /// </summary>
        [JsonProperty("si")]
        [DataMember(EmitDefaultValue = true)]
        private int? _serviceId;

        [JsonProperty("af")]
        [DataMember(EmitDefaultValue = true)]
        private string _amountFormula;

        [JsonProperty("vd")]
        [DataMember(EmitDefaultValue = false)]
        private Dictionary<string, string> variablesData = new Dictionary<string, string>();


        /// <summary>
        /// метод преобразует в строку
        /// </summary>
        public override string ToString()
        {
            return _templateName;
        }


        /// <summary>
        /// метод вычисляет hashcode - переопределение 
        /// </summary>
        /// <returns>hashcode</returns>
        public override int GetHashCode()
        {
            // The hash depends on Id alone. Changing Id while the template is in a hash set or is
            // a dictionary key means it can no longer be found there.
            return Id.GetHashCode();
        }


        public int Id { get { return _id; } set { _id = value; } }

        public string TemplateName { get { return _templateName; } set { _templateName = value; } }
        
        /// <summary>
        /// Name and TemplateName read and write the same field.
        /// </summary>
        public string Name { get { return _templateName; } set { _templateName = value; } }

        public string PayerName { get { return _payerName; } set { _payerName = value; } }

        public string RecipientName { get { return _recipientName; } set { _recipientName = value; } }

        public string RecipientOkpo { get { return _recipientOkpo; } set { _recipientOkpo = value; } }

        public string BankMfo { get { return _bankMfo; } set { _bankMfo = value; } }

        public string AccountNumber { get { return _accountNumber; } set { _accountNumber = value; } }

        public string TranDest { get { return _tranDest; } set { _tranDest = value; } }
        
        public List<PaymentTemplateParams> TemplateParams { get { return _templateParams; } set { _templateParams = value; } }

        public string SearchKeys { get { return _searchKeys; } set { _searchKeys = value; } }

        public int? ServiceId { get { return _serviceId; } set { _serviceId = value; } }

        public string AmountFormula { get { return _amountFormula; } set { _amountFormula = value; } }

        public Dictionary<string, string> VariablesData { get { return variablesData; } set { variablesData = value; } }

        [JsonProperty("ip")]
        [DataMember(EmitDefaultValue = true)]
        public bool IsPredefined { get; set; }
    }
}
