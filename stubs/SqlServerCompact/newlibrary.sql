-- Stand-in for the empty library file that the desktop program starts a new library from: the
-- tables of a library as they stood before the migration AEM5, for the SQLite stand-in.
-- DriveIdLocation's reference is declared on the column, and none of the Book columns that AEM5
-- drops is indexed, since SQLite cannot drop a column that a table constraint or index names.
CREATE TABLE [Drive] (
    [DriveId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Serial] nvarchar(100),
    [Name] nvarchar(100),
    [Letter] nvarchar(100),
    [Type] nvarchar(100)
);
CREATE TABLE [Publisher] (
    [PublisherId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NOT NULL,
    [Image] image,
    [About] ntext
);
CREATE TABLE [Series] (
    [SeriesId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NOT NULL,
    [Image] image,
    [About] ntext
);
CREATE TABLE [Tag] (
    [TagId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NOT NULL,
    [Image] image,
    [About] ntext
);
CREATE TABLE [Genre] (
    [GenreId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NOT NULL,
    [Image] image,
    [About] ntext,
    [ParentGenreId] uniqueidentifier
);
CREATE TABLE [Author] (
    [AuthorId] uniqueidentifier NOT NULL PRIMARY KEY,
    [Name] nvarchar(255),
    [Image] image,
    [About] ntext
);
CREATE UNIQUE INDEX [UQ_Author_Name] ON [Author] ([Name]);
CREATE TABLE [Book] (
    [BookId] uniqueidentifier NOT NULL PRIMARY KEY,
    [PublisherId] uniqueidentifier,
    [SeriesId] uniqueidentifier,
    [Title] nvarchar(255) NOT NULL,
    [SubTitle] nvarchar(255),
    [PublishDate] datetime,
    [Language] nvarchar(40),
    [Pages] int NOT NULL,
    [ISBN10] nvarchar(20),
    [ISBN13] nvarchar(20),
    [Binding] nvarchar(100),
    [Edition] smallint,
    [Height] float,
    [Width] float,
    [Lenght] float,
    [Weight] nvarchar(100),
    [Price] nvarchar(10),
    [Link] ntext,
    [FrontCover] ntext,
    [BackCover] ntext,
    [DateAdd] datetime,
    [DateLastAccess] datetime,
    [Rating] smallint,
    [Custom1] ntext,
    [Custom2] ntext,
    [Custom3] ntext,
    [Custom4] ntext,
    [Custom5] ntext,
    [DriveIdFrontCover] uniqueidentifier,
    [DriveIdBackCover] uniqueidentifier,
    [Thumb] image,
    [TOC] ntext,
    [Description] ntext,
    [Location] ntext,
    [MD5] nvarchar(32),
    [Size] bigint,
    [Foreground] int,
    [Background] int,
    [Version] nvarchar(20),
    [DriveIdLocation] uniqueidentifier CONSTRAINT [BookLocationDrive] REFERENCES [Drive]
);
CREATE TABLE [AuthorBook] (
    [BookId] uniqueidentifier NOT NULL,
    [AuthorId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([BookId], [AuthorId])
);
CREATE TABLE [GenreBook] (
    [BookId] uniqueidentifier NOT NULL,
    [GenreId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([BookId], [GenreId])
);
CREATE TABLE [TagBook] (
    [BookId] uniqueidentifier NOT NULL,
    [TagId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([BookId], [TagId])
);
