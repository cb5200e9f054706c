/*
 * Connects a practitioner to the remote SMS service over WCF and sends appointment reminders
 * through it. The constructor reads the practitioner's INI setting and builds a channel only when
 * SMS is configured, and EstActif reflects whether an endpoint was found. The endpoint comes from
 * the ClientSMS client section of the application config unless discovery has set the static
 * SmsNewEp. Because that field is static, the override applies to every instance. Sent reminders
 * can be recorded in the SMSCLIEN.DAT history file.
 */
using ManagerDAL.ServiceSms;
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.ServiceModel.Discovery;
using Cyvelix.Core.Diagnostic;
using Cyvelix.Core.Extensions;
using Cyvelix.Core.Net;
using Business.Data.Helpers;
using Ini;
using InteropOW_C;
using ManagerDAL.Helpers;
using System.Collections.Generic;
using JsonModel;

namespace ManagerDAL.Manager
{
    public class SmsManager
    {
        /// <summary>
        /// Channel that CreateProxy creates from channelFactory. EnvoyerSms calls the service
        /// through it.
        /// </summary>
        private IEnvoiSMS SmsService;
        private ChannelFactory<IEnvoiSMS> channelFactory;
        public TimeSpan DelaiSMS = new TimeSpan();

        /// <summary>
        /// Est ce que le SMS est actif ?
        /// </summary>
        public bool EstActif = false;
        /// <summary>
        /// Est ce que le SMS de CYVELIX est configurer pour se praticien
        /// </summary>
        public bool EstConfigurer = false;
        /// <summary>
        /// Endpoint found by discovery. When it is set, CreateProxy uses it instead of the
        /// configured address, and because it is static all instances share it.
        /// </summary>
        private static EndpointAddress SmsNewEp;
        /// <summary>
        /// Name of the client endpoint in the application config. It is also appended to a
        /// discovered service URI to form SmsNewEp.
        /// </summary>
        private const string SmsServiceConfigName = "ClientSMS";
        /// <summary>
        /// Address of the last endpoint built or discovered. IsAvaibleSmsService treats a non-empty
        /// value as available.
        /// </summary>
        public string nameServer = "";
        /// <summary>
        /// EstActif can become true only when the INI file marks SMS as configured. Otherwise no
        /// channel is built.
        /// </summary>
        public SmsManager(string Pratice_id)
        {
            RecuperationConfigurationPraticien(Pratice_id);
            CyvelixLog.Info("SMS", "Le SMS est t'il installé : " + EstConfigurer.ToString());
            if (EstConfigurer)
            {
                EstActif = IsAvaibleSmsService(Pratice_id);
            }
        }
        /// <summary>
        /// Reads CABINET&lt;id&gt;.INI under PathCyvelix; only the value "1" under [SMS] smsconfig
        /// counts as configured. A null or empty id returns false and leaves EstConfigurer
        /// unchanged.
        /// </summary>
        public bool RecuperationConfigurationPraticien(string Pratice_id)
        {
            if (Pratice_id == null || Pratice_id == string.Empty)
            {
                return false;
            }

            try
            {
                var ini_file = new Ini.IniFile(PathManager.PathCyvelix + @"\CABINET" + Pratice_id + ".INI");
                EstConfigurer = ini_file.IniReadValue("SMS", "smsconfig") == "1";
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la configuration de CyvelixSMS", ex);
                return false;
            }
            return EstConfigurer;
        }

