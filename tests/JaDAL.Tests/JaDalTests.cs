/*
 * Checks the data layer without a database: the Entity Framework model for the context, the SQL
 * text of a combined predicate, the stored procedure scripts against the parameter factories, and
 * the cabinet manager's call and result mapping through the fake provider. Rows that stand in for
 * procedure results take their columns from the scripts themselves through SqlScript's Selects, so
 * the value dictionaries must name every column those selects return. Shared GUIDs tie a fake
 * result row to the claims of the session that asks for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using CsvHelper;
using TorleZa.JaDAL;
using TorleZa.JaDAL.Configuration;
using TorleZa.JaDAL.Migrations;
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using TorleZa.JaUtils;
using Xunit;

namespace JaDAL.Tests
{
    public class JaDalTests
    {
        /// <summary>The model EF builds for TorleZaContext, against SQL Server 2008's manifest (no server).</summary>
        private class ModelProbe : TorleZaContext
        {
            /// <summary>
            /// OnModelCreating alone applies only the context's own configuration, so the entity
            /// type of each DbSet&lt;T&gt; property is then registered by invoking the generic
            /// Entity&lt;T&gt;() through reflection. Building with the SqlClient provider and a
            /// manifest token needs no connection.
            /// </summary>
            public DbModel Build()
            {
                var builder = new DbModelBuilder();
                OnModelCreating(builder);
                foreach (var set in typeof(TorleZaContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                    typeof(DbModelBuilder).GetMethod("Entity").MakeGenericMethod(set.PropertyType.GetGenericArguments()[0]).Invoke(builder, null);
                return builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008"));
            }
        }

        /// <summary>
        /// Built once, when the class is first used, and shared by every test that reads or
        /// compiles it.
        /// </summary>
        private static readonly DbModel Model = new ModelProbe().Build();

        [Fact]
        public void ModelBuildsForSqlServer()
        {
            // Store sets without a table name fall back to their set name; 26 is the count of
            // mapped tables.
            var tables = Model.StoreModel.Container.EntitySets.ToDictionary(s => s.Table ?? s.Name, s => s.ElementType);
            Assert.Equal(26, tables.Count);
            Assert.Equal("datetime2", tables["RdvEvenement"].Properties["DateRv"].TypeName);
            foreach (var phone in new[] { "Telephone1", "Telephone2", "Telephone3" })
                Assert.Equal(100, tables["Patient"].Properties[phone].MaxLength);
            // The model compiles (validation of keys, relationships and mappings).
            Assert.NotNull(Model.Compile());
        }

        [Fact]
        public void CombineWithAndAlsoGivesOnePredicateThatEntityFrameworkTranslates()
        {
            int cabinetId = 7;
            // The two lambdas use different parameter names, so the result is translatable only if
            // both bodies are made to refer to one parameter.
            Expression<Func<Patient, bool>> where = CombineExpressions.CombineWithAndAlso<Patient>(x => x.CabinetId == cabinetId, p => p.Nom == "Durand");

            var check = where.Compile();
            Assert.True(check(new Patient { CabinetId = 7, Nom = "Durand" }));
            Assert.False(check(new Patient { CabinetId = 8, Nom = "Durand" }));
            Assert.False(check(new Patient { CabinetId = 7, Nom = "Martin" }));

            // The connection only selects the provider; ToTraceString produces the SQL without
            // executing it.
            using (var objectContext = Model.Compile().CreateObjectContext<ObjectContext>(new SqlConnection("Data Source=127.0.0.1")))
            {
                var sql = ((ObjectQuery<Patient>)objectContext.CreateObjectSet<Patient>().Where(where)).ToTraceString();
                // The captured cabinetId becomes a SQL parameter, while the literal Durand is
                // inlined as a Unicode constant.
                Assert.Contains("[CabinetId] = @p__linq__0", sql);
                Assert.Contains("N'Durand' = [Extent1].[Nom]", sql);
            }
        }

        [Fact]
        public void ProcedureScriptsAreWhereTheMigrationsReadThemAndTakeTheContextsParameters()
        {
            // CreateProcedures' lists (they threw on a missing script).
            Assert.Equal(3, ProceduresManager.GetCreationQueries().Count(q => q.Length > 0));
            Assert.Equal(3, ProceduresManager.GetRemoveQueries().Count(q => q.Length > 0));

            // Each entry fills a command with the parameter factory of the procedure it is keyed
            // by.
            var commands = new Dictionary<string, Action<SqlCommand>>
            {
                ["ManageCabinetEntries"] = c => ManageCabinetEntriesParamFactory.FillCommand(c, new ManageCabinetEntriesParam()),
                ["SmsManageStack"] = c => SmsManageStackParamFactory.FillCommand(c, new SmsManageStackParam()),
                ["SlotInformation"] = c => SlotInformationParamFactory.FillCommand(c, new SlotInformationParam { StartsAt_localtimezone = new DateTime(2024, 7, 1, 9, 0, 0), EndsAt_localtimezone = new DateTime(2024, 7, 1, 9, 30, 0) }),
                ["MissedAppointments"] = c => MissedAppointmentsParamFactory.FillCommand(c, new MissedAppointmentsParam { PatientIds = new[] { 1 } }),
                ["GetAvailableSlots"] = c => AvailableSlotParamFactory.FillCommand(c, new AvailableSlotParam { FauteuilIds = new[] { 1 }, Days = new[] { 1 } }),
            };
            foreach (var command in commands)
            {
                // SqlScript loads the procedure's script by name and lists its declared
                // parameters; the first check is that it parsed without errors.
                var script = new SqlScript(command.Key);
                Assert.Empty(script.Errors);
                Assert.NotNull(ProceduresManager.GetRemoveQuery(command.Key));
                var cmd = new SqlCommand();
                command.Value(cmd);
                Assert.Equal("sp_" + command.Key, cmd.CommandText);
                // Names are compared sorted, so order does not matter, but every parameter of the
                // script must be filled and no extra one sent.
                Assert.Equal(cmd.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName).OrderBy(n => n), script.Parameters.OrderBy(n => n));
            }
            // The table type script is parsed as well, though it has no factory.
            Assert.Empty(new SqlScript("NonNullableListIntType").Errors);
        }

        /// <summary>A result row with the columns the procedure's script returns.</summary>
        private static DataTable RowOf(IEnumerable<string> columns, IDictionary<string, object> values)
        {
            // A DBNull value cannot give the column a type, so such columns are typed object,
            // while the others take their value's runtime type. A column missing from values
            // throws KeyNotFoundException.
            var table = new DataTable();
            foreach (var column in columns)
                table.Columns.Add(column, values[column] == DBNull.Value ? typeof(object) : values[column].GetType());
            table.Rows.Add(columns.Select(c => values[c]).ToArray());
            return table;
        }

        /// <summary>
        /// Fresh per run. The same GUIDs go into the fake row and into the claims, so the manager's
        /// results can be compared to them.
        /// </summary>
        private static readonly Guid CabGuid = Guid.NewGuid();
        private static readonly Guid UserGuid = Guid.NewGuid();

        private static DataTable ManageCabinetEntriesRow()
        {
            var values = new Dictionary<string, object>
            {
                ["cab_cabinetid"] = 12, ["cab_cabinetguid"] = CabGuid, ["cab_timezoneid"] = "Europe/Paris", ["cab_datemigration"] = DBNull.Value,
                ["cab_datecreated"] = new DateTime(2024, 1, 2), ["cab_useridcreated"] = UserGuid, ["cab_dateupdated"] = DBNull.Value,
                ["cab_useridupdated"] = DBNull.Value, ["cab_isdeleted"] = false,
                ["user_userid"] = 5, ["user_userguid"] = UserGuid, ["user_friendlyname"] = "Jo Doe", ["user_roleid"] = 6,
                ["user_datecreated"] = new DateTime(2024, 1, 2), ["user_useridcreated"] = UserGuid, ["user_dateupdated"] = DBNull.Value,
                ["user_useridupdated"] = DBNull.Value, ["user_isdeleted"] = false, ["user_cabinetid"] = 12,
                ["approle_roleid"] = 6, ["approle_rolename"] = "Praticien",
                ["noChanges"] = false, ["CabHasBeenCreated"] = true, ["CabHasBeenUpdated"] = false, ["UserHasBeenCreated"] = true,
                ["UserHasBeenUpdated"] = false, ["NbPraticiensCreated"] = 3, ["NbPraticiensActivations"] = 0, ["NbPraticiensDeletions"] = 0,
            };
            // The columns come from the script's select that contains cab_cabinetid, so this row
            // has the shape the procedure returns on success.
            return RowOf(new SqlScript("ManageCabinetEntries").Selects.First(s => s.Contains("cab_cabinetid")), values);
        }

        /// <summary>
        /// A non-empty authentication type makes the identity authenticated.
        /// </summary>
        private static ClaimsPrincipal Principal(params (string type, string value)[] claims)
            => new ClaimsPrincipal(new ClaimsIdentity(claims.Select(c => new Claim(c.type, c.value)), "jwt"));

        [Fact]
        public void CabinetManagerSyncSendsTheClaimsToTheProcedureAndKeepsItsRow()
        {
            // Result and LastCommand are static, so both are reset before the call under test.
            FakeSqlFactory.Result = ManageCabinetEntriesRow();
            FakeSqlFactory.LastCommand = null;
            var session = new Session(Principal(("guid_cab", CabGuid.ToString()), ("guid_user", UserGuid.ToString()), ("timezone_cab", "Europe/Paris"),
                ("role", "Praticien"), ("position_prat", "2"), ("nbprat_cab", "3"), ("nickname", "Jo"), ("family_name", "Doe")));
            var manager = new CabinetManager(session);

            Assert.True(manager.Sync());

            var cmd = FakeSqlFactory.LastCommand;
            Assert.Equal("sp_ManageCabinetEntries", cmd.CommandText);
            Assert.Equal(CommandType.StoredProcedure, cmd.CommandType);
            var sent = cmd.Parameters.Cast<SqlParameter>().ToDictionary(p => p.ParameterName, p => p.Value);
            // Claims are converted to typed parameters: the GUID claims to Guid, position_prat "2"
            // to the int 2, nbprat_cab "3" to 3, and nickname plus family_name joined with a space
            // into "Jo Doe".
            Assert.Equal(CabGuid, sent["CabGuid"]);
            Assert.Equal(UserGuid, sent["UserGuid"]);
            Assert.Equal("Europe/Paris", sent["CabTimeZone"]);
            Assert.Equal(3, sent["NbPraticien"]);
            Assert.Equal(2, sent["UserPraticienIndex"]);
            Assert.Equal("Praticien", sent["UserRoleName"]);
            Assert.Equal("Jo Doe", sent["UserFriendlyName"]);
            // The cabinet, user and role come back from the fake row: cabinet 12, user 5 and role
            // name Praticien.
            Assert.Equal(12, manager.Cabinet.CabinetId);
            Assert.Equal(5, manager.User.UserId);
            Assert.Equal("Praticien", manager.User.Role.RoleName);

            // No time zone claim: nothing is sent.
            FakeSqlFactory.LastCommand = null;
            Assert.False(new CabinetManager(new Session(Principal(("guid_cab", CabGuid.ToString()), ("guid_user", UserGuid.ToString())))).Sync());
            Assert.Null(FakeSqlFactory.LastCommand);
        }

        [Fact]
        public void ManageCabinetEntriesErrorRowBecomesItsException()
        {
            var values = new Dictionary<string, object>
            {
                ["ErrorNumber"] = 2627, ["ErrorSeverity"] = 14, ["ErrorState"] = 1, ["ErrorProcedure"] = "sp_ManageCabinetEntries",
                ["ErrorLine"] = 42, ["ErrorMessage"] = "dup",
            };
            // These are the columns of the script's error select, so the reader has the shape of
            // the procedure's error result.
            var errorColumns = new SqlScript("ManageCabinetEntries").Selects.First(s => s.Contains("ErrorNumber"));
            using (var reader = RowOf(errorColumns, values).CreateDataReader())
            {
                reader.Read();
                // FromReader turns the error row into an exception whose message is "(number -
                // procedure - Line line - message)", here 2627, sp_ManageCabinetEntries, 42 and
                // dup.
                var ex = Assert.Throws<ManageCabinetEntriesException>(() => ManageCabinetEntriesFactory.FromReader(reader));
                Assert.Equal("(2627 - sp_ManageCabinetEntries - Line 42 - dup)", ex.Message);
            }
        }

        [Fact]
        public void CsvConvertersReadThePatientFileDates()
        {
            // Dates are day/month/year, with or without seconds; Martin's row leaves both date
            // fields empty.
            var text = "Nom;DateNaissance;DateDevis\nDurand;05/03/1980 08:30;24/12/2015 10:11:12\nMartin;;\n";
            var csv = new CsvReader(new StringReader(text));
            csv.Configuration.Delimiter = ";";
            csv.Read();
            // The first Read followed by ReadHeader consumes the header line, so GetField can find
            // columns by name.
            csv.ReadHeader();

            Assert.True(csv.Read());
            Assert.Equal(new DateTime(1980, 3, 5, 8, 30, 0), csv.GetField<DateTime>("DateNaissance", new CsvDateTimeConvertor()));
            Assert.Equal(new DateTime(2015, 12, 24, 10, 11, 12), csv.GetField<DateTime?>("DateDevis", new CsvDateTimeNullableConvertor()));
            Assert.True(csv.Read());
            // An empty field gives DateTime.MinValue with the non-nullable converter and null with
            // the nullable one.
            Assert.Equal(DateTime.MinValue, csv.GetField<DateTime>("DateNaissance", new CsvDateTimeConvertor()));
            Assert.Null(csv.GetField<DateTime?>("DateDevis", new CsvDateTimeNullableConvertor()));
            // Writing uses day/month/year with seconds, and null is written as an empty string.
            Assert.Equal("24/12/2015 10:11:12", new CsvDateTimeNullableConvertor().ConvertToString(new DateTime(2015, 12, 24, 10, 11, 12), null, null));
            Assert.Equal("", new CsvDateTimeNullableConvertor().ConvertToString(null, null, null));
        }
    }
}
