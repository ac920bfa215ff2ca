/*
 * Describes how one template parameter is entered and shown: name, length limit, display and mask
 * patterns, language dictionary ids, sort order, keyboard settings and culture. Serialized state
 * lives in private fields marked for both Json (short names) and data contract, and public
 * properties wrap them. Desc, Template, Keyboard and KeyboardLang are data-contract only. Ordering
 * uses SortOrder, equality and hashing use ParamId, and Copy gives a shallow duplicate.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Garvifen.BusinessObjects.Templates;

namespace Garvifen.BusinessObjects.Payments
{
    [DataContract(Name = "PaymentTemplateParams", Namespace = "")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PaymentTemplateParams : IComparable
    {
        /// <summary>
        /// Json is opt-in for this class, so only members with JsonProperty are written. The
        /// data-contract member names are the field names, such as paramId, not the property names.
        /// </summary>
        [JsonProperty("i")]
        [DataMember]
        private int? paramId;

        /// <summary>
        /// From here on EmitDefaultValue is false. Null strings, zero numbers and false flags are
        /// left out of data-contract output and read back as defaults. paramId, above, is written
        /// even when null.
        /// </summary>
        [JsonProperty("n")]
        [DataMember(EmitDefaultValue = false)]
        private string paramName;

        [JsonProperty("mc")]
        [DataMember(EmitDefaultValue = false)]
        private int maxChars;

        [JsonProperty("dp")]
        [DataMember(EmitDefaultValue = false)]
        private string displayPattern;

        [JsonProperty("pm")]
        [DataMember(EmitDefaultValue = false)]
        private string processMask;

        [JsonProperty("cm")]
        [DataMember(EmitDefaultValue = false)]
        private string completeMask;

        [JsonProperty("fm")]
        [DataMember(EmitDefaultValue = false)]
        private string fullMask;

        [JsonProperty("sd")]
        [DataMember(EmitDefaultValue = false)]
        private decimal servLangDictId;

        [JsonProperty("qd")]
        [DataMember(EmitDefaultValue = false)]
        private decimal questLangDictId;

        [JsonProperty("so")]
        [DataMember(EmitDefaultValue = false)]
        private int sortOrder;

        [JsonProperty("kt")]
        [DataMember(EmitDefaultValue = false)]
        private string keyboardType;

        [JsonProperty("as")]
        [DataMember(EmitDefaultValue = false)]
        private bool autoShift;

        [JsonProperty("cl")]
        [DataMember(EmitDefaultValue = false)]
        private bool capsLocked;

        [JsonProperty("cn")]
        [DataMember(EmitDefaultValue = false)]
        private string cultureName;

        /// <summary>
        /// Returns the raw name, which may be null.
        /// </summary>
        public override string ToString()
        {
            return paramName;
        }

        /// <summary>
        /// Parameters sort by ascending SortOrder. Equal orders compare as 0 even when ParamId
        /// differs, and a non-matching or null argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PaymentTemplateParams)
            {
                PaymentTemplateParams templateParams = obj as PaymentTemplateParams;
                return this.sortOrder.CompareTo(templateParams.SortOrder);
            }
            throw new ArgumentException("Object is not a Currency");
        }

        public override int GetHashCode()
        {
            // A null ParamId hashes like 0; equal objects still share a hash.
            return ParamId ?? 0;
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null)
                return false;
            PaymentTemplateParams templateParams = obj as PaymentTemplateParams;
            // Nullable Equals treats two null ids as equal, so all parameters without an id are
            // equal to each other.
            return templateParams == null ? false : this.ParamId.Equals(templateParams.ParamId);
        }
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int? ParamId
        {
            // Setting ParamId changes Equals and GetHashCode results, so don't change it while the
            // object is a key in a hash set or dictionary.
            get { return paramId; }
            set { paramId = value; }
        }
        /// <summary>
        /// Наименование параметра
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
            set { paramName = value; }
        }
        /// <summary>
        /// Максимальное количество символов
        /// </summary>
        public int MaxChars
        {
            get { return maxChars; }
            set { maxChars = value; }
        }
        /// <summary>
        /// Шаблон отображения
        /// </summary>
        public string DisplayPattern
        {
            get { return displayPattern; }
            set { displayPattern = value; }
        }
        /// <summary>
        /// Маска обработки
        /// </summary>
        public string ProcessMask
        {
            get { return processMask; }
            set { processMask = value; }
        }
        /// <summary>
        /// Маска завершения
        /// </summary>
        public string CompleteMask
        {
            get { return completeMask; }
            set { completeMask = value; }
        }
        /// <summary>
        /// Маска очистки
        /// </summary>
        public string FullMask
        {
            get { return fullMask; }
            set { fullMask = value; }
        }
        /// <summary>
        /// Идентификатор наименования параметра
        /// </summary>
        public decimal ServLangDictId
        {
            get { return servLangDictId; }
            set { servLangDictId = value; }
        }
        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public int SortOrder
        {
            // Changing SortOrder moves the object's place in sorted order; sorted collections are
            // not told of the change.
            get { return sortOrder; }
            set { sortOrder = value; }
        }
        /// <summary>
        /// Имя клавиатуры
        /// </summary>
        public string KeyboardType
        {
            get { return keyboardType; }
            set { keyboardType = value; }
        }
        /// <summary>
        /// Идентификатор назначения параметра
        /// </summary>
        public decimal QuestLangDictId
        {
            get { return questLangDictId; }
            set { questLangDictId = value; }
        }
        /// <summary>
        /// Авто-переключение регистра
        /// </summary>
        public bool AutoShift
        {
            get { return autoShift; }
            set { autoShift = value; }
        }
        /// <summary>
        /// Caps преключен
        /// </summary>
        public bool CapsLocked
        {
            get { return capsLocked; }
            set { capsLocked = value; }
        }        
        /// <summary>
        /// Culture name
        /// </summary>
        public string CultureName
        {
            get { return cultureName; }
            set { cultureName = value; }
        }
        /// <summary>
        /// Описание URI
        /// </summary>
        [DataMember]
        public string Desc { get; set; }

        /// <summary>
        /// Template, like Desc and the keyboard members, has no JsonProperty, so the opt-in Json
        /// serializer skips it.
        /// </summary>
        [DataMember]
        public PaymentTemplate Template { get; set; }
        /// <summary>
        /// ID клавиатуры
        /// </summary>
        [DataMember]
        public KeyValuePair<int, string> Keyboard { get; set; }

        /// <summary>
        /// Язык клавиатуры
        /// </summary>
        [DataMember]
        public int? KeyboardLang { get; set; }

        /// <summary>
        /// Создаем копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public PaymentTemplateParams Copy()
        {
            // MemberwiseClone copies field by field. Value fields and the Keyboard pair are
            // copied, and strings are shared but immutable. Template refers to the same object as
            // in the source, so changes made to it show in both.
            return this.MemberwiseClone() as PaymentTemplateParams;
        }
    }
}
