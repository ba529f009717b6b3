/*
 * Entity Framework context over a SQL Server Compact library database. The connection-string
 * constructor checks the stored schema against the model and copies the .sdf aside when the
 * database has no model metadata. When the check did not pass, it runs every pending migration and
 * repairs the Author.Name column, then forces initialization. OnModelCreating splits Book and
 * BookFull over one table and names the many-to-many join tables. HasChanges reports whether
 * anything awaits SaveChanges.
 */
namespace SoltaRia.AEM.Domain {
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Migrations;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Waf.Foundation;
    using System.Data.Entity.Core.Objects;
using SoltaRia.AEM.Domain.Migrations;

    public class BookLibraryEntities : DbContext {

        public BookLibraryEntities()
            : base("Data Source=e:\\Programming\\RealProjects\\Alfa Ebooks Manager\\SoltaRia.AEM.Domain\\newlibrary2.sdf;Max Database Size=2000") {

        }

        public BookLibraryEntities(string connection)
            : base(connection) {
            Database.Log = s => Debug.WriteLine(s);
            // Starts false so that, if the check below throws, the migration block still runs.
            IsCompatible = false;
            try {
                // Passing true makes the check throw NotSupportedException, rather than return,
                // when the database holds no model metadata; that leads to the backup below.
                IsCompatible = Database.CompatibleWithModel(true);
            } catch (NotSupportedException) {
                try {
                    // Backup the old database (for the case that the migration fails)
                    string backupDataSource = Path.ChangeExtension(Database.Connection.DataSource, ".backup.sdf");
                    // Path.ChangeExtension turns library.sdf into library.backup.sdf; the copy
                    // overwrites an older backup of the same name.
                    File.Copy(Database.Connection.DataSource, backupDataSource, true);
                } catch (Exception) {
                }
            }

            if (!IsCompatible) {
                var configuration = new Migrations.Configuration();
                // Points the migrator at this context's own connection string with the Compact 4.0
                // provider, so it updates the database just opened.
                configuration.TargetDatabase = new DbConnectionInfo(connection, "System.Data.SqlServerCe.4.0");
                var dbMigrator = new DbMigrator(configuration);
                dbMigrator.Update();
                // Fix an error in the SQL Server Compact 4.0 database provider.
                var indexName = Database.SqlQuery<string>("SELECT INDEX_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = 'Author' AND COLUMN_NAME='Name'").FirstOrDefaultAsync().Result;
                // FirstOrDefaultAsync yields null when no index is listed for Author.Name, so this
                // runs only if one exists; it drops that constraint by its stored name and
                // redefines the column as nvarchar(255).
                if (!string.IsNullOrEmpty(indexName)) {
                    Database.ExecuteSqlCommand(string.Format("ALTER TABLE[Author] DROP CONSTRAINT[{0}];", indexName));
                    Database.ExecuteSqlCommand("ALTER TABLE Author ALTER COLUMN Name nvarchar(255);");
                }
            }
            // force true reruns the initializer even if it already ran for this context type.
            Database.Initialize(true);
        }

        /// <summary>
        /// Outcome of the compatibility check; it stays false when the check threw and is not
        /// updated after migrating.
        /// </summary>
        public bool IsCompatible { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // Book and BookFull share BookId and the Book table; the required one-to-one with Book
            // as principal lets EF split one row into two entities, and cascade delete removes the
            // BookFull part with its Book.
            modelBuilder.Entity<BookFull>().HasKey(g => g.BookId);
            modelBuilder.Entity<Book>().HasKey(g => g.BookId)
                .HasRequired(a => a.BookFull).WithRequiredPrincipal(t => t.Book).WillCascadeOnDelete();

            modelBuilder.Entity<Book>().ToTable("Book");
            modelBuilder.Entity<BookFull>().ToTable("Book");

            // Each many-to-many link gets its own join table of BookId plus the other side's key.
            modelBuilder.Entity<Book>().HasMany(s => s.Authors).WithMany(a => a.Books)
                .Map(m => {
                    m.MapLeftKey("BookId");
                    m.MapRightKey("AuthorId");
                    m.ToTable("AuthorBook");
                });
            modelBuilder.Entity<Book>().HasMany(s => s.Genres).WithMany(a => a.Books)
                 .Map(m => {
                     m.MapLeftKey("BookId");
                     m.MapRightKey("GenreId");
                     m.ToTable("GenreBook");
                 });
            modelBuilder.Entity<Book>().HasMany(s => s.Tags).WithMany(a => a.Books)
                 .Map(m => {
                     m.MapLeftKey("BookId");
                     m.MapRightKey("TagId");
                     m.ToTable("TagBook");
                 });

            // A BookFile cannot be saved without both a Book and a Drive.
            modelBuilder.Entity<Book>().HasMany(b => b.BookFiles).WithRequired(f => f.Book);
            modelBuilder.Entity<BookFile>().HasRequired(b => b.Drive).WithMany(f => f.BookFiles);

            base.OnModelCreating(modelBuilder);
        }

        public bool HasChanges {
            get {
                // DetectChanges first, so property edits not yet detected show as Modified instead
                // of being missed.
                ChangeTracker.DetectChanges();
                var addedEntities = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Added);
                var deleteEntities = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted);
                var modifiedEntities = ObjectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Modified);
                return addedEntities.Any() || deleteEntities.Any() || modifiedEntities.Any();
            }
        }

        public ObjectContext ObjectContext {
            get { return ((IObjectContextAdapter)this).ObjectContext; }
        }

        public virtual DbSet<Drive> Drives { get; set; }
        public virtual DbSet<Book> Books { get; set; }
        public virtual DbSet<BookFull> BookFullSet { get; set; }
        public virtual DbSet<Genre> Genres { get; set; }
        public virtual DbSet<Author> Authors { get; set; }
        public virtual DbSet<Publisher> Publishers { get; set; }
        public virtual DbSet<Tag> Tags { get; set; }
        public virtual DbSet<Series> Series { get; set; }
        public virtual DbSet<BookFile> BookFiles { get; set; }
    }
}
