/*
 * Stores kiosk configuration as a history of name/value rows in KioskConfigSettings. Each add
 * inserts a new row stamped with the UTC time, and each read returns the newest value for a name.
 * Rows with no SentDate are listed by Id, so a caller can send them and then mark each one sent by
 * Id. Every method creates its own context from the factory and disposes it before returning, so
 * calls share no tracked state and each write is saved on its own. Enum overloads use the member
 * name as the setting name, so they read and write the same rows as the string overloads.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Kiosks
{
    public class SettingsConfigRepository : BaseRepository, IDBSettingsConfig
    {
        /// <summary>
        /// Only passes the factory to BaseRepository, whose KioskDbContextFactory every method uses
        /// to create a fresh context per call.
        /// </summary>
        public SettingsConfigRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {

        }

        public List<KioskConfigSetting> GetSettingsConfig()
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Returns rows whose SentDate is still null, lowest Id first, meaning changes that
            // MarkConfigSettingsAsSent has not yet stamped. AsNoTracking fits because the context
            // is disposed before the list is used and nothing is saved back through it.
            return context.KioskConfigSettings.AsNoTracking()
                .Where(x => x.SentDate == null)
                .OrderBy(x => x.Id)
                .ToList();
        }

        /// <summary>
        /// Same unsent-row query as GetSettingsConfig; the token cancels both context creation and
        /// the query.
        /// </summary>
        public async Task<List<KioskConfigSetting>> GetSettingsConfigAsync(CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            return await context.KioskConfigSettings.AsNoTracking()
                  .Where(x => x.SentDate == null)
                  .OrderBy(x => x.Id)
                  .ToListAsync(token);
        }

        public void AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId = null)
        {
            // The new row leaves SentDate unset, so GetSettingsConfig reports it as unsent until
            // it is marked. ChangeDate is UTC and is the column GetConfigValue sorts on, so
            // callers of the entity overload must set it themselves.
            var kioskConfigSetting = new KioskConfigSetting()
            {
                SettingName = parameter.ToString(),
                SettingValue = settingValue,
                ChangeDate = DateTime.UtcNow,
                UserId = userId,
            };

            AddToKioskConfigSettings(kioskConfigSetting);
        }

        public void AddToKioskConfigSettings(KioskConfigSetting kioskConfigSetting)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Always inserts and never updates. Earlier rows with the same name stay as history,
            // and the newer ChangeDate makes this row the current value.
            context.KioskConfigSettings.Add(kioskConfigSetting);
            context.SaveChanges();
        }

        public void AddToKioskConfigSettings(string settingName, string settingValue, int? userId = null)
        {
            var kioskConfigSetting = new KioskConfigSetting()
            {
                SettingName = settingName,
                SettingValue = settingValue,
                ChangeDate = DateTime.UtcNow,
                UserId = userId
            };

            AddToKioskConfigSettings(kioskConfigSetting);
        }

        public async Task AddToKioskConfigSettingsAsync(KioskConfigParameters parameter, string settingValue, int? userId = null, CancellationToken token = default)
        {
            var kioskConfigSetting = new KioskConfigSetting()
            {
                SettingName = parameter.ToString(),
                SettingValue = settingValue,
                ChangeDate = DateTime.UtcNow,
                UserId = userId,
            };

            await AddToKioskConfigSettingsAsync(kioskConfigSetting, token);
        }

        public async Task AddToKioskConfigSettingsAsync(KioskConfigSetting kioskConfigSetting, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            context.KioskConfigSettings.Add(kioskConfigSetting);
            await context.SaveChangesAsync(token);
        }

        public async Task AddToKioskConfigSettingsAsync(string settingName, string settingValue, int? userId = null, CancellationToken token = default)
        {
            var kioskConfigSetting = new KioskConfigSetting()
            {
                SettingName = settingName,
                SettingValue = settingValue,
                ChangeDate = DateTime.UtcNow,
                UserId = userId
            };

            await AddToKioskConfigSettingsAsync(kioskConfigSetting, token);
        }

        public void DeleteConfigValue(KioskConfigParameters parameter)
        {
            DeleteConfigValue(parameter.ToString());
        }

        public void DeleteConfigValue(string parameterName)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // ExecuteDelete issues one DELETE in the database without loading or tracking rows, so
            // no SaveChanges is needed. It removes every row with this name, including the whole
            // history and both sent and unsent rows; a name with no rows deletes nothing.
            context.KioskConfigSettings
                .Where(setting => setting.SettingName == parameterName)
                .ExecuteDelete();
        }

        public async Task DeleteConfigValueAsync(KioskConfigParameters parameter, CancellationToken token = default)
        {
            await DeleteConfigValueAsync(parameter.ToString(), token);
        }

        public async Task DeleteConfigValueAsync(string parameterName, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            await context.KioskConfigSettings
                .Where(setting => setting.SettingName == parameterName)
                .ExecuteDeleteAsync(token);
        }

        public string GetConfigValue(KioskConfigParameters parameter)
        {
            return GetConfigValue(parameter.ToString());
        }
        
        public string GetConfigValue(string parameterName)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Picks the value from the row with the latest ChangeDate. For example, rows A="1" at
            // 10:00 and A="2" at 10:05 give "2". Returns null when the name has no rows, and rows
            // sharing one ChangeDate have no further order between them.
            string value = context.KioskConfigSettings.AsNoTracking()
                .Where(k => k.SettingName == parameterName)
                .OrderByDescending(k => k.ChangeDate)
                .Select(k => k.SettingValue)
                .FirstOrDefault();

            return value;
        }

        public async Task<string> GetConfigValueAsync(KioskConfigParameters parameter, CancellationToken token = default)
        {
            string value = await GetConfigValueAsync(parameter.ToString(), token);
            return value;
        }

        public async Task<string> GetConfigValueAsync(string parameterName, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same newest-row lookup as GetConfigValue, so both overloads return the same value
            // for a name.
            string value = await context.KioskConfigSettings.AsNoTracking()
                .Where(k => k.SettingName == parameterName)
                .OrderByDescending(k => k.ChangeDate)
                .Select(k => k.SettingValue)
                .FirstOrDefaultAsync(token);

            return value;
        }

        public void MarkConfigSettingsAsSent(int id, DateTime time)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Sets SentDate on the row with this Id in one UPDATE statement that bypasses change
            // tracking. An unknown Id updates zero rows without error. Once stamped, the row no
            // longer appears in GetSettingsConfig.
            context.KioskConfigSettings.Where(x => x.Id == id)
                .ExecuteUpdate(setters => setters
                .SetProperty(p => p.SentDate, time));
        }

        public async Task MarkConfigSettingsAsSentAsync(int id, DateTime time, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            await context.KioskConfigSettings.Where(x => x.Id == id)
                    .ExecuteUpdateAsync(setters => setters
                    .SetProperty(p => p.SentDate, time), token);
        }
    }
}
