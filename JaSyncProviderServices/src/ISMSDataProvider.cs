/*
 * WCF contract for SMS items over SmsDataContract. It offers external-id lookup returning an int
 * id, and int-keyed update, delete and get.
 */
using System;
using JaSyncProviderServices.Contract.Data;
using System.ServiceModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface ISMSDataProvider : IDataProvider<SmsDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nId, SmsDataContract withDataContract);
        [OperationContract]
        bool Delete(int nId);
        [OperationContract]
        SmsDataContract Get(int Id);
    }
}
