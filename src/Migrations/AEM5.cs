/*
 * Upgrades the book schema by adding three classification columns and moving each book's file
 * location, size and checksum into a new per-drive BookFile table. The old Book columns are then
 * dropped. The data copy has to run after BookFile exists and before its source columns are
 * dropped. Down removes only the new columns and table.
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
            // file record. Books without a location or drive are skipped. The true argument runs
            // this statement outside the migration transaction.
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
               "WHERE [Location] IS NOT NULL AND [DriveIdLocation] IS NOT NULL;"
 , true);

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
            DropForeignKey("dbo.BookFile", "BookId", "dbo.Book");
            DropForeignKey("dbo.BookFile", "DriveId", "dbo.Drive");
            DropIndex("dbo.BookFile", new[] { "BookId" });
            DropIndex("dbo.BookFile", new[] { "DriveId" });
            DropTable("dbo.BookFile");
        }
    }
}
