/*
 * WCF contract for patients over PatientDataContract. It has external-id lookup and int-keyed
 * update/delete/get, but no doctor-filtered change or anchor calls.
 */
using System;
using JaSyncProviderServices.Contract.Data;
using System.ServiceModel;
using TorleZa.JaModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IPatientDataProvider : IDataProvider<PatientDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nPatientId, PatientDataContract withPatient);
        [OperationContract]
        bool Delete(int nPatientId);
        [OperationContract]
        PatientDataContract Get(int Id);
    }
}
