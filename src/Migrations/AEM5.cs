/*
 * Upgrades the book schema by adding three classification columns and moving each book's file
 * location, size and checksum into a new per-drive BookFile table. The old Book columns are then
 * dropped. The data copy has to run after BookFile exists and before its source columns are
 * dropped. Down removes the new columns, brings the old ones back with each book's moved file
 * record, and drops the new table.
 */
namespace SoltaRia.AEM.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AEM5 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Book", "LCCN", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "LcCall", c => c.String(maxLength: 30));
            AddColumn("dbo.Book", "Dewey", c => c.String(maxLength: 30));
            
            // Deleting a Drive deletes its BookFile rows through the cascade. The Book key has no
            // cascade, so a book that still has files cannot be deleted.
            CreateTable(
                "dbo.BookFile",
                c => new
                    {
                        BookFileId = c.Guid(nullable: false),
                        Path = c.String(),
                        Size = c.Long(nullable: false),
                        MD5 = c.String(maxLength: 32),
                        DriveId = c.Guid(nullable: false),
                        BookId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.BookFileId)
                .ForeignKey("dbo.Drive", t => t.DriveId, cascadeDelete: true)
                .ForeignKey("dbo.Book", t => t.BookId)
                .Index(t => t.DriveId)
                .Index(t => t.BookId);

            // Each copied row reuses the book's id as its BookFileId, so a book gets at most one
            // file record. Books without a location or drive are skipped. The statement runs in
            // the migration transaction, so a later step that fails takes the copy back with it.
            Sql("INSERT INTO [BookFile] " +
               "([BookFileId] " + 
               ",[Path] " +
               ",[Size] " +
               ",[DriveId] " + 
               ",[BookId] " + 
               ",[MD5]) " +
               "SELECT " + 
               " [BookId] " + 
               ",[Location] " + 
               ",[Size] " + 
               ",[DriveIdLocation] " + 
               ",[BookId] " +
               ",[MD5] FROM [Book] " +
               "WHERE [Location] IS NOT NULL AND [DriveIdLocation] IS NOT NULL;");

            // This has to run before DriveIdLocation is dropped, because SQL Server will not drop
            // a column while a constraint on it remains.
            Sql("ALTER TABLE [Book] "
               +"DROP CONSTRAINT [BookLocationDrive];");

            Sql("ALTER TABLE [Book] "
                + "DROP COLUMN [DriveIdLocation];");

            DropColumn("dbo.Book", "Location");
            DropColumn("dbo.Book", "MD5");
            DropColumn("dbo.Book", "Size");
            DropColumn("dbo.Book", "Foreground");
            DropColumn("dbo.Book", "Background");
            DropColumn("dbo.Book", "Version");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Book", "Dewey");
            DropColumn("dbo.Book", "LcCall");
            DropColumn("dbo.Book", "LCCN");
            // The dropped book columns come back, and each book takes back the file record that
            // Up made from it (the one whose BookFileId is the book's id) before BookFile goes.
            AddColumn("dbo.Book", "Location", c => c.String());
            AddColumn("dbo.Book", "MD5", c => c.String(maxLength: 32));
            AddColumn("dbo.Book", "Size", c => c.Long());
            AddColumn("dbo.Book", "Foreground", c => c.Int());
            AddColumn("dbo.Book", "Background", c => c.Int());
            AddColumn("dbo.Book", "Version", c => c.String(maxLength: 20));
            AddColumn("dbo.Book", "DriveIdLocation", c => c.Guid());
            AddForeignKey("dbo.Book", "DriveIdLocation", "dbo.Drive", "DriveId", name: "BookLocationDrive");
            Sql("UPDATE [Book] SET " +
                "[Location] = (SELECT [Path] FROM [BookFile] WHERE [BookFileId] = [Book].[BookId]) " +
                ",[Size] = (SELECT [Size] FROM [BookFile] WHERE [BookFileId] = [Book].[BookId]) " +
                ",[MD5] = (SELECT [MD5] FROM [BookFile] WHERE [BookFileId] = [Book].[BookId]) " +
                ",[DriveIdLocation] = (SELECT [DriveId] FROM [BookFile] WHERE [BookFileId] = [Book].[BookId]);");
            DropForeignKey("dbo.BookFile", "BookId", "dbo.Book");
            DropForeignKey("dbo.BookFile", "DriveId", "dbo.Drive");
            DropIndex("dbo.BookFile", new[] { "BookId" });
            DropIndex("dbo.BookFile", new[] { "DriveId" });
            DropTable("dbo.BookFile");
        }
    }
}
