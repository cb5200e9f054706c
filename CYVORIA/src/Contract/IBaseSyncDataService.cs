/*
 * Session-based sync service contract: Open starts a session. Synchronize and IsAlive are
 * non-initiating, so they need an open session first. Close is one-way and ends the session.
 */
namespace CYVORIA.Contract
{
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using CYVORIA.Contract.Data;

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IBaseSyncDataService
    {
        /// <summary>
        /// Open sync service.
        /// </summary>
        /// <returns></returns>
        [OperationContract(IsInitiating = true)]
        OpenReturn Open(string path = null,string login = null, string psw = null);

        /// <summary>
        /// Close sync service.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = true, IsTerminating = true)]
        void Close();

        /// <summary>
        ///  Synchronize service.
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = false)]
        Task Synchronize();

        [OperationContract(IsInitiating = false)]
        bool IsAlive();
    }
}
