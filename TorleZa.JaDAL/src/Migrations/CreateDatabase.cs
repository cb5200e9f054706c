namespace TorleZa.JaDAL.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class CreateDatabase : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Cabinet",
                c => new
                    {
                        CabinetId = c.Int(nullable: false, identity: true),
                        Nom = c.String(nullable: false, maxLength: 100),
                        CampusId = c.Guid(nullable: false),
                        Adresse1 = c.String(nullable: false),
                        Adresse2 = c.String(),
                        Adresse3 = c.String(),
                        CodePostal = c.String(nullable: false, maxLength: 10),
                        Ville = c.String(nullable: false, maxLength: 100),
                        CodeDepartement = c.String(maxLength: 100),
                        Departement = c.String(maxLength: 100),
                        CodeRegion = c.String(maxLength: 100),
                        Region = c.String(maxLength: 100),
                        CodePays = c.String(nullable: false, maxLength: 100),
                        Pays = c.String(nullable: false, maxLength: 100),
                        Devise = c.String(nullable: false, maxLength: 10),
                        TelephonePrincipal = c.String(nullable: false, maxLength: 32),
                        Fax = c.String(maxLength: 32),
                        Actif = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.CabinetId)
                .Index(t => t.Nom, name: "IDX_CABINET_NOM", unique: true)
                .Index(t => t.CodePostal, name: "IDX_CABINET_CODEPOSTAL");
            
            CreateTable(
                "dbo.Praticien",
                c => new
                    {
                        PraticienId = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        CampusId = c.Guid(nullable: false),
                        CabinetId = c.Int(nullable: false),
                        RppsIdentifiantType = c.Int(nullable: false),
                        Nom = c.String(nullable: false, maxLength: 50),
                        Prenom = c.String(nullable: false, maxLength: 100),
                        Telephone = c.String(maxLength: 100),
                        Identifiant = c.String(nullable: false, maxLength: 10),
                        Image = c.Binary(),
                        Description = c.String(maxLength: 100),
                        Email = c.String(maxLength: 50),
                        Coordonnee = c.String(maxLength: 200),
                        FrontColor = c.Int(nullable: false),
                        MustSendMail = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.PraticienId)
                .ForeignKey("dbo.User", t => t.UserId)
                .ForeignKey("dbo.Cabinet", t => t.CabinetId)
                .Index(t => t.UserId)
                .Index(t => t.CabinetId)
                .Index(t => new { t.Nom, t.Prenom }, name: "IDX_PRATICIEN_NOMPRENOM", unique: true);
            
            CreateTable(
                "dbo.Fauteuil",
                c => new
                    {
                        FauteuilId = c.Int(nullable: false, identity: true),
                        Nom = c.String(nullable: false, maxLength: 50),
                        Description = c.String(maxLength: 200),
                        Image = c.Binary(),
                        PraticienId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.FauteuilId)
                .ForeignKey("dbo.Praticien", t => t.PraticienId, cascadeDelete: true)
                .Index(t => t.PraticienId, name: "IDX_FAUTEUIL_PRATICIENID");
            
            CreateTable(
                "dbo.RdvZoneActe",
                c => new
                    {
                        RdvZoneActeId = c.Int(nullable: false, identity: true),
                        FauteuilId = c.Int(nullable: false),
                        RdvTypeId = c.Int(nullable: false),
                        Title = c.String(nullable: false, maxLength: 100),
                        Position = c.Int(nullable: false),
                        Duration = c.Short(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.RdvZoneActeId)
                .ForeignKey("dbo.Fauteuil", t => t.FauteuilId)
                .Index(t => t.FauteuilId, name: "IDX_RDVZONEACTE_FFAUTEUIL")
                .Index(t => t.RdvTypeId, name: "IDX_RDVZONEACTE_RRDVTYPE");
            
            CreateTable(
                "dbo.RdvType",
                c => new
                    {
                        RdvTypeId = c.Int(nullable: false, identity: true),
                        CabinetId = c.Int(nullable: false),
                        Name = c.String(nullable: false, maxLength: 50),
                        PraticienId = c.Int(nullable: false),
                        Duration = c.Int(nullable: false),
                        Description = c.String(maxLength: 100),
                        MinNotice = c.Int(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.RdvTypeId)
                .ForeignKey("dbo.Praticien", t => t.PraticienId)
                .Index(t => new { t.CabinetId, t.PraticienId }, name: "IDX_RDVTYPE_CABPRAT");
            
            CreateTable(
                "dbo.RdvEvenement",
                c => new
                    {
                        RdvEvenementId = c.Int(nullable: false, identity: true),
                        CabinetId = c.Int(nullable: false),
                        PraticienId = c.Int(nullable: false),
                        FauteuilId = c.Int(nullable: false),
                        PatientId = c.Int(nullable: false),
                        Nom = c.String(maxLength: 50),
                        Prenom = c.String(maxLength: 100),
                        Title = c.String(maxLength: 50),
                        Description = c.String(maxLength: 100),
                        Comment = c.String(maxLength: 100),
                        DateRv = c.DateTime(nullable: false, precision: 7),
                        EndRv = c.DateTime(nullable: false, precision: 7),
                        Duration = c.Int(nullable: false),
                        RdvStatusId = c.Int(nullable: false),
                        ReminderSend = c.Boolean(nullable: false),
                        ReminderSendLast = c.DateTime(nullable: false, precision: 7),
                        RdvEvenementRecurrenceID = c.Int(nullable: false),
                        GoogleId = c.String(maxLength: 50),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.RdvEvenementId)
                .ForeignKey("dbo.Fauteuil", t => t.FauteuilId)
                .ForeignKey("dbo.Patient", t => t.PatientId)
                .ForeignKey("dbo.Praticien", t => t.PraticienId)
                .ForeignKey("dbo.RdvEvenementRecurrence", t => t.RdvEvenementRecurrenceID)
                .ForeignKey("dbo.RdvStatus", t => t.RdvStatusId)
                .Index(t => new { t.CabinetId, t.PraticienId, t.FauteuilId }, name: "IDX_RDVEVT_CABPRATFAUT")
                .Index(t => t.PatientId, name: "IDX_RDVEVT_PATIENTID")
                .Index(t => new { t.Nom, t.Prenom }, name: "IDX_RDVEVT_NOMPRENOM")
                .Index(t => t.DateRv, name: "IDX_RDVEVT_DATERV")
                .Index(t => t.EndRv, name: "IDX_RDVEVT_ENDRV")
                .Index(t => t.RdvStatusId, name: "IDX_RDVEVT_STATUS")
                .Index(t => t.RdvEvenementRecurrenceID, name: "IDX_RDVEVT_RECURRID");
            
            CreateTable(
                "dbo.Patient",
                c => new
                    {
                        PatientId = c.Int(nullable: false, identity: true),
                        CampusId = c.Guid(nullable: false),
                        CabinetId = c.Int(nullable: false),
                        Identifiant = c.String(maxLength: 20),
                        RppsIdentifiantType = c.Int(nullable: false),
                        CountryId = c.Int(nullable: false),
                        Sexe = c.String(maxLength: 1),
                        Nom = c.String(nullable: false, maxLength: 50),
                        Prenom = c.String(nullable: false, maxLength: 100),
                        Alias = c.String(maxLength: 100),
                        TelephonePrincipal = c.String(nullable: false, maxLength: 32),
                        TelephoneSecondaire = c.String(maxLength: 32),
                        Adresse1 = c.String(nullable: false),
                        Adresse2 = c.String(),
                        Adresse3 = c.String(),
                        CodePostal = c.String(nullable: false, maxLength: 10),
                        Ville = c.String(nullable: false, maxLength: 100),
                        RdvCount = c.Int(nullable: false),
                        FrontColor = c.Int(nullable: false),
                        Image = c.Binary(),
                        DateNaissance = c.DateTime(nullable: false, precision: 7),
                        Email = c.String(maxLength: 50),
                        FullSearch = c.String(maxLength: 150),
                        Deleted = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.PatientId, name: "PK_dbo.Patient")
                .Index(t => new { t.Nom, t.Prenom }, name: "IDX_PATIENT_NOMPRENOM");
            
            CreateTable(
                "dbo.RdvEvenementRecurrence",
                c => new
                    {
                        RdvEvenementRecurrenceId = c.Int(nullable: false, identity: true),
                        RecurStart = c.DateTime(nullable: false, precision: 7),
                        RecurType = c.Short(nullable: false),
                        RecurDaysOfWeek = c.Short(nullable: false),
                        RecurWeeks = c.Short(nullable: false),
                        Duration = c.Int(nullable: false),
                        RecurInterval = c.Short(nullable: false),
                        RecurEnd = c.DateTime(nullable: false, precision: 7),
                        Until = c.Int(nullable: false),
                        ExDate = c.String(),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.RdvEvenementRecurrenceId);
            
            CreateTable(
                "dbo.RdvStatus",
                c => new
                    {
                        RdvStatusId = c.Int(nullable: false, identity: true),
                        IdType = c.Int(nullable: false),
                        Description = c.String(),
                    })
                .PrimaryKey(t => t.RdvStatusId);
            
            CreateTable(
                "dbo.User",
                c => new
                    {
                        UserId = c.Int(nullable: false, identity: true),
                        CampusId = c.Guid(nullable: false),
                        EntityId = c.Guid(nullable: false),
                        EntityTypeId = c.Int(nullable: false),
                        AnonymousUser = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.UserId);
            
            CreateTable(
                "dbo.Preference",
                c => new
                    {
                        PreferenceId = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        SettingId = c.Int(nullable: false),
                        Value = c.String(nullable: false),
                        EntityId = c.Int(nullable: false),
                        CanModify = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.PreferenceId)
                .ForeignKey("dbo.Setting", t => t.SettingId)
                .ForeignKey("dbo.User", t => t.UserId)
                .Index(t => t.UserId, name: "IDX_PREFERENCE_USERID")
                .Index(t => t.SettingId, name: "IDX_PREFERENCE_SETTINGID", unique: false);
            
            CreateTable(
                "dbo.Setting",
                c => new
                    {
                        SettingId = c.Int(nullable: false, identity: true),
                        EntityTypeId = c.Int(nullable: false),
                        Name = c.String(nullable: false),
                        Level = c.Boolean(nullable: false),
                        Description = c.String(nullable: false),
                        TypeControl = c.String(nullable: false),
                        SettingsChapterId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.SettingId)
                .ForeignKey("dbo.SettingsChapter", t => t.SettingsChapterId)
                .Index(t => t.SettingsChapterId, name: "IDX_SETTING_SETTINGCHAPTERID", unique: false);
            
            CreateTable(
                "dbo.SettingsChapter",
                c => new
                    {
                        SettingsChapterId = c.Int(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        Name = c.String(nullable: false, maxLength: 50),
                        Description = c.String(nullable: false, maxLength: 100),
                        Users = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.SettingsChapterId);
            
            CreateTable(
                "dbo.Country",
                c => new
                    {
                        CountryId = c.Int(nullable: false, identity: true),
                        IsoCode = c.String(nullable: false, maxLength: 10),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.CountryId)
                .Index(t => t.IsoCode, name: "IX_CountryIsoCode", unique: true);
            
            CreateTable(
                "dbo.Zone",
                c => new
                    {
                        ZoneId = c.Int(nullable: false, identity: true),
                        CountryId = c.Int(nullable: false),
                        Code = c.String(nullable: false, maxLength: 10),
                        Name = c.String(nullable: false, maxLength: 250),
                    })
                .PrimaryKey(t => t.ZoneId)
                .ForeignKey("dbo.Country", t => t.CountryId)
                .Index(t => new { t.Code, t.CountryId}, name: "IX_ZoneCountryCode", unique: true);
            
            CreateTable(
                "dbo.RdvExtraWorkTime",
                c => new
                    {
                        RdvExtraWorkTimeId = c.Int(nullable: false, identity: true),
                        SpecialDayId = c.Int(nullable: false),
                        FauteuilId = c.Int(nullable: false),
                        From = c.DateTime(nullable: false, storeType: "date"),
                        To = c.DateTime(storeType: "date"),
                        GroupId = c.Int(nullable: false),
                        IsShutDown = c.Boolean(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.RdvExtraWorkTimeId)
                .ForeignKey("dbo.Fauteuil", t => t.FauteuilId)
                .ForeignKey("dbo.SpecialDay", t => t.SpecialDayId)
                .Index(t => t.FauteuilId, name: "IDX_RDVEXTRAWORKTIME_FAUTEUILID", unique: false)
                .Index(t => t.SpecialDayId, name: "IDX_RDVEXTRAWORKTIME_SPECIALDAYID", unique: false);

            CreateTable(
                "dbo.SpecialDay",
                c => new
                    {
                        SpecialDayId = c.Int(nullable: false, identity: true),
                        CountryId = c.Int(nullable: true),
                        GroupId = c.Int(nullable: true),
                        ZoneId = c.Int(nullable: true),
                        From = c.DateTime(nullable: false),
                        To = c.DateTime(nullable: true),
                        Count = c.Int(nullable: false),
                        DayType = c.String(nullable: true, maxLength: 50, storeType: "nvarchar"),
                        IsOpen = c.Boolean(nullable: true),
                        Description = c.String(nullable: true, maxLength: 200, storeType: "nvarchar"),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.SpecialDayId)
                .ForeignKey("dbo.Country", t => t.CountryId, cascadeDelete: false)
                .ForeignKey("dbo.SpecialDay", t => t.GroupId, cascadeDelete: false)
                .ForeignKey("dbo.Zone", t => t.ZoneId, cascadeDelete: false)
                .Index(t => t.CountryId, name: "IDX_SPECIALDAY_COUNTRYID", unique: false)
                .Index(t => t.ZoneId, name: "IDX_SPECIALDAY_ZONEID", unique: false)
                .Index(t => t.GroupId, name: "IDX_SPECIALDAY_GROUPID", unique: false);

            CreateTable(
                "dbo.RdvHoraireOuverture",
                c => new
                    {
                        RdvHoraireOuvertureId = c.Int(nullable: false, identity: true),
                        CabinetId = c.Int(nullable: false),
                        FauteuilId = c.Int(nullable: false),
                        OpenMon = c.Boolean(nullable: false),
                        OpenMonAm = c.Boolean(nullable: false),
                        HMonAm = c.String(nullable: false),
                        DureeHMonAm = c.Short(nullable: false),
                        OpenMonPm = c.Boolean(nullable: false),
                        HMonPm = c.String(nullable: false),
                        DureeHMonPm = c.Short(nullable: false),
                        OpenTues = c.Boolean(nullable: false),
                        OpenTuesAm = c.Boolean(nullable: false),
                        HTuesAm = c.String(nullable: false),
                        DureeHTuesAm = c.Short(nullable: false),
                        OpenTuesPm = c.Boolean(nullable: false),
                        HTuesPm = c.String(nullable: false),
                        DureeHTuesPm = c.Short(nullable: false),
                        OpenWed = c.Boolean(nullable: false),
                        OpenWedAm = c.Boolean(nullable: false),
                        HWedAm = c.String(nullable: false),
                        DureeHWedAm = c.Short(nullable: false),
                        OpenWedPm = c.Boolean(nullable: false),
                        HWedPm = c.String(nullable: false),
                        DureeHWedPm = c.Short(nullable: false),
                        OpenThurs = c.Boolean(nullable: false),
                        OpenThursAm = c.Boolean(nullable: false),
                        HThursAm = c.String(nullable: false),
                        DureeHThursAm = c.Short(nullable: false),
                        OpenThursPm = c.Boolean(nullable: false),
                        HThursPm = c.String(nullable: false),
                        DureeHThursPm = c.Short(nullable: false),
                        OpenFri = c.Boolean(nullable: false),
                        OpenFriAm = c.Boolean(nullable: false),
                        HFriAm = c.String(nullable: false),
                        DureeHFriAm = c.Short(nullable: false),
                        OpenFriPm = c.Boolean(nullable: false),
                        HFriPm = c.String(nullable: false),
                        DureeHFriPm = c.Short(nullable: false),
                        OpenSat = c.Boolean(nullable: false),
                        OpenSatAm = c.Boolean(nullable: false),
                        HSatAm = c.String(nullable: false),
                        DureeHSatAm = c.Short(nullable: false),
                        OpenSatPm = c.Boolean(nullable: false),
                        HSatPm = c.String(nullable: false),
                        DureeHSatPm = c.Short(nullable: false),
                        OpenSun = c.Boolean(nullable: false),
                        OpenSunAm = c.Boolean(nullable: false),
                        HSunAm = c.String(nullable: false),
                        DureeHSunAm = c.Short(nullable: false),
                        OpenSunPm = c.Boolean(nullable: false),
                        HSunPm = c.String(nullable: false),
                        DureeHSunPm = c.Short(nullable: false),
                        Cree = c.DateTime(nullable: false, precision: 7),
                        UserCreateId = c.Guid(nullable: false),
                        Modifie = c.DateTime(nullable: false, precision: 7),
                        UserModifiyId = c.Guid(nullable: false),
                        RefreshTime = c.DateTime(nullable: false, precision: 7),

                    })
                .PrimaryKey(t => t.RdvHoraireOuvertureId)
                .ForeignKey("dbo.Fauteuil", t => t.FauteuilId)
                .Index(t => new { t.CabinetId, t.FauteuilId }, name: "IDX_RDVHORAIRE_PRATFAUT", unique: false);
            
            CreateTable(
                "dbo.AppRole",
                c => new
                    {
                        RoleId = c.Int(nullable: false, identity: true),
                        RoleName = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => t.RoleId)
                .Index(t => t.RoleName, name: "IDX_RoleName", unique: true);
            
            CreateTable(
                "dbo.RdvEvenementType",
                c => new
                    {
                        RdvEvenementId = c.Int(nullable: false),
                        RdvTypeId = c.Int(nullable: false),                        
                    })
                .PrimaryKey(t => new { t.RdvEvenementId, t.RdvTypeId })
                .ForeignKey("dbo.RdvEvenement", t => t.RdvEvenementId)
                .ForeignKey("dbo.RdvType", t => t.RdvTypeId)
                .Index(t => t.RdvEvenementId)
                .Index(t => t.RdvTypeId);
            
            CreateTable(
                "dbo.PraticienFauteuil",
                c => new
                    {
                        PraticienId = c.Int(nullable: false),
                        FauteuilId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.PraticienId, t.FauteuilId })
                .ForeignKey("dbo.Praticien", t => t.PraticienId)
                .ForeignKey("dbo.Fauteuil", t => t.FauteuilId)
                .Index(t => t.PraticienId)
                .Index(t => t.FauteuilId);
            
        }
    }
}
