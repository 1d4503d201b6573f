using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using ELRETRA.ImageTransfer.Service;
using ELRETRA.WcfServices.Service;

namespace ELRETRA
{
    /// <summary>
    /// 服务程序: hosts the messenger and the picture service from App.config
    /// </summary>
    public class Program
    {
        static void Main()
        {
            List<ServiceHost> hosts = OpenHosts();
            foreach (ServiceEndpoint endpoint in hosts.SelectMany(h => h.Description.Endpoints))
            {
                Console.WriteLine("{0} listens on {1}", endpoint.Contract.Name, endpoint.Address);
            }

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            hosts.ForEach(h => h.Close());
        }

        /// <summary>
        /// Opens a ServiceHost for each service; the service class's IServiceBehavior attributes
        /// join the host's behaviors where the runtime has not added them (Mono adds only
        /// [ServiceBehavior])
        /// </summary>
        public static List<ServiceHost> OpenHosts()
        {
            List<ServiceHost> hosts = new List<ServiceHost>();
            foreach (Type serviceType in new[] { typeof(MessengerService), typeof(ImageTransferService) })
            {
                ServiceHost host = new ServiceHost(serviceType);
                foreach (IServiceBehavior behavior in serviceType.GetCustomAttributes(true).OfType<IServiceBehavior>())
                {
                    if (!host.Description.Behaviors.Contains(behavior.GetType()))
                    {
                        host.Description.Behaviors.Add(behavior);
                    }
                }

                host.Open();
                hosts.Add(host);
            }

            return hosts;
        }
    }
}
