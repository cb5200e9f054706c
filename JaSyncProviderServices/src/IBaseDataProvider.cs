/*
 * Root WCF contract that the shown provider interfaces all inherit, exposing an authentication
 * check and a model-type string.
 */
using System;
using JaSyncProviderServices.Contract.Data;
using TorleZa.JaModel;
using System.ServiceModel;

namespace JaSyncProviderServices
{
    [ServiceContract]
    public interface IBaseDataProvider
    {
        [OperationContract]
        bool IsAuthentified();

        [OperationContract]
        String GetModelType();
    }
}
