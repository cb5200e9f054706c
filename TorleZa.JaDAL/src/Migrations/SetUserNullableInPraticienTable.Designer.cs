namespace TorleZa.JaDAL.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class SetUserNullableInPraticienTable : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SetUserNullableInPraticienTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201604041046260_SetUserNullableInPraticienTable"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return Resources.GetString("Source"); }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
