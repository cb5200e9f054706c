namespace ManagerDAL.ServiceSms {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Emetteur.enumAction", Namespace="http://schemas.datacontract.org/2004/07/Online.Sms.Remotable")]
    [System.SerializableAttribute()]
    public enum EmetteurenumAction : int {
        
        [System.Xml.Serialization.XmlEnumAttribute("Ajout")]
        Ajout = 0,
        
        [System.Xml.Serialization.XmlEnumAttribute("Modification")]
        Modification = 1,
        
        [System.Xml.Serialization.XmlEnumAttribute("Suppression")]
        Suppression = 2,
    }
}
