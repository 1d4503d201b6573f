/*
 * Writes one client's monitor state, its state, login time, online time and wkcom, into the
 * wkmonitor row with the same wkpubno. It runs on a new connection from
 * SqlServerDatabase.GetConnectStringIni, through the shared DBHelper.
 */
using System.Data;
using ELRETRA.Software.Common.SqlServer;
using WXModel;
using CommonDBHelper = ELRETRA.Software.Common.DataAccess.DBHelper;

namespace WXDAL
{
    /// <summary>
    /// 客户端监控
    /// </summary>
    public class MEClientMonitorService
    {
        /// <summary>
        /// 更新公众号的监控状态
        /// </summary>
        public void UpdatePubbind(wkmonitorEntity wkm)
        {
            // Values go in as parameters rather than being spliced into the text. A wkpubno with
            // no row simply updates nothing.
            string sql = "update wkmonitor set wkstate=@wkstate, wklogintime=@wklogintime, wkonlinetime=@wkonlinetime, wkcom=@wkcom where wkpubno=@wkpubno";
            using (IDbConnection connection = CommonDBHelper.GetConnection(SqlServerDatabase.GetConnectStringIni()))
            {
                CommonDBHelper.ExecuteNonQuery(connection, CommandType.Text, sql,
                    CommonDBHelper.CreateParameter("wkstate", wkm.wkstate),
                    CommonDBHelper.CreateParameter("wklogintime", wkm.wklogintime),
                    CommonDBHelper.CreateParameter("wkonlinetime", wkm.wkonlinetime),
                    CommonDBHelper.CreateParameter("wkcom", wkm.wkcom),
                    CommonDBHelper.CreateParameter("wkpubno", wkm.wkpubno));
            }
        }
    }
}
