using System.IO;
using bridaRex.AntiRansomware.Agent.Types.Enums;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Common
{
    /// <summary>
    /// Connection strings by preference; the default database is the file that
    /// DbManager.MigrateDatabase migrates.
    /// </summary>
    public static class ConfigurationManager
    {
        public static string GetConnectionString(DatabasePreference preference)
            => $"Data Source={Path.Combine(new DirectoryInfo(@"/ArwDb").FullName, "database.db")}";
    }
}
