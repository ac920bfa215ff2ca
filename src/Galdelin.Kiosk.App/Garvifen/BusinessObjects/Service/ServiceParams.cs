/*
 * Carries one parameter value for a service page: its ID, optional parent ID, type, name, string
 * value, decimal value and attached Multimedia. All fields are snake-case private DataMembers with
 * EmitDefaultValue = false, so zero IDs and types and null values are left out when written.
 * ToString gives "ID:12 | Title" for ID 12 named Title.
 */
using System;
using System.Runtime.Serialization;
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.Service
{
	[Serializable]
	[DataContract(Namespace = "", Name = "ServiceParams")]
	public class ServiceParams
	{
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string param_subitem;
		/// <summary>
		/// ObjectLogger flags page_param_id as the search key. The class defines no equality or
		/// ordering, so instances compare by reference.
		/// </summary>
		[ObjectLogger(SearchKey = true)]
		[DataMember(EmitDefaultValue = false)]
		private int page_param_id;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int? parent_page_param_id;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int page_param_type;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string page_param_name;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string varchar_value;
		/// <summary>
		/// Unlike page_param_type, number_value is nullable, so null and 0 stay distinct and a 0
		/// here is still written.
		/// </summary>
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private decimal? number_value;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private Multimedia multimedia;
		
		public string ParamSubitem
		{
			get
			{
				return param_subitem;
			}
			set
			{
				param_subitem = value;
			}
		}
		
		public int PageParamId
		{
			get
			{
				return page_param_id;
			}
			set
			{
				page_param_id = value;
			}
		}
		
		public int? ParentPageParamId
		{
			get
			{
				return parent_page_param_id;
			}
			set
			{
				parent_page_param_id = value;
			}
		}
		
		public int PageParamType
		{
			get
			{
				return page_param_type;
			}
			set
			{
				page_param_type = value;
			}
		}
		
		public string PageParamName
		{
			get
			{
				return page_param_name;
			}
			set
			{
				page_param_name = value;
			}
		}
		
		public string VarcharValue
		{
			get
			{
				return varchar_value;
			}
			set
			{
				varchar_value = value;
			}
		}
		
		public decimal? NumberValue
		{
			get
			{
				return number_value;
			}
			set
			{
				number_value = value;
			}
		}
		
		public Multimedia Multimedia
		{
			get
			{
				return multimedia;
			}
			set
			{
				multimedia = value;
			}
		}

		public override string ToString()
		{
			return string.Format("ID:{0} | {1}", PageParamId, PageParamName);
		}
	}
}
