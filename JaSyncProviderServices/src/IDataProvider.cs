using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using JaSyncProviderServices.Contract.Data;
using TorleZa.JaModel;

namespace JaSyncProviderServices
{
    /// <summary>
    /// Generic change-tracking contract; clients send back the anchor from GetAnchor to get later
    /// changes.
    /// </summary>
    [ServiceContract]
    public interface IDataProvider<BaseModel> : IBaseDataProvider
    {
        [OperationContract]
        List<BaseModel> GetItemChanges(byte[] anchor);

        [OperationContract]
        byte[] GetAnchor();

        /// <summary>
        /// Returns the inserted item as the provider stored it.
        /// </summary>
        [OperationContract]
        BaseModel Insert(BaseModel dataToInsert);
    }
}
