// Stand-in for the outside data-access block Microsoft.Practices.EnterpriseLibrary.Data:
// DatabaseFactory makes a Database from a named connection string of the application's config.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        // name is a key of <connectionStrings> in Web.config / App.config.
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null || string.IsNullOrEmpty(settings.ConnectionString))
            {
                throw new ConfigurationErrorsException(
                    string.Format("The connection string '{0}' is not in the configuration.", name));
            }
            return new Database(settings.ConnectionString);
        }
    }
}
