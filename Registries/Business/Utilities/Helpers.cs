using System.Configuration;

namespace VeteransAffairs.Registries.Business.Utilities
{
    public static class Helpers
    {
        /// <summary>The application setting of this name, or null.</summary>
        public static string GetConfigEntry(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
