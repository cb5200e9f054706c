namespace TorleZa.JaDAL.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class MiseAJourFauteuil : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MiseAJourFauteuil));

        string IMigrationMetadata.Id
        {
            get { return "201607220959598_MiseAJourFauteuil"; }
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
