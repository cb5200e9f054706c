/*
 * Makes RdvEvenement.EstRappelSMS a non-nullable boolean; Down makes it nullable again.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SetRequiredEstRappelSmsOnRdvEvenement : DbMigration
    {
        public override void Up()
        {
            // Fails if any existing row still holds null in this column.
            AlterColumn("dbo.RdvEvenement", "EstRappelSMS", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.RdvEvenement", "EstRappelSMS", c => c.Boolean());
        }
    }
}
