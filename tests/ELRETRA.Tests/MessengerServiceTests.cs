/*
 * Drives the messenger duplex service through MessengerClient instances, each a session of its own
 * whose callbacks queue up for NextCallback. Tests register names with rush, then check how sends,
 * notices, gush, forcequit and reconnect behave for online and offline names, partly through
 * database rows written directly with SqlServerDatabase. Divide is called through the typed proxy
 * and also with a hand-built SOAP message, whose fault detail is then read as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ELRETRA.EntLibIntegration;
using ELRETRA.Software.Common.SqlServer;
using ELRETRA.Software.Common.Tool;
using ELRETRA.WcfServices.Service.Interface;
using Xunit;

namespace ELRETRA.Tests
{
    public class MessengerServiceTests
    {
        public MessengerServiceTests()
        {
            // xUnit builds a new instance for each test, so every test starts from the same
            // Config.ini.
            TestConfig.WriteConfigIni(TestConfig.StandIn);
        }

        [Fact]
        public void RushRegistersEachNameOnce()
        {
            // more clients online at once than Mono's default service throttle lets in
            List<string> names = Enumerable.Range(0, 12).Select(i => ServiceHosts.UniqueName("rush")).ToList();
            // Each name gets its own session, and all of them stay open until the finally block,
            // so all twelve are online together.
            List<MessengerClient> clients = names.Select(name => new MessengerClient()).ToList();
            try
            {
                for (int i = 0; i < names.Count; i++)
                {
                    // A first rush of a fresh name answers with a list holding only that name.
                    Assert.Equal(new List<string> { names[i] }, clients[i].Channel.rush(names[i], "", ""));
                }

                using (MessengerClient again = new MessengerClient())
                using (MessengerClient admin = new MessengerClient())
                {
                    // A second session that registers a name already taken gets PubNoExits
                    // instead.
                    Assert.Equal(new List<string> { "PubNoExits" }, again.Channel.rush(names[0], "", ""));
                    // Rushing as Administator returns the online names, so each of the twelve
                    // names must appear in it, along with Administator itself.
                    List<string> online = admin.Channel.rush("Administator", "", "");
                    Assert.Subset(new HashSet<string>(online), new HashSet<string>(names));
                    Assert.Contains("Administator", online);
                }
            }
            finally
            {
                // Every session is aborted even when an assertion fails, so none outlives the
                // test.
                clients.ForEach(client => client.Dispose());
            }
        }

        [Fact]
        public void RushChecksPublisherAccountAndMarksMonitorRow()
        {
            string pub = ServiceHosts.UniqueName("pub"), other = ServiceHosts.UniqueName("pub");
            // The password is stored through Security.EncryptDES; only pub gets a wkmonitor row,
            // set to open.
            SqlServerDatabase.OperateData("insert into OT_AccountInfo (pub_no, pub_user_pass) values ('" + pub + "', '" + Security.EncryptDES("secret", "zzxx") + "')");
            // The other name is written only to OT_HistoryAccountInfo.
            SqlServerDatabase.OperateData("insert into OT_HistoryAccountInfo (pub_no, pub_user_pass) values ('" + other + "', '" + Security.EncryptDES("secret", "zzxx") + "')");
            SqlServerDatabase.OperateData("insert into wkmonitor (wkpubno, wkstate) values ('" + pub + "', 'open')");
            using (MessengerClient client = new MessengerClient())
            using (MessengerClient wrong = new MessengerClient())
            {
                // With role publish and a wrong password, rush answers
                // CommandPubNoOrUserPassError, and the name does not go online: a send to it then
                // reports PubNoOnLine.
                Assert.Equal(new List<string> { "CommandPubNoOrUserPassError" }, wrong.Channel.rush(other, "wrong", "publish"));
                Assert.Equal("PubNoOnLine", wrong.Channel.sendmsg("nobody", other, "hello", DateTime.Now));

                // The right password registers pub, and its wkmonitor row is expected to change
                // from open to shut.
                Assert.Equal(new List<string> { pub }, client.Channel.rush(pub, "secret", "publish"));
                Assert.Equal("shut", SqlServerDatabase.ExeSQLdt("select wkstate from wkmonitor where wkpubno = '" + pub + "'").Rows[0]["wkstate"]);
            }
        }

        [Fact]
        public void NoticeReachesEveryRegisteredClient()
        {
            string sender = ServiceHosts.UniqueName("notice"), listener = ServiceHosts.UniqueName("notice");
            using (MessengerClient a = new MessengerClient())
            using (MessengerClient b = new MessengerClient())
            {
                a.Channel.rush(sender, "", "");
                b.Channel.rush(listener, "", "");
                // The sender hears its own notice too; each callback reads "notice", then the
                // sender's registered name, then the message, as bcnotice records it.
                a.Channel.notice("hello all");
                Assert.Equal("notice " + sender + " hello all", a.NextCallback());
                Assert.Equal("notice " + sender + " hello all", b.NextCallback());
            }
        }

        [Fact]
        public void SendsReachOnlineTargetOnly()
        {
            // Each entry calls one send operation with from, to, the text and the current time;
            // its delivery lands in MessengerClient.Record under the same key.
            var sends = new Dictionary<string, Func<IMessenger, string, string, string>>
            {
                { "sendmsg", (c, from, to) => c.sendmsg(from, to, "text", DateTime.Now) },
                { "sendorderfood", (c, from, to) => c.sendorderfood(from, to, "text", DateTime.Now) },
                { "sendwcyreserve", (c, from, to) => c.sendwcyreserve(from, to, "text", DateTime.Now) },
                { "sendvipgift", (c, from, to) => c.sendvipgift(from, to, "text", DateTime.Now) },
                { "sendwxpaynotify", (c, from, to) => c.sendwxpaynotify(from, to, "text", DateTime.Now) },
            };
            string target = ServiceHosts.UniqueName("target");
            using (MessengerClient targetClient = new MessengerClient())
            {
                targetClient.Channel.rush(target, "", "");
                foreach (var send in sends)
                {
                    using (MessengerClient senderClient = new MessengerClient())
                    {
                        IMessenger sender = senderClient.Channel;
                        string name = ServiceHosts.UniqueName("sender");
                        // To an offline name every send answers PubNoOnLine, and sendvipgift puts
                        // a comma in front of it.
                        Assert.Equal(send.Key == "sendvipgift" ? ",PubNoOnLine" : "PubNoOnLine", send.Value(sender, name, "offline"));
                        // From a sender not yet registered, sendmsg answers null, and each of the
                        // others answers the sender's name followed by a fixed suffix.
                        Assert.Equal(send.Key == "sendmsg" ? null : name + "没有登录", send.Value(sender, name, target));

                        sender.rush(name, "", "");
                        // Mono's server never gets a two-way callback's reply, so only the delivery is
                        // checked; the call is left to end at its send timeout
                        Task.Factory.StartNew(() => send.Value(sender, name, target), TaskCreationOptions.LongRunning);
                        // The delivered callback holds the operation, sender, target and text,
                        // plus "now" because calldate is within five minutes of the callback's
                        // clock.
                        Assert.Equal(send.Key + " " + name + " " + target + " text now", targetClient.NextCallback());
                    }
                }
            }
        }

        [Fact]
        public void GushAndForcequitTakeNameOffReconnectPutsItBack()
        {
            string listenerName = ServiceHosts.UniqueName("listener");
            using (MessengerClient target = new MessengerClient())
            using (MessengerClient other = new MessengerClient())
            using (MessengerClient listener = new MessengerClient())
            {
                // The listener stays registered through both rounds so it can hear the notice from
                // the reconnected session.
                listener.Channel.rush(listenerName, "", "");
                foreach (bool force in new[] { false, true })
                {
                    string name = ServiceHosts.UniqueName("quit");
                    target.Channel.rush(name, "", "");
                    // While name is registered, sendmsg from an unregistered sender answers null
                    // rather than PubNoOnLine; the test uses that difference to tell whether name
                    // is online.
                    Assert.Null(other.Channel.sendmsg("unregistered", name, "x", DateTime.Now));
                    if (force)
                    {
                        // only the session that registered the name can force it out
                        using (MessengerClient admin = new MessengerClient())
                        {
                            // forcequit from a session that did not register the name answers
                            // false, and the next sendmsg shows that the name is still online.
                            Assert.False(admin.Channel.forcequit(name));
                        }

                        Assert.Null(other.Channel.sendmsg("unregistered", name, "x", DateTime.Now));
                        Assert.True(target.Channel.forcequit(name));
                    }
                    else
                    {
                        // gush is called from the other session, not from the session that
                        // registered name.
                        other.Channel.gush(name);
                    }

                    // Removal is polled for up to 10 s because it may finish after gush or
                    // forcequit returns.
                    Assert.True(SpinWait.SpinUntil(() => other.Channel.sendmsg("unregistered", name, "x", DateTime.Now) == "PubNoOnLine", TimeSpan.FromSeconds(10)));
                    Assert.Equal(",PubNoOnLine", other.Channel.sendvipgift("unregistered", name, "x", DateTime.Now));
                    // reconnect, run on the other session, binds name to that session, as the null
                    // answer and the notice that follow show.
                    Assert.True(other.Channel.reconnect(name));
                    Assert.Null(other.Channel.sendmsg("unregistered", name, "x", DateTime.Now));
                    Assert.Equal("unregistered没有登录", other.Channel.sendwxpaynotify("unregistered", name, "x", DateTime.Now));

                    // the reconnected session speaks under its name and hears notices again
                    other.Channel.notice("back");
                    Assert.Equal("notice " + name + " back", listener.NextCallback());
                    Assert.Equal("notice " + name + " back", other.NextCallback());
                }
            }
        }

        [Fact]
        public void WxSmsReturnTrue()
        {
            using (MessengerClient client = new MessengerClient())
            {
                // Both calls are expected to answer true for these arbitrary arguments.
                Assert.True(client.Channel.sendwxsms("pub", "mod", "1"));
                Assert.True(client.Channel.validwxsms("pub", "mod", "1"));
            }
        }

        [Fact]
        public void DivideFaultsWithServiceExceptionDetail()
        {
            using (MessengerClient client = new MessengerClient())
            {
                // A division that succeeds goes through the typed proxy.
                Assert.Equal(5, client.Channel.Divide(10, 2));
            }

            // Mono's typed proxy can't parse a typed fault over NetTcpBinding: the fault message is read as sent
            EndpointAddress address = ServiceHosts.Address(typeof(IMessenger));
            // The raw factory is built and opened on a thread of its own through
            // ServiceHosts.OnOwnThread, just as the service hosts are.
            IChannelFactory<IDuplexSessionChannel> factory = ServiceHosts.OnOwnThread(() =>
            {
                IChannelFactory<IDuplexSessionChannel> opened = new NetTcpBinding(SecurityMode.None).BuildChannelFactory<IDuplexSessionChannel>();
                opened.Open();
                return opened;
            });
            IDuplexSessionChannel channel = ServiceHosts.OpenChannel(() => factory.CreateChannel(address));
            XNamespace ns = "http://www.vendor.example/";
            // The body is a Divide request in the contract's namespace with y set to 0, so the
            // service divides by zero.
            XElement body = new XElement(ns + "Divide", new XElement(ns + "x", 1), new XElement(ns + "y", 0));
            Message request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "http://www.vendor.example/IMessenger/Divide", body.CreateReader());
            // A message ID and an anonymous ReplyTo make this a request that expects a reply, and
            // To addresses the messenger endpoint.
            request.Headers.MessageId = new UniqueId();
            request.Headers.ReplyTo = new EndpointAddress(EndpointAddress.AnonymousUri);
            request.Headers.To = address.Uri;
            channel.Send(request);
            // Waits up to 30 s for the reply on the same duplex session; once it arrives, the
            // channel and then the factory are aborted.
            Message reply = channel.Receive(TimeSpan.FromSeconds(30));
            channel.Abort();
            factory.Abort();

            Assert.True(reply.IsFault);
            Assert.Equal("http://www.vendor.example/fault", reply.Headers.Action);
            // The fault body is read as XML, and its single ServiceExceptionDetail element is
            // deserialized with DataContractSerializer.
            XElement detailElement = ((XElement)XNode.ReadFrom(reply.GetReaderAtBodyContents())).Descendants(ns + "ServiceExceptionDetail").Single();
            ServiceExceptionDetail detail = (ServiceExceptionDetail)new DataContractSerializer(typeof(ServiceExceptionDetail)).ReadObject(detailElement.CreateReader());
            // The detail carries the message and the full type name of the DivideByZeroException
            // raised on the service.
            Assert.Equal(new DivideByZeroException().Message, detail.Message);
            Assert.Equal(typeof(DivideByZeroException).FullName, detail.Type);
        }
    }
}
