namespace ManagerDAL.ServiceSms {
    using System;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EnvoiSMSClient : System.ServiceModel.ClientBase<IEnvoiSMS>, IEnvoiSMS {
        
        public EnvoiSMSClient() {
        }
        
        public EnvoiSMSClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public EnvoiSMSClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EnvoiSMSClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EnvoiSMSClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MessageResponse IEnvoiSMS.Message(MessageRequest request) {
            return base.Channel.Message(request);
        }
        
        public string Message(int n) {
            MessageRequest inValue = new MessageRequest();
            inValue.n = n;
            MessageResponse retVal = ((IEnvoiSMS)(this)).Message(inValue);
            return retVal.MessageResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EnvoiSMSControlResponse IEnvoiSMS.EnvoiSMSControl(EnvoiSMSControlRequest request) {
            return base.Channel.EnvoiSMSControl(request);
        }
        
        public string EnvoiSMSControl(int nIdPraticien, string sNomPraticien, string sTélPraticien, string sEmailPraticien, string sTélClient, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
            EnvoiSMSControlRequest inValue = new EnvoiSMSControlRequest();
            inValue.nIdPraticien = nIdPraticien;
            inValue.sNomPraticien = sNomPraticien;
            inValue.sTélPraticien = sTélPraticien;
            inValue.sEmailPraticien = sEmailPraticien;
            inValue.sTélClient = sTélClient;
            inValue.sSMS = sSMS;
            inValue.dtPrévue = dtPrévue;
            inValue.bFlash = bFlash;
            inValue.nIdDest = nIdDest;
            EnvoiSMSControlResponse retVal = ((IEnvoiSMS)(this)).EnvoiSMSControl(inValue);
            return retVal.EnvoiSMSControlResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EnvoiSMSTphFromPhoneResponse IEnvoiSMS.EnvoiSMSTphFromPhone(EnvoiSMSTphFromPhoneRequest request) {
            return base.Channel.EnvoiSMSTphFromPhone(request);
        }
        
        public string EnvoiSMSTphFromPhone(string userName, string sTél, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
            EnvoiSMSTphFromPhoneRequest inValue = new EnvoiSMSTphFromPhoneRequest();
            inValue.userName = userName;
            inValue.sTél = sTél;
            inValue.sSMS = sSMS;
            inValue.dtPrévue = dtPrévue;
            inValue.bFlash = bFlash;
            inValue.nIdDest = nIdDest;
            EnvoiSMSTphFromPhoneResponse retVal = ((IEnvoiSMS)(this)).EnvoiSMSTphFromPhone(inValue);
            return retVal.EnvoiSMSTphFromPhoneResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EnvoiSMSTphFromCyvelixResponse IEnvoiSMS.EnvoiSMSTphFromCyvelix(EnvoiSMSTphFromCyvelixRequest request) {
            return base.Channel.EnvoiSMSTphFromCyvelix(request);
        }
        
        public string EnvoiSMSTphFromCyvelix(int IDPraticienCyvelix, string userName, string sTél, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
            EnvoiSMSTphFromCyvelixRequest inValue = new EnvoiSMSTphFromCyvelixRequest();
            inValue.IDPraticienCyvelix = IDPraticienCyvelix;
            inValue.userName = userName;
            inValue.sTél = sTél;
            inValue.sSMS = sSMS;
            inValue.dtPrévue = dtPrévue;
            inValue.bFlash = bFlash;
            inValue.nIdDest = nIdDest;
            EnvoiSMSTphFromCyvelixResponse retVal = ((IEnvoiSMS)(this)).EnvoiSMSTphFromCyvelix(inValue);
            return retVal.EnvoiSMSTphFromCyvelixResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteSMSProgResponse IEnvoiSMS.TraiteSMSProg(TraiteSMSProgRequest request) {
            return base.Channel.TraiteSMSProg(request);
        }
        
        public string TraiteSMSProg(int nIdPraticien, string sTélClient, string sSMS, System.DateTime dtRendezVous, System.DateTime dtPrévision, System.Nullable<int> nbParties, System.Nullable<int> nbPayés) {
            TraiteSMSProgRequest inValue = new TraiteSMSProgRequest();
            inValue.nIdPraticien = nIdPraticien;
            inValue.sTélClient = sTélClient;
            inValue.sSMS = sSMS;
            inValue.dtRendezVous = dtRendezVous;
            inValue.dtPrévision = dtPrévision;
            inValue.nbParties = nbParties;
            inValue.nbPayés = nbPayés;
            TraiteSMSProgResponse retVal = ((IEnvoiSMS)(this)).TraiteSMSProg(inValue);
            return retVal.TraiteSMSProgResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteSMSProgMultResponse IEnvoiSMS.TraiteSMSProgMult(TraiteSMSProgMultRequest request) {
            return base.Channel.TraiteSMSProgMult(request);
        }
        
        public string TraiteSMSProgMult(int nIdPraticien, string sTélClient, string[] sSMSs, System.DateTime[] dtRendezVous, System.DateTime[] dtPrévisions, System.Nullable<int> nbParties, System.Nullable<int> nbPayés) {
            TraiteSMSProgMultRequest inValue = new TraiteSMSProgMultRequest();
            inValue.nIdPraticien = nIdPraticien;
            inValue.sTélClient = sTélClient;
            inValue.sSMSs = sSMSs;
            inValue.dtRendezVous = dtRendezVous;
            inValue.dtPrévisions = dtPrévisions;
            inValue.nbParties = nbParties;
            inValue.nbPayés = nbPayés;
            TraiteSMSProgMultResponse retVal = ((IEnvoiSMS)(this)).TraiteSMSProgMult(inValue);
            return retVal.TraiteSMSProgMultResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SetSMSResponse IEnvoiSMS.SetSMS(SetSMSRequest request) {
            return base.Channel.SetSMS(request);
        }
        
        public void SetSMS(string sSMS) {
            SetSMSRequest inValue = new SetSMSRequest();
            inValue.sSMS = sSMS;
            SetSMSResponse retVal = ((IEnvoiSMS)(this)).SetSMS(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSMSResponse IEnvoiSMS.GetSMS(GetSMSRequest request) {
            return base.Channel.GetSMS(request);
        }
        
        public string GetSMS() {
            GetSMSRequest inValue = new GetSMSRequest();
            GetSMSResponse retVal = ((IEnvoiSMS)(this)).GetSMS(inValue);
            return retVal.GetSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLoginPswResponse IEnvoiSMS.GetLoginPsw(GetLoginPswRequest request) {
            return base.Channel.GetLoginPsw(request);
        }
        
        public string GetLoginPsw(int nIdPrat, out string sLogin, out string sPsw, out string sTéléphone) {
            GetLoginPswRequest inValue = new GetLoginPswRequest();
            inValue.nIdPrat = nIdPrat;
            GetLoginPswResponse retVal = ((IEnvoiSMS)(this)).GetLoginPsw(inValue);
            sLogin = retVal.sLogin;
            sPsw = retVal.sPsw;
            sTéléphone = retVal.sTéléphone;
            return retVal.GetLoginPswResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LitCompteResponse IEnvoiSMS.LitCompte(LitCompteRequest request) {
            return base.Channel.LitCompte(request);
        }
        
        public ConfigurationSMS LitCompte(int nID) {
            LitCompteRequest inValue = new LitCompteRequest();
            inValue.nID = nID;
            LitCompteResponse retVal = ((IEnvoiSMS)(this)).LitCompte(inValue);
            return retVal.LitCompteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EcritConfigurationResponse IEnvoiSMS.EcritConfiguration(EcritConfigurationRequest request) {
            return base.Channel.EcritConfiguration(request);
        }
        
        public string EcritConfiguration(ConfigurationSMS configuration) {
            EcritConfigurationRequest inValue = new EcritConfigurationRequest();
            inValue.configuration = configuration;
            EcritConfigurationResponse retVal = ((IEnvoiSMS)(this)).EcritConfiguration(inValue);
            return retVal.EcritConfigurationResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LitSuiviResponse IEnvoiSMS.LitSuivi(LitSuiviRequest request) {
            return base.Channel.LitSuivi(request);
        }
        
        public SuiviSMS LitSuivi(int nID, System.DateTime dtDébut, System.DateTime dtFin) {
            LitSuiviRequest inValue = new LitSuiviRequest();
            inValue.nID = nID;
            inValue.dtDébut = dtDébut;
            inValue.dtFin = dtFin;
            LitSuiviResponse retVal = ((IEnvoiSMS)(this)).LitSuivi(inValue);
            return retVal.LitSuiviResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EnvoiMessageSMSResponse IEnvoiSMS.EnvoiMessageSMS(EnvoiMessageSMSRequest request) {
            return base.Channel.EnvoiMessageSMS(request);
        }
        
        public bool EnvoiMessageSMS(EnvoiSMS envoiSMS) {
            EnvoiMessageSMSRequest inValue = new EnvoiMessageSMSRequest();
            inValue.envoiSMS = envoiSMS;
            EnvoiMessageSMSResponse retVal = ((IEnvoiSMS)(this)).EnvoiMessageSMS(inValue);
            return retVal.EnvoiMessageSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ChargeModèlesPourIdResponse IEnvoiSMS.ChargeModèlesPourId(ChargeModèlesPourIdRequest request) {
            return base.Channel.ChargeModèlesPourId(request);
        }
        
        public dsSMS ChargeModèlesPourId(int nId, ref bool bRésultat) {
            ChargeModèlesPourIdRequest inValue = new ChargeModèlesPourIdRequest();
            inValue.nId = nId;
            inValue.bRésultat = bRésultat;
            ChargeModèlesPourIdResponse retVal = ((IEnvoiSMS)(this)).ChargeModèlesPourId(inValue);
            bRésultat = retVal.bRésultat;
            return retVal.ChargeModèlesPourIdResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiseAJourModèlesResponse IEnvoiSMS.MiseAJourModèles(MiseAJourModèlesRequest request) {
            return base.Channel.MiseAJourModèles(request);
        }
        
        public bool MiseAJourModèles(dsSMS dsModifs) {
            MiseAJourModèlesRequest inValue = new MiseAJourModèlesRequest();
            inValue.dsModifs = dsModifs;
            MiseAJourModèlesResponse retVal = ((IEnvoiSMS)(this)).MiseAJourModèles(inValue);
            return retVal.MiseAJourModèlesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObtientChampFusionListResponse IEnvoiSMS.ObtientChampFusionList(ObtientChampFusionListRequest request) {
            return base.Channel.ObtientChampFusionList(request);
        }
        
        public dsSMS.tbChampFusionDataTable ObtientChampFusionList(string txtTypeModele) {
            ObtientChampFusionListRequest inValue = new ObtientChampFusionListRequest();
            inValue.txtTypeModele = txtTypeModele;
            ObtientChampFusionListResponse retVal = ((IEnvoiSMS)(this)).ObtientChampFusionList(inValue);
            return retVal.ObtientChampFusionListResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ObtientTypeModelListResponse IEnvoiSMS.ObtientTypeModelList(ObtientTypeModelListRequest request) {
            return base.Channel.ObtientTypeModelList(request);
        }
        
        public dsSMS.tbTypeModèlesDataTable ObtientTypeModelList() {
            ObtientTypeModelListRequest inValue = new ObtientTypeModelListRequest();
            ObtientTypeModelListResponse retVal = ((IEnvoiSMS)(this)).ObtientTypeModelList(inValue);
            return retVal.ObtientTypeModelListResult;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]

        TraiteObjetResponse IEnvoiSMS.TraiteObjet(TraiteObjetRequest request)
        {
            return base.Channel.TraiteObjet(request);
        }

        public bool TraiteObjet(string UserName, object objet)
        {
            TraiteObjetRequest inValue = new TraiteObjetRequest();
            inValue.UserName = UserName;
            inValue.objet = objet;
            TraiteObjetResponse retVal = ((IEnvoiSMS)(this)).TraiteObjet(inValue);
            return retVal.TraiteObjetResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteEnvoiResponse IEnvoiSMS.TraiteEnvoi(TraiteEnvoiRequest request) {
            return base.Channel.TraiteEnvoi(request);
        }
        
        public bool TraiteEnvoi(EnvoiSMS[] objet) {
            TraiteEnvoiRequest inValue = new TraiteEnvoiRequest();
            inValue.objet = objet;
            TraiteEnvoiResponse retVal = ((IEnvoiSMS)(this)).TraiteEnvoi(inValue);
            return retVal.TraiteEnvoiResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteDestinatairesResponse IEnvoiSMS.TraiteDestinataires(TraiteDestinatairesRequest request) {
            return base.Channel.TraiteDestinataires(request);
        }
        
        public bool TraiteDestinataires(Destinataire[] destinataires) {
            TraiteDestinatairesRequest inValue = new TraiteDestinatairesRequest();
            inValue.destinataires = destinataires;
            TraiteDestinatairesResponse retVal = ((IEnvoiSMS)(this)).TraiteDestinataires(inValue);
            return retVal.TraiteDestinatairesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteEnvoisSmsResponse IEnvoiSMS.TraiteEnvoisSms(TraiteEnvoisSmsRequest request) {
            return base.Channel.TraiteEnvoisSms(request);
        }
        
        public bool TraiteEnvoisSms(EnvoiSMS[] sms) {
            TraiteEnvoisSmsRequest inValue = new TraiteEnvoisSmsRequest();
            inValue.sms = sms;
            TraiteEnvoisSmsResponse retVal = ((IEnvoiSMS)(this)).TraiteEnvoisSms(inValue);
            return retVal.TraiteEnvoisSmsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteEmetteursResponse IEnvoiSMS.TraiteEmetteurs(TraiteEmetteursRequest request) {
            return base.Channel.TraiteEmetteurs(request);
        }
        
        public bool TraiteEmetteurs(Emetteur[] emetteurs) {
            TraiteEmetteursRequest inValue = new TraiteEmetteursRequest();
            inValue.emetteurs = emetteurs;
            TraiteEmetteursResponse retVal = ((IEnvoiSMS)(this)).TraiteEmetteurs(inValue);
            return retVal.TraiteEmetteursResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RetourneObjetResponse IEnvoiSMS.RetourneObjet(RetourneObjetRequest request) {
            return base.Channel.RetourneObjet(request);
        }

        public object RetourneObjet(object objet)
        {
            RetourneObjetRequest inValue = new RetourneObjetRequest();
            inValue.objet = objet;
            RetourneObjetResponse retVal = ((IEnvoiSMS)(this)).RetourneObjet(inValue);
            return retVal.RetourneObjetResult;
        }
        public int RécupèreDélaisRappel(int nIdDest)
        {
            return base.Channel.RécupèreDélaisRappel(nIdDest);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ArchiveSMSResponse IEnvoiSMS.ArchiveSMS(ArchiveSMSRequest request)
        {
            return base.Channel.ArchiveSMS(request);
        }

        public bool ArchiveSMS(string idSMSList)
        {
            ArchiveSMSRequest inValue = new ArchiveSMSRequest();
            inValue.idSMSList = idSMSList;
            ArchiveSMSResponse retVal = ((IEnvoiSMS)(this)).ArchiveSMS(inValue);
            return retVal.ArchiveSMSResult;
        }
    }
}
