/*
 * Configures Code First migrations for DominoDbContext with automatic migrations and data-loss
 * changes turned off, so every schema change needs an explicit migration.
 */
namespace Domino.DataLayer.MigrationConfig
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    using Domino.DataLayer.Context;

    public class Configuration : DbMigrationsConfiguration<DominoDbContext>
    {
        public Configuration()
        {
            this.AutomaticMigrationsEnabled = false;
            this.AutomaticMigrationDataLossAllowed = false;
        }

        /// <summary>
        /// Empty, so updating the database seeds no data.
        /// </summary>
        protected override void Seed(DominoDbContext context)
        {
        }
    }
}
