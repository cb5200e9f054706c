/*
 * Builds and sends appointment e-mails over SMTP: an HTML page confirming or cancelling a
 * patient's appointment, a daily reminder listing today's appointment history, and a duplicate
 * check against that history. GenerateHtmlMailSendForPatient builds table sections and drops them,
 * with the css block, into the structurehtmlGlobal page template. SendMail then delivers the
 * resulting string as an HTML body. SMTP host, port and SSL flag are read once from the
 * application settings when the class is first used, with defaults when a key is absent.
 * SendMailJournalier gets reminder addresses from the options of id 0, fills the Rappel.html
 * template with a GetMyTable listing, and sends it to each address.
 */
using JsonModel;
using Cyvelix.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace ManagerDAL.Manager
{
    public class MailManager
    {
        private static string ImageRdvGoogle = "http://assets.example/images/Mailing/RdvGoogle.png";
        private static string ImageRdvPc = "http://assets.example/images/Mailing/RdvPc.png";
        private static string ImageRdvApple = "http://assets.example/images/Mailing/RdvApple.png";
        private static string ImageCarteVitale = "http://assets.example/images/Mailing/CarteVitale.png";
        /// <summary>
        /// Style block that fills slot {1} of structurehtmlGlobal, inside the page head; it holds a
        /// media query for screens up to 525px wide and a conditional-comment section with
        /// table-cell border rules.
        /// </summary>
        private static string css = "<style>" +
            "@media screen and (max-width:525px) {" +
            "#divClass{margin-left:0%;margin-right:0%;width:100%;}}</" +

        "<!--[if gte mso 9]>" +
            "td.outlooktdfix{" +
            "mso-border-alt:solid #E9E9E9 .75pt !important;" +
            "border:solid #E9E9E9 .75pt !important;" +
            "padding:10px;}" +
            "td.outlooktdivfix{" +
            "mso-border-alt !important:none;" +
            "border !important:none;}" +
            "<![endif]-->" +
            "</style>";
        private static string From = "noreply@rdv-mail.example";
        /// <summary>
        /// These three settings are evaluated in the type initializer. A SmtpPort value that is
        /// present but not numeric, or a SmtpSsl value other than true or false, makes that
        /// initializer throw, and then every member of MailManager fails.
        /// </summary>
        private static string SmtpHost = System.Configuration.ConfigurationManager.AppSettings["SmtpHost"] ?? "smtp.free.fr";
        private static int SmtpPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"] ?? "587");
        private static bool SmtpSsl = bool.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpSsl"] ?? "true");

        /// <summary>
        /// The address fills both {0} slots: the target of the place link and the center of a
        /// 250x250 static map image at zoom 16. It is inserted as given.
        /// </summary>
        private static string ImgMapsUrl = "<a href='http://www.google.com/maps/place/{0}'> <img src='https://maps.googleapis.com/maps/api/staticmap?center={0}&zoom=16&size=250x250&key=YOUR_GOOGLE_MAPS_API_KEY' width='50%' ></img></a>";
        /// <summary>
        /// Reports whether the appointment history already holds an entry with the same start,
        /// FullName and duration as app. Any exception, whether from reading the history or from
        /// the comparison, is swallowed and reported as no duplicate (false).
        /// </summary>
        public static bool MailDoublons(Appointments app)
        {
            try
            {
                // The fields are compared as raw strings, so the same time written in a different
                // format does not count as a duplicate.
                Appointments appointments = AppointementManager.GetHistoriqueAppointementAll().Find(i => i.start == app.start && i.FullName == app.FullName && i.duration == app.duration);
                if (app != null && appointments != null)
                {
                    CyvelixLog.Info("E-Mail", string.Format("Un doublon a été détecté  {0}", appointments?.FullName + appointments?.duration));
                    return true;
                }
                else
                {
                    CyvelixLog.Info("E-Mail", "Pas de doublons");
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region Generation du contenue HTML
        /// <summary>
        /// Page template: {0} is the body content, shown in a white div at 70% width with 15% side
        /// margins; {1} is the head styles. Because the template goes through string.Format, styles
        /// containing braces work only because they are passed in as arguments.
        /// </summary>
        private static string structurehtmlGlobal = "<!DOCTYPE HTML><HTML LANG='FR'><HEAD><META CHARSET='UTF-8'>" +
        "{1}</head>" +
        "<body  style='background-color:DeepSkyBlue; text-align: center;'>" +
        "<div class='divClass' style='margin-left:15%;margin-right:15%;width:70%;background-color:white!important;'>{0}</div></body></html>";

        /// <summary>
        /// For a cancellation, returns a single header row with the date and the booking link.
        /// Otherwise it stacks four sections separated by Hr rules: header, details with calendar
        /// links, address with map, and information. app.start must parse with DateTime.Parse and
        /// app.duration with TimeSpan.Parse, because a FormatException is not caught here.
        /// </summary>
        public static string GenerateHtmlMailSendForPatient(Providers provider, Info Inf, Appointments app, bool isconfirmed)
        {
            string LogoDistant = "<img src='" + Inf.olbwebsite.logoURL + "' width='50%'></img>";
            string Hr = "<HR color='DeepSkyBlue' size='2px' width='80%'>";

            // Parsed with the current culture but written in French, giving the weekday name,
            // two-digit day, month name and a 24-hour time with seconds.
            string Date = DateTime.Parse(app.start).ToString("dddd dd MMMM HH:mm:ss", CultureInfo.CreateSpecificCulture("fr-FR"));
            DateTime DebutDateTime = DateTime.Parse(app.start);
            // End time for the calendar links, e.g. a start of 14:30 with duration "00:30:00"
            // gives 15:00.
            DateTime FinDateTime = DebutDateTime + TimeSpan.Parse(app.duration);

            // Every section is wrapped separately in its own full-width white table between these
            // two strings.
            String DebutBefore = "<center><table bgcolor='#ffffff' WIDTH='100%'><tr>";
            String FinAfter = "</tr></table></center>";

            if (!isconfirmed)
            {   //TopMail
                string TopMail = string.Format("<td><h2 style='color: DeepSkyBlue;'>Votre rendez-vous du {0} est annulé</h2><BR><p style='font-family:sans serif;'><BR>Pour information : Vous pouvez prendre rendez-vous  <a href='{1}'>ICI</a></p></td>", Date, StructureManager.getStructureJSON().miniSiteUrl);

                return string.Format(structurehtmlGlobal, DebutBefore + TopMail + FinAfter, css);
            }

            //TopMail
            string TopMail1 = string.Format("<td><h2 style='color: DeepSkyBlue;align: center;text-align:center;'>Votre rendez-vous du {0} est confirmé</h2><BR><p style='font-family:sans serif;align: center;text-align:center;'>" +
       "Bonjour,<BR><BR>" +
       "Je vous conﬁrme notre rendez-vous du {0}.<BR>" +
       "Pour information : lors de votre prochaine consultation, vous pouvez prendre rendez-vous  <a href='{1}'>ICI</a></p></td>", Date, StructureManager.getStructureJSON().miniSiteUrl);

            // Start and end are spliced in when the string is built, so only {0} is left for the
            // calendar type (google, outlook or apple). The pattern writes hours and minutes
            // followed by a literal 00, e.g. 14:30 gives a time part of 143000. The time zone is
            // fixed to Europe/Paris.
            String calendar = @"http://addtocalendar.com/atc/{0}?"+

             "f=m&e[0][date_start]="+ DebutDateTime.ToString("yyyy-MM-ddHHmm00") + "&e[0][date_end]="+ FinDateTime.ToString("yyyy-MM-ddHHmm00") +
             "&e[0][timezone]=Europe%2FParis&e[0][title]=Rdv%20Dentiste&e[0][description]=&e[0][organizer]=Dentiste&e[0][location]=France&e[0][privacy]=public";
            string imgGoogleCalendar = "<a href=" + string.Format(calendar, "google") + " ><img src='" + ImageRdvGoogle + "'  width='40' height='40'></ a >";
            string imgOutlookCalendar = "&nbsp;<a href=" + string.Format(calendar, "outlook") + "><img src='" + ImageRdvPc + "'  width='40' height='40'></ a >";
            string imgAppleCalendar = "&nbsp;<a href=" + string.Format(calendar, "apple") + " ><img src='" + ImageRdvApple + "'  width='40' height='40'></ a >";

            //Details
            string DetailsTopicStyles = string.Concat("<td style='align: center; width: 50%;text-align:center;'><h3>Votre rendez-vous</h3>{0}<br><br>Ajoutez ce RDV a votre agenda :<br> <br>", imgGoogleCalendar, imgAppleCalendar, imgOutlookCalendar, "</td>");

            // Second cell of the details row: a shaded box with the logo, Inf.name, provider name
            // and qualifications. A null provider or info adds empty text, because concatenating
            // null gives "".
            string DetailsStyles = "<td style='align: center; width: 50%;text-align:center;'><div style='width:100%;background-color: AliceBlue; margin: 0 auto; ' ><br>{0}<br></div><br> </td>";

            string Details = string.Format(DetailsTopicStyles, Date ) +
                string.Format(DetailsStyles, LogoDistant + "<br>" + Inf.name + "<br>" + provider?.info?.name + "<br> " + provider?.info?.qualifications);

            //Address
            string Address = string.Format("<td style='align: center; width: 50%;text-align:center;'><h3>Adresse</h3><br>{0}</td>",

                provider?.info?.name + "<br>" + Inf?.address1 + "<br>" + Inf?.postcode + " " + Inf?.address2 + "<br>" + Inf?.phone + "<br>" + Inf?.email + "</td>");
            // Second cell of the address row: the map link built from address1, postcode and
            // address2 joined by spaces.
            Address += "<td  style='align: center; width: 50%;text-align:center;'>" + GenerateMapsForMail(Inf?.address1 + " " + Inf?.postcode + " " + Inf?.address2) + "</td>";

            //Informations
            string InformationsDetail = string.Format("<td  style='align: center; width: 50%;text-align:center;'>{0}</td>", "<h3>Informations</h3><br><ul><li><img src='" + ImageCarteVitale + "'></img>&nbsp;&nbsp;Pensez à vous munir de votre carte vitale à jour</li></ul>");
            // A blank second cell, so the information row has two cells like the rows above it.
            InformationsDetail += string.Format("<td  style='align: center;'>{0}</td>", " ");

            //List Topics
            return string.Format(structurehtmlGlobal, DebutBefore + TopMail1 + FinAfter + Hr + DebutBefore + Details + FinAfter + Hr + DebutBefore + Address + FinAfter + Hr + DebutBefore + "" + InformationsDetail + FinAfter, css);
        }

        #endregion
        #region Manager Sendmmail
        /// <summary>
        /// Sends one HTML message from the fixed sender, with messagePlus added after messageBody.
        /// Any failure, including an empty or malformed To address, is logged and returns false.
        /// </summary>
        public static bool SendMail(string To = "contact@rdv-mail.example", String messageBody = "Votre rendez a été validé", String messagePlus = "", string Subject = "Confirmation Rdv")
        {
            CyvelixLog.Info("mail debut");
            try
            {
                MailMessage emailMessage = new MailMessage();
                SmtpClient smtpClient = new SmtpClient(SmtpHost);
                emailMessage.IsBodyHtml = true;
                emailMessage.From = new MailAddress(From, "Cyvelix.RDV");
                emailMessage.To.Add(To);
                emailMessage.Subject = Subject;
                emailMessage.Body = messageBody;
                emailMessage.Body += messagePlus;
                smtpClient.Port = SmtpPort;
                smtpClient.Credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                smtpClient.EnableSsl = SmtpSsl;
                smtpClient.Send(emailMessage);
                CyvelixLog.Info("mail Send");
                return true;
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Erreur a l'envoi du mail", e.ToString());
                return false;
            }
        }
        /// <summary>
        /// The first parameter is bool, so calls that start with a string resolve to the other
        /// overload. The subject depends on isconfirmer, and no extra body part is appended.
        /// </summary>
        public static bool SendMail(bool isconfirmer, string To = "contact@rdv-mail.example", String messageBody = "Votre rendez a été validé")
        {
            string subject = "Confirmation Rendez-vous";
            if (!isconfirmer)
                subject = "Annulation Rendez-vous";
            CyvelixLog.Info("E-mail", "Debut de l'nvoie du mail");
            try
            {
                MailMessage emailMessage = new MailMessage();
                SmtpClient smtpClient = new SmtpClient(SmtpHost);
                emailMessage.IsBodyHtml = true;
                emailMessage.From = new MailAddress(From, "Cyvelix.RDV");
                emailMessage.To.Add(To);
                emailMessage.Subject = subject;
                emailMessage.Body = messageBody;
                smtpClient.Port = SmtpPort;
                smtpClient.Credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
                smtpClient.EnableSsl = SmtpSsl;
                smtpClient.Send(emailMessage);
                CyvelixLog.Info("mail Send");
                return true;
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Erreur a l'envoi du mail", e.ToString());
                return false;
            }
        }
        #endregion
        #region Utils
        public static string GenerateMapsForMail(string adress)
        {
            return string.Format(ImgMapsUrl, adress);
        }

        /// <summary>
        /// Turns "0" into "00" and returns any other value unchanged, so "5" stays "5".
        /// </summary>
        private static string PadMinute(string minute)
        {
            if (minute == "0")
                return "00";
            else
                return minute;
        }

        /// <summary>
        /// Replaces each space with '+', e.g. "a b c" becomes "a+b+c".
        /// </summary>
        private static string SpacebyPlus(string adress)
        {
            return adress.Replace(' ', '+');
        }

        /// <summary>
        /// The reminder HTML is rebuilt for each recipient. SendMail catches its own errors, so
        /// only an exception from reading the options, the template or the history stops the loop,
        /// and that exception is logged here.
        /// </summary>
        public static void SendMailJournalier()
        {
            try
            {
                foreach (var mail in OptionsManager.GetOptions(0).EMailRappel)
                {
                    MailManager.SendMail(mail, GetRdvJournéeCourante().ToString(), "", "Rappel Rdv Journalier");
                }
            }
            catch (Exception e)
            {
                CyvelixLog.Error("SendMailJournalier", "Erreur lors de l'envoi de l'email", e);
            }
        }

        /// <summary>
        /// Rappel.html is read from the current working directory and used as a format string. Its
        /// {0} receives the table, so any literal braces in the file must be doubled or
        /// string.Format throws. Only entries whose PriseRDV date equals today's local date are
        /// kept.
        /// </summary>
        private static string GetRdvJournéeCourante()
        {
            string html = (System.IO.File.ReadAllText("Rappel.html"));
            return string.Format(html, GetMyTable((AppointementManager.GetHistoriqueAppointementAll().FindAll(i => i.PriseRDV.Date == DateTime.Now.Date)).ToList()));
        }

        /// <summary>
        /// Writes one TR per entry holding three HTML-encoded lines: a bold info.FullName, then
        /// info.FullNameForVisu, then FullNameHisto. Encoding makes a name containing &lt; or &amp;
        /// show as text rather than markup. An empty list gives just
        /// "&lt;BR&gt;&lt;TABLE&gt;\n&lt;/TABLE&gt;".
        /// </summary>
        public static string GetMyTable(IEnumerable<AppointmentsHisto> list)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<BR>");
            builder.Append("<TABLE>\n");
            foreach (AppointmentsHisto item in list)
            {
                builder.Append("<TR>\n");
                builder.Append("<strong>" + WebUtility.HtmlEncode(item.info.FullName) + "</strong>");
                builder.Append("<BR>");
                builder.Append(WebUtility.HtmlEncode(item.info.FullNameForVisu));
                builder.Append("<BR>");
                builder.Append(WebUtility.HtmlEncode(item.FullNameHisto));
                builder.Append("<BR>");
                builder.Append("</TR>\n");
            }
            builder.Append("</TABLE>");
            return builder.ToString();
        }
        #endregion
    }
}
