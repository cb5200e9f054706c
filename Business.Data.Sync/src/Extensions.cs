/*
 * Maps the clinic data contracts (patients, appointments, opening times, acts, extra work time,
 * practitioners and SMS) onto the Sync Framework simple-provider model. Per-type field-id lookups
 * feed GetMetadataSchema, which declares each item's fields, types and maximum lengths. The
 * CreateItemFieldDictionary overloads fill those same field ids with values, so a change to an id,
 * type or length on one side has to be made on the other as well. A caller can hand any row to
 * CreateLocalItemChange(Object), which dispatches to the typed overload; that overload picks
 * create, update or delete and wraps the row's field dictionary. GetSyncId and GetFriendlyForLog
 * turn keys back into readable values.
 */
using System;
using System.Linq;
using Microsoft.Synchronization.SimpleProviders;
using System.Numerics;

namespace Business.Data.Sync
{
    using Business.Data.BTR;
    using JaSyncProviderServices.Contract.Data;
    using Online.Framework;
    using InteropOW_C;
    using System.Xml.Serialization;

    /// <summary>
    /// Stateless extension methods shared by the sync code; nothing here caches or keeps state
    /// between calls.
    /// </summary>
    public static class Extensions
    {
        #region Patient
        // provide simple accessors for the key value
        public static uint CUSTOM_FIELD_ID(this Type p) { return 1; }
        /// <summary>
        /// Each field lookup returns the custom-field id for the given model type and throws
        /// NotImplementedException for any other type. The same logical field can carry different
        /// ids per type, so the id must always be looked up with the row's own type.
        /// </summary>
        public static uint CUSTOM_FIELD_CIV(this Type p) 
        { 
            if (p == typeof(PatientDataContract)) {
                return 2;
            }

            throw new NotImplementedException("CUSTOM_FIELD_CIV for this type not known");
        }
        /// <summary>
        /// Shared by both patients and appointments, with id 3 in each schema.
        /// </summary>
        public static uint CUSTOM_FIELD_LASTNAME(this Type p) 
        {
            if (p == typeof(PatientDataContract) || p == typeof(Appointement)) {
                return 3;
            }

            throw new NotImplementedException("CUSTOM_FIELD_LASTNAME for this type not known");
        }
        public static uint CUSTOM_FIELD_FIRSTNAME(this Type p) 
        {
            if (p == typeof(PatientDataContract) || p == typeof(Appointement)) {
                return 4;
            }

            throw new NotImplementedException("CUSTOM_FIELD_FIRSTNAME for this type not known");
        }
        public static uint CUSTOM_FIELD_DOB(this Type p) 
        { 
            if (p == typeof(PatientDataContract)) {
                return 5;
            }

            throw new NotImplementedException("CUSTOM_FIELD_DOB for this type not known");
        }
        /// <summary>
        /// Appointment start field, id 6. On patients, id 6 is used by the phone field instead.
        /// </summary>
        public static uint CUSTOM_FIELD_DOA(this Type p) 
        {
            if (p == typeof(Appointement)) {
                return 6;
            }

            throw new NotImplementedException("CUSTOM_FIELD_DOA for this type not known");
        }
        /// <summary>
        /// Appointment end field, id 7. On patients, id 7 is the SMS reminder flag.
        /// </summary>
        public static uint CUSTOM_FIELD_DOE(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 7;
            }

            throw new NotImplementedException("CUSTOM_FIELD_DOA for this type not known");
        }
        /// <summary>
        /// Patients use id 6 and appointments use id 5. For example, an appointment phone is
        /// written under field 5 and must be read back from field 5.
        /// </summary>
        public static uint CUSTOM_FIELD_PHONE(this Type p) 
        {
            if (p == typeof(PatientDataContract)) {
                return 6;
            }
            if (p == typeof(Appointement)) {
                return 5;
            }

            throw new NotImplementedException("CUSTOM_FIELD_PHONE for this type not known");
        }
        /// <summary>
        /// Patients use id 7 and appointments use id 8 for the reminder flag.
        /// </summary>
        public static uint CUSTOM_FIELD_IS_SMS_REMIND(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 7;
            }
            if (p == typeof(Appointement))
            {
                return 8;
            }

