/*
 * Declares the service contract for a single operation: a JSON POST at /Payment_Status that binds
 * the body to a Flag_Req and returns a string.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;

namespace PaymentStatus
{
    [ServiceContract]
    public interface IService1
    {

        [OperationContract]
        [WebInvoke(UriTemplate = "/Payment_Status", RequestFormat = WebMessageFormat.Json,
                                   ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        String Flag_Service(Flag_Req request);
    }
}
