/*
 * Adds unique indexes on the Cabinet and User GUID columns; Down drops them in reverse order.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddConstraintsOnGuid : DbMigration
    {
        public override void Up()
        {
            // Fails if existing rows already share a GUID value.
            CreateIndex("dbo.Cabinet", "CabinetGuid", unique: true);
            CreateIndex("dbo.User", "UserGuid", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.User", new[] { "UserGuid" });
            DropIndex("dbo.Cabinet", new[] { "CabinetGuid" });
        }
    }
}
