/*
 * Account id and a change-password flag, serialized both as a data contract and as JSON under the
 * short names "id" and "ncp".
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Accounts
{
    using Newtonsoft.Json;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// OptIn means only members marked JsonProperty reach the JSON, so a new property needs that
    /// attribute to be included.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract(Name = "AccountInfo", Namespace = "")]
    public class AccountInfo
    {
        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("id")]
        public int AccountId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [JsonProperty("ncp")]
        public bool NeedChangePassword { get; set; }
    }
}
