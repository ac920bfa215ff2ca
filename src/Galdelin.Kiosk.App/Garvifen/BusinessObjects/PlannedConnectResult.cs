/*
 * Carries the reply to a scheduled check-in: whether payments may be accepted, an optional
 * description, a command count and a list of technical breaks. All members use EmitDefaultValue =
 * false, so false, 0 and null are left out of the payload and read back as the same defaults.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Service;

namespace Garvifen.BusinessObjects
{
	[System.Runtime.Serialization.DataContract(Name = "PlannedConnectResult", Namespace = "")]
	public class PlannedConnectResult
	{
		[System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
		private bool allowReceivePayments;

		[System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
		private string allowReceivePaymentsDescrition;

        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private int commandsCount;

		/// <summary>
		/// Typed as IEnumerable, so whatever collection the setter receives is kept by reference
		/// and enumerated by the serializer on write.
		/// </summary>
		[System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
		private IEnumerable<ServiceTechnicalBreak> _technicalBreaksServices;

        public PlannedConnectResult()
        {
        }

        /// <summary>
        /// Leaves the description and the technical breaks null.
        /// </summary>
        public PlannedConnectResult(bool allowReceivePayments, int commandsCount)
        {
            this.allowReceivePayments = allowReceivePayments;
            this.commandsCount = commandsCount;
        }

        public bool AllowReceivePayments
        {
            get { return allowReceivePayments; }
            set { allowReceivePayments = value; }
        }

        public int CommandsCount
        {
            get { return commandsCount; }
            set { commandsCount = value; }
        }

		public string AllowReceivePaymentsDescrition
		{
			get { return allowReceivePaymentsDescrition; }
			set { allowReceivePaymentsDescrition = value; }
		}

		public IEnumerable<ServiceTechnicalBreak> TechnicalBreaksServices
		{
			get => _technicalBreaksServices;
			set => _technicalBreaksServices = value;
		}
	}
}
