/*
 * Holds one process-wide EF Core context and the shield and protection-rule repositories built on
 * it, and exposes static wrappers that forward to the shields repository. Init must run before any
 * wrapper, since until then the static fields are null. MigrateDatabase works separately: it
 * creates the database folder and applies pending migrations through a short-lived context from
 * its own service provider. RemoveAllSettings also bypasses the shared context and drops the
 * Settings table over a raw SQLite connection.
 */
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Infrastructure.Repositories;
using bridaRex.AntiRansomware.Agent.Repositories;
using bridaRex.AntiRansomware.Agent.Types.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using bridaRex.AntiRansomware.Agent.Infrastructure.Common;
using Microsoft.Data.Sqlite;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Data;

public static class DbManager
{
    public static AgentDbContext Context;
    public static ShieldsRepository Shields;
    public static ProtectionRulesRepository ProtectionRules;
    /// <summary>
    /// The shared context allows one operation at a time: the shield calls and the watchers' event
    /// handlers hold this lock while they use it.
    /// </summary>
    public static readonly object SyncRoot = new();

    /// <summary>
    /// Both repositories receive the same context instance, so a single SaveChanges call writes
    /// changes tracked through either of them.
    /// </summary>
    public static void Init()
    {
        Context = new AgentDbContext();
        Shields = new ShieldsRepository(Context);
        ProtectionRules = new ProtectionRulesRepository(Context);
    }

    public static void MigrateDatabase()
    {
        try
        {
            // A rooted path with no drive letter, so on Windows it resolves against the root of
            // the current drive; Create runs only when the folder is missing.
            var dbfolder = new DirectoryInfo(@"/ArwDb");
            if (!dbfolder.Exists)
                dbfolder.Create();

            var dbPath = Path.Combine(dbfolder.FullName, dbName);
            string connectionString = $"Data Source={dbPath}";
            // The connection string is passed in as options, so AgentDbContext.OnConfiguring keeps
            // it instead of reading the configured one.
            var serviceProvider = new ServiceCollection()
                .AddDbContext<AgentDbContext>(options => options.UseSqlite(connectionString))
                .BuildServiceProvider();
            using (var scope = serviceProvider.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<AgentDbContext>();
                context.Database.OpenConnection();
                // Applies any pending migrations and creates the database file if it does not
                // exist yet.
                context.Database.Migrate();
            }
        }
        catch (Exception ex)
        {
            // The error is logged and then rethrown, so the caller still sees the failure.
            _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(MigrateDatabase));
            throw;
        }
    }

    public static async Task AddOrUpdateShieldAsync(ShieldItemEntity item)
    {
        await Shields.AddOrUpdateAsync(item);
    }

    public static async Task<int> Update(ShieldItemEntity item)
    {
        return await Shields.UpdateAsync(item);
    }


    public static async Task<ShieldItemEntity> GetItemByPath(string filePath)
    {
        return await Shields.GetByPath(filePath);
    }

    public static async Task<ShieldItemEntity> GetShieldItemByDirectoryPath(string directoryPath)
    {
        return await Shields.GetShieldItemByDirectoryPath(directoryPath);
    }

    public static async Task<bool> DeleteFile(string cid)
    {
        return await Shields.Delete(cid);
    }

    public static async Task<bool> DeleteByPath(string path)
    {
        return await Shields.DeleteByPath(path);
    }

    public static async Task<List<ShieldItemEntity>> GetAllItems(params ShieldedItemType[] types)
    {
        return await Shields.GetAll(types);
    }

    public static async Task<int> SaveChanges()
    {
       // Writes every change tracked by the shared context, from either repository, and returns
       // the number of entries written.
       return await Context.SaveChangesAsync();
    }

    public static void RemoveAllSettings()
    {
        using (var connection = new SqliteConnection(ConfigurationManager.GetConnectionString(DatabasePreference.Default)))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                // Drops the table itself, not just its rows; IF EXISTS lets a repeat call succeed
                // when the table is already gone.
                command.CommandText = "DROP TABLE IF EXISTS Settings;";
                command.ExecuteNonQuery();
            }
        }
    }

    private static readonly ILogger _logger = Log.ForContext(typeof(DbManager));
    private static string dbName = "database.db";
}
