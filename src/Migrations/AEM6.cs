/*
 * Adds split name parts and biographical fields to Author and two author text columns to Book. It
 * then fills the name parts from the existing Name, and only after that makes Name required.
 */
namespace SoltaRia.AEM.Domain.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AEM6 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Author", "FirstName", c => c.String(maxLength: 255));
            AddColumn("dbo.Author", "LastName", c => c.String(nullable: false, maxLength: 255));
            AddColumn("dbo.Author", "Role", c => c.String(maxLength: 100));
            AddColumn("dbo.Author", "BirthDate", c => c.String(maxLength: 20));
            AddColumn("dbo.Author", "DeathDate", c => c.String(maxLength: 20));
            AddColumn("dbo.Author", "Link", c => c.String());
            AddColumn("dbo.Book", "AuthorsLine", c => c.String());
            AddColumn("dbo.Book", "AuthorsSort", c => c.String());
            // Updates every author row: the text before the first comma becomes LastName and the
            // trimmed text after it becomes FirstName. For "Tolkien, John" the comma is at 8, so
            // LastName is "Tolkien" and FirstName is "John". With no comma CHARINDEX returns 0, so
            // the prefix is empty, FirstName is NULL and LastName takes the whole Name.
            Sql("UPDATE [Author] " +
                    "SET" +
                        "[FirstName] = " +
                        "CASE " +
                        "WHEN LEN(REPLACE(SUBSTRING(Name, 1, CHARINDEX(',', Name)), ',', '')) = 0 " +
                        "THEN NULL " +
                        "ELSE   LTRIM(REPLACE(SUBSTRING(Name, CHARINDEX(',', Name), LEN(Name)), ',', '')) " +
                        "END " +
                    ",[LastName] = " +
                        "   CASE " +
                        "   WHEN LEN(REPLACE(SUBSTRING(Name, 1, CHARINDEX(',', Name)), ',', '')) = 0 " +
                        "   THEN Name " +
                        "   ELSE LTRIM(REPLACE(SUBSTRING(Name, 1, CHARINDEX(',', Name)), ',', '')) " +
                        "   END ");
            // Runs after the split, making Name required and capped at 255 characters.
            AlterColumn("dbo.Author", "Name", c => c.String(nullable: false, maxLength: 255));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Book", "AuthorsSort");
            DropColumn("dbo.Book", "AuthorsLine");
            DropColumn("dbo.Author", "Link");
            DropColumn("dbo.Author", "DeathDate");
            DropColumn("dbo.Author", "BirthDate");
            DropColumn("dbo.Author", "Role");
            DropColumn("dbo.Author", "LastName");
            DropColumn("dbo.Author", "FirstName");
            AlterColumn("dbo.Author", "Name", c => c.String(maxLength: 255));
        }
    }
}
