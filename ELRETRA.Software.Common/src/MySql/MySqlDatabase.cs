/*
 * Builds a MySQL connection string from Config.ini beside the executable and runs queries against
 * it. Each query method calls GetConnectStringIni again, so it rereads the file and opens a fresh
 * connection every time, while TestConnectDB checks a string supplied by the caller. ExeSQLdtTrans
 * fills a DataTable inside a ReadUncommitted transaction, committing after the fill or rolling
 * back before it rethrows. GetDataSet fills a DataSet with no transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ELRETRA.Software.Common.Tool;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace ELRETRA.Software.Common.MySql
{
    /// <summary>
    /// MySQL counterpart reading the [DbCenter] section; only a subset of the SQL Server operations
    /// is provided.
    /// </summary>
    public class MySqlDatabase
    {
        public static string GetConnectStringIni()
        {
            string connectstr = "";
            string path = System.Windows.Forms.Application.StartupPath + "\\Config.ini";
            ELRETRA.Software.Common.Tool.IniFile ini = new ELRETRA.Software.Common.Tool.IniFile(path);
            // An absent key takes the default given here; Port defaults to "3306", which the
            // branch below then leaves out of the string.
            string server = ini.ReadString("DbCenter", "Server", "");
            string port = ini.ReadString("DbCenter", "Port", "3306");
            string database = ini.ReadString("DbCenter", "Database", "");
            string user = ini.ReadString("DbCenter", "User", "");
            string passwd = ini.ReadString("DbCenter", "Pwd", "");
            if (string.IsNullOrEmpty(passwd))
            {
                // Empty or missing Pwd falls back to the literal "mysql"; non-empty values must be
                // DES ciphertext.
                passwd = "mysql";
            }
            else
            {
                // The stored Pwd is decrypted here, so Config.ini must hold the encrypted form and
                // not the plain password.
                passwd = ELRETRA.Software.Common.Tool.Security.DecryptDES(passwd, "YOUR_DES_KEY");
            }

            // 3306 is left out of the string as the driver's default; any other port, including an
            // empty one, is written as a separate Port keyword, e.g. "Port=3307".
            if (port.Trim().Equals("3306"))
            {
                // Server, database and user are inserted untrimmed, so spaces or a ';' in those
                // ini values end up in the connection string as written.
                connectstr = "Data Source=" + server + ";Initial Catalog=" + database + ";User ID=" + user + ";Password=" + passwd + ";";
            }
            else
            {
                connectstr = "Data Source=" + server + ";Initial Catalog=" + database + ";Port=" + port.Trim() + ";User ID=" + user + ";Password=" + passwd + ";";
            }
            return connectstr;
        }

        /// <summary>
        /// 连接数据库测试
        /// </summary>
        /// <returns></returns>
        public static bool TestConnectDB(string constr)
        {
            // Only MySqlException is caught, logged and turned into false; an exception of any
            // other type reaches the caller.
            using (MySqlConnection conn = new MySqlConnection())
            {
                try
                {
                    conn.ConnectionString = constr;
                    conn.Open();
                    return true;
                }
                catch (MySqlException ex)
                {
                    LogTool.WriteTxtLog(ex.ToString());
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public static DataTable ExeSQLdtTrans(string strsql)
        {
            string connectionstr = GetConnectStringIni();
            using (MySqlConnection conn = new MySqlConnection(connectionstr))
            {
                //打开连接
                conn.Open();
                //创建执行语句对象
                MySqlCommand cmd = new MySqlCommand(strsql, conn);
                // Commit after Fill closes the read-only transaction; for a plain SELECT it only
                // ends the ReadUncommitted scope.
                MySqlTransaction transcation = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = transcation;
                MySqlDataAdapter sda = new MySqlDataAdapter(cmd);
                // The command builder only prepares update commands for the adapter and takes no
                // part in Fill.
                MySqlCommandBuilder cb = new MySqlCommandBuilder(sda);
                try
                {
                    //返回DataTable
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    transcation.Commit();
                    return dt;
                }
                catch (MySqlException ex)
                {
                    transcation.Rollback();
                    // The explicit rollback runs only for a MySqlException; with any other
                    // exception the uncommitted transaction is simply disposed in the finally
                    // block.
                    throw ex;
                }
                finally
                {
                    //关闭资料
                    sda.Dispose();
                    cb.Dispose();
                    cmd.Dispose();
                    transcation.Dispose();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获得DataSet
        /// </summary>
        /// <param name="selectsql"></param>
        /// <returns></returns>
        public static DataSet GetDataSet(string selectsql)
        {
            string connectionstr = GetConnectStringIni();
            using (MySqlConnection conn = new MySqlConnection(connectionstr))
            {
                conn.Open();
                // Each result set of selectsql becomes its own table in the DataSet; for example,
                // two SELECT statements give tables named Table and Table1.
                MySqlDataAdapter da = new MySqlDataAdapter(selectsql, conn);
                try
                {
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    return ds;
                }
                catch (MySqlException ex)
                {
                    throw ex;
                }
                finally
                {
                    da.Dispose();
                    conn.Close();
                }
            }
        }
    }
}
