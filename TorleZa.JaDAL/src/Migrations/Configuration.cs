/*
 * Seeds the Entity Framework database after migrations with reference data: a colour palette,
 * countries, French zones, a tree of special days, roles, appointment statuses, settings chapters
 * and settings. Most steps use AddOrUpdate keyed on a natural field, so running the seed again
 * updates matching rows instead of duplicating them. Special days are written only into an empty
 * table. Order matters because later steps query rows that earlier steps saved, such as the FR
 * country, its zones and the chapters. Further helpers build per-cabinet sample data in a chain:
 * practitioners, chairs, appointment types, opening hours, patients read from an embedded CSV, and
 * random appointments.
 */
using CsvHelper;
using CsvHelper.Configuration;
using TorleZa.JaModel;
using JaUtils;
using System;
using System.Data.Entity.Migrations;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;

namespace TorleZa.JaDAL.Migrations
{
    /// <summary>
    /// Migration configuration for TorleZaContext; Entity Framework calls its Seed override after
    /// applying migrations.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<TorleZaContext>
    {

        /// <summary>
        /// Holds the patients parsed from the embedded CSV on the first CreatePatient call, so
        /// later cabinets reuse the parsed list instead of reading the resource again.
        /// </summary>
        private List<Patient> readPatient;


        /// <summary>
        /// Four chair colours, each packing three 0–255 components as (a*256+b)*256+c. The first is
        /// 205*65536 + 230*256 + 247 = 13494007, which is 0xCDE6F7. CreateFauteuil cycles through
        /// them by chair counter.
        /// </summary>
        int [] CouleurArray = { (205 * 256 + 230) * 256 + 247, (223 * 256 + 243) * 256 + 187,
                                (255 * 256 + 239) * 256 + 197, (255 * 256 + 210) * 256 + 150 };

        /// <summary>
        /// With automatic migrations off, model changes reach the database only through explicit
        /// code-based migrations.
        /// </summary>
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        /// <summary>
        /// Runs on every database update, so each step must be repeatable: AddOrUpdate keys or
        /// emptiness guards keep reruns from adding duplicate rows.
        /// </summary>
        protected override void Seed(TorleZaContext context)
        {
            //  This method will be called after migrating to the latest version.

            CreateColorPalette(context);
            // Must run before CreateZones, which looks up the FR country with First and throws if
            // it is absent.
            CreateCountries(context);
            // Must run before CreateSpecialDays, which reads the AlsMos zone by code.
            CreateZones(context);
            // Saves nothing itself. Its added entities are written by the SaveChanges in
            // CreateSettingsChapters later on this same context.
            CreateSpecialDays(context);

            // Roles are added without their own SaveChanges and are persisted by a later
            // SaveChanges on this context.
            CreateRoles(context);

            // Like roles, the statuses are persisted by the SaveChanges that
            // CreateSettingsChapters issues.
            CreateStatusRdv(context);
            // Chapters must be saved before CreateSettings, because it reads their
            // SettingsChapterId values from the database.
            CreateSettingsChapters(context);
            // Runs last because each setting needs a chapter id. A missing chapter makes
            // FirstOrDefault return null and the id access throw.
            CreateSettings(context);


          
        }

        //****************************************************************************
        // Create palettes de couleurs
        //****************************************************************************
        /// <summary>
        /// Création de la table des couleurs
        /// </summary>
        /// <param name="context"></param>
        private void CreateColorPalette(TorleZaContext context)
        {
           
            // Keyed on Name: a rerun finds existing names and overwrites their Color, and adds
            // only new names. Hex literals such as 0XC9BBE8 and packed products hold the same
            // layout. For example, Gris is (128*256+128)*256+128 = 8421504, which is 0x808080.
            context.ColorPalettes.AddOrUpdate(
                 c => c.Name,
                 new ColorPalette { Name = "C1", Color = 0XC9BBE8 },
                 new ColorPalette { Name = "C2", Color = 0XBBE8D8 },
                 new ColorPalette { Name = "C3", Color = 0XE8E7BB },
                 new ColorPalette { Name = "C4", Color = 0XE8D1BB },
                 new ColorPalette { Name = "C5", Color = 0XE8C0BB },
                 new ColorPalette { Name = "C6", Color = 0XB596A8 },
                 new ColorPalette { Name = "C7", Color = 0X9698B5 },
                 new ColorPalette { Name = "C8", Color = 0X96B0B5 },
                 new ColorPalette { Name = "C9", Color = 0X96B59B },
                 new ColorPalette { Name = "C10", Color = 0XB5B596 },
                 new ColorPalette { Name = "C11", Color = 0XF3A793 },
                 new ColorPalette { Name = "C12", Color = 0XD993F3 },
                 new ColorPalette { Name = "C13", Color = 0X939AF3 },
                 new ColorPalette { Name = "C14", Color = 0X93EBF3 },
                 new ColorPalette { Name = "C15", Color = 0X93F39A },
                 new ColorPalette { Name = "C16", Color = 0XF0F393 },
                 new ColorPalette { Name = "C17", Color = 0XF3C293 },
                 new ColorPalette { Name = "C18", Color = 0XEC7908 },
                 new ColorPalette { Name = "C19", Color = 0XEC08B9 },
                 new ColorPalette { Name = "C20", Color = 0X6908EC },
                 new ColorPalette { Name = "C21", Color = 0X0894EC },
                 new ColorPalette { Name = "C22", Color = 0X08ECDF },
                 new ColorPalette { Name = "C23", Color = 0X08EC73 },
                 new ColorPalette { Name = "C24", Color = 0XC9EC08 },
                 new ColorPalette { Name = "C25", Color = 0XEC8E08 },
                 new ColorPalette { Name = "C26", Color = 0XC3C1BE },
                 new ColorPalette { Name = "C27", Color = 0XA29E9C },
                 new ColorPalette { Name = "C28", Color = 0XEFE8E6 },
                 new ColorPalette { Name = "C29", Color = 0XE6E6EF },
                 new ColorPalette { Name = "C30", Color = 0XEFE6EE },

                 new ColorPalette { Name = "Maron", Color = (128 * 256 + 128) * 256 },
                 new ColorPalette { Name = "Bleu", Color = 128 },
                 new ColorPalette { Name = "Jaune", Color = (255 * 256 + 255) * 256 },
                 new ColorPalette { Name = "Bleu clair", Color = 255 },
                 new ColorPalette { Name = "Cyan clair", Color = 255 * 256 + 255 },
                 new ColorPalette { Name = "Noir", Color = 0 },
                 new ColorPalette { Name = "Rouge", Color = (128 * 256) * 256 },
                 new ColorPalette { Name = "Vert", Color = 128 * 256 },
                 new ColorPalette { Name = "Magenta", Color = (128 * 256 + 0) * 256 + 128 },
                 new ColorPalette { Name = "Cyan", Color = 128 * 256 + 128 },
                 new ColorPalette { Name = "Gris", Color = (128 * 256 + 128) * 256 + 128 },
                 new ColorPalette { Name = "Gris clair", Color = (192 * 256 + 192) * 256 + 192 },
                 new ColorPalette { Name = "Rouge clair", Color = (255 * 256) * 256 },
                 new ColorPalette { Name = "Vert clair", Color = 255 * 256 },
                 new ColorPalette { Name = "Magenta clair", Color = (255 * 256 + 0) * 256 + 255 },
                 new ColorPalette { Name = "Blanc", Color = (255 * 256 + 255) * 256 + 255 }
                );
            // Saves right away so the palette rows exist even if a later seed step throws.
            context.SaveChanges();
        }



        //****************************************************************************
        // Create Country
        //****************************************************************************
        /// <summary>
        /// Création des pays
        /// </summary>
        /// <param name="context"></param>
        private void CreateCountries(TorleZaContext context)
        {
            // Keyed on IsoCode, so each code maps to one row and a rerun refreshes only the
            // Description.
            context.Countries.AddOrUpdate(
                c => c.IsoCode,
                new Country { IsoCode = "FR", Description = "France" },
                new Country { IsoCode = "ES", Description = "Espagne" },
                new Country { IsoCode = "US", Description = "Etats-Unis" },
                new Country { IsoCode = "CA", Description = "Canada" }
                );
            // The save is required before CreateZones: its LINQ query goes to the database and
            // would not see countries that are only added to the context.
            context.SaveChanges();
        }

        //****************************************************************************
        // Create Zone
        //****************************************************************************
        /// <summary>
        /// Création des zones
        /// </summary>
        /// <param name="context"></param>
        private void CreateZones(TorleZaContext context)
        {
            // Throws InvalidOperationException when no FR country is stored, so CreateCountries
            // must have run and saved first.
            var france = context.Countries.First(c => c.IsoCode == "FR");
          
            // Keyed on Code. All four zones belong to France through the CountryId read just
            // above.
            context.Zones.AddOrUpdate(
                z => z.Code,
                new Zone { CountryId = france.CountryId, Code="FR",Description = "Métropole" },
                new Zone { CountryId = france.CountryId, Code="AlsMos",Description = "Alsace,Moselle" },
                new Zone { CountryId = france.CountryId, Code="MAR",Description = "Martinique" },
                new Zone { CountryId = france.CountryId, Code="RE",Description = "La Réunion" }
                );
            // Saved so that CreateSpecialDays can query these zones from the database.
            context.SaveChanges();
        }

        //****************************************************************************
        // Create Special Day
        //****************************************************************************
        /// <summary>
        /// Création des jours spéciaux
        /// </summary>
        /// <param name="context"></param>
        private void CreateSpecialDays(TorleZaContext context)
        {
            //Rules :
            //FESTIVE : Jours fériés, rendez-vous possible selon les paramètres du cabinet.
            //WORKDAY : Jours travaillés, non-reconductible d'une année sur l'autre 
            //NOT_applicable_ON : Lieux où la règle ne s'applique pas
            //YEARLY : Règle se reconduisant tous les ans.
            //MANUAL_INSERTION : Date fixe ou variable(si l'unité est un PAYS, la date sera ignorée. Si l'unité est une ZONE, le StartsAt et EndsAt doivent être mutipliés par deux)

            if (!context.SpecialDays.Any())
            {
                // Runs only when no special day exists at all, so a rerun leaves an existing
                // calendar untouched, including any edits made to it.
                var france = context.Countries.First(c => c.IsoCode == "FR");
                // Deferred query: each First on zones below issues its own database query,
                // filtered to France's zones.
                var zones = context.Zones.Where(z => z.CountryId == france.CountryId);
               
                // Root node of the tree. It has no rule or date, and its description copies the
                // country's description. Every other node hangs below it through Group.
                var grpJourFerieFrance = new SpecialDay
                {
                    Description = france.Description,
                    CountryId = france.CountryId,
                };

                // National public-holiday group under the root, marked IsHoliday. Fixed-date
                // holidays and Easter Monday attach to it.
                var grpJourFerieNationnal = new SpecialDay
                {
                    Description = "Jours fériés",
                    CountryId = france.CountryId,
                    IsHoliday = true,
                    Group = grpJourFerieFrance,
                };

                // MANUAL_INSERTION node. It carries no date itself; its children below each supply
                // one concrete date.
                var CompJourFerieIntraZone = new SpecialDay
                {
                    Rule = JaSpecialDayRules.MANUAL_INSERTION.ToString(),
                    Description = "Lundi de pâques",
                    CountryId = france.CountryId,
                    Group = grpJourFerieNationnal
                    
                };

                //VACANCES
              
                var grpVac = new SpecialDay
                {
                    Description = "Vacances scolaires",
                    CountryId = france.CountryId,
                    IsHoliday = false,
                    Group = grpJourFerieFrance, // raccourci
                };

                // Zones A, B and C each group their own vacation periods. The zone periods below
                // carry StartsAt and EndsAt but no Description.
                var CompZonneA = new SpecialDay
                {
                    Description = "Zone A",
                    CountryId = france.CountryId,
                    Group = grpVac
                    
                };

                // Same pattern as Zone A; its periods are listed further down with their own
                // ranges.
                var CompZonneB = new SpecialDay
                {
                    Description = "Zone B",
                    CountryId = france.CountryId,
                    Group = grpVac
                };

                // Same pattern as Zone A, holding Zone C's vacation ranges.
                var CompZonneC = new SpecialDay
                {
                    Description = "Zone C",
                    CountryId = france.CountryId,
                    Group = grpVac
                };


                // Node tied to the AlsMos zone through ZoneId. Its description joins the two
                // descriptions with " \ ", giving "France \ Alsace,Moselle" from the seeded data.
                // Both lookups throw if that zone was not saved.
                var CompVaAlsMos = new SpecialDay{
                    Description=france.Description + " \\ " + zones.First(z => z.Code == "AlsMos").Description,
                    CountryId = france.CountryId,
                    ZoneId=zones.First(z => z.Code == "AlsMos").ZoneId
                    
                };
              
                // Keyed on Description. Group nodes that are not passed in directly, such as
                // grpJourFerieNationnal and grpVac, are reached through the Group references of
                // their children. YEARLY entries keep a StartsAt whose month and day define the
                // recurrence.
                context.SpecialDays.AddOrUpdate(
                 s => s.Description,
                 grpJourFerieFrance,
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2015,1,1), // Attention pas pris en compte dans la détection par annéeS
                     Rule = JaSpecialDayRules.YEARLY.ToString(),
                     Description = "Jour de l'an", 
                     Group = grpJourFerieNationnal
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2015,12,25),
                     Rule = JaSpecialDayRules.YEARLY.ToString(),
                     Description = "Noël", 
                     Group = grpJourFerieNationnal
                 },
                 CompJourFerieIntraZone,
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,3,28),
                     Group = CompJourFerieIntraZone
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2017,4,17),
                     Group = CompJourFerieIntraZone
                 },


                 CompZonneA,
                 CompZonneB,
                 CompZonneC,

                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,4,11),
                     EndsAt = new DateTime(2016,4,28),
                     Group = CompZonneA
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,4,4),
                     EndsAt = new DateTime(2016,4,17),
                     Group = CompZonneB
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,4,18),
                     EndsAt = new DateTime(2016,5,1),
                     Group = CompZonneC
                 },

                  new SpecialDay
                 {
                     StartsAt = new DateTime(2016,7,6),
                     EndsAt = new DateTime(2016,8,31),
                     Group = CompZonneA
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,7,6),
                     EndsAt = new DateTime(2016,8,31),
                     Group = CompZonneB
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,7,6),
                     EndsAt = new DateTime(2016,8,31),
                     Group = CompZonneC
                 },

                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,10,20),
                     EndsAt = new DateTime(2016,11,2),
                     Group = CompZonneA
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,10,20),
                     EndsAt = new DateTime(2016,11,2),
                     Group = CompZonneB
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2016,10,20),
                     EndsAt = new DateTime(2016,11,2),
                     Group = CompZonneC
                 },
                 new SpecialDay
                 {
                     StartsAt = new DateTime(2015,12,26),
                     IsHoliday = true,
                     Rule = JaSpecialDayRules.YEARLY.ToString(),
                     Description = "Lendemain de Noël", 
                     Group = CompVaAlsMos
                 }
                );



            }
        }



        //****************************************************************************
        // Create Roles
        //****************************************************************************
        /// <summary>
        /// Création des role (fonction)
        /// </summary>
        /// <param name="context"></param>
        private void CreateRoles(TorleZaContext context)
        {
            // Eight roles, keyed on RoleName, which is the enum member's name from ToString.
            // Renaming an enum member would add a new row on the next seed rather than renaming
            // the old one.
            context.Roles.AddOrUpdate(
                r => r.RoleName,
                new AppRole
                {
                    RoleName = RoleName.Administrateur.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Operateur.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Gestion.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Consultation.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Cabinet.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Praticien.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Assistante.ToString()
                },
                new AppRole
                {
                    RoleName = RoleName.Externe.ToString()
                }
              
                
            );
        }
        /// <summary>
        /// Ensures a cabinet with a fixed Guid exists. Its TimeZoneId is later read by
        /// CreateAgenda.
        /// </summary>
        private void CreateCabinet(TorleZaContext context)
        {
            // Keyed on CabinetGuid, so a rerun updates TimeZoneId on the same row. Nothing here
            // calls SaveChanges.
            context.Cabinets.AddOrUpdate(
                c=> c.CabinetGuid,
                new Cabinet
                {
                    CabinetGuid = Guid.Parse("1e349dba-5607-4a51-ad0a-52c982bcd1ed"),
                    TimeZoneId = "Europe/Paris"
                }
            );
        }

        /// <summary>
        /// Three chapters, each upserted on its Chapter enum value.
        /// </summary>
        private void CreateSettingsChapters(TorleZaContext context)
        {
            // The Chapter enum value is the match key, so Title and BriefOverview can change
            // across runs without creating duplicates.
            context.SettingsChapters.AddOrUpdate(
                s=>s.Chapter,
                new SettingsChapter{
                    Chapter= JaSettingsChapters.Fauteuils, 
                    IsActiv=true, 
                    Title = "Affichage des fauteuils",
                    BriefOverview = "Réglage des fauteuils"
                }
            );

            // The Affichage chapter is the one that CreateSettings attaches its settings to.
            context.SettingsChapters.AddOrUpdate(
              s => s.Chapter,
              new SettingsChapter
              {
                  Chapter = JaSettingsChapters.Affichage,
                  IsActiv = true,
                  Title = "Affichage",
                  BriefOverview = "Ajustez vos affichages"
              }
          );

            // Mobile chapter, same pattern as the two above.
            context.SettingsChapters.AddOrUpdate(
            s => s.Chapter,
            new SettingsChapter
            {
                Chapter = JaSettingsChapters.Mobile,
                IsActiv = true,
                Title = "Vue mobile",
                BriefOverview = "Réglez vos affichages sur mobile"
            });

            // Writes the chapters, along with the roles, statuses and special days still pending
            // on this context, so CreateSettings can query chapter ids.
            context.SaveChanges();
        }


        /// <summary>
        /// Utiliser pour ajouter les settings,
        /// Attention: Le bloc des settings doit être situé à la fin du seeding
        /// </summary>
        /// <param name="context"></param>
        private void CreateSettings(TorleZaContext context)
        {
            // Each lookup returns null if the chapter row is absent, which the property accesses
            // below would turn into a NullReferenceException.
            var chapterFauteuilsAfficher = context.SettingsChapters.Where(sc => sc.Chapter == JaSettingsChapters.Fauteuils).FirstOrDefault();
            // Every setting below uses this chapter's id.
            var chapterAffichage = context.SettingsChapters.Where(sc => sc.Chapter == JaSettingsChapters.Affichage).FirstOrDefault();
            // Each lookup filters on one enum value, so at most one row is expected per chapter.
            var chapterVueMob = context.SettingsChapters.Where(sc => sc.Chapter == JaSettingsChapters.Mobile).FirstOrDefault();
            
            // Settings are keyed on Definition. SerializedType stores the CLR full type name of a
            // sample value, such as a generic List of Int32 here, paired with a DefaultValue
            // string to convert.
            context.Settings.AddOrUpdate(
                s => s.Definition,
                new Setting
                {
                    Definition = JaSettings.fauteuilsAffiches,
                    Description = "Liste des fauteuils à afficher",
                    DefaultValue = "",
                    SerializedType = (new List<int>()).GetType().FullName.ToString(),
                    SettingsChapterId = chapterAffichage.SettingsChapterId,
                    Displayable=false,
                }
            );

            // (false).GetType().FullName gives "System.Boolean", and DefaultValue "false" is the
            // string form of that type.
            context.Settings.AddOrUpdate(
                s => s.Definition,
                new Setting
                {
                    Definition = JaSettings.afficherNomPatient,
                    Description = "Masquer les noms des patients",
                    DefaultValue = "false",
                    SerializedType = (false).GetType().FullName.ToString(),
                    SettingsChapterId = chapterAffichage.SettingsChapterId,
                    Displayable=true,
                }
             );
            // Boolean setting with DefaultValue "false", shown to users because Displayable is
            // true.
            context.Settings.AddOrUpdate(
               s => s.Definition,
               new Setting
               {
                   Definition = JaSettings.afficherObservation,
                   Description = "Masquer les observations",
                   DefaultValue = "false",
                   SerializedType = (false).GetType().FullName.ToString(),
                   SettingsChapterId = chapterAffichage.SettingsChapterId,
                   Displayable = true,
               }
            );

            // "".GetType().FullName gives "System.String", and the default view name is stored as
            // plain text.
            context.Settings.AddOrUpdate(
               s => s.Definition,
               new Setting
               {
                   Definition = JaSettings.vueDeClarage,
                   Description = "Vue à afficher à la connexion",
                   DefaultValue = "workweek",
                   SerializedType = "".GetType().FullName.ToString(),
                   SettingsChapterId = chapterAffichage.SettingsChapterId,
                   Displayable = false,
               }
            );

            // (15).GetType().FullName gives "System.Int32". DefaultValue "15" is the slot length
            // as text.
            context.Settings.AddOrUpdate(
              s => s.Definition,
              new Setting
              {
                  Definition = JaSettings.slotDeTemps,
                  Description = "Temps d'un slot",
                  DefaultValue = "15",
                  SerializedType = (15).GetType().FullName.ToString(),
                  SettingsChapterId = chapterAffichage.SettingsChapterId,
                  Displayable = false,
              }
           );

            // Boolean setting with default "false", hidden from display.
            context.Settings.AddOrUpdate(
              s => s.Definition,
              new Setting
              {
                  Definition = JaSettings.afficherRdvManque,
                  Description = "Afficher les statuts rdv manqués",
                  DefaultValue = "false",
                  SerializedType = (false).GetType().FullName.ToString(),
                  SettingsChapterId = chapterAffichage.SettingsChapterId,
                  Displayable = false,
              }
           );

            // Int32 setting whose default threshold is "3".
            context.Settings.AddOrUpdate(
             s => s.Definition,
             new Setting
             {
                 Definition = JaSettings.seuilRdvManqueAlert,
                 Description = "Seuil d'alerte du nb de rdv manqués",
                 DefaultValue = "3",
                 SerializedType = (3).GetType().FullName.ToString(),
                 SettingsChapterId = chapterAffichage.SettingsChapterId,
                 Displayable = false,
             }
          );

            // SerializedType is taken from false, but only the type matters, so this is still a
            // Boolean setting, here with default "true".
            context.Settings.AddOrUpdate(
                s => s.Definition,
                new Setting
                {
                    Definition = JaSettings.suiviSouris,
                    Description = "Suivre la souris avec l'horloge",
                    DefaultValue = "true",
                    SerializedType = (false).GetType().FullName.ToString(),
                    SettingsChapterId = chapterAffichage.SettingsChapterId,
                    Displayable = false,
                }
              );

            // Persists all the setting upserts together.
            context.SaveChanges();
        }

        
     
        /// <summary>
        /// Upserts a user with a fixed Guid and links it to the cabinet id passed in.
        /// </summary>
        private void CreateUsers(TorleZaContext context,int cabid)
        {
            // Keyed on UserGuid, so a rerun changes only CabinetId on the same row.
            context.Users.AddOrUpdate(
                u => u.UserGuid,
                new User
                {
                    UserGuid = new Guid("f199b99b-b7e4-47b5-8547-985bbcce686e"),
                    CabinetId = cabid
                }
            );
            // Saved so that CreatePraticien can read a user back with First.
            context.SaveChanges();
        }

        /// <summary>
        /// Adds sample practitioners to a cabinet that has none. Every practitioner shares one
        /// user's UserId.
        /// </summary>
        private void CreatePraticien(TorleZaContext context,int cabid)
        {
            // Skips the whole block when the cabinet already has practitioners. The SaveChanges at
            // the end then has nothing new to write.
            if (!context.Praticiens.Where(p => p.CabinetId == cabid).Any())
            {
                // Takes any stored user and throws if the Users table is empty, so CreateUsers
                // must run first.
                var user = context.Users.First();
                
                // IndexPraticienCabinet numbers the practitioners within the cabinet, starting at
                // 1.
                context.Praticiens.Add(
                    new Praticien
                    {
                        CabinetId = cabid,
                        IndexPraticienCabinet = 1,
                        UserId = user.UserId,
                        Civilite = "Dr",
                        Nom = "Martin",
                        Prenom = "Pierre",
                        Telephone = "10.20.30.40.59",
                        Email = "pierre.martin@cabinet.example",
                    }
                );

                // Second practitioner, index 2, with its own phone and email.
                context.Praticiens.Add(
                    new Praticien
                    {
                        CabinetId = cabid,
                        IndexPraticienCabinet = 2,
                        UserId = user.UserId,
                        Civilite = "Dr",
                        Nom = "Martin",
                        Prenom = "Martine",
                        Telephone = "10.20.30.40.58",
                        Email = "martine.martin@cabinet.example",
                    }
                );

                // Third practitioner, index 3.
                context.Praticiens.Add(
                    new Praticien
                    {
                        CabinetId = cabid,
                        IndexPraticienCabinet = 3,
                        UserId = user.UserId,
                        Civilite = "Dr",
                        Nom = "Durand",
                        Prenom = "Paul",
                        Telephone = "10.20.30.40.57",
                        Email = "paul.durand@cabinet.example",
                    }
                );

                // Fourth practitioner, index 4, with no phone or email.
                context.Praticiens.Add(
                    new Praticien
                    {
                        CabinetId = cabid,
                        IndexPraticienCabinet = 4,
                        UserId = user.UserId,
                        Civilite = "Mr",
                        Nom = "Durand",
                        Prenom = "Paul",
                    }
                );


                // Only cabinet ids above 1 get the extra practitioners.
                if (cabid > 1)
                {
                    // Inclusive bound: i runs from 0 to 5, adding six practitioners whose index is
                    // 4 + i.
                    for (int i = 0; i <= 5; i++)
                    {
                        // The short cast is needed because 4 + i is an int. Names get the loop
                        // number appended, for example Prat_Nom0.
                        context.Praticiens.Add(
                            new Praticien
                            {
                                CabinetId = cabid,
                                IndexPraticienCabinet = (short)(4 + i),
                                UserId = user.UserId,
                                Civilite = "M",
                                Nom = "Prat_Nom" + i,
                                Prenom = "Prat_Prenom" + i,
                            }
                        );
                    }

                }

            }

            // Saved so that CreateFauteuil and CreateTypeRdv can query these practitioners.
            context.SaveChanges();
        }

        /// <summary>
        /// Creates one chair per practitioner of the cabinet, but only when the cabinet has no
        /// chairs yet.
        /// </summary>
        private void CreateFauteuil(TorleZaContext context, int cabid)
        {
            // Guard on existing chairs, so a rerun never adds a second set.
            if (!context.Fauteuils.Where(f => f.CabinetId == cabid).Any())
            {

                // Running chair number across all practitioners, used for the name, the room and
                // the colour.
                int cpt = 0;
                // Practitioners are materialised with ToList before the loop, so adding chairs
                // inside it does not run against an open query.
                context.Praticiens.Where(p => p.CabinetId == cabid).ToList().ForEach(p =>
                {
                    // The counter is raised first, so the first chair gets 1.
                    int curindex = cpt;
                     // cpt is captured by the lambda and keeps its value from one practitioner to
                     // the next.
                     cpt = curindex + 1;
                     // Numbers the new chair after the chairs already in the practitioner's
                     // Fauteuils collection; for a practitioner with none it is 1.
                     int indexFauteuilPerPraticien = p.Fauteuils.Count + 1;
                     // Colour index (cpt - 1) % 4 cycles through CouleurArray: chairs 1 to 4 take
                     // entries 0 to 3, and chair 5 returns to entry 0.
                     context.Fauteuils.Add(
                        new Fauteuil
                        {
                             CabinetId = cabid,
                             Nom = string.Format("fauteuil_{0}", cpt),
                             Praticien = p,
                             Salle = "Salle " + cpt,
                             Couleur = CouleurArray[(cpt - 1)  % 4],
                             IndexFauteuilPerPraticienId =indexFauteuilPerPraticien
                        }
                     );

                });

               // Saved so that CreateHoraireOuverture and CreateAgenda can query the chairs.
               context.SaveChanges();

            }
        }

        /// <summary>
        /// Gives each practitioner of the cabinet its own set of appointment types, once per
        /// cabinet.
        /// </summary>
        private void CreateTypeRdv(TorleZaContext context, int cabid)
        {

            // The guard is per cabinet. If any type exists for the cabinet, no practitioner
            // receives types.
            if (!context.RdvTypes.Where(t => t.CabinetId == cabid).Any())
            {
                // Materialised with ToList before looping, so PraticienId is read from loaded
                // rows.
                context.Praticiens.Where(p => p.CabinetId == cabid).ToList().ForEach(p =>
                {
                    // 21 types per practitioner. Duree is read as minutes by CreateAgenda, and
                    // Couleur uses the same packed layout as the palette.
                    List<RdvType> rdvTypes = new List<RdvType>()
                    {
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Labo", Duree = 15, Couleur = (255*256 +84)*256+50 }, //Orange
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "1er rendez-vous", Duree = 60, Couleur=4*256+68}, //Vert
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Chirurgie / Paro", Duree = 30,Couleur=(191*256+ 0)*256+ 96}, //Rouge bordeau
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Empreinte IC", Duree = 30, Couleur=(0*256+179)*256+ 0}, //Vert foncé
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Détartrage", Duree = 30,Couleur = (128*256+128)*256 }, //Gris
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Essayage prothèse", Duree = 15, Couleur=128 }, //Bleu foncé
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Endo", Duree = 30, Couleur= (128 * 256 + 0) * 256 + 128}, //Violet foncé
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Caries",Duree = 30,  Couleur= (0*256+128)*256+128}, //Cyan foncé
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Emp app mobile", Duree = 15, Couleur=(128*256+128)*256+128 }, //Gris
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Contrôle", Duree = 30, Couleur=(192*256+192)*256+192}, //Gris clair
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Chirurgie importante", Duree = 60, Couleur= (255*256+ 85)*256+85}, //Rouge
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "CEREC", Duree = 90, Couleur= 82*256*256+133*256+91}, //Vert bouteille
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Empreinte couronne", Duree = 45, Couleur=(255*256+255)*256+108}, //Jaune
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Provisoire", Duree = 30, Couleur=89*256*256+89*256+255}, //Bleu
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Livraison", Duree = 30, Couleur=(255*256+0)*256+255}, //Rose
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Emp/Cire/MAQ", Duree = 15, Couleur=(125*256+125)*256+255 }, //Bleu ciel
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "1er consultation", Duree = 15, Couleur=(255*256+255)*256+255}, //Blanc
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Panoramique", Duree = 10, Couleur=(255*256+ 122)*256+73}, //Rose foncé
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Formation", Duree = 60, Couleur=(161*256+114)*256+255 }, //Violet
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Maintenance", Duree = 60, Couleur=(112*256+188)*256+255}, //Bleu moyen
                        new RdvType { CabinetId = cabid,PraticienId = p.PraticienId, Libelle = "Pause café", Duree = 10, Couleur=(193*256+158)*256+39}//Violet Clair
                    };

                    // Types are only added here; the single SaveChanges after the loop writes all
                    // of them.
                    context.RdvTypes.AddRange( rdvTypes );
                });

                // Types must be saved before CreateAgenda queries them by PraticienId.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Five appointment statuses keyed on the JaRdvStatus value. CreateAgenda later picks one
        /// by enum value.
        /// </summary>
        private void CreateStatusRdv(TorleZaContext context)
        {
            
            // Keyed on Status, so a rerun updates only the French Description.
            context.RdvStatus.AddOrUpdate(
                    s => s.Status,
                
                    new RdvStatus
                    {
                        Status = JaRdvStatus.Manque,
                        Description = "Manqué",
                    },
                    new RdvStatus
                    {
                        Status = JaRdvStatus.Excuse,
                        Description = "Excusé",
                    },
                    new RdvStatus
                    {
                        Status = JaRdvStatus.Arrive,
                        Description = "Arrivé",
                    },
                    new RdvStatus
                    {
                        Status = JaRdvStatus.Planned,
                        Description = "Planifié",
                    },
                    new RdvStatus
                    {
                        Status = JaRdvStatus.Confirmed,
                        Description = "Confirmé",
                    }
                );

        }

        /// <summary>
        /// Builds a weekly opening schedule for each chair of the cabinet, unless the cabinet
        /// already has one.
        /// </summary>
        private void CreateHoraireOuverture(TorleZaContext context, int cabid)
        {
             // Guard on existing schedule rows for this cabinet.
             if (!context.RdvHoraireOuvertures.Where(o => o.CabinetId == cabid).Any())
             {
                 // Throws if the cabinet does not exist. The result is never read afterwards, so
                 // this line only enforces that precondition.
                 var cabinet = context.Cabinets.First(c=> c.CabinetId == cabid);

                 // Chairs are loaded with ToList so the loop can add rows while iterating.
                 foreach (var fauteuil in context.Fauteuils.Where(f=> f.CabinetId == cabid).ToList())
                 {
                     // Seven rows per chair, with JourSemaine from 0 to 6.
                     for (short jour = 0; jour < 7; jour++)
                     {
                         // Day 0 is marked as a closed day, and every other day opens 9–12 and
                         // 14–19. The times sit on a fixed day, so only their time of day varies.
                         // Setting both Fauteuil and FauteuilId links the row to the loaded chair.
                         context.RdvHoraireOuvertures.Add(
                            new RdvHoraireOuverture
                            {
                                CabinetId = cabid,
                                Fauteuil = fauteuil,
                                FauteuilId = fauteuil.FauteuilId,
                                EstSemainePaire = false,
                                JourSemaine = jour,
                                EstJourneeContinue = false,
                                EstJourneeFermee = jour == 0,
                                OuvertureAM = new DateTime(2016, 1, 1, 9, 0, 0),
                                FermetureAM = new DateTime(2016, 1, 1, 12, 0, 0),
                                OuverturePM = new DateTime(2016, 1, 1, 14, 0, 0),
                                FermeturePM = new DateTime(2016, 1, 1, 19, 0, 0)
                            }
                        );
                     }

                 }

                 // A single save for every chair's schedule rows.
                 context.SaveChanges();
             }
        }




        //****************************************************************************
        // Create Patient
        //****************************************************************************
        /// <summary>
        /// Création des patients
        /// </summary>
        /// <param name="context"></param>
        private void CreatePatient(TorleZaContext context,int cabid)
        {
            // Only a cabinet with no patients is filled.
            if(!context.Patients.Where(p=> p.CabinetId == cabid).Any())
            {
                // The CSV is parsed once; later calls reuse the cached list in readPatient.
                if (readPatient == null)
                { 


                    // The patient list comes from a resource embedded in this assembly, not from a
                    // file on disk.
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    // The manifest name is the project's namespace path plus the file name. A
                    // mismatch makes GetManifestResourceStream return null, and the StreamReader
                    // constructor then throws.
                    string res = @"TorleZa.JaDAL.Data.ListePatientAgenda.csv";
                    // Both the stream and the reader are disposed when parsing ends, even on an
                    // exception.
                    using (Stream stream = _assembly.GetManifestResourceStream(res))
                    using (TextReader tr = new StreamReader(stream))
                    {
                        // CsvHelper reads fields by header name below, so the file's header must
                        // contain every column name used.
                        CsvReader csv = new CsvReader(tr);
                        // Fields are separated by semicolons, not commas.
                        csv.Configuration.Delimiter = ";";
                        // The encoding set on the CSV configuration sits next to the StreamReader,
                        // which does its own decoding of the stream.
                        csv.Configuration.Encoding = Encoding.UTF8;
                        // The cache is created only here, once a stream is open, and then filled
                        // row by row.
                        readPatient = new List<Patient>();
                        // CsvHelper reads the header row only when asked to.
                        csv.Read();
                        // After this call, GetField can look up columns by name.
                        csv.ReadHeader();
                        // Each Read moves to the next data row; the loop ends at end of file.
                        while (csv.Read())
                        {
                            // Dates go through custom converters. EstRappelSMS maps true to 1 and
                            // false to null, so the column holds a nullable flag rather than a
                            // bool.
                            var record = new Patient
                            {
                                Civilite = csv.GetField<string>("Civilite"),
                                Nom = csv.GetField<string>("Nom"),
                                Prenom = csv.GetField<string>("Prenom"),
                                DateNaissance = csv.GetField<DateTime>("DateNaissance", new CsvDateTimeConvertor()),
                                PatientIdExterne = csv.GetField<string>("PatientIdExterne"),

                                Telephone1 = csv.GetField<string>("Telephone1"),
                                Telephone2 = csv.GetField<string>("Telephone2"),
                                Telephone3 = csv.GetField<string>("Telephone3"),

                                EstRappelSMS = csv.GetField<bool>("EstRappelSMS") ? 1 : (int?)null,

                                EstPlanTraitement = csv.GetField<bool>("EstPlanTraitement"),
                                DateDevis = csv.GetField<DateTime?>("DateDevis", new CsvDateTimeNullableConvertor()),

                                EstEnCoursSoin = csv.GetField<bool>("EstEnCoursSoin"),
                                DateDernierSoin = csv.GetField<DateTime?>("DateDernierSoin", new CsvDateTimeConvertor()),


                                Avatar = null

                            };

                            // The parsed record is kept only in the cache; it is never attached to
                            // the context directly.
                            readPatient.Add(record);
                        }
                    }
                }

                // Fresh Patient objects are made for each call, so each cabinet gets its own rows.
                // The cached instances are never tracked by the context.
                context.Patients.AddRange(
                        readPatient.Select(rp =>
                        {
                            // Copies every field from the cached record except CabinetId, which
                            // the caller's value supplies below.
                            var newP = new Patient
                            {
                                Civilite = rp.Civilite,
                                Nom = rp.Nom,
                                Prenom = rp.Prenom,
                                DateNaissance = rp.DateNaissance,
                                PatientIdExterne = rp.PatientIdExterne,

                                Telephone1 = rp.Telephone1,
                                Telephone2 = rp.Telephone2,
                                Telephone3 = rp.Telephone3,

                                EstRappelSMS = rp.EstRappelSMS,

                                EstPlanTraitement = rp.EstPlanTraitement,
                                DateDevis = rp.DateDevis,

                                EstEnCoursSoin = rp.EstEnCoursSoin,
                                DateDernierSoin = rp.DateDernierSoin,

                                Avatar = rp.Avatar

                            };

                            // Ties the copy to the cabinet being seeded.
                            newP.CabinetId = cabid;

                            // The lambda returns the new entity; ToArray forces every copy to
                            // exist before AddRange.
                            return newP;


                        }).ToArray());

                // Saved so that CreateAgenda can count and pick this cabinet's patients.
                context.SaveChanges();
            }
        }
        // Création des agendas de test
        private void CreateAgenda(TorleZaContext context, int cabid)
        {
            // Fills random appointments only when the cabinet has none yet.
            if (!context.RdvEvenements.Where(rdv => rdv.CabinetId == cabid).Any())
            {
                // Throws if the cabinet is missing. Its TimeZoneId string drives the conversion of
                // local slot times to UTC below.
                var tz = context.Cabinets.First(c => c.CabinetId == cabid).TimeZoneId;
                // Result is the TimeZoneInfo later passed to ConvertTimeToUtc.
                var localTimeZone = TimeZoneHelper.GetTimeZoneFromTzid(tz);

                // One Random instance is shared across every chair, day and slot.
                var r = new Random();
                // Word pool for random observations, split on single spaces.
                string[] paragraphs = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.".Split(' ');
                // Counts this cabinet's patients; the appointment loop picks patients with its own
                // query.
                var patientCount = context.Patients.Where(p => p.CabinetId == cabid).Count();

                // Upper bound on how many appointment types are combined into one appointment.
                int maxRdvParJour = 3;
                // The type draw succeeds when r.Next(3) is 0, a chance of 1 in 3.
                int chanceRdvParJour = 3;
                // The window runs from 2 days before today to 2 days after.
                int nbJours = 2;

                // Chairs are loaded with ToList; each chair's Praticien navigation supplies the
                // practitioner and its types.
                foreach (var fauteuil in context.Fauteuils.Where(f => f.CabinetId == cabid).ToList())
                {

                    // SpecifyKind changes only the Kind flag and leaves the clock value of
                    // DateTime.Now as it is.
                    var deb = DateTime.SpecifyKind(DateTime.Now.AddDays((-nbJours)), DateTimeKind.Utc);
                    // EachDay takes dates inclusively, so a ±2 day window spans 5 calendar days.
                    var fin = DateTime.SpecifyKind(DateTime.Now.AddDays(nbJours), DateTimeKind.Utc);
                    // Only Sunday is skipped.
                    var weekEnd = new[] { DayOfWeek.Sunday };
                    // Slots begin at 9:00 local time.
                    var heureDebNormale = 9;
                    // No slot starts at or after 19:00; the last appointment may still run past
                    // that hour.
                    var heureFinNormale = 19;
                    // Lunch break starts at 12.
                    var pauseDeb = 12;
                    // Length of the break in hours, and also the jump used to step over it.
                    var pausedureePer = 2;
                    // Caps the number of random words in an observation, through r.Next(0, 30).
                    var dureeMin = 30;
                    // An observation is written when r.Next(0, 3) is 0, a chance of 1 in 3.
                    var chanceDeRdv = 3;
                    // Gap lengths in minutes for skipped slots.
                    var modulo = new[] { 15, 30, 45 };


                    // Each x is a date at midnight, one per day of the window.
                    foreach (var x in EachDay(deb, fin))
                    {
                        // Sunday dates produce no slots.
                        if (weekEnd.Contains(x.DayOfWeek))
                            continue;

                        // Slot position measured in ticks from midnight. 9 * TicksPerHour marks
                        // 09:00.
                        var timeSpanStart = heureDebNormale * TimeSpan.TicksPerHour;
                        // Ticks are compared directly: 19 * TicksPerHour is 19:00.
                        while (timeSpanStart < heureFinNormale * TimeSpan.TicksPerHour)
                        {

                            // laisser du temps pour les pauses
                            if (r.Next(11) >= 8)
                            {
                                // r.Next(11) >= 8 hits 8, 9 or 10, a chance of 3 in 11, and leaves
                                // a gap with no appointment.
                                timeSpanStart += TimeSpan.TicksPerMinute * modulo.RandomSelect(1).First();
                                // Skips to the next slot without creating an appointment.
                                continue;
                            }

                            // Strict bounds: a slot starting exactly at 12:00 is still booked.
                            // Only starts strictly between 12:00 and 14:00 are moved.
                            if (timeSpanStart < (pauseDeb + pausedureePer) * TimeSpan.TicksPerHour
                                && timeSpanStart > pauseDeb * TimeSpan.TicksPerHour)
                            {
                                // Jumps two whole hours, so a slot at 12:30 moves to 14:30.
                                timeSpanStart += pausedureePer * TimeSpan.TicksPerHour;
                                // Rechecks the moved slot from the top of the loop.
                                continue;
                            }

                            // With a chance of 1 in 3 the appointment gets between 1 and 3 types
                            // (r.Next(1, 4)); otherwise it gets none.
                            int rdvPerDay = r.Next(chanceRdvParJour) == 0
                                            ? r.Next(1, maxRdvParJour + 1)
                                            : 0;

                            // Stays null when no type is drawn, so the event gets no types.
                            List<RdvType> rdvTypes = null;
                            // Sum of the chosen types' Duree in minutes; it stays 0 when no type
                            // was drawn.
                            int nbrType = 0;
                            // Types are fetched only when at least one is needed.
                            if (rdvPerDay > 0)
                            {
                                // Loads the practitioner's types and takes rdvPerDay of them
                                // through RandomSelect.
                                rdvTypes = context.RdvTypes.Where(t => t.PraticienId == fauteuil.Praticien.PraticienId).ToList().RandomSelect(rdvPerDay).ToList();
                                // For example, types of 15 and 30 minutes give 45.
                                nbrType = rdvTypes.Sum(t => t.Duree);
                            }


                            // Uses the types' total when there is one, otherwise a value from 15,
                            // 30, 45 or 60, with a 15-minute floor. With 45 from types, an
                            // appointment at 10:00 ends at 10:45.
                            var nuDuree = Math.Max(15, nbrType > 0 ? nbrType : new[] { 15, 30, 45, 60 }.RandomSelect(1).First());

                            // The slot's local wall-clock time: the midnight date plus the tick
                            // offset.
                            DateTime rdvStart = x.Add(new TimeSpan(timeSpanStart));
                            // The Kind is reset to Unspecified because ConvertTimeToUtc throws for
                            // a Utc-kind value when the source zone is not UTC. The clock value is
                            // then read as cabinet-local time.
                            rdvStart = DateTime.SpecifyKind(rdvStart, DateTimeKind.Unspecified);
                            // Most appointments get no status.
                            RdvStatus rdvStatus = null;
                            // r.Next(20) == 9 gives a status to about 1 appointment in 20.
                            if (r.Next(20) == 9)
                            {
                                // Casts 0, 1 or 2 to the status enum, so only the enum members
                                // with those values can be drawn.
                                var compStatus = (JaRdvStatus)r.Next(3);
                                // First throws if the matching status row was not seeded.
                                rdvStatus = context.RdvStatus.Where(s => s.Status == compStatus).First();
                            }

                            // Génération des rendez-vous
                            context.RdvEvenements.Add(
                                   new RdvEvenement
                                   {
                                       CabinetId = cabid,
                                       Fauteuil = fauteuil,
                                       Praticien = fauteuil.Praticien,
                                       Patient = context.Patients.Where(p => p.CabinetId == cabid).ToList().RandomSelect(1).First(),
                                       DateRv = TimeZoneInfo.ConvertTimeToUtc(rdvStart, localTimeZone),
                                       EndRv = TimeZoneInfo.ConvertTimeToUtc(rdvStart.AddMinutes(nuDuree), localTimeZone),
                                       EstPeriodique = false,
                                       Observation = (r.Next(0, chanceDeRdv) == 0
                                                        ? String.Join(" ", paragraphs.RandomSelect(r.Next(0, dureeMin)))
                                                        : ""),
                                       Nature = 0,
                                       RdvStatus = rdvStatus,
                                       EstUrgence = r.Next(50) == 49,
                                       RdvTypes = rdvTypes
                                   }
                            );
                            // The next slot starts when this appointment ends; a 45-minute
                            // appointment at 10:00 moves the cursor to 10:45.
                            timeSpanStart += nuDuree * TimeSpan.TicksPerMinute;

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Lazily yields each calendar day from one date through the other, both included.
        /// </summary>
        private IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            // The times are dropped with .Date, so a 'from' later in the day than 'thru' still
            // yields the day of 'thru'. If from's date is after thru's date, nothing is yielded.
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
    }

   
  
}
