#pragma warning disable 1591

namespace ManagerDAL.ServiceSms {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceSms.IEnvoiSMS")]
    public interface IEnvoiSMS {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/Message", ReplyAction="http://tempuri.org/IEnvoiSMS/MessageResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        MessageResponse Message(MessageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSControl", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSControlResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EnvoiSMSControlResponse EnvoiSMSControl(EnvoiSMSControlRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhone", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromPhoneResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EnvoiSMSTphFromPhoneResponse EnvoiSMSTphFromPhone(EnvoiSMSTphFromPhoneRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelix", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiSMSTphFromCyvelixResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EnvoiSMSTphFromCyvelixResponse EnvoiSMSTphFromCyvelix(EnvoiSMSTphFromCyvelixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteSMSProg", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteSMSProgResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        TraiteSMSProgResponse TraiteSMSProg(TraiteSMSProgRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteSMSProgMult", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteSMSProgMultResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        TraiteSMSProgMultResponse TraiteSMSProgMult(TraiteSMSProgMultRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/SetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/SetSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SetSMSResponse SetSMS(SetSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/GetSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSMSResponse GetSMS(GetSMSRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/GetLoginPsw", ReplyAction="http://tempuri.org/IEnvoiSMS/GetLoginPswResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLoginPswResponse GetLoginPsw(GetLoginPswRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitCompte", ReplyAction="http://tempuri.org/IEnvoiSMS/LitCompteResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        LitCompteResponse LitCompte(LitCompteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EcritConfiguration", ReplyAction="http://tempuri.org/IEnvoiSMS/EcritConfigurationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        EcritConfigurationResponse EcritConfiguration(EcritConfigurationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/LitSuivi", ReplyAction="http://tempuri.org/IEnvoiSMS/LitSuiviResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        LitSuiviResponse LitSuivi(LitSuiviRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/EnvoiMessageSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        EnvoiMessageSMSResponse EnvoiMessageSMS(EnvoiMessageSMSRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourId", ReplyAction="http://tempuri.org/IEnvoiSMS/ChargeModèlesPourIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        ChargeModèlesPourIdResponse ChargeModèlesPourId(ChargeModèlesPourIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/MiseAJourModèles", ReplyAction="http://tempuri.org/IEnvoiSMS/MiseAJourModèlesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        MiseAJourModèlesResponse MiseAJourModèles(MiseAJourModèlesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientChampFusionList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientChampFusionListResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        ObtientChampFusionListResponse ObtientChampFusionList(ObtientChampFusionListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ObtientTypeModelList", ReplyAction="http://tempuri.org/IEnvoiSMS/ObtientTypeModelListResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        ObtientTypeModelListResponse ObtientTypeModelList(ObtientTypeModelListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteObjet", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteObjetResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        TraiteObjetResponse TraiteObjet(TraiteObjetRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEnvoi", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEnvoiResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        TraiteEnvoiResponse TraiteEnvoi(TraiteEnvoiRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteDestinataires", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteDestinatairesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        TraiteDestinatairesResponse TraiteDestinataires(TraiteDestinatairesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSms", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEnvoisSmsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        TraiteEnvoisSmsResponse TraiteEnvoisSms(TraiteEnvoisSmsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/TraiteEmetteurs", ReplyAction="http://tempuri.org/IEnvoiSMS/TraiteEmetteursResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        TraiteEmetteursResponse TraiteEmetteurs(TraiteEmetteursRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RetourneObjet", ReplyAction="http://tempuri.org/IEnvoiSMS/RetourneObjetResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        RetourneObjetResponse RetourneObjet(RetourneObjetRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappel", ReplyAction="http://tempuri.org/IEnvoiSMS/RécupèreDélaisRappelResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        int RécupèreDélaisRappel(int nIdDest);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IEnvoiSMS/ArchiveSMS", ReplyAction="http://tempuri.org/IEnvoiSMS/ArchiveSMSResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownType(typeof(Emetteur[]))]
        [System.ServiceModel.ServiceKnownType(typeof(Destinataire[]))]
        ArchiveSMSResponse ArchiveSMS(ArchiveSMSRequest request);
    }
    
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SMS.enumEncodage", Namespace="http://schemas.datacontract.org/2004/07/Online.Sms.Remotable")]
    public enum SMSenumEncodage {
        GSM=0,

        UTF16=1,
    }
}

#pragma warning restore 1591
