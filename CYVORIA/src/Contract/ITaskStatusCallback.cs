/*
 * One-way callback through which services push StatusArg progress to clients.
 */
namespace CYVORIA.Contract
{
    using System.ServiceModel;

    using CYVORIA.Contract.Data;

    public interface ITaskStatusCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnStatus(StatusArg arg);
    }
}