        /// <summary>
        /// Rebuilds the proxy and returns true when the resulting endpoint address is non-empty.
        /// CreateChannel does not contact the server, so this checks that an endpoint is configured
        /// or discovered, not that it answers.
        /// </summary>
        public bool IsAvaibleSmsService(string Pratice_id)
        {
           
            // On demande la disponibilité du service de SMS aux différentes read
            CreateProxy();
            //si il y a pas de nom de le service qui existe
            CyvelixLog.Info("SMS", "Le SMS Serveur est t'il Detecté , Nom du Serveur : " + nameServer);
            if (!string.IsNullOrEmpty(nameServer))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Permet d'auto configurer CYVELIX SMS.
        /// La service recherche le service SMS sur le réseau.
        /// </summary>
        /// <param name="hostName">Hôte contenant le service.</param>
        public bool AutoConfigureServices(out string hostName)
        {
            hostName = "";
            // Looks the service up through ServiceFinder, and only a result with a URI changes
            // anything.
            var service = new ServiceFinder().FindFromCyvelixData("JULIEONLINESERVICE");
            if (service != null && service.Uri != null)
            {
                hostName = service.Uri.Host;
                CyvelixLog.Info(string.Format("La machine {0} héberge les services SMS, Cyvelix SMS Client va à présent se reconfigurer", hostName));
                nameServer = service.Uri.ToString();
                // Only the static endpoint is replaced here. The channel picks it up the next time
                // CreateProxy runs.
                SmsNewEp = new EndpointAddress(service.Uri.Combine(SmsServiceConfigName));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Permet de verifier la disponibilité des services SMS distants auxquels ce service est connecté.
        /// </summary>
        public bool RemotingAvailable()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec de la communication avec le serveur", ex);
                return false;
            }
        }
        /// <summary>
        /// Closes the factory only when it is open. A failing close, or a factory not yet created,
        /// is ignored.
        /// </summary>
        private void ResetProxy()
        {
            try
            {
                if (channelFactory.State == CommunicationState.Opened)
                {
                    channelFactory.Close();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds a new factory and channel on every call, on SmsNewEp when it is set and otherwise
        /// on the configured endpoint. A faulted previous factory is aborted first. Errors are
        /// logged and not rethrown.
        /// </summary>
        private void CreateProxy()
        {
            try
            {
                if (channelFactory == null || (channelFactory.State != CommunicationState.Opened && channelFactory.State != CommunicationState.Created))
                {
                    if (channelFactory != null && channelFactory.State == CommunicationState.Faulted)
                        channelFactory.Abort(); //Pattern Abort/Create
                }
                if (SmsNewEp != null)
                    channelFactory = new ChannelFactory<IEnvoiSMS>(SmsServiceConfigName, SmsNewEp);
                else
                    channelFactory = new ChannelFactory<IEnvoiSMS>(SmsServiceConfigName);
                SmsService = channelFactory.CreateChannel();
                nameServer = channelFactory.Endpoint.ListenUri.ToString();
                ((ICommunicationObject)channelFactory).Faulted += (o, e) => CyvelixLog.Info("Fermeture non maitrisée de la connexion au service sms");
                ((ICommunicationObject)channelFactory).Closed += (o, e) => CyvelixLog.Info("Fermeture de la connexion au service sms");
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec de la création du service sms", ex);
            }
        }
        /// <summary>
        /// Points the proxy at a discovered endpoint, then saves that address into the ClientSMS
        /// entry of the application config so the configured endpoint matches it. Returns false
        /// only if rebuilding the proxy throws. A failed config update is logged and still returns
        /// true.
        /// </summary>
        private bool ChangeServiceHost(EndpointDiscoveryMetadata epIAdmin)
        {
            //On redirige notre proxy vers le nouveau endpoint.
            try
            {
                // The old factory is closed before SmsNewEp changes, so CreateProxy then builds
                // the channel on the new address.
                ResetProxy();

                SmsNewEp = epIAdmin.Address;
                CreateProxy();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("La redirection des proxis vers les nouvelles uris a échoué." + epIAdmin.Address.Uri.AbsoluteUri + " a échoué", ex);
                return false;
            }
            //On met à jour les fichiers de configurations

            try
            {
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                foreach (ChannelEndpointElement endpoint in ServiceModelSectionGroup.GetSectionGroup(configuration).Client.Endpoints)
                {
                    var name = endpoint.Name;
                    if (name == SmsServiceConfigName)
                    {
                        endpoint.Address = channelFactory.Endpoint.Address.Uri;
                    }
                }
                configuration.Save();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Le changement de configuration pour le service sms a échoué" + ex);
            }
            return true;
        }

        /// <summary>
        /// Sends one deferred reminder for an appointment. Sender details come from the
        /// practitioner and recipient details from the appointment; the surname is upper-cased and
        /// the mobile number is normalized by Helper.formatNumber. Any exception, including one
        /// from a missing surname, makes it return false without logging.
        /// </summary>
        public bool EnvoyerSms(string NumTel, int praticienId, DateTime DateDuRDV, Appointments app, Providers praticienCurrent, uint patientID = 0)
        {
            try
            {
                // Sms du demande prestation de rappel RDV
                string typePredefini = "RDV";

                var emetteur = new Emetteur
                {
                    EMail = praticienCurrent.info.email,
                    Id = (uint)praticienId,
                    IdSpecified = true,
                    IdCyvelix = 1,
                    IdCyvelixSpecified = true,
                    Titre = "",
                    Login = praticienCurrent.info.name,
                    Nom = praticienCurrent.info.name,
                    Prénom = "alex",
                    UserName = "Cyvelix"
                };
                var destination = new Destinataire
                {
                    Civilité = app.info.title ?? "",
                    EMail = app.info.emailaddress,
                    idClientCyvelix = patientID,
                    idClientCyvelixSpecified = true,
                    Prénom = app.info.firstname,
                    Nom = app.info.lastname.ToUpper(),
                    Téléphone = Helper.formatNumber(app.info.mobilenumber)
                };

                //si c'est un nouveau patient
                if (patientID == 0)
                {
                    // A patient without a record (id 0) is first registered with the service, and
                    // the message uses the NEW type instead of RDV.
                    typePredefini = "NEW";
                    SmsService.TraiteDestinataires(new TraiteDestinatairesRequest(new[] { destination }));
                }

                // The send is scheduled one day before the appointment, so an appointment at 10:00
                // gives a send at 10:00 the previous day.
                var sms = new SMS
                {
                    ModeFlash = false,
                    Texte = "",
                    TypePrédéfini = typePredefini,
                    Action = EmetteurenumAction.Ajout,
                    ActionSpecified = true,
                    MessageDifféré = true,
                    MessageDifféréSpecified = true,
                    Encodage = SMSenumEncodage.GSM,
                    EncodageSpecified = true,

                    DateRendezVous = DateDuRDV,
                    DateRendezVousSpecified = true,
                    DateEnvoiProgrammé = DateDuRDV.AddDays(-1),
                    DateEnvoiProgramméSpecified = true
                };
                SmsService.TraiteEnvoi(new TraiteEnvoiRequest(new[] { new EnvoiSMS { Destinataire = destination, Emetteur = emetteur, Sms = sms } }));
                return true;
            }catch (Exception)
            {
				return false;
            }
        }
		
        /// <summary>
        /// Appends the reminder to the SMSCLIEN.DAT history. A known patient is stored by id alone.
        /// A patient without a record is stored with id 0 and the given name, first name and
        /// normalized phone. Returns the write result, or false after logging an exception.
        /// </summary>
        public bool EcrireStructureCyvelixData(int praticienId, uint patientId, DateTime HeureRDV, DateTime JourRDV, string nomSansFiche = "", string prenomSansFiche = "", string numTel = "")
        {
            var sucess = false;
            try
            {
                if (patientId != 0)
                {
                    sucess = SmsModel.HistoriserSMS(PathManager.PathCyvelix + @"\SMSCLIEN.DAT", praticienId, patientId, HeureRDV, JourRDV, "", "", "");
                }
                else
                {
                    sucess = SmsModel.HistoriserSMS(PathManager.PathCyvelix + @"\SMSCLIEN.DAT", praticienId, 0, HeureRDV, JourRDV, nomSansFiche, prenomSansFiche, Helper.formatNumber(numTel));
                }
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Plantage lors de l'historisation du sms", ex);
            }
            return sucess;
        }

        public bool RecupererStructureCyvelixData(int praticienId, int idPatient)
        {
            SmsModel.GetAllSmsHistorique(PathManager.PathCyvelix + @"\SMSCLIEN.DAT", 0);
            return true;
        }
    }
}
