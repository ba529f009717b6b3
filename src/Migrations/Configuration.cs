/*
 * Turns off automatic migrations, so the schema changes only through explicit migration classes.
 * The empty Seed adds no data.
 */
namespace SoltaRia.AEM.Domain.Migrations {
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<BookLibraryEntities> {
        public Configuration() {
            this.AutomaticMigrationsEnabled = false;
        }

        protected override void Seed( BookLibraryEntities context ) {
        }
    }
}
