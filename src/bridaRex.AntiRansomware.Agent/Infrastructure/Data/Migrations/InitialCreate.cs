/*
 * Builds the SQLite schema for the agent's database context: Up creates the Settings, Shields and
 * ProtectionRules tables, and Down drops them again in the opposite order. Each table has an
 * auto-incrementing integer Id as its only key, and no foreign keys or indexes link the tables, so
 * each stands on its own. Column types follow SQLite storage classes: strings and dates are TEXT,
 * numbers and flags are INTEGER.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Data.Migrations
{
    /// <summary>
    /// The schema of AgentDbContext: Settings, Shields and ProtectionRules, as OnModelCreating maps
    /// them.
    /// </summary>
    [DbContext(typeof(AgentDbContext))]
    [Migration("20260101000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// CreateTable issues a plain create, so applying this to a database that already holds any
        /// of these tables fails.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key and Value are both required text, so a setting can't be stored with a null
            // value; no unique constraint on Key is declared here.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Settings", x => x.Id));

            // FullPath and FileName are the only required text columns; DirectoryPath, Cid,
            // EndPointId and FileGuid may be null. CreateDate and UpdateDate are stored as TEXT,
            // and ExplicitlyTracked as an INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "Shields",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                    FullPath = table.Column<string>(type: "TEXT", nullable: false),
                    DirectoryPath = table.Column<string>(type: "TEXT", nullable: true),
                    FileName = table.Column<string>(type: "TEXT", nullable: false),
                    DirectoryId = table.Column<int>(type: "INTEGER", nullable: true),
                    Cid = table.Column<string>(type: "TEXT", nullable: true),
                    EndPointId = table.Column<string>(type: "TEXT", nullable: true),
                    UpdateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ItemType = table.Column<int>(type: "INTEGER", nullable: false),
                    CreateDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ItemVersion = table.Column<int>(type: "INTEGER", nullable: false),
                    ExplicitlyTracked = table.Column<bool>(type: "INTEGER", nullable: false),
                    FileGuid = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Shields", x => x.Id));

            // Only Id and Method are required; every other rule column, including the integer
            // Category, Operator and Severity, is nullable.
            migrationBuilder.CreateTable(
                name: "ProtectionRules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Identifier = table.Column<string>(type: "TEXT", nullable: true),
                    Category = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Method = table.Column<int>(type: "INTEGER", nullable: false),
                    MethodArgument = table.Column<string>(type: "TEXT", nullable: true),
                    RegistryPath = table.Column<string>(type: "TEXT", nullable: true),
                    RegistryItem = table.Column<string>(type: "TEXT", nullable: true),
                    ClassName = table.Column<string>(type: "TEXT", nullable: true),
                    Namespace = table.Column<string>(type: "TEXT", nullable: true),
                    Property = table.Column<string>(type: "TEXT", nullable: true),
                    DefaultValue = table.Column<string>(type: "TEXT", nullable: true),
                    RecommendedValue = table.Column<string>(type: "TEXT", nullable: true),
                    Operator = table.Column<int>(type: "INTEGER", nullable: true),
                    Severity = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_ProtectionRules", x => x.Id));
        }

        /// <summary>
        /// Removes the tables in reverse of their creation in Up; since none refers to another, no
        /// constraint forces this order.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ProtectionRules");
            migrationBuilder.DropTable(name: "Shields");
            migrationBuilder.DropTable(name: "Settings");
        }
    }
}
