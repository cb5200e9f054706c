/*
 * Runs SQL statements from ProceduresManager inside the migration: Up runs the remove queries and
 * then the creation queries, while Down runs only the remove queries.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    using TorleZa.JaDAL.Configuration;

    public partial class CreateProcedures : DbMigration
    {
        public override void Up()
        {
            foreach(var query in ProceduresManager.GetRemoveQueries())
            {
                Sql(query);
            }

            // Creation runs only after every remove query has completed.
            foreach (var query in ProceduresManager.GetCreationQueries())
            {
                Sql(query);
            }
        }
        
        public override void Down()
        {
            foreach (var query in ProceduresManager.GetRemoveQueries())
            {
                Sql(query);
            }
        }
    }
}
