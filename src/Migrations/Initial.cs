/*
 * Up and Down are empty, so applying or reverting this migration alters no schema.
 */
namespace SoltaRia.AEM.Domain.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            
        }
        
        public override void Down()
        {
            
        }
    }
}
