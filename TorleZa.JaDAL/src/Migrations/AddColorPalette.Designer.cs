namespace TorleZa.JaDAL.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddColorPalette : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddColorPalette));

        string IMigrationMetadata.Id
        {
            get { return "201606071501024_AddColorPalette"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
