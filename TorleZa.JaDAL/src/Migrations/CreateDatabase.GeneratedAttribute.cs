using TorleZa.JaUtils;
using System.Data.Common;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;

namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class CreateDatabase : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
    }
}
