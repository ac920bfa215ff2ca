/*
 * Names a financial system by an optional integer id and a display name for data-contract
 * exchange; it prints as its name and compares equal by id.
 */
using System;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract(Name = "FinSystems", Namespace = "")]
    public class FinSystems
    {
        [DataMember]
        private int? _finSystemId;

        [DataMember]
        private string _finSystemName;

        public FinSystems() { }

        public FinSystems(int? finSystemId, string finSystemName) : this()
        {
            _finSystemId = finSystemId;
            _finSystemName = finSystemName;
        }

        public override string ToString() => _finSystemName;

        /// <summary>
        /// Compares ids only, so names may differ; two instances with null ids are equal because ==
        /// on int? treats two nulls as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is not FinSystems fs)
                return false;

            return _finSystemId == fs._finSystemId;
        }

        public int? FinSystemId
        {
            get => _finSystemId;
            set => _finSystemId = value;
        }

        public string FinSystemName
        {
            get => _finSystemName;
            set => _finSystemName = value;
        }

        public override int GetHashCode() => HashCode.Combine(_finSystemId);
    }
}
