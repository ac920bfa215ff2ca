/*
 * Pairs a service ID with a hash string for DataContract transfer. ToString gives "12 - #ab" for
 * ID 12 and hash "ab".
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
	[DataContract(Namespace = "", Name = "ServiceInfoHash")]
	public class ServiceInfoHash
	{
		[DataMember]
		public int ServiceId { get; set; }

		[DataMember]
		public string ServiceHash { get; set; }

		public ServiceInfoHash()
		{
		}

		public ServiceInfoHash(
			int serviceId,
			string serviceHash)
		{
			ServiceId = serviceId;
			ServiceHash = serviceHash;
		}

		public override string ToString()
		{
			return string.Format("{0} - #{1}", ServiceId, ServiceHash);
		}
	}
}
