namespace WpfCClient.SmsService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SMS.enumEncodage", Namespace="http://schemas.datacontract.org/2004/07/SmartContact.Sms.Model")]
    public enum SMSenumEncodage : int {
        
        GSM = 0,
        
        UTF16 = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Emetteur.enumAction", Namespace="http://schemas.datacontract.org/2004/07/SmartContact.Sms.Model")]
    public enum EmetteurenumAction : int {
        
        Ajout = 0,
        
        Modification = 1,
        
        Suppression = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SmartContact.Sms.Model")]
    public enum ESmsType : int {
        
        NONE = 0,
        
        REMINDER = 1,
        
        MULTICRITERIA = 2,

        FIRST_DATE = 3,

        CONFIRMATION = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SmsService.IEnvoiSMS")]
    public interface IEnvoiSMS {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/Message", ReplyAction="http://tempuri.org/IEnvoiSMS/MessageResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.MessageResponse Message(WpfCClient.SmsService.MessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/Message", ReplyAction="http://tempuri.org/IEnvoiSMS/MessageResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.MessageResponse> MessageAsync(WpfCClient.SmsService.MessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSControl", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSControlResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.EnvoiSMSControlResponse EnvoiSMSControl(WpfCClient.SmsService.EnvoiSMSControlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSControl", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSControlResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.EnvoiSMSControlResponse> EnvoiSMSControlAsync(WpfCClient.SmsService.EnvoiSMSControlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhone", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhoneResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.EnvoiSMSTphFromPhoneResponse EnvoiSMSTphFromPhone(WpfCClient.SmsService.EnvoiSMSTphFromPhoneRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhone", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhoneResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.EnvoiSMSTphFromPhoneResponse> EnvoiSMSTphFromPhoneAsync(WpfCClient.SmsService.EnvoiSMSTphFromPhoneRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelix", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelixResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.EnvoiSMSTphFromCyvelixResponse EnvoiSMSTphFromCyvelix(WpfCClient.SmsService.EnvoiSMSTphFromCyvelixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelix", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelixResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.EnvoiSMSTphFromCyvelixResponse> EnvoiSMSTphFromCyvelixAsync(WpfCClient.SmsService.EnvoiSMSTphFromCyvelixRequest request);
         
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/SetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/SetSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.SetSMSResponse SetSMS(WpfCClient.SmsService.SetSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/SetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/SetSMSResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.SetSMSResponse> SetSMSAsync(WpfCClient.SmsService.SetSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/GetSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.GetSMSResponse GetSMS(WpfCClient.SmsService.GetSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/GetSMSResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.GetSMSResponse> GetSMSAsync(WpfCClient.SmsService.GetSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetLoginPsw", ReplyAction="http://tempuri.org/IEnvoiSMS/GetLoginPswResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.GetLoginPswResponse GetLoginPsw(WpfCClient.SmsService.GetLoginPswRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetLoginPsw", ReplyAction="http://tempuri.org/IEnvoiSMS/GetLoginPswResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.GetLoginPswResponse> GetLoginPswAsync(WpfCClient.SmsService.GetLoginPswRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitCompte", ReplyAction="http://tempuri.org/IEnvoiSMS/LitCompteResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.LitCompteResponse LitCompte(WpfCClient.SmsService.LitCompteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitCompte", ReplyAction="http://tempuri.org/IEnvoiSMS/LitCompteResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.LitCompteResponse> LitCompteAsync(WpfCClient.SmsService.LitCompteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EcritConfiguration", ReplyAction="http://tempuri.org/IEnvoiSMS/EcritConfigurationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.EcritConfigurationResponse EcritConfiguration(WpfCClient.SmsService.EcritConfigurationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EcritConfiguration", ReplyAction="http://tempuri.org/IEnvoiSMS/EcritConfigurationResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.EcritConfigurationResponse> EcritConfigurationAsync(WpfCClient.SmsService.EcritConfigurationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitSuivi", ReplyAction="http://tempuri.org/IEnvoiSMS/LitSuiviResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.LitSuiviResponse LitSuivi(WpfCClient.SmsService.LitSuiviRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitSuivi", ReplyAction="http://tempuri.org/IEnvoiSMS/LitSuiviResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.LitSuiviResponse> LitSuiviAsync(WpfCClient.SmsService.LitSuiviRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.EnvoiMessageSMSResponse EnvoiMessageSMS(WpfCClient.SmsService.EnvoiMessageSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMSResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.EnvoiMessageSMSResponse> EnvoiMessageSMSAsync(WpfCClient.SmsService.EnvoiMessageSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourId", ReplyAction="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.ChargeModèlesPourIdResponse ChargeModèlesPourId(WpfCClient.SmsService.ChargeModèlesPourIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourId", ReplyAction="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourIdResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.ChargeModèlesPourIdResponse> ChargeModèlesPourIdAsync(WpfCClient.SmsService.ChargeModèlesPourIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/MiseAJourModèles", ReplyAction="http://tempuri.org/IEnvoiSMS/MiseAJourModèlesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.MiseAJourModèlesResponse MiseAJourModèles(WpfCClient.SmsService.MiseAJourModèlesRequest request);
         
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/MiseAJourModèles", ReplyAction="http://tempuri.org/IEnvoiSMS/MiseAJourModèlesResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.MiseAJourModèlesResponse> MiseAJourModèlesAsync(WpfCClient.SmsService.MiseAJourModèlesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientChampFusionList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientChampFusionListResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.ObtientChampFusionListResponse ObtientChampFusionList(WpfCClient.SmsService.ObtientChampFusionListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientChampFusionList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientChampFusionListResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.ObtientChampFusionListResponse> ObtientChampFusionListAsync(WpfCClient.SmsService.ObtientChampFusionListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientTypeModelList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientTypeModelListResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.ObtientTypeModelListResponse ObtientTypeModelList(WpfCClient.SmsService.ObtientTypeModelListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientTypeModelList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientTypeModelListResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.ObtientTypeModelListResponse> ObtientTypeModelListAsync(WpfCClient.SmsService.ObtientTypeModelListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteDestinataires", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteDestinatairesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.TraiteDestinatairesResponse TraiteDestinataires(WpfCClient.SmsService.TraiteDestinatairesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteDestinataires", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteDestinatairesResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.TraiteDestinatairesResponse> TraiteDestinatairesAsync(WpfCClient.SmsService.TraiteDestinatairesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSms", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSmsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.TraiteEnvoisSmsResponse TraiteEnvoisSms(WpfCClient.SmsService.TraiteEnvoisSmsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSms", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSmsResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.TraiteEnvoisSmsResponse> TraiteEnvoisSmsAsync(WpfCClient.SmsService.TraiteEnvoisSmsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEmetteurs", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEmetteursResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.TraiteEmetteursResponse TraiteEmetteurs(WpfCClient.SmsService.TraiteEmetteursRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEmetteurs", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEmetteursResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.TraiteEmetteursResponse> TraiteEmetteursAsync(WpfCClient.SmsService.TraiteEmetteursRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RetourneObjet", ReplyAction="http://tempuri.org/IEnvoiSMS/RetourneObjetResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.RetourneObjetResponse RetourneObjet(WpfCClient.SmsService.RetourneObjetRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RetourneObjet", ReplyAction="http://tempuri.org/IEnvoiSMS/RetourneObjetResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.RetourneObjetResponse> RetourneObjetAsync(WpfCClient.SmsService.RetourneObjetRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappel", ReplyAction="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappelResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int RécupèreDélaisRappel(int nIdDest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappel", ReplyAction="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappelResponse")]
        System.Threading.Tasks.Task<int> RécupèreDélaisRappelAsync(int nIdDest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ArchiveSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/ArchiveSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WpfCClient.SmsService.ArchiveSMSResponse ArchiveSMS(WpfCClient.SmsService.ArchiveSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ArchiveSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/ArchiveSMSResponse")]
        System.Threading.Tasks.Task<WpfCClient.SmsService.ArchiveSMSResponse> ArchiveSMSAsync(WpfCClient.SmsService.ArchiveSMSRequest request);
    }
    
    

}
