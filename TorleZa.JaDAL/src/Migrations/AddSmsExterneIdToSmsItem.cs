/*
 * Adds a nullable string column SmsExterneId to SmsItem, with no maximum length given; Down drops
 * it and its values.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSmsExterneIdToSmsItem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SmsItem", "SmsExterneId", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.SmsItem", "SmsExterneId");
        }
    }
}
