/*
 * Wraps either a service or a button as one list entry and gives both a common ID, name and text
 * form. ID, Name and ToString all check Service first and fall back to ButtonInfo, so an entry
 * that has both reports the service. PayCommissions returns CommissionsOverride when that list
 * holds any item, and otherwise returns the serialized payCommissions list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Garvifen.Common.BusinessObjects;

namespace Garvifen.BusinessObjects.Service
{
	[Serializable]
	[DataContract(Namespace = "", Name = "ServiceInfo")]
	public class ServiceInfo
	{
		[XmlElement("Service")]
		[DataMember(EmitDefaultValue = false)]
		private Garvifen.BusinessObjects.Service.Service service;
		[XmlIgnore]
		[DataMember(EmitDefaultValue = false)]
		[Obsolete]
		private List<Commission> commissions;
		[DataMember(EmitDefaultValue = false, Name = "PayCommissions")]
		[XmlIgnore]
		[Obsolete]
		public List<Commission> payCommissions;
		
		/// <summary>
		/// IsEnabled, IsNewService, PaymentCount and CommissionsOverride have no DataMember
		/// attribute, so DataContractSerializer neither writes nor restores them. IsEnabled starts
		/// as true.
		/// </summary>
		public bool IsEnabled { get; set; } = true;
		
		/// <summary>
		/// DataContractSerializer does not run this constructor, so lists missing from the data
		/// stay null after reading.
		/// </summary>
		public ServiceInfo()
		{
			Commissions = new List<Commission>();
			PayCommissions = new List<Commission>();
		}
		
		public override string ToString()
		{
			if (Service != null)
			{
				return string.Format("Service: {0}", Service.ServiceID);
			}
			if (ButtonInfo != null)
			{
				return string.Format("Button: {0}", ButtonInfo.ID);
			}
			return string.Empty;
		}
		
		public Garvifen.BusinessObjects.Service.Service Service
		{
			get
			{
				return service;
			}
			set
			{
				service = value;
			}
		}
		
		[XmlIgnore]
		[Obsolete]
		public List<Commission> Commissions
		{
			get
			{
				return commissions;
			}
			set
			{
				commissions = value;
			}
		}
		
		public List<Commission> PayCommissions
		{
			get
			{
				// A null or empty override falls through to payCommissions. An override with even
				// one item hides the stored list entirely.
				if (CommissionsOverride?.Any() is not true)
				{
					return payCommissions;
				}

				return CommissionsOverride;
			}
			set
			{
				payCommissions = value;
			}
		}

		[DataMember(EmitDefaultValue = false)]
		public ButtonInfo ButtonInfo { get; set; }

		public string Name
		{
			get
			{
				if (Service == null)
				{
					if (ButtonInfo != null)
					{
						return ButtonInfo.ToString();
					}
					return string.Empty;
				}
				return Service.ToString();
			}
		}
		
		public int ID
		{
			get
			{
				if (Service == null)
				{
					// With neither Service nor ButtonInfo set, the ID is 0.
					return ButtonInfo?.ID ?? 0;
				}
				return Service.ServiceID;
			}
		}

		public bool IsNewService { get; set; }

		public int PaymentCount { get; set; }
		
		public List<Commission> CommissionsOverride { get; set; }
	}
}
