/*
 * Exercises the domain entities (Book, Author, Genre, Drive, BookFile, Publisher, Series, Tag) and
 * the shared constants through their public members. Each test builds objects in memory and
 * asserts on derived display strings, ISBN synchronisation, validation results and PropertyChanged
 * notifications. The Raised helper must subscribe before the mutations it is meant to observe. The
 * IsValid helper runs DataAnnotations validation over every property. Only the drive-and-file test
 * touches the real file system, inside a temporary folder that it removes afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using SoltaRia.AEM.Domain;
using Xunit;

namespace SoltaRia.AEM.Domain.Tests
{
    public class EntityTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one and pins
        /// number formatting. Expected strings such as "21.5 x 15.3 x 0", "1.5 KB" and "2.25 GB"
        /// depend on a dot decimal separator.
        /// </summary>
        public EntityTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Returns a live list that fills as events fire, so call it before the changes under test;
        /// earlier events are not captured.
        /// </summary>
        private static List<string> Raised(System.ComponentModel.INotifyPropertyChanged model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        /// <summary>
        /// Passing true as validateAllProperties checks every attribute on every property, not just
        /// [Required]; the individual results are discarded and only the overall verdict is
        /// returned.
        /// </summary>
        private static bool IsValid(object entity)
        {
            return Validator.TryValidateObject(entity, new ValidationContext(entity), new List<ValidationResult>(), true);
        }

        [Fact]
        public void Book_Edit_KeepsIsbnsInStepAndValidates()
        {
            var book = new Book();
            var raised = Raised(book);
            Assert.Equal("New book", book.Title);

            // Setting one ISBN form derives the other: 0306406152 gives 978 + 030640615 + a
            // recomputed check digit 7, and 9780804429573 gives a ten-digit form whose check value
            // is 10, written as X.
            book.ISBN10 = "0306406152";
            Assert.Equal("9780306406157", book.ISBN13);
            book.ISBN13 = "9780804429573";
            Assert.Equal("080442957X", book.ISBN10);
            Assert.Contains("ISBN13", raised);
            Assert.Contains("ISBN10", raised);
            // A malformed ISBN-13 must leave the existing ISBN-10 untouched, and clearing ISBN-10
            // below must not wipe ISBN-13.
            book.ISBN13 = "978080";
            Assert.Equal("080442957X", book.ISBN10);
            book.ISBN13 = "9780804429573";
            book.ISBN10 = "";
            Assert.Equal("9780804429573", book.ISBN13);

            // Validate takes a candidate value and a property name, returns the verdict and
            // updates HasErrors, so a later valid value clears the error state.
            Assert.False(book.Validate(null, "Title"));
            Assert.True(book.HasErrors);
            Assert.False(book.Validate(new string('a', 256), "Title"));
            Assert.True(book.Validate("Dune", "Title"));
            Assert.False(book.HasErrors);
            Assert.False(book.Validate(new string('1', 21), "ISBN10"));

            // Over-long LCCN and LC call numbers are expected to be cut to 30 characters rather
            // than rejected.
            book.LCCN = new string('L', 35);
            book.LcCall = new string('C', 31);
            book.Dewey = "823.914";
            Assert.Equal(new string('L', 30), book.LCCN);
            Assert.Equal(30, book.LcCall.Length);
            Assert.Equal("823.914", book.Dewey);

            // BookFull stays null until TOC or Description is assigned, and those setters are
            // expected to create it.
            Assert.Null(book.BookFull);
            book.TOC = "1. Start";
            book.Description = "About";
            book.Thumb = new byte[] { 1, 2 };
            Assert.Equal("About", book.BookFull.Description);
            Assert.Equal("1. Start", book.BookFull.TOC);
            Assert.Equal(new byte[] { 1, 2 }, book.Thumb);
            Assert.Contains("TOC", raised);
        }

        [Fact]
        public void Book_ValidatePublishDate_AcceptsOnlySqlDateRange()
        {
            var context = new ValidationContext(new Book());
            Assert.Equal(ValidationResult.Success, Book.ValidatePublishDate(new DateTime(2001, 5, 1), context));
            // A year-1600 date falls below the range the validator accepts, while an ordinary
            // modern date passes.
            Assert.NotEqual(ValidationResult.Success, Book.ValidatePublishDate(new DateTime(1600, 1, 1), context));
        }

        [Fact]
        public void Book_Show_BuildsDisplayValues()
        {
            var fiction = new Genre { Name = "Fiction" };
            var fantasy = new Genre { Name = "Fantasy", ParentGenre = fiction };
            // Width 2147 and Height 1530 are expected to show as 21.5 and 15.3 (divided by 100,
            // one decimal); the unset depth shows as 0.
            var book = new Book { Title = "AC/DC live", Width = 2147, Height = 1530, Weight = "1530" };
            var raised = Raised(book);
            book.Genres.Add(fantasy);
            book.Genres.Add(fiction);
            book.Tags.Add(new Tag { Name = "classic" });
            book.Tags.Add(new Tag { Name = "loaned" });
            book.Authors.Add(new Author { LastName = "Lee", FirstName = "Ann" });
            book.Authors.Add(new Author { LastName = "Kim" });

            // AuthorsLine joins "First Last" for every author, and an author without a first name
            // shows the last name alone. AuthorsSort uses only the first author as "Last, First".
            // AuthorsPureToString(n) takes the first n authors as "Last First".
            Assert.Equal("Ann Lee, Kim", book.AuthorsLine);
            Assert.Equal("Lee, Ann", book.AuthorsSort);
            Assert.Equal("Lee Ann, Kim", book.AuthorsPureToString(2));
            Assert.Equal("Lee Ann", book.AuthorsPureToString(1));
            Assert.Equal("Ann Lee", book.FirstAuthorToString());
            Assert.Equal("Fantasy, Fiction", book.GenresLine);
            Assert.Equal("classic, loaned", book.TagsLine);
            // The path runs from the root parent down to the first listed genre, so Fantasy under
            // Fiction gives Fiction/Fantasy with the platform separator.
            Assert.Equal(Path.Combine("Fiction", "Fantasy"), book.GetFullGenrePath());
            // Without an ISBN the file name comes from the title with the slash removed; the cover
            // test shows that an ISBN10, when set, is used instead.
            Assert.Equal("ACDC live", book.SaveFileName);
            Assert.Equal("21.5 x 15.3 x 0", book.DimensionString);
            Assert.Equal("15.3", book.WeightString);
            Assert.True(book.IsNew);
            Assert.False(new Book { DateAdd = DateTime.Now.AddDays(-2) }.IsNew);

            // AuthorsLine reflects the removal at once; the list is cleared so that only
            // notifications from RefreshBookView are counted.
            book.Authors.RemoveAt(0);
            Assert.Equal("Kim", book.AuthorsLine);
            raised.Clear();
            book.RefreshBookView();
            Assert.Contains("GenresLine", raised);
            Assert.Contains("AuthorsLine", raised);
        }

        [Fact]
        public void Book_CoversAndFiles_UseDrivePaths()
        {
            // Letter holds a mount path here, so cover paths are stored relative to it and rebuilt
            // as absolute locations.
            var drive = new Drive { Letter = "/media/usb", Name = "Usb" };
            var book = new Book { ISBN10 = "0306406152" };
            book.SetFrontCoverLocation(drive, "/media/usb/covers/front.jpg");
            book.SetBackCoverLocation(drive, "/media/usb/covers/back.jpg");
            Assert.Equal("covers/front.jpg", book.FrontCover);
            Assert.Equal("/media/usb/covers/front.jpg", book.FrontCoverLocation);
            Assert.Equal("/media/usb/covers/back.jpg", book.BackCoverLocation);
            Assert.Equal("file:////media/usb/covers/front.jpg", book.FrontCoverHtml);
            Assert.False(book.FrontCoverLocationExist);
            Assert.Equal("0306406152", book.SaveFileName);
            Assert.Equal("#", new Book().BackCoverHtml);

            foreach (var (path, size) in new[] { ("/media/usb/a.pdf", 100L), ("/media/usb/b.epub", 250L) })
            {
                var file = new BookFile { Drive = drive, Size = size };
                file.SetPath(path);
                book.BookFiles.Add(file);
            }
            // A file with no path still adds an empty entry, which is why both lines end with a
            // trailing ", ". Its size is 0, so FilesSize is 100 + 250 = 350.
            book.BookFiles.Add(new BookFile { Drive = drive });
            Assert.Equal("/media/usb/a.pdf, /media/usb/b.epub, ", book.GetBookFilesLine());
            Assert.Equal(".pdf, .epub, ", book.GetBookFilesExtensionLine());
            Assert.Equal(350, book.FilesSize);
            Assert.True(book.IsAnyBookFiles);
        }

        [Fact]
        public void Author_ComposesNamesAndUpdatesBooks()
        {
            var author = new Author();
            Assert.Equal("New author", author.Name);
            var raised = Raised(author);
            // Name is the last name alone until a first name exists, then "Last, First"; the
            // default "New author" is replaced.
            author.LastName = "Tolkien";
            Assert.Equal("Tolkien", author.Name);
            author.FirstName = "John";
            Assert.Equal("Tolkien, John", author.Name);
            Assert.Equal("John Tolkien", author.FullName);
            Assert.Equal("Tolkien, John", author.FullNameReverse);
            Assert.Contains("FullName", raised);
            Assert.Equal("Author: John Tolkien", author.ToString());

            author.LastName = null;
            Assert.False(IsValid(author));
            author.LastName = "Tolkien";
            Assert.True(IsValid(author));

            // Books.Add on the author is expected to raise BooksCount for the author, not for the
            // book.
            var book = new Book();
            book.Authors.Add(author);
            raised.Clear();
            author.Books.Add(book);
            Assert.Contains("BooksCount", raised);

            // Renaming an author does not refresh the cached AuthorsLine of linked books;
            // UpdateBooks pushes the change to each book in Books.
            author.FirstName = "J. R. R.";
            Assert.Equal("John Tolkien", book.AuthorsLine);
            author.UpdateBooks();
            Assert.Equal("J. R. R. Tolkien", book.AuthorsLine);
            Assert.Equal("Tolkien, J. R. R.", book.AuthorsSort);
        }

        [Fact]
        public void Genre_Tree_ListsSubtreeDepthFirst()
        {
            var a = new Genre { Name = "A" };
            var b = new Genre { Name = "B", ParentGenre = a };
            var c = new Genre { Name = "C", ParentGenre = b };
            var d = new Genre { Name = "D", ParentGenre = a };
            // The test links both directions itself: ParentGenre in the initialisers and SubGenre
            // here.
            a.SubGenre.Add(b);
            b.SubGenre.Add(c);
            a.SubGenre.Add(d);

            // GetChildGenres yields the start node first and then a pre-order walk, so C, under B,
            // comes before D.
            Assert.Equal("A,B,C,D", string.Join(",", a.GetChildGenres().Select(g => g.Name)));
            Assert.Equal("B,C", string.Join(",", b.GetChildGenres().Select(g => g.Name)));
            Assert.Same(a, d.ParentGenre);
            Assert.Equal("New genre", new Genre().Name);
            Assert.False(IsValid(new Genre { Name = "" }));
        }

        [Fact]
        public void DriveAndBookFile_DescribeStoredFile()
        {
            // A GUID-named temporary folder keeps runs apart, and the finally block deletes it
            // even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "books"));
            File.WriteAllText(Path.Combine(folder, "books", "Dune.Epub"), "text");
            try
            {
                var drive = new Drive { Name = "Data", Serial = "1234" };
                var raised = Raised(drive);
                // The trailing slash on Letter makes the stored relative path "books/Dune.Epub"
                // without a leading separator.
                drive.Letter = folder + "/";
                Assert.Contains("DriveLetter", raised);
                Assert.Equal(folder.Replace("/", ""), drive.DriveLetter);
                Assert.Equal($"Data ({folder.Trim('/')}), Serial: 1234", drive.DriveName);

                var file = new BookFile { Drive = drive, Size = 1536 };
                file.SetPath(folder + "/books/Dune.Epub");
                Assert.Equal("books/Dune.Epub", file.Path);
                Assert.Equal(Path.Combine(folder, "books", "Dune.Epub"), file.BookLocation);
                Assert.Equal("Dune.Epub", file.FileName);
                Assert.Equal("Dune", file.FileNameWithoutExtension);
                Assert.Equal(".EPUB", file.ExtensionUpper);
                Assert.Equal(".epub", file.ExtensionLower);
                Assert.True(file.BookLocationExist);
                Assert.NotEqual("-", file.BookLocationLastAccess);
                Assert.NotEqual("-", file.BookLocationLastWrite);
                Assert.Equal("file:///" + file.BookLocation, file.BookLocationHtml);
                // 1536 bytes is 1536 / 1024 = 1.5, so KB is the largest unit reached.
                Assert.Equal("1.5 KB", file.FormatSize);
                Assert.Equal("Dune.Epub", file.ToString());

                // A file that does not exist reports "-" for its timestamps, and its unset size
                // formats as "0 bytes".
                var missing = new BookFile { Drive = drive };
                missing.SetPath(folder + "/gone.pdf");
                Assert.False(missing.BookLocationExist);
                Assert.Equal("-", missing.BookLocationLastWrite);
                Assert.Equal("0 bytes", missing.FormatSize);
                Assert.Equal("#", new BookFile().BookLocationHtml);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FormatSize_PicksLargestUnit()
        {
            // 1023 stays below the 1024 threshold; 9 × 256 MiB is 2304 MiB, and 2304 / 1024 = 2.25
            // GB.
            Assert.Equal("1023 bytes", new BookFile { Size = 1023 }.FormatSize);
            Assert.Equal("2.25 GB", new BookFile { Size = 9L * 256 * 1024 * 1024 }.FormatSize);
        }

        [Fact]
        public void PublisherSeriesTag_HaveDefaultsAndRequiredNames()
        {
            var publisher = new Publisher();
            var series = new Series();
            var tag = new Tag();
            Assert.Equal("New publisher", publisher.Name);
            Assert.Equal("New series", series.Name);
            Assert.Equal("New tag", tag.Name);
            Assert.True(IsValid(publisher) && IsValid(series) && IsValid(tag));

            // A name made only of whitespace must fail validation for all three types.
            publisher.Name = series.Name = tag.Name = " ";
            Assert.False(IsValid(publisher) || IsValid(series) || IsValid(tag));

            publisher.Name = "Ace";
            series.Name = "Dune";
            tag.Name = "sf";
            Assert.Equal("Publisher:Ace", publisher.ToString());
            // The two-argument ToString returns the bare name, while the parameterless overload
            // adds a type prefix.
            Assert.Equal("Ace", publisher.ToString(null, null));
            Assert.Equal("Dune", series.ToString(null, null));
            Assert.Equal("sf", tag.ToString(null, null));
            Assert.Equal("Tag:sf", tag.ToString());
        }

        [Fact]
        public void Constants_BuildFixedLocationsAndPatterns()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Assert.StartsWith(appData, Constants.AEMDATA_PATH);
            Assert.Equal(Path.Combine(Constants.AEMDATA_PATH, "aem.log"), Constants.LOG_PATH);
            Assert.Equal(Path.Combine(Constants.AEMDATA_PATH, "Plugins.dll"), Constants.PLUGINS_PATH);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aem.license"), Constants.LOCAL_LICENSE_PATH);
            // Both patterns are expected to match numbers written with spaces, hyphens or an "ISBN
            // " prefix.
            Assert.Matches(Constants.REGEX_ISBN13, "ISBN 978-0-306-40615-7");
            Assert.Matches(Constants.REGEX_ISBN10, "0 8044 2957 X");
        }
    }
}
