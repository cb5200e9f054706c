/*
 * WCF contract for opening times over OpeningTimeDataContract. It pairs external-id lookup with
 * int-keyed update/delete/get, and offers change and anchor calls whose doctor filter defaults to
 * -1.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JaSyncProviderServices.Contract.Data;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IOpeningTimeDataProvider : IDataProvider<OpeningTimeDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nId, OpeningTimeDataContract withOpeningTime);

        [OperationContract]
        bool Delete(int nId);

        [OperationContract]
        OpeningTimeDataContract Get(int nId);

        [OperationContract]
        List<OpeningTimeDataContract> GetOpeningTimeChange(byte[] anchor, int nDoctorFilter = -1);
        [OperationContract]
        byte[] GetOpeningTimeAnchor(int nnDoctorFilter = -1);
    }
    }
