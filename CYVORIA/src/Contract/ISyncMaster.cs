/*
 * HTTP GET endpoints that trigger synchronization runs. Each takes login and password from the log
 * and psw query parameters and returns a bool.
 */
namespace CYVORIA.Contract
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract]
    public interface ISyncMaster
    {
        /// <summary>
        /// Synchronize all
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Synchronise/?log={login}&psw={psw}")]

        bool Synchronize(string login, string psw);
        /// <summary>
        /// Synchronize patients
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Synchronise/Patients/?log={login}&psw={psw}")]

        bool SynchronizePatients(string login, string psw);
        /// <summary>
        /// Synchronize appointements
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Synchronise/Appointements/?log={login}&psw={psw}")]
        bool SynchronizeAppointements(string login, string psw);

        /// <summary>
        /// The doctor identifier arrives as a string path segment before the query string, unlike
        /// the integer in the session contract.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/Synchronise/Appointements/{nCyvelixCabDoctor}/?log={login}&psw={psw}")]
        bool SynchronizeAppointementsOnlyForPrat(string nCyvelixCabDoctor, string login, string psw);
    }
}
