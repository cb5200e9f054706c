/*
 * Renames the dbo.Fauteuil index in each direction: Up expects IDX_FAUTEUIL_PRATICIENID to exist,
 * and Down expects IX_PraticienId.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MiseAJourFauteuil : DbMigration
    {
        public override void Up()
        {
            RenameIndex(table: "dbo.Fauteuil", name: "IDX_FAUTEUIL_PRATICIENID", newName: "IX_PraticienId");
        }
        
        public override void Down()
        {
            RenameIndex(table: "dbo.Fauteuil", name: "IX_PraticienId", newName: "IDX_FAUTEUIL_PRATICIENID");
        }
    }
}
