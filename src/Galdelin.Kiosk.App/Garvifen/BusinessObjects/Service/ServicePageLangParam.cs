/*
 * Holds one localized text value, keyed by language ID, dictionary ID, an optional service ID and
 * a sub-item, and serialized through its snake-case private fields. The debugger shows it as
 * dictionary ID and value. It defines no equality or ordering of its own, so instances compare by
 * reference.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[Serializable]
	[DataContract(Namespace = "", Name = "ServicePageLangParam")]
	[DebuggerDisplay("{LangDictID} - {Value}")]
	public class ServicePageLangParam
	{
		/// <summary>
		/// Because EmitDefaultValue is false, a zero lang_id or lang_dict_id is left out when
		/// written and reads back as 0.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		private int lang_id;
		[DataMember(EmitDefaultValue = false)]
		private int lang_dict_id;
		[DataMember(EmitDefaultValue = false)]
		private int? lang_serv_id;
		[DataMember(EmitDefaultValue = false)]
		private string sub_item;
		[DataMember(EmitDefaultValue = false)]
		private string value;

		public ServicePageLangParam()
		{
		}

		public ServicePageLangParam(
			int lang_id,
			int lang_dict_id,
			int? lang_serv_id,
			string sub_item,
			string value)
		{
			this.lang_id = lang_id;
			this.lang_dict_id = lang_dict_id;
			this.lang_serv_id = lang_serv_id;
			this.sub_item = sub_item;
			this.value = value;
		}

		public int LangID
		{
			get
			{
				return lang_id;
			}
			set
			{
				lang_id = value;
			}
		}

		public int LangDictID
		{
			get
			{
				return lang_dict_id;
			}
			set
			{
				lang_dict_id = value;
			}
		}

		public int? LangServID
		{
			get
			{
				return lang_serv_id;
			}
			set
			{
				lang_serv_id = value;
			}
		}

		public string SubItem
		{
			get
			{
				return sub_item;
			}
			set
			{
				sub_item = value;
			}
		}

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}
	}
}
