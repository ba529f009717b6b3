using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.Migrations;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SoltaRia.AEM.Domain;
using SqlServerCompact;
using Xunit;

namespace SoltaRia.AEM.Domain.Tests
{
    public class DatabaseTests : IDisposable
    {
        static DatabaseTests()
        {
            DbConfiguration.SetConfiguration(new SqlServerCompactConfiguration());
        }

        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        private readonly Guid driveId = Guid.NewGuid();
        private readonly Guid hobbitId = Guid.NewGuid();
        private readonly Guid iliadId = Guid.NewGuid();

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(path);
        }

        private BookLibraryEntities Open()
        {
            return new BookLibraryEntities("Data Source=" + path);
        }

        private List<object[]> Query(string sql, params (string, object)[] parameters)
        {
            var rows = new List<object[]>();
            using (var connection = new SQLiteConnection("Data Source=" + path))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                foreach (var (name, value) in parameters)
                    command.Parameters.AddWithValue(name, value);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        private void CreateOldLibrary()
        {
            NewLibrary.Create(path);
            Query("INSERT INTO [Drive] ([DriveId], [Letter], [Name]) VALUES (@id, '/media/usb', 'Usb')", ("@id", driveId));
            foreach (var (id, title, location, size, md5) in new[] { (hobbitId, "The Hobbit", "books/hobbit.epub", 1234L, "0123456789abcdef0123456789abcdef"), (iliadId, "Iliad", "iliad.pdf", 99L, "ffff") })
                Query("INSERT INTO [Book] ([BookId], [Title], [Pages], [Location], [Size], [MD5], [DriveIdLocation]) VALUES (@id, @title, 10, @location, @size, @md5, @drive)",
                    ("@id", id), ("@title", title), ("@location", location), ("@size", size), ("@md5", md5), ("@drive", driveId));
            foreach (var name in new[] { "Tolkien, John", "Homer" })
                Query("INSERT INTO [Author] ([AuthorId], [Name]) VALUES (@id, @name)", ("@id", Guid.NewGuid()), ("@name", name));
        }

        [Fact]
        public void Open_UpgradesOldLibraryOnceAndKeepsItsData()
        {
            CreateOldLibrary();
            using (var db = Open())
            {
                Assert.False(db.IsCompatible);
                var hobbit = db.Books.Single(b => b.BookId == hobbitId);
                var file = Assert.Single(hobbit.BookFiles);
                Assert.Equal(hobbitId, file.BookFileId);
                Assert.Equal("/media/usb/books/hobbit.epub", file.BookLocation);
                Assert.Equal(1234, file.Size);
                Assert.Equal("0123456789abcdef0123456789abcdef", file.MD5);
                Assert.Equal(driveId, file.Drive.DriveId);
                Assert.Equal("iliad.pdf", db.Books.Single(b => b.BookId == iliadId).BookFiles.Single().Path);

                var tolkien = db.Authors.Single(a => a.Name == "Tolkien, John");
                Assert.Equal(("Tolkien", "John"), (tolkien.LastName, tolkien.FirstName));
                var homer = db.Authors.Single(a => a.Name == "Homer");
                Assert.Equal(("Homer", null), (homer.LastName, homer.FirstName));
            }

            var bookColumns = Query("SELECT name FROM pragma_table_info('Book')").Select(r => (string)r[0]).ToList();
            Assert.Contains("LCCN", bookColumns);
            Assert.Contains("AuthorsLine", bookColumns);
            Assert.DoesNotContain("Location", bookColumns);
            Assert.DoesNotContain("DriveIdLocation", bookColumns);
            Assert.DoesNotContain("Version", bookColumns);
            Assert.Empty(Query("SELECT name FROM pragma_index_list('Author')").Where(r => !((string)r[0]).StartsWith("sqlite_")));
            Assert.Equal(3, Query("SELECT * FROM [__MigrationHistory]").Count);

            using (var db = Open())
            {
                Assert.True(db.IsCompatible);
                Assert.Equal(2, db.BookFiles.Count());
            }
            Assert.Equal(3, Query("SELECT * FROM [__MigrationHistory]").Count);
        }

        private class FailingColumnDrop : DbCommandInterceptor
        {
            public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
            {
                if (command.CommandText.Contains("DROP COLUMN [DriveIdLocation]"))
                    throw new InvalidOperationException("The column cannot be dropped.");
            }
        }

        private List<string> BookColumns()
        {
            return Query("SELECT name FROM pragma_table_info('Book')").Select(r => (string)r[0]).ToList();
        }

        [Fact]
        public void Upgrade_FailingStepLeavesTheLibraryAsItWasAndCanBeRetried()
        {
            CreateOldLibrary();
            var failure = new FailingColumnDrop();
            DbInterception.Add(failure);
            try
            {
                Assert.ThrowsAny<Exception>(() => Open().Dispose());
            }
            finally
            {
                DbInterception.Remove(failure);
            }
            Assert.Empty(Query("SELECT name FROM sqlite_master WHERE name = 'BookFile'"));
            Assert.DoesNotContain("LCCN", BookColumns());

            using (var db = Open())
                Assert.Equal(2, db.BookFiles.Count());
        }

        [Fact]
        public void Downgrade_BeforeAEM5_PutsTheFilesBackIntoBook()
        {
            CreateOldLibrary();
            Open().Dispose();
            var configuration = new DbMigrationsConfiguration<BookLibraryEntities>
            {
                MigrationsAssembly = typeof(BookLibraryEntities).Assembly,
                MigrationsNamespace = "SoltaRia.AEM.Domain.Migrations",
                ContextKey = "SoltaRia.AEM.Domain.Migrations.Configuration",
                TargetDatabase = new DbConnectionInfo("Data Source=" + path, SqlServerCompactConfiguration.ProviderName),
            };
            new DbMigrator(configuration).Update("Initial");

            Assert.Contains("DriveIdLocation", BookColumns());
            var row = Query("SELECT [Location], [Size], [MD5] FROM [Book] WHERE [Title] = 'The Hobbit'").Single();
            Assert.Equal(new object[] { "books/hobbit.epub", 1234L, "0123456789abcdef0123456789abcdef" }, row);

            using (var db = Open())
                Assert.Equal("/media/usb/books/hobbit.epub", db.Books.Single(b => b.BookId == hobbitId).BookFiles.Single().BookLocation);
        }

        [Fact]
        public void Catalogue_IsStoredAndLoadedWithItsRelations()
        {
            NewLibrary.Create(path);
            using (var db = Open())
            {
                var drive = new Drive { Letter = "/media/usb", Name = "Usb" };
                var fiction = new Genre { Name = "Fiction" };
                var book = new Book { Title = "Dune", ISBN10 = "0306406152", TOC = "1. Desert", Description = "Spice", Thumb = new byte[] { 7, 8 } };
                book.Authors.Add(new Author { LastName = "Herbert", FirstName = "Frank" });
                book.Genres.Add(new Genre { Name = "Science fiction", ParentGenre = fiction });
                book.Tags.Add(new Tag { Name = "classic" });
                book.Publisher = new Publisher { Name = "Ace" };
                book.Series = new Series { Name = "Dune" };
                var file = new BookFile { Drive = drive, Size = 2048, MD5 = "abc" };
                file.SetPath("/media/usb/dune.epub");
                book.BookFiles.Add(file);
                db.Books.Add(book);
                Assert.True(db.HasChanges);
                db.SaveChanges();
                Assert.False(db.HasChanges);
            }

            using (var db = Open())
            {
                Assert.True(db.IsCompatible);
                var book = db.Books.Single();
                Assert.Equal("9780306406157", book.ISBN13);
                Assert.Equal("Frank Herbert", book.AuthorsLine);
                Assert.Equal("Herbert, Frank", book.Authors.Single().Name);
                Assert.Equal(Path.Combine("Fiction", "Science fiction"), book.GetFullGenrePath());
                Assert.Equal("classic", book.TagsLine);
                Assert.Equal("Ace", book.Publisher.Name);
                Assert.Equal("Dune", book.Series.Name);
                Assert.Equal("/media/usb/dune.epub", book.GetBookFilesLine());
                Assert.Equal("2 KB", book.BookFiles.Single().FormatSize);
                Assert.Equal("Usb", book.BookFiles.Single().Drive.Name);
                Assert.Equal("1. Desert", book.TOC);
                Assert.Equal(new byte[] { 7, 8 }, book.Thumb);
                Assert.Equal(2, db.Genres.Single(g => g.Name == "Fiction").GetChildGenres().Count);
                Assert.False(db.HasChanges);
            }
        }

        [Fact]
        public void HasChanges_ForgetsValuesSetBackToTheirOriginal()
        {
            CreateOldLibrary();
            using (var db = Open())
            {
                var book = db.Books.Single(b => b.BookId == hobbitId);
                Assert.False(book.HasChanges(db));

                book.Title = "There and Back Again";
                book.Description = "A journey";
                Assert.True(db.HasChanges);
                Assert.True(book.HasChanges(db));

                book.Title = "The Hobbit";
                book.Description = null;
                Assert.False(book.HasChanges(db));
                Assert.False(db.HasChanges);

                book.Thumb = new byte[] { 1 };
                Assert.True(book.HasChanges(db));
                Assert.True(new Book().HasChanges(db));
            }
        }
    }
}
