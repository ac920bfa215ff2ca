/*
 * Carries one named connection setting for a kiosk configuration, with a route flag, change and
 * send dates, and the user who made the change. Every member is serialized, and a null EnableRoute
 * or UserId is written as nil rather than dropped.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "ConnectionSettingsConfig", Namespace = "")]
    public class ConnectionSettingsConfig
    {
        [DataMember]
        public int KioskConfigId { get; set; }

        [DataMember]
        public bool? EnableRoute { get; set; }

        [DataMember]
        public string SettingName { get; set; }

        [DataMember]
        public string SettingValue { get; set; }

        /// <summary>
        /// Дата последней отправки в процедуре Admin_GetKiosksConfigurationChanges_SP.
        /// </summary>
        [DataMember]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Дата последней отправки в процедуре Admin_KiosksConfigurationChangesAreGet_SP.
        /// </summary>
        [DataMember]
        public DateTime SentDate { get; set; }

        /// <summary>
        /// Ид пользователя, от имени которого была произведена команда.
        /// </summary>
        [DataMember]
        public int? UserId { get; set; }
    }
}
