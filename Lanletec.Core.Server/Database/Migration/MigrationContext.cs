/*
 * Entity Framework context for reading the Configuration table during schema migration, with
 * database initialization turned off.
 */
using System.Data.Entity;
using Lanletec.Core.Server.Database.Persistent;

namespace Lanletec.Core.Server.Database.Migration
{
    public class MigrationContext : DbContext
    {
        public MigrationContext()
        {
            System.Data.Entity.Database.SetInitializer<MigrationContext>(null);
        }

        public DbSet<Persistent.Configuration> Configurations { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Keeps singular table names so the entity maps to the Configuration table that the
            // migration scripts create.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
        }
    }
}
