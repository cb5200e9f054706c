/*
 * Applies or removes the database object that ProceduresManager scripts under the
 * "MapAppointementsToPatientsJob" key, with Down running the matching removal query.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;

    public partial class CreateMapRdvToPatientJob : DbMigration
    {
        public override void Up()
        {
            string query = TorleZa.JaDAL.Configuration.ProceduresManager.GetCreationQuery("MapAppointementsToPatientsJob");
            // A null or blank query means no script is issued, and the migration still counts as
            // applied.
            if (!string.IsNullOrWhiteSpace(query))
                Sql(query);
        }

        public override void Down()
        {
            string query = TorleZa.JaDAL.Configuration.ProceduresManager.GetRemoveQuery("MapAppointementsToPatientsJob");
            if (!string.IsNullOrWhiteSpace(query))
                Sql(query);
        }
    }
}
