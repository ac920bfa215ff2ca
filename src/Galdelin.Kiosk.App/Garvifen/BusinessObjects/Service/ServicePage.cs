/*
 * Describes a page by ID, name and entry page, serialized through its private fields. CompareTo
 * and Equals both key on pageId alone, so pages sort by ID and two pages with the same ID are
 * equal whatever their names. ToString returns PageName, which may be null.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[Serializable]
	[DataContract(Namespace = "", Name = "ServicePage")]
	public class ServicePage : IComparable
	{
		[ObjectLogger(SearchKey = true)]
		[DataMember]
		private int pageId;
		/// <summary>
		/// With EmitDefaultValue = false, pageName and entryPage are left out of the output when
		/// null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		private string pageName;
		[DataMember(EmitDefaultValue = false)]
		private string entryPage;
		
		public ServicePage()
		{
		}
		
		public ServicePage(
			int pageId,
			string pageName,
			string entryPage)
		{
			this.pageId = pageId;
			this.pageName = pageName;
			this.entryPage = entryPage;
		}
		
		public override string ToString()
		{
			return PageName;
		}
		
		/// <summary>
		/// A null or non-ServicePage argument throws ArgumentException rather than sorting first.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ServicePage)
			{
				ServicePage p = obj as ServicePage;
				return PageId.CompareTo(p.PageId);
			}
			throw new ArgumentException("Object is not a ServicePage");
		}
		
		public override int GetHashCode()
		{
			return pageId.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}
			ServicePage p = obj as ServicePage;
			if( p == null)
			{
				return false;
			}
			return pageId == p.PageId;
		}
		
		public int PageId
		{
			get
			{
				return pageId;
			}
			set
			{
				pageId = value;
			}
		}
		
		public string PageName
		{
			get
			{
				return pageName;
			}
			set
			{
				pageName = value;
			}
		}

		public string EntryPage
		{
			get
			{
				return entryPage;
			}
			set
			{
				entryPage = value;
			}
		}
	}
}
