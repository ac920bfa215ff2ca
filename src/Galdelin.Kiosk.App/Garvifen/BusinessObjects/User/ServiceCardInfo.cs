/*
 * Transfer objects for service cards: a stored card record, a list response with a version and an
 * unchanged flag, a pepper response, a lookup request by card hash, and a registration record that
 * matches ServiceCardInfo minus ApprovedAt. ServiceCardListVersion turns a list of registration
 * ids into one order-independent SHA-256 fingerprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.User
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class ServiceCardInfo
    {
        [DataMember]
        public string RegistrationId { get; set; }
        [DataMember]
        public string CardHash { get; set; }
        [DataMember]
        public string PinHash { get; set; }
        [DataMember]
        public string PinSalt { get; set; }
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public DateTime RegisteredAt { get; set; }
        [DataMember]
        public DateTime? ApprovedAt { get; set; }
        [DataMember]
        public bool IsToken { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ServiceCardListResponse
    {
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public bool Unchanged { get; set; }
        [DataMember]
        public List<ServiceCardInfo> Cards { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ServiceCardPepperResponse
    {
        [DataMember]
        public string Pepper { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ServiceCardLookupRequest
    {
        [DataMember]
        public string CardHash { get; set; }
    }

    public static class ServiceCardListVersion
    {
        /// <summary>
        /// A null list counts as empty and null ids as empty strings; ids are sorted ordinally and
        /// each one is followed by a newline before hashing. So {b, a} and {a, b} both hash
        /// 'a\nb\n', while duplicates are kept, making {a, a} differ from {a}.
        /// </summary>
        public static string Compute(IEnumerable<string> registrationIds)
        {
            var sorted = new List<string>();
            if (registrationIds != null) foreach (var r in registrationIds) sorted.Add(r ?? string.Empty);
            sorted.Sort(StringComparer.Ordinal);
            var sb = new StringBuilder();
            foreach (var s in sorted) sb.Append(s).Append('\n');
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                var hex = new StringBuilder(bytes.Length * 2);
                // Lowercase hex, two characters per byte, so the result is always 64 characters
                // long.
                foreach (var b in bytes) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class ServiceCardRegistration
    {
        [DataMember]
        public string RegistrationId { get; set; }
        [DataMember]
        public string CardHash { get; set; }
        [DataMember]
        public string PinHash { get; set; }
        [DataMember]
        public string PinSalt { get; set; }
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public DateTime RegisteredAt { get; set; }
        [DataMember]
        public bool IsToken { get; set; }
    }
}
