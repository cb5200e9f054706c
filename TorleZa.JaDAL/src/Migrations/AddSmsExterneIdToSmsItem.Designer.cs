namespace TorleZa.JaDAL.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddSmsExterneIdToSmsItem : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSmsExterneIdToSmsItem));
        
        string IMigrationMetadata.Id {
            get { return "201610240907509_AddSmsExterneIdToSmsItem"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
