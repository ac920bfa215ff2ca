/*
 * Holds one setting entry made of an ID, a type, a name and a sort order. The private fields are
 * the DataContract members, so the serialized names are the field names. CompareTo and Equals both
 * use settingId alone and never SettingSortOrder. Copy returns a member-wise clone, which copies
 * every value because the fields are ints and an immutable string.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[DataContract(Namespace = "", Name = "ServiceOuterCommissionSettings")]
	public class ServiceOuterCommissionSettings : IComparable
	{
		[DataMember]
		private int settingId;
		[DataMember]
		private int settingType;
		[DataMember]
		private string settingName;
		[DataMember]
		private int settingSortOrder;
		
		public ServiceOuterCommissionSettings()
		{
		}
		
		public ServiceOuterCommissionSettings(
			int settingId,
			int settingType,
			string settingName,
			int settingSortOrder)
		{
			this.settingId = settingId;
			this.settingType = settingType;
			this.settingName = settingName;
			this.settingSortOrder = settingSortOrder;
		}
		
		public override string ToString()
		{
			return SettingName;
		}
		
		/// <summary>
		/// A null argument or any other type fails the is check and throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ServiceOuterCommissionSettings)
			{
				ServiceOuterCommissionSettings p = obj as ServiceOuterCommissionSettings;
				return settingId.CompareTo(p.settingId);
			}
			throw new ArgumentException("Object is not a ServiceOuterCommissionSettings");
		}
		
		public override int GetHashCode()
		{
			return settingId.GetHashCode();
		}
		
		/// <summary>
		/// Two instances with the same settingId are equal even when their name, type or sort order
		/// differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			ServiceOuterCommissionSettings p = obj as ServiceOuterCommissionSettings;
			if (p == null)
			{
				return false;
			}
			return settingId == p.settingId;
		}
		
		public int SettingId
		{
			get
			{
				return settingId;
			}
			set
			{
				settingId = value;
			}
		}
		
		public int SettingType
		{
			get
			{
				return settingType;
			}
			set
			{
				settingType = value;
			}
		}
		
		public string SettingName
		{
			get
			{
				return settingName;
			}
			set
			{
				settingName = value;
			}
		}
		
		public int SettingSortOrder
		{
			get
			{
				return settingSortOrder;
			}
			set
			{
				settingSortOrder = value;
			}
		}
		
		public ServiceOuterCommissionSettings Copy()
		{
			return MemberwiseClone() as ServiceOuterCommissionSettings;
		}
	}
}
