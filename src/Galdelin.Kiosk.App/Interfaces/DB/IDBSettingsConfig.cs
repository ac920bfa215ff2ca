/*
 * The kiosk's configuration settings table: reading a setting by parameter or name, writing one,
 * listing the settings and marking them sent to the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Interfaces.DB.Enums;

namespace Interfaces.DB
{
    /// <summary>
    /// A setting is written by KioskConfigParameters member, by plain name, or as a whole
    /// KioskConfigSetting. It is read by member or by name. Every blocking form has an async twin.
    /// </summary>
    public interface IDBSettingsConfig
    {
        /// <summary>
        /// This is the only member that returns whole KioskConfigSetting rows rather than single
        /// values.
        /// </summary>
        Task<List<KioskConfigSetting>> GetSettingsConfigAsync(CancellationToken token = default);
        /// <summary>
        /// userId is optional and defaults to null. Device-specific keys are the device type's name
        /// followed by the parameter, so they are not enum members and go through the string
        /// overloads.
        /// </summary>
        void AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId = null);
        void AddToKioskConfigSettings(KioskConfigSetting kioskConfigSetting);
        void AddToKioskConfigSettings(string settingName, string settingValue, int? userId = null);
        Task AddToKioskConfigSettingsAsync(KioskConfigParameters parameter, string settingValue, int? userId = null, CancellationToken token = default);
        Task AddToKioskConfigSettingsAsync(KioskConfigSetting kioskConfigSetting, CancellationToken token = default);
        Task AddToKioskConfigSettingsAsync(string settingName, string settingValue, int? userId = null, CancellationToken token = default);
        /// <summary>
        /// The value comes back as a non-nullable string in both overloads.
        /// </summary>
        string GetConfigValue(KioskConfigParameters parameter);
        string GetConfigValue(string parameterName);
        Task<string> GetConfigValueAsync(KioskConfigParameters parameter, CancellationToken token = default);
        Task<string> GetConfigValueAsync(string parameterName, CancellationToken token = default);
        /// <summary>
        /// Takes the id of the setting row and the time to record as sent.
        /// </summary>
        Task MarkConfigSettingsAsSentAsync(int id, DateTime time, CancellationToken token = default);
    }
}
