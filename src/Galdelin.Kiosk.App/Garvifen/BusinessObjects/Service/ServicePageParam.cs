/*
 * Holds one page parameter with its string and decimal values and their defaults, plus a parent
 * link that forms a tree. Sort turns a flat list into tree rows. It first adds one synthetic
 * header row for each sub-name found on top-level parameters. It then gives every parameter an
 * ItemId and a ParentItemId so that each row nests under its parent or its header. Ordering and
 * equality key on pageParamId, and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[DataContract(Namespace = "", Name = "ServicePageParam")]
	public class ServicePageParam : IComparable, ICloneable
	{
		/// <summary>
		/// Neither constructor sets itemId or parentItemId. Sort fills them in.
		/// </summary>
		[ObjectLogger]
		[DataMember]
		private string itemId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string parentItemId;
		[ObjectLogger(SearchKey = true)]
		[DataMember]
		private int pageParamId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private int? parentPageParamId;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string pageParamName;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string pageParamSubName;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private decimal pageParamType;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string stringValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private decimal? decimalValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private string defaultStringValue;
		[ObjectLogger]
		[DataMember(EmitDefaultValue = false)]
		private decimal? defaultDecimalValue;
		
		public ServicePageParam()
		{
		}
		
		public ServicePageParam(
			int pageParamId,
			int? parentPageParamId,
			string pageParamName,
			decimal pageParamType,
			string stringValue,
			decimal? decimalValue,
			string defaultStringValue,
			decimal? defaultDecimalValue,
			string pageParamSubName)
		{
			this.pageParamId = pageParamId;
			this.parentPageParamId = parentPageParamId;
			this.pageParamName = pageParamName;
			this.pageParamType = pageParamType;
			this.stringValue = stringValue;
			this.decimalValue = decimalValue;
			this.defaultStringValue = defaultStringValue;
			this.defaultDecimalValue = defaultDecimalValue;
			this.pageParamSubName = pageParamSubName;
		}

		public override string ToString()
		{
			return PageParamName;
		}
		
		/// <summary>
		/// A null or non-ServicePageParam argument throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ServicePageParam)
			{
				ServicePageParam p = obj as ServicePageParam;
				return PageParamId.CompareTo(p.PageParamId);
			}
			throw new ArgumentException("Object is not a ServicePageParam");
		}
		
		public override int GetHashCode()
		{
			return pageParamId.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}
			ServicePageParam p = obj as ServicePageParam;
			if( p == null)
			{
				return false;
			}
			return pageParamId == p.pageParamId;
		}
		
		/// <summary>
		/// The copy shares every field value. All fields are value types or strings, so changing
		/// the copy's properties leaves the original unchanged.
		/// </summary>
		public object Clone()
		{
			return (ServicePageParam)MemberwiseClone();
		}
		
		/// <summary>
		/// Changes the passed parameters in place by overwriting their ItemId and ParentItemId.
		/// Returns a new list with the headers first, then the inputs in their original order.
		/// </summary>
		public static List<ServicePageParam> Sort(List<ServicePageParam> obj)
		{
			List<ServicePageParam> list = new List<ServicePageParam>();
			// Headers depend only on the sub-name, so the Exists check below keeps one header per
			// sub-name. For example, parameters 5 and 7 that both have sub-name "A" and no parent
			// produce a single header with ItemId "SUB.A" and name "A".
			foreach (ServicePageParam items in obj
				.Where(o => !string.IsNullOrEmpty(o.PageParamSubName) && !o.ParentPageParamId.HasValue)
				.Distinct()
				.ToList())
			{
				ServicePageParam pr = new ServicePageParam
				{
					ItemId = string.Format("SUB.{0}", items.PageParamSubName),
					PageParamName = items.PageParamSubName
				};
				if (!list.Exists((ServicePageParam o) => o.ItemId == string.Format("SUB.{0}", items.PageParamSubName)))
				{
					list.Add(pr);
				}
			}
			foreach (ServicePageParam item in obj)
			{
				// Without a sub-name the ItemId is the ID alone, such as "5". With sub-name "A" it
				// becomes "5.A".
				item.ItemId = (string.IsNullOrEmpty(item.PageParamSubName) ? item.PageParamId.ToString() : string.Format("{0}.{1}", item.PageParamId, item.PageParamSubName));
				// ParentItemId follows the same scheme. With no sub-name it is the parent ID, or
				// null for a root. With sub-name "A" it is "3.A" for parent 3, or "SUB.A" for a
				// top-level parameter, which places that row under the header built above.
				item.ParentItemId = (string.IsNullOrEmpty(item.PageParamSubName) ? (item.ParentPageParamId.HasValue ? item.ParentPageParamId.ToString() : null) : (item.ParentPageParamId.HasValue ? string.Format("{0}.{1}", item.ParentPageParamId, item.PageParamSubName) : string.Format("SUB.{0}", item.PageParamSubName)));
				list.Add(item);
			}
			return list;
		}
		
		public string ItemId
		{
			get
			{
				return itemId;
			}
			set
			{
				itemId = value;
			}
		}
		
		public string ParentItemId
		{
			get
			{
				return parentItemId;
			}
			set
			{
				parentItemId = value;
			}
		}
		
		public string PageParamSubName
		{
			get
			{
				return pageParamSubName;
			}
			set
			{
				pageParamSubName = value;
			}
		}

		public int PageParamId
		{
			get
			{
				return pageParamId;
			}
			set
			{
				pageParamId = value;
			}
		}
		
		public int? ParentPageParamId
		{
			get
			{
				return parentPageParamId;
			}
			set
			{
				parentPageParamId = value;
			}
		}
		
		public string PageParamName
		{
			get
			{
				return pageParamName;
			}
			set
			{
				pageParamName = value;
			}
		}
		
		public decimal PageParamType
		{
			get
			{
				return pageParamType;
			}
			set
			{
				pageParamType = value;
			}
		}
		
		public string StringValue
		{
			get
			{
				return stringValue;
			}
			set
			{
				stringValue = value;
			}
		}
		
		public decimal? DecimalValue
		{
			get
			{
				return decimalValue;
			}
			set
			{
				decimalValue = value;
			}
		}

		public string DefalutStringValue
		{
			get
			{
				return defaultStringValue;
			}
			set
			{
				defaultStringValue = value;
			}
		}
		
		public decimal? DefalutDecimalValue
		{
			get
			{
				return defaultDecimalValue;
			}
			set
			{
				defaultDecimalValue = value;
			}
		}
	}
}
