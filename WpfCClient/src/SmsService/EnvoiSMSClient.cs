#pragma warning disable 1591

namespace WpfCClient.SmsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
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
        System.Threading.Tasks.Task<MessageResponse> IEnvoiSMS.MessageAsync(MessageRequest request) {
            return base.Channel.MessageAsync(request);
        }
        
        public System.Threading.Tasks.Task<MessageResponse> MessageAsync(int n) {
            MessageRequest inValue = new MessageRequest();
            inValue.n = n;
            return ((IEnvoiSMS)(this)).MessageAsync(inValue);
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
        System.Threading.Tasks.Task<EnvoiSMSControlResponse> IEnvoiSMS.EnvoiSMSControlAsync(EnvoiSMSControlRequest request) {
            return base.Channel.EnvoiSMSControlAsync(request);
        }
        
        public System.Threading.Tasks.Task<EnvoiSMSControlResponse> EnvoiSMSControlAsync(int nIdPraticien, string sNomPraticien, string sTélPraticien, string sEmailPraticien, string sTélClient, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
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
            return ((IEnvoiSMS)(this)).EnvoiSMSControlAsync(inValue);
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
        System.Threading.Tasks.Task<EnvoiSMSTphFromPhoneResponse> IEnvoiSMS.EnvoiSMSTphFromPhoneAsync(EnvoiSMSTphFromPhoneRequest request) {
            return base.Channel.EnvoiSMSTphFromPhoneAsync(request);
        }
        
        public System.Threading.Tasks.Task<EnvoiSMSTphFromPhoneResponse> EnvoiSMSTphFromPhoneAsync(string userName, string sTél, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
            EnvoiSMSTphFromPhoneRequest inValue = new EnvoiSMSTphFromPhoneRequest();
            inValue.userName = userName;
            inValue.sTél = sTél;
            inValue.sSMS = sSMS;
            inValue.dtPrévue = dtPrévue;
            inValue.bFlash = bFlash;
            inValue.nIdDest = nIdDest;
            return ((IEnvoiSMS)(this)).EnvoiSMSTphFromPhoneAsync(inValue);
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
        System.Threading.Tasks.Task<EnvoiSMSTphFromCyvelixResponse> IEnvoiSMS.EnvoiSMSTphFromCyvelixAsync(EnvoiSMSTphFromCyvelixRequest request) {
            return base.Channel.EnvoiSMSTphFromCyvelixAsync(request);
        }
        
        public System.Threading.Tasks.Task<EnvoiSMSTphFromCyvelixResponse> EnvoiSMSTphFromCyvelixAsync(int IDPraticienCyvelix, string userName, string sTél, string sSMS, System.DateTime dtPrévue, bool bFlash, int nIdDest) {
            EnvoiSMSTphFromCyvelixRequest inValue = new EnvoiSMSTphFromCyvelixRequest();
            inValue.IDPraticienCyvelix = IDPraticienCyvelix;
            inValue.userName = userName;
            inValue.sTél = sTél;
            inValue.sSMS = sSMS;
            inValue.dtPrévue = dtPrévue;
            inValue.bFlash = bFlash;
            inValue.nIdDest = nIdDest;
            return ((IEnvoiSMS)(this)).EnvoiSMSTphFromCyvelixAsync(inValue);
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
        System.Threading.Tasks.Task<SetSMSResponse> IEnvoiSMS.SetSMSAsync(SetSMSRequest request) {
            return base.Channel.SetSMSAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetSMSResponse> SetSMSAsync(string sSMS) {
            SetSMSRequest inValue = new SetSMSRequest();
            inValue.sSMS = sSMS;
            return ((IEnvoiSMS)(this)).SetSMSAsync(inValue);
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
        System.Threading.Tasks.Task<GetSMSResponse> IEnvoiSMS.GetSMSAsync(GetSMSRequest request) {
            return base.Channel.GetSMSAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSMSResponse> GetSMSAsync() {
            GetSMSRequest inValue = new GetSMSRequest();
            return ((IEnvoiSMS)(this)).GetSMSAsync(inValue);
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
        
        public System.Threading.Tasks.Task<GetLoginPswResponse> GetLoginPswAsync(GetLoginPswRequest request) {
            return base.Channel.GetLoginPswAsync(request);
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
        System.Threading.Tasks.Task<LitCompteResponse> IEnvoiSMS.LitCompteAsync(LitCompteRequest request) {
            return base.Channel.LitCompteAsync(request);
        }
        
        public System.Threading.Tasks.Task<LitCompteResponse> LitCompteAsync(int nID) {
            LitCompteRequest inValue = new LitCompteRequest();
            inValue.nID = nID;
            return ((IEnvoiSMS)(this)).LitCompteAsync(inValue);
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
        System.Threading.Tasks.Task<EcritConfigurationResponse> IEnvoiSMS.EcritConfigurationAsync(EcritConfigurationRequest request) {
            return base.Channel.EcritConfigurationAsync(request);
        }
        
        public System.Threading.Tasks.Task<EcritConfigurationResponse> EcritConfigurationAsync(ConfigurationSMS configuration) {
            EcritConfigurationRequest inValue = new EcritConfigurationRequest();
            inValue.configuration = configuration;
            return ((IEnvoiSMS)(this)).EcritConfigurationAsync(inValue);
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
        System.Threading.Tasks.Task<LitSuiviResponse> IEnvoiSMS.LitSuiviAsync(LitSuiviRequest request) {
            return base.Channel.LitSuiviAsync(request);
        }
        
        public System.Threading.Tasks.Task<LitSuiviResponse> LitSuiviAsync(int nID, System.DateTime dtDébut, System.DateTime dtFin) {
            LitSuiviRequest inValue = new LitSuiviRequest();
            inValue.nID = nID;
            inValue.dtDébut = dtDébut;
            inValue.dtFin = dtFin;
            return ((IEnvoiSMS)(this)).LitSuiviAsync(inValue);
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
        System.Threading.Tasks.Task<EnvoiMessageSMSResponse> IEnvoiSMS.EnvoiMessageSMSAsync(EnvoiMessageSMSRequest request) {
            return base.Channel.EnvoiMessageSMSAsync(request);
        }
        
        public System.Threading.Tasks.Task<EnvoiMessageSMSResponse> EnvoiMessageSMSAsync(EnvoiSMS envoiSMS) {
            EnvoiMessageSMSRequest inValue = new EnvoiMessageSMSRequest();
            inValue.envoiSMS = envoiSMS;
            return ((IEnvoiSMS)(this)).EnvoiMessageSMSAsync(inValue);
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
        
        public System.Threading.Tasks.Task<ChargeModèlesPourIdResponse> ChargeModèlesPourIdAsync(ChargeModèlesPourIdRequest request) {
            return base.Channel.ChargeModèlesPourIdAsync(request);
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
        System.Threading.Tasks.Task<MiseAJourModèlesResponse> IEnvoiSMS.MiseAJourModèlesAsync(MiseAJourModèlesRequest request) {
            return base.Channel.MiseAJourModèlesAsync(request);
        }
        
        public System.Threading.Tasks.Task<MiseAJourModèlesResponse> MiseAJourModèlesAsync(dsSMS dsModifs) {
            MiseAJourModèlesRequest inValue = new MiseAJourModèlesRequest();
            inValue.dsModifs = dsModifs;
            return ((IEnvoiSMS)(this)).MiseAJourModèlesAsync(inValue);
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
        System.Threading.Tasks.Task<ObtientChampFusionListResponse> IEnvoiSMS.ObtientChampFusionListAsync(ObtientChampFusionListRequest request) {
            return base.Channel.ObtientChampFusionListAsync(request);
        }
        
        public System.Threading.Tasks.Task<ObtientChampFusionListResponse> ObtientChampFusionListAsync(string txtTypeModele) {
            ObtientChampFusionListRequest inValue = new ObtientChampFusionListRequest();
            inValue.txtTypeModele = txtTypeModele;
            return ((IEnvoiSMS)(this)).ObtientChampFusionListAsync(inValue);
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
        System.Threading.Tasks.Task<ObtientTypeModelListResponse> IEnvoiSMS.ObtientTypeModelListAsync(ObtientTypeModelListRequest request) {
            return base.Channel.ObtientTypeModelListAsync(request);
        }
        
        public System.Threading.Tasks.Task<ObtientTypeModelListResponse> ObtientTypeModelListAsync() {
            ObtientTypeModelListRequest inValue = new ObtientTypeModelListRequest();
            return ((IEnvoiSMS)(this)).ObtientTypeModelListAsync(inValue);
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
        System.Threading.Tasks.Task<TraiteDestinatairesResponse> IEnvoiSMS.TraiteDestinatairesAsync(TraiteDestinatairesRequest request) {
            return base.Channel.TraiteDestinatairesAsync(request);
        }
        
        public System.Threading.Tasks.Task<TraiteDestinatairesResponse> TraiteDestinatairesAsync(Destinataire[] destinataires) {
            TraiteDestinatairesRequest inValue = new TraiteDestinatairesRequest();
            inValue.destinataires = destinataires;
            return ((IEnvoiSMS)(this)).TraiteDestinatairesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraiteEnvoisSmsResponse IEnvoiSMS.TraiteEnvoisSms(TraiteEnvoisSmsRequest request) {
            return base.Channel.TraiteEnvoisSms(request);
        }
        
        public ArrayOfKeyValueOfEnvoiSMSbooleanyoWRX48rKeyValueOfEnvoiSMSbooleanyoWRX48r[] TraiteEnvoisSms(EnvoiSMS[] sms) {
            TraiteEnvoisSmsRequest inValue = new TraiteEnvoisSmsRequest();
            inValue.sms = sms;
            TraiteEnvoisSmsResponse retVal = ((IEnvoiSMS)(this)).TraiteEnvoisSms(inValue);
            return retVal.TraiteEnvoisSmsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TraiteEnvoisSmsResponse> IEnvoiSMS.TraiteEnvoisSmsAsync(TraiteEnvoisSmsRequest request) {
            return base.Channel.TraiteEnvoisSmsAsync(request);
        }
        
        public System.Threading.Tasks.Task<TraiteEnvoisSmsResponse> TraiteEnvoisSmsAsync(EnvoiSMS[] sms) {
            TraiteEnvoisSmsRequest inValue = new TraiteEnvoisSmsRequest();
            inValue.sms = sms;
            return ((IEnvoiSMS)(this)).TraiteEnvoisSmsAsync(inValue);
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
        System.Threading.Tasks.Task<TraiteEmetteursResponse> IEnvoiSMS.TraiteEmetteursAsync(TraiteEmetteursRequest request) {
            return base.Channel.TraiteEmetteursAsync(request);
        }
        
        public System.Threading.Tasks.Task<TraiteEmetteursResponse> TraiteEmetteursAsync(Emetteur[] emetteurs) {
            TraiteEmetteursRequest inValue = new TraiteEmetteursRequest();
            inValue.emetteurs = emetteurs;
            return ((IEnvoiSMS)(this)).TraiteEmetteursAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RetourneObjetResponse IEnvoiSMS.RetourneObjet(RetourneObjetRequest request) {
            return base.Channel.RetourneObjet(request);
        }
        
        public object RetourneObjet(object objet) {
            RetourneObjetRequest inValue = new RetourneObjetRequest();
            inValue.objet = objet;
            RetourneObjetResponse retVal = ((IEnvoiSMS)(this)).RetourneObjet(inValue);
            return retVal.RetourneObjetResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RetourneObjetResponse> IEnvoiSMS.RetourneObjetAsync(RetourneObjetRequest request) {
            return base.Channel.RetourneObjetAsync(request);
        }
        
        public System.Threading.Tasks.Task<RetourneObjetResponse> RetourneObjetAsync(object objet) {
            RetourneObjetRequest inValue = new RetourneObjetRequest();
            inValue.objet = objet;
            return ((IEnvoiSMS)(this)).RetourneObjetAsync(inValue);
        }
        
        public int RécupèreDélaisRappel(int nIdDest) {
            return base.Channel.RécupèreDélaisRappel(nIdDest);
        }
        
        public System.Threading.Tasks.Task<int> RécupèreDélaisRappelAsync(int nIdDest) {
            return base.Channel.RécupèreDélaisRappelAsync(nIdDest);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ArchiveSMSResponse IEnvoiSMS.ArchiveSMS(ArchiveSMSRequest request) {
            return base.Channel.ArchiveSMS(request);
        }
        
        public bool ArchiveSMS(string idSMSList) {
            ArchiveSMSRequest inValue = new ArchiveSMSRequest();
            inValue.idSMSList = idSMSList;
            ArchiveSMSResponse retVal = ((IEnvoiSMS)(this)).ArchiveSMS(inValue);
            return retVal.ArchiveSMSResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ArchiveSMSResponse> IEnvoiSMS.ArchiveSMSAsync(ArchiveSMSRequest request) {
            return base.Channel.ArchiveSMSAsync(request);
        }
        
        public System.Threading.Tasks.Task<ArchiveSMSResponse> ArchiveSMSAsync(string idSMSList) {
            ArchiveSMSRequest inValue = new ArchiveSMSRequest();
            inValue.idSMSList = idSMSList;
            return ((IEnvoiSMS)(this)).ArchiveSMSAsync(inValue);
        }
    }
}
#pragma warning restore 1591
