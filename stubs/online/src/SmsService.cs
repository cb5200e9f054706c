// Stand-in (stubs/online): the SMS SOAP service (IEnvoiSMS) that ManagerDAL's SmsManager calls
// through its "ClientSMS" endpoint, hosted with WCF on a BasicHttpBinding. It keeps the recipients
// (TraiteDestinataires) and the SMS sends (TraiteEnvoi) it receives, as their XML, and accepts them;
// the other operations of the contract are refused with a fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

namespace OnlineStubs
{
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "IEnvoiSMS")]
    public interface IEnvoiSMSStub
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SmsService : IEnvoiSMSStub, IDisposable
    {
        private const string Ns = "http://tempuri.org/";
        private static readonly string[] Kept = { "TraiteDestinataires", "TraiteEnvoi" };
        private readonly ServiceHost host;

        /// <summary>
        /// The recipients registered: each Destinataire element received.
        /// </summary>
        public List<XElement> Destinataires { get; } = new List<XElement>();

        /// <summary>
        /// The SMS sends received: each EnvoiSMS element (Destinataire, Emetteur, Sms).
        /// </summary>
        public List<XElement> Envois { get; } = new List<XElement>();

        public string Address { get; private set; }

        /// <param name="address">e.g. "http://127.0.0.1:18183/ClientSMS"</param>
        public SmsService(string address)
        {
            Address = address;
            host = new ServiceHost(this);
            // Exact: the listener binds the address's host (loopback), not every interface.
            host.AddServiceEndpoint(typeof(IEnvoiSMSStub), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, address);
            host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
        }

        public void Start()
        {
            host.Open();
        }

        public Message Process(Message request)
        {
            string action = request.Headers.Action ?? "";
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            MessageVersion version = request.Version;
            XElement body;
            using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
            {
                reader.MoveToContent();
                body = (XElement)XNode.ReadFrom(reader);
            }
            if (!Kept.Contains(operation))
                return Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("NotSupported", Ns), "The stand-in does not serve " + operation), action + "Response");
            lock (this)
            {
                if (operation == "TraiteDestinataires")
                    Destinataires.AddRange(body.Descendants().Where(e => e.Parent?.Name.LocalName == "destinataires"));
                else
                    Envois.AddRange(body.Descendants().Where(e => e.Parent?.Name.LocalName == "objet"));
            }
            var result = new XElement(XName.Get(operation + "Response", Ns), new XElement(XName.Get(operation + "Result", Ns), true));
            return Message.CreateMessage(version, action + "Response", result.CreateReader());
        }

        public void Dispose()
        {
            try { host.Close(); } catch (Exception) { host.Abort(); }
        }
    }
}
