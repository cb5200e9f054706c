/*
 * Generic WCF contract for anchor-based synchronization. The byte[] returned by GetAnchor is the
 * same type GetItemChanges takes, and Insert returns a TContract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using JaSyncProviderServices.Contract.Data;
using TorleZa.JaModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IDataProvider<TContract> : IBaseDataProvider
    {
        [OperationContract]
        List<TContract> GetItemChanges(byte[] anchor);

        [OperationContract]
        byte[] GetAnchor();

        [OperationContract]
        TContract Insert(TContract dataToInsert);
    }
}
