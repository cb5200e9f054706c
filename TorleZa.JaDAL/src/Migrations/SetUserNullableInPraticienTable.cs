/*
 * Switches Praticien.UserId between a nullable int in Up and a non-nullable int in Down, dropping
 * the column's index before each AlterColumn and creating it again afterwards.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class SetUserNullableInPraticienTable : DbMigration
    {
        public override void Up()
        {
            // The index must go first because the column cannot be altered while indexed.
            DropIndex("dbo.Praticien", new[] { "UserId" });
            AlterColumn("dbo.Praticien", "UserId", c => c.Int());
            CreateIndex("dbo.Praticien", "UserId");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Praticien", new[] { "UserId" });
            AlterColumn("dbo.Praticien", "UserId", c => c.Int(nullable: false));
            CreateIndex("dbo.Praticien", "UserId");
        }
    }
}
