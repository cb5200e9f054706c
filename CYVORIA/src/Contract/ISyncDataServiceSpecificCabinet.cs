/*
 * Adds to the base sync session a synchronization limited to one doctor's cabinet.
 */
namespace CYVORIA.Contract
{
    using System.ServiceModel;

    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ISyncDataServiceSpecificCabinet : IBaseSyncDataService
    {
        [OperationContract(IsInitiating = false)]
        bool SynchronizeOnlyForPrat(int nCyvelixDoctorCabId);
    }
}
