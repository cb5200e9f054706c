// The SMS service's data classes, as the service reference generated them (moved here from WpfCClient's
// SmsService/Reference.cs, so that WpfCClient and ManagerDAL share one copy); SMS also carries TypePrédéfini, the
// predefined message type that SmsManager sends.
namespace ManagerDAL.ServiceSms {
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/OblaDor.Sms.Model")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SMS : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EmetteurenumAction actionField;
        
        private bool actionFieldSpecified;
        
        private System.DateTime ancienneDateField;
        
        private bool ancienneDateFieldSpecified;
        
        private uint codePrédéfiniField;
        
        private bool codePrédéfiniFieldSpecified;
        
        private System.DateTime dateEnvoiProgramméField;
        
        private bool dateEnvoiProgramméFieldSpecified;
        
        private System.DateTime dateRendezVousField;
        
        private bool dateRendezVousFieldSpecified;
        
        private System.Nullable<int> duration_minutesField;
        
        private bool duration_minutesFieldSpecified;
        
        private SMSenumEncodage encodageField;
        
        private bool encodageFieldSpecified;
        
        private System.Nullable<int> fauteuilIndexField;
        
        private bool fauteuilIndexFieldSpecified;
        
        private long idSMSField;
        
        private bool idSMSFieldSpecified;
        
        private bool messageDifféréField;
        
        private bool messageDifféréFieldSpecified;
        
        private bool modeFlashField;
        
        private bool modeFlashFieldSpecified;
        
        private uint nbPayésField;
        
        private bool nbPayésFieldSpecified;
        
        private uint nbSoumisField;
        
        private bool nbSoumisFieldSpecified;
        
        private int nbTentativesField;
        
        private bool nbTentativesFieldSpecified;
        
        private uint nombreDePartiesField;
        
        private bool nombreDePartiesFieldSpecified;
        
        private bool pasDeConnexionField;
        
        private bool pasDeConnexionFieldSpecified;
        
        private string ridField;
        
        private string sidField;
        
        private string statutField;
        
        private int statutLogiqueField;
        
        private bool statutLogiqueFieldSpecified;
        
        private string texteField;
        
        private ESmsType typeField;
        
        private bool typeFieldSpecified;
        
