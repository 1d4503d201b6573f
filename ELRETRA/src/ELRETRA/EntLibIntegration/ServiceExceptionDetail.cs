using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ELRETRA.EntLibIntegration
{
    /// <summary>
    /// 服务异常明细, the fault detail of the FaultContracts
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/")]
    public class ServiceExceptionDetail : ExceptionDetail
    {
        public ServiceExceptionDetail(Exception exception)
            : base(exception)
        {
        }
    }
}
