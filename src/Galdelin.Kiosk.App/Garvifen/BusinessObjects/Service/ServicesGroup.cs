/*
 * Describes a group of services, with its entries kept in Items. TopGroup is one shared static
 * instance with ID -1 and a fixed name and description. Ordering and equality key on the group ID,
 * and ToString returns the group name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[Serializable]
	[DataContract(Namespace = "", Name = "ServicesGroup")]
	public class ServicesGroup : IComparable
	{
		/// <summary>
		/// This instance is static and shared, so any change to its Items list is seen everywhere
		/// TopGroup is used.
		/// </summary>
		public static readonly ServicesGroup TopGroup = new ServicesGroup(-1, "Лучшее", "Лучшее");
		
		[ObjectLogger(SearchKey = true)]
		[DataMember]
		private int groupId;
		[DataMember(EmitDefaultValue = false)]
		private string groupName;
		[DataMember(EmitDefaultValue = false)]
		private string groupDescr;
		
		/// <summary>
		/// Items has no DataMember attribute, so DataContractSerializer does not carry it. That
		/// serializer also skips constructors, so a deserialized group has Items set to null.
		/// </summary>
		public List<ServiceInfo> Items { get; set; }

		public ServicesGroup()
		{
			Items = new List<ServiceInfo>();
		}
		
		/// <summary>
		/// Chains to the parameterless constructor so that Items is created before the fields are
		/// set.
		/// </summary>
		public ServicesGroup(int groupId, string groupName, string groupDescr)
			: this()
		{
			this.groupId = groupId;
			this.groupName = groupName;
			this.groupDescr = groupDescr;
		}
		
		public override string ToString()
		{
			return groupName;
		}

		public int CompareTo(object obj)
		{
			if (obj is ServicesGroup)
			{
				ServicesGroup p = obj as ServicesGroup;
				return GroupID.CompareTo(p.GroupID);
			}
			throw new ArgumentException("Object is not a ServicesGroup");
		}

		public override int GetHashCode()
		{
			return groupId.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}
			ServicesGroup p = obj as ServicesGroup;
			if( p == null)
			{
				return false;
			}
			return GroupID == p.GroupID;
		}
		
		public int GroupID
		{
			get
			{
				return groupId;
			}
			set
			{
				groupId = value;
			}
		}
		
		public string GroupName
		{
			get
			{
				return groupName;
			}
			set
			{
				groupName = value;
			}
		}
		
		public string GroupDescription
		{
			get
			{
				return groupDescr;
			}
			set
			{
				groupDescr = value;
			}
		}

		/// <summary>
		/// GroupOnSite is always written, even when false. DetailsForCheckingDuplicates is written
		/// only when not null.
		/// </summary>
		[DataMember]
		public bool GroupOnSite { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string DetailsForCheckingDuplicates { get; set; }
	}
}
