/*
 * Chooses the loader folder for the startup and shutdown pages and builds file URIs to the static
 * initialize and deinitialize pages, passing that folder as the gifDir query. The skin is read
 * from the UI settings through the shared settings manager container on every call. The skin name
 * is matched by prefix against SplashScreenLoaders, and anything unmatched falls back to
 * DefaultLoader.
 */
namespace Galdelin.Kiosk.App.PhotinoUI.Helpers
{
    public static class LoaderHelper
    {

        private const string DefaultLoader = "";

        public static readonly Dictionary<string, string> SplashScreenLoaders = new()
        {
            { "Default" , DefaultLoader},
            { "BrideVia", "BrideVia" }
        };

        private static SettingsConfig.SettingsManager SettingsManager
            => Modules.SettingsConfig.SettingsManagerContainer.SettingsManager;
        private static SettingsConfig.Settings Settings => SettingsManager.Settings;
        private static SettingsConfig.Sections.UISettings UISettings => Settings.UISettings;
        public static string GetLoaderFolderBySkin(string skinName)
        {
            if (string.IsNullOrEmpty(skinName))
            {
                return DefaultLoader;
            }
            // Matching is by prefix, so a skin named "BrideViaBlue" yields "BrideVia". With no
            // match, FirstOrDefault returns a default pair whose Value is null, and the check
            // below sends it to DefaultLoader.
            var splashScreenLoader = SplashScreenLoaders.FirstOrDefault(x => skinName.StartsWith(x.Key)).Value;
            if (!string.IsNullOrEmpty(splashScreenLoader))
            {
                return splashScreenLoader;
            }
            return DefaultLoader;
        }

        public static string GetLoaderFolderBySkin()
        {
            return GetLoaderFolderBySkin(UISettings.Skin);
        }

        public static Uri GetInitilizationUrl()
        {
            string absolutePath = "wwwroot/Static/initialize.html";
            // The relative path is resolved against the process's current directory, so the static
            // pages must sit beneath it.
            string filePath = Path.GetFullPath(absolutePath);
            var uriBuilder = new UriBuilder(new Uri(filePath));

            // Append the query string for 'gif'
            uriBuilder.Query = $"gifDir={GetLoaderFolderBySkin()}";
            return uriBuilder.Uri;
        }

        public static Uri GetDeinitilizationUrl()
        {
            string absolutePath = "wwwroot/Static/deinitialize.html";
            string filePath = Path.GetFullPath(absolutePath);
            var uriBuilder = new UriBuilder(new Uri(filePath));

            // Append the query string for 'gif'
            uriBuilder.Query = $"gifDir={GetLoaderFolderBySkin()}";
            return uriBuilder.Uri;
        }
    }
}
