/*
 * Adds a required binary Password column to SmsAccount and an optional RoleId foreign key from
 * User to AppRole; Down undoes each step in reverse.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddCypherInSmsAccountAndRoleInUser : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SmsAccount", "Password", c => c.Binary(nullable: false, maxLength: 200));
            AddColumn("dbo.User", "RoleId", c => c.Int());
            CreateIndex("dbo.User", "RoleId");
            // With cascadeDelete off, deleting an AppRole still referenced by a User fails instead
            // of removing that user.
            AddForeignKey("dbo.User", "RoleId", "dbo.AppRole", "RoleId", cascadeDelete: false);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.User", "RoleId", "dbo.AppRole");
            DropIndex("dbo.User", new[] { "RoleId" });
            DropColumn("dbo.User", "RoleId");
            DropColumn("dbo.SmsAccount", "Password");
        }
    }
}
