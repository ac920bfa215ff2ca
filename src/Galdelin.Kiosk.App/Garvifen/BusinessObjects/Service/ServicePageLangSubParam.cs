/*
 * Holds one dictionary entry's texts in three slots, ukr, rus and eng, each with an optional ID, a
 * default value and a value. ToString shows the ukr slot: ukrServiceLangValue when it is
 * non-empty, otherwise UkrServiceLangDefValue. Ordering and equality both key on langDictId, a
 * decimal. Every field is a DataMember and is also tagged ObjectLogger, with langDictId as the
 * search key.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[DataContract(Namespace = "", Name = "ServicePageLangSubParam")]
	public class ServicePageLangSubParam : IComparable
	{
		[ObjectLogger(SearchKey = true)]
		[DataMember]
		private decimal langDictId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string subName;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int? ukrServLangId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string ukrServiceLangDefValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string ukrServiceLangValue;
		/// <summary>
		/// The rus and eng slots repeat the ukr layout of optional ID, default text and current
		/// text. ToString reads neither of them.
		/// </summary>
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int? rusServiceLangId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string rusServiceLangDefValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string rusServiceLangValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int? engServiceLangId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string engServiceLangDefValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string engServiceLangValue;

		public ServicePageLangSubParam()
		{
		}

		public ServicePageLangSubParam(
			decimal langDictId,
			string subName,
			int? ukrServLangId,
			string ukrServiceLangDefValue,
			string ukrServiceLangValue,
			int? rusServiceLangId,
			string rusServiceLangDefValue,
			string rusServiceLangValue,
			int? engServiceLangId,
			string engServiceLangDefValue,
			string engServiceLangValue)
		{
			this.langDictId = langDictId;
			this.subName = subName;
			// This line goes through the UkrServLangId property while the other fields are set
			// directly. The setter only assigns, so the result is the same.
			this.UkrServLangId = ukrServLangId;
			this.ukrServiceLangDefValue = ukrServiceLangDefValue;
			this.ukrServiceLangValue = ukrServiceLangValue;
			this.rusServiceLangId = rusServiceLangId;
			this.rusServiceLangDefValue = rusServiceLangDefValue;
			this.rusServiceLangValue = rusServiceLangValue;
			this.engServiceLangId = engServiceLangId;
			this.engServiceLangDefValue = engServiceLangDefValue;
			this.engServiceLangValue = engServiceLangValue;
		}

		public override string ToString()
		{
			// A null value with default "A" gives "A". A value of "B" gives "B" whatever the
			// default.
			return !string.IsNullOrEmpty(ukrServiceLangValue) ? ukrServiceLangValue : UkrServiceLangDefValue;
		}

		public override int GetHashCode()
		{
			return langDictId.GetHashCode();
		}

		/// <summary>
		/// Compares decimals by numeric value, so IDs 2.0 and 2 order as equal. A null or foreign
		/// argument throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ServicePageLangSubParam)
			{
				ServicePageLangSubParam p = obj as ServicePageLangSubParam;
				return LangDictId.CompareTo(p.LangDictId);
			}
			throw new ArgumentException("Object is not a ServicePageLangSubParam");
		}

		/// <summary>
		/// A null or differently typed argument returns false here, unlike CompareTo, which throws.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			ServicePageLangSubParam p = obj as ServicePageLangSubParam;
			if (p == null)
			{
				return false;
			}
			// Decimal == compares numeric value, so 5 and 5.00 match.
			return langDictId == p.langDictId;
		}

		public string SubName
		{
			get
			{
				return subName;
			}
			set
			{
				subName = value;
			}
		}

		public decimal LangDictId
		{
			get
			{
				return langDictId;
			}
			set
			{
				langDictId = value;
			}
		}

		public int? UkrServLangId
		{
			get
			{
				return ukrServLangId;
			}
			set
			{
				ukrServLangId = value;
			}
		}

		public string UkrServiceLangDefValue
		{
			get
			{
				return ukrServiceLangDefValue;
			}
			set
			{
				ukrServiceLangDefValue = value;
			}
		}

		public string UkrServiceLangValue
		{
			get
			{
				return ukrServiceLangValue;
			}
			set
			{
				ukrServiceLangValue = value;
			}
		}

		public int? RusServiceLangId
		{
			get
			{
				return rusServiceLangId;
			}
			set
			{
				rusServiceLangId = value;
			}
		}

		public string RusServiceLangDefValue
		{
			get
			{
				return rusServiceLangDefValue;
			}
			set
			{
				rusServiceLangDefValue = value;
			}
		}

		public string RusServiceLangValue
		{
			get
			{
				return rusServiceLangValue;
			}
			set
			{
				rusServiceLangValue = value;
			}
		}

		public int? EngServiceLangId
		{
			get
			{
				return engServiceLangId;
			}
			set
			{
				engServiceLangId = value;
			}
		}

		public string EngServiceLangDefValue
		{
			get
			{
				return engServiceLangDefValue;
			}
			set
			{
				engServiceLangDefValue = value;
			}
		}

		public string EngServiceLangValue
		{
			get
			{
				return engServiceLangValue;
			}
			set
			{
				engServiceLangValue = value;
			}
		}
	}
}
