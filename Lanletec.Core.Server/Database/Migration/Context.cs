/*
 * Entity Framework context that exposes only the Configuration rows. The schema itself is built by
 * the SQL migrations in Manager, not by Entity Framework.
 */
using System.Data.Entity;
using Lanletec.Core.Server.Database.Persistent;

namespace Lanletec.Core.Server.Database.Migration
{
    public class Context: DbContext
    {
        public Context()
        {
            // A null initializer stops Entity Framework from creating or checking the database, so
            // the hand-written migrations alone define the tables.
            System.Data.Entity.Database.SetInitializer<Context>(null);
        }

        public DbSet<Persistent.Configuration> Configurations { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, the Configuration entity would map to a table named Configurations
            // instead of Configuration.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
        }
    }
}
