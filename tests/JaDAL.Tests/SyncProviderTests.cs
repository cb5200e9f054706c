/*
 * Tests the sync provider's conversions between the model entities and the WCF data contracts. It
 * covers the session claims and their sentinel values, UTC to cabinet-time shifts, the
 * appointment, extra-work, SMS and act conversions, the status byte codes and the bit layout of an
 * appointment key. The date conversions go through the process-wide cabinet time zone. The
 * constructor therefore registers Europe/Paris before each test, and the expected local times
 * follow its offsets: UTC+1 in winter and UTC+2 in summer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using System.Security.Claims;
using JaSyncProviderServices.Contract.Data;
using JaSyncProviderServices.Extensions;
using JaSyncProviderServices.Helpers;
using JaUtils;
using TorleZa.JaModel;
using Xunit;

namespace JaDAL.Tests
{
    public class SyncProviderTests
    {
        public SyncProviderTests()
        {
            // xUnit builds a new instance for each test, so this resets the zone even after a test
            // switches it, as the time zone test does.
            JaTimeZone.RegisterCabinetTimeZone("Europe/Paris");
        }

        [Fact]
        public void SessionReadsTheClaimsAndFallsBackToSentinels()
        {
            var cab = Guid.NewGuid();
            var full = new Session(new ClaimsPrincipal(new ClaimsIdentity(new[] {
                new Claim("guid_cab", cab.ToString()), new Claim("role", "Praticien"), new Claim("position_prat", "2"),
                new Claim("nbprat_cab", "3"), new Claim("timezone_cab", "Europe/Paris"), new Claim("nickname", "Jo"), new Claim("exp", "1700000000") })));
            Assert.Equal(cab, full.GetCabinetGUID());
            // None of the claims above gives a user GUID, and the result is Guid.Empty.
            Assert.Equal(Guid.Empty, full.GetUserGUID());
            Assert.Equal("Jo", full.GetUserFriendlyName());
            Assert.Equal((short)2, full.GetPraticienPosition());
            Assert.Equal((short)3, full.GetNbPraticiens());
            Assert.Equal("1700000000", full.GetExpiresAt());

            // A cabinet GUID that does not parse gives Guid.Empty. A praticien with no position
            // claim gets -2, a missing practitioner count gives -1 and a missing nickname gives
            // "anonyme".
            var praticienWithoutPosition = new Session(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("guid_cab", "not a guid"), new Claim("role", "Praticien") })));
            Assert.Equal(Guid.Empty, praticienWithoutPosition.GetCabinetGUID());
            Assert.Equal((short)-2, praticienWithoutPosition.GetPraticienPosition());
            Assert.Equal((short)-1, praticienWithoutPosition.GetNbPraticiens());
            Assert.Equal("anonyme", praticienWithoutPosition.GetUserFriendlyName());

            // A role other than Praticien gets position -1, even when it carries a position claim.
            var assistante = new Session(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("role", "Assistante"), new Claim("position_prat", "2") })));
            Assert.Equal((short)-1, assistante.GetPraticienPosition());
        }

        [Fact]
        public void TimeZoneHelpersConvertBetweenUtcAndTheCabinetsZone()
        {
            Assert.Equal("Europe/Paris", TimeZoneHelper.WindowsToIana("Romance Standard Time"));
            Assert.Equal("Europe/Paris", TimeZoneHelper.WindowsToIana("Europe/Paris"));
            // 10:00 UTC is 11:00 in Paris in January (UTC+1) and 12:00 in July (UTC+2).
            // FromCabinetToUtc takes the July value back to 10:00.
            Assert.Equal(new DateTime(2024, 1, 15, 11, 0, 0), new DateTime(2024, 1, 15, 10, 0, 0).ToCabinetLocale());
            Assert.Equal(new DateTime(2024, 7, 15, 12, 0, 0), new DateTime(2024, 7, 15, 10, 0, 0).ToCabinetLocale());
            Assert.Equal(new DateTime(2024, 7, 15, 10, 0, 0), new DateTime(2024, 7, 15, 12, 0, 0).FromCabinetToUtc());
            // Switching the registered zone changes every later conversion: 10:00 UTC is 05:00 in
            // New York in January (UTC-5).
            JaTimeZone.RegisterCabinetTimeZone("America/New_York");
            Assert.Equal(new DateTime(2024, 1, 15, 5, 0, 0), new DateTime(2024, 1, 15, 10, 0, 0).ToCabinetLocale());
        }

        [Fact]
        public void AppointementConvertsBothWays()
        {
            var rdv = new RdvEvenement
            {
                RdvEvenementId = 9, CabinetId = 4, DateRv = new DateTime(2024, 7, 1, 12, 0, 0), EndRv = new DateTime(2024, 7, 1, 12, 30, 0),
                Praticien = new Praticien { IndexPraticienCabinet = 2 }, Fauteuil = new Fauteuil { IndexFauteuilPerPraticienId = 3 },
                Patient = new Patient { PatientIdExterne = "1234", Nom = "Durand", Prenom = "Paul" },
                RdvStatus = new RdvStatus { Status = JaRdvStatus.Confirmed },
                RdvTypes = new List<RdvType> { new RdvType { Couleur = 0x800000 }, new RdvType { Couleur = 0x80 } },
            };

            // The cast shifts both dates into cabinet time, so 12:00 UTC becomes 14:00 in July. It
            // takes the praticien and chair indexes and reads the external patient id "1234" as
            // the number 1234. It folds the two type colours into bits 1 and 4 of ColorCode, and
            // Confirmed encodes as 5 (bits 2 and 0).
            var contract = (Appointement)rdv;
            Assert.Equal(new DateTime(2024, 7, 1, 14, 0, 0), contract.DateRv);
            Assert.Equal(new DateTime(2024, 7, 1, 14, 30, 0), contract.EndRv);
            Assert.Equal(2, contract.PraticienId);
            Assert.Equal(3, contract.FauteuilId);
            Assert.Equal(1234, contract.PatientId);
            Assert.Equal("Durand", contract.Nom);
            Assert.Equal((ushort)((1 << 1) | (1 << 4)), contract.ColorCode);
            Assert.Equal((byte)((1 << 2) | 1), contract.RdvStatusEncoded);

            // Converting back restores the UTC start. With EstUrgence set, the end comes out 15
            // minutes after the start rather than the original 30.
            contract.EstUrgence = true;
            var back = (RdvEvenement)contract;
            Assert.Equal(rdv.DateRv, back.DateRv);
            Assert.Equal(rdv.DateRv.AddMinutes(15), back.EndRv);
            Assert.Equal(JaRdvStatus.Confirmed, back.RdvStatus.Status);
        }

        [Fact]
        public void ExtraWorkTimeConvertsBothWays()
        {
            var ext = new RdvExtraWorkTime
            {
                StartsAt = new DateTime(2024, 1, 10, 8, 0, 0), EndsAt = null, Title = "Congés", IsClosed = true,
                Fauteuil = new Fauteuil { IndexFauteuilPerPraticienId = 1, Praticien = new Praticien { IndexPraticienCabinet = 2 } },
            };
            // 08:00 UTC in January becomes 09:00 and the open end stays null. The chair index
            // comes from the Fauteuil and the praticien index from the Fauteuil's Praticien.
            var contract = (ExtraWorkTimeDataContract)ext;
            Assert.Equal(new DateTime(2024, 1, 10, 9, 0, 0), contract.StartsAt);
            Assert.Null(contract.EndsAt);
            Assert.Equal(1, contract.FauteuilId);
            Assert.Equal(2, contract.PraticienId);
            // Converting back gives the original UTC start.
            Assert.Equal(ext.StartsAt, ((RdvExtraWorkTime)contract).StartsAt);
        }

        [Fact]
        public void SmsConvertsBothWaysAndSerialisesWithoutNature()
        {
            // Going from contract to item, 'W' reads as WAIT_IN_POOL, while FromCyvelixStatusCode
            // below reads the same byte as WaitToSend. A patient id makes the nature REMINDER, and
            // a null PatientId makes it Informational.
            SmsItem item = new SmsDataContract { SmsExterneId = "X1", PatientId = 7, CyvelixEncodedStatus = (byte)'W', PraticienId = 2, CabinetId = 4 };
            Assert.Equal(ESmsStatus.WAIT_IN_POOL, item.Status);
            Assert.Equal(ESmsNature.REMINDER, item.Nature);
            Assert.Equal(4, item.CabinetId);
            SmsItem informational = new SmsDataContract { PatientId = null };
            Assert.Equal(ESmsNature.Informational, informational.Nature);

            // The other way, Sent encodes as 'A' and PraticienId comes from the praticien's index.
            SmsDataContract contract = new SmsItem { Status = ESmsStatus.Sent, Praticien = new Praticien { IndexPraticienCabinet = 3 }, SmsExterneId = "X1" };
            Assert.Equal((byte)'A', contract.CyvelixEncodedStatus);
            Assert.Equal(3, contract.PraticienId);

            var xml = new StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(xml))
                new DataContractSerializer(typeof(SmsDataContract)).WriteObject(writer, contract);
            Assert.Contains("<SmsExterneId>X1</SmsExterneId>", xml.ToString());
            // The serialised contract holds the external id but no element named Nature.
            Assert.DoesNotContain("Nature", xml.ToString());
        }

        [Fact]
        public void SmsStatusCodes()
        {
            Assert.Equal(ESmsStatus.WaitToSend, ((byte)'W').FromCyvelixStatusCode());
            Assert.Equal(ESmsStatus.PartiallySent, ((byte)'c').FromCyvelixStatusCode());
            Assert.Equal(ESmsStatus.NoCreditLeftForAccount, ((byte)'i').FromCyvelixStatusCode());
            Assert.Equal(ESmsStatus.Error, ((byte)'e').FromCyvelixStatusCode());
            Assert.Equal((byte)'E', ESmsStatus.WaitToSend.ToCyvelixStatusCode());
            Assert.Equal((byte)'O', ESmsStatus.WRONG_NUMBER.ToCyvelixStatusCode());
            // OUT_OF_DATE has no code and maps to 0.
            Assert.Equal((byte)0, ESmsStatus.OUT_OF_DATE.ToCyvelixStatusCode());
            // Stored numbers that the procedure scripts use.
            Assert.Equal(new[] { 0, 9, 11, 13, 0 }, new[] { (int)ESmsStatus.WAIT_IN_POOL, (int)ESmsStatus.OUT_OF_DATE, (int)ESmsStatus.CYVELIX_ASK_SEND, (int)ESmsStatus.ToSend, (int)JaRdvStatus.Missed });
        }

        [Fact]
        public void RdvStatusCodes()
        {
            var arrived = new RdvEvenement { DateRv = new DateTime(2024, 7, 1, 9, 0, 0), RdvStatus = new RdvStatus { Status = JaRdvStatus.Arrived } };
            // An Arrived appointment sets bits 1 and 3, giving 10. With no status the code is 0,
            // Planned gives 3 and Missed gives 0.
            Assert.Equal((byte)((1 << 1) | (1 << 3)), arrived.ToStatusCode());
            Assert.Equal((byte)0, new RdvEvenement { DateRv = new DateTime(2024, 7, 1, 15, 0, 0) }.ToStatusCode());
            Assert.Equal((byte)((1 << 1) | 1), new RdvEvenement { DateRv = new DateTime(2024, 7, 1, 15, 0, 0), RdvStatus = new RdvStatus { Status = JaRdvStatus.Planned } }.ToStatusCode());
            Assert.Equal((byte)0, new RdvEvenement { DateRv = new DateTime(2024, 7, 1, 15, 0, 0), RdvStatus = new RdvStatus { Status = JaRdvStatus.Missed } }.ToStatusCode());

            // When decoding, 11 reads as ArrivedAndWait, 3 as Planned, 4 as Confirmed, and 1 as no
            // status at all (null).
            Assert.Equal(JaRdvStatus.ArrivedAndWait, ((byte)11).ToRdvStatus().Status);
            Assert.Equal(JaRdvStatus.Planned, ((byte)3).ToRdvStatus().Status);
            Assert.Equal(JaRdvStatus.Confirmed, ((byte)4).ToRdvStatus().Status);
            Assert.Null(((byte)1).ToRdvStatus());
        }

        [Fact]
        public void CyvelixColoursAndTypeActeCodes()
        {
            // Each set bit of the code picks one registered colour, so bits 1, 4 and 15 give
            // Rouge, Bleu and Blanc in that order, and ToCode rebuilds the same value. AddColor
            // refuses a colour outside the 16 registered ones.
            var acte = new CyvelixTypeActe((ushort)((1 << 1) | (1 << 4) | (1 << 15)));
            Assert.Equal(new[] { "Rouge", "Bleu", "Blanc" }, acte.Colors.Select(c => c.Name));
            Assert.Equal((ushort)((1 << 1) | (1 << 4) | (1 << 15)), acte.ToCode());
            Assert.False(acte.AddColor(new CyvelixColor { Value = 0x123456 }));
            Assert.Equal(16, CyvelixColor.CyvelixRegisteredColors.Count);
        }

        [Fact]
        public void ActeWithAColourOutsideTheRegisteredOnesStillConverts()
        {
            // A colour outside the 16 registered ones gives no key name instead of throwing.
            var contract = (ActeDataContract)new RdvType { RdvTypeId = 5, Couleur = 0x123456, Libelle = "Détartrage", Duree = 30 };
            Assert.Null(contract.ColorKeyName);
            Assert.Equal(5, contract.RdvTypeId);
            Assert.Equal("Détartrage", contract.Libelle);
            // A registered colour still gets its key name; 0x80 comes out as Bleu.
            Assert.Equal("Bleu", ((ActeDataContract)new RdvType { Couleur = 0x80 }).ColorKeyName);
        }

        [Fact]
        public void AppointmentKeyFields()
        {
            var date = new DateTime(2024, 7, 1, 14, 30, 0);
            // From the low bits up, the key packs the patient number in bits 0-31 and the
            // emergency flag in bit 32. The doctor sits in bits 33-40, the chair in bits 41-48 and
            // the date's ticks from bit 49 on.
            BigInteger key = (new BigInteger(date.Ticks) << 49) | (new BigInteger(2) << 41) | (new BigInteger(3) << 33) | (BigInteger.One << 32) | 1234;
            Assert.Equal(1234u, key.CyvelixPatientIdFromKey());
            Assert.True(key.CyvelixIsEmergencyFromKey());
            Assert.Equal((byte)3, key.CyvelixDoctorIdFromKey());
            Assert.Equal((byte)2, key.CyvelixFauteuilFromKey());
            Assert.Equal(date, key.CyvelixRdvDateFromKey());
            // XOR with bit 32 clears the emergency flag.
            Assert.False((key ^ (BigInteger.One << 32)).CyvelixIsEmergencyFromKey());
            // Patient numbers above 65535 and chairs or doctors above 15 keep all their bits.
            BigInteger wide = (new BigInteger(date.Ticks) << 49) | (new BigInteger(16) << 41) | (new BigInteger(17) << 33) | 70000;
            Assert.Equal(70000u, wide.CyvelixPatientIdFromKey());
            Assert.Equal((byte)17, wide.CyvelixDoctorIdFromKey());
            Assert.Equal((byte)16, wide.CyvelixFauteuilFromKey());
        }
    }
}
