/*
 * Maps the practice's scheduling, user, SMS and reference entities into an Entity Framework
 * context, and runs five stored procedures over the context's own connection. Each procedure
 * method builds a command from that connection and lets a static ParamFactory.FillCommand set the
 * procedure name, command type and parameters. It then opens the connection, executes, and closes
 * the connection in a finally block. Four of the methods map result rows through a matching
 * Factory.FromReader, while ManageOutOfDateSms only reports a row count. The two list-returning
 * methods are iterators, so their work is deferred until the caller enumerates.
 * ManageCabinetEntries can turn an error row returned by its procedure into a
 * ManageCabinetEntriesException.
 */
using TorleZa.JaModel;
using TorleZa.JaModel.Procedures;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// One context instance owns one connection, which every procedure method below opens and
    /// closes itself. Because each one calls Open unconditionally, and SqlConnection.Open throws on
    /// a connection that is already open, every procedure method requires that connection to be
    /// closed when it is called.
    /// </summary>
    public class TorleZaContext : DbContext
    {
        // The context uses the 'TorleZaContext' connection string from the application's
        // configuration file (App.config or Web.config).
        public TorleZaContext()
            : base("name=TorleZaContext")
        {
            // With lazy loading off, navigation properties stay unloaded unless requested with
            // Include or explicit loading. With proxy creation off, queried entities are plain
            // instances of the model classes rather than change-tracking proxies.
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.ProxyCreationEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With both cascade-delete conventions removed, no relationship gets ON DELETE CASCADE
            // by convention. Deleting a principal that still has dependents then needs the
            // dependents removed first, unless a configuration enables cascade explicitly.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.ManyToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>();
            // Table names follow the entity class names, so Cabinet maps to a table named Cabinet
            // rather than Cabinets, unless a configuration names the table itself.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            // The configurations are added after the conventions are removed. EF builds this model
            // once per context type and caches it, so changes here take effect only on a fresh
            // application start.
            modelBuilder.Configurations.Add(new CabinetConfiguration());
            modelBuilder.Configurations.Add(new PraticienConfiguration());
            modelBuilder.Configurations.Add(new FauteuilConfiguration());
            modelBuilder.Configurations.Add(new PatientConfiguration());
            modelBuilder.Configurations.Add(new UserConfiguration());
            modelBuilder.Configurations.Add(new AppRoleConfiguration());
            modelBuilder.Configurations.Add(new ColorPaletteConfiguration());
            modelBuilder.Configurations.Add(new SmsAccountConfiguration());
            modelBuilder.Configurations.Add(new SmsItemConfiguration());
            modelBuilder.Configurations.Add(new SmsConfigurationConfiguration());
            modelBuilder.Configurations.Add(new PreferenceConfiguration());
            modelBuilder.Configurations.Add(new SettingConfiguration());
            modelBuilder.Configurations.Add(new SettingsChapterConfiguration());
            modelBuilder.Configurations.Add(new RdvTypeConfiguration());
            modelBuilder.Configurations.Add(new RdvStatusConfiguration());
            modelBuilder.Configurations.Add(new RdvHoraireOuvertureConfiguration());
            modelBuilder.Configurations.Add(new RdvEvenementConfiguration());
            modelBuilder.Configurations.Add(new RdvEvenementRecurrenceConfiguration());
            modelBuilder.Configurations.Add(new RdvExtraWorkTimeConfiguration());
            modelBuilder.Configurations.Add(new RdvZoneActeConfiguration());
            modelBuilder.Configurations.Add(new CountryConfiguration());
            modelBuilder.Configurations.Add(new ZoneConfiguration());
            modelBuilder.Configurations.Add(new SpecialDayConfiguration());
        }

        #region Entities

        /// <summary>
        /// Because lazy loading is off, queries through these sets return only each entity's own
        /// columns unless related data is requested with Include.
        /// </summary>
        public DbSet<Cabinet> Cabinets { get; set; }
        public DbSet<Praticien> Praticiens { get; set; }
        public DbSet<Fauteuil> Fauteuils { get; set; }

        public DbSet<Patient> Patients { get; set; }

        public DbSet<User> Users { get; set; }
        public DbSet<AppRole> Roles { get; set; }

        public DbSet<ColorPalette> ColorPalettes { get; set; }

        public DbSet<Preference> Preferences { get; set; }

        public DbSet<Setting> Settings { get; set; }
        public DbSet<SettingsChapter> SettingsChapters { get; set; }
        public DbSet<RdvType> RdvTypes { get; set; }
        public DbSet<RdvStatus> RdvStatus { get; set; }
        public DbSet<RdvHoraireOuverture> RdvHoraireOuvertures { get; set; }
        public DbSet<RdvEvenement> RdvEvenements { get; set; }
        public DbSet<RdvEvenementRecurrence> RdvEvenementRecurrences { get; set; }
        public DbSet<RdvZoneActe> RdvZoneActes { get; set; }
        public DbSet<RdvExtraWorkTime> RdvExtraWorkTimes { get; set; }

        public DbSet<SmsAccount> SmsAccounts { get; set; }
        public DbSet<SmsItem> SmsItems { get; set; }
        public DbSet<SmsConfiguration> SmsConfigurations { get; set; }

        public DbSet<Country> Countries { get; set; }
        public DbSet<Zone> Zones { get; set; }

        public DbSet<SpecialDay> SpecialDays { get; set; }

        #endregion Entities

        #region Procedures

        /// <summary>
        /// Because the body contains yield return, nothing runs until the caller enumerates the
        /// result. The command is then built, the connection opened, and rows mapped one at a time
        /// as the caller iterates. The finally block closes the connection when enumeration
        /// completes or the enumerator is disposed, and enumerating the result twice runs the
        /// procedure twice.
        /// </summary>
        public virtual IEnumerable<AvailableSlot> GetAvailableSlotsInPeriod(AvailableSlotParam param)
        {
            try
            {
                using (var cmd = this.Database.Connection.CreateCommand())
                {
                    cmd.Connection = this.Database.Connection;
                    AvailableSlotParamFactory.FillCommand(cmd, param);
                    // The connection stays open for as long as the caller keeps iterating. Any
                    // other command on this context during that time shares the open connection.
                    this.Database.Connection.Open();

                    // Each row is mapped only when the caller asks for the next item, so a failed
                    // cast or missing column in the factory surfaces during enumeration rather
                    // than at the call.
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        yield return AvailableSlotFactory.FromReader(reader);
                    }
                }
            }
            finally
            {
                // If Open itself threw, the state is not Open and Close is skipped. Otherwise the
                // connection is returned to the closed state the other procedure methods require.
                if (this.Database.Connection.State == ConnectionState.Open)
                {
                    this.Database.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Works like GetAvailableSlotsInPeriod: it is deferred until enumerated, yields one
        /// MissedAppointments per result row, and the finally block closes the connection when
        /// iteration ends or the enumerator is disposed.
        /// </summary>
        public virtual IEnumerable<MissedAppointments> GetMissedAppointments(MissedAppointmentsParam param)
        {
            try
            {
                using (var cmd = this.Database.Connection.CreateCommand())
                {
                    cmd.Connection = this.Database.Connection;
                    MissedAppointmentsParamFactory.FillCommand(cmd, param);
                    this.Database.Connection.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        yield return MissedAppointmentsFactory.FromReader(reader);
                    }
                }
            }
            finally
            {
                if (this.Database.Connection.State == ConnectionState.Open)
                {
                    this.Database.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Runs sp_SlotInformation and maps only the first result row. The return value of Read is
        /// not checked, so the procedure must return at least one row or the factory's column reads
        /// throw. Returning from inside the using blocks still disposes the reader first and then
        /// runs the finally, which closes the connection.
        /// </summary>
        public virtual SlotInformation GetSlotInformation(SlotInformationParam param)
        {
            try
            {
                using (var c = base.Database.Connection.CreateCommand())
                {
                    c.Connection = base.Database.Connection;
                    SlotInformationParamFactory.FillCommand(c, param);

                    base.Database.Connection.Open();
                    using (var reader = c.ExecuteReader())
                    {
                        reader.Read();
                        return SlotInformationFactory.FromReader(reader);
                    }
                }
            }
            finally
            {
                if (base.Database.Connection.State == ConnectionState.Open)
                {
                    base.Database.Connection.Close();
                }
            }
        }

        /// <summary>
        /// No result set is read. NbOfUpdates is the number ExecuteNonQuery reports, which for a
        /// procedure is the total of rows affected by its statements, or -1 when the procedure sets
        /// NOCOUNT on.
        /// </summary>
        public virtual SmsManageStack ManageOutOfDateSms(SmsManageStackParam param)
        {
            try
            {
                using (var c = base.Database.Connection.CreateCommand())
                {
                    c.Connection = base.Database.Connection;
                    SmsManageStackParamFactory.FillCommand(c, param);
                    base.Database.Connection.Open();
                    return new SmsManageStack { NbOfUpdates = c.ExecuteNonQuery() };
                }
            }
            finally
            {
                if (base.Database.Connection.State == ConnectionState.Open)
                {
                    base.Database.Connection.Close();
                }
            }
        }

        /// <summary>
        /// Maps the first row returned by sp_ManageCabinetEntries. If that row carries the error
        /// columns instead of the expected ones, the factory throws ManageCabinetEntriesException;
        /// if neither shape can be read, the factory returns null and this method passes that null
        /// to the caller.
        /// </summary>
        public virtual ManageCabinetEntries ManageCabinetEntries(ManageCabinetEntriesParam param)
        {
            try
            {
                using (var c = base.Database.Connection.CreateCommand())
                {
                    c.Connection = base.Database.Connection;
                    ManageCabinetEntriesParamFactory.FillCommand(c, param);

                    base.Database.Connection.Open();
                    using (var reader = c.ExecuteReader())
                    {
                        reader.Read();
                        return ManageCabinetEntriesFactory.FromReader(reader);
                    }
                }
            }
            finally
            {
                if (base.Database.Connection.State == ConnectionState.Open)
                {
                    base.Database.Connection.Close();
                }
            }
        }

        #endregion Procedures
    }

    /// <summary>
    /// Builds the sp_ManageCabinetEntries call. Each parameter name must match the procedure's own
    /// parameter name, and values are passed exactly as the param object holds them, with no
    /// conversion or defaulting.
    /// </summary>
    public static class ManageCabinetEntriesParamFactory
    {
        public static void FillCommand(DbCommand cmd, ManageCabinetEntriesParam entity)
        {
            // comand
            cmd.CommandText = "sp_ManageCabinetEntries";
            cmd.CommandType = CommandType.StoredProcedure;

            var _CabGuidParm = cmd.CreateParameter();
            _CabGuidParm.ParameterName = "CabGuid";
            _CabGuidParm.Value = entity.CabinetGuid;
            _CabGuidParm.DbType = DbType.Guid;
            cmd.Parameters.Add(_CabGuidParm);

            var _CabTimeZoneParm = cmd.CreateParameter();
            _CabTimeZoneParm.ParameterName = "CabTimeZone";
            _CabTimeZoneParm.Value = entity.TimeZone;
            _CabTimeZoneParm.DbType = DbType.String;
            cmd.Parameters.Add(_CabTimeZoneParm);

            var _NbPraticienParm = cmd.CreateParameter();
            _NbPraticienParm.ParameterName = "NbPraticien";
            _NbPraticienParm.Value = entity.NbPraticien;
            _NbPraticienParm.DbType = DbType.Int32;
            cmd.Parameters.Add(_NbPraticienParm);

            var _UserGuidParm = cmd.CreateParameter();
            _UserGuidParm.ParameterName = "UserGuid";
            _UserGuidParm.Value = entity.UserGuid;
            _UserGuidParm.DbType = DbType.Guid;
            cmd.Parameters.Add(_UserGuidParm);

            var _UserRoleNameParm = cmd.CreateParameter();
            _UserRoleNameParm.ParameterName = "UserRoleName";
            _UserRoleNameParm.Value = entity.UserRoleName;
            _UserRoleNameParm.DbType = DbType.String;
            cmd.Parameters.Add(_UserRoleNameParm);

            var _UserPraticienIndexParm = cmd.CreateParameter();
            _UserPraticienIndexParm.ParameterName = "UserPraticienIndex";
            _UserPraticienIndexParm.Value = entity.UserPraticienIndex;
            _UserPraticienIndexParm.DbType = DbType.Int32;
            cmd.Parameters.Add(_UserPraticienIndexParm);

            var _UserFriendlyNameParm = cmd.CreateParameter();
            _UserFriendlyNameParm.ParameterName = "UserFriendlyName";
            _UserFriendlyNameParm.Value = entity.UserFriendlyName;
            _UserFriendlyNameParm.DbType = DbType.String;
            cmd.Parameters.Add(_UserFriendlyNameParm);
        }
    }

    public static class ManageCabinetEntriesFactory
    {
        /// <summary>
        /// Maps one row into a Cabinet, its User and that user's AppRole, plus the change flags and
        /// praticien counts. HasChanged inverts the noChanges column, so noChanges true gives
        /// HasChanged false.
        /// </summary>
        public static ManageCabinetEntries FromReader(DbDataReader row)
        {
            try
            {
                // Only the audit columns are tested for DBNull before casting; every other column
                // is unboxed directly, user_roleid included despite its nullable target. A null in
                // those columns or a column of another type throws InvalidCastException, a missing
                // column throws from the indexer, and either case lands in the catch below.
                return new ManageCabinetEntries
                {
                    Cabinet = new Cabinet
                    {
                        CabinetId = (int)row["cab_cabinetid"],
                        CabinetGuid = (Guid)row["cab_cabinetguid"],
                        TimeZoneId = (string)row["cab_timezoneid"],
                        DateMigration = row["cab_datemigration"] is DBNull ? null : (DateTime?)row["cab_datemigration"],
                        DateCreated = row["cab_datecreated"] is DBNull ? null : (DateTime?)row["cab_datecreated"],
                        UserIdCreated = row["cab_useridcreated"] is DBNull ? null : (Guid?)row["cab_useridcreated"],
                        DateUpdated = row["cab_dateupdated"] is DBNull ? null : (DateTime?)row["cab_dateupdated"],
                        UserIdUpdated = row["cab_useridupdated"] is DBNull ? null : (Guid?)row["cab_useridupdated"],
                        IsDeleted = (bool)row["cab_isdeleted"],
                    },
                    User = new User
                    {
                        UserId = (int)row["user_userid"],
                        UserGuid = (Guid)row["user_userguid"],
                        FriendlyName = (string)row["user_friendlyname"],
                        RoleId = (int?)row["user_roleid"],
                        DateCreated = row["user_datecreated"] is DBNull ? null : (DateTime?)row["user_datecreated"],
                        UserIdCreated = row["user_useridcreated"] is DBNull ? null : (Guid?)row["user_useridcreated"],
                        DateUpdated = row["user_dateupdated"] is DBNull ? null : (DateTime?)row["user_dateupdated"],
                        UserIdUpdated = row["user_useridupdated"] is DBNull ? null : (Guid?)row["user_useridupdated"],
                        IsDeleted = (bool)row["user_isdeleted"],
                        CabinetId = (int)row["user_cabinetid"],
                        Role = new AppRole
                        {
                            RoleId = (int)row["approle_roleid"],
                            RoleName = (string)row["approle_rolename"],
                        },
                    },
                    HasChanged = !(bool)row["noChanges"],
                    CabinetHasBeenCreated = (bool)row["CabHasBeenCreated"],
                    CabinetHasBeenUpdated = (bool)row["CabHasBeenUpdated"],
                    UserHasBeenCreated = (bool)row["UserHasBeenCreated"],
                    UserHasBeenUpdated = (bool)row["UserHasBeenUpdated"],
                    NbPraticiensCreated = (int)row["NbPraticiensCreated"],
                    NbPraticiensActivations = (int)row["NbPraticiensActivations"],
                    NbPraticiensDeletions = (int)row["NbPraticiensDeletions"],
                };
            }
            catch (Exception ex)
            {
                // On any mapping failure, the same row is read again as an error row carrying six
                // error columns. If any of those columns is missing, null or of another type, the
                // inner catch swallows that failure and sqlEx stays null.
                ManageCabinetEntriesException sqlEx = null;

                try
                {
                    sqlEx = new ManageCabinetEntriesException
                    {
                        ErrorNumber = (int)row["ErrorNumber"],
                        ErrorSeverity = (int)row["ErrorSeverity"],
                        ErrorState = (int)row["ErrorState"],
                        ErrorProcedure = (string)row["ErrorProcedure"],
                        ErrorLine = (int)row["ErrorLine"],
                        ErrorMessage = (string)row["ErrorMessage"],
                    };
                }
                catch { }

                // A readable error row is thrown as ManageCabinetEntriesException, which replaces
                // the mapping exception; the mapping exception is not attached as InnerException.
                if (sqlEx != null)
                    throw sqlEx;

                // When the row is neither shape, the mapping exception is logged and null is
                // returned, so ManageCabinetEntries hands its caller a null result instead of
                // throwing.
                OnlineLog.Error("Erreur de lecture des données cabinets", ex);

                return null;
            }
        }
    }

    /// <summary>
    /// Carries the error details read from the procedure's error row. Message ignores the base
    /// message, including any text given to the string constructor, and is rebuilt from the
    /// properties every time it is read.
    /// </summary>
    public class ManageCabinetEntriesException : Exception
    {
        public string ErrorProcedure { get; set; } = "sp";
        public int ErrorLine { get; set; } = -1;
        public string ErrorMessage { get; set; } = "";
        public ManageCabinetEntriesException() : base() { }
        public ManageCabinetEntriesException(string msg) : base(msg) { }
        public int ErrorNumber { get; set; }
        public int ErrorSeverity { get; set; }
        public int ErrorState { get; set; }
        public override string Message
        {
            get
            {
                return string.Format("({0} - {1} - Line {2} - {3})", this.ErrorNumber, this.ErrorProcedure, this.ErrorLine, this.ErrorMessage);
            }
        }
    }


    /// <summary>
    /// Sms manage stack param factory methods.
    /// </summary>
    public static class SmsManageStackParamFactory
    {
        /// <summary>
        /// The procedure receives no parameters; the param object is accepted but none of its
        /// members are read.
        /// </summary>
        public static void FillCommand(DbCommand cmd, SmsManageStackParam entity)
        {
            // comand
            cmd.CommandText = "sp_SmsManageStack";
            cmd.CommandType = CommandType.StoredProcedure;
        }
    }

    public static class SmsManageStackFactory
    {
        public static SmsManageStack FromReader(DbDataReader row)
        {
            return new SmsManageStack
            {
            };
        }
    }

    /// <summary>
    /// Slot Information param factory methods.
    /// </summary>
    public static class SlotInformationParamFactory
    {
        /// <summary>
        /// The slot bounds are sent in the practice's local time with the cabinet's offset.
        /// </summary>
        public static void FillCommand(DbCommand cmd, SlotInformationParam entity)
        {
            // comand
            cmd.CommandText = "sp_SlotInformation";
            cmd.CommandType = CommandType.StoredProcedure;

            var startsAt_localtimezoneParm = cmd.CreateParameter();
            startsAt_localtimezoneParm.ParameterName = "startsAt_localtimezone";
            // Each bound becomes a DateTimeOffset whose offset is the one the cabinet time zone
            // reports for that wall-clock time. In a zone at +01:00 in winter and +02:00 in
            // summer, a July 10:00 is sent as 10:00+02:00, and a range that spans a change gets a
            // different offset on each bound. The constructor throws ArgumentException when the
            // DateTime's Kind is Utc with a non-zero offset, or Local with an offset other than
            // the machine's, so bounds are expected with Kind Unspecified.
            startsAt_localtimezoneParm.Value = new DateTimeOffset(entity.StartsAt_localtimezone, global::JaUtils.JaTimeZone.CabinetTimeZone.GetUtcOffset(entity.StartsAt_localtimezone));
            startsAt_localtimezoneParm.DbType = DbType.DateTimeOffset;
            cmd.Parameters.Add(startsAt_localtimezoneParm);

            var endsAt_localtimezoneParm = cmd.CreateParameter();
            endsAt_localtimezoneParm.ParameterName = "endsAt_localtimezone";
            endsAt_localtimezoneParm.Value = new DateTimeOffset(entity.EndsAt_localtimezone, global::JaUtils.JaTimeZone.CabinetTimeZone.GetUtcOffset(entity.EndsAt_localtimezone));
            endsAt_localtimezoneParm.DbType = DbType.DateTimeOffset;
            cmd.Parameters.Add(endsAt_localtimezoneParm);

            var fauteuilIdParm = cmd.CreateParameter();
            fauteuilIdParm.ParameterName = "fauteuilId";
            fauteuilIdParm.Value = entity.FauteuilId;
            fauteuilIdParm.DbType = DbType.Int32;
            cmd.Parameters.Add(fauteuilIdParm);
        }
    }

    public static class SlotInformationFactory
    {
        public static SlotInformation FromReader(DbDataReader row)
        {
            // Both flags arrive as int columns, and any positive value counts as true: 1 or 2 give
            // true, 0 gives false. A column of another type, such as bit, which SqlClient returns
            // as bool, fails the unboxing cast.
            return new SlotInformation
            {
                IsOpen = (int)row["isOpen"] > 0,
                IsSpecialClosingTime = (int)row["IsSpecialClosingTime"] > 0,
            };
        }
    }

    /// <summary>
    /// Missed Appointments param factory methods.
    /// </summary>
    public static class MissedAppointmentsParamFactory
    {
        /// <summary>
        /// Sends the patient ids as a table-valued parameter with a single int column named
        /// PatientId, so the table type declared by the procedure must accept that shape.
        /// </summary>
        public static void FillCommand(DbCommand cmd, MissedAppointmentsParam entity)
        {
            // comand
            cmd.CommandText = "sp_MissedAppointments";
            cmd.CommandType = CommandType.StoredProcedure;

            var _patientIdsDataTable = new DataTable();
            var _patientIdField = new DataColumn();
            _patientIdField.DataType = System.Type.GetType("System.Int32");
            _patientIdField.ColumnName = "PatientId";
            _patientIdsDataTable.Columns.Add(_patientIdField);

            // Distinct drops repeated ids, so [5, 5, 7] becomes two rows, 5 and 7. An empty list
            // sends a table with no rows, and a null list makes Distinct throw
            // ArgumentNullException.
            foreach (var id in entity.PatientIds.Distinct())
            {
                var row = _patientIdsDataTable.NewRow();
                row["PatientId"] = id;
                _patientIdsDataTable.Rows.Add(row);
            }

            // The cast to SqlParameter is what gives access to SqlDbType.Structured, so this
            // factory works only with a SQL Server command; with any other provider the cast
            // throws InvalidCastException.
            var _patientIdsParm = (SqlParameter)cmd.CreateParameter();
            _patientIdsParm.ParameterName = "patientIds";
            _patientIdsParm.Value = _patientIdsDataTable;
            _patientIdsParm.SqlDbType = SqlDbType.Structured;
            cmd.Parameters.Add(_patientIdsParm);
        }
    }

    public static class MissedAppointmentsFactory
    {
        /// <summary>
        /// LastMissedAppointment is unboxed as DateTime, so the procedure must return a non-null
        /// date/time column that SqlClient reads as DateTime, not as DateTimeOffset.
        /// </summary>
        public static MissedAppointments FromReader(DbDataReader row)
        {
            return new MissedAppointments
            {
                PatientId = (int)row["PatientId"],
                Count = (int)row["Count"],
                LastMissedAppointment = (DateTime)row["LastMissedAppointment"],
            };
        }
    }

    /// <summary>
    /// Available Slot param factory methods.
    /// </summary>
    public static class AvailableSlotParamFactory
    {
        public static void FillCommand(DbCommand cmd, AvailableSlotParam entity)
        {
            // comand
            cmd.CommandText = "sp_GetAvailableSlots";
            cmd.CommandType = CommandType.StoredProcedure;

            var _startAtParm = cmd.CreateParameter();
            _startAtParm.ParameterName = "startAt";
            // StartAt is typed DateTimeOffset, so the search start carries its own offset, unlike
            // the hour window below, which is a plain time of day.
            _startAtParm.Value = entity.StartAt;
            _startAtParm.DbType = DbType.DateTimeOffset;
            cmd.Parameters.Add(_startAtParm);

            var _NbOfDaysParm = cmd.CreateParameter();
            _NbOfDaysParm.ParameterName = "nbOfDays";
            _NbOfDaysParm.Value = entity.NbOfDays;
            _NbOfDaysParm.DbType = DbType.Int32;
            cmd.Parameters.Add(_NbOfDaysParm);

            var _slotInMinutesParm = cmd.CreateParameter();
            _slotInMinutesParm.ParameterName = "slot_in_minutes";
            // GapMinLengthInMinutes is sent under the procedure's name slot_in_minutes. Binding
            // follows the parameter names, so the model's property name has no effect here.
            _slotInMinutesParm.Value = entity.GapMinLengthInMinutes;
            _slotInMinutesParm.DbType = DbType.Int32;
            cmd.Parameters.Add(_slotInMinutesParm);

            var _hourFrom_localeParm = cmd.CreateParameter();
            _hourFrom_localeParm.ParameterName = "hourFrom_locale";
            // The TimeSpan is added to a fixed date so that the value is a DateTime whose time of
            // day equals the requested hour; for example, 08:30 gives that date at 08:30. A span
            // of 24 hours or more carries into the following day, and its time of day wraps
            // around.
            _hourFrom_localeParm.Value = new DateTime(2016, 1, 1).Add(entity.HourFrom_localeTime);
            _hourFrom_localeParm.DbType = DbType.Time;
            cmd.Parameters.Add(_hourFrom_localeParm);

            var _hourTo_localeParm = cmd.CreateParameter();
            _hourTo_localeParm.ParameterName = "hourTo_locale";
            _hourTo_localeParm.Value = new DateTime(2016, 1, 1).Add(entity.HourTo_localeTime);
            _hourTo_localeParm.DbType = DbType.Time;
            cmd.Parameters.Add(_hourTo_localeParm);

            var _fauteuilIdsDataTable = new DataTable();
            var _fauteuilIdField = new DataColumn();
            _fauteuilIdField.DataType = System.Type.GetType("System.Int32");
            _fauteuilIdField.ColumnName = "FauteuilId";
            _fauteuilIdsDataTable.Columns.Add(_fauteuilIdField);

            // Unlike the patient ids, fauteuil ids are not deduplicated, so [3, 3] sends two rows.
            // A null list throws NullReferenceException in the foreach, and an empty list sends a
            // table with no rows.
            foreach (var id in entity.FauteuilIds)
            {
                var row = _fauteuilIdsDataTable.NewRow();
                row["FauteuilId"] = id;
                _fauteuilIdsDataTable.Rows.Add(row);
            }

            var _fauteuilIdsParm = (SqlParameter)cmd.CreateParameter();
            _fauteuilIdsParm.ParameterName = "fauteuilIds";
            _fauteuilIdsParm.Value = _fauteuilIdsDataTable;
            _fauteuilIdsParm.SqlDbType = SqlDbType.Structured;
            cmd.Parameters.Add(_fauteuilIdsParm);

            var _dayIdsDataTable = new DataTable();
            var _dayIdField = new DataColumn();
            _dayIdField.DataType = Type.GetType("System.Int32");
            _dayIdField.ColumnName = "dayId";
            _dayIdsDataTable.Columns.Add(_dayIdField);

            // Each day value is stored in an Int32 column named dayId, so it must convert to Int32
            // when the row is filled. The parameter itself is named DayIds, and it must match the
            // procedure's parameter name.
            foreach (var id in entity.Days)
            {
                var row = _dayIdsDataTable.NewRow();
                row["dayId"] = id;
                _dayIdsDataTable.Rows.Add(row);
            }

            var _dayIdsParm = (SqlParameter)cmd.CreateParameter();
            _dayIdsParm.ParameterName = "DayIds";
            _dayIdsParm.Value = _dayIdsDataTable;
            _dayIdsParm.SqlDbType = SqlDbType.Structured;
            cmd.Parameters.Add(_dayIdsParm);
        }
    }

    public static class AvailableSlotFactory
    {
        /// <summary>
        /// Maps one gap per row. GapBeginsAt and GapEndsAt are unboxed as DateTime, so no offset
        /// travels into the model, and Gap_minutes is taken from the procedure rather than computed
        /// from the two bounds.
        /// </summary>
        public static AvailableSlot FromReader(DbDataReader row)
        {
            return new AvailableSlot
            {
                FauteuilId = (int)row["FauteuilId"],
                GapBeginsAt = (DateTime)row["GapBeginsAt"],
                GapEndsAt = (DateTime)row["GapEndsAt"],
                Gap_minutes = (int)row["Gap_minutes"],
            };
        }
    }
}
