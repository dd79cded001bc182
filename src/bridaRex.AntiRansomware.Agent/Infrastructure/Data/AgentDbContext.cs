/*
 * Entity Framework Core context for the agent's SQLite store, mapping settings, shield items and
 * protection rules to the Settings, Shields and ProtectionRules tables. A context built with the
 * parameterless constructor reads its connection string from configuration in OnConfiguring. One
 * built from supplied options keeps the provider those options set. OnModelCreating fixes keys and
 * required columns, and every instance logs its commands through one static Serilog-backed logger
 * factory.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Serilog.Extensions.Logging;
using Serilog;
using System.Reflection;
using bridaRex.AntiRansomware.Agent.Types.Enums;
using bridaRex.AntiRansomware.Agent.Infrastructure.Common;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Data;

public class AgentDbContext : DbContext
{

    private string DbPath { get; set; }

    /// <summary>
    /// Used when the context is created directly, so OnConfiguring finds the builder unconfigured
    /// and applies the configured SQLite connection string.
    /// </summary>
    public AgentDbContext()
    {
        DbPath = "database.db";
    }

    /// <summary>
    /// Used by dependency injection; because the options already name a provider, OnConfiguring
    /// leaves them as they are and only adds logging.
    /// </summary>
    public AgentDbContext(DbContextOptions<AgentDbContext> options) : base(options)
    {
        DbPath = "database.db";
    }

    public virtual DbSet<SettingEntity> Settings { get; set; }

    public virtual DbSet<ShieldItemEntity> Shields { get; set; }

    public virtual DbSet<ProtectionRule> ProtectionRules { get; set; }

    /// <summary>
    /// Unless options were supplied, the connection string is read from configuration for the
    /// default database preference. Every command is logged through the shared Serilog factory.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => (optionsBuilder.IsConfigured ? optionsBuilder : optionsBuilder.UseSqlite(ConfigurationManager.GetConnectionString(DatabasePreference.Default)))
            .UseLoggerFactory(LogFactory);
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        #region Settings
        // Id is the key, and Key and Value are marked required, so they are created as NOT NULL
        // columns.
        modelBuilder.Entity<SettingEntity>().ToTable("Settings");

        modelBuilder.Entity<SettingEntity>()
            .HasKey(s => s.Id);

        modelBuilder.Entity<SettingEntity>()
            .Property(s => s.Key)
            .IsRequired();

        modelBuilder.Entity<SettingEntity>()
            .Property(s => s.Value)
            .IsRequired();
        #endregion

        #region Shields
        // FullPath, FileName, ItemType and both dates are all marked required and are created as
        // NOT NULL columns.
        modelBuilder.Entity<ShieldItemEntity>().ToTable("Shields");

        modelBuilder.Entity<ShieldItemEntity>()
            .HasKey(s => s.Id);

        modelBuilder.Entity<ShieldItemEntity>()
            .Property(s => s.FullPath)
            .IsRequired();

        modelBuilder.Entity<ShieldItemEntity>()
            .Property(s => s.FileName)
            .IsRequired();

        modelBuilder.Entity<ShieldItemEntity>()
            .Property(s => s.ItemType)
            .IsRequired();

        modelBuilder.Entity<ShieldItemEntity>()
            .Property(s => s.CreateDate)
            .IsRequired();

        modelBuilder.Entity<ShieldItemEntity>()
            .Property(s => s.UpdateDate)
            .IsRequired();
        #endregion

        #region ProtectionRules
        modelBuilder.Entity<ProtectionRule>().ToTable("ProtectionRules");

        modelBuilder.Entity<ProtectionRule>()
            .HasKey(s => s.Id);

        // Each rule property is only named, with no further configuration, so EF Core conventions
        // decide its column type and nullability; none of them is made required here.
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Identifier);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Category);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Name);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Method);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.MethodArgument);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.RegistryPath);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.RegistryItem);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.ClassName);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Namespace);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Property);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.DefaultValue);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.RecommendedValue);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Operator);
        modelBuilder.Entity<ProtectionRule>()
            .Property(s => s.Severity);
        #endregion
    }

    /// <summary>
    /// Shared by every context instance, so all contexts in the process log through the same
    /// factory rather than each creating its own.
    /// </summary>
    public static readonly ILoggerFactory LogFactory = new SerilogLoggerFactory();
    private static AssemblyName EntryAssembly { get; } = Assembly.GetEntryAssembly()?.GetName()!;
    private static string AssemblyName { get; } = EntryAssembly?.Name!;
}
