/*
 * WCF contract for extra working time entries, built on ExtraWorkTimeDataContract. Contains
 * reports a match by external id through an out int id, which the int-keyed Update, Delete and Get
 * calls then take.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JaSyncProviderServices.Contract.Data;
using TorleZa.JaModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IExtraWorkingTimeDataProvider : IDataProvider<ExtraWorkTimeDataContract>
    {
        [OperationContract]
        bool Contains(System.String strExternalID, out int Id);

        [OperationContract]
        bool Update(int nId, ExtraWorkTimeDataContract withExtTime);

        [OperationContract]
        bool Delete(int nId);

        [OperationContract]
        ExtraWorkTimeDataContract Get(int nId);

        /// <summary>
        /// Doctor-filtered variant of the inherited change query. Its filter defaults to -1, as
        /// does the one on the matching anchor call.
        /// </summary>
        [OperationContract]
        List<ExtraWorkTimeDataContract> GetExtraWorkTimeChange(byte[] anchor, int nDoctorFilter = -1);
        [OperationContract]
        byte[] GetExtraWorkTimeAnchor(int nnDoctorFilter = -1);

    }
}
