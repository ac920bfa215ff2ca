using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
	/// <summary>
	/// Класс описывает обьект для подстановки значений в поля ввода параметров платежа
	/// </summary>
	[DataContract(Name = "AutoCompleteValues", Namespace = "")]
	[JsonObject(MemberSerialization.OptIn)]
    public class AutoCompleteValues
    {
		/// <summary>
		/// Id подстановки 
		/// </summary>
		[DataMember]
        [JsonProperty("i")]
        public string? Id { get; set; }
        
		/// <summary>
		/// Наименование на украинском
		/// </summary>
		[DataMember]
        [JsonProperty("nu")]
        public string? NameUa { get; set; }
        
		/// <summary>
		/// Наименование на русском
		/// </summary>
		[DataMember]
        [JsonProperty("nr")]
        public string? NameRu { get; set; }
        
		/// <summary>
		/// Наименование на английском
		/// </summary>
		[DataMember]
        [JsonProperty("ne")]
        public string? NameEn { get; set; }
        
		/// <summary>
		/// Описание для чего предназначена эта строка
		/// </summary>
		[DataMember]
        [JsonProperty("d")]
        public string? Description { get; set; }
    }
}
