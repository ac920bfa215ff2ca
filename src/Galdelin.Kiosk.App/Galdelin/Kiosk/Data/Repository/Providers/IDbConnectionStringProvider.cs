/*
 * Contract that gives the current or default database connection string, and sets or updates its
 * password.
 */
using Galdelin.Kiosk.Modules.SettingsConfig;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Galdelin.Kiosk.Data.Repository.Providers
{
	public interface IDbConnectionStringProvider
	{
		string GetConnectionString();
		string GetDefaultConnectionString();
		void SetPassword(string password);
		void UpdatePassword();
	}
}