            throw new NotImplementedException("CUSTOM_FIELD_IS_SMS_REMIND for this type not known");
        }

        /// <summary>
        /// Only appointments have this field, id 2, which holds the linked patient id as a uint.
        /// </summary>
        public static uint CUSTOM_FIELD_FOLDER_ID(this Type p) 
        {
            if (p == typeof(Appointement)) {
                return 2;
            }

            throw new NotImplementedException("CUSTOM_FIELD_FOLDER_ID for this type not known");
        }

        /// <summary>
        /// Patient ids 8 to 14 carry the treatment, quotation, email and extra phone fields added
        /// after the base identity fields.
        /// </summary>
        public static uint CUSTOM_FIELD_IS_TREATEMENT_PLANED(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 8;
            }

            throw new NotImplementedException("CUSTOM_FIELD_IS_TREATEMENT_PLANED for this type not known");
        }

        /// <summary>
        /// Appointment ids 9 to 13 (room, urgency, observation, act colour, status) are only
        /// defined for appointments.
        /// </summary>
        public static uint CUSTOM_FIELD_ROOM(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 9;
            }

            throw new NotImplementedException("CUSTOM_FIELD_ROOM for this type not known");
        }

        public static uint CUSTOM_FIELD_URGENCE(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 10;
            }

            throw new NotImplementedException("CUSTOM_FIELD_URGENCE for this type not known");
        }

        public static uint CUSTOM_FIELD_QUOTATION_DATE(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 9;
            }

            throw new NotImplementedException("CUSTOM_FIELD_QUOTATION_DATE for this type not known");
        }

        public static uint CUSTOM_FIELD_OBS(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 11;
            }

            throw new NotImplementedException("CUSTOM_FIELD_QUOTATION_DATE for this type not known");
        }

        public static uint CUSTOM_FIELD_ACTE_COLOR_CODE(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 12;
            }

            throw new NotImplementedException("CUSTOM_FIELD_QUOTATION_DATE for this type not known");
        }

        public static uint CUSTOM_FIELD_STATUS(this Type p)
        {
            if (p == typeof(Appointement))
            {
                return 13;
            }

            throw new NotImplementedException("CUSTOM_FIELD_QUOTATION_DATE for this type not known");
        }

        public static uint CUSTOM_FIELD_IS_CURRENTLY_IN_TREATEMENT(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 10;
            }

            throw new NotImplementedException("CUSTOM_FIELD_IS_CURRENTLY_IN_TREATEMENT for this type not known");
        }

        public static uint CUSTOM_FIELD_IS_LAST_TREATEMENT_DATE(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 11;
            }

            throw new NotImplementedException("CUSTOM_FIELD_IS_LAST_TREATEMENT_DATE for this type not known");
        }

        /// <summary>
        /// Patient-only field, id 12, declared in the schema with at most 128 characters.
        /// </summary>
        public static uint CUSTOM_FIELD_EMAIL(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 12;
            }

            throw new NotImplementedException("CUSTOM_FIELD_DOB for this type not known");
        }

        public static uint CUSTOM_FIELD_PHONE2(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 13;
            }

            throw new NotImplementedException("CUSTOM_FIELD_PHONE for this type not known");
        }

        public static uint CUSTOM_FIELD_PHONE3(this Type p)
        {
            if (p == typeof(PatientDataContract))
            {
                return 14;
            }

            throw new NotImplementedException("CUSTOM_FIELD_PHONE for this type not known");
        }

        /// <summary>
        /// Builds the Sync Framework item schema for a model type: a list of CustomFieldDefinition
        /// (id, CLR type, optional max length) and a single IdentityRule on field 1. Types are
        /// matched by exact equality, so a subclass of a listed type falls through to the exception
        /// at the end.
        /// </summary>
        public static ItemMetadataSchema GetMetadataSchema(this Type rowModelType)
        {
            if (rowModelType == typeof(PatientDataContract))
            {
                // Patient identity is a uint, which is the external patient id. The string lengths
                // here (3, 20, 32, 128) are the upper bounds; CreateItemFieldDictionary truncates
                // values to these or shorter lengths before writing them.
                return new ItemMetadataSchema(
                    new[]
                    {
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_ID(), typeof(uint)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_CIV(), typeof(string), 3),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_LASTNAME(), typeof(string), 20),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_FIRSTNAME(), typeof(string), 20),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_DOB(), typeof(uint)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_PHONE(), typeof(string), 32),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte)),

                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_IS_TREATEMENT_PLANED(), typeof(byte)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_QUOTATION_DATE(), typeof(uint)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_IS_CURRENTLY_IN_TREATEMENT(), typeof(byte)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_IS_LAST_TREATEMENT_DATE(), typeof(uint)),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_EMAIL(), typeof(string), 128),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_PHONE2(), typeof(string), 32),
                       new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_PHONE3(), typeof(string), 32)
                    },
                    new[]
                    {
                       new IdentityRule(new[] {rowModelType.CUSTOM_FIELD_ID()})
                    });
            }
            else if (rowModelType == typeof(Appointement))
            {
                // Appointment identity is a byte array of up to 15 bytes. It holds the
                // BigInteger.ToByteArray form of the appointment key built in
                // CreateItemFieldDictionary. Start and end are 8-byte arrays because they store a
                // DateTime tick count converted with BitConverter.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_ID(), typeof(byte[]), 15),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_FOLDER_ID(), typeof(uint)),

                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_LASTNAME(), typeof(string), 20),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_FIRSTNAME(), typeof(string), 20),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_PHONE(), typeof(string), 18),

                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_DOA(), typeof(byte[]), 8),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_DOE(), typeof(byte[]), 8),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte)),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_ROOM(), typeof(byte)),

                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_URGENCE(), typeof(byte)),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_OBS(), typeof(string), 4000),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_ACTE_COLOR_CODE(), typeof(ushort)),
                    new CustomFieldDefinition(rowModelType.CUSTOM_FIELD_STATUS(), typeof(byte))
                    
                },
                new[]
                {
                    new IdentityRule(new[] { rowModelType.CUSTOM_FIELD_ID()})
                });
            }
            else if (rowModelType == typeof(OpeningTimeDataContract))
            {
                // Opening times use literal ids 1 to 8, with four 8-byte array fields between a
                // uint key and two byte flags. The values come from the opening-time
                // CreateItemFieldDictionary, which lives outside this class.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(1, typeof(uint)),
                    new CustomFieldDefinition(2, typeof(byte[]), 8),
                    new CustomFieldDefinition(3, typeof(byte[]), 8),
                    new CustomFieldDefinition(4, typeof(byte[]), 8),
                    new CustomFieldDefinition(5, typeof(byte[]), 8),
                    new CustomFieldDefinition(6, typeof(byte)),
                    new CustomFieldDefinition(7, typeof(byte)),
                    new CustomFieldDefinition(8, typeof(uint))
                },
                new[]
                {
                    new IdentityRule(new uint[] {1})

                }
                );
            }
            else if (rowModelType == typeof(ActeDataContract))
            {
                // Acts are keyed by a string of up to 301 characters. This matches GetSyncId,
                // which returns the act key as a string.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(1, typeof(string), 301),
                    new CustomFieldDefinition(2, typeof(ushort)),
                    new CustomFieldDefinition(3, typeof(uint)),
                    new CustomFieldDefinition(4, typeof(string), 256)
                },
                new[]
                {
                    new IdentityRule(new uint[] {1})

                }
                );

            }
            else if (rowModelType == typeof(ExtraWorkTimeDataContract))
            {
                // Extra work time is keyed by a byte array of up to 168 bytes. GetSyncId turns
                // that key into a BigInteger and then into its decimal string.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(1, typeof(byte[]), 168),
                    new CustomFieldDefinition(2, typeof(ulong)),
                    new CustomFieldDefinition(3, typeof(ulong)),
                    new CustomFieldDefinition(4, typeof(byte)),
                    new CustomFieldDefinition(5, typeof(uint))
                },
                new[]
                {
                    new IdentityRule(new uint[] {1})

                });

            }
            else if (rowModelType == typeof(PraticienDataContract))
            {
                // Practitioners are keyed by a uint in field 1; fields 2 to 6 are strings capped
                // at 30, 54, 120, 18 and 128 characters.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(1, typeof(uint)),
                    new CustomFieldDefinition(2, typeof(string), 30),
                    new CustomFieldDefinition(3, typeof(string), 54),
                    new CustomFieldDefinition(4, typeof(string), 120),
                    new CustomFieldDefinition(5, typeof(string), 18),
                    new CustomFieldDefinition(6, typeof(string), 128)

                },
                new[]
                {
                    new IdentityRule(new uint[] {1})

                }
                );

            }
            else if (rowModelType == typeof(SmsDataContract))
            {
                // SMS field layout must match CreateItemFieldDictionary(SmsDataContract): 1 key
                // bytes (up to 54), 2 patient, 3 practitioner, 4 appointment ticks, 5 chair, 6
                // status, 7 send-time ticks, 8 to 10 last name, first name and phone.
                return new ItemMetadataSchema(new[]
                {
                    new CustomFieldDefinition(1, typeof(byte[]), 18 * 3),
                    new CustomFieldDefinition(2, typeof(uint)),
                    new CustomFieldDefinition(3, typeof(ushort)),
                    new CustomFieldDefinition(4, typeof(ulong)),
                    new CustomFieldDefinition(5, typeof(byte)),
                    new CustomFieldDefinition(6, typeof(byte)),
                    new CustomFieldDefinition(7, typeof(ulong)),
                    new CustomFieldDefinition(8, typeof(string), 20),
                    new CustomFieldDefinition(9, typeof(string), 20),
                    new CustomFieldDefinition(10, typeof(string), 20)
                },
                new[]
                {
                    new IdentityRule(new uint[] {1})

                }
                );

            }

            // Reached by every type not matched above, so a new model type needs its own schema
            // branch.
            throw new NotImplementedException("unknow patient model");
        }

        /// <summary>
        /// Untyped entry point that checks the runtime type and hands the row to the matching typed
        /// builder. When the row is null or of an unlisted type, it logs a warning and returns null
        /// instead of throwing, so callers have to check for null.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this Object row)
        {
            if (row != null)
            {
                // Branch order only matters for related types: `is` also matches subclasses, so
                // the first listed base type wins.
                if (row is PatientDataContract)
                {
                    return CreateItemFieldDictionary(row as PatientDataContract);
                }
                else if (row is Appointement)
                {
                    return CreateItemFieldDictionary(row as Appointement);
                }
                else if (row is OpeningTimeDataContract)
                {
                    // These four types are built by the CreateItemFieldDictionary that binds to
                    // their static type; only patients, appointments and SMS are built in this
                    // class.
                    return (row as OpeningTimeDataContract).CreateItemFieldDictionary();
                }
                else if (row is ActeDataContract)
                {
                    return (row as ActeDataContract).CreateItemFieldDictionary();
                }
                else if (row is ExtraWorkTimeDataContract)
                {
                    return (row as ExtraWorkTimeDataContract).CreateItemFieldDictionary();
                }
                else if (row is PraticienDataContract)
                {
                    return (row as PraticienDataContract).CreateItemFieldDictionary();
                }
                else if (row is SmsDataContract)
                {
                    return CreateItemFieldDictionary(row as SmsDataContract);
                }
            }

            // A null row is logged as the text "null" so the message never dereferences it.
            OnlineLog.Warning(string.Format("CreateItemFieldDictionary - Unknown model : {0}!", row != null ? row.ToString() : "null"));

            return null;
        }

        /// <summary>
        /// Builds the SMS field dictionary in the same id order as the SMS schema. Each string is
        /// cut to 20 characters and then trimmed, so the stored text can be shorter than 20 but
        /// never longer.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this SmsDataContract sms)
        {
            OnlineLog.Info("SmsDataContract.CreateItemFieldDictionary - Begin.");

            var itemFieldDico = new ItemFieldDictionary();

            // The key is the numeric SmsItemId when one exists; otherwise a new external id is
            // generated. Either way it becomes a BigInteger so it can be stored as bytes in field
            // 1.
            BigInteger smsTechKey = 0;
            if (sms.SmsItemId != 0)
            {
                smsTechKey = new BigInteger(sms.SmsItemId);
            }
            else
            {
                smsTechKey = sms.GenerateExternalId();
            }

            // ToByteArray gives the little-endian two's-complement bytes. For example, an id of
            // 257 becomes {0x01, 0x01}. GetFriendlyForLog reverses this for logging.
            itemFieldDico.Add(new ItemField(1, typeof(byte[]), smsTechKey.ToByteArray()));

            // A missing patient id is sent as 0 rather than left out.
            itemFieldDico.Add(new ItemField(2, typeof(uint), (uint)(sms.PatientId ?? 0)));

            itemFieldDico.Add(new ItemField(3, typeof(ushort), (ushort)sms.PraticienId));

            // DateTime ticks are never negative, so the cast to ulong keeps the value unchanged.
            itemFieldDico.Add(new ItemField(4, typeof(ulong), (ulong)sms.Rdv.Ticks));

            // In the default unchecked context a chair id above 255 keeps only its low byte, so
            // 300 would be sent as 44.
            itemFieldDico.Add(new ItemField(5, typeof(byte), (byte)sms.FauteuilId));

            itemFieldDico.Add(new ItemField(6, typeof(byte), sms.CyvelixEncodedStatus));

            itemFieldDico.Add(new ItemField(7, typeof(ulong), (ulong)sms.SendAt_utc.Ticks));

            string lastName = "";
            if(sms.PatientLastName != null)
            {
                // Truncate first, then trim. For example, a 25-character name keeps its first 20
                // characters, and spaces at either end of that slice are removed.
                lastName = sms.PatientLastName.Substring(0, Math.Min(20, sms.PatientLastName.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(8, typeof(string), lastName));

            string firstName = "";
            if (sms.PatientFirstName != null)
            {
                firstName = sms.PatientFirstName.Substring(0, Math.Min(20, sms.PatientFirstName.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(9, typeof(string), firstName));
            string phone = "";
            if (sms.Telephone != null)
            {
                phone = sms.Telephone.Substring(0, Math.Min(20, sms.Telephone.Length)).Trim();
            }

            itemFieldDico.Add(new ItemField(10, typeof(string), phone));

            OnlineLog.Info("SmsDataContract.CreateItemFieldDictionary - End.");
            return itemFieldDico;
        }

        /// <summary>
        /// Builds the appointment field dictionary using the appointment ids from the field
        /// lookups. It requires PatientId to have a value, and it caps strings at 20, 18 and 4000
        /// characters to match the appointment schema.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this Appointement appointement)
        {
            OnlineLog.Info("Appointement.CreateItemFieldDictionary - Begin.");

            var itemFieldDico = new ItemFieldDictionary();

            // build key data
            BigInteger rdvTechKey = 0;
            // An existing RdvEvenementId is reused as the key; only a zero id triggers
            // GenerateExternalId. This keeps updates of a known appointment under the same
            // identity.
            if(appointement.RdvEvenementId != 0)
            {
                rdvTechKey = new BigInteger(appointement.RdvEvenementId);
            }
            else
            {
                rdvTechKey = appointement.GenerateExternalId();
            }

            OnlineLog.Info(string.Format("Appointement.CreateItemFieldDictionary - ext : {0}.", rdvTechKey.ToString()));

            // The key bytes must fit the 15-byte limit of field 1 in the appointment schema.
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_ID(), typeof(byte[]), rdvTechKey.ToByteArray()));

            // Nullable.Value throws InvalidOperationException when PatientId is null, so an
            // appointment without a patient cannot be turned into sync fields.
            uint patientExtId = (uint)appointement.PatientId.Value;
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_FOLDER_ID(), typeof(uint), patientExtId));

            string lastName = "";
            if (appointement.Nom != null)
            {
                lastName = appointement.Nom.Substring(0, Math.Min(20, appointement.Nom.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_LASTNAME(), typeof(string), lastName));

            string firstName = "";
            if (appointement.Prenom != null)
            {
                firstName = appointement.Prenom.Substring(0, Math.Min(20, appointement.Prenom.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_FIRSTNAME(), typeof(string), firstName));
            string phone = "";
            if (appointement.Telephone != null)
            {
                phone = appointement.Telephone.Substring(0, Math.Min(18, appointement.Telephone.Length)).Trim();
            }

            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_PHONE(), typeof(string), phone));
            // BitConverter.GetBytes on a long always yields 8 bytes, in the machine's byte order,
            // which fits the 8-byte start and end fields declared in the schema.
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_DOA(), typeof(byte[]), BitConverter.GetBytes(appointement.DateRv.Ticks)));
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_DOE(), typeof(byte[]), BitConverter.GetBytes(appointement.EndRv.Ticks)));

            // Booleans are stored as a byte 1 or 0 here, whereas the patient flags use the
            // characters 'O' and 'N'.
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte), (byte)(appointement.EstRappelSMS ? 1 : 0)));

            // As with the SMS chair, the room id is narrowed to a byte and keeps only its low 8
            // bits.
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_ROOM(), typeof(byte), (byte)(appointement.FauteuilId)));

            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_URGENCE(), typeof(byte), (byte)(appointement.EstUrgence ? 1 : 0)));

            string obs = "";
            if (appointement.Observation != null)
            {
                // Observation text may be long, so it is capped at the schema's 4000 characters
                // before trimming.
                obs = appointement.Observation.Substring(0, Math.Min(4000, appointement.Observation.Length)).Trim();
            }

            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_OBS(), typeof(string), obs));
            // ColorCode and RdvStatusEncoded are passed as they are and must already be a ushort
            // and a byte to match the declared field types.
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_ACTE_COLOR_CODE(), typeof(ushort), appointement.ColorCode));
            itemFieldDico.Add(new ItemField(appointement.GetType().CUSTOM_FIELD_STATUS(), typeof(byte), appointement.RdvStatusEncoded));
            OnlineLog.Info("Appointement.CreateItemFieldDictionary - End.");
            return itemFieldDico;
        }

        
        /// <summary>
        /// Builds the patient field dictionary for ids 1 to 14 in schema order. Dates are stored as
        /// a uint in the (year-1900)MMDD form, with 0 for no date. Yes/no flags are stored as the
        /// byte codes of 'O' and 'N'.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this PatientDataContract patient)
        {

            var itemFieldDico = new ItemFieldDictionary();
            // The local PatientId becomes the uint identity field. GetSyncId instead parses
            // PatientIdExterne, which is a separate value.
            uint extId = (uint)patient.PatientId;
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_ID(), typeof(uint), extId));

            string civilite = "";
            if (patient.Civilite != null)
            {
                civilite = patient.Civilite.Substring(0, Math.Min(3, patient.Civilite.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_CIV(), typeof(string), civilite));

            string lastName = "";
            if (patient.Nom != null)
            {
                lastName = patient.Nom.Substring(0, Math.Min(20, patient.Nom.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_LASTNAME(), typeof(string), lastName));

            string firstName = "";
            if (patient.Prenom != null)
            {
                firstName = patient.Prenom.Substring(0, Math.Min(20, patient.Prenom.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_FIRSTNAME(), typeof(string), firstName));

            // For example, a birth date of 15 March 1985 is stored as 850315, and a missing date
            // is stored as 0.
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_DOB(), typeof(uint), patient.DateNaissance.HasValue ? patient.DateNaissance.Value.DatetTimeTolDate() : 0));
            string phone = "";
            if (patient.Telephone1 != null)
            {
                // Phones are cut to 18 characters even though the patient schema allows 32.
                phone = patient.Telephone1.Substring(0, Math.Min(18, patient.Telephone1.Length)).Trim();

            }

            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_PHONE(), typeof(string), phone));

            // A null reminder value is sent as 0.
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte), (byte)(patient.EstRappelSMS ?? 0)));

            // Tag treatement plan and date
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_IS_TREATEMENT_PLANED(), typeof(byte), (byte)(patient.EstPlanTraitement ? 'O' : 'N')));
            // The quotation date uses the same (year-1900)MMDD encoding as the birth date, with 0
            // when absent.
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_QUOTATION_DATE(), typeof(uint), patient.DateDevis.HasValue ? patient.DateDevis.Value.DatetTimeTolDate() : 0));

            // tag current treatement day and last 
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_IS_CURRENTLY_IN_TREATEMENT(), typeof(byte), (byte)(patient.EstEnCoursSoin ? 'O' : 'N')));
            // Last treatment date, encoded the same way; the flag just above stores 'O' (79) or
            // 'N' (78).
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_IS_LAST_TREATEMENT_DATE(), typeof(uint), patient.DateDernierSoin.HasValue ? patient.DateDernierSoin.Value.DatetTimeTolDate() : 0));

            // add email - phone2 - phone3
            string sEmail = "";
            if (patient.Email != null)
            {
                // Email is capped at the schema's 128 characters; the two extra phones below use
                // the same 18-character cap as the first phone.
                sEmail = patient.Email.Substring(0, Math.Min(128, patient.Email.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_EMAIL(), typeof(string), sEmail));

            phone = "";
            if (patient.Telephone2 != null)
            {
                phone = patient.Telephone2.Substring(0, Math.Min(18, patient.Telephone2.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_PHONE2(), typeof(string), phone));

            phone = "";
            if (patient.Telephone3 != null)
            {
                phone = patient.Telephone3.Substring(0, Math.Min(18, patient.Telephone3.Length)).Trim();
            }
            itemFieldDico.Add(new ItemField(patient.GetType().CUSTOM_FIELD_PHONE3(), typeof(string), phone));

            return itemFieldDico;
        }


        /// <summary>
        /// Chooses the Sync Framework change type for a patient and wraps its field dictionary.
        /// Deletion is checked first, so a deleted patient is never uploaded, even if it has never
        /// been synced.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this PatientDataContract p)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (p.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else if (p.PatientIdExterne == null)
            {
                // A patient without an external id has never reached the remote side, so it is
                // created there; otherwise it is updated.
                localItemChangeType = LocalItemChangeType.CreateWithUpload;
            }
            else
            {
                localItemChangeType = LocalItemChangeType.UpdateWithUpload;
            }

            if (localItemChangeType.HasValue)
            {
                return new LocalItemChange(p.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            return null;
        }

        /// <summary>
        /// Same rule as for patients, except that the appointment counts as new when ExterneId is
        /// null or empty, and the chosen change type is logged.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this Appointement rdv)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (rdv.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else if (String.IsNullOrEmpty(rdv.ExterneId))
            {
                // An empty string counts as no external id, so the appointment is sent as a
                // create.
                localItemChangeType = LocalItemChangeType.CreateWithUpload;
            }
            else
            {
                localItemChangeType = LocalItemChangeType.UpdateWithUpload;
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("Appointement.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));
                return new LocalItemChange(rdv.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("Appointement.CreateLocalItemChange - failed");
            return null;
        }

        /// <summary>
        /// For opening times, a negative JourSemaine marks a row as new and any other value as an
        /// update; deletion still takes precedence.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this OpeningTimeDataContract rdvHoraires)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (rdvHoraires.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else if (rdvHoraires.JourSemaine < 0)
            {
                localItemChangeType = LocalItemChangeType.CreateWithUpload;
            }
            else
            {
                localItemChangeType = LocalItemChangeType.UpdateWithUpload;
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("OpeningTimeDataContract.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));
                return new LocalItemChange(rdvHoraires.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("OpeningTimeDataContract.CreateLocalItemChange - failed");
            return null;
        }

        /// <summary>
        /// Acts are never sent as updates: any row that is not deleted goes out as a create.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this ActeDataContract rdvType)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (rdvType.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else
            {
                localItemChangeType = LocalItemChangeType.CreateWithUpload;
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("ActeDataContract.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));
                return new LocalItemChange(rdvType.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("ActeDataContract.CreateLocalItemChange - failed");
            return null;
        }

        /// <summary>
        /// Extra work time follows the same rule as acts: it is either deleted or created, never
        /// updated.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this ExtraWorkTimeDataContract specificEvent)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (specificEvent.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else
            {
                localItemChangeType = LocalItemChangeType.CreateWithUpload;
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("ExtraWorkTimeDataContract.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));
                return new LocalItemChange(specificEvent.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("ExtraWorkTimeDataContract.CreateLocalItemChange - failed");
            return null;
        }

        /// <summary>
        /// Practitioners are updated when PraticienExterneId is non-empty and created otherwise,
        /// with deletion checked first.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this PraticienDataContract pratInfo)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (pratInfo.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else
            {
                if(!string.IsNullOrEmpty(pratInfo.PraticienExterneId))
                {
                    localItemChangeType = LocalItemChangeType.UpdateWithUpload;
                }
                else
                {
                    localItemChangeType = LocalItemChangeType.CreateWithUpload;
                }
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("PraticienDataContract.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));
                return new LocalItemChange(pratInfo.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("PraticienDataContract.CreateLocalItemChange - failed");
            return null;
        }

        /// <summary>
        /// SMS items use the same rule as practitioners, based on SmsExterneId.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this SmsDataContract smsItem)
        {
            LocalItemChangeType? localItemChangeType = null;

            if (smsItem.IsDeleted)
            {
                localItemChangeType = LocalItemChangeType.DeleteWithoutUpload;
            }
            else
            {
                if (!string.IsNullOrEmpty(smsItem.SmsExterneId))
                {
                    localItemChangeType = LocalItemChangeType.UpdateWithUpload;
                }
                else
                {
                    localItemChangeType = LocalItemChangeType.CreateWithUpload;
                }
            }

            if (localItemChangeType.HasValue)
            {
                OnlineLog.Info(string.Format("SmsDataContract.CreateLocalItemChange - ItemChange : {0}", localItemChangeType.Value.ToString()));

                return new LocalItemChange(smsItem.CreateItemFieldDictionary(), localItemChangeType.Value);
            }

            OnlineLog.Warning("SmsDataContract.CreateLocalItemChange - failed");

            return null;
        }

        /// <summary>
        /// Untyped dispatcher over the typed overloads. A null item or an unlisted type returns
        /// null without logging, because `is` is false for null.
        /// </summary>
        public static LocalItemChange CreateLocalItemChange(this Object item)
        {
            if (item is PatientDataContract)
            {
                return CreateLocalItemChange(item as PatientDataContract);
            }
            else if (item is Appointement)
            {
                return CreateLocalItemChange(item as Appointement);
            }
            else if (item is OpeningTimeDataContract)
            {
                return CreateLocalItemChange(item as OpeningTimeDataContract);
            }
            else if (item is ActeDataContract)
            {
                return CreateLocalItemChange(item as ActeDataContract);
            }
            else if (item is ExtraWorkTimeDataContract)
            {
                return CreateLocalItemChange(item as ExtraWorkTimeDataContract);
            }
            else if (item is PraticienDataContract)
            {
                return CreateLocalItemChange(item as PraticienDataContract);
            }
            else if (item is SmsDataContract)
            {
                return CreateLocalItemChange(item as SmsDataContract);
            }

            return null;
        }

        /// <summary>
        /// Returns the remote sync id as a boxed value whose CLR type depends on the model.
        /// Patients and opening times give a uint, appointments and SMS give a BigInteger, and
        /// acts, extra work time and practitioners give a string. Unmatched cases give the int 0. A
        /// null row throws NullReferenceException at the first GetType call.
        /// </summary>
        public static Object GetSyncId(this Object row)
        {
            OnlineLog.Info("?.GetSyncId - Enter for selection of model.");

            // Types are compared exactly, so subclasses of these contracts fall through to the
            // final return of 0.
            if (row.GetType() == typeof(PatientDataContract))
            {
                OnlineLog.Info("PatientDataContract.GetSyncId - Begin.");
                PatientDataContract asPat = row as PatientDataContract;
                uint id = 0;
                // uint.TryParse leaves 0 when the external id is null, empty or not a number, so a
                // patient that was never synced gets id 0.
                uint.TryParse(asPat.PatientIdExterne, out id);

                OnlineLog.Info(string.Format("PatientDataContract.GetSyncId - End with id:{0}.", id));
                return id;
            }
            else if (row.GetType() == typeof(Appointement))
            {
                OnlineLog.Info("Appointement.GetSyncId - Begin.");
                Appointement rdv = row as Appointement;
                BigInteger id = 0;
                // BigInteger.TryParse likewise yields 0 for a missing or non-numeric ExterneId.
                BigInteger.TryParse(rdv.ExterneId, out id);

                OnlineLog.Info(string.Format("Appointement.GetSyncId - End with id:{0}.", id));
                return id;
            }
            else if (row.GetType() == typeof(OpeningTimeDataContract))
            {
                OnlineLog.Info("OpeningTimeDataContract.GetSyncId - Begin.");
                // Opening times have no stored external id; their key is computed from the row by
                // CreateKey.
                uint id = (row as OpeningTimeDataContract).CreateKey();

                OnlineLog.Info(string.Format("OpeningTimeDataContract.GetSyncId - End with id:{0}.", id));
                return id;
            }
            else if (row.GetType() == typeof(ActeDataContract))
            {
                OnlineLog.Info("ActeDataContract.GetSyncId - Begin.");
                string id = (row as ActeDataContract).CreateKey();

                OnlineLog.Info(string.Format("ActeDataContract.GetSyncId - End with id:{0}.", id));
                return id;
            }
            else if (row.GetType() == typeof(ExtraWorkTimeDataContract))
            {
                OnlineLog.Info("ExtraWorkTimeDataContract.GetSyncId - Begin.");
                ExtraWorkTimeDataContract specialEvent = row as ExtraWorkTimeDataContract;
                // The extra-work-time key is wrapped in a BigInteger and returned as its decimal
                // string, not as the BigInteger itself.
                BigInteger id = new BigInteger((specialEvent).CreateKey());
                OnlineLog.Info(string.Format("ExtraWorkTimeDataContract.GetSyncId - End with id:{0}.", id.ToString()));
                return id.ToString();
            }
            else if (row.GetType() == typeof(PraticienDataContract))
            {
                OnlineLog.Info("ExtraWorkTimeDataContract.GetSyncId - Begin.");
                PraticienDataContract prat = row as PraticienDataContract;
                OnlineLog.Info(string.Format("ExtraWorkTimeDataContract.GetSyncId - End with id:{0}.", prat.PraticienExterneId));
                // A practitioner with no external id does not return here; it drops out of the
                // chain to the final return of 0.
                if (!string.IsNullOrEmpty(prat.PraticienExterneId))
                {
                    return prat.PraticienExterneId;
                }
            }
            else if (row.GetType() == typeof(SmsDataContract))
            {
                OnlineLog.Info("SmsDataContract.GetSyncId - Begin.");
                SmsDataContract sms = row as SmsDataContract;
                BigInteger id = 0;
                BigInteger.TryParse(sms.SmsExterneId, out id);

                OnlineLog.Info(string.Format("SmsDataContract.GetSyncId - End with id:{0}.", id));
                return id;
            }

            OnlineLog.Warning("?.GetSyncId - Exit without sync id (unknown model).");
            // The fallback is a boxed int 0, not a uint, so callers comparing against a uint 0
            // will see a different type.
            return 0;
        }

        /// <summary>
        /// Makes key values readable in logs. Byte arrays are read back as the BigInteger they were
        /// produced from, and anything else uses ToString. A null argument throws on the ToString
        /// call.
        /// </summary>
        public static string GetFriendlyForLog(this Object obj)
        {
            if(obj is byte[])
            {
                // Reverses BigInteger.ToByteArray. For example, {0x01, 0x01} is shown as 257,
                // which matches how the appointment and SMS keys were encoded.
                return (new BigInteger(obj as byte[])).ToString();
            }

            return obj.ToString();
        }

        /// <summary>
        /// The Btrieve long date of the patient files, (year-1900)MMDD, as CLIENTS.DAT stores it.
        /// </summary>
        public static uint DatetTimeTolDate(this DateTime date)
        {
            // Worked example: 2 January 2001 gives 101*10000 + 1*100 + 2 = 1010102. Years before
            // 1900 would give a negative product that the uint cast does not keep as a negative
            // value.
            return (uint)((date.Year - 1900) * 10000 + date.Month * 100 + date.Day);
        }
        #endregion
    }
}
