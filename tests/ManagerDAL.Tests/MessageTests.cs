using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Business.Data.Helpers;
using JsonModel;
using ManagerDAL.Manager;
using Xunit;
using static ManagerDAL.Tests.BookingTests;
using static ManagerDAL.Tests.Practice;

namespace ManagerDAL.Tests
{
    /// <summary>
    /// The messages to patients and practices: SMS reminders, mails.
    /// </summary>
    [Collection("practice")]
    public class MessageTests
    {
        private readonly Practice _p;

        public MessageTests(Practice practice)
        {
            _p = practice;
            _p.Reset();
        }

        [Fact]
        public void ANewPatientIsRegisteredWithTheSmsServiceAndRemindedTheDayBefore()
        {
            var sms = new SmsManager("1");
            Assert.True(sms.EstConfigurer && sms.EstActif);
            var rdv = new Appointments { info = new AppointmentInfo { lastname = "Leroy", firstname = "Anne", mobilenumber = "06 11 22 33 44", emailaddress = "anne@patient.example" } };
            DateTime start = Monday.AddDays(2).AddHours(9);

            Assert.True(sms.EnvoyerSms("", 1, start, rdv, PraticienManager.getPraticienById("1")));
            Assert.True(sms.EcrireStructureCyvelixData(1, 0, start, start, "LEROY", "Anne", "06 11 22 33 44"));

            // The name is stored in uppercase and the number without spaces.
            Assert.Equal(new[] { "LEROY", "0611223344" }, new[] { Value(_p.Sms.Destinataires.Single(), "Nom"), Value(_p.Sms.Destinataires.Single(), "Téléphone") });
            XElement envoi = _p.Sms.Envois.Single();
            // The reminder is set for the day before at the same hour: a start of 2030-06-05 09:00
            // gives 2030-06-04T09:00:00.
            Assert.Equal(new[] { "NEW", "2030-06-04T09:00:00", "Dr Lefèvre" }, new[] { "TypePrédéfini", "DateEnvoiProgrammé", "Login" }.Select(n => Value(envoi, n)));
            // The sender is practitioner 1's e-mail from CONST_W2.DAT.
            Assert.Equal("dr@cab.example", Value(envoi.Descendants().First(e => e.Name.LocalName == "Emetteur"), "EMail"));
            Assert.Contains(SmsModel.GetAllSmsHistorique(_p["SMSCLIEN.DAT"]), h => h.NomSansFiche == "LEROY" && h.NumTel == "0611223344");
            // Practitioner 2's practice settings don't have the SMS service.
            Assert.False(new SmsManager("2").EstActif);
        }

        [Fact]
        public void MailsAndTheDailyRecapGoThroughTheSmtpServer()
        {
            Assert.True(MailManager.SendMail("cabinet@cab.example", "<p>Bonjour</p>", "<p>Fin</p>", "Essai"));
            // The daily recap goes to the EMailRappel addresses.
            Assert.True(OptionsManager.SaveOptions(new OptionsRdv { IdPraticien = "0", EMailRappel = new List<string> { "secretariat@cab.example" } }));
            Assert.True(AppointementManager.SaveAppointement(new Appointments { start = "2030-06-05T10:00:00", duration = "00:30", info = new AppointmentInfo { lastname = "BLANC", firstname = "Lea" } }));

            MailManager.SendMailJournalier();

            var mails = _p.Mails();
            // Mails() orders the mails by write time, so index 0 is the first one sent.
            Assert.Equal(2, mails.Count);
            Assert.Contains("To: cabinet@cab.example", mails[0]);
            Assert.Contains("Subject: Essai", mails[0]);
            Assert.Contains("To: secretariat@cab.example", mails[1]);
            Assert.Contains("Subject: Rappel Rdv Journalier", mails[1]);
            Assert.Contains("BLANC Lea", Decode(mails[1]));
            Assert.False(MailManager.SendMail("pas une adresse"));
        }

        /// <summary>
        /// The text of a mail whose body is base64 or quoted-printable.
        /// </summary>
        private static string Decode(string mail)
        {
            // The body starts after the first empty line.
            string body = mail.Substring(mail.IndexOf("\n\n", StringComparison.Ordinal) + 2);
            if (mail.Contains("Content-Transfer-Encoding: base64"))
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(body.Split('\n').Select(l => l.Trim()))));
            // Soft line breaks ("=" at a line end) are removed first. Then each "=XX" becomes the
            // character with that hex code.
            return System.Text.RegularExpressions.Regex.Replace(body.Replace("=\n", "").Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }
}
