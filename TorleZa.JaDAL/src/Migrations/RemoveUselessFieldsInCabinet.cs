/*
 * Drops seventeen columns and two indexes from the Cabinet table in Up. Down adds the same
 * seventeen columns back with their former lengths and nullability, then rebuilds both indexes
 * under their former names.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveUselessFieldsInCabinet : DbMigration
    {
        public override void Up()
        {
            // Both indexes are dropped before the columns they cover, Nom and CodePostal, because
            // a column that an index still uses cannot be dropped.
            DropIndex("dbo.Cabinet", "IDX_CABINET_NOM");
            DropIndex("dbo.Cabinet", "IDX_CABINET_CODEPOSTAL");
            // Dropping a column discards its data, and nothing in Down restores it.
            DropColumn("dbo.Cabinet", "Nom");
            DropColumn("dbo.Cabinet", "NumeroClient");
            DropColumn("dbo.Cabinet", "Adresse1");
            DropColumn("dbo.Cabinet", "Adresse2");
            DropColumn("dbo.Cabinet", "Adresse3");
            DropColumn("dbo.Cabinet", "Adresse4");
            DropColumn("dbo.Cabinet", "CodePostal");
            DropColumn("dbo.Cabinet", "Ville");
            DropColumn("dbo.Cabinet", "Region");
            DropColumn("dbo.Cabinet", "Pays");
            DropColumn("dbo.Cabinet", "Telephone1");
            DropColumn("dbo.Cabinet", "Telephone2");
            DropColumn("dbo.Cabinet", "Telephone3");
            DropColumn("dbo.Cabinet", "Fax");
            DropColumn("dbo.Cabinet", "Email");
            DropColumn("dbo.Cabinet", "Web");
            DropColumn("dbo.Cabinet", "Observation");
        }
        
        /// <summary>
        /// Reverses Up: the columns are added back first, so that the indexes created at the end
        /// have their Nom and CodePostal columns to point to. The restored columns come back empty.
        /// </summary>
        public override void Down()
        {
            // Observation has no maxLength and is the only unbounded string column added back.
            AddColumn("dbo.Cabinet", "Observation", c => c.String());
            AddColumn("dbo.Cabinet", "Web", c => c.String(maxLength: 200));
            AddColumn("dbo.Cabinet", "Email", c => c.String(maxLength: 200));
            AddColumn("dbo.Cabinet", "Fax", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Telephone3", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Telephone2", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Telephone1", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Pays", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Region", c => c.String(maxLength: 50));
            AddColumn("dbo.Cabinet", "Ville", c => c.String(maxLength: 100));
            AddColumn("dbo.Cabinet", "CodePostal", c => c.String(maxLength: 100));
            AddColumn("dbo.Cabinet", "Adresse4", c => c.String(maxLength: 100));
            AddColumn("dbo.Cabinet", "Adresse3", c => c.String(maxLength: 100));
            AddColumn("dbo.Cabinet", "Adresse2", c => c.String(maxLength: 100));
            AddColumn("dbo.Cabinet", "Adresse1", c => c.String(maxLength: 100));
            // Only NumeroClient and Nom are added back as non-nullable; every other restored
            // column allows nulls.
            AddColumn("dbo.Cabinet", "NumeroClient", c => c.String(nullable: false, maxLength: 100));
            AddColumn("dbo.Cabinet", "Nom", c => c.String(nullable: false, maxLength: 100));
            // The CodePostal index is plain, while the Nom index is unique, so building it
            // requires every Nom value in the table to be distinct.
            CreateIndex("dbo.Cabinet", "CodePostal", name: "IDX_CABINET_CODEPOSTAL");
            CreateIndex("dbo.Cabinet", "Nom", unique: true, name: "IDX_CABINET_NOM");
        }
    }
}
