/*
 * Describes a service group in a hierarchy through a nullable parent group ID. CompareTo orders by
 * ServicesGroupsId and breaks ties on the parent ID, treating a missing parent as -1. A root group
 * therefore sorts before a child of group 0 that has the same ID. Equals and GetHashCode use
 * ServicesGroupsId only, so the parent does not affect equality.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	/// <summary>
	/// Сервисная группа
	/// </summary>
	[DataContract(Namespace = "", Name = "ServicesGroups")]
	public class ServicesGroups : IComparable, IEquatable<ServicesGroups>
	{
		public ServicesGroups()
		{
		}
		
		/// <summary>
		/// идентификатор группы
		/// </summary>
		[ObjectLogger(SearchKey = true)]
		[DataMember]
		public decimal ServicesGroupsId {get;set;}
		/// <summary>
		/// идентификатор родительской группы
		/// </summary>
		[DataMember]
		public decimal? ParentServicesGroupsId {get;set;}
		/// <summary>
		/// наименование группы
		/// </summary>
		[DataMember]
		public string ServicesGroupsName {get;set;}
		
		/// <summary>
		/// Сравнить с другой сервисной группой
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ServicesGroups)
			{
				ServicesGroups byGroup = obj as ServicesGroups;
				int result = ServicesGroupsId.CompareTo(byGroup.ServicesGroupsId);

				if (result == 0)
					result = ParentServicesGroupsId.GetValueOrDefault(decimal.MinusOne)
						.CompareTo(byGroup.ParentServicesGroupsId.GetValueOrDefault(decimal.MinusOne));
				
				return result;
			}
			else
			{
				throw new ArgumentException("Object is not a ServicesGroups");
			}
		}

		public override string ToString()
		{
			return ServicesGroupsName;
		}
		
		public bool Equals(ServicesGroups other)
		{
			return this.ServicesGroupsId.Equals(other.ServicesGroupsId);
		}
		
		public override bool Equals(object obj)
		{
			// A null argument yields false through base.Equals. An object of another type also
			// yields false.
			if (obj == null)
				return base.Equals(obj);

			if (!(obj is ServicesGroups))
				return false;
			else
				return Equals(obj as ServicesGroups);
		}
		
		public override int GetHashCode() 
		{		      
			return ServicesGroupsId.GetHashCode(); 
		}
	}
}
