/*
 * Session-required WCF contract with status callbacks; every operation comes from
 * ISyncDataServiceSpecificCabinet.
 */
namespace CYVORIA.Contract
{
    using System.ServiceModel;

    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITaskStatusCallback))]
    public interface IAppointementSync : ISyncDataServiceSpecificCabinet
    {
    }
}
