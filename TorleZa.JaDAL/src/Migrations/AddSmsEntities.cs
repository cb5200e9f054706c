namespace TorleZa.JaDAL.Migrations
{
    using TorleZa.JaDAL.Configuration;
    using TorleZa.JaModel.DataAccessModel;
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddSmsEntities : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSmsEntities));

        string IMigrationMetadata.Id
        {
            get { return "201608261307150_AddSmsEntities"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            CreateTable(
                "dbo.SmsItem",
                c => new
                {
                    SmsItemId = c.Int(nullable: false, identity: true),
                    State = c.String(maxLength: 50),
                    RetryCount = c.Int(nullable: false),
                    Mcc = c.Int(nullable: false),
                    CreationDate = c.DateTime(nullable: false),
                    LastRefreshDate = c.DateTime(nullable: false),
                    Credits = c.Int(nullable: false),
                    PraticienId = c.Int(nullable: false),
                    IsKopered = c.Boolean(nullable: false),
                    SessionToken = c.DateTime(precision: 7, storeType: "datetime2"),
                    Session_SessionToken = c.Guid(),
                    Session_LastRefresh = c.DateTime(precision: 7, storeType: "datetime2"),
                    Session_SessionId = c.Guid(),
                })
                .PrimaryKey(t => t.SmsItemId)
                .ForeignKey("dbo.Praticien", t => t.PraticienId)
                .Index(t => t.PraticienId);
            
            CreateTable(
                "dbo.SmsAccount",
                c => new
                {
                    SmsAccountId = c.Int(nullable: false, identity: true),
                    Login = c.String(nullable: false, maxLength: 50),
                })
                .PrimaryKey(t => t.SmsAccountId)
                .Index(t => t.Login, unique: true);
            
            CreateTable(
                "dbo.SmsConfiguration",
                c => new
                {
                    PraticienId = c.Int(nullable: false),
                    SmsConfirmationRequest = c.Boolean(nullable: false),
                    SmsRdvRecall = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.PraticienId)
                .ForeignKey("dbo.Praticien", t => t.PraticienId)
                .Index(t => t.PraticienId);
            
            CreateTable(
                "dbo.RdvEvenementSmsItem",
                c => new
                    {
                        RdvEvenementId = c.Int(nullable: false),
                        SmsItemId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.RdvEvenementId, t.SmsItemId })
                .ForeignKey("dbo.RdvEvenement", t => t.RdvEvenementId)
                .ForeignKey("dbo.SmsItem", t => t.SmsItemId)
                .Index(t => t.RdvEvenementId)
                .Index(t => t.SmsItemId);
            
            AddColumn("dbo.Praticien", "SmsAccountId", c => c.Int());
            AddColumn("dbo.RdvEvenement", "SmsReminderId", c => c.Int());
            CreateIndex("dbo.Praticien", "SmsAccountId");
            CreateIndex("dbo.RdvEvenement", "SmsReminderId");
            AddForeignKey("dbo.RdvEvenement", "SmsReminderId", "dbo.SmsItem", "SmsItemId");
            AddForeignKey("dbo.Praticien", "SmsAccountId", "dbo.SmsAccount", "SmsAccountId");

            //Chargement des Stored Procedures
            string spCreationQuery = ProceduresManager.GetCreationQuery("SmsManageStack");
            if (!string.IsNullOrWhiteSpace(spCreationQuery))
            {
                Sql(spCreationQuery);
            }
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.SmsConfiguration", "PraticienId", "dbo.Praticien");
            DropForeignKey("dbo.Praticien", "SmsAccountId", "dbo.SmsAccount");
            DropForeignKey("dbo.RdvEvenement", "SmsReminderId", "dbo.SmsItem");
            DropForeignKey("dbo.RdvEvenementSmsItem", "SmsItemId", "dbo.SmsItem");
            DropForeignKey("dbo.RdvEvenementSmsItem", "RdvEvenementId", "dbo.RdvEvenement");
            DropForeignKey("dbo.SmsItem", "PraticienId", "dbo.Praticien");
            DropIndex("dbo.RdvEvenementSmsItem", new[] { "SmsItemId" });
            DropIndex("dbo.RdvEvenementSmsItem", new[] { "RdvEvenementId" });
            DropIndex("dbo.SmsConfiguration", new[] { "PraticienId" });
            DropIndex("dbo.SmsAccount", new[] { "Login" });
            DropIndex("dbo.SmsItem", new[] { "PraticienId" });
            DropIndex("dbo.RdvEvenement", new[] { "SmsReminderId" });
            DropIndex("dbo.Praticien", new[] { "SmsAccountId" });
            DropColumn("dbo.RdvEvenement", "SmsReminderId");
            DropColumn("dbo.Praticien", "SmsAccountId");
            DropTable("dbo.RdvEvenementSmsItem");
            DropTable("dbo.SmsConfiguration");
            DropTable("dbo.SmsAccount");
            DropTable("dbo.SmsItem");

            //Déchargement des Stored Procedures
            string spRemoveQuery = ProceduresManager.GetRemoveQuery("SmsManageStack");
            if (!string.IsNullOrWhiteSpace(spRemoveQuery))
            {
                Sql(spRemoveQuery);
            }
        }
    }
}
