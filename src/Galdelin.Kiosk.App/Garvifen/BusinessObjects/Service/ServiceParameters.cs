/*
 * Plain container that pairs a service's ID and name with a list of parameter strings.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Service
{
	public class ServiceParameters
	{
		public int ServiceID { get; set; }

		public string ServiceName { get; set; }

		public List<string> Parameters { get; set; }
	}
}
