using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ELRETRA.WcfServices.Service.Interface;
using Xunit;

namespace ELRETRA.Tests
{
    /// <summary>
    /// The program's services, opened once by its own opening method
    /// </summary>
    static class ServiceHosts
    {
        static readonly List<ServiceHost> hosts = OnOwnThread(Program.OpenHosts);

        /// <summary>
        /// Mono's NetTcpBinding opens each channel factory and listener inside a TransactionScope that
        /// it never leaves; opened on a thread of its own, as the program's Main is, that ambient
        /// transaction reaches no test's SQL. The thread also keeps xUnit's synchronization context
        /// away from the services.
        /// </summary>
        public static T OnOwnThread<T>(Func<T> open)
        {
            return Task.Factory.StartNew(open, TaskCreationOptions.LongRunning).Result;
        }

        /// <summary>
        /// Creates a client channel and opens it, each on a thread of its own. Mono's listener drops a
        /// connection that it takes while it closes another session's channel (it reads that disposed
        /// socket's RemoteEndPoint), and a Mono client then waits for its preamble's answer with no
        /// timeout: an open that has not ended in 10 s is given up and tried on a new connection.
        /// </summary>
        public static T OpenChannel<T>(Func<T> create)
        {
            for (int attempt = 1; ; attempt++)
            {
                T channel = OnOwnThread(create);
                Task open = Task.Factory.StartNew(((ICommunicationObject)channel).Open, TaskCreationOptions.LongRunning);
                try
                {
                    if (open.Wait(TimeSpan.FromSeconds(10)))
                    {
                        return channel;
                    }
                }
                catch (AggregateException) when (attempt < 3)
                {
                }

                ((ICommunicationObject)channel).Abort();
                Assert.True(attempt < 3, "the service took no session");
            }
        }

        public static EndpointAddress Address(Type contract)
        {
            return hosts.SelectMany(h => h.Description.Endpoints).First(e => e.Contract.ContractType == contract).Address;
        }

        public static string UniqueName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }

    /// <summary>
    /// A duplex client of the messenger whose callbacks record what they get
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class MessengerClient : IMessengerback, IDisposable
    {
        readonly BlockingCollection<string> received = new BlockingCollection<string>();
        public readonly IMessenger Channel;

        public MessengerClient()
        {
            Channel = ServiceHosts.OpenChannel(() => new DuplexChannelFactory<IMessenger>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), ServiceHosts.Address(typeof(IMessenger))).CreateChannel());
        }

        public string NextCallback()
        {
            string callback;
            Assert.True(received.TryTake(out callback, TimeSpan.FromSeconds(30)), "no callback arrived");
            return callback;
        }

        public void bcnotice(string senderName, string message) { received.Add("notice " + senderName + " " + message); }
        public string bcsendmsg(string username, string senderName, string message, DateTime calldate) { return Record("sendmsg", username, senderName, message, calldate); }
        public string bcsendorderfood(string username, string senderName, string message, DateTime calldate) { return Record("sendorderfood", username, senderName, message, calldate); }
        public string bcsendwcyreserve(string username, string senderName, string message, DateTime calldate) { return Record("sendwcyreserve", username, senderName, message, calldate); }
        public string bcsendvipgift(string username, string senderName, string message, DateTime calldate) { return Record("sendvipgift", username, senderName, message, calldate); }
        public string bcsendwxpaynotify(string username, string senderName, string message, DateTime calldate) { return Record("sendwxpaynotify", username, senderName, message, calldate); }
        public void bcrush(List<string> name, string userpass, string role) { }
        public void bcgush(string name) { }

        string Record(string operation, string username, string senderName, string message, DateTime calldate)
        {
            string date = Math.Abs((DateTime.Now - calldate).TotalMinutes) < 5 ? "now" : calldate.ToString();
            received.Add(operation + " " + username + " " + senderName + " " + message + " " + date);
            return "received";
        }

        public void Dispose()
        {
            // a Mono duplex client's Close() hangs; Abort() returns
            ((ICommunicationObject)Channel).Abort();
        }
    }
}
