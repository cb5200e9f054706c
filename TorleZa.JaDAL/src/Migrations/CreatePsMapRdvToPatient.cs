/*
 * Creates or removes the "MapAppointementsToPatients" object with SQL fetched from
 * ProceduresManager; the key must match the name it stores.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    using TorleZa.JaDAL.Configuration;

    public partial class CreatePsMapRdvToPatient : DbMigration
    {
        public override void Up()
        {
            string query = ProceduresManager.GetCreationQuery("MapAppointementsToPatients");
            // When the lookup yields null or only whitespace, Sql is not called.
            if (!string.IsNullOrWhiteSpace(query))
                Sql(query);
        }

        public override void Down()
        {
            string query = ProceduresManager.GetRemoveQuery("MapAppointementsToPatients");
            if (!string.IsNullOrWhiteSpace(query))
                Sql(query);
        }
    }
}
