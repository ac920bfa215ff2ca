/*
 * Holds an access token GUID and its expiry time, mapped to the JSON names token and .expires,
 * with value equality over both fields.
 */
using System;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects
{
    [System.Runtime.Serialization.DataContract(Name = "ShortToken", Namespace = "")]
    public class ShortToken: IEquatable<ShortToken>
    {
        [JsonProperty("token")]
        public Guid AccessToken { get; set; }

        [JsonProperty(".expires")]
        public DateTime ExpiresOn { get; set; }

        public bool Equals(ShortToken other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // DateTime.Equals compares ticks only, so expiry times with equal ticks count as equal
            // even when their DateTimeKind differs.
            return AccessToken.Equals(other.AccessToken) 
                && ExpiresOn.Equals(other.ExpiresOn);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a
            // ShortToken.
            if (obj.GetType() != GetType()) return false;
            return Equals((ShortToken) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (AccessToken.GetHashCode() * 397) ^ ExpiresOn.GetHashCode();
            }
        }
    }
}
