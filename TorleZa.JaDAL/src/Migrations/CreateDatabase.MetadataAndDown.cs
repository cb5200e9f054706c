/*
 * Supplies Entity Framework with the identity and stored target model of a migration, and defines
 * how to reverse it. The metadata members read a fixed id and a resource string. Down takes the
 * schema apart in three passes: foreign keys, then indexes, then tables. Each pass must finish
 * before the next, so that no table is dropped while a constraint or index still hangs on it.
 */
namespace TorleZa.JaDAL.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class CreateDatabase : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// The manager is built from this class's type, so it looks in the resources embedded under
        /// the class's full name. GetString returns null when a key is absent.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(CreateDatabase));
        
        /// <summary>
        /// Entity Framework records this id in its migration history to tell whether the migration
        /// has been applied. It must stay identical once the migration has run against a database.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "201603311133462_CreateDatabase"; }
        }
        
        /// <summary>
        /// No source model is supplied for this migration.
        /// </summary>
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        /// <summary>
        /// Reads the serialized model snapshot stored under the resource key "Target". Entity
        /// Framework compares it with the current model to detect pending changes.
        /// </summary>
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        /// <summary>
        /// Reverses the schema in dependency order. A table cannot be dropped while another table's
        /// foreign key still refers to it, so every relation named here is released before any
        /// table goes.
        /// </summary>
        public override void Down()
        {
            // Each call names the dependent table, its key column, and the referenced table. For
            // example, this removes RdvHoraireOuverture.FauteuilId's link to Fauteuil.
            DropForeignKey("dbo.RdvHoraireOuverture", "FauteuilId", "dbo.Fauteuil");
            DropForeignKey("dbo.RdvExtraWorkTime", "SpecialDayId", "dbo.SpecialDay");
            DropForeignKey("dbo.SpecialDay", "ZoneId", "dbo.Zone");
            // Self-reference: SpecialDay.GroupId points back into SpecialDay. It has to be dropped
            // before SpecialDay itself can be removed.
            DropForeignKey("dbo.SpecialDay", "GroupId", "dbo.SpecialDay");
            DropForeignKey("dbo.SpecialDay", "CountryId", "dbo.Country");
            DropForeignKey("dbo.RdvExtraWorkTime", "FauteuilId", "dbo.Fauteuil");
            DropForeignKey("dbo.Zone", "CountryId", "dbo.Country");
            DropForeignKey("dbo.Praticien", "CabinetId", "dbo.Cabinet");
            DropForeignKey("dbo.Praticien", "UserId", "dbo.User");
            DropForeignKey("dbo.Preference", "UserId", "dbo.User");
            DropForeignKey("dbo.Preference", "SettingId", "dbo.Setting");
            DropForeignKey("dbo.Setting", "SettingsChapterId", "dbo.SettingsChapter");
            DropForeignKey("dbo.PraticienFauteuil", "FauteuilId", "dbo.Fauteuil");
            DropForeignKey("dbo.PraticienFauteuil", "PraticienId", "dbo.Praticien");
            DropForeignKey("dbo.RdvZoneActe", "RdvTypeId", "dbo.RdvType");
            DropForeignKey("dbo.RdvEvenementType", "RdvTypeId", "dbo.RdvType");
            DropForeignKey("dbo.RdvEvenementType", "RdvEvenementId", "dbo.RdvEvenement");
            DropForeignKey("dbo.RdvEvenement", "RdvStatusId", "dbo.RdvStatus");
            DropForeignKey("dbo.RdvEvenement", "RdvEvenementRecurrenceID", "dbo.RdvEvenementRecurrence");
            DropForeignKey("dbo.RdvEvenement", "PraticienId", "dbo.Praticien");
            DropForeignKey("dbo.RdvEvenement", "PatientId", "dbo.Patient");
            DropForeignKey("dbo.RdvEvenement", "FauteuilId", "dbo.Fauteuil");
            DropForeignKey("dbo.RdvType", "PraticienId", "dbo.Praticien");
            DropForeignKey("dbo.RdvZoneActe", "FauteuilId", "dbo.Fauteuil");
            DropForeignKey("dbo.Fauteuil", "PraticienId", "dbo.Praticien");
            // The array form targets the index whose name Entity Framework builds by convention
            // from the columns, so { "FauteuilId" } means IX_FauteuilId. The string form drops an
            // index by its explicit name, such as IDX_RoleName.
            DropIndex("dbo.PraticienFauteuil", new[] { "FauteuilId" });
            DropIndex("dbo.PraticienFauteuil", new[] { "PraticienId" });
            DropIndex("dbo.RdvEvenementType", new[] { "RdvTypeId" });
            DropIndex("dbo.RdvEvenementType", new[] { "RdvEvenementId" });
            DropIndex("dbo.AppRole", "IDX_RoleName");
            DropIndex("dbo.RdvHoraireOuverture", "IDX_RDVHORAIRE_PRATFAUT");
            DropIndex("dbo.SpecialDay", new[] { "GroupId" });
            DropIndex("dbo.SpecialDay", new[] { "ZoneId" });
            DropIndex("dbo.SpecialDay", new[] { "CountryId" });
            DropIndex("dbo.RdvExtraWorkTime", new[] { "SpecialDayId" });
            DropIndex("dbo.RdvExtraWorkTime", new[] { "FauteuilId" });
            DropIndex("dbo.Zone", "IX_ZoneCountryCode");
            DropIndex("dbo.Country", "IX_CountryIsoCode");
            DropIndex("dbo.Setting", new[] { "SettingsChapterId" });
            DropIndex("dbo.Preference", new[] { "SettingId" });
            DropIndex("dbo.Preference", new[] { "UserId" });
            DropIndex("dbo.Patient", "IDX_PATIENT_NOMPRENOM");
            DropIndex("dbo.RdvEvenement", new[] { "RdvEvenementRecurrenceID" });
            DropIndex("dbo.RdvEvenement", new[] { "RdvStatusId" });
            DropIndex("dbo.RdvEvenement", "IDX_RDVEVT_ENDRV");
            DropIndex("dbo.RdvEvenement", "IDX_RDVEVT_DATERV");
            DropIndex("dbo.RdvEvenement", "IDX_RDVEVT_NOMPRENOM");
            DropIndex("dbo.RdvEvenement", "IDX_RDVEVT_PATIENTID");
            DropIndex("dbo.RdvEvenement", "IDX_RDVEVT_CABPRATFAUT");
            DropIndex("dbo.RdvEvenement", new[] { "PraticienId" });
            DropIndex("dbo.RdvType", "IDX_RDVTYPE_CABPRAT");
            DropIndex("dbo.RdvZoneActe", new[] { "RdvTypeId" });
            DropIndex("dbo.RdvZoneActe", new[] { "FauteuilId" });
            DropIndex("dbo.Fauteuil", "IDX_FAUTEUIL_PRATICIENID");
            DropIndex("dbo.Praticien", new[] { "CabinetId" });
            DropIndex("dbo.Praticien", "IDX_PRATICIEN_NOMPRENOM");
            DropIndex("dbo.Praticien", new[] { "UserId" });
            DropIndex("dbo.Cabinet", "IDX_CABINET_CODEPOSTAL");
            DropIndex("dbo.Cabinet", "IDX_CABINET_NOM");
            // Tables referring to others go first, so referenced tables such as Fauteuil,
            // Praticien and Cabinet come last. This matches the foreign keys released above.
            DropTable("dbo.PraticienFauteuil");
            DropTable("dbo.RdvEvenementType");
            DropTable("dbo.AppRole");
            DropTable("dbo.RdvHoraireOuverture");
            DropTable("dbo.SpecialDay");
            DropTable("dbo.RdvExtraWorkTime");
            DropTable("dbo.Zone");
            DropTable("dbo.Country");
            DropTable("dbo.SettingsChapter");
            DropTable("dbo.Setting");
            DropTable("dbo.Preference");
            DropTable("dbo.User");
            DropTable("dbo.RdvStatus");
            DropTable("dbo.RdvEvenementRecurrence");
            DropTable("dbo.Patient");
            DropTable("dbo.RdvEvenement");
            DropTable("dbo.RdvType");
            DropTable("dbo.RdvZoneActe");
            DropTable("dbo.Fauteuil");
            DropTable("dbo.Praticien");
            // Cabinet is removed last because Praticien, dropped just before it, referred to it
            // through CabinetId.
            DropTable("dbo.Cabinet");
        }
    }
}
