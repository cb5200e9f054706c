/*
 * Session-based token manager contract, shaped like the sync service with Open, Close and IsAlive.
 */
namespace CYVORIA.Contract
{
    using System.ServiceModel;

    using CYVORIA.Contract.Data;

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ITokenManagerService
    {
        /// <summary>
        /// Both initiating and terminating, so a credential reset is a complete request-reply
        /// session in one call.
        /// </summary>
        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = true)]
        OpenReturn ResetCreditential(string login, string psw,bool bDontForget);


        /// <summary>
        /// Open Token manager.
        /// </summary>
        /// <returns></returns>
        [OperationContract(IsInitiating = true)]
        OpenReturn Open();

        /// <summary>
        /// Close Token Manager
        /// </summary>
        [OperationContract(IsOneWay = true, IsInitiating = true, IsTerminating = true)]
        void Close();


        [OperationContract(IsInitiating = false)]
        bool IsAlive();
    }
}
