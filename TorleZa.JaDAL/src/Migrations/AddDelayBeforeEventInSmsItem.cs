/*
 * Replaces SmsItem's SendAt_localtz datetime with a required integer DelayBeforeEvent_hour column;
 * Down restores the old column.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDelayBeforeEventInSmsItem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.SmsItem", "DelayBeforeEvent_hour", c => c.Int(nullable: false));
            // Existing SendAt_localtz values are discarded, not converted; Down re-adds the column
            // but not its old values.
            DropColumn("dbo.SmsItem", "SendAt_localtz");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SmsItem", "SendAt_localtz", c => c.DateTime(nullable: false));
            DropColumn("dbo.SmsItem", "DelayBeforeEvent_hour");
        }
    }
}
