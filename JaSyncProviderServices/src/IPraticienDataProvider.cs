/*
 * WCF contract for practitioners over PraticienDataContract. It offers external-id lookup plus
 * int-keyed update, delete and get, and no doctor-filtered variants.
 */
using System;
using JaSyncProviderServices.Contract.Data;
using System.ServiceModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IPraticienDataProvider : IDataProvider<PraticienDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nPraticienId, PraticienDataContract withPatient);
        [OperationContract]
        bool Delete(int nPraticienId);
        [OperationContract]
        PraticienDataContract Get(int Id);
    }
}
