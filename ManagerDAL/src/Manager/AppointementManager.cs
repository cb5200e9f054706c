/*
 * Pulls a cabinet's pending online bookings from the remote service, writes each one into the
 * local diary, and then reports back on it, texts, mails and records it depending on the outcome
 * and settings. getandaddappointement drives the flow: GetAppointement fetches the list,
 * AddAppointement validates and stores each booking and returns a status text, NotifyAppointement
 * sends the outcome back, and SaveAppointement appends the booking to a JSON history file. That
 * history file under PathManager.PathDirectoryJSon is shared by SaveAppointement and
 * GetHistoriqueAppointementAll, which reads it back. The two purge helpers build a Purge request
 * for the cabinet and pass it to RequestHelper.PurgeTime.
 */
using Business.Data.Helpers;
using JsonModel;
using Cyvelix.Core.Diagnostic;
using ManagerDAL.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace ManagerDAL.Manager
{
    public class AppointementManager
    {

        /// <summary>
        /// Returns null rather than an empty list when the fetch throws, so a failure and an empty
        /// fetch look different to callers; getandaddappointement treats both the same way and does
        /// nothing.
        /// </summary>
        public static List<Appointments> GetAppointement(string IdPraticien)
        {
            List<Appointments> listAppointements;

            try
            {

                listAppointements = RequestHelper.getListRdv(IdPraticien);

                CyvelixLog.Info("il y a " + listAppointements.Count + " rendez vous de récupérer");

            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Problème lors de recupération des rendez de Cyvelix.RDV", ex);
                return null;
            }
            return listAppointements;

        }

        /// <summary>
        /// Returns an empty string on success and a French status text otherwise;
        /// getandaddappointement reports any text as a failure and keeps it in the history.
        /// </summary>
        public static string AddAppointement(Appointments apt, int IdPraticien = 1, int colorActe = 0, int IdPatient = 0, string notes = "")
        {
            try
            {
                int IndexColCouleur;
                //Mise en forme du numero de telephone
                string NumeroModifie = ManagerDAL.Helpers.Helper.formatNumber(apt.info.mobilenumber);

                // Regarde si le patient est non indesirable
                PatientManagerNot.GetPatientNot();
                // GetPatientNot runs first, and the list is then checked for null or empty, so
                // IfExist is consulted only when there are entries to match on last name, first
                // name and birth date.
                if (PatientManagerNot.ListpatientNot != null && PatientManagerNot.ListpatientNot.Count > 0)
                {
                    if (PatientManagerNot.IfExist(apt.info.lastname, apt.info.firstname, apt.info.dateofbirth))
                    {
                        return "Patient Indésirable";
                    }
                }
                // Regarde il le patient est inconnu alors qu'il n'est pas autorisé
                if (IdPatient == 0 && OptionsManager.GetOptions(0).IsNewPatient)
                {
                    // Reached only when the patient was not found (IdPatient 0) and option set 0
                    // has IsNewPatient set; with that flag cleared, unknown patients are booked
                    // with patient id 0.
                    return "Patient Inconnu";
                }

                //convertit la couleur(int externe) en couleur(int interne)
                IndexColCouleur = 1 << BookingreasonsManager.GetIdColorByIdexterne(colorActe);
                //instamcie le créneau.
                Business.Data.Helpers.Slot mySlot = new Business.Data.Helpers.Slot();

                // The room comes from the options of the booking's practitioner and is cast to a
                // byte, so an IdFauteuil above 255 wraps.
                mySlot.Room = (byte)OptionsManager.GetOptions(IdPraticien).IdFauteuil;
                // DateTime.Parse uses the current culture; a start it cannot read throws, and the
                // catch below returns the generic failure text.
                mySlot.Starting = DateTime.Parse(apt.start);


                // Regarde si la date n'est pas antérieur

                if (mySlot.Starting < DateTime.Now)
                {
                    return "Date antérieure";
                }

                // The end is the start plus the parsed duration in minutes, e.g. start 09:00 with
                // duration "00:45" gives 09:45; the past-date check runs first, so a late booking
                // is refused without its duration being parsed.
                mySlot.Stoping = mySlot.Starting.AddMinutes(TimeSpan.Parse(apt.duration).TotalMinutes);


                // IndexColCouleur is a single bit chosen by the internal colour index, e.g. index
                // 3 gives 1 << 3 = 8; the cast to UInt16 keeps the bit only for indexes 0 to 15.
                // The last name is stored in upper case and the phone number in its formatted
                // form.
                bool result = AppointementsModel.Add(
                    PathManager.PathCyvelix,
                    mySlot,
                    apt.info.lastname.ToUpper(),
                    apt.info.firstname,
                    notes,
                    (UInt16)IndexColCouleur,
                    (UInt32)IdPatient,
                    IdPraticien, NumeroModifie);
                CyvelixLog.Info("le rendez vous du patient  " + apt.patient + "avec l'identificateur suivant :" + apt.id + " a retourné  " + result.ToString() + " à l'ajout du rendez vous");
                // verifie si le rdv est de type ok
                if (!result)
                {
                    return "Impossible d'ajouter le rdv";
                }

                else
                {

                    // An empty string is the only success value, and getandaddappointement
                    // compares the result against it.
                    return "";
                }

            }
            catch (Exception ex)
            {

                // Any exception ends here with the same text, including an unreadable start or
                // duration and a failing options lookup.
                CyvelixLog.Error("Impossible d'ajouter le rendez-vous", ex);
                return "Impossible d'ajouter le rendez-vous";
            }
        }

        /// <summary>
        /// Processes every fetched booking in turn and returns the outcome of the last one handled,
        /// or false when nothing was fetched; earlier failures do not change the return value.
        /// </summary>
        public static bool getandaddappointement(string IdCabinet)
        {
            // colorActe is shared across iterations, but TryParse overwrites it each time and sets
            // 0 when reasonId is not a number.
            int colorActe = 0;
            bool resultAdd = false;
            List<Appointments> listAppointements = GetAppointement(IdCabinet);

            if (listAppointements != null && listAppointements.Count > 0)
            {
                foreach (Appointments appoint in listAppointements)
                {
                    // A null provider skips the mail and history steps further down, though the
                    // booking is still added, notified and possibly texted.
                    Providers praticiens = PraticienManager.getPraticienById(appoint.provider);
                    CyvelixLog.Info("Id original :" + appoint.reasonId);
                    int.TryParse(appoint.reasonId, out colorActe);
                    string resultAddRdv = "";
                    int IsPatient = 0;
                    //gère si le patient existe
                    IsPatient = PatientManager.IfExist(appoint.info.lastname, appoint.info.firstname, appoint.info.dateofbirth);
                    try
                    {

                       // Int32.Parse throws on a non-numeric provider id. The catch then marks the
                       // booking failed, resultAddRdv stays empty and additional_data is left
                       // unchanged.
                       resultAddRdv = AddAppointement(appoint, Int32.Parse(appoint.provider), colorActe, IsPatient, appoint.comment);

                        // Each booking's own result is what gets notified and mailed: any
                        // refusal text reports it as failed.
                        resultAdd = resultAddRdv == "";

                        // The status text is stored on the booking, so the history entry saved
                        // below records why it was refused.
                        appoint.info.additional_data = resultAddRdv;
                    }
                    catch (Exception ex)
                    {
                        CyvelixLog.Error("Plantage lors de l'ajout dans cyvelix", ex);
                        resultAdd = false;
                    }
                    CyvelixLog.Info("donnée de l'ajout du rdv :" + resultAddRdv + " avec le résultat " + resultAdd.ToString());
                    // The remote service is told each booking's outcome, whether or not it was
                    // added; a failed notification is only logged.
                    NotifyAppointement(appoint.id, resultAdd);
                    try
                    {
                        SmsManager gsm = new SmsManager(appoint.provider);
                        // Only a booking added to the diary gets its SMS and SMSCLIEN.DAT line.
                        if (resultAdd && gsm.EstConfigurer && gsm.EstActif)
                        {
                            // A known patient is texted only if their record allows SMS, and their
                            // data line carries the patient id with empty name fields. An unknown
                            // patient is always texted, and the line carries id 0 with the name
                            // and the unformatted mobile number.
                            if (IsPatient != 0)
                            {

                                CyvelixLog.Info("SMS", "id :" + IsPatient + "actif :" + gsm.EstActif + gsm.EstConfigurer);
                                // envoyer un sms si le patient est autorisé a recevoir
                                if (PatientManager.PatientIsSMS(IsPatient))
                                {

                                    gsm.EcrireStructureCyvelixData(Int32.Parse(appoint.provider), Convert.ToUInt32(IsPatient),
                                        DateTime.Parse(appoint.start), DateTime.Parse(appoint.start), "", "", "");
                                    gsm.EnvoyerSms(ManagerDAL.Helpers.Helper.formatNumber(appoint.info.mobilenumber),
                                        Int32.Parse(appoint.provider), DateTime.Parse(appoint.start), appoint, praticiens, Convert.ToUInt32(IsPatient));
                                }

                            }
                            else
                            {
                                gsm.EcrireStructureCyvelixData(Int32.Parse(appoint.provider), 0,
                                        DateTime.Parse(appoint.start), DateTime.Parse(appoint.start), appoint.info.lastname, appoint.info.firstname, appoint.info.mobilenumber);

                                gsm.EnvoyerSms(ManagerDAL.Helpers.Helper.formatNumber(appoint.info.mobilenumber),
                              Int32.Parse(appoint.provider), DateTime.Parse(appoint.start), appoint, praticiens, 0);
                                CyvelixLog.Info(" else id :" + IsPatient + "actif :" + gsm.EstActif + gsm.EstConfigurer);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // SMS failures are logged only and do not stop the mail and history steps.
                        CyvelixLog.Error("Plantage lors de l'envoi du sms", ex);
                    }





                    //invocation de la fonction d'envoie de mail
                    if (appoint != null && praticiens != null)
                    {
                        Info info = CabinetManager.GetInfoCabinetinJson();
                        // When MailDoublons flags the booking, no mail is sent, but the booking is
                        // still written to the history below.
                        if (!MailManager.MailDoublons(appoint))
                        {

                            try
                            {

                                // The same add result goes both to SendMail and to the HTML
                                // builder, which also receives the cabinet info and the booking;
                                // the provider is looked up again here.
                                MailManager.SendMail(resultAdd
                                    , appoint.info.emailaddress,
                                    MailManager.GenerateHtmlMailSendForPatient(PraticienManager.getPraticienById(appoint.provider), info, appoint, resultAdd));
                            }

                            catch (Exception ex)
                            {
                                CyvelixLog.Error("Plantage lors de l'envoi du mail", ex);
                            }
                        }
                        //enregistre l'historique JSON 
                        SaveAppointement(appoint);


                    }



                }
            }
            return resultAdd;
        }

        /// <summary>
        /// Sends one booking's add result back to the remote service together with the cabinet id.
        /// A null id skips the call and returns false, and any exception is logged and also returns
        /// false.
        /// </summary>
        public static bool NotifyAppointement(string idRDV, bool etat)
        {

            bool synRdv = false;
            try
            {



                if (idRDV != null)
                {
                    synRdv = RequestHelper.SyncRdv(idRDV, etat, CabinetManager.GetIdCabinet());
                }
                CyvelixLog.Info("il y a " + idRDV + " qui a était envoyé a  " + etat + "  avec le resultat " + synRdv);

                return synRdv;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec de la notification du rdv", ex);
                return false;
            }


        }
        /// <summary>
        /// Asks the remote service to purge the cabinet's time for practitioners numbered 1 to
        /// getNumberOfPraticien, e.g. a count of 3 sends ids "1", "2" and "3"; errors are only
        /// logged.
        /// </summary>
        private static void RazAppoitement()
        {
            try
            {
                Purge p = new JsonModel.Purge();
                p.id = CabinetManager.GetIdCabinet();
                p.providers = new List<PurgeId>();
                for (int i = 1; i < PraticienManager.getNumberOfPraticien() + 1; i++)
                {
                    p.providers.Add(new PurgeId() { id = i.ToString() });
                }
                RequestHelper.PurgeTime(p);


            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible d'acceder la fonction de suppresion", ex);

            }
        }

        /// <summary>
        /// Appends one booking by reading the whole history, adding the entry and rewriting the
        /// file in full through File.Create, which truncates it. Returns false on any error; if the
        /// file exists but reading it yields null, the Add throws and lands in the same catch.
        /// </summary>
        public static bool SaveAppointement(Appointments app)
        {
            try
            {
                List<AppointmentsHisto> listAppoint;
                if (File.Exists(PathManager.PathDirectoryJSon + "\\HistoriqueRDV.json"))
                {

                    listAppoint = GetHistoriqueAppointementAll();
                    listAppoint.Add(new AppointmentsHisto(app));
                }
                else
                {
                    listAppoint = new List<AppointmentsHisto>();
                    listAppoint.Add(new AppointmentsHisto(app));
                }
                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(List<JsonModel.AppointmentsHisto>));

                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\HistoriqueRDV.json"))
                {
                    js.WriteObject(fileStream, listAppoint);
                }

            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible de sauvegarder la liste des rdvs", ex);
                return false;

            }
            CyvelixLog.Info("Historique", "La sauvegarde dans l'historique du rdv est terminée");

            return true;
        }
        /// <summary>
        /// Returns null both when the file is missing and when it cannot be read, so callers cannot
        /// tell these two cases apart.
        /// </summary>
        public static List<JsonModel.AppointmentsHisto> GetHistoriqueAppointementAll()
        {
            if (File.Exists(PathManager.PathDirectoryJSon + "\\HistoriqueRDV.json"))
            {
                List<AppointmentsHisto> listAppointement = new List<AppointmentsHisto>();
                try
                {
                    DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(List<AppointmentsHisto>));


                    using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\HistoriqueRDV.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(fileStream);
                        // The file text is read through the StreamReader and re-encoded as UTF-8
                        // bytes in memory for the serializer.
                        MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                        listAppointement = (List<AppointmentsHisto>)js.ReadObject(ms);

                    }
                    foreach (JsonModel.AppointmentsHisto apt in listAppointement)
                    {
                        // Statut is recomputed on every read from the undesirable-patient check,
                        // so it reflects the current list rather than the state at save time.
                        apt.Statut = PatientManagerNot.IfExist(apt.info.lastname, apt.info.firstname, apt.info.dateofbirth);

                    }
                    return listAppointement;
                }
                catch (Exception ex)
                {
                    CyvelixLog.Error("Impossible de récupérer l'historique des rdvs", ex);
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// The same purge as RazAppoitement, but for one practitioner id given as text; an empty id
        /// is logged and nothing is sent.
        /// </summary>
        private static void RazAppoitementByprat(string praticien)
        {
            if (praticien.Length == 0)
            {
                CyvelixLog.Error("Impossible d'acceder la fonction de suppresion avec un praticien null");
                return;
            }
            try
            {
                Purge p = new JsonModel.Purge();
                p.id = CabinetManager.GetIdCabinet();
                p.providers = new List<PurgeId>();
                p.providers.Add(new PurgeId() { id =praticien});



                RequestHelper.PurgeTime(p);


            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible d'acceder la fonction de suppresion", ex);

            }
        }
    }
}
