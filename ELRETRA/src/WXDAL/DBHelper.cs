using System.Data;
using ELRETRA.Software.Common.SqlServer;
using CommonDBHelper = ELRETRA.Software.Common.DataAccess.DBHelper;

namespace WXDAL
{
    /// <summary>
    /// 数据访问, on the Config.ini database
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// 是否有记录: true when the "select count(1) ..." gives more than zero
        /// </summary>
        public static bool IsRead(string sql)
        {
            using (IDbConnection connection = CommonDBHelper.GetConnection(SqlServerDatabase.GetConnectStringIni()))
            {
                return CommonDBHelper.ConvertToInt(CommonDBHelper.ExecuteScalar(connection, CommandType.Text, sql)) > 0;
            }
        }
    }
}
