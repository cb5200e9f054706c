namespace ManagerDAL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using Cyvelix.Core.Diagnostic;
    using JsonModel;
    using ManagerDAL.Manager;

    /// <summary>
    /// The calls to the booking portal and to the relay server, at the addresses UrlManager gives.
    /// Bodies and answers are JSON written with DataContractJsonSerializer.
    /// </summary>
    public static class RequestHelper
    {
        [DataContract]
        private class SyncRequest
        {
            [DataMember] public string appointmentId { get; set; }
            [DataMember] public string practiceId { get; set; }
        }

        [DataContract]
        private class ActionRequest
        {
            [DataMember] public string idCabinet { get; set; }
            [DataMember] public string action { get; set; }
            [DataMember] public string description { get; set; }
        }

        [DataContract]
        private class LicenceStatus
        {
            [DataMember] public bool valid { get; set; }
        }

        private static string ToJson<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static T FromJson<T>(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        /// <summary>
        /// Sends one request and returns the answer's text; a status other than 2xx throws
        /// WebException.
        /// </summary>
        private static string Send(string method, string url, string json = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            if (json != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The bookings waiting for the practice; throws when the portal can't be read.
        /// </summary>
        public static List<Appointments> getListRdv(string idCabinet)
        {
            return FromJson<List<Appointments>>(Send("GET", UrlManager.UrlGetAppoitement + idCabinet));
        }

        /// <summary>
        /// Tells the portal that a booking was written in the diary (ok) or refused.
        /// </summary>
        public static bool SyncRdv(string idRdv, bool ok, string idCabinet)
        {
            Send("POST", ok ? UrlManager.UrlAceptAppoitement : UrlManager.UrlDeclineAppoitement,
                ToJson(new SyncRequest { appointmentId = idRdv, practiceId = idCabinet }));
            return true;
        }

        /// <summary>
        /// Deletes every published slot of the listed practitioners; false when the portal refuses or
        /// can't be reached.
        /// </summary>
        public static bool PurgeTime(Purge purge)
        {
            try
            {
                Send("POST", UrlManager.UrlPurgeTime, ToJson(purge));
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de supprimer les créneaux publiés", ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads the practice with its practitioners' days; each day sent replaces that day's slots
        /// on the portal. Returns the portal's answer ({slotsStored, Slot_Warnings}).
        /// </summary>
        public static string SendConfigTime(RootObject root)
        {
            return Send("POST", UrlManager.UrlUploadConfigTime, ToJson(root));
        }

        /// <summary>
        /// Uploads one day of the practitioner at providerIndex (0-based, in the practitioners' list).
        /// </summary>
        public static bool AddByday(Date day, int providerIndex)
        {
            try
            {
                Providers provider = PraticienManager.GetAllPraticiensinJson()[providerIndex];
                SendConfigTime(new RootObject { id = Model.Id, providers = new List<Providers> { new Providers(provider.id, null, new List<Date> { day }) } });
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible d'envoyer le jour " + day?.date, ex);
                return false;
            }
        }

        /// <summary>
        /// Removes one day's slots of the practitioner at providerIndex: the day is uploaded empty.
        /// </summary>
        public static bool DeleteByday(DateTime day, int providerIndex)
        {
            return AddByday(new Date(day.ToString("yyyy-MM-dd"), null, new List<JsonModel.Slot>()), providerIndex);
        }

        /// <summary>
        /// The practice's pages on the portal, or null when the portal has none or can't be reached.
        /// </summary>
        public static UploadStructure getStructureSite(string idCabinet)
        {
            try
            {
                return FromJson<UploadStructure>(Send("GET", UrlManager.UrlGetStructure + idCabinet));
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la structure du site", ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the booking reasons of the practice (organizationId names it on the portal).
        /// </summary>
        public static bool SendreasonsBooking(Rootreasons reasons, string idCabinet, string organizationId)
        {
            try
            {
                Send("PUT", UrlManager.GetUrlUploadConfigreasons(idCabinet) + "?organizationId=" + Uri.EscapeDataString(organizationId ?? ""), ToJson(reasons));
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible d'envoyer les motifs de rendez-vous", ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the portal for the short address of the practice's site under name; null on failure.
        /// </summary>
        public static string AddMiniUrl(string organizationId, string idCabinet, string name)
        {
            try
            {
                return Send("PUT", UrlManager.GetMiniUrl(idCabinet, name) + "?organizationId=" + Uri.EscapeDataString(organizationId ?? "")).Trim();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de créer l'adresse courte", ex);
                return null;
            }
        }

        /// <summary>
        /// Records an action of the practice on the relay; throws when the relay can't be reached.
        /// </summary>
        public static void addLoggeurWeb(string idCabinet, string action, string description)
        {
            Send("POST", UrlManager.serverNodeJsTrace, ToJson(new ActionRequest { idCabinet = idCabinet, action = action, description = description }));
        }

        /// <summary>
        /// Asks the relay whether the licence is valid; false when it says no or can't be reached.
        /// </summary>
        public static bool getStatutLicence(string idBunny)
        {
            try
            {
                return FromJson<LicenceStatus>(Send("GET", UrlManager.serverNodeJs.TrimEnd('/') + "/licence/" + Uri.EscapeDataString(idBunny ?? ""))).valid;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de vérifier la licence", ex);
                return false;
            }
        }
    }
}
