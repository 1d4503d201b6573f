/*
 * Duplex WCF service in which each session registers a client name and then relays messages to
 * other registered clients through their callback channels. rush checks a publisher login against
 * two account tables, stores the name in the instance, subscribes the instance to two static
 * events and adds its forwarding methods under that name to five static sorted lists. It then
 * hooks the end of the operation and the closing of the channel. The send operations look up the
 * target name in one list and invoke the stored delegate, which calls that target session's
 * callback and returns the client's reply. Channel_Closing, gush and forcequit take names off the
 * lists, reconnect puts them back, and monitor rows are written for names whose length is not 32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELRETRA.WcfServices.Service.Interface;
using ELRETRA.WcfServices.Service;
using System.ServiceModel;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using ELRETRA.EntLibIntegration;
using WXModel;
using WXDAL;
using ELRETRA.Software.Common.Tool;

namespace ELRETRA.WcfServices.Service
{
    //=============================================
    /// <remarks>
    /// 微信服务类。
    /// </remarks>
    //===============================================
    //采用每会话服务模式
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ExceptionHandlingBehavior("service policy")]
    public class MessengerService : IMessenger
    {
        /// <summary>
        /// Each delegate type matches one bc*Function instance method. Storing those methods in the
        /// static lists keeps the owning instance and its callback channel reachable from every
        /// other session.
        /// </summary>
        private delegate string usersendmsg(string username, string name, string content, DateTime calldate);
        private delegate string usersendorderfood(string username, string name, string content, DateTime calldate);
        private delegate string usersendwcyreserve(string username, string name, string content, DateTime calldate);
        private delegate string usersendvipgift(string username, string name, string content, DateTime calldate);
        private delegate string usersendwxpaynotify(string username, string name, string content, DateTime calldate);
        /// <summary>
        /// Signature of the broadcast handlers subscribed through bcnoticeEvent and bcrushEvent.
        /// </summary>
        private delegate void usernotice(string name, string content);
        private delegate void userrush(List<string> username, string userpass, string role);

        private delegate void Channel_OpeningHandler(object sender, EventArgs e);//声明
        private delegate void Channel_ClosingHandler(object sender, EventArgs e);

        /// <summary>
        /// Stays null until rush or reconnect sets it. Channel_Opened, Channel_Closing and
        /// forcequit all key off this value.
        /// </summary>
        private string Name;
        /// <summary>
        /// Captured once in the constructor. Under PerSession it is the callback channel of the
        /// client that owns this session.
        /// </summary>
        private IMessengerback msgback;
        /// <summary>
        /// Static, so shared by all sessions. Each registered instance adds its own handler, and
        /// raising the event calls every subscribed client's callback.
        /// </summary>
        private static event userrush bcrushEvent;
        private static event usernotice bcnoticeEvent;
        /// <summary>
        /// Static and keyed by client name. SortedList.Add throws on a duplicate key, so rush
        /// rejects known names first and reconnect adds only missing ones. Writes are locked on the
        /// list itself.
        /// </summary>
        private static SortedList<string, usersendmsg> ProxyList = new SortedList<string, usersendmsg>();
        /// <summary>
        /// Filled alongside ProxyList by rush and reconnect under the same name. Each of these four
        /// lists routes one kind of message to the matching callback method.
        /// </summary>
        private static SortedList<string, usersendorderfood> ProxyOrderFoodList = new SortedList<string, usersendorderfood>();
        private static SortedList<string, usersendwcyreserve> ProxyWcyReserveList = new SortedList<string, usersendwcyreserve>();
        private static SortedList<string, usersendvipgift> ProxyVipGiftList = new SortedList<string, usersendvipgift>();
        private static SortedList<string, usersendwxpaynotify> ProxyWxPayNotifyList = new SortedList<string, usersendwxpaynotify>();


        //===========MessengerService构造函数 Start=============
        /// <summary>
        /// MessengerService构造函数
        /// </summary>
        //===============================================
        public MessengerService()
        {
            // The instance is created while the session's first operation is being dispatched, so
            // OperationContext.Current is available here. GetCallbackChannel requires the contract
            // to be duplex.
            msgback = OperationContext.Current.GetCallbackChannel<IMessengerback>();
        }
        //===========MessengerService构造函数 End===============

        //===========服务方法 Start=============
        //===============================================

        //===========计算除法 Start=============
        /// <summary>
        /// 计算除法
        /// </summary>
        /// <param name="x">等式左边的值</param>
        /// <param name="y">等式右边的值</param>
        /// <returns>等式中左边与右边相除的结果值</returns>
        //===============================================
        public int Divide(int x, int y)
        {
            // Integer division truncates toward zero, e.g. 7/2 is 3 and -7/2 is -3. y = 0 throws
            // DivideByZeroException, which is not caught here and reaches the class's
            // exception-handling behavior.
            return x / y;
        }
        //===========计算除法 End===============

        //===========通知客户端 Start=============
        /// <summary>
        /// 通知客户端
        /// </summary>
        /// <param name="value">通知信息内容</param>
        //===============================================
        public void notice(string value)
        {
            try
            {
                // The event is null when no session has subscribed.
                if (bcnoticeEvent != null)
                {
                    // Every subscribed session's client receives this session's Name together with
                    // value. Each handler catches its own callback failure, so one dead client
                    // does not stop the rest.
                    bcnoticeEvent(Name, value);
                }
            }
            catch (Exception ex)
            {

            }
        }
        //===========发送消息到消息面板 Start=============

        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">发送的目标人名称</param>
        /// <param name="value">发送的消息</param>
        //===============================================
        public string sendmsg(string username, string name, string value, DateTime calldate)
        {
            try
            {
                // The target must be registered: an unknown target gives "PubNoOnLine", an
                // unregistered sender gives null, and otherwise the result is the target client's
                // reply.
                if (!ProxyList.Keys.Contains(name))
                {
                    return "PubNoOnLine";
                }
                if (!ProxyList.Keys.Contains(username))
                {
                    return null;
                }
                // The stored delegate is bcsendmsgFunction bound to the target's instance, so the
                // call goes out on the target's callback channel, not the caller's.
                return ProxyList[name](username, name, value, calldate);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //===========发送消息到消息面板 End===============

        //===========发送菜式消息到消息面板 Start=============

        /// <summary>
        /// 发送菜式消息到消息面板
        /// </summary>
        /// <param name="name">发送的目标人名称</param>
        /// <param name="value">发送的消息</param>
        //===============================================
        public string sendorderfood(string username, string name, string value, DateTime calldate)
        {
            try
            {
                // Same lookup as sendmsg, but an unregistered sender gets the sender name followed
                // by a fixed not-logged-in message instead of null.
                if (!ProxyOrderFoodList.Keys.Contains(name))
                {
                    return "PubNoOnLine";
                }
                if (!ProxyOrderFoodList.Keys.Contains(username))
                {
                    return username + "没有登录";
                }
                return ProxyOrderFoodList[name](username, name, value, calldate);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //===========发送桌台预约消息到消息面板 Start=============

        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">发送的目标人名称</param>
        /// <param name="value">发送的消息</param>
        //===============================================
        public string sendwcyreserve(string username, string name, string value, DateTime calldate)
        {
            try
            {
                // Table-reservation variant of the same check-then-invoke pattern, using its own
                // list.
                if (!ProxyWcyReserveList.Keys.Contains(name))
                {
                    return "PubNoOnLine";
                }
                if (!ProxyWcyReserveList.Keys.Contains(username))
                {
                    return username + "没有登录";
                }
                return ProxyWcyReserveList[name](username, name, value, calldate);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //===========发送消息到消息面板 End===============

        //===========发送会员消息到消息面板 Start=============

        /// <summary>
        /// 发送会员消息到消息面板
        /// </summary>
        /// <param name="name">发送的目标公众号名称</param>
        /// <param name="value">发送的消息</param>
        //===============================================
        public string sendvipgift(string username, string name, string value, DateTime calldate)
        {
            try
            {
                // Unlike the other send operations, the offline marker returned here begins with a
                // comma.
                if (!ProxyVipGiftList.Keys.Contains(name))
                {
                    return ",PubNoOnLine";
                }
                if (!ProxyVipGiftList.Keys.Contains(username))
                {
                    return username + "没有登录";
                }
                return ProxyVipGiftList[name](username, name, value, calldate);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //===========发送会员消息到消息面板 End===============

        //===========发送微信支付通知消息到消息面板 Start=============

        /// <summary>
        /// 发送微信支付通知消息到消息面板
        /// </summary>
        /// <param name="name">发送的目标公众号名称</param>
        /// <param name="value">发送的消息</param>
        //===============================================
        public string sendwxpaynotify(string username, string name, string value, DateTime calldate)
        {
            try
            {
                // Pay-notification variant. An exception from the delegate becomes null, but the
                // forwarding methods already catch callback failures themselves.
                if (!ProxyWxPayNotifyList.Keys.Contains(name))
                {
                    return "PubNoOnLine";
                }
                if (!ProxyWxPayNotifyList.Keys.Contains(username))
                {
                    return username + "没有登录";
                }
                return ProxyWxPayNotifyList[name](username, name, value, calldate);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //===========发送微信支付通知消息到消息面板 End===============

        //===========刷新客户端 Start=============
        /// <summary>
        /// 刷新客户端
        /// </summary>
        /// <param name="value">客户端界面刷新信息</param>
        //===============================================
        public List<string> rush(string value,string userpass,string role)
        {
            try
            {
                List<string> li = new List<string>();
                // Only the "publish" role is checked against the database. Any other role skips
                // straight to registration.
                if (role == "publish")
                {
                    // Doubling single quotes lets the name sit inside a SQL string literal. The
                    // password is encrypted with Security.EncryptDES and the key given here, so
                    // the stored column must hold the same encoding.
                    string safeValue = (value ?? "").Replace("'", "''");
                    string str = "select count(1) from OT_AccountInfo where pub_no='" + safeValue + "' and pub_user_pass='" + Security.EncryptDES(userpass, "zzxx") + "'";
                    string str1 = "select count(1) from OT_HistoryAccountInfo where pub_no='" + safeValue + "' and pub_user_pass='" + Security.EncryptDES(userpass, "zzxx") + "'";

                    // Login fails only when DBHelper.IsRead returns false for both the
                    // current-account and the history-account query.
                    if (!DBHelper.IsRead(str) && !DBHelper.IsRead(str1))
                    {
                        return new List<string> {"CommandPubNoOrUserPassError" };
                    }
                    // For a publisher name that is not 32 characters long and not yet registered,
                    // a "shut" monitor row is written first; Channel_Opened writes "open" later. A
                    // null value passes the quoting above but throws at value.Length, ending in
                    // CommandError.
                    if (value.Length != 32 && !ProxyList.Keys.Contains(value))
                    {
                        wkmonitorEntity wkm = new wkmonitorEntity();
                        MEClientMonitorService cms = new MEClientMonitorService();
                        wkm.wkpubno = value;
                        wkm.wkstate = "shut";
                        wkm.wklogintime = DateTime.Now;
                        wkm.wkonlinetime = DateTime.Now;
                        wkm.wkcom = "";
                        cms.UpdatePubbind(wkm);
                    }
                }

                // A name already in ProxyList is refused before anything is subscribed, so the
                // existing registration is left as it is.
                if (ProxyList.Keys.Contains(value))
                {
                    return new List<string> { "PubNoExits" };
                }

                // Name is set before the handlers are subscribed so that Channel_Opened and
                // Channel_Closing see it.
                Name = value;
                bcnoticeEvent += bcnoticeEventFunction;
                bcrushEvent += bcrushEventFunction;
                // Each list gets this instance's forwarding method under the same name. Other
                // sessions reach this client only through these entries.
                lock (ProxyList)
                {
                    ProxyList.Add(value, bcsendmsgFunction);
                }

                lock (ProxyOrderFoodList)
                {
                    ProxyOrderFoodList.Add(value, bcsendorderfoodFunction);
                }

                lock (ProxyWcyReserveList)
                {
                    ProxyWcyReserveList.Add(value, bcsendwcyreserveFunction);
                }
                lock (ProxyVipGiftList)
                {
                    ProxyVipGiftList.Add(value, bcsendvipgiftFunction); 
                }
                lock (ProxyWxPayNotifyList)
                {
                    ProxyWxPayNotifyList.Add(value, bcsendwxpaynotifyFunction);
                }
                // OperationCompleted fires after this rush call finishes, so the "open" row
                // follows the registration. The Closing handler removes the registration when the
                // session channel closes.
                OperationContext.Current.OperationCompleted += new EventHandler(Channel_Opened);
                OperationContext.Current.Channel.Closing += new EventHandler(Channel_Closing);

                // The exact name "Administator" receives every registered name in sorted key
                // order; any other caller gets a one-item list with its own name.
                if (value == "Administator")
                {
                    return ProxyList.Keys.ToList<string>();
                }
                else
                {
                    li.Add(value);
                    return li;
                }
            }
            catch (Exception ex)
            {
                return new List<string> { "CommandError" };
            }
        }
        //===========刷新客户端 End===============

        //===========强制客户端退出 Start=============
        /// <summary>
        /// 强制客户端退出
        /// </summary>
        /// <param name="name">客户端名称</param>
        //===============================================
        public void gush(string name)
        {
            try
            {
                if (ProxyList.Keys.Contains(name))
                {
                    // Target is the instance whose bcsendmsgFunction was stored under name, so the
                    // unsubscribing below removes that session's handlers, not the caller's. The
                    // target's channel itself is left open.
                    MessengerService target = (MessengerService)ProxyList[name].Target;
                    bcrushEvent -= target.bcrushEventFunction;
                    bcnoticeEvent -= target.bcnoticeEventFunction;
                    lock (ProxyList)
                    {
                        ProxyList.Remove(name);
                    }
                }

                // Each list is checked on its own, so a name missing from some lists is skipped
                // there without error.
                if (ProxyOrderFoodList.Keys.Contains(name))
                {
                    lock (ProxyOrderFoodList)
                    {
                        ProxyOrderFoodList.Remove(name);
                    }
                }


                if (ProxyWcyReserveList.Keys.Contains(name))
                {
                    lock (ProxyWcyReserveList)
                    {
                        ProxyWcyReserveList.Remove(name);
                    }
                }


                if (ProxyVipGiftList.Keys.Contains(name))
                {
                    lock (ProxyVipGiftList)
                    {
                        ProxyVipGiftList.Remove(name);
                    }
                }

                if (ProxyWxPayNotifyList.Keys.Contains(name))
                {
                    lock (ProxyWxPayNotifyList)
                    {
                        ProxyWxPayNotifyList.Remove(name);
                    }
                }


            }
            catch (Exception ex)
            {
            }
        }
        //===========强制客户端退出 End===============

        //===========会话重连 Start=============
        /// <summary>
        /// 会话重连
        /// </summary>
        /// <param name="value">会话所传输值</param>
        //===============================================
        public bool reconnect(string value)
        {
            // Re-registers without a password check and without refusing known names. It only
            // fills in missing entries, so an entry stored under this name by another instance
            // stays in place.
            try
            {
                Name = value;
                // Unlike rush, this does not hook OperationCompleted, so no "open" monitor row is
                // written on reconnect.
                OperationContext.Current.Channel.Closing += new EventHandler(Channel_Closing);

                // Delegate equality compares both target and method, so a new delegate to this
                // instance's handler matches one already subscribed, and the handler is not added
                // twice.
                if (bcnoticeEvent == null || !bcnoticeEvent.GetInvocationList().Contains(new usernotice(bcnoticeEventFunction)))
                {
                    bcnoticeEvent += bcnoticeEventFunction;
                }
                if (bcrushEvent == null || !bcrushEvent.GetInvocationList().Contains(new userrush(bcrushEventFunction)))
                {
                    bcrushEvent += bcrushEventFunction;
                }
                // Add runs only for missing keys, which avoids the duplicate-key exception from
                // SortedList.
                if (!ProxyList.Keys.Contains(value))
                {
                    lock (ProxyList)
                    {
                        ProxyList.Add(value, bcsendmsgFunction);
                    }
                }

                if (!ProxyOrderFoodList.Keys.Contains(value))
                {
                    lock (ProxyOrderFoodList)
                    {
                        ProxyOrderFoodList.Add(value, bcsendorderfoodFunction);
                    }
                }

                if (!ProxyWcyReserveList.Keys.Contains(value))
                {
                    lock (ProxyWcyReserveList)
                    {
                        ProxyWcyReserveList.Add(value, bcsendwcyreserveFunction);
                    }
                }

                if (!ProxyVipGiftList.Keys.Contains(value))
                {
                    lock (ProxyVipGiftList)
                    {
                        ProxyVipGiftList.Add(value, bcsendvipgiftFunction);
                    }
                }

                if (!ProxyWxPayNotifyList.Keys.Contains(value))
                {
                    lock (ProxyWxPayNotifyList)
                    {
                        ProxyWxPayNotifyList.Add(value, bcsendwxpaynotifyFunction);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        //===========会话重连 End===============



        //===========发送微信的短消息 Start=============
        /// <summary>
        /// 发送微信的短消息
        /// </summary>
        /// <param name="pub_no">公众号</param>
        /// <param name="aib_mod_id">模块号</param>
        /// <param name="aib_process_id">数据主键</param>
        //===============================================
        public bool sendwxsms(string pub_no, string aib_mod_id, string aib_process_id)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        //===========发送微信的短消息 End===============

        //===========验证微信的短消息 Start=============
        /// <summary>
        /// 验证微信的短消息
        /// </summary>
        /// <param name="pub_no">公众号</param>
        /// <param name="aib_mod_id">模块号</param>
        /// <param name="aib_process_id">数据主键</param>
        //===============================================
        public bool validwxsms(string pub_no, string aib_mod_id, string aib_process_id)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        //===========验证微信的短消息 End===============


        //===========强制退出 Start=============
        /// <summary>
        /// 强制退出
        /// </summary>
        /// <param name="pub_no">公众号</param>
        //===============================================
        public bool forcequit(string pub_no)
        {
            try
            {
                // a session takes only the name that it registered off the lists
                if (pub_no != Name)
                {
                    // Any name other than this session's own returns false and changes nothing.
                    return false;
                }

                // Removes the name from all five lists like gush, but leaves this instance's event
                // subscriptions in place.
                if (ProxyList.Keys.Contains(pub_no))
                {
                    lock (ProxyList)
                    {
                        ProxyList.Remove(pub_no);
                    }
                }

                if (ProxyOrderFoodList.Keys.Contains(pub_no))
                {
                    lock (ProxyOrderFoodList)
                    {
                        ProxyOrderFoodList.Remove(pub_no);
                    }
                }

                if (ProxyWcyReserveList.Keys.Contains(pub_no))
                {
                    lock (ProxyWcyReserveList)
                    {
                        ProxyWcyReserveList.Remove(pub_no);
                    }
                }

                if (ProxyVipGiftList.Keys.Contains(pub_no))
                {
                    lock (ProxyVipGiftList)
                    {
                        ProxyVipGiftList.Remove(pub_no);
                    }
                }

                if (ProxyWxPayNotifyList.Keys.Contains(pub_no))
                {
                    lock (ProxyWxPayNotifyList)
                    {
                        ProxyWxPayNotifyList.Remove(pub_no);
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            // Reached when the name matched and every removal finished.
            return true;

        }
        //===========强制退出 End===============
        //===========服务方法 End===============



        //===========服务事件函数 Start=============
        //===============================================

        //===========调用会话开启事件 Start=============
        /// <summary>
        /// 调用会话开启事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void InvokeChannel_Opening(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========调用会话开启事件 End===============

        //===========调用会话关闭事件 Start=============
        /// <summary>
        /// 调用会话关闭事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void InvokeChannel_Closing(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========调用会话关闭事件 End===============

        //===========InstanceContext_Opened事件 Start=============
        /// <summary>
        /// InstanceContext_Opened事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void InstanceContext_Opened(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========InstanceContext_Opened事件 End===============

        //===========Channel_Opening事件 Start=============
        /// <summary>
        /// Channel_Opening事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void Channel_Opening(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========Channel_Opening事件 End===============

        //===========Channel_Closed事件 Start=============
        /// <summary>
        /// Channel_Closed事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void Channel_Closed(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========Channel_Closed事件 End===============

        //===========Channel_Faulted事件 Start=============
        /// <summary>
        /// Channel_Faulted事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void Channel_Faulted(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
            }
        }
        //===========Channel_Faulted事件 End===============

        //===========通道开启事件 Start=============
        /// <summary>
        /// 通道开启事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void Channel_Opened(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Names of length 32 are skipped, matching the filter in rush; every other
                    // name gets an "open" row with both times set to now. A null Name throws here
                    // and is swallowed by the catch below.
                    if (this.Name.Length != 32)
                    {
                        wkmonitorEntity wkm = new wkmonitorEntity();
                        MEClientMonitorService cms = new MEClientMonitorService();
                        wkm.wkpubno = this.Name;
                        wkm.wkstate = "open";
                        wkm.wklogintime = DateTime.Now;
                        wkm.wkonlinetime = DateTime.Now;
                        wkm.wkcom = "";
                        cms.UpdatePubbind(wkm);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }
        //===========通道开启事件 End===============

        //===========通道关闭事件 Start=============
        /// <summary>
        /// 通道关闭事件
        /// </summary>
        /// <param name="sender">调用方</param>
        /// <param name="e">事件参数</param>
        //===============================================
        private void Channel_Closing(object sender, EventArgs e)
        {
            try
            {
                // Unsubscribing first stops broadcasts from reaching a channel that is closing.
                bcnoticeEvent -= bcnoticeEventFunction;
                bcrushEvent -= bcrushEventFunction;
                // Removal is by name, so whichever delegate is currently stored under this.Name is
                // dropped from each list.
                if (ProxyList.Keys.Contains(this.Name))
                {
                    lock (ProxyList)
                    {
                        ProxyList.Remove(this.Name);
                    }
                }

                if (ProxyOrderFoodList.Keys.Contains(this.Name))
                {
                    lock (ProxyOrderFoodList)
                    {
                        ProxyOrderFoodList.Remove(this.Name);
                    }
                }

                if (ProxyWcyReserveList.Keys.Contains(this.Name))
                {
                    lock (ProxyWcyReserveList)
                    {
                        ProxyWcyReserveList.Remove(this.Name);
                    }
                }

                if (ProxyVipGiftList.Keys.Contains(this.Name))
                {
                    lock (ProxyVipGiftList)
                    {
                        ProxyVipGiftList.Remove(this.Name);
                    }
                }

                if (ProxyWxPayNotifyList.Keys.Contains(this.Name))
                {
                    lock (ProxyWxPayNotifyList)
                    {
                        ProxyWxPayNotifyList.Remove(this.Name);
                    }
                }

                // Writes the "disconnect" monitor row, using the same length-32 filter as the
                // "open" and "shut" rows.
                if (this.Name.Length != 32)
                {
                    wkmonitorEntity wkm = new wkmonitorEntity();
                    MEClientMonitorService cms = new MEClientMonitorService();
                    wkm.wkpubno = this.Name;
                    wkm.wkstate = "disconnect";
                    wkm.wklogintime = DateTime.Now;
                    wkm.wkonlinetime = DateTime.Now;
                    wkm.wkcom = "";
                    cms.UpdatePubbind(wkm);
                }
            }
            catch (Exception ex)
            {
            }

        }
        //===========通道关闭事件 End===============

        //===========刷新客户端事件函数 Start=============
        /// <summary>
        /// 刷新客户端事件函数
        /// </summary>
        /// <param name="username">客户端名称</param>
        /// <param name="userpass">密码</param>
        /// <param name="role">角色</param>
        //===============================================
        void bcrushEventFunction(List<string> username, string userpass, string role)
        {
            try
            {
                // Forwards to this session's own client. A failure on a closed channel is
                // swallowed, so the event invocation goes on to the next subscriber.
                msgback.bcrush(username,userpass, role);
            }
            catch (Exception ex)
            {
            }
        }
        //===========刷新客户端事件函数 End===============

        //===========通知客户端事件函数 Start=============
        /// <summary>
        /// 通知客户端事件函数
        /// </summary>
        /// <param name="name">客户端名称</param>
        /// <param name="content">消息</param>
        //===============================================
        void bcnoticeEventFunction(string name, string content)
        {
            try
            {
                // Same swallowing as above, which lets notice reach every other client even when
                // this one is gone.
                msgback.bcnotice(name, content);
            }
            catch (Exception ex)
            {
            }
        }
        //===========通知客户端事件函数 End===============

        //===========发送消息到消息面板 Start=============
        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">客户端名称</param>
        /// <param name="content">消息</param>
        //===============================================
        string bcsendmsgFunction(string username, string name, string content, DateTime calldate)
        {
            string str="";
            try
            {
                // The client receives the server's current time rather than calldate.
                str = msgback.bcsendmsg(username, name, content, DateTime.Now);
            }
            catch (Exception ex)
            {
                // A failed callback gives an empty string, so sendmsg returns "" in that case, not
                // null.
                return "";
            }
            return str;
        }
        string bcsendorderfoodFunction(string username, string name, string content, DateTime calldate)
        {
            string str="";
            try
            {
                // Same forwarding as bcsendmsgFunction for order messages, also sending
                // DateTime.Now.
                str = msgback.bcsendorderfood(username, name, content, DateTime.Now);
            }
            catch (Exception ex)
            {
                return "";
            }
            return str;
        }
        //===========发送消息到消息面板 End===============

        //===========发送消息到消息面板 Start=============
        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">客户端名称</param>
        /// <param name="content">消息</param>
        //===============================================
        string bcsendwcyreserveFunction(string username, string name, string content, DateTime calldate)
        {
            string str="";
            try
            {
                // On a callback failure str stays "", so the result matches the other forwarding
                // methods.
                str = msgback.bcsendwcyreserve(username, name, content, DateTime.Now);
            }
            catch (Exception ex)
            {
            }
            return str;
        }
        //===========发送消息到消息面板 End===============

        //===========发送消息到消息面板Vip Start=============
        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">客户端名称</param>
        /// <param name="content">消息</param>
        //===============================================
        string bcsendvipgiftFunction(string username, string name, string content, DateTime calldate)
        {
            string str="";
            try
            {
                // Membership-gift forwarding; an exception leaves the empty initial value as the
                // result.
                str = msgback.bcsendvipgift(username, name, content, DateTime.Now);
            }
            catch (Exception ex)
            {

            }
            return str;
        }
        //===========发送消息到消息面板 End===============

        //===========发送消息到消息面板 Start=============
        /// <summary>
        /// 发送消息到消息面板
        /// </summary>
        /// <param name="name">客户端名称</param>
        /// <param name="content">消息</param>
        //===============================================
        string bcsendwxpaynotifyFunction(string username, string name, string content, DateTime calldate)
        {
            string str="";
            try
            {
                // Pay-notification forwarding; the empty string is returned when the callback
                // throws.
                str = msgback.bcsendwxpaynotify(username, name, content, DateTime.Now);
            }
            catch (Exception ex)
            {
            }

            return str;
        }
        //===========发送消息到消息面板 End===============
        //===========服务事件函数 End===============

        //===========辅助方法 Start=============
        //===============================================

        //===========输出报文 Start=============
        /// <summary>
        /// 输出报文
        /// </summary>
        /// <param name="graph">graph</param>
        /// <param name="createWriter">createWriter</param>
        //===============================================
        static void WriteObject<T>(T graph, Func<Stream, XmlDictionaryWriter> createWriter)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The code after this block reads ms, so createWriter must return a writer whose
                // disposal leaves the stream open. Disposing the writer flushes it, so ms then
                // holds the complete serialized output.
                using (XmlDictionaryWriter writer = createWriter(ms))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(writer, graph);
                }

                // After writing, the position equals the number of bytes written, which is printed
                // as the length.
                long pos = ms.Position;
                // ToArray copies the whole buffer no matter where the position is.
                byte[] bs = ms.ToArray();

                StreamReader br = new StreamReader(ms);

                // The reader has not read anything yet, so rewinding here makes ReadToEnd decode
                // from the first byte, as UTF-8 unless a byte-order mark says otherwise.
                ms.Position = 0;

                string str = br.ReadToEnd();

                Console.WriteLine("Bytes length: {0}", pos);
                Console.WriteLine("Bytes values: {0}", BitConverter.ToString(bs));
                Console.WriteLine("String values: {0}", str);
            }
        }
        //===========输出报文 End===============
        //===========辅助方法 End===============
    }
}
