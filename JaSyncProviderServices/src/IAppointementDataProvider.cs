/*
 * WCF service contract for appointments, typed directly on Appointement rather than a data
 * contract. It adds lookup by external id, int-keyed update/delete/get, and doctor-filtered change
 * and anchor calls whose filter defaults to -1.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using JaSyncProviderServices.Contract.Data;
using System.Collections.Generic;
namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IAppointementDataProvider : IDataProvider<Appointement>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nId, Appointement withAppointement);

        [OperationContract]
        bool Delete(int nId);

        [OperationContract]
        Appointement Get(int nId);

        /// <summary>
        /// Same anchor-based change query as GetItemChanges, with an extra doctor filter parameter.
        /// </summary>
        [OperationContract]
        List<Appointement> GetAppointementChange(byte[] anchor, int nDoctorFilter = -1);
        [OperationContract]
        byte[] GetAppointementAnchor(int nnDoctorFilter = -1);
    }
}
