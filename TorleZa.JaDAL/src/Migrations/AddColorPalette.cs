/*
 * Creates the dbo.ColorPalette table with a unique index on its name in Up, and removes both in
 * Down in reverse order.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class AddColorPalette : DbMigration
    {
        public override void Up()
        {
            // ColorPaletteId is an identity primary key, and the unique IDX_ColorName index makes
            // a second row with an existing Name fail.
            CreateTable(
                "dbo.ColorPalette",
                c => new
                {
                    ColorPaletteId = c.Int(nullable: false, identity: true),
                    Name = c.String(nullable: false, maxLength: 50),
                    BackgroundColor = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.ColorPaletteId)
                .Index(t => t.Name, name: "IDX_ColorName", unique: true);

        }

        public override void Down()
        {
            // The index is dropped before its table.
            DropIndex("dbo.ColorPalette", "IDX_ColorName");
            DropTable("dbo.ColorPalette");

        }
    }
}
