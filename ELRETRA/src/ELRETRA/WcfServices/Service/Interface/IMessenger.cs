/*
 * Declares a duplex WCF contract: clients call IMessenger over a session, and the service calls
 * back through IMessengerback on the same channel. Most two-way operations declare
 * ServiceExceptionDetail faults, so callers can catch typed faults; one-way operations return
 * nothing and carry no faults. Each operation may start the session, and forcequit ends it. The
 * callback operations mirror the client calls, with an extra user name parameter on the
 * message-sending ones.
 */
namespace ELRETRA.WcfServices.Service.Interface
{
  using System;
  using System.ServiceModel;
  using System.Collections.Generic;

  /// <summary>
  /// SessionMode.Required plus a callback contract means the endpoint needs a binding that supports
  /// both sessions and duplex calls; a binding without sessions fails when the service opens.
  /// </summary>
  [ServiceContract(Namespace = "http://www.vendor.example/", SessionMode = SessionMode.Required, CallbackContract = typeof(IMessengerback))]
  public interface IMessenger
  {
    /// <summary>
    /// An error raised with ServiceExceptionDetail reaches the client as a typed fault with the
    /// shared fault action, not as a generic fault.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    int Divide(int x, int y);

    /// <summary>
    /// One-way: the client returns as soon as the message is sent and never learns whether the
    /// service handled it.
    /// </summary>
    [OperationContract(IsOneWay = true, IsInitiating = true, IsTerminating = false)]
    void notice(string value);

    /// <summary>
    /// Request-reply: the client blocks until the service returns the string or a typed fault; the
    /// four send operations below follow the same shape.
    /// </summary>
    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string sendmsg(string username, string name, string value, DateTime calldate);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string sendorderfood(string username, string name, string value, DateTime calldate);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string sendwcyreserve(string username, string name, string value, DateTime calldate);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string sendvipgift(string username, string name, string value, DateTime calldate);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string sendwxpaynotify(string username, string name, string value, DateTime calldate);

    /// <summary>
    /// Returns a list of strings to the caller; the bcrush callback carries a list with the same
    /// parameters back to clients.
    /// </summary>
    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    List<string> rush(string value,string userpass,string role);

    /// <summary>
    /// One-way like notice, so no reply or fault reaches the caller.
    /// </summary>
    [OperationContract(IsOneWay = true, IsInitiating = true, IsTerminating = false)]
    void gush(string value);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    bool reconnect(string value);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    bool sendwxsms(string pub_no,string aib_mod_id,string aib_process_id);

    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    bool validwxsms(string pub_no, string aib_mod_id, string aib_process_id);

    /// <summary>
    /// IsTerminating ends the session after this reply, so later calls on the same channel fail and
    /// the client needs a new channel.
    /// </summary>
    [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = true)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    bool forcequit(string pub_no);

  }

  /// <summary>
  /// Needs no ServiceContract attribute of its own because it is named as the CallbackContract
  /// above.
  /// </summary>
  public interface IMessengerback
  {
    [OperationContract(IsOneWay = true)]
    void bcnotice(string senderName, string message);

    /// <summary>
    /// Two-way callbacks make the service wait for the client's reply; calling them from inside a
    /// service operation needs a concurrency mode that allows re-entrance.
    /// </summary>
    [OperationContract(IsOneWay = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string bcsendmsg(string username,string senderName, string message,DateTime calldate);

    [OperationContract(IsOneWay = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string bcsendorderfood(string username,string senderName, string message, DateTime calldate);

    [OperationContract(IsOneWay = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string bcsendwcyreserve(string username,string senderName, string message, DateTime calldate);

    [OperationContract(IsOneWay = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string bcsendvipgift(string username,string senderName, string message, DateTime calldate);

    [OperationContract(IsOneWay = false)]
    [FaultContract(typeof(ELRETRA.EntLibIntegration.ServiceExceptionDetail), Action = "http://www.vendor.example/fault")]
    string bcsendwxpaynotify(string username,string senderName, string message, DateTime calldate);

    /// <summary>
    /// One-way, so the service does not wait for any client receiving this callback.
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void bcrush(List<string> name,string userpass,string role);

    [OperationContract(IsOneWay = true)]
    void bcgush(string name);
  }
}