        private string typePrédéfiniField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EmetteurenumAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
                this.RaisePropertyChanged("Action");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
                this.RaisePropertyChanged("ActionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime AncienneDate {
            get {
                return this.ancienneDateField;
            }
            set {
                this.ancienneDateField = value;
                this.RaisePropertyChanged("AncienneDate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AncienneDateSpecified {
            get {
                return this.ancienneDateFieldSpecified;
            }
            set {
                this.ancienneDateFieldSpecified = value;
                this.RaisePropertyChanged("AncienneDateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public uint CodePrédéfini {
            get {
                return this.codePrédéfiniField;
            }
            set {
                this.codePrédéfiniField = value;
                this.RaisePropertyChanged("CodePrédéfini");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodePrédéfiniSpecified {
            get {
                return this.codePrédéfiniFieldSpecified;
            }
            set {
                this.codePrédéfiniFieldSpecified = value;
                this.RaisePropertyChanged("CodePrédéfiniSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime DateEnvoiProgrammé {
            get {
                return this.dateEnvoiProgramméField;
            }
            set {
                this.dateEnvoiProgramméField = value;
                this.RaisePropertyChanged("DateEnvoiProgrammé");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateEnvoiProgramméSpecified {
            get {
                return this.dateEnvoiProgramméFieldSpecified;
            }
            set {
                this.dateEnvoiProgramméFieldSpecified = value;
                this.RaisePropertyChanged("DateEnvoiProgramméSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.DateTime DateRendezVous {
            get {
                return this.dateRendezVousField;
            }
            set {
                this.dateRendezVousField = value;
                this.RaisePropertyChanged("DateRendezVous");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateRendezVousSpecified {
            get {
                return this.dateRendezVousFieldSpecified;
            }
            set {
                this.dateRendezVousFieldSpecified = value;
                this.RaisePropertyChanged("DateRendezVousSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<int> Duration_minutes {
            get {
                return this.duration_minutesField;
            }
            set {
                this.duration_minutesField = value;
                this.RaisePropertyChanged("Duration_minutes");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Duration_minutesSpecified {
            get {
                return this.duration_minutesFieldSpecified;
            }
            set {
                this.duration_minutesFieldSpecified = value;
                this.RaisePropertyChanged("Duration_minutesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public SMSenumEncodage Encodage {
            get {
                return this.encodageField;
            }
            set {
                this.encodageField = value;
                this.RaisePropertyChanged("Encodage");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EncodageSpecified {
            get {
                return this.encodageFieldSpecified;
            }
            set {
                this.encodageFieldSpecified = value;
                this.RaisePropertyChanged("EncodageSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public System.Nullable<int> FauteuilIndex {
            get {
                return this.fauteuilIndexField;
            }
            set {
                this.fauteuilIndexField = value;
                this.RaisePropertyChanged("FauteuilIndex");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FauteuilIndexSpecified {
            get {
                return this.fauteuilIndexFieldSpecified;
            }
            set {
                this.fauteuilIndexFieldSpecified = value;
                this.RaisePropertyChanged("FauteuilIndexSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public long IdSMS {
            get {
                return this.idSMSField;
            }
            set {
                this.idSMSField = value;
                this.RaisePropertyChanged("IdSMS");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSMSSpecified {
            get {
                return this.idSMSFieldSpecified;
            }
            set {
                this.idSMSFieldSpecified = value;
                this.RaisePropertyChanged("IdSMSSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool MessageDifféré {
            get {
                return this.messageDifféréField;
            }
            set {
                this.messageDifféréField = value;
                this.RaisePropertyChanged("MessageDifféré");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MessageDifféréSpecified {
            get {
                return this.messageDifféréFieldSpecified;
            }
            set {
                this.messageDifféréFieldSpecified = value;
                this.RaisePropertyChanged("MessageDifféréSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool ModeFlash {
            get {
                return this.modeFlashField;
            }
            set {
                this.modeFlashField = value;
                this.RaisePropertyChanged("ModeFlash");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModeFlashSpecified {
            get {
                return this.modeFlashFieldSpecified;
            }
            set {
                this.modeFlashFieldSpecified = value;
                this.RaisePropertyChanged("ModeFlashSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public uint NbPayés {
            get {
                return this.nbPayésField;
            }
            set {
                this.nbPayésField = value;
                this.RaisePropertyChanged("NbPayés");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbPayésSpecified {
            get {
                return this.nbPayésFieldSpecified;
            }
            set {
                this.nbPayésFieldSpecified = value;
                this.RaisePropertyChanged("NbPayésSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public uint NbSoumis {
            get {
                return this.nbSoumisField;
            }
            set {
                this.nbSoumisField = value;
                this.RaisePropertyChanged("NbSoumis");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbSoumisSpecified {
            get {
                return this.nbSoumisFieldSpecified;
            }
            set {
                this.nbSoumisFieldSpecified = value;
                this.RaisePropertyChanged("NbSoumisSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public int NbTentatives {
            get {
                return this.nbTentativesField;
            }
            set {
                this.nbTentativesField = value;
                this.RaisePropertyChanged("NbTentatives");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbTentativesSpecified {
            get {
                return this.nbTentativesFieldSpecified;
            }
            set {
                this.nbTentativesFieldSpecified = value;
                this.RaisePropertyChanged("NbTentativesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public uint NombreDeParties {
            get {
                return this.nombreDePartiesField;
            }
            set {
                this.nombreDePartiesField = value;
                this.RaisePropertyChanged("NombreDeParties");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NombreDePartiesSpecified {
            get {
                return this.nombreDePartiesFieldSpecified;
            }
            set {
                this.nombreDePartiesFieldSpecified = value;
                this.RaisePropertyChanged("NombreDePartiesSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool PasDeConnexion {
            get {
                return this.pasDeConnexionField;
            }
            set {
                this.pasDeConnexionField = value;
                this.RaisePropertyChanged("PasDeConnexion");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PasDeConnexionSpecified {
            get {
                return this.pasDeConnexionFieldSpecified;
            }
            set {
                this.pasDeConnexionFieldSpecified = value;
                this.RaisePropertyChanged("PasDeConnexionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string Rid {
            get {
                return this.ridField;
            }
            set {
                this.ridField = value;
                this.RaisePropertyChanged("Rid");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string Sid {
            get {
                return this.sidField;
            }
            set {
                this.sidField = value;
                this.RaisePropertyChanged("Sid");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string Statut {
            get {
                return this.statutField;
            }
            set {
                this.statutField = value;
                this.RaisePropertyChanged("Statut");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public int StatutLogique {
            get {
                return this.statutLogiqueField;
            }
            set {
                this.statutLogiqueField = value;
                this.RaisePropertyChanged("StatutLogique");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatutLogiqueSpecified {
            get {
                return this.statutLogiqueFieldSpecified;
            }
            set {
                this.statutLogiqueFieldSpecified = value;
                this.RaisePropertyChanged("StatutLogiqueSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public string Texte {
            get {
                return this.texteField;
            }
            set {
                this.texteField = value;
                this.RaisePropertyChanged("Texte");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=21)]
        public ESmsType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified {
            get {
                return this.typeFieldSpecified;
            }
            set {
                this.typeFieldSpecified = value;
                this.RaisePropertyChanged("TypeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public string TypePrédéfini {
            get {
                return this.typePrédéfiniField;
            }
            set {
                this.typePrédéfiniField = value;
                this.RaisePropertyChanged("TypePrédéfini");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/OblaDor.Sms.Model")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Emetteur : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EmetteurenumAction actionField;
        
        private bool actionFieldSpecified;
        
        private string civilitéField;
        
        private string eMailField;
        
        private uint idField;
        
        private bool idFieldSpecified;
        
        private uint idCyvelixField;
        
        private bool idCyvelixFieldSpecified;
        
        private string loginField;
        
        private int nbPayésField;
        
        private bool nbPayésFieldSpecified;
        
        private uint nbSMSField;
        
        private bool nbSMSFieldSpecified;
        
        private int nbSoumisField;
        
        private bool nbSoumisFieldSpecified;
        
        private int nbSupprimésField;
        
        private bool nbSupprimésFieldSpecified;
        
        private string nomField;
        
        private string prénomField;
        
        private string pswField;
        
        private bool statutOKField;
        
        private bool statutOKFieldSpecified;
        
        private bool suppriméField;
        
        private bool suppriméFieldSpecified;
        
        private string titreField;
        
        private string téléphoneField;
        
        private string userNameField;
        
        private bool vérificationFaiteField;
        
        private bool vérificationFaiteFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EmetteurenumAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
                this.RaisePropertyChanged("Action");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
                this.RaisePropertyChanged("ActionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Civilité {
            get {
                return this.civilitéField;
            }
            set {
                this.civilitéField = value;
                this.RaisePropertyChanged("Civilité");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string EMail {
            get {
                return this.eMailField;
            }
            set {
                this.eMailField = value;
                this.RaisePropertyChanged("EMail");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public uint Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("IdSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public uint IdCyvelix {
            get {
                return this.idCyvelixField;
            }
            set {
                this.idCyvelixField = value;
                this.RaisePropertyChanged("IdCyvelix");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdCyvelixSpecified {
            get {
                return this.idCyvelixFieldSpecified;
            }
            set {
                this.idCyvelixFieldSpecified = value;
                this.RaisePropertyChanged("IdCyvelixSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Login {
            get {
                return this.loginField;
            }
            set {
                this.loginField = value;
                this.RaisePropertyChanged("Login");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int NbPayés {
            get {
                return this.nbPayésField;
            }
            set {
                this.nbPayésField = value;
                this.RaisePropertyChanged("NbPayés");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbPayésSpecified {
            get {
                return this.nbPayésFieldSpecified;
            }
            set {
                this.nbPayésFieldSpecified = value;
                this.RaisePropertyChanged("NbPayésSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public uint NbSMS {
            get {
                return this.nbSMSField;
            }
            set {
                this.nbSMSField = value;
                this.RaisePropertyChanged("NbSMS");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbSMSSpecified {
            get {
                return this.nbSMSFieldSpecified;
            }
            set {
                this.nbSMSFieldSpecified = value;
                this.RaisePropertyChanged("NbSMSSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int NbSoumis {
            get {
                return this.nbSoumisField;
            }
            set {
                this.nbSoumisField = value;
                this.RaisePropertyChanged("NbSoumis");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbSoumisSpecified {
            get {
                return this.nbSoumisFieldSpecified;
            }
            set {
                this.nbSoumisFieldSpecified = value;
                this.RaisePropertyChanged("NbSoumisSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public int NbSupprimés {
            get {
                return this.nbSupprimésField;
            }
            set {
                this.nbSupprimésField = value;
                this.RaisePropertyChanged("NbSupprimés");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NbSupprimésSpecified {
            get {
                return this.nbSupprimésFieldSpecified;
            }
            set {
                this.nbSupprimésFieldSpecified = value;
                this.RaisePropertyChanged("NbSupprimésSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string Nom {
            get {
                return this.nomField;
            }
            set {
                this.nomField = value;
                this.RaisePropertyChanged("Nom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string Prénom {
            get {
                return this.prénomField;
            }
            set {
                this.prénomField = value;
                this.RaisePropertyChanged("Prénom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string Psw {
            get {
                return this.pswField;
            }
            set {
                this.pswField = value;
                this.RaisePropertyChanged("Psw");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool StatutOK {
            get {
                return this.statutOKField;
            }
            set {
                this.statutOKField = value;
                this.RaisePropertyChanged("StatutOK");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StatutOKSpecified {
            get {
                return this.statutOKFieldSpecified;
            }
            set {
                this.statutOKFieldSpecified = value;
                this.RaisePropertyChanged("StatutOKSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool Supprimé {
            get {
                return this.suppriméField;
            }
            set {
                this.suppriméField = value;
                this.RaisePropertyChanged("Supprimé");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuppriméSpecified {
            get {
                return this.suppriméFieldSpecified;
            }
            set {
                this.suppriméFieldSpecified = value;
                this.RaisePropertyChanged("SuppriméSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string Titre {
            get {
                return this.titreField;
            }
            set {
                this.titreField = value;
                this.RaisePropertyChanged("Titre");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string Téléphone {
            get {
                return this.téléphoneField;
            }
            set {
                this.téléphoneField = value;
                this.RaisePropertyChanged("Téléphone");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
                this.RaisePropertyChanged("UserName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool VérificationFaite {
            get {
                return this.vérificationFaiteField;
            }
            set {
                this.vérificationFaiteField = value;
                this.RaisePropertyChanged("VérificationFaite");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VérificationFaiteSpecified {
            get {
                return this.vérificationFaiteFieldSpecified;
            }
            set {
                this.vérificationFaiteFieldSpecified = value;
                this.RaisePropertyChanged("VérificationFaiteSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/OblaDor.Sms.Model")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Destinataire : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EmetteurenumAction actionField;
        
        private bool actionFieldSpecified;
        
        private string civilitéField;
        
        private int délaisDeRappelField;
        
        private bool délaisDeRappelFieldSpecified;
        
        private string eMailField;
        
        private long idClientField;
        
        private bool idClientFieldSpecified;
        
        private string libre1Field;
        
        private string libre2Field;
        
        private string libre3Field;
        
        private string nomField;
        
        private string prénomField;
        
        private bool suppriméField;
        
        private bool suppriméFieldSpecified;
        
        private string téléphoneField;
        
        private uint idClientCyvelixField;
        
        private bool idClientCyvelixFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public EmetteurenumAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
                this.RaisePropertyChanged("Action");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActionSpecified {
            get {
                return this.actionFieldSpecified;
            }
            set {
                this.actionFieldSpecified = value;
                this.RaisePropertyChanged("ActionSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Civilité {
            get {
                return this.civilitéField;
            }
            set {
                this.civilitéField = value;
                this.RaisePropertyChanged("Civilité");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int DélaisDeRappel {
            get {
                return this.délaisDeRappelField;
            }
            set {
                this.délaisDeRappelField = value;
                this.RaisePropertyChanged("DélaisDeRappel");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DélaisDeRappelSpecified {
            get {
                return this.délaisDeRappelFieldSpecified;
            }
            set {
                this.délaisDeRappelFieldSpecified = value;
                this.RaisePropertyChanged("DélaisDeRappelSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string EMail {
            get {
                return this.eMailField;
            }
            set {
                this.eMailField = value;
                this.RaisePropertyChanged("EMail");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public long IdClient {
            get {
                return this.idClientField;
            }
            set {
                this.idClientField = value;
                this.RaisePropertyChanged("IdClient");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdClientSpecified {
            get {
                return this.idClientFieldSpecified;
            }
            set {
                this.idClientFieldSpecified = value;
                this.RaisePropertyChanged("IdClientSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Libre1 {
            get {
                return this.libre1Field;
            }
            set {
                this.libre1Field = value;
                this.RaisePropertyChanged("Libre1");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string Libre2 {
            get {
                return this.libre2Field;
            }
            set {
                this.libre2Field = value;
                this.RaisePropertyChanged("Libre2");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Libre3 {
            get {
                return this.libre3Field;
            }
            set {
                this.libre3Field = value;
                this.RaisePropertyChanged("Libre3");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string Nom {
            get {
                return this.nomField;
            }
            set {
                this.nomField = value;
                this.RaisePropertyChanged("Nom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Prénom {
            get {
                return this.prénomField;
            }
            set {
                this.prénomField = value;
                this.RaisePropertyChanged("Prénom");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool Supprimé {
            get {
                return this.suppriméField;
            }
            set {
                this.suppriméField = value;
                this.RaisePropertyChanged("Supprimé");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuppriméSpecified {
            get {
                return this.suppriméFieldSpecified;
            }
            set {
                this.suppriméFieldSpecified = value;
                this.RaisePropertyChanged("SuppriméSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string Téléphone {
            get {
                return this.téléphoneField;
            }
            set {
                this.téléphoneField = value;
                this.RaisePropertyChanged("Téléphone");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public uint idClientCyvelix {
            get {
                return this.idClientCyvelixField;
            }
            set {
                this.idClientCyvelixField = value;
                this.RaisePropertyChanged("idClientCyvelix");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool idClientCyvelixSpecified {
            get {
                return this.idClientCyvelixFieldSpecified;
            }
            set {
                this.idClientCyvelixFieldSpecified = value;
                this.RaisePropertyChanged("idClientCyvelixSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/OblaDor.Sms.Model")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EnvoiSMS : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Destinataire destinataireField;
        
        private Emetteur emetteurField;
        
        private SMS smsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public Destinataire Destinataire {
            get {
                return this.destinataireField;
            }
            set {
                this.destinataireField = value;
                this.RaisePropertyChanged("Destinataire");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public Emetteur Emetteur {
            get {
                return this.emetteurField;
            }
            set {
                this.emetteurField = value;
                this.RaisePropertyChanged("Emetteur");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public SMS Sms {
            get {
                return this.smsField;
            }
            set {
                this.smsField = value;
                this.RaisePropertyChanged("Sms");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/OblaDor.Sms.Model")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SuiviSMS : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.DateTime dateDébutField;
        
        private bool dateDébutFieldSpecified;
        
        private System.DateTime dateFinField;
        
        private bool dateFinFieldSpecified;
        
        private int idField;
        
        private bool idFieldSpecified;
        
        private string msgField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.DateTime DateDébut {
            get {
                return this.dateDébutField;
            }
            set {
                this.dateDébutField = value;
                this.RaisePropertyChanged("DateDébut");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateDébutSpecified {
            get {
                return this.dateDébutFieldSpecified;
            }
            set {
                this.dateDébutFieldSpecified = value;
                this.RaisePropertyChanged("DateDébutSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime DateFin {
            get {
                return this.dateFinField;
            }
            set {
                this.dateFinField = value;
                this.RaisePropertyChanged("DateFin");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateFinSpecified {
            get {
                return this.dateFinFieldSpecified;
            }
            set {
                this.dateFinFieldSpecified = value;
                this.RaisePropertyChanged("DateFinSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("ID");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IDSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("IDSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Msg {
            get {
                return this.msgField;
            }
            set {
                this.msgField = value;
                this.RaisePropertyChanged("Msg");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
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
}
