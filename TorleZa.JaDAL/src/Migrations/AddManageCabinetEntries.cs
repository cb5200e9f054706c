/*
 * Runs the creation SQL for ManageCabinetEntries on Up and the removal SQL on Down, both obtained
 * from ProceduresManager.
 */
namespace TorleZa.JaDAL.Migrations
{
    using TorleZa.JaDAL.Configuration;
    using System.Data.Entity.Migrations;
    
    public partial class AddManageCabinetEntries : DbMigration
    {
        public override void Up()
        {
            string query = TorleZa.JaDAL.Configuration.ProceduresManager.GetCreationQuery("ManageCabinetEntries");
            // A null, empty or whitespace-only query is skipped, so the migration then completes
            // without changing the schema.
            if(!string.IsNullOrWhiteSpace(query)) this.Sql(query);
        }
        
        public override void Down()
        {
            string query = TorleZa.JaDAL.Configuration.ProceduresManager.GetRemoveQuery("ManageCabinetEntries");
            if(!string.IsNullOrWhiteSpace(query)) this.Sql(query);
        }
    }
}
