/*
 * Turns any exception that an operation lets out, unless it is already a FaultException, into a
 * fault that carries ServiceExceptionDetail. WCF calls ApplyDispatchBehavior when the host opens.
 * It picks the fault action from the contracts and registers this same instance as the error
 * handler on every channel dispatcher. After that, WCF calls ProvideFault to build each reply and
 * HandleError for each error, and both rely on the faultAction stored there.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ELRETRA.EntLibIntegration
{
    /// <summary>
    /// 异常处理服务行为: an exception that an operation lets out goes back as a
    /// FaultException&lt;ServiceExceptionDetail&gt; with the fault action its FaultContracts name
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExceptionHandlingBehaviorAttribute : Attribute, IServiceBehavior, IErrorHandler
    {
        private string faultAction;

        public ExceptionHandlingBehaviorAttribute(string exceptionPolicyName)
        {
            ExceptionPolicyName = exceptionPolicyName;
        }

        public string ExceptionPolicyName { get; private set; }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // This takes the action of the first fault contract on any endpoint whose detail type
            // is ServiceExceptionDetail, and that one action serves every operation. It stays null
            // when no operation declares such a fault.
            faultAction = serviceDescription.Endpoints.SelectMany(e => e.Contract.Operations).SelectMany(o => o.Faults)
                .Where(f => f.DetailType == typeof(ServiceExceptionDetail)).Select(f => f.Action).FirstOrDefault();
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            // Returning true tells WCF the error has been dealt with, so the session and instance
            // context are not aborted.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // FaultExceptions, typed ones included, keep the fault that WCF has already built.
            if (error is FaultException)
            {
                return;
            }

            FaultException<ServiceExceptionDetail> faultException = new FaultException<ServiceExceptionDetail>(new ServiceExceptionDetail(error), error.Message);
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultAction);
        }
    }
}
