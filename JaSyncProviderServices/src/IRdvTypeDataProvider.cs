/*
 * WCF contract for appointment types, carried as ActeDataContract. It offers external-id lookup,
 * int-keyed update/delete/get, and change and anchor calls with a doctor filter defaulting to -1.
 */
using System;
using System.Collections.Generic;
using JaSyncProviderServices.Contract.Data;
using System.ServiceModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IRdvTypeDataProvider : IDataProvider<ActeDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nRdvTypeId, ActeDataContract withRdvType);
        [OperationContract]
        bool Delete(int nRdvTypeId);
        [OperationContract]
        ActeDataContract Get(int Id);

        [OperationContract]
        List<ActeDataContract> GetRdvTypeChange(byte[] anchor, int nDoctorFilter = -1);
        [OperationContract]
        byte[] GetRdvTypeAnchor(int nnDoctorFilter = -1);

    }
}
