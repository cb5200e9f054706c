/*
 * Adds a FriendlyName string column to dbo.User in Up and drops it again in Down.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddUserFriendlyName : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.User", "FriendlyName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.User", "FriendlyName");
        }
    }
}
