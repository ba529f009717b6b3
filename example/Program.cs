/*
 * Example caller of the library: opens a library file (starting a new one from the empty library
 * when the file does not exist), adds one book when one is given, and lists every book.
 * Usage: Example <library file> [<title> <isbn> <author "Last, First"> [<book file>]]
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using SoltaRia.AEM.Domain;
using SqlServerCompact;

DbConfiguration.SetConfiguration(new SqlServerCompactConfiguration());

if (args.Length != 1 && args.Length != 4 && args.Length != 5)
{
    Console.Error.WriteLine("Usage: Example <library file> [<title> <isbn> <author \"Last, First\"> [<book file>]]");
    return 1;
}

string path = Path.GetFullPath(args[0]);
if (!File.Exists(path))
    NewLibrary.Create(path);

using var db = new BookLibraryEntities("Data Source=" + path);
Console.WriteLine(db.IsCompatible ? $"Opened {path}: already up to date." : $"Opened {path}: upgraded to the current format.");

if (args.Length > 1)
{
    string isbn = args[2].Replace("-", string.Empty).Replace(" ", string.Empty);
    // Book and BookFull share one row, so a new book is saved with its BookFull.
    var book = new Book { Title = args[1], BookFull = new BookFull() };
    if (isbn.Length == 10 && ISBN.CheckISBN10(isbn))
        book.ISBN10 = isbn;
    else if (isbn.Length == 13 && ISBN.CheckISBN13(isbn))
        book.ISBN13 = isbn;
    else
    {
        Console.Error.WriteLine($"'{args[2]}' is not a valid ISBN-10 or ISBN-13: the book is not added.");
        return 2;
    }

    string[] names = args[3].Split(',', 2);
    book.Authors.Add(new Author { LastName = names[0].Trim(), FirstName = names.Length > 1 ? names[1].Trim() : null });

    if (args.Length == 5)
    {
        var info = new FileInfo(args[4]);
        string folder = info.DirectoryName;
        var drive = db.Drives.FirstOrDefault(d => d.Letter == folder) ?? new Drive { Letter = folder, Name = folder };
        var file = new BookFile { Drive = drive, Size = info.Length };
        file.SetPath(info.FullName);
        book.BookFiles.Add(file);
    }

    book.UpdateAuthors();
    db.Books.Add(book);
    db.SaveChanges();
    Console.WriteLine($"Added {book.Title}.");
}

foreach (var book in db.Books.OrderBy(b => b.Title).ToList())
{
    Console.WriteLine($"{book.Title} | ISBN-10 {book.ISBN10} | ISBN-13 {book.ISBN13} | {book.AuthorsLine}");
    if (book.IsAnyBookFiles)
        Console.WriteLine($"    files: {book.GetBookFilesLine()}");
    foreach (var file in book.BookFiles)
        Console.WriteLine($"    {file.FileName}: {file.FormatSize}");
}
return 0;
